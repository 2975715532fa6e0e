using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace L10N
{
    /// <summary>
    /// The named arguments filled into a localized string. A token in the string is written
    /// {NAME}, {NAME:flags width.precision} (flags from "t-0+az", e.g. {AMOUNT:t} or {DPS:.1}),
    /// or {NAME?singular|plural}, which picks the first text when the argument's option block
    /// marks it singular ("[1]" or "[1-]"). Names match without regard to case; a token with no
    /// argument is left as written.
    /// </summary>
    [Serializable]
    public class MadlibBlock
    {
        // option block that a string argument may carry after a '|', e.g. "Apple|[1]"
        public static readonly Regex ArgRegex = new Regex(@"\|(\[(?:1-?|-)\])$");

        private static readonly Regex TokenRegex = new Regex(@"\{(\w+)(?::([-t0+az]*)(\d*)(?:\.(\d+))?|\?([^|}]*)\|([^}]*))?\}");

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

            return TokenRegex.Replace(a_text, a_match =>
            {
                MadlibArg arg = Find(a_match.Groups[1].Value);
                if (arg == null)
                {
                    return a_match.Value;
                }
                if (a_match.Groups[5].Success)
                {
                    return arg.GetOptionBlock().StartsWith("[1") ? a_match.Groups[5].Value : a_match.Groups[6].Value;
                }
                int width = (a_match.Groups[3].Length > 0) ? int.Parse(a_match.Groups[3].Value) : -1;
                int precision = (a_match.Groups[4].Success) ? int.Parse(a_match.Groups[4].Value) : 2;
                return arg.Format(a_match.Groups[2].Value, width, precision);
            });
        }
    }
}
