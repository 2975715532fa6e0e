using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TinyPG
{
    #region Scanner
    /// <summary>
    /// Cuts the markup text of a localized string into the tokens of TokenType for Parser:
    /// "#n:" index, "{a[1]|b}" option block, "%flags" format, "$name$" parameter, "\" escape,
    /// single tag characters and plain text. At each position the longest match among the expected
    /// tokens wins; on equal length the one listed first in TokenType.
    /// </summary>
    public class Scanner
    {
        private const string TagChars = @"{}$#%|\[\]\\";

        private static readonly Dictionary<TokenType, Regex> Patterns = new Dictionary<TokenType, Regex>
        {
            { TokenType.INDEX, new Regex(@"\G#[0-9]+:") },
            // a '{' only starts a block when a '}' closes it before any other '{'
            { TokenType.OPTION_BLOCK_START, new Regex(@"\G\{(?=[^{}]*\})[^\[\]|{}]*") },
            { TokenType.OPTION_BLOCK_END, new Regex(@"\G\}") },
            { TokenType.OPTION_SET, new Regex(@"\G[^\[\]|{}]*") },
            { TokenType.OPTION_PARAM_BLOCK, new Regex(@"\G\[[^\[\]]*\]") },
            { TokenType.OPTION_PARAM_SEP, new Regex(@"\G\|") },
            { TokenType.PARAMETER, new Regex(@"\G\$\w+\$") },
            // a format only stands right before the parameter it formats, so "50%" stays text
            { TokenType.FORMAT, new Regex(@"\G%[-+0taz]*[0-9]*(\.[0-9]*)?(?=\$\w+\$)") },
            { TokenType.ESCAPE, new Regex(@"\G\\(?=[" + TagChars + "])") },
            { TokenType.TAGS, new Regex(@"\G[" + TagChars + "]") },
            { TokenType.NOT_TAGS, new Regex(@"\G[^" + TagChars + "]+") },
            { TokenType.WHITESPACE, new Regex(@"\G\s*") },
        };

        private string m_input = string.Empty;
        private int m_position;

        /// <summary>
        /// Tokens passed over between the expected ones; this grammar skips none, so it stays empty.
        /// </summary>
        public List<Token> Skipped = new List<Token>();

        public void Init(string input, string fileName)
        {
            m_input = input ?? string.Empty;
            m_position = 0;
            Skipped = new List<Token>();
        }

        /// <summary>
        /// An empty token of the given type at the current position, for a non-terminal node whose
        /// range its children widen.
        /// </summary>
        public Token GetToken(TokenType type)
        {
            Token token = new Token(m_position, m_position);
            token.Type = type;
            return token;
        }

        /// <summary>
        /// Reads the next token if it is one of the expected ones and moves past it; otherwise the
        /// token returned has another type (_UNDETERMINED_ for text no token matches) and nothing
        /// is consumed.
        /// </summary>
        public Token Scan(params TokenType[] expectedtokens)
        {
            Token token = LookAhead(expectedtokens);
            if (Array.IndexOf(expectedtokens, token.Type) >= 0)
            {
                m_position = token.EndPos;
            }
            return token;
        }

        /// <summary>
        /// The next token among the expected ones, without moving past it.
        /// </summary>
        public Token LookAhead(params TokenType[] expectedtokens)
        {
            Token best = null;
            foreach (TokenType type in expectedtokens)
            {
                Token token = Match(type);
                if (token != null && (best == null || token.Length > best.Length || (token.Length == best.Length && type < best.Type)))
                {
                    best = token;
                }
            }
            if (best == null)
            {
                best = new Token(m_position, Math.Min(m_position + 1, m_input.Length));
                best.Text = m_input.Substring(best.StartPos, best.Length);
            }
            return best;
        }

        private Token Match(TokenType type)
        {
            Regex pattern;
            if (type == TokenType.EOF)
            {
                return (m_position >= m_input.Length) ? GetToken(TokenType.EOF) : null;
            }
            if (!Patterns.TryGetValue(type, out pattern))
            {
                return null;
            }
            Match match = pattern.Match(m_input, m_position);
            if (!match.Success)
            {
                return null;
            }
            Token token = new Token(m_position, m_position + match.Length);
            token.Type = type;
            token.Text = match.Value;
            return token;
        }
    }
    #endregion

    #region Token
    /// <summary>
    /// A piece of the input (for a non-terminal, the range its children cover).
    /// </summary>
    public class Token
    {
        public TokenType Type;
        public string Text;
        public int StartPos;
        public int EndPos;

        public Token() : this(0, 0)
        {
        }

        public Token(int start, int end)
        {
            Type = TokenType._UNDETERMINED_;
            Text = string.Empty;
            StartPos = start;
            EndPos = end;
        }

        public int Length
        {
            get { return EndPos - StartPos; }
        }

        /// <summary>
        /// Widens this token's range to cover the given token too.
        /// </summary>
        public void UpdateRange(Token token)
        {
            if (token.StartPos < StartPos) StartPos = token.StartPos;
            if (token.EndPos > EndPos) EndPos = token.EndPos;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Text) ? Type.ToString() : Type.ToString() + " '" + Text + "'";
        }
    }
    #endregion
}
