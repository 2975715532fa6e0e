/*
 * Holds one leaderboard query and its results. Callers fill a LoadScoresArgs subclass and pass it
 * to LoadScores, which copies the matching fields into this object's state. LoadScores then hands
 * this object and the callbacks to LeaderboardManager. Scores come back through AddScore, which
 * keeps one entry per user per leaderboard and remembers the local player's entry. The argument
 * classes form a chain in which each subclass adds fields and picks its ServiceType, so one
 * request can carry user filters, a rank range, exclusions and padding together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Platform;
using Platform.Login;
using Range = UnityEngine.SocialPlatforms.Range;

namespace Platform.Leaderboards
{
	
	public class Leaderboard : ILeaderboard
	{
		#region Internal Types
		
		public enum RequestType : int
		{
			Score = 0,
			XP,
		}

		public enum SortOrder : int
		{
			Ascending = 0,
			Descending,
		}

		public enum ServiceType
		{
			UserRanking = 0,
			Pages = 1,
			HighestScores = 2,
			RandomScores = 3
		}

		/// <summary>
		/// Base for request arguments; the constructor is protected so only a subclass is built,
		/// and each subclass constructor writes m_service.
		/// </summary>
		public abstract class LoadScoresArgs
		{
			public RequestType m_request;
			protected ServiceType m_service;

			protected LoadScoresArgs()
			{
			}

			public ServiceType Service
			{
				get
				{
					return m_service;
				}
			}
		}

		public class LoadUserScoresArgs : LoadScoresArgs
		{
			public string m_ids;
			public string m_categories;
			public bool m_includeKIFriends;
			public IEnumerable<AuthenProvider> m_includeAuthenticatorFriends;
			public bool m_includeRecommendedFriends;
			public TimeSlice m_scope = TimeSlice.AllTime;
			public bool m_isGuildRequest;
			public string m_primaryGuildId;
			public List<string> m_includedPlayers;

			public LoadUserScoresArgs()
			{
				m_service = ServiceType.UserRanking;
			}
		}

		public class LoadHighScoresArgs : LoadUserScoresArgs
		{
			public long m_minRange;
			public long m_maxRange = -1;
			public int m_resultCount = 10;

			public LoadHighScoresArgs()
			{
				m_service = ServiceType.HighestScores;
			}
		}

		public class LoadRandomScoresArgs : LoadHighScoresArgs
		{
			public List<string> m_excludeIDs;

			public LoadRandomScoresArgs()
			{
				m_service = ServiceType.RandomScores;
				// Overrides the inherited count of 10, so a random request asks for one score
				// unless changed.
				m_resultCount = 1;
			}
		}
		
		public class LoadListScoresArgs : LoadHighScoresArgs
		{
			public int m_contextPadding = 5;
			
			/// <summary>
			/// Base constructors run first and the last assignment wins. A new LoadListScoresArgs
			/// ends with Pages, m_minRange 1, m_maxRange -1, m_resultCount 10 from
			/// LoadHighScoresArgs, and m_contextPadding 5.
			/// </summary>
			public LoadListScoresArgs()
			{
				m_service = ServiceType.Pages;
				m_minRange = 1;
			}
		}
		
		#endregion

		#region Private Data

		private string m_ids;
		private bool m_loading;
		private ScoreData m_localUserScore;
		private RequestRange m_range = new RequestRange();
		private bool m_includeKIFriends;
		private IEnumerable<AuthenProvider> m_includeAuthenticatorFriends;
		private bool m_includeRecommendedFriends;
		private string m_categories;
		private RequestType m_requestType;
		private ServiceType m_serviceType;
		private int m_contextPadding;
		private string m_includedPlayers;
		private string m_excludedPlayers;
		/// <summary>
		/// Filled by AddScore; the scores property returns a fresh array each time, so edits to
		/// that array don't reach this list.
		/// </summary>
		private List<ScoreData> m_scores = new List<ScoreData>();
		private TimeSlice m_timeSlice = TimeSlice.AllTime;
		private bool m_isGuildRequest;
		private string m_primaryGuildId;

		/// <summary>
		/// The explicit ILeaderboard members below throw NotSupportedException; filters go through
		/// the public properties and LoadScores instead.
		/// </summary>
		string ILeaderboard.title
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		
		UserScope ILeaderboard.userScope
		{
			get
			{
				throw new NotSupportedException();
			}
			
			set
			{
				throw new NotSupportedException();
			}
		}

		TimeScope ILeaderboard.timeScope
		{
			get
			{
				throw new NotSupportedException("timeScope has been deprecated, please use timeSlice instead.");
			}
			
			set
			{
				throw new NotSupportedException("timeScope has been deprecated, please use timeSlice instead.");
			}
		}
		
		void ILeaderboard.SetUserFilter(string[] userIDs)
		{
			throw new NotSupportedException();
		}

		#endregion
		#region ILeaderboard methods

		public string id
		{
			get
			{
				return m_ids;
			}

			set
			{
				m_ids = value;
			}
		}
		
		public bool loading
		{
			get
			{
				return m_loading;
			}

			set
			{
				m_loading = value;
			}
		}
		
		public IScore localUserScore
		{
			get
			{
				return m_localUserScore;
			}
		}
		
		/// <summary>
		/// Casts the long Max; the -1 default from LoadHighScoresArgs reads as uint.MaxValue in the
		/// default unchecked context.
		/// </summary>
		public uint maxRange
		{
			get
			{
				return (uint)m_range.Max;
			}
		}
		
		/// <summary>
		/// Maps to the Unity Range with from as Min and count as Count; the setter leaves Max
		/// untouched.
		/// </summary>
		public Range range
		{
			get
			{
				return new Range((int)m_range.Min, m_range.Count);
			}
			
			set
			{
				m_range.Min = value.from;
				m_range.Count = value.count;
			}
		}
		
		public RequestRange requestRange
		{
			get
			{
				return m_range;
			}
			
			set
			{
				m_range = value;
			}
		}
		
		public IScore[] scores
		{
			get
			{
				return m_scores.ToArray();
			}
		}
		
		public TimeSlice timeSlice
		{
			get
			{
				return m_timeSlice;
			}
			
			set
			{
				m_timeSlice = value;
			}
		}

		public bool includeKIFriends
		{
			get
			{
				return m_includeKIFriends;
			}

			set
			{
				m_includeKIFriends = value;
			}
		}

		public IEnumerable<AuthenProvider> includeAuthenticatorFriends
		{
			get
			{
				return m_includeAuthenticatorFriends;
			}

			set
			{
				m_includeAuthenticatorFriends = value;
			}
		}

		public bool includeRecommendedFriends
		{
			get
			{
				return m_includeRecommendedFriends;
			}

			set
			{
				m_includeRecommendedFriends = value;
			}
		}

		public string categories
		{
			get
			{
				return m_categories;
			}

			set
			{
				m_categories = value;
			}
		}

		public RequestType requestType
		{
			get
			{
				return m_requestType;
			}

			set
			{
				m_requestType = value;
			}
		}

		public ServiceType serviceType
		{
			get
			{
				return m_serviceType;
			}

			set
			{
				m_serviceType = value;
			}
		}

		public int contextPadding
		{
			get
			{
				return m_contextPadding;
			}

			set
			{
				m_contextPadding = value;
			}
		}

		public string includedPlayers
		{
			get
			{
				return m_includedPlayers;
			}

			set
			{
				m_includedPlayers = value;
			}
		}

		public string excludedPlayers
		{
			get
			{
				return m_excludedPlayers;
			}

			set
			{
				m_excludedPlayers = value;
			}
		}

		public bool isGuildRequest
		{
			get
			{
				return m_isGuildRequest;
			}
			set
			{
				m_isGuildRequest = value;
			}
		}

		public string primaryGuildId
		{
			get
			{
				return m_primaryGuildId;
			}
			set
			{
				m_primaryGuildId = value;
			}
		}

		public bool useMostRecentScore
		{
			get;
			set;
		}

		/// <summary>
		/// Null is ignored, and a score that duplicates an existing entry is dropped without
		/// replacing the local user score.
		/// </summary>
		public void AddScore(ScoreData a_score)
		{
			if (a_score == null)
			{
				return;
			}

			ScoreData localPlayerScore = null;

			if (a_score.IsLocalPlayerScore())
			{
				localPlayerScore = a_score;
            }

			// Add to the general list
			bool added = AddUniqueScore (a_score, m_scores);
			// But ALSO set us as the local score
			if (added && localPlayerScore != null)
			{
				m_localUserScore = localPlayerScore;
			}
		}

		/// <summary>
		/// Two scores clash when they share a leaderboardID and FromSameUser holds. The first one
		/// kept wins and the later one gets false, as does null input.
		/// </summary>
		public static bool AddUniqueScore (ScoreData a_score, List<ScoreData> a_scoreList)
		{
			if (a_score == null || a_scoreList == null)
				return false;

			if (a_scoreList.Exists(x => (x.leaderboardID == a_score.leaderboardID && ScoreData.FromSameUser(x, a_score))))
				return false;

			a_scoreList.Add(a_score);
			return true;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Fields are copied by successive type tests, so a subclass passes every block of its
		/// ancestors. Fields the argument type doesn't carry keep their values from earlier calls:
		/// m_excludedPlayers stays set after a random request followed by a list request.
		/// </summary>
		public void LoadScores(LoadScoresArgs a_args, System.Action<bool> a_successCallback = null, System.Action<IScore[]> a_scoreCallback = null)
		{
			m_requestType = a_args.m_request;
			m_serviceType = a_args.Service;
			
			LoadUserScoresArgs userScoresArgs = a_args as LoadUserScoresArgs;
			
			if (userScoresArgs != null)
			{
				// Throws when both are empty or both are set; exactly one of the two selects what
				// to load.
				if (string.IsNullOrEmpty (userScoresArgs.m_ids) == string.IsNullOrEmpty (userScoresArgs.m_categories))
				{
					throw new ArgumentException("One (and only one) of m_ids or m_categories must be set");
				}
				
				m_ids = userScoresArgs.m_ids;
				m_categories = userScoresArgs.m_categories;
				m_includeKIFriends = userScoresArgs.m_includeKIFriends;
				m_includeAuthenticatorFriends = userScoresArgs.m_includeAuthenticatorFriends;
				m_includeRecommendedFriends = userScoresArgs.m_includeRecommendedFriends;
				m_timeSlice = userScoresArgs.m_scope;
				// Player IDs go out as one comma-joined string, so ["a","b"] becomes "a,b"; a null
				// list stays null.
				m_includedPlayers = userScoresArgs.m_includedPlayers == null ? null : string.Join(",", userScoresArgs.m_includedPlayers.ToArray());
				m_isGuildRequest = userScoresArgs.m_isGuildRequest;
				m_primaryGuildId = userScoresArgs.m_primaryGuildId;
			}
			
			LoadHighScoresArgs highScoresArgs = a_args as LoadHighScoresArgs;
			
			if (highScoresArgs != null)
			{
				m_range.Min = highScoresArgs.m_minRange;
				m_range.Max = highScoresArgs.m_maxRange;
				m_range.Count = highScoresArgs.m_resultCount;
			}

			LoadRandomScoresArgs randomScoresArgs = a_args as LoadRandomScoresArgs;

			if (randomScoresArgs != null)
			{
				m_excludedPlayers = randomScoresArgs.m_excludeIDs == null ? null : string.Join(",", randomScoresArgs.m_excludeIDs.ToArray());
			}

			LoadListScoresArgs listScoresArgs = a_args as LoadListScoresArgs;
			
			if (listScoresArgs != null)
			{
				m_contextPadding = listScoresArgs.m_contextPadding;
			}

			LeaderboardManager.Instance().LoadScores(this, a_successCallback, a_scoreCallback);
		}

		/// <summary>
		/// Reuses whatever state earlier LoadScores calls or the setters left, without reading any
		/// arguments.
		/// </summary>
		public void LoadScores(System.Action<bool> a_callback)
		{
			LeaderboardManager.Instance().LoadScores(this, a_callback, null);
		}

		#endregion
	}
}
