using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EverClicker.Tests
{
	public class LeaderboardsTests : IClassFixture<SocialServer>, IDisposable
	{
		private readonly SocialServer m_server;

		public LeaderboardsTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			LoginIDs.SetAll("cid-board", "pid-board", "support-board");
			SocialServer.SignIn("me", "Mira");
		}

		public void Dispose()
		{
			Leftovers.Settle();
			SocialServer.SignOut();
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

		/// <summary>A score entry as the leaderboard service lists it.</summary>
		private static JObject Score(string a_player, long a_stars, long a_level, int a_rank)
		{
			return new JObject { ["playerId"] = a_player.ToLower(), ["playerHandle"] = a_player, ["score"] = EverLeaderboardScore.ConvertToScore(a_stars, a_level), ["xp"] = 0, ["rank"] = a_rank, ["total"] = 9, ["timestamp"] = "1767225600000" };
		}

		private static void WaitForLoads(EverLeaderboard a_board, int a_loads, Action a_load)
		{
			int loaded = 0;
			a_board.LeaderboardLoadedEvent += a_loaded => ++loaded;
			a_load();
			GameRig.RunUntil(() => loaded == a_loads);
		}

		[Fact]
		public void FriendsLeaderboardSortsTheScoresIntoStarBracketsAndFindsTheLocalPlayer()
		{
			m_server.Routes["board/loadScores"] = a_form => new JObject { ["status"] = 0, ["scores"] = new JArray(Score("Kim", 3, 90, 3), Score("Mira", 12, 400, 2), Score("Ann", 60, 900, 1), Score("Bo", 8, 20, 4)) }.ToString();
			EverLeaderboard board = Board(50, 5, 0);

			WaitForLoads(board, 1, () => board.LoadFriends(true, false, false));

			Assert.Equal(new[] { "Ann" }, board.Buckets[0].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(new[] { "Mira", "Bo" }, board.Buckets[1].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(new[] { "Kim" }, board.Buckets[2].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(12, board.LocalUserScore.Stars);
			Assert.Equal(400, board.LocalUserScore.HighestLevel);
			Dictionary<string, string> request = Assert.Single(m_server.Requests("board/loadScores"));
			Assert.Equal("NewGameCount", request["leaderboardName"]);
			Assert.Equal("true", request["includeKIFriends"]);
		}

		[Fact]
		public void GlobalLeaderboardKeepsEachBracketsTopScoresBesideThePlayersPage()
		{
			// The top scores of each bracket are asked by score range; the player's page by its padding.
			m_server.Routes["board/loadScores"] = a_form => new JObject
			{
				["status"] = 0,
				["scores"] = a_form.ContainsKey("contextPadding") && a_form["contextPadding"] == "2" ? new JArray(Score("Mira", 12, 400, 7), Score("Bo", 11, 20, 8))
					: a_form["max"] == "-1" ? new JArray(Score("Ann", 60, 900, 1)) : new JArray(Score("Kim", 49, 90, 2)),
			}.ToString();
			EverLeaderboard board = Board(50, 0);

			WaitForLoads(board, 3, () => board.LoadGlobal(false, false, false, 10, 2));

			Assert.Equal(new[] { "Ann" }, board.Buckets[0].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(new[] { "Kim", "Mira", "Bo" }, board.Buckets[1].Scores.Select(a_score => a_score.UserName));
			Assert.Equal(12, board.LocalUserScore.Stars);
			Assert.Equal(new[] { "-1", EverLeaderboardScore.ConvertToScore(49, 1000).ToString(), EverLeaderboardScore.ConvertToScore(1000, 2000).ToString() }, m_server.Requests("board/loadScores").Select(a_request => a_request["max"]));
		}
	}
}
