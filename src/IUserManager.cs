using System;

/// <summary>
/// The user manager as CoreManagers finds it (EverUserManager): loads users by player handle and
/// tells the player how a friend request ended.
/// </summary>
public interface IUserManager
{
	void LoadUsers<T>(string[] a_playerHandles, Action<T[]> OnUsersLoaded);

	void NotifyTooManyFriends();

	void NotifyFriendRequestAccepted();
}
