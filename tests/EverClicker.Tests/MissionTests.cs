using System;
using System.Collections.Generic;
using System.Reflection;
using Platform.MissionSystem;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The achievement arcs as the game ships them (Achievements/EverMissionArcList.json naming
	/// Achievements/ClickArc.json, JSON text assets in the game's serializer form), loaded by
	/// AchievementsManger from Resources: two missions on the lifetime clicks (10 and 25), rewarded
	/// with 5 and 10 points of DPS bonus.
	/// </summary>
	public sealed class AchievementData : IDisposable
	{
		public const string BONUS = "AchievementBonusPercentIncreaseDPS";
		public readonly GameRig Rig;
		private readonly UnityEngine.SocialPlatforms.ISocialPlatform m_social = Social.Active;
		public readonly List<KeyValuePair<EventParticipant, ClickerEvents>> Awards = new List<KeyValuePair<EventParticipant, ClickerEvents>>();

		public AchievementData()
		{
			Rig = new GameRig("LifetimeClicks", BONUS);
			// Logged in anonymously, as LoginClient leaves the social platform.
			Social.Active = new Platform.Login.AuthV1.AuthProviderAnon().Create();
			Rig.Events.RegisterForEvent(ClickerEvents.EVENT_ON_ACHIEVEMENT_AWARD, OnAward);
		}

		private void OnAward(EventParticipant a_participant, ClickerEvents a_event)
		{
			Awards.Add(new KeyValuePair<EventParticipant, ClickerEvents>(a_participant, a_event));
		}

		public static AchievementsManger LoadedManager()
		{
			AchievementsManger manager = AchievementsManger.Instance();
			manager.LoadFromPersistence();
			return manager;
		}

		public void Dispose()
		{
			Rig.Events.UnregisterEvent(ClickerEvents.EVENT_ON_ACHIEVEMENT_AWARD, OnAward);
			// The manager keeps the arcs it loaded for the whole run; the next test loads its own.
			typeof(AchievementsManger).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Rig.Dispose();
			Social.Active = m_social;
		}
	}

	public class MissionTests
	{
		[Fact]
		public void AMissionAdvancesOnItsStatAndComesDueForItsReward()
		{
			using (AchievementData data = new AchievementData())
			{
				AchievementsManger manager = AchievementData.LoadedManager();
				EverClickerMissionInstance arc = Assert.Single(manager.MissionArcInstances);
				Assert.True(arc.IsActive());
				Assert.Equal(1, arc.ActiveMissionProgress.missionID);

				GlobalStats.LifetimeClicks.Add(4);
				GameRig.RunFrames(3);
				Assert.Equal(4, arc.ProgressComplete);
				Assert.Equal(10, arc.ProgressTotal);
				Assert.False(arc.AchievementAwardPending);

				GlobalStats.LifetimeClicks.Add(6);
				GameRig.RunFrames(3);
				Assert.True(arc.AchievementAwardPending);
				KeyValuePair<EventParticipant, ClickerEvents> award = Assert.Single(data.Awards);
				Assert.Same(arc.ActiveMissionProgress, award.Key.GetDataByType<AchievementAwardData>().m_MissionProgress);
				Assert.True(manager.HasAwardPending);
			}
		}
	}
}
