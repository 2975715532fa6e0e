/*
 * Checks how formula stats are built and evaluated from their expression text. Formulas recompute
 * when a stat they list changes, follow operator rank, left-to-right order and grouping, round
 * whole-number results by their rounding mode, and read decimals the same under any culture. A
 * formula that cannot be built is dropped from the table. Each test makes its stats in code with
 * the StatAssets helpers, passing a formula's input stats after its rounding mode. One test also
 * adds a named modifier to a list stat and removes it through the game's actions.
 */
using Xunit;
using Round = BigInteger.RoundingModeType;
using Type = StatDescription.StatType;
using static EverClicker.Tests.StatAssets;

namespace EverClicker.Tests
{
    public class StatFormulaTests
    {
        [Fact]
        public void AGlobalFormulaStatFollowsTheStatsItReads()
        {
            // Game clones the loaded stats asset into GlobalStats; enemy health grows with the level
            StatsContainer asset = Container("GlobalStats",
                Stat("CurrentLevel", Type.StatInt, "1"),
                Stat("EnemyHealthBase", Type.StatBigInt, "10"),
                Stat("EnemyHealthGrowth", Type.StatFloat, "1.55"),
                Formula("EnemyHealthMax", Type.StatBigIntFormula, "EnemyHealthBase * EnemyHealthGrowth ^ (CurrentLevel - 1)",
                    Round.RoundUp, "EnemyHealthBase", "EnemyHealthGrowth", "CurrentLevel"));
            // The clone goes into GlobalStats so that accessors such as GlobalStats.EnemyHealthMax
            // read it; finally resets the container for later tests.
            GlobalStats.SetStatsContainer(asset.Clone());
            try
            {
                // At level 1 the growth term is 1.55^0 = 1, so the maximum equals the base of 10.
                Assert.Equal("10", GlobalStats.EnemyHealthMax.Value.ToString());
                GlobalStats.CurrentLevel.Set(5);
                // 10 * 1.55^4 = 57.72, rounded up
                Assert.Equal("58", GlobalStats.EnemyHealthMax.Value.ToString());
                // A formula stat is read-only, and setting it throws NotSupportedException.
                Assert.Throws<System.NotSupportedException>(() => GlobalStats.EnemyHealthMax.Set(1));
            }
            finally
            {
                GlobalStats.SetStatsContainer(null);
            }
        }

        [Fact]
        public void OperatorsOfOneRankWorkLeftToRight()
        {
            StatsContainer stats = Container("Stats",
                Stat("Gold", Type.StatBigInt, "100"),
                Stat("Cost", Type.StatBigInt, "30"),
                Stat("Fee", Type.StatBigInt, "5"),
                Formula("Left", Type.StatBigIntFormula, "Gold - Cost - Fee", Round.RoundDown, "Gold", "Cost", "Fee"),
                Formula("Mixed", Type.StatBigIntFormula, "Gold - Cost + Fee", Round.RoundDown, "Gold", "Cost", "Fee"),
                Formula("Share", Type.StatBigIntFormula, "Gold / Fee * 2", Round.RoundDown, "Gold", "Fee"),
                Formula("Grouped", Type.StatBigIntFormula, "Gold - (Cost - Fee)", Round.RoundDown, "Gold", "Cost", "Fee"),
                Formula("Signed", Type.StatBigIntFormula, "-Fee + Gold * 2", Round.RoundDown, "Gold", "Fee"));

            // (100 - 30) - 5 = 65; grouping from the right would give 100 - 25 = 75.
            Assert.Equal("65", stats.Table.GetStat<BigInteger>("Left").Value.ToString());
            // (100 - 30) + 5 = 75, where grouping from the right would give 100 - 35 = 65.
            Assert.Equal("75", stats.Table.GetStat<BigInteger>("Mixed").Value.ToString());
            // (100 / 5) * 2 = 40; grouping from the right would give 100 / 10 = 10.
            Assert.Equal("40", stats.Table.GetStat<BigInteger>("Share").Value.ToString());
            Assert.Equal("75", stats.Table.GetStat<BigInteger>("Grouped").Value.ToString());
            // The unary minus binds to Fee alone and multiplication comes first: -5 + 200 = 195.
            Assert.Equal("195", stats.Table.GetStat<BigInteger>("Signed").Value.ToString());
        }

