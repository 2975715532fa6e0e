/*
 * Runs the purchase popup for one Store.Item. Create makes or reuses a single static instance,
 * Init sets it up and posts a start event, and the static Destroy posts the matching end event and
 * tears the popup down. Purchase first checks warning tags that may ask the player to confirm, and
 * PerformPurchase then buys with either a non-real currency, handled as soon as the call returns,
 * or real money, which finishes later in PurchaseFinished. While a purchase runs, item pack
 * creation events fill result lists that decide which follow-up popup appears. Failures are mapped
 * to localized messages in DisplayUnableToPurchase.
 */
using Platform.Logging;
using Platform.Utility;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ItemPurchasePopup : MonoBehaviour
{
	[SerializeField] private Button m_yes;
	[SerializeField] private Button m_no;
	[SerializeField] private Image m_itemIcon;
	[SerializeField] private Text m_price;
	[SerializeField] private Text m_GemPrice;
	[SerializeField] private GameObject m_GemIcon;

	/// <summary>
	/// Each of these messages is shown for one failure result in DisplayUnableToPurchase.
	/// </summary>
	[SerializeField] private LocalizationText m_notInitialized;
	[SerializeField] private LocalizationText m_noSuchItem;
	[SerializeField] private LocalizationText m_notAvailable;
	[SerializeField] private LocalizationText m_pending;
	[SerializeField] private LocalizationText m_cannotCreateItemCreator;
	[SerializeField] private LocalizationText m_itemCreatorCannotValidate;
	[SerializeField] private LocalizationText m_noCurrencyToSpend;
	[SerializeField] private LocalizationText m_cannotAfford;
	[SerializeField] private LocalizationText m_badResponseCode;
	[SerializeField] private LocalizationText m_purchaseCancelled;
	[SerializeField] private LocalizationText m_purchasePending;
	[SerializeField] private LocalizationText m_noInternet;
	[SerializeField] private LocalizationText m_receiptValidateFailed;
	/// <summary>
	/// Shown as a yes/no prompt when a warning tag matches something the player already has.
	/// </summary>
	[SerializeField] private LocalizationText m_warnContainsItem;

	/// <summary>
	/// These are the success confirmation, the generic failure text, and the gem failure text whose
	/// prompt offers to open the Currency tab.
	/// </summary>
	[SerializeField] private LocalizationText m_purcahseConfirmation = new LocalizationText();
	[SerializeField] private LocalizationText m_purchaseFail = new LocalizationText();
	[SerializeField] private LocalizationText m_GemPurchaseFail = new LocalizationText();

	/// <summary>
	/// The item being bought, set by Init and read by every later step, including Start.
	/// </summary>
	private Store.Item m_item;

	/// <summary>
	/// Filled by OnItemPackCreate while a purchase runs and cleared at the start of each
	/// PerformPurchase; m_heroResults lists each hero at most once.
	/// </summary>
	private List<ItemAsset> m_itemPackResults = new List<ItemAsset>();
	private List<HeroTemplateAsset> m_heroResults = new List<HeroTemplateAsset>();

	/// <summary>
	/// Optional action from Init. It is passed to the confirmation popup, and on the real-money
	/// path it is also added to the pack popups' close callbacks.
	/// </summary>
	private Action m_purchaseCompleteCallback = null;

	// The ID of the context-free store item purchase window, which lets us show this window separately from the StoreScreen system.
	private const int PURCHASE_UI_TID = 184589430;
	/// <summary>
	/// The shared instance: Create reuses it and Destroy clears it, so these methods keep at most
	/// one popup alive.
	/// </summary>
	protected static ItemPurchasePopup m_instance = null;

	/// <summary>
	/// Builds the popup from its asset id only on first use, but reparents it under parent on every
	/// call, including when it is reused.
	/// </summary>
	public static ItemPurchasePopup Create(Transform parent)
	{
		if ( m_instance == null )
		{
			m_instance = AssetFactory.Instance().InstantiateComponent< ItemPurchasePopup >( PURCHASE_UI_TID );
		}

		EverUIUtils.SetParent( m_instance.GetComponent<RectTransform>(), parent);
		return m_instance;
	}

	/// <summary>
	/// Posts the end event even when no instance exists, then destroys the instance and forgets it
	/// so the next Create builds a fresh one.
	/// </summary>
	public static void Destroy()
	{	
		// post the purchase screen close event
		Game.instance.StateMachine.Post(Game.Events.STORE_PURCHASE_END);

		if( m_instance != null )
		{
			UnityEngine.Object.Destroy( m_instance.gameObject );
		}

		m_instance = null;
	}

	/// <summary>
	/// Checks the warning tags in a fixed order: vault, autoclicker, pot of gold, boots of speed,
	/// then pet. The first match shows a confirmation and stops; if none matches, the purchase runs
	/// directly.
	/// </summary>
	public void Purchase()
	{
		string warnAutoclickerScreen = StoreScreen.GetWarnAutoclickerTag( m_item );
		string warnTreasureVaultScreen = StoreScreen.GetWarnVaultTag( m_item );
		string warnPotOfGoldScreen = StoreScreen.GetWarnPotOfGoldTag( m_item );
		string warnBootsOfSpeedScreen = StoreScreen.GetWarnBootsOfSpeedTag( m_item);
		string warnPetScreen = StoreScreen.GetWarnPetTag( m_item );
		if( !string.IsNullOrEmpty( warnTreasureVaultScreen ) )
		{
			// A tag such as "warnvault-3" becomes "3", so minLevel is 3 and the warning shows once
			// TreasureVaultLevel reaches 3. If parsing fails, TryParse sets minLevel to 0.
			int minLevel = -1;
			string convertWarnVaultToInt = warnTreasureVaultScreen.Replace("warnvault-",string.Empty);
			int.TryParse( convertWarnVaultToInt, out minLevel );

			if( minLevel <= Singleton<PremiumUpgrades>.Instance().TreasureVaultLevel )
			{
				WarnPurchase();
				return;
			}
		}
		// The same pattern applies to the next upgrade tags, each compared with its own upgrade
		// level.
		if( !string.IsNullOrEmpty( warnAutoclickerScreen ) )
		{
			int minLevel = -1;
			string convertWarnAutoClickerToInt = warnAutoclickerScreen.Replace("warnautoclicker-",string.Empty);
			int.TryParse( convertWarnAutoClickerToInt, out minLevel );

			if( minLevel <= Singleton<PremiumUpgrades>.Instance().AutoClickLevel )
			{
				WarnPurchase();
				return;
			}
		}
		if( !string.IsNullOrEmpty( warnPotOfGoldScreen ) )
		{
			int minLevel = -1;
			string convertWarnPotOfGoldToInt = warnPotOfGoldScreen.Replace("warnpiggybank-",string.Empty);
			int.TryParse( convertWarnPotOfGoldToInt, out minLevel );

			if( minLevel <= Singleton<PremiumUpgrades>.Instance().PotOfGoldLevel )
			{
				WarnPurchase();
				return;
			}
		}
		if( !string.IsNullOrEmpty( warnBootsOfSpeedScreen ) )
		{
			int minLevel = -1;
			string convertWarnBootsOfSpeedToInt = warnBootsOfSpeedScreen.Replace("warnbootsofspeed-",string.Empty);
			int.TryParse( convertWarnBootsOfSpeedToInt, out minLevel );

			if( minLevel <= Singleton<PremiumUpgrades>.Instance().BootsOfSpeedLevel )
			{
				WarnPurchase();
				return;
			}
		}
		if( !string.IsNullOrEmpty( warnPetScreen ) )
		{
			// Pet tags carry a pet id rather than a level, and the warning shows only if that pet
			// is already owned.
			int petId = 0;
			string convertWarnPetToInt = warnPetScreen.Replace("warnpet-",string.Empty);
			int.TryParse( convertWarnPetToInt, out petId );

			if( PetManager.Instance.IsPetOwned( petId ) )
			{
				WarnPurchase();
				return;
			}
		}
	
		PerformPurchase();
	}

	/// <summary>
	/// Yes continues with PerformPurchase, and No closes the popup without buying.
	/// </summary>
	private void WarnPurchase()
	{
		GenericPopupControl.DisplayWindow( null, m_warnContainsItem.Text, GenericPopupControl.ButtonType.YES_NO, PerformPurchase, Close );
	}

	/// <summary>
	/// Clears earlier results and registers for pack creation before buying, so packs created by
	/// this purchase are collected into the lists read afterwards.
	/// </summary>
	private void PerformPurchase()
	{
		m_itemPackResults.Clear();
		m_heroResults.Clear();

		Platform.Utility.MonoSingleton< GameClient >.Instance.ClientEventManager.RegisterForEvent( ClickerEvents.EVENT_ON_ITEM_PACK_CREATE, OnItemPackCreate );

		// For non-real currencies, the result of Purchase is handled as soon as it returns, and
		// this branch destroys the popup at its end whatever the outcome.
		if( m_item.currency != Accounting.Currency.TenderType.Real )
		{
			EverStoreManager.CanPurchaseResults canPurchaseResult = EverStoreManager.Purchase( m_item.sku );

			if( canPurchaseResult == EverStoreManager.CanPurchaseResults.OK )
			{
				// Progress is saved before any result popup appears.
				WriteToPersistence();

				if( m_itemPackResults.Count > 0 )
				{
					// Exactly one distinct hero with fewer than 5 items opens the quest pack
					// popup; for example, 3 items and 1 hero. Five or more items, no hero, or two
					// heroes open the random pack popup instead.
					if ( m_heroResults.Count == 1 && m_itemPackResults.Count < 5 )
					{
						QuestPackPopup questPackPopup = QuestPackPopup.Create();
						questPackPopup.Init( m_itemPackResults, m_heroResults[ 0 ], m_item.title );
					}
					else
					{
						RandomItemPackPopUp itemPackPopup = RandomItemPackPopUp.Create( RandomItemPackPopUp.PopupType.DEFAULT );
						itemPackPopup.Init( m_itemPackResults );
					}
				}
				else
				{
					 // When no pack was created, the plain confirmation is shown, and the add-gem
					 // event is raised when the gem price is hidden, which Init does for every
					 // currency type except the one it checks.
					 DisplayPurchaseConfirmation();
					 
					 if(m_GemPrice.gameObject.activeSelf==false)
						 Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent( ClickerEvents.EVENT_ON_ADD_GEM, null);
				}
			}
			else
			{
				DisplayUnableToPurchase( canPurchaseResult, false );
				Platform.Logging.Logger.LogError( "ItemPurchasePopup", "Unable to Complete Purchase" );
			}

			// Unregistering here matches the registration above, because this branch finishes
			// within the call.
			Platform.Utility.MonoSingleton< GameClient >.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_ITEM_PACK_CREATE, OnItemPackCreate );

			if( StoreScreen.Instance != null )
			{
				StoreScreen.Instance.UpdateCurrency();
			}

			Destroy();
		}
		else
		{
			// Real-money completion arrives later in PurchaseFinished, which does the cleanup.
			// Only an immediate failure destroys the popup here; otherwise a loading animation
			// covers the wait.
			EverStoreManager.CanPurchaseResults canPurchaseResult = EverStoreManager.Purchase( m_item.sku, PurchaseFinished);
			
			if( canPurchaseResult != EverStoreManager.CanPurchaseResults.OK )
			{
				DisplayUnableToPurchase( canPurchaseResult, true );
				Destroy();
			}
			else
			{
				GameClient.Instance.ShowLoadingAnimation( true );
			}
		}
	}

	/// <summary>
	/// Handles success like the non-real path but also chains m_purchaseCompleteCallback onto the
	/// pack popups. Whatever the outcome, it then unregisters, refreshes the store currency and
	/// destroys the popup.
	/// </summary>
	private void PurchaseFinished( Store.Purchasing.Response a_response )
	{
		Platform.Logging.Logger.LogStatus( "ItemPurchasePopup", string.Format( "PurchaseFinished() - Status: {0}, Response: {1}, Code: {2}", a_response.State.ToString(), a_response.ResponseMessage, a_response.ResponseCode ) );

		Platform.Utility.MonoSingleton< GameClient >.Instance.ShowLoadingAnimation( false );

		// The response code is compared with the OK value of CanPurchaseResults cast to int.
		if( a_response.ResponseCode == (int)EverStoreManager.CanPurchaseResults.OK )
		{
			WriteToPersistence();

			if(m_itemPackResults.Count > 0)
			{
				if (m_heroResults.Count == 1 && m_itemPackResults.Count < 5)
				{
					QuestPackPopup questPackPopup = QuestPackPopup.Create();
					questPackPopup.m_closeCallback += m_purchaseCompleteCallback;
					questPackPopup.Init( m_itemPackResults, m_heroResults[ 0 ], m_item.title );
				}
				else
				{
					RandomItemPackPopUp itemPackPopup = RandomItemPackPopUp.Create( RandomItemPackPopUp.PopupType.DEFAULT );
					itemPackPopup.m_closeCallback += m_purchaseCompleteCallback;
					itemPackPopup.Init(m_itemPackResults);
				}
			}
			else
			{
				DisplayPurchaseConfirmation();
				
				if(m_GemPrice.gameObject.activeSelf==false)
					Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ADD_GEM, null);
			}
		}
		else
		{
			// In Store state, codes 1, 3 and 5 are treated as insufficient funds, but a real-money
			// item reports them as a cancellation. The branches below map Store -1008 to
			// cancelled, Store 4 to pending, Offline -1 to no internet, and ReceiptValidation -1
			// to receipt failure. Anything else is reported as a bad response code.
			if( a_response.State == Store.Purchasing.State.Store && ( a_response.ResponseCode == 1 || a_response.ResponseCode == 3 || a_response.ResponseCode == 5 ) )
			{
				Platform.Logging.Logger.LogStatus( "ItemPurchasePopup", "Not enough funds to purchase " + a_response.Item.ToString() );

				Accounting.Currency currency = Accounting.Exchange.GetCurrency( a_response.Item.currencyType );

				if( currency.Type == Accounting.Currency.TenderType.Real )
				{
					Platform.Logging.Logger.LogStatus( "ItemPurchasePopup", "RLM purchase, assuming canceled" );
					DisplayUnableToPurchase( EverStoreManager.CanPurchaseResults.CANCELLED, true );
				}
				else
				{
					DisplayUnableToPurchase( EverStoreManager.CanPurchaseResults.CANNOT_AFFORD, false );
				}
			}
			else if( a_response.State == Store.Purchasing.State.Store && a_response.ResponseCode == -1008 )
			{
				Platform.Logging.Logger.LogStatus( "ItemPurchasePopup", "Purchase of " + a_response.Item.ToString() + " canceled." );
				DisplayUnableToPurchase( EverStoreManager.CanPurchaseResults.CANCELLED, false );
			}
			else if( a_response.State == Store.Purchasing.State.Store && a_response.ResponseCode == 4 )
			{
				Platform.Logging.Logger.LogStatus( "ItemPurchasePopup", "Purchase of " + a_response.Item.ToString() + " is pending and cannot be purchased again until the transaction completes." );
				DisplayUnableToPurchase( EverStoreManager.CanPurchaseResults.PURCHASE_PENDING, false );
			}
			else if( a_response.State == Store.Purchasing.State.Offline && a_response.ResponseCode == -1 )
			{
				Platform.Logging.Logger.LogStatus( "ItemPurchasePopup", "Purchase of " + a_response.Item.ToString() + " attempted offline." );
				DisplayUnableToPurchase( EverStoreManager.CanPurchaseResults.NO_INTERNET, false );
			}
			else if( a_response.State == Store.Purchasing.State.ReceiptValidation && a_response.ResponseCode == -1 )
			{
				Platform.Logging.Logger.LogStatus( "ItemPurchasePopup", "Purchase of " + a_response.Item.ToString() + " needs connection to complete receipt validation." );
				DisplayUnableToPurchase( EverStoreManager.CanPurchaseResults.RECEIPT_VALIDATE_FAILED, false );
			}
			else
			{
				DisplayUnableToPurchase( EverStoreManager.CanPurchaseResults.BAD_PURCHASE_RESPONSE_CODE, false );
				Platform.Logging.Logger.LogError( "ItemPurchasePopup", "Unable to Complete Purchase received bad purchase response code = " + a_response.ResponseCode );
			}
		}

		// Cleanup
		Platform.Utility.MonoSingleton< GameClient >.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_ITEM_PACK_CREATE, OnItemPackCreate );

		if( StoreScreen.Instance != null )
		{
			StoreScreen.Instance.UpdateCurrency();
		}

		Destroy();
	}

	/// <summary>
	/// The completion callback is the OK action, so it runs when the player dismisses the
	/// confirmation.
	/// </summary>
	private void DisplayPurchaseConfirmation()
	{
		GenericPopupControl.DisplayWindow( null, m_purcahseConfirmation.Text, GenericPopupControl.ButtonType.OK, m_purchaseCompleteCallback );
	}

	/// <summary>
	/// Opens the store on its Currency category, creating the store screen under the main canvas if
	/// none exists.
	/// </summary>
	private void OpenStoreToGemsTab()
	{
		if (!StoreScreen.Instance)
		{
			StoreScreen.Create (Game.instance.uiManager.Canvas.transform, "Currency");
		}
		else
		{
			StoreScreen.Instance.SelectCategory("Currency");
		}
	}

	/// <summary>
	/// Logs the result and shows one popup per case: OK shows nothing, and unlisted values fall
	/// back to the generic failure text.
	/// </summary>
	private void DisplayUnableToPurchase( EverStoreManager.CanPurchaseResults a_result, bool a_isRlmPurchase )
	{
		Platform.Logging.Logger.LogError( "ItemPurchasePopup", "DisplayUnableToPurchase() - received result " + a_result );
		switch ( a_result )
		{
			case EverStoreManager.CanPurchaseResults.OK:
				break;

			case EverStoreManager.CanPurchaseResults.NOT_INITIALIZED:
				GenericPopupControl.DisplayWindow( null, m_notInitialized.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.NO_SUCH_ITEM:
				GenericPopupControl.DisplayWindow( null, m_noSuchItem.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.NOT_AVAILABLE:
				GenericPopupControl.DisplayWindow( null, m_notAvailable.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.PENDING:
				GenericPopupControl.DisplayWindow( null, m_pending.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.CANNOT_CREATE_ITEM_CREATOR:
				GenericPopupControl.DisplayWindow( null, m_cannotCreateItemCreator.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.ITEM_CREATOR_CANNOT_VALIDATE:
				GenericPopupControl.DisplayWindow( null, m_itemCreatorCannotValidate.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.NO_CURRENCY_TO_SPEND:
				GenericPopupControl.DisplayWindow( null, m_noCurrencyToSpend.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.CANNOT_AFFORD:
				// Real-money failures only inform the player, while others offer a yes/no prompt
				// whose yes opens the Currency tab.
				if( a_isRlmPurchase )
				{
					GenericPopupControl.DisplayWindow( null, m_cannotAfford.Text, GenericPopupControl.ButtonType.OK );
				}
				else
				{
					GenericPopupControl.DisplayWindow( null, m_GemPurchaseFail.Text, GenericPopupControl.ButtonType.YES_NO, OpenStoreToGemsTab );
				}
				break;

			case EverStoreManager.CanPurchaseResults.BAD_PURCHASE_RESPONSE_CODE:
				GenericPopupControl.DisplayWindow( null, m_badResponseCode.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.CANCELLED:
				GenericPopupControl.DisplayWindow( null, m_purchaseCancelled.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.PURCHASE_PENDING:
				GenericPopupControl.DisplayWindow( null, m_purchasePending.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.NO_INTERNET:
				GenericPopupControl.DisplayWindow( null, m_noInternet.Text, GenericPopupControl.ButtonType.OK );
				break;

			case EverStoreManager.CanPurchaseResults.RECEIPT_VALIDATE_FAILED:
				GenericPopupControl.DisplayWindow( null, m_receiptValidateFailed.Text, GenericPopupControl.ButtonType.OK );
				break;

			default:
				GenericPopupControl.DisplayWindow( null, m_purchaseFail.Text, GenericPopupControl.ButtonType.OK );
				break;
		}
	}

	/// <summary>
	/// Writes inventory, stats and achievements first and flushes last, so the flush covers all
	/// three writes.
	/// </summary>
	private void WriteToPersistence()
	{
		InventoryManager.WriteToPersistence();
		GlobalStats.Container.WriteToPersistence();
		AchievementsManger.Instance().WriteToPersistence();
		Singleton<PersistenceManager>.Instance().Flush();
	}

	/// <summary>
	/// Appends every item from each pack creation event. A hero is added only if it is not already
	/// listed, so two events for the same hero still count as one.
	/// </summary>
	public void OnItemPackCreate( EventParticipant a_participant, ClickerEvents a_event )
	{
		ItemPackCreateData data = a_participant.GetDataByType< ItemPackCreateData >();
		m_itemPackResults.AddRange( data.m_itemPackResult );
		if( data.m_hero != null && !m_heroResults.Contains( data.m_hero ) )
		{
			m_heroResults.Add( data.m_hero );
		}
	}

	public void Close()
	{
		Destroy();
	}

	/// <summary>
	/// Must run before Start, because Start reads m_item. The start event posted here is paired
	/// with the end event that Destroy posts.
	/// </summary>
	public void Init(Store.Item a_item, System.Action a_purchaseComplete = null)
	{
		// post the gameclient state change event
		Game.instance.StateMachine.Post(Game.Events.STORE_PURCHASE_START);

		m_item = a_item;
		m_purchaseCompleteCallback = a_purchaseComplete;

		// An icon that is not yet loaded is fetched with SetIcon as the callback; a loaded one is
		// applied at once.
		if( m_item.icon == null )
		{
			m_item.LoadImage(SetIcon);
		}
		else
		{
			SetIcon( m_item.icon );
		}

        // Items of this currency type show the numeric sale value with the gem icon. All others
        // show the formatted sale string, or a blank if it is null.
        if(a_item.currencyType == "KI-EVER-PREMIUM-1")
        {
            m_price.gameObject.SetActive(false);
            m_GemPrice.gameObject.SetActive(true);
            m_GemPrice.text = a_item.sale.ToString();
            m_GemIcon.SetActive(true);
        }
        else
        {
            m_price.gameObject.SetActive(true);
			m_price.text = a_item.saleStr ?? string.Empty;
            m_GemPrice.gameObject.SetActive(false);
            m_GemIcon.SetActive(false);
        }
	}

	private void SetIcon( Texture2D a_icon )
	{
		if( a_icon != null )
		{
			if( m_itemIcon != null )
			{
				// The sprite covers the whole texture with a centred pivot; a null texture leaves
				// the icon unchanged.
				m_itemIcon.sprite = Sprite.Create( a_icon, new Rect( 0, 0, a_icon.width, a_icon.height ), new Vector2( 0.5f, 0.5f ) );
			}
		}
	}

	/// <summary>
	/// Marks the back button event as handled when it carries that data, then closes the popup.
	/// </summary>
	private void OnBackButton( EventParticipant a_participant, ClickerEvents a_event )
	{
		if( a_participant.GetDataByType< BackButtonEventData >() != null )
		{
			a_participant.GetDataByType< BackButtonEventData >().Complete = true;
		}
		Destroy();
	}

	void Start()
	{
		// The back button listener lives from Start until OnDestroy, and both ends check that a
		// GameClient exists.
		if( MonoSingleton< GameClient >.HasInstance )
		{
			MonoSingleton< GameClient >.Instance.ClientEventManager.RegisterForEvent( ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton );
		}

		// Real-money items skip the dialog: the popup hides itself and starts the purchase at
		// once.
		if (m_item.currency == Accounting.Currency.TenderType.Real)
		{
			gameObject.SetActive(false);
			Purchase();
		}
	}

	void OnDestroy()
	{
		if( MonoSingleton< GameClient >.HasInstance )
		{
			MonoSingleton< GameClient >.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton );
		}
	}
}
