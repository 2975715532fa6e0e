/*
 * Builds a game world and gives the player 25 essence. It then attaches the spirit progression
 * asset to the game and summons the single shipped spirit, and finally checks what the summon
 * spent and the stat that the spirit's first level sets.
 */
using UnityEngine;
using Xunit;
using static EverClicker.Tests.GameRig;

namespace EverClicker.Tests
{
    public class SpiritTests
    {
        [Fact]
        public void SummoningTheShippedSpiritSpendsItsEssenceAndStartsItsTalent()
        {
            using (GameWorld world = new GameWorld())
            {
                // The shipped essence is kept by the ledger, which the exchange opens (EverStoreManager.Start).
                world.OpenLedger();
                EverCurrencyType essence = Singleton<EverCurrencyManager>.Instance().GetCurrency("Essence");
                BigInteger before = essence.Get();
                Assert.True(essence.Add(25, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward)));
                // Game.SpriritProgressionLoaded keeps the asset that InitProgressionObjects loads.
                SpiritProgressionAsset spirits = AssetFactory.Instance().LoadAsset<SpiritProgressionAsset>(GameClient.SPIRIT_PROGRESSION_ASSET_TID);
                SetField(world.Game, "m_spiritProgressionData", spirits);
                spirits.LoadFromPersistence();

                SpiritTemplateAsset spirit = Assert.Single(spirits.SpiritList);
                // A fresh progression, with nothing summoned yet, asks for the first summon to be
                // forced.
                Assert.True(spirits.ShouldForceFirstSpiritSummon());
                Assert.True(spirits.SummonSpirit(spirit));

                // Essence moves from before + 25 to before + 15, so the first summon cost 10, and
                // TotalEssenceSpent records that amount.
                Assert.Equal(before + 15, world.Client.CurrentEssence);
                Assert.Equal(10, GlobalStats.TotalEssenceSpent.Value.LongValue());
                Assert.Equal(1, spirit.Level);
                Assert.Equal(5, GlobalStats.CriticalDamageBuffSpirit.Value);
                // Once the spirit has been summoned, it cannot be summoned again.
                Assert.False(spirits.SummonSpirit(spirit));
            }
        }
    }
}
