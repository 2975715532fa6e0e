using UnityEngine;
using Xunit;
using Type = StatDescription.StatType;
using static EverClicker.Tests.GameRig;
using static EverClicker.Tests.StatAssets;

namespace EverClicker.Tests
{
    public class SpiritTests
    {
        [Fact]
        public void SummoningTheShippedSpiritSpendsItsEssenceAndStartsItsTalent()
        {
            using (GameWorld world = new GameWorld(Container("GlobalStats",
                Stat("CurrentEssence", Type.StatBigInt, "25"),
                Stat("TotalEssenceSpent", Type.StatBigInt, "0"),
                Stat("TotalEssenceRerolled", Type.StatBigInt, "0"),
                Stat("LifetimeSpiritSummonings", Type.StatBigInt, "0"),
                Stat("CriticalDamageBuffSpirit", Type.StatInt, "0"))))
            {
                EverCurrencyType essence = ScriptableObject.CreateInstance<EverCurrencyType>();
                essence.m_tag = "Essence";
                essence.m_statName = "CurrentEssence";
                essence.SetStatContainer(GlobalStats.Container);
                SetField(world.Client, "m_essence", essence);
                // Game.SpriritProgressionLoaded keeps the asset that InitProgressionObjects loads.
                SpiritProgressionAsset spirits = AssetFactory.Instance().LoadAsset<SpiritProgressionAsset>(GameClient.SPIRIT_PROGRESSION_ASSET_TID);
                SetField(world.Game, "m_spiritProgressionData", spirits);
                spirits.LoadFromPersistence();

                SpiritTemplateAsset spirit = Assert.Single(spirits.SpiritList);
                Assert.True(spirits.ShouldForceFirstSpiritSummon());
                Assert.True(spirits.SummonSpirit(spirit));

                Assert.Equal(15, world.Client.CurrentEssence.LongValue());
                Assert.Equal(10, GlobalStats.TotalEssenceSpent.Value.LongValue());
                Assert.Equal(1, spirit.Level);
                Assert.Equal(5, GlobalStats.CriticalDamageBuffSpirit.Value);
                Assert.False(spirits.SummonSpirit(spirit));
            }
        }
    }
}
