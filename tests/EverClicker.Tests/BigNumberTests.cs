/*
 * Pins down the arbitrary-precision BigInteger and BigFloat: exact whole arithmetic, text parsing,
 * the rounding modes of multiplication and conversion, the percent helpers, null and copy
 * behaviour, and 64-digit float arithmetic. Round is a short alias for the rounding-mode enum used
 * throughout.
 */
using Xunit;
using Round = BigInteger.RoundingModeType;

namespace EverClicker.Tests
{
    public class BigNumberTests
    {
        [Fact]
        public void WholeNumberArithmeticStaysExactFarBeyondLong()
        {
            BigInteger gold = new BigInteger("123456789012345678901234567890");
            BigInteger cost = new BigInteger("987654321098765432109876543210");

            Assert.Equal("121932631137021795226185032733622923332237463801111263526900", (gold * cost).ToString());
            Assert.Equal("1111111110111111111011111111100", (gold + cost).ToString());
            // Division truncates. Eight times gold is 987654312098765431209876543120, which leaves
            // the remainder 9000000000900000000090 checked next.
            Assert.Equal("8", (cost / gold).ToString());
            Assert.Equal("9000000000900000000090", (cost % gold).ToString());
            Assert.Equal("1267650600228229401496703205376", BigInteger.Pow(2, 100).ToString());
        }

        [Fact]
        public void WholeNumberTextReadsSignsAndADecimalsZeroFraction()
        {
            BigInteger parsed;
            // Spaces around the text are accepted and a leading minus sign is kept.
            Assert.Equal("-42", new BigInteger(" -42 ").ToString());
            // a decimal balance's text such as "100.00" reads as 100
            Assert.True(new BigInteger("100.00") == 100);
            // A failed TryParse still leaves the out value as a usable zero rather than null.
            Assert.False(BigInteger.TryParse("12x", out parsed));
            Assert.True(parsed.IsZero());
            // Exponent notation is refused for whole numbers.
            Assert.Throws<System.FormatException>(() => new BigInteger("1e5"));
        }

        [Fact]
        public void MultiplyRoundsAsAskedAndPercentRoundsDown()
        {
            // 25 gold x 3.5 kills gives 88 rounded up (Game's starting gold)
            Assert.Equal("88", BigInteger.Multiply(25, 3.5, Round.RoundUp).ToString());
            // 25 × 3.5 = 87.5, so RoundDown gives 87 and RoundNearest takes the half up to 88.
            Assert.Equal("87", BigInteger.Multiply(25, 3.5, Round.RoundDown).ToString());
            Assert.Equal("88", BigInteger.Multiply(25, 3.5, Round.RoundNearest).ToString());
            // 900 gold at a 0.9 discount buys 1000 gold's worth of levels (UpgradeHero)
            Assert.Equal("1000", BigInteger.Multiply(900, 1.0 / 0.9, Round.RoundDown).ToString());
            Assert.Equal("900", BigInteger.GetPercent(1000, 0.9).ToString());
            // GetPercent rounds down: 999 × 0.5 = 499.5 gives 499.
            Assert.Equal("499", BigInteger.GetPercent(999, 0.5).ToString());
        }

        [Fact]
        public void ComputePercentKeepsTheAskedDecimalsAndZeroTotalGivesZero()
        {
            // The last argument sets the decimals kept: 250000 / 100000 at 10000 gives 2.5, and 1
            // / 3 at 1000 gives 0.333. A zero total gives 0 instead of failing on the division.
            Assert.Equal(2.5, BigInteger.ComputePercent(250000, 100000, 10000L));
            Assert.Equal(0.333, BigInteger.ComputePercent(1, 3, 1000L));
            Assert.Equal(0.0, BigInteger.ComputePercent(5, 0));
        }

        [Fact]
        public void NullAndSharedInstancesBehaveAsTheCallersExpect()
        {
            BigInteger missing = null;
            // == null compares as a reference check, and the shared zero instance is never null.
            Assert.True(missing == null);
            Assert.False(BigInteger.CreateWithValueZero == null);

            // InventoryManager splits an amount with ++ on a copy of a shared value
            BigInteger share = 5;
            BigInteger instance = share;
            // ++ must produce a new object, since share still reads 5 afterwards while instance
            // reads 6.
            ++instance;
            Assert.Equal("5", share.ToString());
            Assert.Equal("6", instance.ToString());

            // a zero price set to the maximum can be paid by no amount (UpgradeHero)
            BigInteger price = BigInteger.CreateWithValueZero;
            // SetMaxValue makes the price exceed even 10^300.
            price.SetMaxValue();
            Assert.True(new BigInteger("1" + new string('0', 300)) < price);
        }

