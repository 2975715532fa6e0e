/*
 * Wraps a platform leaderboard for one board name. It loads scores in one of two ways: a single
 * user-scores query, or a global sweep that queries each star bracket in turn. Every loaded score
 * is filed into the bucket of its bracket, and it also reports the player's packed star-and-level
 * score. The loads share one Leaderboard field and the m_isLoading flag. LeaderboardLoadedHandler
 * rebuilds AllScores, the buckets and LocalUserScore from each result, clears the flag, then
 * raises LeaderboardLoadedEvent.
 */
using System.Collections;
using System.Collections.Generic;
using Platform;
using Platform.Leaderboards;
using Platform.Login.AuthV1;
using Platform.Logging;
using UnityEngine;
using UnityEngine.SocialPlatforms;


public class EverLeaderboard
{
	public delegate void LeaderboardLoadedDelegate( EverLeaderboard a_leaderboard );

	private Leaderboard 		m_leaderBoard;

	private bool				m_isLoading;

	/// <summary>
	/// Buckets follow the order Brackets.Load leaves the brackets in, highest MinStars first, so
	/// the index from IndexFromStars addresses a bucket directly.
	/// </summary>
	public EverLeaderboard( string a_boardName )
	{
		Brackets = EverLeaderboardBrackets.Load();
		AllScores = new List<EverLeaderboardScore>();
		Buckets = new List<EverLeaderboardBucket>();

		foreach (EverLeaderboardBrackets.Bracket bracket in Brackets.All)
		{
			Buckets.Add( new EverLeaderboardBucket( bracket ) );
		}

		BoardName = a_boardName;
	}

	public EverLeaderboardBrackets 				Brackets						{ get; private set; }
	
	public EverLeaderboardScore					LocalUserScore					{ get; private set; }
	public List<EverLeaderboardScore>			AllScores						{ get; set; }
	public List<EverLeaderboardBucket>			Buckets							{ get; private set; }	
	public string								BoardName						{ get; private set; }

	public void LoadFriends( bool a_includeKIFriends, bool a_includeRecFriends, bool a_includeRecEveryone )
	{
		// A call made while a query is in flight is dropped, not queued.
		if (m_isLoading)
		{
			return;
		}

		m_isLoading = true;
		m_leaderBoard = LeaderboardManager.Instance().CreateLeaderboard();
		Leaderboard.LoadUserScoresArgs loadArgs = new Leaderboard.LoadUserScoresArgs();
		loadArgs.m_includeKIFriends =  a_includeKIFriends;
		loadArgs.m_includeRecommendedFriends = a_includeRecFriends;
		loadArgs.m_scope = TimeSlice.AllTime;
		loadArgs.m_ids = BoardName; 
		m_leaderBoard.LoadScores( loadArgs, null, LeaderboardLoadedHandler );
	}

	public void LoadGlobal( bool a_includeKIFriends, bool a_includeRecFriends, bool a_includeRecEveryone, int a_pageSize, int a_userPadding)
	{
		if (m_isLoading)
		{
			return;
		}

		Runnable.Run( LoadLeaderboardCR( a_includeKIFriends, a_includeRecFriends, a_includeRecEveryone, a_pageSize, a_userPadding ), "LoadLeaderboardCR" );	
	}

