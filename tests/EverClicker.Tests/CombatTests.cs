using System.Collections.Generic;
using Xunit;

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
        public void ClicksAndDamageOverTimeKillTheLevelsEnemyWhichDropsItsGoldAndTheFightAdvances()
        {
            using (new GameWorld())
            {
                Player();
                List<string> log = new List<string>();
                Simulation sim = Sim(log);
                // CombatManager.BindToSim: the enemy of the fight's level
                CombatPosition position = new CombatPosition(3, 9);
                Simulation.Enemy enemy = sim.GetEnemyForLevel(position.Level, FightData.TypeEnum.UNDEFINED, FightData.SubTypeEnum.DEFAULT);
                sim.SetEnemy(enemy);
                Assert.Equal(1L, GlobalStats.CurrentLevel.Value);
                Assert.Equal("30", enemy.maxHealth.ToString());
                Assert.Equal("9", enemy.gold.ToString());

                // one second of the fight loop: DPS 2, two clicks of 5 and a crit of 15
                sim.Run(10, 2, 1, BigInteger.CreateWithValueZero, BigInteger.CreateWithValueZero);
                Assert.Equal("3", enemy.curHealth.ToString());
                Assert.Equal(0.1, enemy.HealthPercent);
                sim.Run(5, 1, 0, BigInteger.CreateWithValueZero, BigInteger.CreateWithValueZero);
                Assert.Null(sim.CurrentEnemy);
                Assert.True(enemy.curHealth.IsZero());
                Assert.Equal(new[] { "hit 25", "hit 2", "hit 5", "hit 1", "dead" }, log);

                // CombatManager.AdvancePosition: the last fight of level 3 leads to level 4
                CombatPosition next = position.CloneAndAdvance(1);
                Assert.Equal(4L, next.Level);
                Assert.Equal(0L, next.Fight);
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
    }
}
