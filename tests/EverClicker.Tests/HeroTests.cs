/*
 * Tests hero rules on a GameWorld that World sets up with 1000 gold and a 20% hero cost discount.
 * Each test takes a shipped hero by name and index, acts on it, and checks gold, global stats and
 * prices as decimal strings. Each world is disposed at the end of its using block, so each test
 * starts again from 1000 gold.
 */
using Xunit;
using Round = BigInteger.RoundingModeType;

namespace EverClicker.Tests
{
    public class HeroTests
    {
        // A player holding 1000 gold with a 20% hero cost discount
        private static GameWorld World()
        {
            // The discount set here is the one the awaken and talent prices below are checked
            // against.
            GameWorld world = new GameWorld();
            GlobalStats.CurrentGold.Set(1000);
            GlobalStats.HeroRelatedCostDiscount.Set(20);
            return world;
        }

        [Fact]
        public void AHeroIsAwakenedForGoldAndItsLevelsRaiseTheDamageItAdds()
        {
            using (GameWorld world = World())
            {
                HeroInstance hero = world.Hero("Fighter", 0);
                Assert.False(hero.IsAwakened);
                // 50 gold less the 20% hero cost discount
                Assert.Equal("40", hero.AwakenCost.ToString());

                hero.Awaken();
                Assert.True(hero.IsAwakened);
                Assert.Equal("960", world.Client.CurrentGold.ToString());
                Assert.Equal("6", GlobalStats.DPT.Value.ToString());
                Assert.Equal("3", GlobalStats.DPAttackBase.Value.ToString());

                // the upgrade button prices levels 1 to 5 and pays the discounted total
                hero.HeroStats.HeroLevelCostFinalLevel.Set(hero.HeroLevel + 4);
                BigInteger price = hero.HeroStats.HeroLevelCostTotal;
                Assert.Equal("52", price.ToString());
                // 52 at the discount is 41.6; rounding down makes it 41, and that matches the gold
                // going from 960 to 919.
                price = BigInteger.Multiply(price, world.Game.CalculatePercentDiscount(), Round.RoundDown);
                Assert.True(world.Client.SpendGold(price));
                // LevelUp takes the number of levels to add, four here. Awakening already gave
                // level 1, so the hero ends at level 5.
                hero.LevelUp(4);

                Assert.Equal(5L, hero.HeroLevel);
                Assert.Equal("919", world.Client.CurrentGold.ToString());
                Assert.Equal("30", hero.HeroDPT.ToString());
                Assert.Equal("30", GlobalStats.DPT.Value.ToString());
                Assert.Equal("5", GlobalStats.TotalHeroLevelsPurchased.Value.ToString());
                Assert.Equal("11", GlobalStats.DPAttackBase.Value.ToString());
            }
        }

        [Fact]
        public void OnlyAnUnlockedHeroAwakensAndOnlyOnce()
        {
            using (GameWorld world = World())
            {
                HeroInstance locked = world.Hero("Ranger", 1);
                // The hero is still locked, so awakening does nothing and no gold is spent.
                locked.Awaken();
                Assert.False(locked.IsAwakened);
                Assert.Equal("1000", world.Client.CurrentGold.ToString());

                // The first unlock succeeds. A second one returns false because the hero is
                // already unlocked.
                Assert.True(locked.Unlock());
                Assert.False(locked.Unlock());
                locked.Awaken();
                // A second awaken costs nothing more: 1000 to 840 is a single charge of 160.
                locked.Awaken();
                Assert.Equal("840", world.Client.CurrentGold.ToString());
                Assert.Equal("18", GlobalStats.DPT.Value.ToString());
                Assert.Equal("1", GlobalStats.TotalHeroLevelsPurchased.Value.ToString());

                // levels bought in two steps add the click damage of each level once
                locked.LevelUp(0);
                locked.LevelUp(2);
                locked.LevelUp(3);
                Assert.Equal(6L, locked.HeroLevel);
                Assert.Equal("7", GlobalStats.DPAttackBase.Value.ToString());
            }
        }

        [Fact]
        public void ATalentPriceFollowsEveryChangeOfTheHeroCostDiscount()
        {
            using (GameWorld world = World())
            {
                world.Game.m_numericAbbreviator = new NumericAbbreviator();
                HeroTalentInstance talent = world.Hero("Fighter", 0).CurrentTalent();

                // 100 gold per talent level, less the 20% discount
                Assert.Equal("400", talent.CostAsString());
                // Setting the same 20 again leaves the price at 400. Raising it to 50 then halves
                // 500 to 250.
                GlobalStats.HeroRelatedCostDiscount.Set(20);
                GlobalStats.HeroRelatedCostDiscount.Set(50);
                Assert.Equal("250", talent.CostAsString());
                Assert.Equal("250", talent.Cost().ToString());

                // the discount ends: the price is back to 500, and listeners are told of it
                int told = 0;
                // Subscribed only after the earlier changes, so the count covers just the reset to
                // 0.
                talent.OnHeroTalentCostChangedEvent += a_cost => told++;
                GlobalStats.HeroRelatedCostDiscount.Set(0);
                Assert.Equal(1, told);
                Assert.Equal("500", talent.CostAsString());
            }
        }

        [Fact]
        public void ARushedQuestIsReadyToCollect()
        {
            using (GameWorld world = World())
            {
                HeroInstance hero = world.Hero("Fighter", 0);
                Assert.True(hero.StartQuest());
                // A quest that has just started cannot be collected until it is rushed.
                Assert.False(hero.CanCollectQuest());

                hero.OnRushQuest();
                Assert.True(hero.CanCollectQuest());
            }
        }
    }
}
