using UnityEngine;
using Xunit;
using Round = BigInteger.RoundingModeType;
using Type = StatDescription.StatType;
using static EverClicker.Tests.GameRig;
using static EverClicker.Tests.StatAssets;

namespace EverClicker.Tests
{
    public class HeroTests
    {
        private static StatsContainer GlobalAsset()
        {
            return Container("GlobalStats",
                Stat("CurrentGold", Type.StatSecureBigInt, "1000"),
                Stat("HeroRelatedCostDiscount", Type.StatFloat, "20"),
                Stat("TotalHeroLevelsPurchased", Type.StatBigInt, "0"),
                Stat("DPAttackBase", Type.StatBigInt, "1"),
                Stat("DPT", Type.StatBigIntList, "0"),
                Stat("DPTBase", Type.StatBigIntList, "0"));
        }

        // A hero template asset as the inspector fills it, with the stats its formulas grow by
        private static HeroTemplateAsset Template(bool a_unlockable)
        {
            HeroTemplateAsset template = ScriptableObject.CreateInstance<HeroTemplateAsset>();
            SetField(template, "m_debugName", "Fighter");
            SetField(template, "m_DPCPerLevel", 2);
            SetField(template, "m_unlockable", a_unlockable);
            SetField(template, "m_statsContainer", Container("FighterStats",
                Stat("HeroIndex", Type.StatInt, "0"),
                Stat("HeroAwake", Type.StatInt, "0"),
                Stat("HeroUnlocked", Type.StatInt, "0"),
                Stat("HeroLevel", Type.StatInt, "1"),
                Stat("HerosHighestObtainedLevel", Type.StatInt, "1"),
                Stat("HeroLifetimeAwakens", Type.StatInt, "0"),
                Stat("HeroUnlockCost", Type.StatBigInt, "50"),
                Formula("HeroBaseDPT", Type.StatBigIntFormula, "4 * HeroLevel", Round.RoundDown, "HeroLevel"),
                Formula("HeroDPT", Type.StatBigIntFormula, "HeroBaseDPT * 1.5", Round.RoundDown, "HeroBaseDPT"),
                Stat("HeroTalentLevel", Type.StatInt, "0"),
                Formula("HeroTalentCost", Type.StatBigIntFormula, "100 * HeroTalentLevel", Round.RoundDown, "HeroTalentLevel"),
                Stat("HeroBaseCost", Type.StatBigInt, "10"),
                Stat("HeroLevelCostScalar", Type.StatFloat, "1.1"),
                Stat("HeroLevelCostFinalLevel", Type.StatInt, "1"),
                Formula("HeroLevelCostTotal", Type.StatBigIntFormula,
                    "HeroBaseCost * (HeroLevelCostScalar ^ HeroLevelCostFinalLevel - HeroLevelCostScalar ^ HeroLevel) / (HeroLevelCostScalar - 1)",
                    Round.RoundUp, "HeroBaseCost", "HeroLevelCostScalar", "HeroLevelCostFinalLevel", "HeroLevel")));
            return template;
        }

        [Fact]
        public void AHeroIsAwakenedForGoldAndItsLevelsRaiseTheDamageItAdds()
        {
            using (GameWorld world = new GameWorld(GlobalAsset()))
            {
                // HeroProgressionAsset makes one instance per template
                HeroInstance hero = new HeroInstance(Template(false), 0);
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
                price = BigInteger.Multiply(price, world.Game.CalculatePercentDiscount(), Round.RoundDown);
                Assert.True(world.Client.SpendGold(price));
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
            using (GameWorld world = new GameWorld(GlobalAsset()))
            {
                HeroInstance locked = new HeroInstance(Template(true), 1);
                locked.Awaken();
                Assert.False(locked.IsAwakened);
                Assert.Equal("1000", world.Client.CurrentGold.ToString());

                Assert.True(locked.Unlock());
                Assert.False(locked.Unlock());
                locked.Awaken();
                locked.Awaken();
                Assert.Equal("960", world.Client.CurrentGold.ToString());
                Assert.Equal("6", GlobalStats.DPT.Value.ToString());
                Assert.Equal("1", GlobalStats.TotalHeroLevelsPurchased.Value.ToString());

                // levels bought in two steps add the click damage of each level once
                locked.LevelUp(0);
                locked.LevelUp(2);
                locked.LevelUp(3);
                Assert.Equal(6L, locked.HeroLevel);
                Assert.Equal("13", GlobalStats.DPAttackBase.Value.ToString());
            }
        }

        [Fact]
        public void ATalentPriceFollowsEveryChangeOfTheHeroCostDiscount()
        {
            using (GameWorld world = new GameWorld(GlobalAsset()))
            {
                world.Game.m_numericAbbreviator = new NumericAbbreviator();
                HeroTalentAsset talentAsset = ScriptableObject.CreateInstance<HeroTalentAsset>();
                SetField(talentAsset, "m_level", 5);
                HeroTemplateAsset template = Template(false);
                template.Talent.TalentList.Add(talentAsset);
                HeroTalentInstance talent = new HeroInstance(template, 0).CurrentTalent();

                // 100 gold per talent level, less the 20% discount
                Assert.Equal("400", talent.CostAsString());
                GlobalStats.HeroRelatedCostDiscount.Set(20);
                GlobalStats.HeroRelatedCostDiscount.Set(50);
                Assert.Equal("250", talent.CostAsString());
                Assert.Equal("250", talent.Cost().ToString());
            }
        }
    }
}
