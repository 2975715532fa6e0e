/*
 * Shows the friends icon's alert while friend requests exist that have not been displayed yet, or
 * while friend gifts can be collected. Request data is loaded asynchronously whenever the local
 * player's friend requests change, and any call to the static OnDisplayedFriends marks them as
 * seen on every subscribed instance. The badge itself is refreshed by the inherited shared timer.
 */
using System;

using Platform;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;

using UnityEngine;
using UnityEngine.SocialPlatforms;

using Analytics = Platform.Analytics.Analytics;


public class FriendsIconAlertControl : IconAlertControl
{
    private bool m_hasFriendInvites;
    private bool m_hasSeenFriendInvites;

	/// <summary>
	/// Static, so one invocation reaches every live instance that registered in Start.
	/// </summary>
	public static Action OnDisplayedFriends;

	protected override void Start()
	{
        base.Start();
		RegisterEvents();
        // Loads the requests once at start, because the update event may not fire until requests
        // change.
        OnFriendInvitesUpdated();
    }

    private void OnDestroy()
    {
        UnregisterEvents();
    }

    private void RegisterEvents()
    {
        LocalPlayerHandle.OnFriendRequestsUpdated += OnFriendInvitesUpdated;
		OnDisplayedFriends += HandleDisplayedFriends;
    }

    private void UnregisterEvents()
    {
        LocalPlayerHandle.OnFriendRequestsUpdated -= OnFriendInvitesUpdated;
		OnDisplayedFriends -= HandleDisplayedFriends;
    }

    /// <summary>
    /// Returns without changing state if the social local user is not the wrapped type or has no
    /// valid handle. The flags then change only when the asynchronous load calls back.
    /// </summary>
    private void OnFriendInvitesUpdated()
    {
        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
		if (localUser == null || localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
			return;

		localUser.playerHandle.LoadUsersByRelationship(LocalPlayerHandle.Relationship.FriendRequest, (IUserProfile[] a_requests) => {
			m_hasFriendInvites = !a_requests.IsNullOrEmpty();
            // Each reload counts as new, so the badge can come back even after the list was
            // displayed.
            m_hasSeenFriendInvites = false;
		});
    }

    protected override void AlertUpdate()
    {
        // Unseen invites count only while invites exist, while collectable gifts count on their
        // own.
        SetAlertActive((!m_hasSeenFriendInvites && m_hasFriendInvites) || MonoSingleton<FriendManager>.Instance.CanCollectFriendGifts);
    }

    private void HandleDisplayedFriends()
	{
        m_hasSeenFriendInvites = true;
	}
}
