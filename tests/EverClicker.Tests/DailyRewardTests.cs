using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	public class DailyRewardTests : IClassFixture<ServiceListener>
	{
		private const string REWARDS = "/svc/Ever/v1/DailyRewardsAPI/GetDailyRewards";
		private const string SCHEDULE = "/svc/Ever/v1/DailyRewardsAPI/GetDailyRewardSchedule";

		private readonly ServiceListener m_service;

		public DailyRewardTests(ServiceListener a_service)
		{
			m_service = a_service;
			lock (m_service.Received)
			{
				m_service.Received.Clear();
			}
		}

		private static KeyValuePair<int, string> Ok(string a_result)
		{
			return new KeyValuePair<int, string>(200, "{\"status\":0,\"statusMessage\":\"OK\",\"result\":\"" + a_result.Replace("\"", "\\\"") + "\"}");
		}

		/// <summary>
		/// Runs a daily reward check as the game's OnShowDailyRewards does, on the game screen, until
		/// the manager tells its listeners it is done or the time runs out; returns whether it did.
		/// </summary>
		private static bool RunCheck()
		{
			using (GameRig rig = new GameRig())
			{
				GameObject screen = rig.Keep(new GameObject("GameScreen"));
				screen.SetActive(false);
				typeof(GameScreen).GetProperty("Instance").SetValue(null, screen.AddComponent<GameScreen>());
				DailyRewardManager manager = Singleton<DailyRewardManager>.Instance();
				manager.Initialize();
				bool closed = false;
				Action onClosed = () => closed = true;
				manager.OnUIClosed += onClosed;
				try
				{
					manager.CheckForRewards(false, 0);
					Stopwatch clock = Stopwatch.StartNew();
					while (!closed && clock.Elapsed < TimeSpan.FromSeconds(3))
					{
						EngineLoop.RunFrame(0.02f);
						Thread.Sleep(5);
					}
					Assert.Equal(!closed, manager.IsCheckingForRewards());
					return closed;
				}
				finally
				{
					manager.OnUIClosed -= onClosed;
					typeof(GameScreen).GetProperty("Instance").SetValue(null, null);
					Singleton<DailyRewardManager>.DestroyInstance(manager);
				}
			}
		}

		[Fact]
		public void ACheckWithNoRewardDueAsksTheServiceOnceAndEnds()
		{
			m_service.Answer = a_form => Ok("{\"chosenRewards\":[]}");

			Assert.True(RunCheck());

			KeyValuePair<string, Dictionary<string, string>> request = Assert.Single(m_service.Received);
			Assert.Equal(REWARDS, request.Key);
			Assert.Equal("1", request.Value["a_count"]);
		}

		[Fact]
		public void ACheckWhoseScheduleCannotBeFetchedStillEnds()
		{
			m_service.Answer = a_form => a_form.ContainsKey("a_choose")
				? Ok("{\"chosenRewards\":[{\"templateId\":\"gems\",\"quantity\":5}]}")
				: new KeyValuePair<int, string>(503, "down for maintenance");

			Assert.True(RunCheck());

			Assert.Equal(2, m_service.Received.Count);
			Assert.Equal(SCHEDULE, m_service.Received[1].Key);
		}
	}
}
