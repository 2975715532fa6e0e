using L10N;
using Xunit;

namespace EverClicker.Tests
{
    public class MarkupGrammarTests
    {
        private static string Format<T>(string a_text, string a_name, T a_value)
        {
            MadlibBlock block = new MadlibBlock();
            block.AddArg(a_name, a_value);
            return block.Format(a_text);
        }

        [Fact]
        public void OptionsFollowTheOptionBlockOfTheArgumentUnderTheirIndex()
        {
            const string text = "{There is[1]|There are} $COUNT$ {apple[1]|apples}.";
            Assert.Equal("There is 1 apple.", Format(text, "Count", 1));
            Assert.Equal("There are 5 apples.", Format(text, "Count", 5));
            Assert.Equal("-1 loss", Format("$A$ {loss[1-]|losses[-]|gain}", "A", -1));
            Assert.Equal("-3 losses", Format("$A$ {loss[1-]|losses[-]|gain}", "A", -3));
            Assert.Equal("2 gain", Format("$A$ {loss[1-]|losses[-]|gain}", "A", 2));
            // the second argument and the option block under #2: go together, the first with the plain one
            MadlibBlock block = new MadlibBlock();
            block.AddArg("GEMS", 1);
            block.AddArg("COINS", 7);
            Assert.Equal("7 coins and 1 gem", block.Format("$COINS$ {coin[1]|coins} and #2:$GEMS$ #2:{gem[1]|gems}"));
            // an option may hold the argument; a string argument carries its own option block
            Assert.Equal("one gem", Format("{one gem[1]|$N$ gems}", "N", 1));
            Assert.Equal("4 gems", Format("{one gem[1]|$N$ gems}", "N", 4));
            Assert.Equal("the Sword is sharp", Format("the $ITEM$ {is[1]|are} sharp", "ITEM", "Sword|[1]"));
        }

        [Fact]
        public void ArgumentsAreFoundByNameAndTheirValuesParsedAgain()
        {
            Assert.Equal("Hi Bob, MISSING", Format("Hi $name$, $MISSING$", "NAME", "Bob"));
            MadlibBlock block = new MadlibBlock();
            block.AddArg("TEXT", "$WHO$ wrote");
            block.AddArg("WHO", "Ann");
            Assert.Equal("Ann wrote", block.Format("$TEXT$"));
            // escaped markup stays text, also where it reads like an option block's place
            Assert.Equal("$1$ {x|y} 3", Format("\\$1\\$ \\{x\\|y\\} {$A$[1]|$A$}", "A", 3));
            // a value naming itself ends, as written; so does markup that breaks the grammar
            Assert.Equal("$SELF$", Format("$SELF$", "SELF", "$SELF$"));
            Assert.Equal("#2:x $N$", Format("#2:x $N$", "N", 3));
        }

        [Fact]
        public void AFormatAppliesToTheOneArgumentAfterIt()
        {
            Assert.Equal("1,234,567 1234567", Format("%t$A$ $A$", "A", 1234567));
            Assert.Equal("2.5 2.50", Format("%z.3$D$ $D$", "D", 2.5));
            Assert.Equal("00012.50|7    |", Format("%08.2$D$|", "D", 12.5) + Format("%-5$N$|", "N", 7));
            Assert.Equal("3", Format("%a$N$", "N", -3));
        }
    }
}
