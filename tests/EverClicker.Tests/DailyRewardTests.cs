/*
 * Runs the daily reward check as the game does and checks what it asks of the service. RunCheck
 * makes a hidden GameScreen, sets it as the singleton and initializes DailyRewardManager. It then
 * pumps frames until OnUIClosed fires or three seconds pass, and tears everything down. One test
 * class uses the social server fixture; the other uses a listener whose answers the test sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	public class DailyRewardTests : IClassFixture<SocialServer>
	{
		private readonly SocialServer m_server;

		public DailyRewardTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			m_server.SignIn("Ada");
		}

		/// <summary>
		/// Runs a daily reward check as the game's OnShowDailyRewards does, on the game screen, until
		/// the manager tells its listeners it is done or the time runs out; returns whether it did.
		/// </summary>
		internal static bool RunCheck()
		{
			using (GameRig rig = new GameRig())
			{
				GameObject screen = rig.Keep(new GameObject("GameScreen"));
				screen.SetActive(false);
				// Instance is set through reflection and cleared in finally, so later tests see no
				// screen.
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
					// Each frame advances 0.02 s of game time, and the sleep gives replies from
					// other threads time to arrive. The three-second cap turns a hang into a false
					// result instead of a blocked test.
					while (!closed && clock.Elapsed < TimeSpan.FromSeconds(3))
					{
						EngineLoop.RunFrame(0.02f);
						Thread.Sleep(5);
					}
					// A check that did not close must still report itself as checking; one that
					// closed must not.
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
		public void TheFirstCheckOfADayGetsTheFirstDaysRewardAndTheNextAsksOnceAndEnds()
		{
			DailyRewardClient.RewardResults first = null;
			DailyRewardClient.Instance().GetDailyRewards((a_success, a_results) => first = a_results, true, 1, false);
			GameRig.RunUntil(() => first != null);
			DailyReward reward = Assert.Single(first.chosenRewards);
			Assert.Equal("KI-EVER-RESOURCE-1", reward.TemplateId);
			Assert.Equal(100, reward.Quantity);
			// Clears the recorded requests, so only those of the check below are counted.
			m_server.Clear();

			Assert.True(RunCheck());

			// The check asks for rewards exactly once, with a_count 1, and never asks for the
			// schedule.
			Assert.Equal("1", Assert.Single(m_server.Requests("service/clicker/v1/DailyRewardsAPI/GetDailyRewards"))["a_count"]);
			Assert.Empty(m_server.Requests("service/clicker/v1/DailyRewardsAPI/GetDailyRewardSchedule"));
		}
	}

	/// <summary>A daily reward check against a service that fails (an answer the stand-in never gives).</summary>
	public class DailyRewardFailureTests : IClassFixture<ServiceListener>
	{
		private const string SCHEDULE = "/svc/Ever/v1/DailyRewardsAPI/GetDailyRewardSchedule";

		private readonly ServiceListener m_service;

		public DailyRewardFailureTests(ServiceListener a_service)
		{
			m_service = a_service;
			// The listener records requests on its own thread, so the list is cleared under its
			// lock.
			lock (m_service.Received)
			{
				m_service.Received.Clear();
			}
		}

		[Fact]
		public void ACheckWhoseScheduleCannotBeFetchedStillEnds()
		{
			// Only the request carrying a_choose gets a success; any other request, the schedule
			// among them, gets a 503.
			m_service.Answer = a_form => a_form.ContainsKey("a_choose")
				? new KeyValuePair<int, string>(200, "{\"status\":0,\"statusMessage\":\"OK\",\"result\":\"{\\\"chosenRewards\\\":[{\\\"templateId\\\":\\\"gems\\\",\\\"quantity\\\":5}]}\"}")
				: new KeyValuePair<int, string>(503, "down for maintenance");

			Assert.True(DailyRewardTests.RunCheck());

			// First the choose request, then the schedule request that fails; the check still
			// closes.
			Assert.Equal(2, m_service.Received.Count);
			Assert.Equal(SCHEDULE, m_service.Received[1].Key);
		}
	}
}
