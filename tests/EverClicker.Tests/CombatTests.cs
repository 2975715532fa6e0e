using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EverClicker.Tests.GameRig;

namespace EverClicker.Tests
{
    public class CombatTests
    {
        // A player who taps for 5 (a crit, three times a tap, for 15) and whose awakened hero deals 2 a
        // second: HeroInstance.ApplyHeroDPT adds the hero's DPT to the global DPT list.
        private static void Player()
        {
            GlobalStats.DPAttackBase.Set(5);
            ((StatList<BigInteger>)GlobalStats.DPT.Stat).AddStat(new Stat<BigInteger>("HeroDPT", 2));
        }

        // CombatManager.Init hands the simulation its attack and death callbacks
        private static Simulation Sim(List<string> a_log)
        {
            Simulation sim = new Simulation();
            sim.OnEnemyAttack += (a_enemy, a_damage, a_attack, a_crit, a_direct, a_pet) => a_log.Add("hit " + a_damage);
            sim.OnEnemyDeath += a_enemy => a_log.Add("dead");
            return sim;
        }

        [Fact]
        public void TheShippedWorldsEnemyIsFoughtDiesDropsItsGoldAndTheFightAdvances()
        {
            using (GameWorld world = new GameWorld())
            {
                Player();
                // GameClient.Initialize: the pool manager and the global progression's planet; Game: its combat
                SetField(world.Client, "m_poolManager", new PoolManager());
                PlanetController planet = UnityEngine.Object.Instantiate(AssetFactory.Instance().LoadAsset<GameObject>(world.Client.ClientConstants.m_globalProgression)).GetComponent<PlanetController>();
                planet.transform.SetParent(world.Client.transform);
                world.Client.PlanetController = planet;
                world.Game.Combat = new CombatManager();
                world.Game.Combat.Init();
                // PlanetController.LoadLevel; World.LoadWorld stops at the wedges (not shipped) before
                // it loads the encounter, so that is loaded as World.LoadEncounterData does
                CombatPosition position = new CombatPosition(1, 9);
                planet.LoadLevel(position);
                World world1 = planet.GetWorldForLevel(1);
                world1.LoadWorldVariantData();
                world1.WorldVariant.LoadEncounter();
                world1.WorldVariant.Encounter.Initialize(world1.WorldBossData);
                RunUntil(() => world1.WorldVariant.Encounter.EncounterReady && world.Client.PoolManager.HasPreloaded(world.Client.ClientConstants.m_GoldPrefab));

                // CombatManager.GetNextFight and BindToSim: the level's enemy from the pool
                bool gold = false, silver = false;
                FightData fight = world.Game.Combat.Fights.SetFight(position, FightData.TypeEnum.UNDEFINED, ref gold, ref silver);
                Assert.Equal("Grunt", fight.EnemyObject.name);
                List<string> log = new List<string>();
                Simulation sim = Sim(log);
                fight.Sim = sim.GetEnemyForLevel(position.Level, fight.Type, fight.SubType);
                sim.SetEnemy(fight.Sim);
                Assert.Equal("10", fight.Sim.maxHealth.ToString());

                // one second of the fight loop: DPS 2, a click of 5 and a crit of 15 kill it
                sim.Run(10, 1, 1, BigInteger.CreateWithValueZero, BigInteger.CreateWithValueZero);
                Assert.Null(sim.CurrentEnemy);
                Assert.Equal("dead", log[log.Count - 1]);

                // the won fight: FightManager.KillEnemy drops the gold, which is collected
                BigInteger before = GlobalStats.CurrentGold.Value;
                bool wasBoss = false;
                Assert.True(world.Game.Combat.Fights.KillEnemy(position, ref wasBoss));
                RunUntil(() => GlobalStats.CurrentGold.Value > before);

                // CombatManager.AdvancePosition: the last fight of level 1 leads to level 2's first enemy
                CombatPosition next = position.CloneAndAdvance(1);
                Assert.Equal(2L, next.Level);
                Assert.Equal("Grunt", world.Game.Combat.Fights.SetFight(next, FightData.TypeEnum.UNDEFINED, ref gold, ref silver).EnemyObject.name);
                world.Game.Combat.Cleanup();
                world1.UnloadWorld();
            }
        }

        [Fact]
        public void ClicksOfOneFrameCountOnceHoweverLongTheFrame()
        {
            using (new GameWorld())
            {
                Player();
                List<string> log = new List<string>();
                Simulation sim = Sim(log);
                sim.SetEnemy(new Simulation.Enemy(1, 1000, 1));
                // 25 seconds since the last frame: 50 damage over time, one click of 5, a pet hit of 7
                sim.Run(250, 1, 0, BigInteger.CreateWithValueZero, 7);
                Assert.Equal("938", sim.CurrentEnemy.curHealth.ToString());
                Assert.Equal(1, log.FindAll(a_entry => a_entry == "hit 5").Count);
            }
        }

