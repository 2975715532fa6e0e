/*
 * Checks that a localized string is found by its table and key in the shipped tables, that a
 * MadlibBlock's named arguments fill its placeholders, and that a number flag adds group
 * separators.
 */
using L10N;
using Xunit;

namespace EverClicker.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void AStringOfTheShippedTableFillsItsMadlibArgument()
        {
            MadlibBlock block = new MadlibBlock();
            block.AddArg("Amount", 12);

            Assert.Equal("Level 12", new LocalizationText("Global", "LevelAmountSimple").GetStringWithFormat(block));
        }

        [Fact]
        public void FormatFlagsGroupNumbersAndAMissingKeyReadsAsItself()
        {
            MadlibBlock block = new MadlibBlock();
            block.AddArg("SCORE", 1200);

            Assert.Equal("The guild finished the week with 1,200 points!", new LocalizationText("EverGameEventMessages", "GuildWeekComplete").GetStringWithFormat(block));
            // A key missing from its table reads back as the key itself, not as an empty string or
            // an error.
            Assert.Equal("NoSuchKey", new LocalizationText("Global", "NoSuchKey").Text);
        }
    }
}
