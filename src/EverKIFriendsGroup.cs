/*
 * Shows the local player's in-game friends together with pending friends, plus a total/maximum
 * friend counter. As in the other groups, Start subscribes a reload handler to each friend-related
 * LocalPlayerHandle event, and OnDestroy removes them. LoadUsers chains two asynchronous requests,
 * pending friends first and then friends inside the first callback, and merges both into one list
 * for the inherited Refresh. Sorting puts friends and the local player before pending friends. The
 * search button pings the server before opening the add-friend popup on the game canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Platform;
using Platform.Utility;

using UnityEngine;
using UnityEngine.SocialPlatforms;

public class EverKIFriendsGroup : EverFriendsGroup
{
	[SerializeField]
	protected LocalizedText m_totalFriendsText = null;

	protected override void Start()
	{
		base.Start();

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
		Platform.Login.AuthV1.KIWrapLocalUser localUser = Social.localUser as Platform.Login.AuthV1.KIWrapLocalUser;

		// Loads only while the local user has a valid player handle; otherwise the current panels
		// stay as they are.
		if (localUser.playerHandle != null && localUser.playerHandle.isValidHandle)
		{
			// The friends request is issued only after the pending request returns, so both arrays
			// are in scope together in the inner callback.
			localUser.playerHandle.LoadUsersByRelationship(Platform.Login.LocalPlayerHandle.Relationship.PendingFriend, delegate(IUserProfile[] a_pending)
			{
				localUser.playerHandle.LoadUsersByRelationship(Platform.Login.LocalPlayerHandle.Relationship.Friend, delegate(IUserProfile[] a_friends)
				{
					// The destroyed-object check sits in the inner callback because that is where
					// the component's state is touched.
					if (this == null) { return; }

					List<Platform.Login.AuthV1.KIWrapUser> friends = new List<Platform.Login.AuthV1.KIWrapUser>();
					friends.AddRange(a_friends.Cast<Platform.Login.AuthV1.KIWrapUser>());
					// Friends are added before pending users, but SortPanels decides the shown
					// order.
					friends.AddRange(a_pending.Cast<Platform.Login.AuthV1.KIWrapUser>());
					
					Refresh(friends);
				});
			});
		}
	}

	protected override void RefreshTitle()
	{
		Platform.Login.AuthV1.KIWrapLocalUser localUser = Social.localUser as Platform.Login.AuthV1.KIWrapLocalUser;

		// The counter uses the handle's overall and maximum friend counts, not the number of
		// panels, so the display limit does not affect it.
		if (localUser == null || localUser.playerHandle == null || !localUser.playerHandle.isValidHandle) { return; }
		
		if (m_totalFriendsText != null)
		{
			m_totalFriendsText.m_madLibs.Clear();
			m_totalFriendsText.m_madLibs.AddArg("TOTAL", localUser.playerHandle.OverallFriendCount);
			m_totalFriendsText.m_madLibs.AddArg("MAX", localUser.playerHandle.MaximumFriendCount);
			m_totalFriendsText.RefreshText();
		}
	}

	protected override void SortPanels(List<FriendPanel> a_panelList)
	{
		if (a_panelList.IsNullOrEmpty())
			return;
		a_panelList.Sort(
			delegate(FriendPanel lhs, FriendPanel rhs)
			{
				bool rhsIsFriend = rhs.IsKIFriend || rhs.IsPlayer;
				bool lhsIsFriend = lhs.IsKIFriend || lhs.IsPlayer;
				// For booleans, rhs.CompareTo(lhs) puts true before false, so friends and the
				// local player come first.
				int cmp = rhsIsFriend.CompareTo(lhsIsFriend);
				if (cmp != 0)
				{
					return cmp;
				}

				// By the same rule, pending friends come next among the rest.
				cmp = rhs.IsPendingFriend.CompareTo(lhs.IsPendingFriend);
				if (cmp != 0)
				{
					return cmp;
				}

				// FriendData ordering applies unless both panels are pending; two pending users
				// are ordered by name alone.
				if (!rhs.IsPendingFriend || !lhs.IsPendingFriend)
				{
					cmp = (lhs.FriendData == null).CompareTo(rhs.FriendData == null);
					if (cmp != 0)
					{
						return cmp;
					}

					if (rhs.FriendData != null && lhs.FriendData != null)
					{
						cmp = rhs.FriendData.CompareTo(lhs.FriendData);
						if (cmp != 0)
						{
							return cmp;
						}
					}
				}

				// The final tie-break is the player handle's userName, ascending.
				return lhs.User.playerHandle.userName.CompareTo(rhs.User.playerHandle.userName);
			}
			);
	}

	private void OnFriendStatsUpdated()
	{
		RefreshTitle();
	}

	void OnFriendsChanged()
	{
		if (!this.isActiveAndEnabled) { return; }

		LoadUsers();
	}

	void OnFriendsChanged(Platform.Login.AuthenProvider a_provider)
	{
		OnFriendsChanged();
	}

	public void OnClickSearchFriends()
	{
		// The popup is parented to the game's UI canvas, so the click is ignored until that canvas
		// exists.
		if (Game.instance == null || Game.instance.uiManager == null || Game.instance.uiManager.Canvas == null) { return; }

		MonoSingleton<LoginManager>.Instance.PingServer(PopupAddFriend);
	}

	private void PopupAddFriend(PingService a_ping, ReachabilityStatus a_status)
	{
		// Limited or absent reachability, or a failed ping, shows the no-connection popup instead
		// of the search popup.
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

				AddFriendPopupControl.Create(Game.instance.uiManager.Canvas.transform);
				break;
		}
	}
}
