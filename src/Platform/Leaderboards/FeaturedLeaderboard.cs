/*
 * Holds one leaderboard's results as two score lists, the top ranks and the local player's
 * surrounding entries, and presents them through Unity's ILeaderboard as one rank-ordered merge.
 * Loading is passed to the LeaderboardManager singleton, and OnLoadComplete ends it by clearing
 * the loading flag and notifying the queued callbacks and the constructor's callback.
 * LeaderboardBackupFile stores scores as one text line each, appending under a 1 MB cap and
 * deleting the file once it is read back.
 */
namespace Platform.Leaderboards
{
	using Login;
	using Logging;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine.SocialPlatforms;
	using Range = UnityEngine.SocialPlatforms.Range;

	public class FeaturedLeaderboard : ILeaderboard
	{
		private readonly Action<bool, FeaturedLeaderboard> m_onLoadedCallback;
		private Action<bool> m_callback;

		private readonly List<ScoreData> m_topRankedScores  = new List<ScoreData>();
		private readonly List<ScoreData> m_playerWithContext = new List<ScoreData>();

		public FeaturedLeaderboard(Action<bool, FeaturedLeaderboard> a_loadedCallback, Leaderboard.RequestType a_requestType = Leaderboard.RequestType.XP, int a_contextPadding = 0, bool a_useMostRecentScore = true)
		{
			m_onLoadedCallback = a_loadedCallback;
			RequestType = a_requestType;
			ContextPadding = a_contextPadding;
			UseMostRecentScore = a_useMostRecentScore;
			loading = false;
		}

		/// <summary>
		/// The ILeaderboard members implemented explicitly here all throw NotSupportedException, so
		/// callers must go through the public members.
		/// </summary>
		string ILeaderboard.title
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		uint ILeaderboard.maxRange
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		Range ILeaderboard.range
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

		void ILeaderboard.SetUserFilter(string[] userIDs)
		{
			throw new NotSupportedException();
		}

		public string id { get; set; }

		public IScore localUserScore
		{
			get
			{
				// The player's entry is taken as the middle of the context list, e.g. five entries
				// give index 5 >> 1 = 2; an empty list yields null.
				return m_playerWithContext.Count == 0
					? null
					: m_playerWithContext[m_playerWithContext.Count >> 1];
			}
		}

		public IScore[] scores
		{
			get
			{
				List<IScore> list = new List<IScore>();
				// Capacity is only an upper bound: the merge drops null entries and keeps one
				// score per shared rank, so the array can be shorter.
				list.Capacity = m_topRankedScores.Count + m_playerWithContext.Count;
				list.AddRange(EnumerateScores());
				return list.ToArray();
			}
		}

		public TimeSlice timeSlice { get; set; }

		public bool loading { get; private set; }

		public Leaderboard.RequestType RequestType { get; set; }
		public int ContextPadding { get; set; }
		public bool UseMostRecentScore { get; set; }

		public bool IncludeKIFriends { get; set; }
		public IEnumerable<AuthenProvider> includeAuthenticatorFriends { get; set; }
		public bool includeRecommendedFriends { get; set; }

		public List<ScoreData> TopRankedScores
		{
			get
			{
				return m_topRankedScores;
			}
		}

		public List<ScoreData> PlayerWithContext
		{
			get { return m_playerWithContext; }
		}

		public void Clear()
		{
			id = string.Empty;
			m_topRankedScores.Clear();
			m_playerWithContext.Clear();
			// Because Load calls Clear, any timeSlice set before loading is reset to Today.
			timeSlice = TimeSlice.Today;
		}

		public void Load()
		{
			// A second Load while one is pending is ignored; the flag is cleared only in
			// OnLoadComplete.
			if (loading)
			{
				return;
			}

			Clear();
			loading = true;
			Singleton<LeaderboardManager>.Instance().LoadFeaturedLeaderboard(this);
		}

		public void LoadScores(Action<bool> a_callback)
		{
			// Callbacks accumulate with +=, so every caller that joins a pending load is notified
			// once it completes.
			m_callback += a_callback;
			Load();
		}

		public void OnLoadComplete(bool a_success)
		{
			loading = false;
			if (m_callback != null)
			{
				m_callback(a_success);
				// Queued callbacks are dropped after one notification, while the constructor's
				// callback runs on every completion.
				m_callback = null;
			}

			m_onLoadedCallback(a_success, this);
		}

		public IEnumerable<IScore> EnumerateScores()
		{
			IEnumerable<IScore> topRankedScores = EnumerateRemovingNulls(m_topRankedScores);
			IEnumerable<IScore> playerWithContext = EnumerateRemovingNulls(m_playerWithContext);

			// The merge is lazy: nothing is read until the result is enumerated, and enumerating
			// also strips nulls from the backing lists.
			return InterleaveScores(topRankedScores, playerWithContext);
		}

