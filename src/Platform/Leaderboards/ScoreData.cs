/*
 * Represents one leaderboard entry, built from a server JSON object or from a compact
 * pipe-separated string, and reported through LeaderboardManager. An entry identifies its owner by
 * a user profile, guild ID, player handle, or authenticator type plus account ID. FromSameUser
 * compares these in that order of preference, while IsLocalPlayerScore uses the handle or the
 * account. LoadUsers fills in missing profiles, first by player handle and then per authenticator,
 * and fires one completion callback when every batch has answered.
 */
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Login;
using Platform.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace Platform.Leaderboards
{

	public class ScoreData : IScore
	{
		#region Private Data
		AuthenProvider m_authType;
		string m_accountID;

		DateTime m_date;
		string m_leaderboardID;
		IUserProfile m_user = null;
		long m_score = 0;
		long m_experience = 0;
		int m_rank = 0;
		int m_totalScores = 0;
		string m_timestamp = null;
		PlayerHandle m_playerHandle = null;
		string m_guildID = null;
		string m_guildName = null;
		string m_bannerImageKey = null;
		
		// IScore iVar
		string IScore.userID
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		
		#endregion
		
		
		#region IScore methods
		
		public DateTime date
		{
			get
			{
				return m_date;
			}
			
			set
			{
				m_date = value;
			}
		}
		
		/// <summary>
		/// Shows only the raw score, not experience.
		/// </summary>
		public string formattedValue
		{
			get 
			{ 
				return m_score.ToString(); 
			}
		}
		
		public string leaderboardID
		{
			get
			{
				return m_leaderboardID;
			}
			
			set
			{
				m_leaderboardID = value;
			}
		}
		
		public int rank
		{
			get
			{
				return m_rank;
			}
		}
		
		public long value
		{
			get
			{
				return m_score;
			}

			set
			{
				m_score = value;
			}
		}

		public long experience
		{
			get
			{
				return m_experience;
			}

			set
			{
				m_experience = value;
			}
		}

		public int totalScores
		{
			get
			{
				return m_totalScores;
			}
		}
		
		public IUserProfile user
		{
			get
			{
				return m_user;
			}
		}

		public string guildID
        {
			get
            {
				return m_guildID;
            }
        }

		public string guildName
		{
			get
			{
				return m_guildName;
			}
		}

		public string bannerImageKey
		{
			get
			{
				return m_bannerImageKey;
			}
		}
		#endregion
		
		
		#region class Private methods
		public static ScoreData CreateFromJSON(JObject a_jsonData)
		{
			ScoreData newScore = new ScoreData();

			if (a_jsonData != null)
			{
				// Preset to AP_UNSUPPORTED before TryParse writes into the same field.
				newScore.m_authType = AuthenProvider.AP_UNSUPPORTED;
				newScore.m_authType.TryParse (a_jsonData.Value<string>("authenticatorType"), out newScore.m_authType);
				newScore.m_accountID = a_jsonData.Value<string> ("accountId");
				newScore.m_score = a_jsonData.Value<long>("score");
				newScore.m_experience = a_jsonData.Value<long>("xp");
				newScore.m_rank = a_jsonData.Value<int>("rank");
				newScore.m_totalScores = a_jsonData.Value<int>("total");
				newScore.m_timestamp = a_jsonData.Value<string>("timestamp");
				newScore.m_playerHandle = PlayerHandle.CreateFromJSON (a_jsonData);
				newScore.m_guildID = a_jsonData.Value<string>("guildId");
				newScore.m_guildName = a_jsonData.Value<string>("guildName");
				newScore.m_bannerImageKey = a_jsonData.Value<string>("bannerImageKey");
            }
			
			newScore.m_date = LeaderboardManager.DateTimeFromMS(System.Convert.ToDouble(newScore.m_timestamp));

			// Only the local player's entry gets a profile here; the others wait for LoadUsers.
			if (newScore.IsLocalPlayerScore ())
			{
				newScore.m_user = UnityEngine.Social.localUser;
			}
			
			return newScore;
		}
		
		/// <summary>
		/// Handles decide when both sides have one; otherwise the local account ID for this score's
		/// authenticator type is compared with m_accountID.
		/// </summary>
		public bool IsLocalPlayerScore()
		{
			IAuthUser localUser = UnityEngine.Social.localUser as IAuthUser;
			
			if (m_playerHandle != null && localUser.playerHandle != null)
			{
				return localUser.playerHandle.id == m_playerHandle.id;
            }

			return localUser.GetAccountID(m_authType) == m_accountID;
		}
		
		/// <summary>
		/// Only scores without a user are gathered. Those with a handle go by handle; otherwise a
		/// valid account ID is grouped under its authenticator type. Keys overwrite, so of two
		/// scores for one handle only the later receives the profile.
		/// </summary>
		public static void LoadUsers(IEnumerable<ScoreData> a_scores, System.Action OnUsersLoaded)
		{
			var toLoadByHandle = new Dictionary<string, ScoreData>();
			var toLoadByAccount = new Dictionary<AuthenProvider, Dictionary<string, ScoreData>>();

			foreach (var score in a_scores)
			{
				if (score.user == null)
				{
					if (score.m_playerHandle != null)
					{
						toLoadByHandle[score.m_playerHandle.id] = score;
					}
					else if (AccountUtility.IsValidAccountID(score.m_accountID))
					{
						if (!toLoadByAccount.ContainsKey(score.m_authType))
						{
							toLoadByAccount[score.m_authType] = new Dictionary<string, ScoreData>();
					    }

						toLoadByAccount[score.m_authType][score.m_accountID] = score;
					}
				}
			}

			var social = UnityEngine.Social.Active as IActiveSocial;

			// The handle lookup runs even when no score needs it, and the account lookups start
			// only inside its callback, so the two phases run one after the other.
			social.LoadUsersByPlayerHandle(toLoadByHandle.Values.Select(a_score => a_score.m_playerHandle).ToArray(), (a_usersByHandle) =>
			{
				foreach (var user in a_usersByHandle)
				{
					var authUser = user as IAuthUser;

					if (authUser.playerHandle != null)
					{
						ScoreData score = null;

						if (toLoadByHandle.TryGetValue(authUser.playerHandle.id, out score))
						{
							score.m_user = authUser;
						}
						else
						{
							Logger.LogError("Leaderboards", string.Format("Received unknown user [handle={0}] for leaderboard", authUser.playerHandle.id));
						}
					}
				}

				if (!toLoadByAccount.IsNullOrEmpty())
				{
					// One counter spans all authenticator groups. With two groups it starts at 2,
					// and the second callback to return brings it to 0 and calls OnUsersLoaded.
					int accountsToLoad = toLoadByAccount.Count();

					foreach (var accountEntry in toLoadByAccount)
					{
						var authenType = accountEntry.Key;
						var scoresByAccount = accountEntry.Value;

						social.LoadUsersByAccountID(authenType, scoresByAccount.Keys.ToArray(), (a_usersByAccount) =>
						{
							foreach (var user in a_usersByAccount)
							{
								ScoreData score = null;

								if (scoresByAccount.TryGetValue(user.id, out score))
								{
									scoresByAccount[user.id].m_user = user;
								}
								else
								{
									Logger.LogError("Leaderboards", string.Format("Received unknown user [account={0}] for leaderboard", user.id));
								}
							}


							if (--accountsToLoad == 0 && OnUsersLoaded != null)
							{
								OnUsersLoaded();
							}
						});
					}
				}
				else
				{
					// With no account groups, the handle callback alone finishes the load.
					if (OnUsersLoaded != null)
					{
						OnUsersLoaded();
					}
				}
			});
		}
		#endregion

		public override string ToString()
		{
			// Format is leaderboard|score|milliseconds|experience with the time printed without
			// decimals, as in "lb|1200|0|35".
			return string.Format("{0}|{1}|{2}|{3}", m_leaderboardID, m_score, LeaderboardManager.MSFromDateTime(m_date).ToString("F0"), m_experience);
		}

		public static ScoreData FromString(string a_string)
		{
			if (string.IsNullOrEmpty(a_string))
			{
				return null;
			}

			// Anything but exactly four parts yields null, so an ID containing '|' can't
			// round-trip. The numeric parts go through Convert and throw on bad text. Profile,
			// account and rank are not restored.
			string[] splitString = a_string.Split('|');

			if (splitString == null || splitString.Length != 4)
			{
				return null;
			}

			ScoreData scoreData = new ScoreData();
			scoreData.m_leaderboardID = splitString[0];
			scoreData.m_score = System.Convert.ToInt64(splitString[1]);
			scoreData.m_date = LeaderboardManager.DateTimeFromMS(System.Convert.ToDouble(splitString[2]));
			scoreData.m_experience = System.Convert.ToInt64(splitString[3]);

			return scoreData;
		}

		public void ReportScore(System.Action<bool> a_callback)
		{
			LeaderboardManager.Instance().ReportScore(this, a_callback);
		}

		public bool Valid
		{
			get
			{
				// An ID must be non-empty and at most 50 characters.
				return !string.IsNullOrEmpty(leaderboardID) && leaderboardID.Length <= 50;
			}
		}

		public static bool Validate(ScoreData a_data)
		{
			return a_data != null && a_data.Valid;
		}

		/// <summary>
		/// Checks run from strongest to weakest identity, and the first kind both sides have
		/// decides; profiles compare by reference. Two entries without profiles but with equal
		/// guildId match even if their handles differ.
		/// </summary>
		public static bool FromSameUser(ScoreData a_lhs, ScoreData a_rhs)
		{
			if (a_lhs.user != null && a_rhs.user != null)
			{
				return a_lhs.user == a_rhs.user;
			}

			if(!string.IsNullOrEmpty(a_lhs.m_guildID) && !string.IsNullOrEmpty(a_rhs.m_guildID))
            {
				return a_lhs.m_guildID == a_rhs.m_guildID;
            }

			if (a_lhs.m_playerHandle != null && a_rhs.m_playerHandle != null)
			{
				return a_lhs.m_playerHandle.id == a_rhs.m_playerHandle.id;
			}

			return a_lhs.m_authType == a_rhs.m_authType && a_lhs.m_accountID == a_rhs.m_accountID;
		}
	}
}
