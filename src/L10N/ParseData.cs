using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace L10N
{
    /// <summary>
    /// What the evaluation of one text gathers: the text so far, its option blocks and where they
    /// stand, the option blocks of the arguments by index, and the format for the next argument.
    /// </summary>
    public class ParseData
    {
        private readonly MadlibBlock m_madlibs;
        private readonly Dictionary<int, string> m_parameterOptions;
        private readonly StringBuilder m_text = new StringBuilder();
        private readonly List<List<OptionData>> m_optionBlocks = new List<List<OptionData>>();
        private readonly List<int> m_optionIndices = new List<int>();
        private readonly List<int> m_optionPositions = new List<int>();

        public ParseData(MadlibBlock a_madlibs)
        {
            m_madlibs = a_madlibs;
            m_parameterOptions = new Dictionary<int, string>();
            CurrentIndex = 1;
            ClearFormat();
        }

        // a piece of the parent's text: same arguments, same argument option blocks and index
        public ParseData(ParseData a_parent)
        {
            m_madlibs = a_parent.m_madlibs;
            m_parameterOptions = a_parent.m_parameterOptions;
            CurrentIndex = a_parent.CurrentIndex;
            ClearFormat();
        }

        public int CurrentIndex { get; set; }
        public string FormatFlags { get; set; }
        public int FormatWidth { get; set; }
        public int FormatPrecision { get; set; }
        public string FinalString { get; private set; }

        public void ClearFormat()
        {
            FormatFlags = string.Empty;
            FormatWidth = -1;
            FormatPrecision = 2;
        }

        public Parameter GetParameter(string a_name)
        {
            MadlibArg arg = (m_madlibs != null) ? m_madlibs.Find(a_name) : null;
            return (arg != null) ? new Parameter(arg) : null;
        }

        public void AddParameterOptions(string a_options)
        {
            m_parameterOptions[CurrentIndex] = a_options;
        }

        /// <summary>
        /// Keeps an option block until the text is assembled, when every argument's option block
        /// is known; returns its number, which the text holds in its place as "$number$".
        /// </summary>
        public int AddOptionData(List<OptionData> a_options)
        {
            m_optionBlocks.Add(a_options);
            m_optionIndices.Add(CurrentIndex);
            return m_optionBlocks.Count;
        }

        public void AppendString(string a_text)
        {
            // the marker of the option block just added stands as the whole piece: note its place
            if (m_optionPositions.Count < m_optionBlocks.Count && a_text == "$" + m_optionBlocks.Count + "$")
            {
                m_optionPositions.Add(m_text.Length);
                return;
            }
            m_text.Append(a_text);
        }

        public void AssembleFinalString()
        {
            for (int i = m_optionPositions.Count - 1; i >= 0; i--)
            {
                string options;
                m_parameterOptions.TryGetValue(m_optionIndices[i], out options);
                m_text.Insert(m_optionPositions[i], Choose(m_optionBlocks[i], options ?? string.Empty));
            }
            FinalString = m_text.ToString();
        }

        // the first option all of whose bracket marks the argument has, else the first without any
        private static string Choose(List<OptionData> a_options, string a_parameterOptions)
        {
            OptionData fallback = null;
            foreach (OptionData option in a_options)
            {
                if (option.Params.Length == 0)
                {
                    fallback = fallback ?? option;
                }
                else if (option.Params.All(a_mark => a_parameterOptions.IndexOf(a_mark) >= 0))
                {
                    return option.Text;
                }
            }
            return (fallback != null) ? fallback.Text : string.Empty;
        }
    }
}
