using Xunit;
using static EverClicker.Tests.GameRig;

namespace EverClicker.Tests
{
    public class HomeworldTests
    {
        /// <summary>
        /// The shipped Fighter's skill WarCry socketed and refunded with the steps of the planet
        /// zoom screen's SkillSocketUI (PurchasedSocket, OnRefundSkillForGems), short of its popups
        /// and map views, which the main scene holds; skill points and gems are on the ledger.
        /// </summary>
        [Fact]
        public void AHerosSkillIsSocketedForSkillPointsAndRefundedForTheMapsGemCost()
        {
            using (GameWorld world = new GameWorld())
            {
                // The ledger that keeps the skill points and gems, which the exchange opens (EverStoreManager.Start).
                world.OpenLedger();
                BigInteger points = world.Client.CurrentSkillPoints + 1;
                BigInteger gems = world.Client.Gems.Get();
                Assert.True(world.Client.AddSkillPoints(1, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward)));
                Assert.True(world.Client.Gems.Add(10, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward)));
                HeroInstance hero = world.Hero("Fighter", 0);
                PlanetSkillAsset skill = Assert.Single(hero.HeroTemplate.Skill.SkillList);

                // socketed: the skill's cost in skill points
                Assert.True(skill.SubtractSkillPoints(skill.Cost, "Socket Skill Point", skill));
                hero.ActivateSkill(0);
                Assert.True(hero.IsSkillActive(0));
                Assert.Equal(points - 1, world.Client.CurrentSkillPoints);
                Assert.Equal(1, GlobalStats.TotalSkillPointsSpent.Value.LongValue());

                // refunded: the map's reset cost in gems gives the skill points back
                long resetCost = world.Client.ClientConstants.HomeworldMapData.ResetSocketsCost;
                Assert.True(world.Client.Gems.CanAfford(resetCost));
                Assert.True(world.Client.SpendGem(resetCost, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Purchase, "Respec Hero Skill", GameClient.GameItemType.RESPEC_HERO_SKILL)));
                world.Game.RespecSkillPointsCalcRefundAmount(skill.Cost);
                hero.DeactivateSkill(0);
                Assert.False(hero.IsSkillActive(0));
                Assert.Equal(points, world.Client.CurrentSkillPoints);
                Assert.Equal(gems, world.Client.Gems.Get());
                Assert.Equal(0, GlobalStats.TotalSkillPointsSpent.Value.LongValue());
            }
        }
    }
}
