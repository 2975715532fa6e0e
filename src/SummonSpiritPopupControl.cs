/*
 * Runs the spirit summon popup as one lazily created instance. Create instantiates it, registers
 * currency and store events once, parents it under the game screen and shows it. Show enters the
 * modal state unless a tutorial is running, then fills the main, left and right slots from
 * SpiritProgression. Currency events refresh the reroll and summon buttons. Summon and reroll each
 * go through a yes/no confirmation. Clicking a side spirit plays a close animation, waits for it
 * on a timer and swaps that spirit into the main slot. The back button hides and destroys the
 * popup, and OnDestroy removes every event registration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Platform.Logging;

[DisallowMultipleComponent]
public class SummonSpiritPopupControl : MonoBehaviour
{
	/// <summary>
	/// Asset ID passed to AssetFactory when Create instantiates the popup.
	/// </summary>
	private const int SUMMON_SPIRIT_POPUP_TID = 1097190740;

	/// <summary>
	/// Base slot: assigning Spirit shows the spirit's FullIcon, and assigning null hides the image.
	/// </summary>
	[System.Serializable]
	public class SpiritDisplayData
	{
		[SerializeField] protected Image m_image;
		[SerializeField] protected Animator m_animator;

		protected SpiritTemplateAsset m_spirit;

		public Animator Animator { get { return m_animator; } }

		public virtual SpiritTemplateAsset Spirit
		{
			get { return m_spirit; }
			set
			{
				m_spirit = value;
				if (m_spirit == null)
				{
					m_image.gameObject.SetActive(false);
				}
				else
				{
					m_image.gameObject.SetActive(true);
					m_image.sprite = m_spirit.FullIcon;
				}
			}
		}
	}

	[System.Serializable]
	public class MainSpiritDisplayData : SpiritDisplayData
	{
		[SerializeField] protected Image m_background;
		[SerializeField] protected Text m_name;
		[SerializeField] protected Text m_description;
		[SerializeField] protected LocalizationText m_noSummonAvailableText;

		/// <summary>
		/// The base setter updates the image first. A null spirit then switches to the no-summon
		/// message and hides the background.
		/// </summary>
		public override SpiritTemplateAsset Spirit
		{
			get { return base.Spirit; }
			set
			{
				base.Spirit = value;
				if (m_spirit == null)
				{
					DisplayNoValidSummons();
					return;
				}
				m_name.text = m_spirit.Name;
				m_description.text = m_spirit.Description;
				m_background.gameObject.SetActive(true);
			}
		}
		public void DisplayNoValidSummons()
		{
			m_name.text = m_noSummonAvailableText.Text;
			m_description.text = string.Empty;
			m_image.gameObject.SetActive(false);
			m_background.gameObject.SetActive(false);
		}
		/// <summary>
		/// Exchanges spirits with another slot. The other slot's spirit is saved first because
		/// assigning to it overwrites it. For example, main A and left B become main B and left A.
		/// Both assignments go through the setters, so the text and images update too.
		/// </summary>
		public void Swap(SpiritDisplayData a_spiritDisplay)
		{
			SpiritTemplateAsset temp = a_spiritDisplay.Spirit;
			a_spiritDisplay.Spirit = m_spirit;
			Spirit = temp;
		}
	}

	[System.Serializable]
	public class AlternateSpiritDisplayData : SpiritDisplayData
	{
		[SerializeField] protected Button m_button;
		public Button Button { get { return m_button; } }
	}

	[SerializeField] protected MainSpiritDisplayData m_mainSpiritDisplay;
	[SerializeField] protected AlternateSpiritDisplayData m_leftSpiritDisplay;
	[SerializeField] protected AlternateSpiritDisplayData m_rightSpiritDisplay;

	[SerializeField] protected Button m_summonButton;
	[SerializeField] protected Text m_summonButtonText;
	[SerializeField] protected Image m_summonActiveImage;

	[SerializeField] protected Button m_rerollButton;
	[SerializeField] protected Text m_rerollCostText;
	[SerializeField] protected Image m_rerollActiveImage;
	[SerializeField] protected GameObject m_rerollInfoObject;
	[SerializeField] protected Text m_rerollInfoText;
	[SerializeField] protected LocalizationText m_rerollAvailableInfoText;
	[SerializeField] protected LocalizationText m_noRerollAvailableInfoText;
	[SerializeField] protected LocalizationText m_notEnoughGemsText;

	[SerializeField] protected Color m_activeTextColor;
	[SerializeField] protected Color m_inactiveTextColor;
	[SerializeField] protected Material m_activeButtonMaterial;
	[SerializeField] protected Material m_inactiveButtonMaterial;

	[SerializeField] private LocalizationText m_summonConfirm;
	[SerializeField] private LocalizationText m_rerollConfirm;

	[SerializeField] protected GameObject m_smokeFX;

	/// <summary>
	/// Unity's overloaded == makes a destroyed instance compare as null, which is what lets Create
	/// rebuild after OnBackButton.
	/// </summary>
	protected static SummonSpiritPopupControl m_instance;

	/// <summary>
	/// Records whether Show posted MODAL_POPUP, so Hide only reports the modal closed when it was
	/// actually opened.
	/// </summary>
	private bool m_stateMachinePosted = false;


	/// <summary>
	/// Initialize runs only when a new instance is made, so events are registered once per
	/// instance. Parenting and Show run on every call; false keeps the prefab's local layout.
	/// </summary>
	public static void Create()
	{
		if( m_instance == null )
		{
			m_instance = AssetFactory.Instance().InstantiateComponent<SummonSpiritPopupControl>( SUMMON_SPIRIT_POPUP_TID );			
			m_instance.Initialize();
		}
		m_instance.transform.SetParent( GameScreen.Instance.transform, false );
		m_instance.Show();
	}

	/// <summary>
	/// The back-button handler is registered here instead of in Initialize, and only when a
	/// GameClient exists.
	/// </summary>
	void Start()
	{
		if( Platform.Utility.MonoSingleton<GameClient>.HasInstance )
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	/// <summary>
	/// Skipped when the client or its event manager is already gone. Otherwise all five handlers
	/// registered in Start and Initialize are removed.
	/// </summary>
	void OnDestroy()
	{
		if( !Platform.Utility.MonoSingleton<GameClient>.HasInstance || !Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager )
		{
			return;
		}
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton );
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_ADD_ESSENCE, CheckButtonsEvent );
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_SPEND_ESSENCE, CheckButtonsEvent );
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_ADD_GEM, CheckButtonsEvent );
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_STORE_CLOSED, OnShopClosed);
	}

	public void Initialize()
	{
		// Both the event registration and the tutorial trigger depend on the event manager
		// existing.
		if( Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager )
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent( ClickerEvents.EVENT_ON_ADD_ESSENCE, CheckButtonsEvent );
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent( ClickerEvents.EVENT_ON_SPEND_ESSENCE, CheckButtonsEvent );
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent( ClickerEvents.EVENT_ON_ADD_GEM, CheckButtonsEvent );
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_STORE_CLOSED, OnShopClosed);
			EverClickerTutorialManager.Instance.PostTrigger( null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_SHOW_SUMMON_SPIRIT_MENU );
		}
	}

	public void Hide()
	{
		Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl", "Hide - start");
		// Requiring an active object means a second Hide on an already hidden popup does not close
		// the modal state twice.
		if (gameObject.activeInHierarchy && Game.instance && m_stateMachinePosted)
		{
			Game.instance.ModalPopupClosed(false);
		}
	
		gameObject.SetActive( false );
		Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl", "Hide - end");
	}

	public void Show()
	{
		// Cleared first so that a Show during the tutorial does not inherit an earlier post.
		m_stateMachinePosted = false;
		if (!Game.instance.StateMachine.IsInState( Game.Keys.TUTORIAL ) )
		{
			Game.instance.StateMachine.Post( Game.Events.MODAL_POPUP, null, true );
			m_stateMachinePosted = true;
		}
		gameObject.SetActive( true );
		SelectSpirits();
	}

	/// <summary>
	/// Slots are emptied first because DisplaySelectedSpirits only fills slots whose Spirit is
	/// null.
	/// </summary>
	private void SelectSpirits()
	{
		ResetSpirits();

		List<SpiritTemplateAsset> spirits = new List<SpiritTemplateAsset>();
		Game.instance.SpiritProgression.SelectSpirits( ref spirits );
		DisplaySelectedSpirits( spirits );
	}

	public void RerollSpiritButtonClickedHandler()
	{
		if( Game.instance == null || Game.instance.SpiritProgression == null )
		{
			return;
		}

		// While the first summon is forced, rerolling is refused with an error sound.
		if (Game.instance.SpiritProgression.ShouldForceFirstSpiritSummon())
		{
			Game.PlayGenericErrorSound();
			return;
		}

		// The smoke is turned off while the confirmation window is open. Cancelling, rerolling or
		// the store closing turns it back on.
		m_smokeFX.SetActive(false);

		if ( Game.instance.SpiritProgression.CanAffordReroll() )
		{
			GenericPopupControl.DisplayWindow( null, m_rerollConfirm.Text, GenericPopupControl.ButtonType.YES_NO, RerollSpirits, CancelOptionHandler, true );
		}
		else
		{
			Game.PlayGenericErrorSound();
			// When the reroll is unaffordable, Yes opens the currency store. Closing the store
			// triggers OnShopClosed, which restores the smoke.
			GenericPopupControl.DisplayWindow( null, m_notEnoughGemsText.Text, GenericPopupControl.ButtonType.YES_NO, OpenStore, CancelOptionHandler, true );
		}
	}

	private void RerollSpirits()
	{
		m_smokeFX.SetActive(true);
		List<SpiritTemplateAsset> spirits = new List<SpiritTemplateAsset>();
		Game.instance.SpiritProgression.RerollSpirits( ref spirits );
		// The slots are reset after SpiritProgression has produced the new list and before it is
		// shown.
		ResetSpirits();
		DisplaySelectedSpirits( spirits );
		Game.PlaySoundByName("SummonWindow_Reroll", Game.GenericSoundBankID, null);
	}

	private void OpenStore()
	{
		StoreScreen.Create( transform.parent, "Currency", null, false, true );
	}

	private void OnShopClosed(EventParticipant a_participant, ClickerEvents a_event)
	{
		CancelOptionHandler();
	}

	public void SummonSpiritButtonClickedHandler()
	{
		m_smokeFX.SetActive(false);
		GenericPopupControl.DisplayWindow( null, m_summonConfirm.Text, GenericPopupControl.ButtonType.YES_NO, PerformSummon, CancelOptionHandler, true );
	}

	private void PerformSummon()
	{
		try
		{
			Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl","PerformSummon start");
			m_smokeFX.SetActive( true );
			Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl","PerformSummon - calling SummonSpirit");
			// With no main spirit, the || skips SummonSpirit entirely. On a failed summon the
			// popup stays open and only an error sound plays.
			if (m_mainSpiritDisplay.Spirit == null || Game.instance.SpiritProgression.SummonSpirit(m_mainSpiritDisplay.Spirit, false) == false)
			{
				Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl","playing error sound and returning");
				Game.PlayGenericErrorSound();
				return;
			}

			Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl","PerformSummon - hiding UI");
			// Order after a successful summon: close the popup and its modal state, post the
			// tutorial trigger, broadcast EVENT_ON_SUMMON_SPIRIT, then play the sound.
			Hide();
			Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl","PerformSummon - posting tutorial message");
			EverClickerTutorialManager.Instance.PostTrigger( null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_SUMMON_SPIRIT_SUCCESS );
			Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl","PerformSummon - posting event");
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent( ClickerEvents.EVENT_ON_SUMMON_SPIRIT, new EventParticipant() );
			Game.PlaySoundByName( "SummonWindow_Summon", Game.GenericSoundBankID, null );
			Platform.Logging.Logger.LogStatus("SummonSpiritPopupControl","PerformSummon end");
		}
		catch ( Exception e )
		{
			Platform.Logging.Logger.LogCritical( "SummonSpiritPopupControl", "error giving user a spirit " + e.ToString() + " " + e.StackTrace );
		}
	}

	private void CancelOptionHandler()
	{
		m_smokeFX.SetActive( true );
	}

	private void CheckButtonsEvent( EventParticipant a_participant, ClickerEvents a_event )
	{
		CheckButtons();
	}

	private void DisplaySelectedSpirits( List<SpiritTemplateAsset> a_selectedSpirits )
	{
		// An empty selection shows the no-summon message. CheckButtons then hides the summon
		// button because the main slot stays null.
		if( a_selectedSpirits.IsNullOrEmpty())
		{
			m_mainSpiritDisplay.DisplayNoValidSummons();
		}
		// Slots fill in the order main, left, right, and any extra spirits are ignored. For
		// example, [A,B,C,D] gives main A, left B, right C, and D is dropped.
		foreach( SpiritTemplateAsset spirit in a_selectedSpirits )
		{
			if( m_mainSpiritDisplay.Spirit == null )
			{
				m_mainSpiritDisplay.Spirit = spirit;
			}
			else if( m_leftSpiritDisplay.Spirit == null )
			{
				m_leftSpiritDisplay.Spirit = spirit;
			}
			else if( m_rightSpiritDisplay.Spirit == null )
			{
				m_rightSpiritDisplay.Spirit = spirit;
			}
			else
			{
				break;
			}
		}
		CheckButtons();
	}

	private void CheckButtons()
	{
		if( Game.instance == null || Game.instance.SpiritProgression == null )
		{
			return;
		}

		// Currency events arriving while the popup is hidden leave the UI untouched; the next Show
		// refreshes it through DisplaySelectedSpirits.
		if( !gameObject.activeInHierarchy )
		{
			return;
		}

		UpdateRerollButton();
		UpdateSummonButton();
	}
	private void UpdateRerollButton()
	{
		// Once every spirit is summoned, the reroll button and its info text are hidden.
		bool allSpiritsSummoned = Game.instance.SpiritProgression.HasSummonedAllSpirits();
		m_rerollButton.gameObject.SetActive( !allSpiritsSummoned );
		m_rerollInfoObject.SetActive( !allSpiritsSummoned );
		if( !allSpiritsSummoned )
		{
			bool firstSummonNotForced = !Game.instance.SpiritProgression.ShouldForceFirstSpiritSummon();
			bool isRerollAllowed = Game.instance.SpiritProgression.IsRerollAllowed();
			// An unaffordable reroll stays interactable, with only the colour and material showing
			// it, so the click reaches the handler that offers the store.
			if( firstSummonNotForced && isRerollAllowed )
			{
				bool canAfford = Game.instance.SpiritProgression.CanAffordReroll();
				m_rerollCostText.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(Game.instance.SpiritProgression.GetRerollCost());
				m_rerollCostText.color = canAfford ? m_activeTextColor : m_inactiveTextColor;
				m_rerollActiveImage.material = canAfford ? m_activeButtonMaterial : m_inactiveButtonMaterial;
				m_rerollButton.interactable = true;
				m_rerollInfoText.text = m_rerollAvailableInfoText.Text;
			}
			else
			{
				m_rerollButton.interactable = false;
				m_rerollCostText.text = string.Empty;
				m_rerollActiveImage.material = m_inactiveButtonMaterial;
				m_rerollInfoText.text = m_noRerollAvailableInfoText.Text;
			}
		}
	}

	private void UpdateSummonButton()
	{
		// With nothing left to summon, or no main spirit, the summon button is hidden.
		if( Game.instance.SpiritProgression.HasSummonedAllSpirits() || m_mainSpiritDisplay.Spirit == null )
		{
			m_summonButton.gameObject.SetActive( false );
			return;
		}
		
		m_summonButton.gameObject.SetActive( true );

		bool canBuy = Game.instance.SpiritProgression.CanSummon( m_mainSpiritDisplay.Spirit );

		m_summonButtonText.color = canBuy ? m_activeTextColor : m_inactiveTextColor;
		m_summonActiveImage.material = canBuy ? m_activeButtonMaterial : m_inactiveButtonMaterial;
		// Unlike reroll, summon is made non-interactable when SpiritProgression.CanSummon says the
		// spirit can't be summoned.
		m_summonButton.interactable = canBuy;
		
		if( m_mainSpiritDisplay.Spirit != null )
		{
			m_summonButtonText.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue( m_mainSpiritDisplay.Spirit.GetSummonCost(-1) );
		}
	}

	public void LeftSpiritClickedHandler()
	{
		if( m_leftSpiritDisplay.Spirit == null )
		{
			return;
		}

		if (Game.instance.SpiritProgression.ShouldForceFirstSpiritSummon())
		{
			return;
		}

		// Side buttons are disabled until the timed swap finishes, so a second click can't queue
		// another swap during the animation.
		SetButtonsEnabled(false);
		m_mainSpiritDisplay.Animator.SetTrigger("Close");
		m_leftSpiritDisplay.Animator.SetTrigger("Close");
		AnimatorStateInfo state = m_leftSpiritDisplay.Animator.GetCurrentAnimatorStateInfo(0);

		// The swap is delayed by the length, in seconds, of the left slot's current layer-0
		// animator state.
		GameUtils.AddTimer(SwapLeft, "SwapLeft", state.length, false, -1f, false);
	}

	public void RightSpiritClickedHandler()
	{
		if( m_rightSpiritDisplay.Spirit == null )
		{
			return;
		}

		if (Game.instance.SpiritProgression.ShouldForceFirstSpiritSummon())
		{
			return;
		}

		SetButtonsEnabled(false);
		m_mainSpiritDisplay.Animator.SetTrigger("Close");
		m_rightSpiritDisplay.Animator.SetTrigger("Close");
		AnimatorStateInfo state = m_rightSpiritDisplay.Animator.GetCurrentAnimatorStateInfo(0);

		GameUtils.AddTimer(SwapRight, "SwapRight", state.length, false, -1f, false);
	}

	/// <summary>
	/// Runs when the timer fires. It swaps the spirits, reopens both slots and re-enables the side
	/// buttons.
	/// </summary>
	private void SwapLeft()
	{
		m_mainSpiritDisplay.Swap(m_leftSpiritDisplay);
		m_mainSpiritDisplay.Animator.SetTrigger("Open");
		m_leftSpiritDisplay.Animator.SetTrigger("Open");

		SetButtonsEnabled(true);
	}

	private void SwapRight()
	{
		m_mainSpiritDisplay.Swap(m_rightSpiritDisplay);
		m_mainSpiritDisplay.Animator.SetTrigger("Open");
		m_rightSpiritDisplay.Animator.SetTrigger("Open");

		SetButtonsEnabled(true);
	}

	/// <summary>
	/// Toggles the Button components' enabled flag, not interactable, so the buttons' visual state
	/// is not changed.
	/// </summary>
	private void SetButtonsEnabled(bool a_enabled)
	{
		m_leftSpiritDisplay.Button.enabled = a_enabled;
		m_rightSpiritDisplay.Button.enabled = a_enabled;
	}

	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		// Marks the back-button event data complete when the event carries it.
		if( a_participant.GetDataByType<BackButtonEventData>() != null )
		{
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}
		// Hidden to close the modal state, then destroyed, so the next Create builds a fresh instance.
		Hide();
		Destroy(gameObject);
	}

	/// <summary>
	/// A null main spirit also puts up the no-summon message through the main slot's setter.
	/// </summary>
	private void ResetSpirits()
	{
		m_mainSpiritDisplay.Spirit = null;
		m_leftSpiritDisplay.Spirit = null;
		m_rightSpiritDisplay.Spirit = null;
	}
}
