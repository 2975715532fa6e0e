using System.Reflection;
using UnityEngine;
using Xunit;
using static EverClicker.Tests.GameRig;

namespace EverClicker.Tests
{
    public class IdleTests
    {
        [Fact]
        public void GoldEarnedAwayIsSimulatedUpToTheShippedVaultTiersCapAndCollected()
        {
            using (new SocialServer())
            using (GameWorld world = new GameWorld())
            {
                try
                {
                    // an awakened Fighter (6 damage a second) facing the first level's enemy (10 health, 3 gold)
                    GlobalStats.CurrentGold.Set(50);
                    HeroInstance hero = world.Hero("Fighter", 0);
                    hero.Awaken();
                    // The simulation fights with the current hero, set through its private field.
                    SetField(world.Game, "m_currentHero", hero);
                    // CombatManager.Init's simulation, without the planet it also binds
                    world.Game.Combat = new CombatManager();
                    typeof(CombatManager).GetProperty("Sim", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(world.Game.Combat, new Simulation());
                    // The time away is measured on server time, so the test waits until that time
                    // has synced.
                    RunUntil(() => PelletixServerTime.Instance.TimeUpdatedAtLeastOnce);

                    // ten hours away; the first vault tier keeps eight of them
                    PassiveSimulator simulator = Singleton<PassiveSimulator>.Instance();
                    simulator.SetLastCollectTime(PelletixServerTime.Instance.GetServerTime().AddHours(-10));
                    bool? succeeded = null;
                    simulator.CalculatePassiveGoldAsync(a_succeeded => succeeded = a_succeeded);
                    RunUntil(() => succeeded != null);

                    Assert.True(succeeded);
                    Assert.True(simulator.IsFull);
                    Assert.Equal("51840", simulator.PendingPassiveGold.ToString());
                    simulator.Collect(simulator.PendingPassiveGold);
                    RunFrames(2);
                    // The 50 starting gold paid the undiscounted awakening, so the balance is only
                    // the collected 51,840.
                    Assert.Equal("51840", world.Client.CurrentGold.ToString());
                }
                finally
                {
                    // Both singletons are dropped so the next test does not inherit this collect
                    // time or clock.
                    Singleton<PassiveSimulator>.DestroyInstance(Singleton<PassiveSimulator>.Instance());
                    Object.DestroyImmediate(PelletixServerTime.Instance.gameObject);
                }
            }
        }
    }
}
