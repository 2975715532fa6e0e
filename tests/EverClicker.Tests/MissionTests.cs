using System;
using System.Collections.Generic;
using System.Reflection;
using Platform.MissionSystem;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The achievement arcs as the game ships them: a list asset naming arc assets, each a JSON text
	/// asset saved by the game's own serializer, loaded by AchievementsManger from Resources.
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

			EverMissionArc clicks = new EverMissionArc();
			clicks.ArcID = 7;
			clicks.arcType = ArcType.LINEAR;
			clicks.missions = new Mission[] { ClickMission(1, "10", "5"), ClickMission(2, "25", "10") };
			Rig.WriteResource("Achievements/ClickArc.json", Save(clicks));

			EverMissionArcList list = new EverMissionArcList();
			EverMissionArcAsset asset = new EverMissionArcAsset();
			asset.SetAssetName("Achievements/ClickArc.json");
			list.missionArcs.Add(asset);
			Rig.WriteResource("Achievements/EverMissionArcList.json", Save(list));
		}

		private void OnAward(EventParticipant a_participant, ClickerEvents a_event)
		{
			Awards.Add(new KeyValuePair<EventParticipant, ClickerEvents>(a_participant, a_event));
		}

		/// <summary>A mission on the player's lifetime clicks, rewarded with a DPS bonus.</summary>
		private static EverClickerMission ClickMission(int a_id, string a_threshold, string a_bonus)
		{
			EverClickerMission mission = new EverClickerMission();
			mission.missionID = a_id;
			EverClickerStat stat = new EverClickerStat();
			GameRig.SetField(stat, "m_StatName", PlayerAchievementStat.LifetimeClicks);
			GameRig.SetField(mission, "m_Stat", stat);
			mission.requirements.AddRequirement(new EverClickerRequirement { m_ThreasholdValue = a_threshold });
			mission.results.AddResult(new ApplyStatResult { m_statName = BONUS, m_statType = StatDescription.StatType.StatBigInt, m_statValue = a_bonus });
			return mission;
		}

		private static string Save(object a_asset)
		{
			SerializerJSON serializer = new SerializerJSON();
			serializer.Save(a_asset);
			string json = string.Empty;
			serializer.GetJSON(ref json);
			return json;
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
