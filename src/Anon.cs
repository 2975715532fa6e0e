/*
 * Stands in for a social network so anonymous sign-in works without connecting anywhere.
 * Authenticate marks the local user signed in and not underage, LoadFriends reports success with
 * no friends, and the achievement, leaderboard and score calls throw NotSupportedException.
 * Profiles are kept in m_users, keyed by KIWrapSocial.GetHashFromID of each user ID. The static
 * CreateAnonymousUser builds profiles and stores them in the Anon that the active KIWrapSocial
 * wraps as Internal, and both LoadUsers and localUser rely on it.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;
using Platform.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Social Platform interface for "Anonymous" sign-in. We don't actually connect to anything, but we still need a valid
/// ISocialPlatform network in order for everything that relies on Facebook, Google, etc to work.
/// </summary>
public class Anon : ISocialPlatform
{
	#region Variables
	private LocalUser m_LocalUser;
	/// <summary>
	/// Keyed by ID hash rather than by ID, so two IDs with the same hash share one entry.
	/// </summary>
	private Dictionary<int, UserProfile> m_users = new Dictionary<int, UserProfile>();
	#endregion

	#region Implementation
	void ISocialPlatform.Authenticate(ILocalUser user, System.Action<bool> callback)
	{
		// The cast requires a LocalUser, such as the one localUser creates; any other ILocalUser
		// throws InvalidCastException.
		LocalUser localUser = (LocalUser)user;
		localUser.SetAuthenticated(true);
		localUser.SetUnderage(false);

		if (callback != null)
			callback.Invoke(true);
	}

	IAchievement ISocialPlatform.CreateAchievement()
	{
		throw new System.NotSupportedException();
	}

	ILeaderboard ISocialPlatform.CreateLeaderboard()
	{
		throw new System.NotSupportedException();
	}

	bool ISocialPlatform.GetLoading(ILeaderboard board)
	{
		throw new System.NotSupportedException();
	}

	void ISocialPlatform.LoadAchievementDescriptions(System.Action<IAchievementDescription[]> callback)
	{
		throw new System.NotSupportedException();
	}

	void ISocialPlatform.LoadAchievements(System.Action<IAchievement[]> callback)
	{
		throw new System.NotSupportedException();
	}

	void ISocialPlatform.LoadFriends(ILocalUser user, System.Action<bool> callback)
	{
		if (callback != null)
			callback(true);
	}

	void ISocialPlatform.LoadScores(ILeaderboard board, System.Action<bool> callback)
	{
		throw new System.NotSupportedException();
	}

	void ISocialPlatform.LoadScores(string leaderboardID, System.Action<IScore[]> callback)
	{
		throw new System.NotSupportedException();
	}
	
	/// <summary>
	/// The first pass creates profiles for unknown IDs and the second collects stored profiles in
	/// input order. An ID appears in the result only if its hash is found in this instance's
	/// m_users.
	/// </summary>
	void ISocialPlatform.LoadUsers(string[] userIDs, System.Action<IUserProfile[]> callback)
	{
		foreach(string uid in userIDs)
		{
			int hashFromID = KIWrapSocial.GetHashFromID(uid);
			if (!m_users.ContainsKey(hashFromID))
			{
				CreateAnonymousUser(uid);
			}
		}

		if (callback != null)
		{
			List<IUserProfile> result = new List<IUserProfile>(userIDs.Length);
			foreach (string uid in userIDs)
			{
				UserProfile profile;

				int nHash = KIWrapSocial.GetHashFromID(uid);

				if (m_users.TryGetValue(nHash, out profile))
				{
					result.Add(profile);
				}
			}
			callback(result.ToArray());
		}
	}
	
	void ISocialPlatform.ReportProgress(string achievementID, double progress, System.Action<bool> callback)
	{
		throw new System.NotSupportedException();
	}
	
	void ISocialPlatform.ReportScore(long score, string board, System.Action<bool> callback)
	{
		throw new System.NotSupportedException();
	}

	void ISocialPlatform.ShowAchievementsUI()
	{
		throw new System.NotSupportedException();
	}

	void ISocialPlatform.ShowLeaderboardUI()
	{
		throw new System.NotSupportedException();
	}
	
	public ILocalUser localUser
	{
		get
		{
			// Built on first read with a generated ID, so later reads return the same LocalUser.
			if (m_LocalUser == null)
			{
				m_LocalUser = (LocalUser) CreateAnonymousUser<LocalUser>();
			}
			return m_LocalUser;
		}
	}

	#endregion

	#region Share
	public static bool IsAnonymousUser(string a_id)
	{
		if (!KIWrapSocial.IsValidAccountID(a_id))
		{
			return false;
		}
		return a_id.StartsWith (AuthenProvider.AP_ANON.GetDescription());
	}

	/// <summary>
	/// Static counter shared by every Anon and pre-incremented, so the first generated ID ends in
	/// _1 and the second in _2.
	/// </summary>
	private static int m_lastID;
	public static IUserProfile CreateAnonymousUser(string a_id = null)
	{
		return CreateAnonymousUser<UserProfile>(a_id);
	}

	private static IUserProfile CreateAnonymousUser<T>(string a_id = null) where T : UserProfile, new()
	{
		if (!KIWrapSocial.IsValidAccountID(a_id))
			a_id = string.Format("{0}_{1}", AuthenProvider.AP_ANON.GetDescription(), (++m_lastID));

		KIWrapSocial wrap = Social.Active as KIWrapSocial;
		Anon api = wrap.Internal as Anon;


		int nHash = KIWrapSocial.GetHashFromID(a_id);
		// A hash already present is logged as a duplicate, and the stored profile is returned,
		// which may not be of type T.
		if (api != null && api.m_users.ContainsKey(nHash))
		{
			Platform.Logging.Logger.LogError("KIWrapSocial",
				String.Format("Duplicate Anonymous user ID {0}", a_id));
			return api.m_users[nHash];
		}

		T profile = new T();
		profile.SetUserName(string.Empty);
		profile.SetUserID(a_id);

		// Without an active Anon, the profile is still returned but not stored.
		if (api != null)
			api.m_users[nHash] = profile;

		return profile;
	}
	#endregion 
}
