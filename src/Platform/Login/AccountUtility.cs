using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace Platform.Login
{
	public static class AccountUtility
	{
		/// <summary>
		/// Sentinel compared by string, so "00" or " 0" count as valid.
		/// </summary>
		public const string INVALID_ACCOUNT_ID = "0";						// Invalid Account ID, indicates there is no Account
		
		/// <summary>
		///     Add users to their friends list and save new users into since they are now friend.
		/// </summary>
		public static void AddFriends<T>(List<T> a_friends, Dictionary<string, T> a_users, System.Action<T> MarkAsFriend) where T : IUserProfile
		{
			// Replaces list entries with instances already held in a_users so each id maps to one
			// shared object; entries are changed in place.
			if (!a_friends.IsNullOrEmpty())
			{
				for (int i = 0; i < a_friends.Count; i++)
				{
					T saveFriend;
					// A null id throws here, since Dictionary does not accept null keys.
					if (a_users.TryGetValue(a_friends[i].id, out saveFriend))
					{
						a_friends[i] = saveFriend;
					}
					else
					{
						a_users[a_friends[i].id] = a_friends[i];
					}

					MarkAsFriend(a_friends[i]);
				}
			}
		}

		/// <summary>
		///     Checks if is valid account identifier.
		///     Assuming that account ID can not be null, empty string, and 0
		/// </summary>
		/// <param name="a_id">Account identifier.</param>
		public static bool IsValidAccountID(string a_id)
		{
			// Null, empty and "0" are all invalid.
			return !string.IsNullOrEmpty(a_id) && a_id != INVALID_ACCOUNT_ID;
		}
	}
}
