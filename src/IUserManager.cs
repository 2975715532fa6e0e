using System;

/// <summary>
/// The user manager as CoreManagers hands it out: loads users by player handle ID and tells the
/// player how friend requests turned out.
/// </summary>
public interface IUserManager
{
	void LoadUsers<T>(string[] a_playerHandleIDs, Action<T[]> a_onUsersLoaded);

	void NotifyTooManyFriends();

	void NotifyFriendRequestAccepted();
}