        [Fact]
        public void WholeNumberFormulasRoundAsTheirStatSaysAndDivisionByZeroGivesZero()
        {
            StatDescription step = Formula("Step", Type.StatIntFormula, "Kills * 37.5", Round.RoundNearestValue, "Kills");
            // The round value sets the step that RoundNearestValue rounds to.
            step.m_roundValue = "100";
            StatsContainer stats = Container("Stats",
                Stat("Kills", Type.StatInt, "7"),
                Stat("Fights", Type.StatInt, "2"),
                Formula("Up", Type.StatIntFormula, "Kills / Fights", Round.RoundUp, "Kills", "Fights"),
                Formula("Down", Type.StatIntFormula, "Kills / Fights", Round.RoundDown, "Kills", "Fights"),
                step);
            StatsTable table = stats.Table;

            // 7 / 2 = 3.5, which rounds up to 4 and down to 3.
            Assert.Equal(4L, table.GetStat<long>("Up").Value);
            Assert.Equal(3L, table.GetStat<long>("Down").Value);
            // 7 * 37.5 = 262.5 goes to the nearest hundred
            Assert.Equal(300L, table.GetStat<long>("Step").Value);

            table.GetStat<long>("Fights").Set(0);
            // With Fights at 0, the formula recomputes and gives 0 instead of failing.
            Assert.Equal(0L, table.GetStat<long>("Up").Value);
        }

        [Fact]
        public void NearestRoundingTakesANegativeValueToTheNearestWholeNumber()
        {
            StatsContainer stats = Container("Stats",
                Stat("Kills", Type.StatInt, "8"),
                Stat("Loss", Type.StatFloat, "-0.3"),
                Formula("Change", Type.StatIntFormula, "Kills * Loss", Round.RoundNearest, "Kills", "Loss"));

            // 8 * -0.3 = -2.4 goes to -2
            Assert.Equal(-2L, stats.Table.GetStat<long>("Change").Value);
        }

        [Fact]
        public void DecimalsInTheStatsReadTheSameUnderACommaCulture()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // German uses a comma as its decimal separator, so the test fails if either the stat's
            // "2.5" or the formula's "1.5" is read by the current culture; 2.5 * 1.5 = 3.75 shows
            // that both were read with a dot.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                StatsContainer stats = Container("Stats",
                    Stat("Rate", Type.StatFloat, "2.5"),
                    Formula("Boost", Type.StatFloatFormula, "Rate * 1.5", Round.RoundDown, "Rate"));

                Assert.Equal(3.75, stats.Table.GetStat<double>("Boost").Value);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ANamedStatModifierIsTakenOffItsListByThatName()
        {
            using (GameRig rig = new GameRig())
            {
                // MaxCrits is a list stat over BaseCrits and starts at 2.
                GlobalStats.SetStatsContainer(rig.Keep(Container("GlobalStats",
                    Stat("BaseCrits", Type.StatInt, "2"),
                    Stat("MaxCrits", Type.StatIntList, "0", "BaseCrits"))));
                ApplyStatListIntModifierAction apply = new ApplyStatListIntModifierAction { m_sModifierName = "CritBonus" };
                apply.m_statModifier.m_sStatListName = "MaxCrits";
                apply.m_statModifier.m_iIntModifier = 3;
                // The action adds a modifier of 3 named CritBonus to MaxCrits, giving 2 + 3 = 5.
                apply.RunCommand(new GameActionContext());
                Assert.Equal(5L, GlobalStats.Table.GetStat<long>("MaxCrits").Value);

                // Removal goes by the modifier's name alone, and the stat returns to 2.
                new RemoveStatModifierAction { m_sModifierName = "CritBonus" }.RunCommand(new GameActionContext());
                Assert.Equal(2L, GlobalStats.Table.GetStat<long>("MaxCrits").Value);
            }
        }

        [Fact]
        public void AFormulaThatCannotBeBuiltIsLeftOutOfTheTable()
        {
            StatsContainer stats = Container("Stats",
                Stat("Gold", Type.StatBigInt, "5"),
                // a whole-number stat may not read a big number
                Formula("Small", Type.StatIntFormula, "Gold * 2", Round.RoundDown, "Gold"),
                Formula("Unknown", Type.StatBigIntFormula, "Gold * Missing", Round.RoundDown, "Gold"),
                Formula("Broken", Type.StatBigIntFormula, "Gold * (2", Round.RoundDown, "Gold"),
                Formula("Twice", Type.StatBigIntFormula, "Gold * 2", Round.RoundDown, "Gold"));

            // Each formula that cannot be built is absent and GetStat returns null: Unknown reads
            // a stat that does not exist and Broken has an unclosed parenthesis. The valid formula
            // in the same container still builds, giving 5 * 2 = 10.
            Assert.Null(stats.Table.GetStat("Small"));
            Assert.Null(stats.Table.GetStat("Unknown"));
            Assert.Null(stats.Table.GetStat("Broken"));
            Assert.Equal("10", stats.Table.GetStat<BigInteger>("Twice").Value.ToString());
        }
    }
}
