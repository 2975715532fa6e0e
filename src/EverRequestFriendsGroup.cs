/*
 * Keeps a friend group filled with the local player's pending friend requests. After the base
 * setup, one handler is subscribed to seven player-handle update events. Each event, while the
 * component is active and enabled, reloads the requests asynchronously and passes them to Refresh.
 * OnDestroy removes the same handler from all seven events before the base teardown runs.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Linq;
using Platform.Login.AuthV1;

using Platform.Login;

public class EverRequestFriendsGroup : EverFriendsGroup
{
	protected override void Start()
	{
		base.Start();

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
		KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;

		if( localUser.playerHandle != null && localUser.playerHandle.isValidHandle )
		{
			localUser.playerHandle.LoadUsersByRelationship( LocalPlayerHandle.Relationship.FriendRequest, (IUserProfile[] a_requests) => {
				// The load finishes later, possibly after this component has been destroyed.
				// Unity's overloaded equality makes a destroyed object compare equal to null, so
				// this return keeps Refresh from touching a dead object.
				if( this == null )
					return;

				List<KIWrapUser> users = new List<KIWrapUser>();
				// Cast throws InvalidCastException if any returned profile is not a KIWrapUser.
				users.AddRange( a_requests.Cast<KIWrapUser>() );
				Refresh( users );
			}, new AuthenProvider[0] );
		}
	}

	private void OnFriendsChanged()
	{
		if (isActiveAndEnabled == false)
			return;

		LoadUsers();
	}
	/// <summary>
	/// Overload with the same name, so the handler can also be attached to events whose delegate
	/// passes an AuthenProvider. The provider is ignored and every change triggers the same reload.
	/// </summary>
	private void OnFriendsChanged(AuthenProvider a_provider)
	{
		OnFriendsChanged();
	}
}
