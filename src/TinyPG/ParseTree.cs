using System;
using System.Collections.Generic;

namespace TinyPG
{
    /// <summary>
    /// A fault the parser found: its message, code (0x1001 an expected token missing, 0x0002 no
    /// alternative matched) and where in the input.
    /// </summary>
    [Serializable]
    public class ParseError
    {
        public string Message;
        public int Code;
        public int Position;

        public ParseError(string message, int code, Token token)
        {
            Message = message;
            Code = code;
            Position = token.StartPos;
        }
    }

    /// <summary>
    /// Root of a parse: its one child is the Start node. Errors holds what the parse found wrong,
    /// so an empty list means the input follows the grammar.
    /// </summary>
    [Serializable]
    public class ParseTree : ParseNode
    {
        public List<ParseError> Errors = new List<ParseError>();
        public List<Token> Skipped = new List<Token>();

        public ParseTree() : base(new Token(), "ParseTree")
        {
            Token.Type = TokenType._NONE_;
        }
    }
}