	private IEnumerator LoadLeaderboardCR( bool a_includeKIFriends, bool a_includeRecFriends, bool a_includeRecEveryone, int a_pageSize, int a_userPadding )
	{
		// Wait a frame before starting the queries.
		yield return null;
		m_leaderBoard = LeaderboardManager.Instance().CreateLeaderboard();

		{
			for( int i = 0; i < Buckets.Count; i++ )
			{
				EverLeaderboardBucket bucket = Buckets[i];

				bucket.ClearScores();
				// Buckets run from the highest bracket down, so bucket i spans its own MinStars at
				// level 0 up to one star below the bracket above, at level 1000. With brackets
				// 100, 50 and 0, bucket 1 asks for 50*2^31 through 99*2^31+1000, while bucket 0
				// passes -1 as its upper bound.
				long minScore = EverLeaderboardScore.ConvertToScore( bucket.Bracket.MinStars, 0 );
				long maxScore = i > 0 ? EverLeaderboardScore.ConvertToScore( Buckets[i-1].Bracket.MinStars - 1, 1000 ) : -1;

				m_isLoading = true;	
				Leaderboard.LoadHighScoresArgs loadArgs = new Leaderboard.LoadHighScoresArgs();
				loadArgs.m_includeKIFriends =  a_includeKIFriends;
				loadArgs.m_includeRecommendedFriends = a_includeRecFriends;
				loadArgs.m_minRange = minScore;
				loadArgs.m_maxRange = maxScore;
				loadArgs.m_resultCount = a_pageSize;
				loadArgs.m_ids = BoardName; 
				m_leaderBoard.LoadScores( loadArgs, null, LeaderboardLoadedHandler );

				// Wait for it to finish.
				while( m_isLoading )
				{
					yield return null;
				}
			}
		}

		{
			// The board keeps the scores of every load, so the handler of this last query sorts
			// the brackets' top scores together with the player's page.
			m_isLoading = true;	
			Leaderboard.LoadListScoresArgs loadUserArgs = new Leaderboard.LoadListScoresArgs();

			loadUserArgs.m_includeKIFriends =  a_includeKIFriends;
			loadUserArgs.m_includeRecommendedFriends = a_includeRecFriends;
			loadUserArgs.m_minRange = 0;
			// This last query is not awaited, so m_isLoading stays true until its handler runs,
			// and LoadGlobal ignores calls until then.
			loadUserArgs.m_maxRange = EverLeaderboardScore.ConvertToScore( 1000, 2000 );
			loadUserArgs.m_resultCount = a_pageSize;
			loadUserArgs.m_ids = BoardName; 
			loadUserArgs.m_contextPadding = a_userPadding;
			m_leaderBoard.LoadScores( loadUserArgs, null, LeaderboardLoadedHandler );
		}
	}

	public void ReportScore( long a_stars, long a_highestLevel )
	{
		KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

		if (localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
		{
			return;
		}

		long score = EverLeaderboardScore.ConvertToScore( a_stars, a_highestLevel );

		// Reporting can come before any load, so the board is created on demand and given this
		// name.
		if (m_leaderBoard == null)
		{
			m_leaderBoard = LeaderboardManager.Instance().CreateLeaderboard();		
			m_leaderBoard.id = BoardName;
		}

		LeaderboardManager.Instance().ReportScore(score, m_leaderBoard.id, null);

		// The tutorial trigger is posted on every report with stars, not only the first.
		if (a_stars > 0)
		{
			EverClickerTutorialManager.Instance.PostTrigger( new EventParticipant(), ClickerTutorialEvents.TUTORIAL_EVENT_ON_ADVANCED_IN_LEADERBOARD_BRACKET );
		}
	}

	private void HighScoreLoadedHandler( IScore[] a_loaded )
	{
		m_isLoading = false;
	}

	private void LeaderboardLoadedHandler( IScore[] a_loaded )
	{
		KIWrapSocial social = Social.Active as KIWrapSocial;

		// Each result replaces the previous one. AllScores becomes a new list, so a list a caller
		// still holds keeps the old scores, and LocalUserScore stays null if the player is absent.
		LocalUserScore = null;
		AllScores = new List<EverLeaderboardScore>();

		foreach (EverLeaderboardBucket bucket in Buckets)
		{
			bucket.ClearScores();
		}

		foreach( IScore score in a_loaded )
		{	
			long stars = EverLeaderboardScore.StarsFromScore( score );
			int bracketIndex = Brackets.IndexFromStars( stars );

			EverLeaderboardScore everScore = new EverLeaderboardScore( score, bracketIndex );

			KIWrapLocalUser localUser = social.localUser as KIWrapLocalUser;
			if (localUser != null && everScore.UserName == localUser.playerHandle.userName)
			{
				LocalUserScore = everScore;
			}

			AllScores.Add( everScore );
			Buckets[bracketIndex].AddScore( everScore );
		}

		foreach (EverLeaderboardBucket bucket in Buckets)
		{
			// Ascending rank puts rank 1 first.
			bucket.SortByRank( false );
		}


		// Cleared before the event fires, so a listener can start the next load from its callback;
		// this also releases the wait loop in LoadLeaderboardCR.
		m_isLoading = false;

		OnLeaderboardLoaded();
	}

	private void OnLeaderboardLoaded()
	{
		if (LeaderboardLoadedEvent != null)
		{
			LeaderboardLoadedEvent.Invoke(this);
		}
	}

	/// <summary>
	/// Assigning with = replaces any earlier listener.
	/// </summary>
	public LeaderboardLoadedDelegate			LeaderboardLoadedEvent { get; set; }
}
