/*
 * Runs the TinyPG Scanner by hand over localized markup, asking for token types one at a time as
 * the parser would. ScanTops peeks at the next token among those that may start a Top, scans that
 * type, and records its type and text until no such token follows; then it expects EOF. The other
 * tests walk an option block token by token, show that lone tag characters scan as TAGS, and show
 * that a failed Scan leaves the input where it was.
 */
using System.Collections.Generic;
using TinyPG;
using Xunit;

namespace EverClicker.Tests
{
    public class MarkupScannerTests
    {
        // the tokens that may start a Top, as Parser.ParseTop asks for them
        private static readonly TokenType[] Top =
        {
            TokenType.INDEX, TokenType.OPTION_BLOCK_START, TokenType.FORMAT, TokenType.PARAMETER,
            TokenType.ESCAPE, TokenType.TAGS, TokenType.NOT_TAGS
        };

        /// <summary>
        /// LookAhead only peeks and Scan of the peeked type consumes it, so each round moves
        /// forward by one token. A final Scan that did not read as EOF would show text left unread.
        /// </summary>
        private static List<string> ScanTops(string input)
        {
            Scanner scanner = new Scanner();
            scanner.Init(input, string.Empty);
            List<string> tokens = new List<string>();
            Token token = scanner.LookAhead(Top);
            while (System.Array.IndexOf(Top, token.Type) >= 0)
            {
                token = scanner.Scan(token.Type);
                tokens.Add(token.Type + ":" + token.Text);
                token = scanner.LookAhead(Top);
            }
            tokens.Add(scanner.Scan(TokenType.EOF).Type.ToString());
            return tokens;
        }

        [Fact]
        public void ScansTheMarkupOfALocalizedString()
        {
            // %t and #2: each come out as their own token before the parameter they belong to. The
            // text between them comes back as NOT_TAGS with its spaces and punctuation kept.
            Assert.Equal(new[] { "NOT_TAGS:You got ", "FORMAT:%t", "PARAMETER:$Amount$", "NOT_TAGS: gold, ", "INDEX:#2:", "PARAMETER:$Count$", "NOT_TAGS:!", "EOF" },
                ScanTops("You got %t$Amount$ gold, #2:$Count$!").ToArray());
        }

        [Fact]
        public void ScansAnOptionBlockTheWayParseOptionBlockReadsIt()
        {
            Scanner scanner = new Scanner();
            scanner.Init("#1:{child[1]| children}", string.Empty);
            Assert.Equal("#1:", scanner.Scan(TokenType.INDEX).Text);
            // LookAhead leaves the position where it was, so the brace is still there for the Scan
            // that follows.
            Assert.Equal(TokenType.OPTION_BLOCK_START, scanner.LookAhead(TokenType.OPTION_BLOCK_START, TokenType.FORMAT, TokenType.PARAMETER).Type);
            // The option text right after the brace is part of OPTION_BLOCK_START, so "{child" is
            // a single token.
            Assert.Equal("{child", scanner.Scan(TokenType.OPTION_BLOCK_START).Text);
            // Whitespace is scanned between every pair of parts, even where there is none, and
            // then it yields an empty token, as the "" check shows.
            Assert.Equal(TokenType.WHITESPACE, scanner.Scan(TokenType.WHITESPACE).Type);
            Assert.Equal("[1]", scanner.Scan(TokenType.OPTION_PARAM_BLOCK).Text);
            Assert.Equal("", scanner.Scan(TokenType.WHITESPACE).Text);
            Assert.Equal("|", scanner.Scan(TokenType.OPTION_PARAM_SEP).Text);
            Assert.Equal(" ", scanner.Scan(TokenType.WHITESPACE).Text);
            Assert.Equal("children", scanner.Scan(TokenType.OPTION_SET).Text);
            Assert.Equal(TokenType.WHITESPACE, scanner.Scan(TokenType.WHITESPACE).Type);
            // No separator follows the last option, so the peek finds another type and the closing
            // brace is still next.
            Assert.NotEqual(TokenType.OPTION_PARAM_SEP, scanner.LookAhead(TokenType.OPTION_PARAM_SEP).Type);
            Assert.Equal("}", scanner.Scan(TokenType.OPTION_BLOCK_END).Text);
            Assert.Equal(TokenType.EOF, scanner.Scan(TokenType.EOF).Type);
        }

        [Fact]
        public void LoneTagCharactersStayText()
        {
            // no parameter after '%', no '}' after '{': single tags, which the tree gives back as text
            Assert.Equal(new[] { "NOT_TAGS:50", "TAGS:%", "NOT_TAGS: of ", "TAGS:{", "NOT_TAGS:x ", "ESCAPE:\\", "TAGS:$", "EOF" },
                ScanTops("50% of {x \\$").ToArray());
        }

        [Fact]
        public void AnUnexpectedTokenIsNotConsumed()
        {
            Scanner scanner = new Scanner();
            scanner.Init("abc", string.Empty);
            // Asking for PARAMETER where plain text stands returns a token of another type and
            // consumes nothing, so NOT_TAGS then reads all of "abc".
            Token token = scanner.Scan(TokenType.PARAMETER);
            Assert.NotEqual(TokenType.PARAMETER, token.Type);
            Assert.Equal("abc", scanner.Scan(TokenType.NOT_TAGS).Text);
        }
    }
}
