// Stand-in for the game's server: the daily reward service (DailyRewardsAPI of the service client): the reward ladder of Data/DailyRewards.json and each account's day on it.
using System;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// The ladder is the list of days of Data/DailyRewards.json, each with the rewards it can give.
	/// An account's first ask of a day chooses its rewards from its next day on the ladder (the
	/// first again after a missed day or the last day); further asks that day get none. What each
	/// account was given is kept in dailyrewards.json.
	/// </summary>
	public sealed class DailyRewardsService
	{
		private readonly Accounts m_accounts;
		private readonly Kept m_kept;
		private readonly Random m_random = new Random();

		public DailyRewardsService(Accounts a_accounts, string a_folder)
		{
			m_accounts = a_accounts;
			m_kept = new Kept(a_folder, "dailyrewards.json");
		}

		private static string Day(DateTime a_date)
		{
			return a_date.ToString("yyyy-MM-dd");
		}

		/// <summary>A yes/no argument of the service client ("True"/"False").</summary>
		private static bool Flag(Call a_call, string a_name)
		{
			return bool.TryParse(a_call.Field(a_name), out bool flag) && flag;
		}

		public JsonNode Service(Call a_call, string a_method)
		{
			JsonArray ladder = JsonNode.Parse(System.IO.File.ReadAllText(GameServer.Shipped("DailyRewards.json")))["days"].AsArray();
			JsonObject mine = m_kept.Of(a_call.Cid);
			int day = mine["day"] == null ? 0 : (int)mine["day"];
			string last = (string)mine["last"];
			switch (a_method)
			{
				case "GetDailyRewards":
					JsonArray chosen = new JsonArray();
					if (Flag(a_call, "a_choose") && (last != Day(DateTime.UtcNow) || Flag(a_call, "a_ignoreCooldown")))
					{
						day = last == Day(DateTime.UtcNow.AddDays(-1)) && day < ladder.Count ? day + 1 : 1;
						JsonArray available = ladder[day - 1].AsArray();
						for (int i = int.Parse(a_call.Field("a_count")); i > 0; --i)
						{
							chosen.Add(available[m_random.Next(available.Count)].DeepClone());
						}
						mine["day"] = day;
						mine["last"] = Day(DateTime.UtcNow);
						m_kept.Of(a_call.Cid + "/issued")[day.ToString()] = chosen.DeepClone();
						m_kept.Save();
					}
					return new JsonObject { ["chosenRewards"] = chosen };
				case "GetDailyRewardSchedule":
					JsonObject days = new JsonObject();
					for (int i = 1; i <= ladder.Count; ++i)
					{
						days[i.ToString()] = new JsonObject { ["availableRewards"] = ladder[i - 1].DeepClone(), ["issuedRewards"] = m_kept.Of(a_call.Cid + "/issued")[i.ToString()]?.DeepClone() };
					}
					return new JsonObject { ["activeDay"] = Math.Max(day, 1), ["ladder"] = days };
			}
			return null;
		}
	}
}
