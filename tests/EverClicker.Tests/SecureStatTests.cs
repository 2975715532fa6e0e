/*
 * Checks the secure stat types of a stats container: sums on very large whole and decimal values
 * stay exact, listeners hear the old and new value, and saving to a PersistedKeyValueStore writes
 * encoded bytes that a fresh clone of the same asset reads back. Each test builds its table in
 * code with the StatAssets helpers. The first test swaps its clone into GlobalStats and puts null
 * back in finally. Other cases cover a plain saved value, a damaged one, no saved key, and a
 * secure whole number that drives a formula and its store.
 */
using System.Text;
using Xunit;
using Type = StatDescription.StatType;
using static EverClicker.Tests.StatAssets;

namespace EverClicker.Tests
{
    public class SecureStatTests
    {
        /// <summary>
        /// Builds a container named GlobalStats with a secure big whole number of 1000 and a secure
        /// big decimal of 2.5, both set to persist; each test works on a clone of it.
        /// </summary>
        private static StatsContainer Asset()
        {
            StatDescription gold = Stat("CurrentGold", Type.StatSecureBigInt, "1000");
            gold.m_persist = true;
            StatDescription rate = Stat("EssenceRate", Type.StatSecureBigFloat, "2.5");
            rate.m_persist = true;
            return Container("GlobalStats", gold, rate);
        }

        [Fact]
        public void ASecureStatKeepsItsValueAndSavesItOnlyEncoded()
        {
            StatsContainer asset = Asset();
            GlobalStats.SetStatsContainer(asset.Clone());
            try
            {
                string heard = null;
                // The handler joins the old and new value, so after one change the string holds
                // exactly that change.
                GlobalStats.CurrentGold.Stat.OnStatValueChangedEvent += (a_old, a_new) => heard = a_old + ">" + a_new;
                // 1000 + 123456789012345678901234567890 = 123456789012345678901234568890, far past
                // the range of a long, so the sum has to be exact at full precision.
                GlobalStats.CurrentGold.Add(new BigInteger("123456789012345678901234567890"));
                Assert.Equal("123456789012345678901234568890", GlobalStats.CurrentGold.Value.ToString());
                Assert.Equal("1000>123456789012345678901234568890", heard);

                Stat<BigFloat> rate = GlobalStats.GetStat<BigFloat>("EssenceRate");
                rate.Add(new BigFloat("0.25"));
                Assert.Equal(new BigFloat("2.75"), rate.Value);

                PersistedKeyValueStore store = new PersistedKeyValueStore();
                // Every stat of the table is bound to the one store and written, and both calls
                // must report success.
                foreach (Stat stat in GlobalStats.Table.AllStats)
                {
                    Assert.True(stat.BindToPersist(store));
                    Assert.True(stat.WriteToPersist());
                }
                byte[] saved;
                Assert.True(store.Get<byte[]>("CurrentGold", out saved));
                // The saved bytes, read as text, do not contain the digits that begin the value.
                Assert.DoesNotContain("123456789", Encoding.UTF8.GetString(saved));

                // the next session builds the table again from the asset and loads the store
                StatsContainer next = asset.Clone();
                // A second clone stands for the next session and must decode both values exactly
                // from the same store.
                foreach (Stat stat in next.Table.AllStats)
                {
                    stat.BindToPersist(store);
                    Assert.True(stat.LoadFromPersist());
                }
                Assert.Equal("123456789012345678901234568890", next.Table.GetStat<BigInteger>("CurrentGold").Value.ToString());
                Assert.Equal(new BigFloat("2.75"), next.Table.GetStat<BigFloat>("EssenceRate").Value);
            }
            finally
            {
                GlobalStats.SetStatsContainer(null);
            }
        }

        [Fact]
        public void ASecureDecimalStatTellsItsListenersOfEachChange()
        {
            Stat<BigFloat> rate = Asset().Clone().Table.GetStat<BigFloat>("EssenceRate");
            string heard = null;
            rate.OnStatValueChangedEvent += (a_old, a_new) => heard = a_old + ">" + a_new;

            rate.Add(new BigFloat("0.25"));
            Assert.Equal("2.5>2.75", heard);
            rate.Set(new BigFloat("4"));
            Assert.Equal("2.75>4", heard);
        }

        [Fact]
        public void APlainSavedValueStillLoadsAndADamagedOneReadsAsZero()
        {
            StatsContainer asset = Asset();
            PersistedKeyValueStore store = new PersistedKeyValueStore();
            // The store holds a plain BigInteger under the key rather than the byte array this
            // stat writes, and it still loads.
            store.Set<BigInteger>("CurrentGold", 77);

            Stat<BigInteger> gold = asset.Clone().Table.GetStat<BigInteger>("CurrentGold");
            gold.BindToPersist(store);
            gold.LoadFromPersist();
            Assert.Equal("77", gold.Value.ToString());

            gold.WriteToPersist();
            byte[] saved;
            store.Get<byte[]>("CurrentGold", out saved);
            // Flipping the lowest bit of the last byte damages the encoded data; the stat then
            // reads zero, neither 77 nor its starting 1000.
            saved[saved.Length - 1] ^= 1;
            store.Set<byte[]>("CurrentGold", saved);
            gold.LoadFromPersist();
            Assert.True(gold.Value.IsZero());

            // with no saved key the stat keeps the value it was built with
            Stat<BigInteger> fresh = asset.Clone().Table.GetStat<BigInteger>("CurrentGold");
            fresh.BindToPersist(new PersistedKeyValueStore());
            Assert.True(fresh.LoadFromPersist());
            Assert.Equal("1000", fresh.Value.ToString());
        }

        [Fact]
        public void ASecureWholeNumberTellsItsFormulasAndItsStoreOfEachChange()
        {
            StatsContainer stats = Container("Stats",
                Stat("PremiumLevel", Type.StatSecureInt, "1"),
                Formula("PremiumBonus", Type.StatIntFormula, "PremiumLevel * 3", BigInteger.RoundingModeType.RoundDown, "PremiumLevel"));
            Stat<long> level = stats.Table.GetStat<long>("PremiumLevel");
            PersistedKeyValueStore store = new PersistedKeyValueStore();
            level.BindToPersist(store);

            // 1 + 2 = 3, and the formula that lists PremiumLevel gives 3 * 3 = 9 without being
            // asked to recompute.
            level.Add(2);
            Assert.Equal(9L, stats.Table.GetStat<long>("PremiumBonus").Value);
            level.Set(4);
            // Set to 4 and then minus 1 makes 3 again, so the bonus is back at 9.
            level.Subtract(1);
            Assert.Equal(9L, stats.Table.GetStat<long>("PremiumBonus").Value);
            byte[] saved;
            Assert.True(store.Get<byte[]>("PremiumLevel", out saved));
            // WriteToPersist was never called here, so the encoded 3 in the store shows that the
            // bound stat saved its last change by itself.
            Assert.Equal(3L, new Platform.Security.SecureLong { EncodedData = saved }.Data);
        }
    }
}