        [Fact]
        public void HiddenObjectGoldLeftToCollectItselfGetsTheAutoBonus()
        {
            using (GameWorld world = new GameWorld())
            {
                SetField(world.Client, "m_poolManager", new PoolManager());
                world.Client.PoolObject(world.Client.ClientConstants.m_GoldPrefab);
                RunUntil(() => world.Client.PoolManager.HasPreloaded(world.Client.ClientConstants.m_GoldPrefab));
                GlobalStats.GoldAutoBonusBuff.Set(0.5);
                BigInteger before = GlobalStats.CurrentGold.Value;

                // HiddenObjectVisual.CollectClicked's gold, in one pickup that is not clicked
                InventoryManager.SpawnGold(10, 1, Vector3.zero, Vector3.zero, true);
                RunUntil(() => GlobalStats.CurrentGold.Value > before);
                Assert.Equal("15", (GlobalStats.CurrentGold.Value - before).ToString());
            }
        }

        [Fact]
        public void ASuspensionSpendsTheBonusPauseLeftBeforeTheBossTimersCountdown()
        {
            using (GameWorld world = new GameWorld())
            {
                world.Game.BossTimerSeconds = 30f;
                BossTimer timer = new BossTimer(world.Game.BossTimerSeconds);
                timer.PauseFor(0.2f);
                float left = timer.TimeLeft;

                // Game.OnPaused and OnResumed: half a second away, 0.2 of it the bonus pause
                System.DateTime paused = System.DateTime.UtcNow;
                timer.OnApplicationPause(true);
                System.Threading.Thread.Sleep(500);
                timer.OnApplicationPause(false);
                float away = (float)(System.DateTime.UtcNow - paused).TotalSeconds;
                Runnable.Cancel("BossTimerUpdate");

                Assert.Equal(0f, timer.PauseRemaining);
                Assert.InRange(timer.TimeLeft, left - away + 0.19f, left);
            }
        }

        [Fact]
        public void BossLevelsGetTheBossEnemyAndTheLevelIsPutBack()
        {
            using (new GameWorld())
            {
                Simulation sim = Sim(new List<string>());
                GlobalStats.CurrentLevel.Set(2);

                Simulation.Enemy boss = sim.GetEnemyForLevel(10, FightData.TypeEnum.UNDEFINED, FightData.SubTypeEnum.DEFAULT);
                Assert.Equal("1000", boss.maxHealth.ToString());
                Assert.Equal("150", boss.gold.ToString());
                Simulation.Enemy miniBoss = sim.GetEnemyForLevel(5, FightData.TypeEnum.UNDEFINED, FightData.SubTypeEnum.DEFAULT);
                Assert.Equal("500", miniBoss.maxHealth.ToString());
                Assert.Equal(2L, GlobalStats.CurrentLevel.Value);
                Assert.Null(sim.GetEnemyForLevel(0, FightData.TypeEnum.STANDARD, FightData.SubTypeEnum.DEFAULT));

                // a boss level has a single fight, so its fight leads to the next level
                CombatPosition bossFight = new CombatPosition(5, 0);
                Assert.Equal(1L, bossFight.FightsInLevel);
                Assert.Equal(6L, bossFight.CloneAndAdvance(1).Level);

                // a changed maximum keeps the share of health left
                miniBoss.ApplyDamage(125);
                miniBoss.SetHealth(2000);
                Assert.Equal("1500", miniBoss.curHealth.ToString());
            }
        }

        private const uint GRUNT = 619106074;

        // A token preloaded as EncounterAsset.Initialize does and then dropped without Unload
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void PreloadAndDrop(PoolManager a_pool)
        {
            PreloadToken token = a_pool.Preload("Encounter", new List<uint> { GRUNT }, null);
            RunUntil(() => token.Loaded);
        }

        [Fact]
        public void ADroppedPreloadIsReleasedFromThePoolByTheFrameLoopNotTheCollector()
        {
            using (GameWorld world = new GameWorld())
            {
                PoolManager pool = new PoolManager();
                SetField(world.Client, "m_poolManager", pool);
                PreloadAndDrop(pool);
                GameObject grunt = pool.RequestObject(GRUNT);
                pool.ReturnObject(grunt);

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                // the collector's thread leaves the pool alone: the preloaded grunt is still there
                Assert.Same(grunt, pool.RequestObject(GRUNT));
                pool.ReturnObject(grunt);

                // the next frame's update unloads the token, which releases its grunt
                RunFrames(2);
                Assert.True(grunt == null);
            }
        }
    }
}
