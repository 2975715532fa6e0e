using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace L10N
{
    /// <summary>
    /// The named arguments filled into a localized string through its markup (see Grammar), e.g.
    /// "$NAME$", "%t$AMOUNT$" or "{child[1]|children}". Names match without regard to case.
    /// </summary>
    [Serializable]
    public class MadlibBlock
    {
        // option block that a string argument may carry after a '|', e.g. "Apple|[1]"
        public static readonly Regex ArgRegex = new Regex(@"\|(\[(?:1-?|-)\])$");

        [NonSerialized]
        private List<MadlibArg> m_args = new List<MadlibArg>();

        private List<MadlibArg> Args
        {
            get { return m_args ?? (m_args = new List<MadlibArg>()); }
        }

        public bool Empty
        {
            get { return Args.Count == 0; }
        }

        public void Clear()
        {
            Args.Clear();
        }

        /// <summary>
        /// A second argument with the same token replaces the first.
        /// </summary>
        public void AddArg<T>(string a_token, T a_argument)
        {
            Args.RemoveAll(a_arg => string.Equals(a_arg.Token, a_token, StringComparison.OrdinalIgnoreCase));
            Args.Add(new MadlibArg<T>(a_token, a_argument));
        }

        public MadlibArg Find(string a_token)
        {
            return Args.Find(a_arg => string.Equals(a_arg.Token, a_token, StringComparison.OrdinalIgnoreCase));
        }

        public string Format(string a_text)
        {
            if (string.IsNullOrEmpty(a_text) || Empty)
            {
                return a_text ?? string.Empty;
            }

            return new Grammar(this).Parse(a_text);
        }
    }
}
