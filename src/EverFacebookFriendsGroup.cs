/*
 * Shows the local player's Facebook-linked account friends as a friend list and offers a way to
 * invite others. Start subscribes one reload handler to every friend-related change event on
 * LocalPlayerHandle, and OnDestroy removes the same subscriptions. Each event therefore makes the
 * inherited list reload while the component is active. LoadUsers asks the player handle for
 * account friends under the Facebook provider and passes them to the inherited Refresh. Refresh's
 * empty-list hook here also decides whether to show a login prompt. The add-friend button first
 * pings the server, then either reports no connection or opens the platform's invite dialog.
 */
using System.Collections.Generic;
using System.Linq;

using Platform;
using Platform.Utility;

using UnityEngine;
using UnityEngine.SocialPlatforms;

public class EverFacebookFriendsGroup : EverFriendsGroup
{
	[SerializeField]
	[Tooltip("Prompt to turn on if the player is not logged in to Facebook")]
	protected GameObject m_loginPrompt = null;

	[SerializeField]
	[Tooltip("Text of invitation message sent to friends.")]
	protected LocalizationText m_invitation = null;

	protected override void Start()
	{
		base.Start();

		// Whichever OnFriendsChanged overload fits each event's delegate type, the result is the
		// same reload through LoadUsers.
		Platform.Login.LocalPlayerHandle.OnBlockListUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendRequestsUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnAccountFriendsUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendStatsUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendListUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnPendingFriendsUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnRecommendedFriendsUpdated += this.OnFriendsChanged;
	}

	protected override void OnDestroy()
	{
		// These events are static, so any subscription left behind would keep calling into a
		// destroyed component; keep this list in step with the one in Start.
		Platform.Login.LocalPlayerHandle.OnBlockListUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendRequestsUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnAccountFriendsUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendStatsUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendListUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnPendingFriendsUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnRecommendedFriendsUpdated -= this.OnFriendsChanged;

		base.OnDestroy();
	}

	protected override void LoadUsers()
	{
		Platform.Login.AuthV1.KIWrapLocalUser user = Social.localUser as Platform.Login.AuthV1.KIWrapLocalUser;

		// Nothing is loaded while the local user has no player handle; the list keeps whatever
		// panels it already had.
		if (user.playerHandle != null)
		{
			user.playerHandle.LoadUsersByRelationship(Platform.Login.LocalPlayerHandle.Relationship.AccountFriend, delegate(IUserProfile[] a_facebookFriends) 
			{
				// The callback can arrive after the component is destroyed; Unity's overloaded ==
				// makes this test true for a destroyed object, so the result is dropped.
				if (this == null) { return; }

				List<Platform.Login.AuthV1.KIWrapUser> friends = new List<Platform.Login.AuthV1.KIWrapUser>();
				// Every returned profile is cast to KIWrapUser; Refresh later keeps only those
				// with a valid player handle.
				friends.AddRange(a_facebookFriends.Cast<Platform.Login.AuthV1.KIWrapUser>());

				Refresh(friends);
			}, Platform.Login.AuthenProvider.AP_FACEBOOK);
		}
	}

	protected override void DisplayEmptyMessage(bool a_empty)
	{
		base.DisplayEmptyMessage(a_empty);

		if (m_loginPrompt != null)
		{
			// The prompt shows only when the list is empty, no login is in progress and the
			// current provider is not Facebook; an empty list while logged in through Facebook
			// shows no prompt.
			bool loperEnabled = a_empty && MonoSingleton<LoginManager>.Instance.Status != LoginManager.LoginStatus.LOGGING_IN && Platform.Login.AuthV1.LoginClient.Instance().GetAuthenProvider() != Platform.Login.AuthenProvider.AP_FACEBOOK;
			m_loginPrompt.SetActive(loperEnabled);
		}
	}

	void OnFriendsChanged()
	{
		// Events that arrive while disabled are ignored, since OnEnable rebuilds and reloads the
		// list anyway.
		if (!this.isActiveAndEnabled) { return; }

		LoadUsers();
	}

	void OnFriendsChanged(Platform.Login.AuthenProvider a_provider)
	{
		OnFriendsChanged();
	}

	public void OnClickAddFriend()
	{
		// Without an invitation text there is nothing to send, so the click does nothing.
		if (m_invitation == null) { return; }

		MonoSingleton<LoginManager>.Instance.PingServer(PopupAddFriend);
	}

	private void PopupAddFriend(PingService a_ping, ReachabilityStatus a_status)
	{
		// Limited or absent reachability shows the no-connection popup without looking at the
		// ping; any other status depends on whether the ping succeeded.
		switch (a_status)
		{
			case ReachabilityStatus.No_Connection:
			case ReachabilityStatus.Mobile_Limited:
			case ReachabilityStatus.WiFi_Limited:
				GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<FriendManager>.Instance.NoConnection.Text, GenericPopupControl.ButtonType.OK);
				break;
			default:
				if (!a_ping.IsSuccessful)
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<FriendManager>.Instance.NoConnection.Text, GenericPopupControl.ButtonType.OK);
					break;
				}

				Platform.Login.ISocialPlatformExt friendsClient = Social.Active as Platform.Login.ISocialPlatformExt;

				// The invite needs the active social platform to implement ISocialPlatformExt;
				// otherwise the click ends silently.
				if (friendsClient == null) { return; }

				// Invites only people who are not yet users, with the localized invitation text as
				// the message.
				friendsClient.InviteFriends(m_invitation.Text, string.Empty, Platform.Login.InviteFilter.NonUsers, null, null);
				break;
		}
	}
}
