// Stand-in for the Unity engine: the platform Social.Active holds by default. Nothing here signs in:
// Authenticate answers false and the user stays unauthenticated; there are no scores or achievements.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine.SocialPlatforms
{
	internal class Local : ISocialPlatform
	{
		readonly LocalUser m_localUser = new LocalUser();

		public ILocalUser localUser
		{
			get { return m_localUser; }
		}

		/// <summary>
		/// Unity's local platform signs the user in and answers true; this stub answers false and
		/// changes nothing.
		/// </summary>
		public void Authenticate(ILocalUser user, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public void LoadFriends(ILocalUser user, Action<bool> callback)
		{
			if (callback != null)
				callback(user != null && user.authenticated);
		}

		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			var users = new List<IUserProfile>();
			foreach (string id in userIDs ?? new string[0])
			{
				if (id == m_localUser.id)
					users.Add(m_localUser);
			}
			if (callback != null)
				callback(users.ToArray());
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			if (callback != null)
				callback(new IAchievementDescription[0]);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
				callback(new IAchievement[0]);
		}

		/// <summary>
		/// Null here; Unity's local platform returns a new object, as it also does for
		/// CreateLeaderboard.
		/// </summary>
		public IAchievement CreateAchievement()
		{
			return null;
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			if (callback != null)
				callback(new IScore[0]);
		}

		public ILeaderboard CreateLeaderboard()
		{
			return null;
		}

		public void LoadScores(ILeaderboard board, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public bool GetLoading(ILeaderboard board)
		{
			return false;
		}

		public void ShowAchievementsUI()
		{
		}

		public void ShowLeaderboardUI()
		{
		}
	}
}
