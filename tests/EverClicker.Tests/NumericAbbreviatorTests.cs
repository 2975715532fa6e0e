/*
 * Tests NumericAbbreviator, which takes its threshold table from the Game singleton. Each test
 * adds a Game component to a new object, sets the table or leaves it null, and builds the
 * abbreviator. In finally it destroys that object and clears Game.instance. The tests cover the
 * range letters used to show amounts, the exponent form at or past the last threshold, and parsing
 * lettered text back into a BigInteger.
 */
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
    public class NumericAbbreviatorTests
    {
        // Game.InitManagers builds the abbreviator over the table set on the Game object
        private static NumericAbbreviator Build(GameObject a_host, NumericAbbreviator.NumericAbbreviation[] a_table)
        {
            // Game.instance and its table are set before the abbreviator is made, so it is built
            // over this table, null included.
            Game.instance = a_host.AddComponent<Game>();
            Game.instance.m_numericAbbreviations = a_table;
            return new NumericAbbreviator();
        }

        private static void Release(GameObject a_host)
        {
            Object.DestroyImmediate(a_host);
            // Without this, the static would still point at the destroyed component in the next
            // test.
            Game.instance = null;
        }

        [Fact]
        public void BigAmountsShowWithTheLetterOfTheirRangeAndReadBack()
        {
            GameObject host = new GameObject("Game");
            try
            {
                NumericAbbreviator abbreviator = Build(host, null);
                // with no table of its own the game gets the default one, A at 100000
                Assert.Equal(7, Game.instance.m_numericAbbreviations.Length);

                // 99999 is below A's threshold of 100000 and stays plain. 250000 is 2.5 times that
                // threshold, so it shows as 2.5A.
                Assert.Equal("99999", abbreviator.GetNumericAbbreviatedValue(99999));
                Assert.Equal("2.5A", abbreviator.GetNumericAbbreviatedValue(250000));
                // 30000000000 shows as 3B, so B's threshold in the default table is 10000000000.
                Assert.Equal("3B", abbreviator.GetNumericAbbreviatedValue(new BigInteger("30000000000")));

                BigInteger threshold;
                // The lowercase "3b" still parses, giving 3 times B's threshold.
                Assert.True(abbreviator.TryParse("3b", out threshold));
                Assert.Equal("30000000000", threshold.ToString());
                Assert.Equal("12", abbreviator.GetBigValue("12").ToString());
            }
            finally
            {
                Release(host);
            }
        }

        [Fact]
        public void DigitsAreCutToFourCharactersWithoutTrailingZerosAndHugeValuesUseAnExponent()
        {
            GameObject host = new GameObject("Game");
            try
            {
                NumericAbbreviator abbreviator = Build(host, new[]
                {
                    new NumericAbbreviator.NumericAbbreviation("1000", "K"),
                    new NumericAbbreviator.NumericAbbreviation("1000000", "M"),
                });

                // 12399 / 1000 = 12.399, which is cut to the four characters "12.3". It is cut and
                // not rounded, as 999999 showing as 999K confirms.
                Assert.Equal("12.3K", abbreviator.GetNumericAbbreviatedValue(12399));
                // 10004 / 1000 = 10.004, which is cut to "10.0". The trailing zero and the dot are
                // then dropped, leaving 10K.
                Assert.Equal("10K", abbreviator.GetNumericAbbreviatedValue(10004));
                Assert.Equal("999K", abbreviator.GetNumericAbbreviatedValue(999999));
                // at or past the last threshold the value is shown as digits and an exponent
                Assert.Equal("1.23e6", abbreviator.GetNumericAbbreviatedValue(1234567));
                // The exponent form also drops trailing zeros, so 4000000000 keeps only the digit
                // 4.
                Assert.Equal("4e9", abbreviator.GetNumericAbbreviatedValue(4000000000L));
                // GetBigValue expands a letter from this table: 3M is 3 × 1000000.
                Assert.Equal("3000000", abbreviator.GetBigValue("3M").ToString());
            }
            finally
            {
                Release(host);
            }
        }

        [Fact]
        public void TextThatIsNoAmountFailsToParseAndAnUnknownLetterIsIgnored()
        {
            GameObject host = new GameObject("Game");
            try
            {
                NumericAbbreviator abbreviator = Build(host, null);
                BigInteger result;
                // Empty, null, a letter with no number, and text that starts with a non-digit all
                // fail, and the out value is zero each time.
                foreach (string text in new[] { "", null, "A", "x3" })
                {
                    Assert.False(abbreviator.TryParse(text, out result));
                    Assert.True(result.IsZero());
                }
                // Q is not in the default table, so GetBigValue ignores it and keeps the number 7.
                Assert.Equal("7", abbreviator.GetBigValue("7Q").ToString());
            }
            finally
            {
                Release(host);
            }
        }
    }
}