        [Fact]
        public void FloatTextReadsBackExactly()
        {
            foreach (string text in new[] { "0.1", "-12.5", "1.5E+300", "0.000001", "1234567", "-2.5E-20" })
            {
                BigFloat value = new BigFloat(text);
                // Each value must survive a round trip through its own ToString.
                Assert.Equal(value, new BigFloat(value.ToString()));
            }
            // A double converts to its short decimal form, 0.1, not its full binary expansion.
            Assert.Equal("0.1", new BigFloat(0.1).ToString());
            // Trailing zeros and exponent form do not affect equality.
            Assert.True(new BigFloat("1.50") == new BigFloat("15E-1"));
            BigFloat bad;
            Assert.False(BigFloat.TryParse("1.2.3", out bad));
            Assert.True(bad.IsZero());
        }

        [Fact]
        public void FloatToWholeNumberRoundsEachWay()
        {
            // RoundDown goes toward negative infinity, RoundUp toward positive infinity, and
            // RoundNearest takes halves away from zero: 2.5 gives 2, 3, 3 and -2.5 gives -3, -2,
            // -3.
            Assert.Equal("2", new BigFloat("2.5").ToBigInteger(Round.RoundDown).ToString());
            Assert.Equal("3", new BigFloat("2.5").ToBigInteger(Round.RoundUp).ToString());
            Assert.Equal("3", new BigFloat("2.5").ToBigInteger(Round.RoundNearest).ToString());
            Assert.Equal("-3", new BigFloat("-2.5").ToBigInteger(Round.RoundDown).ToString());
            Assert.Equal("-2", new BigFloat("-2.5").ToBigInteger(Round.RoundUp).ToString());
            Assert.Equal("-3", new BigFloat("-2.5").ToBigInteger(Round.RoundNearest).ToString());
            // RoundUp lifts any positive fraction, however small, to the next whole number.
            Assert.Equal("1", new BigFloat("0.001").ToBigInteger(Round.RoundUp).ToString());
            // RoundNearestValue rounds to the nearest multiple of the given step: 1234 gives 1200,
            // and the half case 1250 goes up to 1300.
            Assert.Equal("1200", new BigFloat(1234L).ToBigInteger(Round.RoundNearestValue, 100).ToString());
            Assert.Equal("1300", new BigFloat(1250L).ToBigInteger(Round.RoundNearestValue, 100).ToString());
            // the exponent of a power is cut to a whole number (StatOperation)
            Assert.Equal("2", BigInteger.FromBigFloat(new BigFloat(2.7)).ToString());
        }

        [Fact]
        public void FloatArithmeticKeepsSixtyFourDigits()
        {
            BigFloat third = new BigFloat(1L) / new BigFloat(3L);
            // One third prints as exactly 64 threes, so 64 digits are kept, and multiplying back
            // by 3 gives 0.999…, which is below 1.
            Assert.Equal("0." + new string('3', 64), third.ToString());
            Assert.True(third * new BigFloat(3L) < new BigFloat(1L));
            // a term far below the kept digits leaves the sum unchanged
            Assert.Equal(new BigFloat("1E+100"), new BigFloat("1E+100") + new BigFloat(1L));
            // A negative exponent gives the reciprocal: 2^-2 = 0.25.
            Assert.Equal(new BigFloat("0.25"), BigFloat.Pow(new BigFloat(2L), -2));
            Assert.Equal(new BigFloat("2.25"), BigFloat.Pow(new BigFloat(1.5), 2));
            Assert.True(new BigFloat("2E+3") > new BigFloat("1999.9"));
            // Log is the natural logarithm, and it works beyond double range: ln(1E+600) must
            // equal 2 × ln(1e300) to 6 decimals.
            Assert.Equal(System.Math.Log(1e300) + System.Math.Log(1e300), new BigFloat("1E+600").Log(), 6);
        }
    }
}
