using System;
using System.Collections.Generic;

/// <summary>
/// Asks the game service for the player's daily rewards ("DailyRewardsAPI/...", through
/// KIServiceClient). A callback gets false and an empty result when the request could not be sent
/// or the service answered with an error.
/// </summary>
public class DailyRewardClient : Singleton<DailyRewardClient>
{
	/// <summary>The rewards the service chose for the player today.</summary>
	public class RewardResults
	{
		public List<DailyReward> chosenRewards = new List<DailyReward>();
	}

	/// <summary>The reward ladder, keyed by day from 1, and the player's day on it.</summary>
	public class Schedule
	{
		public int activeDay;
		public Dictionary<int, Ladder> ladder;
	}

	/// <summary>One day of the ladder: the rewards it can give and those it gave.</summary>
	public class Ladder
	{
		public List<DailyReward> availableRewards = new List<DailyReward>();
		public List<DailyReward> issuedRewards;
	}

	public void Initialize()
	{
		DailyReward.InitFactory();
	}

	/// <summary>
	/// a_choose has the service choose today's rewards (a_count of them) if it has not yet;
	/// a_ignoreCooldown asks for them even when today's were already given.
	/// </summary>
	public void GetDailyRewards(Action<bool, RewardResults> a_onDone, bool a_choose, int a_count, bool a_ignoreCooldown)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("a_choose", a_choose);
		args.Add("a_count", a_count);
		args.Add("a_ignoreCooldown", a_ignoreCooldown);
		Send("DailyRewardsAPI/GetDailyRewards", args, a_onDone);
	}

	public void GetDailyRewardSchedule(Action<bool, Schedule> a_onDone)
	{
		Send("DailyRewardsAPI/GetDailyRewardSchedule", new Dictionary<string, object>(), a_onDone);
	}

	private static void Send<T>(string a_call, Dictionary<string, object> a_args, Action<bool, T> a_onDone) where T : class, new()
	{
		bool sent = KIServiceClient.Request(a_call, a_args, (KIServiceClient.ServiceResponse a_response) =>
		{
			T result = ClientAPI.ValidateResponse<T>(a_response);
			if (a_onDone != null)
			{
				a_onDone(result != null, result ?? new T());
			}
		});
		if (!sent && a_onDone != null)
		{
			a_onDone(false, new T());
		}
	}
}
