/*
 * Lists the users the local player has blocked and opens the block-user popup. Start subscribes
 * one reload handler to the local player handle's list-change events, and OnDestroy removes the
 * same subscriptions before the base teardown. Each event reloads the blocked list through
 * LoadUsers, whose callback passes the users to the base group's Refresh. The block button pings
 * the server first and opens the popup only when a connection is available.
 */
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class EverBlockedFriendsGroup : EverFriendsGroup
{
    protected override void Start()
    {
        base.Start();

        // These events are reached through the type, not an instance, so the subscriptions would
        // outlive this component unless OnDestroy removes them.
        LocalPlayerHandle.OnBlockListUpdated += OnFriendsChanged;
        LocalPlayerHandle.OnFriendRequestsUpdated += OnFriendsChanged;
        LocalPlayerHandle.OnAccountFriendsUpdated += OnFriendsChanged;
        LocalPlayerHandle.OnFriendStatsUpdated += OnFriendsChanged;
        LocalPlayerHandle.OnFriendListUpdated += OnFriendsChanged;
        LocalPlayerHandle.OnPendingFriendsUpdated += OnFriendsChanged;
        LocalPlayerHandle.OnRecommendedFriendsUpdated += OnFriendsChanged;
    }

    protected override void OnDestroy()
    {
        LocalPlayerHandle.OnBlockListUpdated -= OnFriendsChanged;
        LocalPlayerHandle.OnFriendRequestsUpdated -= OnFriendsChanged;
        LocalPlayerHandle.OnAccountFriendsUpdated -= OnFriendsChanged;
        LocalPlayerHandle.OnFriendStatsUpdated -= OnFriendsChanged;
        LocalPlayerHandle.OnFriendListUpdated -= OnFriendsChanged;
        LocalPlayerHandle.OnPendingFriendsUpdated -= OnFriendsChanged;
        LocalPlayerHandle.OnRecommendedFriendsUpdated -= OnFriendsChanged;

        base.OnDestroy();
    }

    protected override void LoadUsers()
    {
        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

        if (localUser.playerHandle != null)
        {
            localUser.playerHandle.LoadUsersByRelationship(
                LocalPlayerHandle.Relationship.BlockedUser,
                delegate(IUserProfile[] a_blockedUsers)
                {
                    // Unity's overloaded equality reports a destroyed component as null, so a
                    // reply that arrives after this group is destroyed is dropped.
                    if (this == null)
                        return;

                    List<KIWrapUser> blockedUsers = new List<KIWrapUser>();
                    // Cast requires every returned profile to be a KIWrapUser.
                    blockedUsers.AddRange(a_blockedUsers.Cast<KIWrapUser>());

                    Refresh(blockedUsers);
                });
        }
    }

    protected override void RefreshTitle()
    {
        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        if (localUser == null)
            return;
    }

    private void OnFriendsChanged()
    {
        // Updates that arrive while the group is inactive or disabled are ignored, so a hidden
        // list is not reloaded.
        if (!base.isActiveAndEnabled)
            return;

        LoadUsers();
    }

    /// <summary>
    /// Overload for events that pass an AuthenProvider; the provider is ignored and the same reload
    /// runs.
    /// </summary>
    private void OnFriendsChanged(AuthenProvider a_provider)
    {
        OnFriendsChanged();
    }

    public void OnClickBlockUser()
    {
        MonoSingleton<LoginManager>.Instance.PingServer(PopupAddFriend);
    }

    private void PopupAddFriend(PingService a_ping, ReachabilityStatus a_status)
    {
        // A missing or limited connection, or a failed ping even on a good connection, shows the
        // no-connection message instead of the block popup.
        if (a_status == ReachabilityStatus.No_Connection
            || a_status == ReachabilityStatus.Mobile_Limited
            || a_status == ReachabilityStatus.WiFi_Limited
            || !a_ping.IsSuccessful)
        {
            GenericPopupControl.DisplayWindow(
                string.Empty,
                MonoSingleton<FriendManager>.Instance.NoConnection.Text,
                GenericPopupControl.ButtonType.OK
            );
        }
        else
        {
            BlockUserPopupControl.DisplayWindow();
        }
    }
}
