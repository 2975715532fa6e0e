/*
 * Shows one popup that lists the local player's friends, recommended friends and Facebook friends,
 * so the player can pick some of them and invite them to a time gate. Create builds the shared
 * instance or moves it to a new parent, and Init records the time gate and its current
 * participants. Start subscribes to friend-update events and runs a coroutine that loads the three
 * lists in turn, then builds a capped, participant-free panel section under each list's header and
 * auto-selects some panels. Invite sends the checked users in one request, and its completion
 * shows a result popup and closes the menu on success through the static Destroy.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections.Generic;
using System.Text;

using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Logging;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class TimeGateInviteMenu : MonoBehaviour
{
	private const int TIMEGATE_INVITE_MENU_TID = 1058969613;
	private const int TIMEGATE_INVITE_PANEL_TID = 1800303404;
	/// <summary>
	/// Limits how many new panels one UpdateList call creates; panels that are only reactivated do
	/// not count toward it.
	/// </summary>
	private const int MAX_LIST_ITEMS = 50;

	public const string SUBSYSTEM = "TimeGateInviteMenu";

	//Prefabs
	[SerializeField]
	private GameObject m_playerListContent = null;
	[SerializeField]
	private GameObject m_KIFriendsHeader = null;
	[SerializeField]
	private GameObject m_recommendedFriendsHeader = null;
	[SerializeField]
	private GameObject m_facebookFriendsHeader = null;
	[SerializeField]
	private GameObject m_loadingIndicatorAnchor = null;
	[SerializeField]
	private GameObject m_buttonsAnchor = null;
	[SerializeField]
	private GameObject m_listAnchor = null;

	[SerializeField]
	private int m_inviteAutoSelectAmount = -1;
	[SerializeField]
	private List<Animator> m_listToggleAnims = new List<Animator>();

	/// <summary>
	/// The one shared menu that Create reuses and Destroy clears.
	/// </summary>
	private static TimeGateInviteMenu m_instance = null;

	/// <summary>
	/// Looks up by Dictionary equality, so a later refresh reuses a panel only when its new record
	/// equals a stored key under EverFriendData's Equals and GetHashCode.
	/// </summary>
	protected Dictionary<FriendManager.EverFriendData, TimeGateInvitePlayerPanel> m_entries = new Dictionary<FriendManager.EverFriendData, TimeGateInvitePlayerPanel>();
	/// <summary>
	/// Handle IDs of users already in the time gate, filled by Init, whom UpdateList leaves out.
	/// </summary>
	private List<string> m_participants = new List<string>();
	private TimeGateInstance m_timeGate = null;

	private GameObject m_invitePanelPrefabCache = null;

	/// <summary>
	/// Non-null while a load is running, so overlapping friend-update events start at most one
	/// coroutine.
	/// </summary>
	private Coroutine m_friendRefreshCR = null;

	public static TimeGateInviteMenu Create(Transform a_parent)
    {
		if(m_instance == null)
        {
			// Built from the asset factory only when no menu exists; otherwise the existing one is
			// just reparented below.
			m_instance = AssetFactory.Instance().InstantiateComponent<TimeGateInviteMenu>(TIMEGATE_INVITE_MENU_TID);
        }

		EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), a_parent);
		return m_instance;
    }

	public static void Destroy()
    {
		if(m_instance != null)
        {
			Destroy(m_instance.gameObject);
        }
		// Unity's Destroy is deferred, so the object's OnDestroy runs later, but clearing the
		// field now lets the next Create build a new menu.
		m_instance = null;
    }

	public void Init(TimeGateInstance a_timeGate)
    {
		m_timeGate = a_timeGate;
		m_timeGate.GetParticipants().ForEach((ZenvaTor.TimeGateParticipantData player) =>
		{
			m_participants.Add(player.m_userHandleID);
		});
	}

	private void Start()
	{
		//set singleton instance here because Destroy in OnExit is delayed
		if (m_instance == null)
		{
			m_instance = this;
		}

		//Subscribe to the local player through it's PlayerHandle
		LocalPlayerHandle.OnAccountFriendsUpdated += OnFriendsUpdated;
		LocalPlayerHandle.OnFriendListUpdated += OnFriendsUpdated;
		LocalPlayerHandle.OnRecommendedFriendsUpdated += OnFriendsUpdated;

		// The spinner stays hidden and the list and buttons stay shown until Invite has a request
		// pending.
		EnableLoadingIndicator(false);

		//First things first - go cache the prefab we need and register for the menu close button callback.
		m_invitePanelPrefabCache = AssetCacher.Instance.CacheAsset<GameObject>(TIMEGATE_INVITE_PANEL_TID, 1, AssetCacher.FlushMethod.Remove);

		if (GameClient.HasInstance)
		{
			//Register for the back button closing this menu
			GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}

		// The coroutine yields a frame before loading, so Init, if called right after Create, sets
		// the participants before any list is built.
		StartFriendRefreshCR();

		foreach (Animator it in m_listToggleAnims)
		{
			if (it != null)
			{
				// Section headers start open, matching panels that are created active.
				it.SetBool("bOpen", true);
			}
		}
	}

	private void StartFriendRefreshCR()
    {
		if(m_friendRefreshCR == null)
        {
			m_friendRefreshCR = StartCoroutine(RefreshFriendsCR());
        }
    }

	/// <summary>
	/// Each relationship load is started from the previous one's callback (friends, then
	/// recommended, then Facebook account friends), and only the innermost callback stores all
	/// three arrays and releases the wait. When all three come back empty or null, the whole chain
	/// is requested again on the next frame. Once any list has members the panels are built, and
	/// m_friendRefreshCR is cleared so a later friend-update event can start a new load.
	/// </summary>
	private System.Collections.IEnumerator RefreshFriendsCR()
    {
		//wait one frame so there's no collisions with Friendmanager
		yield return null;

		//Load friend users
		IUserProfile[] friends = null;
		IUserProfile[] recommended = null;
		IUserProfile[] facebook = null;

		bool friendsReceived = false;
		while (true)
        {
			bool waitingForRelationships = true;
			// Social.localUser must be a KIWrapLocalUser here, since its playerHandle runs the
			// loads.
			KIWrapLocalUser local = Social.localUser as KIWrapLocalUser;
			local.playerHandle.LoadUsersByRelationship(LocalPlayerHandle.Relationship.Friend,
				(IUserProfile[] a_friends) =>
				{
					local.playerHandle.LoadUsersByRelationship(LocalPlayerHandle.Relationship.RecommendedFriend,
						(IUserProfile[] a_recommended) =>
						{
							local.playerHandle.LoadUsersByRelationship(LocalPlayerHandle.Relationship.AccountFriend,
								(IUserProfile[] a_facebook) =>
								{
									friends = a_friends;
									recommended = a_recommended;
									facebook = a_facebook;

									waitingForRelationships = false;
								},
								AuthenProvider.AP_FACEBOOK
							);
						}
					);
				}
			);

			// Yields one frame at a time until the Facebook callback clears the flag.
			while (waitingForRelationships)
			{
				yield return null;
			}

			if (friends != null && friends.Length > 0)
			{
				friendsReceived = true;
			}

			if (recommended != null && recommended.Length > 0)
			{
				friendsReceived = true;
			}

			if(facebook != null && facebook.Length > 0)
            {
				friendsReceived = true;
            }

			if (friendsReceived)
				break;

			yield return null;
		};

		ProcessFriends(friends, recommended, facebook);
		m_friendRefreshCR = null;
	}

	/// <summary>
	/// Panels are added in the order friends, Facebook, recommended, and then AutoSelect runs. Each
	/// section goes directly under its own header, so the header objects, not this order, decide
	/// where the sections sit in the list.
	/// </summary>
	private void ProcessFriends(IUserProfile[] a_friends, IUserProfile[] a_recommended, IUserProfile[] a_facebook)
    {
		//Process friends
		FriendManager.EverFriendData[] data = new FriendManager.EverFriendData[a_friends.Length];
		for (int i = 0; i < data.Length; ++i)
		{
			data[i] = new FriendManager.EverFriendData(a_friends[i] as KIWrapUser);
		}
		// Array.Sort with no comparer orders by EverFriendData's own IComparable implementation.
		Array.Sort(data);
		UpdateList(m_KIFriendsHeader, ref data);

		//Process Facebook friends
		data = new FriendManager.EverFriendData[a_facebook.Length];
		for (int i = 0; i < data.Length; ++i)
		{
			data[i] = new FriendManager.EverFriendData(a_facebook[i] as KIWrapUser);
		}
		Array.Sort(data);
		UpdateList(m_facebookFriendsHeader, ref data);

		//Process recommended friends
		data = new FriendManager.EverFriendData[a_recommended.Length];
		for (int i = 0; i < data.Length; ++i)
		{
			data[i] = new FriendManager.EverFriendData(a_recommended[i] as KIWrapUser);
		}
		Array.Sort(data);
		UpdateList(m_recommendedFriendsHeader, ref data);

		AutoSelect();
	}
	/// <summary>
	/// j walks every record, while i counts only newly created panels, so the loop stops after
	/// MAX_LIST_ITEMS new panels or at the end of the data. Each new panel is inserted right after
	/// firstSibling, which reverses the order: sorted records A, B, C end up as header, C, B, A. A
	/// record already shown is only reactivated, so a refresh does not duplicate rows.
	/// </summary>
	protected void UpdateList(GameObject firstSibling, ref FriendManager.EverFriendData[] a_data)
	{
		FriendManager.EverFriendData player = null;
		TimeGateInvitePlayerPanel currententry = null;
		for (int i = 0, j=0; j < a_data.Length && i < MAX_LIST_ITEMS; ++j)
		{
			player = a_data[j];

			if (player == null)
				continue;

			// Skips records with no user or handle, and users who are already participants in the
			// time gate.
			if (player.User == null || player.User.playerHandle == null || m_participants.Contains(player.User.playerHandle.id))
			{
				continue;
			}

			PlayerHandle handle = player.User.playerHandle;
			// Invalid handles, or handles with a blank id or user name, get no panel.
			if (!handle.isValidHandle ||
				String.IsNullOrEmpty(handle.id) || String.IsNullOrEmpty(handle.userName))
			{
				continue;
			}

			// An existing panel is switched back on, since a collapsed section leaves it inactive,
			// instead of a second one being made.
			if (m_entries.TryGetValue(player, out currententry) && currententry != null)
			{
				if (currententry.gameObject != null)
				{
					currententry.gameObject.SetActive(true);
				}
			}
			else
			{
				currententry = TimeGateInvitePlayerPanel.Create(m_playerListContent.transform, firstSibling, m_invitePanelPrefabCache);

				// A failed creation is skipped and does not count toward the cap.
				if (currententry == null)
					continue;

				m_entries[player] = currententry;
				currententry.Init(player, m_timeGate);

				++i;
			}
		}
		// Logs every mapped entry from all sections, not only those added in this call.
		if (m_entries.Count > 0)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Invite list:\n");
			foreach (KeyValuePair<FriendManager.EverFriendData, TimeGateInvitePlayerPanel> entry in m_entries)
			{
				if (entry.Value == null)
					continue;

				string name = entry.Key.HandleName;

				sb.Append(name + ", is invited: " + entry.Value.IsInvited + "\n");
			}
			Logger.LogStatus(SUBSYSTEM, sb.ToString());
		}
	}

	/// <summary>
	/// Checks panels in hierarchy order across all sections and skips headers, which have no panel
	/// component, and panels whose toggle is disabled for a pending invite. With
	/// m_inviteAutoSelectAmount 3 and children header, p1, p2 (disabled), p3, p4: p1, p3 and p4 are
	/// checked and the loop stops.
	/// </summary>
	private void AutoSelect()
	{
		if (m_inviteAutoSelectAmount == 0)
			return;

		int selectAmount = 0;
		for (int i = 0; i < m_playerListContent.transform.childCount; ++i)
		{
			TimeGateInvitePlayerPanel panel = m_playerListContent.transform.GetChild(i).GetComponent<TimeGateInvitePlayerPanel>();
			if (panel && panel.PlayerSelect.enabled)
			{
				panel.PlayerSelect.isOn = true;
				++selectAmount;

				if (m_inviteAutoSelectAmount != -1 && selectAmount >= m_inviteAutoSelectAmount)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Acts as a select-all switch. The last panel in dictionary enumeration order whose toggle is
	/// enabled decides the direction: if that toggle is on, every enabled toggle is turned off,
	/// otherwise every enabled toggle is turned on. Disabled toggles are never changed.
	/// </summary>
	public void SelectAll()
    {
		if(m_entries.Count > 0)
        {
			TimeGateInvitePlayerPanel[] myKeys = new TimeGateInvitePlayerPanel[m_entries.Count];
			m_entries.Values.CopyTo(myKeys, 0);

			//Get the last entry, which should be enabled
			int player_index = myKeys.Length - 1;
			while(!myKeys[player_index].PlayerSelect.enabled)
            {
				player_index--;
				// Every toggle is disabled, so there is nothing to switch.
				if (player_index < 0)
					return;
            }

			if(myKeys[player_index].PlayerSelect.isOn)
            {
				Array.ForEach(myKeys, a => {
					if (a.PlayerSelect.enabled)
					{
						a.PlayerSelect.isOn = false;
					}
				});
			}
			else
			{
				Array.ForEach(myKeys, a => {
					if (a.PlayerSelect.enabled)
					{
						a.PlayerSelect.isOn = true;
					}
				});
			}
        }
    }

	/// <summary>
	/// Flips the active state of each panel that follows the header, up to the first child without
	/// a panel component, which is the next header. GetComponent also finds panels on inactive
	/// objects, so a second call reopens a collapsed section. The header's bOpen animator flag is
	/// flipped to match.
	/// </summary>
	public void ToggleSection(GameObject a_firstchild)
	{
		//get index of first item in section
		int index = a_firstchild.transform.GetSiblingIndex() + 1;

		//Find every InvitePlayerPanel until another object is present
		TimeGateInvitePlayerPanel panel;
		for (; index < m_playerListContent.transform.childCount; ++index)
		{
			panel = m_playerListContent.transform.GetChild(index).GetComponent<TimeGateInvitePlayerPanel>();
			if (panel)
			{
				panel.gameObject.SetActive(!panel.gameObject.activeSelf);
			}
			else
			{
				break;
			}
		}

		Animator anim = a_firstchild.GetComponentInChildren<Animator>();
		if (anim)
		{
			anim.SetBool("bOpen", !anim.GetBool("bOpen"));
		}
	}

	/// <summary>
	/// Logs and sends every user whose toggle is on in one request. The spinner appears only if
	/// InviteTimeGateUsers reports that the request was sent; otherwise the menu stays as it is.
	/// With nothing selected the button simply closes the menu.
	/// </summary>
	public void Invite()
	{
		List<KIWrapUser> users = new List<KIWrapUser>();
		foreach (KeyValuePair<FriendManager.EverFriendData, TimeGateInvitePlayerPanel> pair in m_entries)
		{
			if (pair.Value.PlayerSelect.isOn)
			{
				users.Add(pair.Key.User);
			}
		}
		
		if (users.Count > 0)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Invites sent to:\n");

			for(int i=0; i<users.Count; ++i)
            {
				KIWrapUser user = users[i];
				if (user.playerHandle != null)
				{
					sb.Append(user.playerHandle.userName + ", is friend: " + user.playerHandle.isFriend + "\n");
				}
				else
				{
					sb.Append("null player handle: " + user.userName + "\n");
				}
			}
			Logger.LogStatus(SUBSYSTEM, sb.ToString());

			if (m_timeGate.InviteTimeGateUsers(users, InviteTimeGateUsersComplete))
			{
				EnableLoadingIndicator(true);
			}
		}
		else
		{
			OnExit();
		}
	}

	/// <summary>
	/// The spinner is hidden before the popup appears. Statuses not listed here fall to the default
	/// failure text.
	/// </summary>
	private void InviteTimeGateUsersComplete(ZenvaTor.InviteTimeGateResponse.Status a_status)
    {
		EnableLoadingIndicator(false);

		//Determine what message to display on failure
		LocalizationText responseText = null;
		ZenvaTor.InviteTimeGateResponse.Status invite_status = a_status;

		switch(invite_status)
        {
			case ZenvaTor.InviteTimeGateResponse.Status.SUCCESS:
				MonoSingleton<MarketingManager>.Instance.PostEvent("timegateInvite");
				responseText = MonoSingleton<TimeGateManager>.Instance.InviteSentText;
				break;
			case ZenvaTor.InviteTimeGateResponse.Status.FAIL_INVALID:
				responseText = MonoSingleton<TimeGateManager>.Instance.InviteFailedInvalidText;
				break;
			case ZenvaTor.InviteTimeGateResponse.Status.FAIL_COMPLETE:
				responseText = MonoSingleton<TimeGateManager>.Instance.InviteFailedCompleteText;
				break;
			case ZenvaTor.InviteTimeGateResponse.Status.FAIL_FULL:
				responseText = MonoSingleton<TimeGateManager>.Instance.InviteFailedFullText;
				break;
			case ZenvaTor.InviteTimeGateResponse.Status.FAIL_ALREADY_INVITED:
				responseText = MonoSingleton<TimeGateManager>.Instance.InviteFailedAlreadyInvitedText;
				break;
            default:
				responseText = MonoSingleton<TimeGateManager>.Instance.InviteFailedDefaultText;
				break;
        }

		GenericPopupControl.DisplayWindow(string.Empty, responseText.Text, GenericPopupControl.ButtonType.OK);

		// The menu closes only on success, so after a failure the list stays open for another try.
		if (a_status == ZenvaTor.InviteTimeGateResponse.Status.SUCCESS)
		{
			OnExit();
		}
	}

	/// <summary>
	/// Goes through the static Destroy, so it removes whichever menu m_instance holds and clears
	/// the field.
	/// </summary>
	public void OnExit()
    {
		Destroy();
    }
	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		// Marks the back-button event as handled when it carries BackButtonEventData.
		if (a_participant.GetDataByType<BackButtonEventData>() != null)
		{
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}

		OnExit();
	}

	private void OnDestroy()
	{
		// Stops any running load and removes the same subscriptions and back-button handler that
		// Start added.
		StopAllCoroutines();

		LocalPlayerHandle.OnAccountFriendsUpdated -= OnFriendsUpdated;
		LocalPlayerHandle.OnFriendListUpdated -= OnFriendsUpdated;
		LocalPlayerHandle.OnRecommendedFriendsUpdated -= OnFriendsUpdated;

		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	/// <summary>
	/// Two overloads let one method name attach to both the parameterless events and the
	/// provider-taking event. Events that arrive while a load is running are dropped, not queued.
	/// </summary>
	private void OnFriendsUpdated()
	{
		StartFriendRefreshCR();
	}

	private void OnFriendsUpdated(AuthenProvider a_provider)
	{
		StartFriendRefreshCR();
	}

	// Display the loading indicator and hide all buttons and the list
	private void EnableLoadingIndicator(bool a_val)
	{
		// Toggle the loading indicator
		if (m_loadingIndicatorAnchor != null)
			m_loadingIndicatorAnchor.SetActive(a_val);

		// Toggle the buttons
		if (m_buttonsAnchor != null)
			m_buttonsAnchor.SetActive(!a_val);

		// Toggle the friend lists
		if (m_listAnchor != null)
			m_listAnchor.SetActive(!a_val);
	}
}
