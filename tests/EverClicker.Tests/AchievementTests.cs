/*
 * Drives a lifetime-clicks mission arc loaded through AchievementData, checking rewards, progress
 * and completion as each award is collected. It also checks that missions whose goal is already
 * met are due at once without loading recording an award.
 */
using Platform.MissionSystem;
using Xunit;

namespace EverClicker.Tests
{
	public class AchievementTests
	{
		/// <summary>Raises the stat and lets the arc's delayed update run.</summary>
		private static void Click(long a_count)
		{
			GlobalStats.LifetimeClicks.Add(a_count);
			GameRig.RunFrames(3);
		}

		[Fact]
		public void CollectingAnAwardGivesItsRewardAndTheArcCompletesWithItsLastMission()
		{
			using (AchievementData data = new AchievementData())
			{
				AchievementsManger manager = AchievementData.LoadedManager();
				EverClickerMissionInstance arc = Assert.Single(manager.MissionArcInstances);
				// Twelve clicks meet the first mission. The asserts below require its reward to
				// set the bonus to 5, the arc to move on to mission 2, and overall progress to
				// read 12 of 25.
				Click(12);

				arc.CollectReward();
				Assert.Equal(5, GlobalStats.AchievementBonusPercentDPS.Value.LongValue());
				Assert.False(arc.AchievementAwardPending);
				Assert.True(arc.Progress[0].collected);
				Assert.Equal(2, arc.ActiveMissionProgress.missionID);
				Assert.Equal(12f / 25f, manager.PercentProgress(), 3);

				// Thirteen more clicks bring the total to 25 and meet mission 2. Collecting that
				// raises the bonus by 10 to 15, ends the arc and makes the second recorded award.
				Click(13);
				Assert.True(arc.AchievementAwardPending);
				arc.CollectReward();
				Assert.Equal(15, GlobalStats.AchievementBonusPercentDPS.Value.LongValue());
				Assert.True(arc.IsCompleted());
				Assert.False(arc.IsActive());
				Assert.False(manager.HasAwardPending);
				Assert.Equal(1f, manager.PercentProgress());
				Assert.Equal(2, data.Awards.Count);
			}
		}

		[Fact]
		public void MissionsAlreadyMetWhenTheyStartAreDueAtOnceWithNoAwardRaisedByLoading()
		{
			using (AchievementData data = new AchievementData())
			{
				// The stat is raised before the manager loads, so both missions are already met
				// when the arc starts.
				GlobalStats.LifetimeClicks.Add(30);
				AchievementsManger manager = AchievementData.LoadedManager();
				EverClickerMissionInstance arc = Assert.Single(manager.MissionArcInstances);
				Assert.True(manager.HasAwardPending);
				Assert.Empty(data.Awards);

				// Collecting the first award makes the second due at once, and only this
				// collection, not the loading, adds to data.Awards.
				arc.CollectReward();
				Assert.True(arc.AchievementAwardPending);
				Assert.Equal(2, arc.ActiveMissionProgress.missionID);
				Assert.Single(data.Awards);
				arc.CollectReward();
				Assert.Equal(15, GlobalStats.AchievementBonusPercentDPS.Value.LongValue());
				Assert.True(arc.IsCompleted());
				Assert.False(manager.HasAwardPending);
			}
		}
	}
}
