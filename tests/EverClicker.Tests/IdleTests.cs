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
                    SetField(world.Game, "m_currentHero", hero);
                    // CombatManager.Init's simulation, without the planet it also binds
                    world.Game.Combat = new CombatManager();
                    typeof(CombatManager).GetProperty("Sim", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(world.Game.Combat, new Simulation());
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
                    Assert.Equal("51840", world.Client.CurrentGold.ToString());
                }
                finally
                {
                    Singleton<PassiveSimulator>.DestroyInstance(Singleton<PassiveSimulator>.Instance());
                    Object.DestroyImmediate(PelletixServerTime.Instance.gameObject);
                }
            }
        }

        /// <summary>
        /// The welcome-back popup halfway through counting up gold earned away beyond the range of a
        /// long: the count-up step that its Update runs (the popup's store item is not loaded here).
        /// </summary>
        [Fact]
        public void TheWelcomeBackCountUpShowsHalfOfGoldBeyondALongHalfwayThrough()
        {
            GameObject popupObject = new GameObject("SuspendedPlayPopup");
            try
            {
                popupObject.SetActive(false);
                SuspendedPlayPopupControl popup = popupObject.AddComponent<SuspendedPlayPopupControl>();
                UnityEngine.UI.Text goldText = popupObject.AddComponent<UnityEngine.UI.Text>();
                SetField(popup, "m_goldText", goldText);
                // a chest whose fill lasts a second, half a second in
                SetField(popup, "m_activeChest", popupObject.AddComponent<ChestAnimationControl>());
                SetField(popup, "m_pendingGold", new BigInteger("100000000000000000000"));
                SetField(popup, "m_duration", 0.5f);
                SetField(popup, "m_updateGold", true);

                typeof(SuspendedPlayPopupControl).GetMethod("UpdateGoldAmount", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(popup, null);

                Assert.Equal(new BigInteger("50000000000000000000").ToDisplayString(), goldText.text);
            }
            finally
            {
                Object.DestroyImmediate(popupObject);
            }
        }
    }
}
