/*
 * Shows the friends popup. DisplayFriends instantiates it from the asset factory, parents it under
 * the UI canvas and runs Init. Outside the feast hall it posts a modal-popup event, then stores
 * the close callback. Init creates one group per configured prefab inside the scroll rect,
 * subscribes to gift and friend update events, refreshes the gift counter and buttons, and asks
 * FriendManager for a friend update one frame later. Closing, by button or back-button event,
 * destroys the object. OnDestroy then unsubscribes, destroys the created groups and invokes the
 * close callback.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections.Generic;
using System.Collections;

using Platform.Login;
using Platform.Login.AuthV1;

public class FriendsDisplay : MonoBehaviour
{
	//************************ PUBLIC MEMBER VARIABLES

	public const string SUBSYSTEM = "FriendsDisplay";

	/// <summary>
	/// Identifier handed to AssetFactory to create the popup; it is also written into the failure
	/// log.
	/// </summary>
	private const int FRIENDS_DISPLAY_TID = 1780331024;

	[SerializeField]
	[Tooltip("Scroll rect to contain all the Friend Groups")]
	protected UnityEngine.UI.ScrollRect m_friendGroupScrollRect;
	/// <summary>
	/// Instantiated in list order by Init; null entries are skipped.
	/// </summary>
	[SerializeField]
	[Tooltip("List of Friend Group Prefabs to create in order")]
	protected List<EverFriendsGroup> m_friendGroupPrefabs = new List<EverFriendsGroup>();

	[SerializeField]
	[Header("Gifting")]
	protected LocalizedText m_counterText;

	[SerializeField]
	protected UnityEngine.UI.Button m_buttonSendAll;
	[SerializeField]
	protected UnityEngine.UI.Button m_buttonCollectAll;

	[SerializeField]
	protected UnityEngine.GameObject m_fxSendAll;

    [SerializeField]
    protected string m_SfxSendAll;

    [SerializeField]
    protected string m_SfxCollectAll;

	//************************ PROTECTED MEMBER VARIABLES
	protected List<EverFriendsGroup> m_friendGroupEntries = new List<EverFriendsGroup>();

	/// <summary>
	/// Set by DisplayFriends and invoked once from OnDestroy, however the popup is closed.
	/// </summary>
	private event Action OnUIClosed;

	//************************ PUBLIC STATIC FUNCTIONS

	public static FriendsDisplay DisplayFriends(Action a_uiClosed = null)
	{
        FriendsDisplay friendDisplayPrefab = AssetFactory.Instance().InstantiateComponent<FriendsDisplay>( FRIENDS_DISPLAY_TID );

		// On failure only an error is logged, and callers receive null.
		if (friendDisplayPrefab == null)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "DisplayFriends - Unable to create object using AssetPath - " + FRIENDS_DISPLAY_TID);
			return null;
		}

		RectTransform friendDisplayRect = friendDisplayPrefab.GetComponent<RectTransform>();
		Transform parent;
		if (Game.instance != null && Game.instance.uiManager != null)
		{
			parent = Game.instance.uiManager.Canvas.transform;
		}
		else
		{
			// Fallback when no game UI manager exists: the popup goes under the first Canvas found
			// in the scene.
			parent = ((Canvas)FindObjectOfType(typeof(Canvas))).transform;
		}

		EverUIUtils.SetParent(friendDisplayRect, parent, -1, true);

		// Init is called directly here, so the groups and event subscriptions exist as soon as
		// DisplayFriends returns, before Unity runs Start.
		friendDisplayPrefab.Init();

		// The modal event is posted only outside the feast hall. OnClickCloseButton applies the
		// same test before ModalPopupClosed, so the open and close notifications stay paired.
		if (Game.instance != null && Game.instance.StateMachine != null
			&& !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
		{
			Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
		}

		friendDisplayPrefab.OnUIClosed = a_uiClosed;

		if (FriendsIconAlertControl.OnDisplayedFriends != null)
		{
			FriendsIconAlertControl.OnDisplayedFriends();
		}

		return friendDisplayPrefab;
	}

	/// <summary>
	/// Sets Complete on the event's back-button data when it exists, then closes exactly as the
	/// close button does.
	/// </summary>
	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		BackButtonEventData backbuttonData = a_participant.GetDataByType<BackButtonEventData>();
		if (backbuttonData != null)
		{
			backbuttonData.Complete = true;
		}

		this.OnClickCloseButton();
	}

	private void Start()
	{
		// Registration depends on GameClient existing; OnDestroy applies the same check before
		// unregistering.
		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	private void Init()
	{
		for( int i = 0; i < m_friendGroupPrefabs.Count; ++i )
		{
			EverFriendsGroup prefab = m_friendGroupPrefabs[i];
			if( prefab != null )
			{
				EverFriendsGroup friendGroup = GameObject.Instantiate( prefab );
				if( friendGroup != null )
				{
					m_friendGroupEntries.Add( friendGroup );

					EverUIUtils.SetParent( friendGroup.GetComponent<RectTransform>(), m_friendGroupScrollRect.content, -1, true );
				}
			}
		}

		// Each subscription here is removed in OnDestroy. Adding one without its removal would
		// leave the static events holding a destroyed popup.
		LocalPlayerHandle.OnGiftStatsUpdated += OnGiftsUpdated;
		LocalPlayerHandle.OnBlockListUpdated += OnFriendsUpdated;
		LocalPlayerHandle.OnFriendRequestsUpdated += OnFriendsUpdated;
		LocalPlayerHandle.OnAccountFriendsUpdated += OnFriendsUpdated;
		LocalPlayerHandle.OnFriendStatsUpdated += OnFriendsUpdated;
		LocalPlayerHandle.OnFriendListUpdated += OnFriendsUpdated;
		LocalPlayerHandle.OnPendingFriendsUpdated += OnFriendsUpdated;
		LocalPlayerHandle.OnRecommendedFriendsUpdated += OnFriendsUpdated;

		Refresh();

		// The coroutine yields one frame (yield return null) before calling
		// FriendManager.UpdateFriends.
		StartCoroutine( UpdateFriendsCoroutine() );
	}

	private IEnumerator UpdateFriendsCoroutine() 
	{
		yield return null;
		FriendManager.Instance.UpdateFriends();
	}

	private void OnDestroy()
	{
		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, this.OnBackButton);
		}

		LocalPlayerHandle.OnGiftStatsUpdated -= OnGiftsUpdated;
		LocalPlayerHandle.OnBlockListUpdated -= OnFriendsUpdated;
		LocalPlayerHandle.OnFriendRequestsUpdated -= OnFriendsUpdated;
		LocalPlayerHandle.OnAccountFriendsUpdated -= OnFriendsUpdated;
		LocalPlayerHandle.OnFriendStatsUpdated -= OnFriendsUpdated;
		LocalPlayerHandle.OnFriendListUpdated -= OnFriendsUpdated;
		LocalPlayerHandle.OnPendingFriendsUpdated -= OnFriendsUpdated;
		LocalPlayerHandle.OnRecommendedFriendsUpdated -= OnFriendsUpdated;

		// Destroys every group created by Init and empties the list.
		ClearData();

		if (OnUIClosed != null)
		{
			OnUIClosed();
		}
	}

	private void ClearData()
	{
		for( int i = 0; i < m_friendGroupEntries.Count; ++i )
		{
			EverFriendsGroup friendGroup = m_friendGroupEntries[i];

			if( friendGroup != null )
			{
				Destroy( friendGroup.gameObject );
			}
		}
		m_friendGroupEntries.Clear();
	}

	/// <summary>
	/// Sums capacity and received counts over all gift stats. For example, stats with max 5
	/// received 2 and max 10 received 3 give AMOUNT 5 and TOTAL 15. A zero total hides the counter,
	/// which happens with no player handle or no stats.
	/// </summary>
	private void Refresh()
	{
		int totalSpace = 0;
		int totalReceived = 0;

		KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;

		if( localUser.playerHandle != null )
		{
			foreach( SocialGiftStats giftStats in localUser.playerHandle.GiftStats.Values )
			{
				totalSpace += giftStats.MaxQuantityReceived;
				totalReceived += giftStats.QuantityReceived;
			}
		}

		if( m_counterText != null )
		{
			if( totalSpace == 0 )
			{
				m_counterText.gameObject.SetActive( false );
			}
			else
			{
				m_counterText.gameObject.SetActive( true );

				m_counterText.m_madLibs.AddArg( "AMOUNT", totalReceived );
				m_counterText.m_madLibs.AddArg( "TOTAL", totalSpace );
				m_counterText.RefreshText();
			}
		}

		if( m_buttonCollectAll != null )
		{
			// Both buttons simply mirror FriendManager's current flags, so any button disabled
			// after a send becomes enabled again here if the flag allows.
			m_buttonCollectAll.interactable = FriendManager.Instance.CanCollectFriendGifts;
		}

		if( m_buttonSendAll != null )
		{
			m_buttonSendAll.interactable = FriendManager.Instance.CanSendFriendGifts;
		}
	}

	private void OnGiftsUpdated()
	{
		Refresh();
	}
	/// <summary>
	/// Friend changes refresh the gift display and also ask FriendManager to update the friends
	/// again.
	/// </summary>
	private void OnFriendsUpdated()
	{
		Refresh();
		FriendManager.Instance.UpdateFriends();
	}
	/// <summary>
	/// Overload for event delegates that pass an AuthenProvider; the provider is ignored.
	/// </summary>
	private void OnFriendsUpdated(AuthenProvider a_provider)
	{
		OnFriendsUpdated();
	}

	public void OnClickCloseButton()
	{
		if (Game.instance != null && Game.instance.StateMachine != null
			&& !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
		{
			Game.instance.ModalPopupClosed(false);
		}
		
		DestroyNoPostMessage();
	}

	/// <summary>
	/// Skips ModalPopupClosed, but destruction still runs OnDestroy, so unsubscribing, group
	/// cleanup and the close callback happen anyway.
	/// </summary>
	public void DestroyNoPostMessage()
	{
		Destroy( this.gameObject );
	}

	/// <summary>
	/// Checks the flag first; if sending isn't allowed, only the error sound plays.
	/// </summary>
	private void OnClickSendFriendGifts()
	{
		if( !FriendManager.Instance.CanSendFriendGifts )
		{
			Game.PlayGenericErrorSound();
			return;
		}

		FriendManager.Instance.SendFriendGifts( (PlayerHandle.PlayerHandleResult a_result) =>
		{
			Platform.Logging.Logger.LogStatus( SUBSYSTEM, a_result );

			// On success the sound and effect play and the send button is disabled until the next
			// Refresh re-reads CanSendFriendGifts.
			if( a_result == PlayerHandle.PlayerHandleResult.Success )
			{
                Game.PlaySoundByName( m_SfxSendAll, Game.GenericSoundBankID, null );

				if( m_fxSendAll != null )
				{
					m_fxSendAll.gameObject.SetActive( true );
				}

				if( m_buttonSendAll != null )
				{
					m_buttonSendAll.interactable = false;
				}
			}
			else
			{
				Game.PlayGenericErrorSound();
			}
		});
	}

	private void OnClickCollectFriendGifts()
	{
		if( !FriendManager.Instance.CanCollectFriendGifts )
		{
			Game.PlayGenericErrorSound();
			return;
		}

		// No callback is passed, so the collect sound plays immediately rather than waiting for a
		// result.
		FriendManager.Instance.CollectAllFriendGifts( null );
        Game.PlaySoundByName(m_SfxCollectAll, Game.GenericSoundBankID, null);
	}

	public void OnClickLeaderboardButton()
	{
		// Opens the leaderboard under the same parent as this popup and shows the pause banner;
		// the friends popup stays open.
		LeaderBoardPopupControl.Create(this.transform.parent, false, null);
		BackgroundBehavior.ShowPauseBanner(true);
	}

	//************************ DEBUG STATIC FUNCTIONS

	public static void PrintUsers( IUserProfile[] a_users, string a_relationship )
	{
		// Debug dump: one header line with the relationship and count, then one line per user,
		// sent as a single log message.
		System.Text.StringBuilder printString = new System.Text.StringBuilder();

		printString.AppendLine( string.Format( "PrintUsers - Type[{0}] : Count[{1}]", a_relationship, a_users.Length ) );

		KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;

		foreach( IUserProfile user in a_users )
		{
			KIWrapUser kiUser = user as KIWrapUser;

			string userName = kiUser.userName;
			// Shows "<null>" when the user's handle is missing or invalid.
			string facebookName = ( kiUser.playerHandle != null && kiUser.playerHandle.isValidHandle ) ? kiUser.playerHandle.userName : "<null>";
			string friend = kiUser.isFriend.ToString();
			string hasGift = localUser.playerHandle.HasGift( kiUser ).ToString();
			string hasFriend = localUser.playerHandle.HasFriend( kiUser ).ToString();

			printString.AppendLine( string.Format( "  FBName[{0}] HandleName[{1}] KIFriend[{2}] FBFriend[{3}] HasGift[{4}]", userName, facebookName, hasFriend, friend, hasGift ) );
		}

		// Logged at error level.
		Platform.Logging.Logger.LogError( SUBSYSTEM, printString );
	}
}
