/*
 * Implements Unity's ISocialPlatform for anonymous play: the local user is created on first
 * access, authentication always reports success with the user marked authenticated and not
 * underage, and LoadUsers creates unnamed profiles for IDs it has not seen. Profiles are cached in
 * m_users, keyed by ID. The static CreateAnonymousUser<T> makes IDs from a counter shared by all
 * instances, and it registers each new user with the Anon instance that the active IActiveSocial
 * platform returns for AP_ANON, which need not be this one. Achievement, leaderboard and score
 * members throw NotSupportedException.
 */
using Platform.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Logger = Platform.Logging.Logger;

namespace Platform.Login
{
	public class Anon : ISocialPlatform
	{
		private const string SUBSYSTEM = "Anon";
		
		// Anonymous users
		private static int m_lastID;
		private AnonLocalUser m_LocalUser;
		private Dictionary<string, AnonUser> m_users = new Dictionary<string, AnonUser>();

		public ILocalUser localUser
		{
			get 
			{
				if (m_LocalUser == null)
				{
					// The user is also stored here because CreateAnonymousUser registers it with
					// the platform found through Social.Active, not with this instance.
					m_LocalUser = CreateAnonymousUser<AnonLocalUser>();
					m_users[m_LocalUser.id] = m_LocalUser;
				}
				return m_LocalUser;
			}
		}

	    void ISocialPlatform.Authenticate(ILocalUser user, Action<bool> callback)
	    {
	        // Throws InvalidCastException if the user is not an AnonLocalUser.
	        var local = (AnonLocalUser)user;
	        local.SetAuthenticated(true);
	        local.SetUnderage(false);
	        if (callback != null)
	        {
	            callback(true);
	        }
	    }
		
		public void Authenticate(ILocalUser user, Action<bool,string> callback)
		{
			((ISocialPlatform)this).Authenticate(user, (bool a_success) => {
				if (callback != null)
				{
					callback(a_success, string.Empty);
				}
			});
		}
		
		public void Logoff()
		{
			// The next localUser access builds a new user with a new ID. The old entry stays in
			// m_users.
			m_LocalUser = null;
		}
		
		IAchievement ISocialPlatform.CreateAchievement ()
		{
			throw new NotSupportedException();
		}
		
		ILeaderboard ISocialPlatform.CreateLeaderboard ()
		{
			throw new NotSupportedException();
		}
		
		bool ISocialPlatform.GetLoading (ILeaderboard board)
		{
			throw new NotSupportedException();
		}
		
		void ISocialPlatform.LoadAchievementDescriptions (Action<IAchievementDescription[]> callback)
		{
			throw new NotSupportedException();
		}
		
		void ISocialPlatform.LoadAchievements (Action<IAchievement[]> callback)
		{
			throw new NotSupportedException();
		}
		
		void ISocialPlatform.LoadFriends(ILocalUser user, Action<bool> callback)
		{
			user.LoadFriends(callback);
		}
		
		void ISocialPlatform.LoadScores (ILeaderboard board, Action<bool> callback)
		{
			throw new NotSupportedException();
		}
		
		void ISocialPlatform.LoadScores (string leaderboardID, Action<IScore[]> callback)
		{
			throw new NotSupportedException();
		}
		
		void ISocialPlatform.LoadUsers (string[] userIDs, Action<IUserProfile[]> callback)
		{
			foreach (string userID in userIDs)
			{
				if (!m_users.ContainsKey(userID))
				{
					// An invalid ID such as "0" gets a generated ID instead, so the lookup below
					// misses it and it is left out of the result.
					CreateAnonymousUser(userID);
				}
			}
			
			if (callback != null)
			{
				// Only IDs found in this instance's m_users are returned, so the array can be
				// shorter than userIDs.
				List<IUserProfile> outUsers = new List<IUserProfile>(userIDs.Length);
				foreach (string userID in userIDs)
				{
					AnonUser outUser;
					if (m_users.TryGetValue(userID, out outUser))
					{
						outUsers.Add(outUser);
					}
				}
				callback(outUsers.ToArray());
			}
		}
		
		void ISocialPlatform.ReportProgress (string achievementID, double progress, Action<bool> callback)
		{
			throw new NotSupportedException();
		}
		
		void ISocialPlatform.ReportScore (long score, string board, Action<bool> callback)
		{
			throw new NotSupportedException();
		}
		
		void ISocialPlatform.ShowAchievementsUI ()
		{
			throw new NotSupportedException();
		}
		
		void ISocialPlatform.ShowLeaderboardUI ()
		{
			throw new NotSupportedException();
		}
		
		/// <summary>
		/// Create an unauthenticated local user with unique ID
		/// </summary>
		/// <returns>User with no name</returns>
		public static IUserProfile CreateAnonymousUser(string a_id = null)
		{
			return CreateAnonymousUser<AnonUser>(a_id);
		}

	    /// <summary>
	    /// Returns true is the given ID is an anonymous user
	    /// </summary>
	    public static bool IsAnonymousUser(string a_id)
	    {
	        if (!AccountUtility.IsValidAccountID(a_id))
	        {
	            return false;
	        }

	        // Matches generated IDs, which start with the AP_ANON description.
	        return a_id.StartsWith(AuthenProvider.AP_ANON.GetDescription());
	    }
		
		private static T CreateAnonymousUser<T>(string a_id = null) where T : AnonUser, new()
		{
			if (!AccountUtility.IsValidAccountID(a_id))
			{
				a_id = string.Format("{0}_{1}", AuthenProvider.AP_ANON.GetDescription(), ++m_lastID);
			}

			Anon nativeSocial = null;
			if (Social.Active is IActiveSocial)
			{
				nativeSocial = ((IActiveSocial)Social.Active).GetInternalPlatform(AuthenProvider.AP_ANON) as Anon;
			}
			// An existing ID returns the stored user. The cast throws if that user is not a T, for
			// example a plain AnonUser requested as AnonLocalUser.
			if (nativeSocial != null && nativeSocial.m_users.ContainsKey(a_id))
			{
				Logger.LogError(SUBSYSTEM, string.Format("Duplicate Anonymous user ID {0}", a_id));
				return (T)nativeSocial.m_users[a_id];
			}
			
			T a_localUser = new T();
			a_localUser.SetUserName(string.Empty);
			a_localUser.SetUserID(a_id);
			
			if(nativeSocial != null)
			{
				nativeSocial.m_users[a_id] = a_localUser;
			}
			return a_localUser;
		}
	}
}
