// Stand-in for the game's server: the leaderboard service (ClientConfig LeaderboardURL): the scores players report, ranked by board.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Keeps each player's best score per leaderboard in scores.json and lists them highest first:
	/// all players or the caller and its friends, within a score range (none when its top is not
	/// above 0), a page of them, or the
	/// caller's place with the scores around it.
	/// </summary>
	public sealed class LeaderboardService
	{
		private readonly Accounts m_accounts;
		private readonly FriendsService m_friends;
		private readonly Kept m_kept;

		public LeaderboardService(Accounts a_accounts, FriendsService a_friends, string a_folder)
		{
			m_accounts = a_accounts;
			m_friends = a_friends;
			m_kept = new Kept(a_folder, "scores.json");
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			Account me = m_accounts.Find(a_call.Cid);
			if (me == null)
			{
				return LoginService.InvalidAccount();
			}
			switch (a_method)
			{
				case "reportScores":
					foreach (JsonNode score in a_call.Json("scores").AsArray())
					{
						JsonObject board = m_kept.Of((string)score["leaderboardName"]);
						if (board[me.HandleId] == null || (long)board[me.HandleId]["score"] < (long)score["score"])
						{
							board[me.HandleId] = new JsonObject { ["score"] = (long)score["score"], ["xp"] = (long)score["xp"], ["timestamp"] = (string)score["timestamp"] };
						}
					}
					m_kept.Save();
					return GameServer.Ok();
				case "loadScores":
					return GameServer.Ok(new JsonObject { ["scores"] = Load(me, a_call) });
				case "loadFeaturedLeaderboard":
					// No board is featured on this server.
					return GameServer.Ok(new JsonObject { ["topRanked"] = new JsonArray(), ["playerWithContext"] = new JsonArray() });
			}
			return null;
		}

		private JsonArray Load(Account a_me, Call a_call)
		{
			string name = a_call.Field("leaderboardName");
			List<KeyValuePair<string, JsonNode>> ranked = (m_kept.Root[name] as JsonObject ?? new JsonObject())
				.OrderByDescending(a_entry => (long)a_entry.Value["score"]).ToList();
			HashSet<string> friends = a_call.Field("includeKIFriends") == "true" ? new HashSet<string>(m_friends.FriendsOf(a_me.HandleId)) { a_me.HandleId } : null;
			long min = long.TryParse(a_call.Field("min"), out long low) ? low : 0;
			long max = long.TryParse(a_call.Field("max"), out long high) ? high : -1;
			int count = int.TryParse(a_call.Field("count"), out int asked) && asked > 0 ? asked : ranked.Count;
			int padding = int.TryParse(a_call.Field("contextPadding"), out int around) ? around : 0;

			List<int> chosen = new List<int>();
			for (int i = 0; i < ranked.Count; ++i)
			{
				long score = (long)ranked[i].Value["score"];
				if ((friends == null || friends.Contains(ranked[i].Key)) && score >= min && (max <= 0 || score <= max))
				{
					chosen.Add(i);
				}
			}
			int mine = chosen.FindIndex(a_index => ranked[a_index].Key == a_me.HandleId);
			IEnumerable<int> page = padding > 0 && mine >= 0 ? chosen.Skip(System.Math.Max(0, mine - padding)).Take(2 * padding + 1) : chosen.Take(count);

			JsonArray scores = new JsonArray();
			foreach (int index in page)
			{
				Account player = m_accounts.FindHandle(ranked[index].Key);
				JsonObject entry = ranked[index].Value.DeepClone().AsObject();
				entry["playerId"] = ranked[index].Key;
				entry["playerHandle"] = player == null ? null : player.Handle;
				entry["rank"] = index + 1;
				entry["total"] = ranked.Count;
				scores.Add(entry);
			}
			return scores;
		}
	}
}
