using TinyPG;

namespace L10N
{
    /// <summary>
    /// Evaluates the markup of a localized string with the arguments of a MadlibBlock: "$NAME$"
    /// puts in an argument, "%flags width.precision" before it formats it (flags from "-+0taz"),
    /// "{text[1]|other}" picks the option whose bracket matches the option block of the argument
    /// given under the same index ("#n:" before an argument or option block sets it, 1 when
    /// absent), and "\" keeps the next markup character as text.
    /// </summary>
    public class Grammar
    {
        // an argument whose value names itself would otherwise be parsed again without end
        private const int MAX_DEPTH = 8;

        private readonly int m_depth;

        public Grammar(MadlibBlock a_madlibs) : this(new ParseData(a_madlibs), 0)
        {
        }

        private Grammar(ParseData a_data, int a_depth)
        {
            ParseData = a_data;
            m_depth = a_depth;
        }

        public ParseData ParseData { get; private set; }

        /// <summary>
        /// The text with its markup evaluated; text that does not follow the grammar is returned
        /// as written.
        /// </summary>
        public string Parse(string a_text)
        {
            if (string.IsNullOrEmpty(a_text))
            {
                return a_text ?? string.Empty;
            }

            ParseTree tree = new Parser(new Scanner()).Parse(a_text);
            if (tree.Errors.Count > 0)
            {
                return a_text;
            }
            tree.Nodes[0].Eval(tree, this);
            return ParseData.FinalString;
        }

        /// <summary>
        /// Evaluates a piece of the text (an option, an argument's value) on its own, with the same
        /// arguments, and with their option blocks shared with this text.
        /// </summary>
        public string SubParse(string a_text)
        {
            return (m_depth < MAX_DEPTH) ? new Grammar(new ParseData(ParseData), m_depth + 1).Parse(a_text) : a_text;
        }
    }
}
