using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace EverClicker.Tests
{
	public class LeaderboardsTests : IDisposable
	{
		/// <summary>A server of its own for each test, whose boards hold only the test's scores.</summary>
		private readonly SocialServer m_server = new SocialServer();

		public void Dispose()
		{
			Leftovers.Settle();
			SocialServer.SignOut();
			m_server.Dispose();
		}

		/// <summary>Each player signs in and reports its stars and highest level as the game does; the last one stays signed in.</summary>
		private void Report(params (string Name, long Stars, long Level)[] a_players)
		{
			foreach ((string Name, long Stars, long Level) player in a_players)
			{
				m_server.SignIn(player.Name);
				int reports = m_server.Requests("leaderboard/reportScores").Count;
				new EverLeaderboard("NewGameCount").ReportScore(player.Stars, player.Level);
				GameRig.RunUntil(() => m_server.Requests("leaderboard/reportScores").Count == reports + 1);
				Leftovers.Settle();
			}
		}

		/// <summary>
		/// The star leaderboard with the brackets its bracket asset would hold (a_minStars, most first):
		/// the asset's brackets and one bucket for each, as the constructor makes them from a loaded asset.
		/// </summary>
		private static EverLeaderboard Board(params int[] a_minStars)
		{
			EverLeaderboard board = new EverLeaderboard("NewGameCount");
			foreach (int minStars in a_minStars)
			{
				EverLeaderboardBrackets.Bracket bracket = new EverLeaderboardBrackets.Bracket();
				typeof(EverLeaderboardBrackets.Bracket).GetField("m_minStars", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bracket, minStars);
				board.Brackets.All.Add(bracket);
				board.Buckets.Add(new EverLeaderboardBucket(bracket));
			}
			return board;
		}

		private static void WaitForLoads(EverLeaderboard a_board, int a_loads, Action a_load)
		{
			int loaded = 0;
			a_board.LeaderboardLoadedEvent += a_loaded => ++loaded;
			a_load();
			GameRig.RunUntil(() => loaded == a_loads);
		}

		[Fact]
		public void LeaderboardSortsTheReportedScoresIntoStarBracketsAndFindsTheLocalPlayer()
		{
			Report(("Kim", 3, 90), ("Ann", 60, 900), ("Bo", 8, 20), ("Mira", 12, 400));
			EverLeaderboard board = Board(50, 5, 0);

			WaitForLoads(board, 1, () => board.LoadFriends(false, false, false));

			Assert.Equal(new[] { "Ann" }, board.Buckets[0].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(new[] { "Mira", "Bo" }, board.Buckets[1].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(new[] { "Kim" }, board.Buckets[2].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(12, board.LocalUserScore.Stars);
			Assert.Equal(400, board.LocalUserScore.HighestLevel);
			Assert.Equal("NewGameCount", Assert.Single(m_server.Requests("leaderboard/loadScores"))["leaderboardName"]);
		}

		[Fact]
		public void GlobalLeaderboardKeepsEachBracketsTopScoresBesideThePlayersPage()
		{
			Report(("Ann", 60, 900), ("Kim", 49, 90), ("Bo", 11, 20), ("Mira", 12, 400));
			EverLeaderboard board = Board(50, 0);

			// A page of one: each bracket's top score, then the player with one score either side.
			WaitForLoads(board, 3, () => board.LoadGlobal(false, false, false, 1, 1));

			Assert.Equal(new[] { "Ann" }, board.Buckets[0].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(new[] { "Kim", "Mira", "Bo" }, board.Buckets[1].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(12, board.LocalUserScore.Stars);
			Assert.Equal(new[] { "-1", EverLeaderboardScore.ConvertToScore(49, 1000).ToString(), EverLeaderboardScore.ConvertToScore(1000, 2000).ToString() }, m_server.Requests("leaderboard/loadScores").Select(a_request => a_request["max"]));
		}
	}
}