		/// <summary>
		/// Merges two sequences by rank, giving ascending order when both inputs are ascending; on
		/// equal ranks only the left score is kept, e.g. top ranks 1,2,3 and context ranks 3,4,5
		/// yield 1,2,3,4,5 with rank 3 from the top list.
		/// </summary>
		private IEnumerable<IScore> InterleaveScores(IEnumerable<IScore> a_lhs, IEnumerable<IScore> a_rhs)
		{
			IEnumerator<IScore> iteratorA = a_lhs.GetEnumerator();
			IEnumerator<IScore> iteratorB = a_rhs.GetEnumerator();

			bool advancedA = iteratorA.MoveNext();
			bool advancedB = iteratorB.MoveNext();

			while (advancedA && advancedB)
			{
				if (iteratorA.Current.rank < iteratorB.Current.rank)
				{
					yield return iteratorA.Current;
					advancedA = iteratorA.MoveNext();
				}
				else if (iteratorA.Current.rank > iteratorB.Current.rank)
				{
					yield return iteratorB.Current;
					advancedB = iteratorB.MoveNext();
				}
				else
				{
					yield return iteratorA.Current;
					advancedA = iteratorA.MoveNext();
					advancedB = iteratorB.MoveNext();
				}
			}

			// at end of one enumerator
			if (advancedA)
			{
				yield return iteratorA.Current;
				while (iteratorA.MoveNext())
				{
					yield return iteratorA.Current;
				}
				yield break;
			}

			if (advancedB)
			{
				yield return iteratorB.Current;
				while (iteratorB.MoveNext())
				{
					yield return iteratorB.Current;
				}
				yield break;
			}
		}

		/// <summary>
		/// Yields non-null scores while removing null entries from the list itself; the index stays
		/// put after a removal because the next item shifts into slot i.
		/// </summary>
		private IEnumerable<IScore> EnumerateRemovingNulls(List<ScoreData> a_scoreList)
		{
			for (int i = 0; i < a_scoreList.Count; ++i)
			{
				ScoreData score = a_scoreList[i];
				while (score == null)
				{
					a_scoreList.RemoveAt(i);
					if (a_scoreList.Count <= i)
					{
						yield break;
					}

					score = a_scoreList[i];
				}
				yield return score;
			}
		}
	}
	public class LeaderboardBackupFile
	{
		private const long MAX_FILE_SIZE = 1024 * 1024; // 1MB

		private const string BACKUP_FILENAME = "BackupLeaderboard";

		public LeaderboardBackupFile()
		{
		}

		private static string BackupFilePath
		{
			get
			{
				return System.IO.Path.Combine(OS.GetStableFilesDirectory(false), BACKUP_FILENAME);
			}
		}

		public bool Save(List<ScoreData> a_scores)
		{
			System.Text.StringBuilder scoreList = new System.Text.StringBuilder();
			for (int i = 0; i < a_scores.Count; ++i)
			{
				scoreList.AppendLine(a_scores[i].ToString());
			}

			string filename = BackupFilePath;
			string scoreListString = scoreList.ToString();
			// The size checked is the new text in UTF-8 bytes plus the existing file, e.g.
			// 1,048,000 existing plus 600 new gives 1,048,600, at or over the 1,048,576 limit, so
			// nothing is written and false is returned.
			long size = System.Text.Encoding.UTF8.GetByteCount(scoreListString)
				+ (System.IO.File.Exists(filename)
					? new System.IO.FileInfo(filename).Length
					: 0);

			if (ValidateSize(size))
			{
				try
				{
					System.IO.File.AppendAllText(filename, scoreListString, System.Text.Encoding.UTF8);
				}
				catch (System.IO.IOException e)
				{
					Logging.Logger.LogWarning("Leaderboards", e);
					return false;
				}

				return true;
			}

			return false;
		}

		public List<ScoreData> Load()
		{
			string filename = BackupFilePath;
			if (System.IO.File.Exists(filename))
			{
				try
				{
					using (System.IO.StreamReader reader = System.IO.File.OpenText(filename))
					{
						List<ScoreData> scores = new List<ScoreData>();
						string line = reader.ReadLine();
						while (line != null)
						{
							// Lines for which FromString returns null are skipped rather than
							// ending the load.
							ScoreData score = ScoreData.FromString(line);
							if (score != null)
							{
								scores.Add(score);
							}
							line = reader.ReadLine();
						}
						reader.Close();

						// The file is deleted after a full read, so saved scores are handed back
						// by at most one successful Load.
						System.IO.File.Delete(filename);

						return scores;
					}
				}
				catch (System.IO.IOException e)
				{
					Logging.Logger.LogWarning("Leaderboards", e);
				}
			}

			// Null means no file or a read failure; a file with no parsable lines gives an empty
			// list instead.
			return null;
		}

		private bool ValidateSize(long a_size)
		{
			// The limit is exclusive: a size of exactly 1,048,576 bytes is rejected.
			if (a_size >= MAX_FILE_SIZE)
			{
				Logger.LogWarning("Leaderboards", string.Format("Scores ignored: Size of scores ({0}) exceeds max file size ({1})", a_size, MAX_FILE_SIZE));
				return false;
			}

			return true;
		}

		public static void Delete()
		{
			System.IO.File.Delete(BackupFilePath);
		}
	}
}
