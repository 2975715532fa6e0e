using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace L10N
{
    // class designed to wrap names given to arguments given to the MadlibComponent
    // so that we can genericize them for specific formatting/options/etc
    public class MadlibArg<T> : MadlibArg
    {
        #region *** Specializations ***
        // organizing place for specialized code for generic formatting
        // this was not nested in the class due to the fact that the class is generic
        class Specialize
        {
            private class FormatFlags
            {
                /// <summary>
                /// Sized one past Max&lt;Flags&gt;() so each Flags value can index it directly.
                /// </summary>
                private readonly bool[] m_flags = new bool[Enum_Extension.Max<Flags>() + 1];
                private readonly NumberFormatInfo m_fmtInfo;

                public FormatFlags(string a_flags, int a_precision)
                {
                    // Flag characters may appear in any order and may repeat; a null a_flags
                    // throws here.
                    m_flags[(int)Flags.Grouping] = ((a_flags.IndexOf('t') != -1) == true) ? true : false;
                    m_flags[(int)Flags.LeftJust] = ((a_flags.IndexOf('-') != -1) == true) ? true : false;
                    m_flags[(int)Flags.ZeroFill] = ((a_flags.IndexOf('0') != -1) == true) ? true : false;
                    m_flags[(int)Flags.ShowPositive] = ((a_flags.IndexOf('+') != -1) == true) ? true : false;
                    m_flags[(int)Flags.Absolute] = ((a_flags.IndexOf('a') != -1) == true) ? true : false;
                    m_flags[(int)Flags.TrimTrailingZero] = ((a_flags.IndexOf('z') != -1) == true) ? true : false;

                    // create a number format info object
                    m_fmtInfo = (NumberFormatInfo)Singleton<KILocale>.Instance().NumberFormat.Clone();
                    // These changes go to a clone so the locale's shared NumberFormatInfo is left
                    // untouched; a culture's instance may be read-only, while Clone returns a
                    // writable copy.
                    m_fmtInfo.NumberDecimalDigits = a_precision;
                    if (m_flags[(int)Flags.Grouping] == false)
                    {
                        // Without 't', 1234567 formats as "1234567"; with it the locale separator
                        // stays, e.g. "1,234,567" where that is a comma.
                        m_fmtInfo.NumberGroupSeparator = string.Empty;
                    }
                }

                // nice indexer to avoid all the cast to int crap
                public bool this[Flags flag]
                {
                    get
                    {
                        return m_flags[(int)flag];
                    }
                }

                // provide access to the format info object
                public System.IFormatProvider FormatInfo
                {
                    get
                    {
                        return m_fmtInfo;
                    }
                }
            }

            // All possible flags for formatting arguments
            private enum Flags
            {
                Grouping,           // apply numeric grouping on big digits
                LeftJust,           // left justify the field
                ZeroFill,           // zero fill the field
                ShowPositive,       // ensure that the number displays its sign
                Absolute,           // display the absolute value 
                TrimTrailingZero,   // remove extra zeroes at end of number after decimal
            }

            /// <summary>
            /// Singular covers -1 through 1 inclusive, zero too: 0.5 gives "[1]", -1 gives "[1-]",
            /// -3 gives "[-]" and 3 gives "". NaN fails both tests and gives "".
            /// </summary>
            public static string GetOption(double a_value)
            {
                string options = string.Empty;

                // these don't sound quite right but are meant to indicate
                // pluralization or singular-ization
                if (Math.Abs(a_value) <= 1.0)
                {
                    options = "[1";
                }
                if (a_value < 0)
                {
                    options += ((string.IsNullOrEmpty(options) == false) ? "-" : "[-");
                }
                options += ((string.IsNullOrEmpty(options) == false) ? "]" : string.Empty);

                return options;
            }

            /// <summary>
            /// Same markers as the double overload. Math.Abs throws OverflowException for
            /// long.MinValue.
            /// </summary>
            public static string GetOption(long a_value)
            {
                string options = string.Empty;

                // these don't sound quite right but are meant to indicate
                // pluralization or singular-ization
                if (Math.Abs(a_value) <= 1)
                {
                    options = "[1";
                }
                if (a_value < 0)
                {
                    options += ((string.IsNullOrEmpty(options) == false) ? "-" : "[-");
                }
                options += ((string.IsNullOrEmpty(options) == false) ? "]" : string.Empty);

                return options;
            }

            public static string GetOption(ulong a_value)
            {
                // Unsigned values are never negative, so the result is "[1]" for 0 and 1, else "".
                return ((a_value <= 1) == true) ? "[1]" : string.Empty;
            }

            public static string GetOption(string a_value)
            {
                // Null is treated as empty; without a match Groups[1].Value is the empty string,
                // so no marker.
                Match m = MadlibBlock.ArgRegex.Match(a_value ?? string.Empty);
                return m.Groups[1].Value;
            }

            // simple routine to create string that can be used to format
            private static string GetFormatString(FormatFlags a_flags, int a_width, int a_precision)
            {
                string s = string.Empty;

                // Left justification needs a positive width to negate, so widths below 1 become 1;
                // width 5 gives "{0,-5:N2}".
                if(a_flags[Flags.LeftJust] == true)
                {
                    if(a_width < 1)
                    {
                        a_width = 1;
                    }
                    a_width = -a_width;
                }

                // A negative width also aligns left without the '-' flag, and width 0 adds no
                // alignment. Width 8 with precision 2 gives "{0,8:N2}".
                if(Math.Abs(a_width) > 0)
                {
                    s = "," + a_width.ToString();
                }

                // numeric formatting is built around the current locale settings
                s += ":N" + a_precision.ToString();

                s = "{0" + s + "}";

                return s;
            }

            public static string Format(double a_value, string a_flags, int a_width, int a_precision)
            {
                FormatFlags flags = new FormatFlags(a_flags, a_precision);

                // can handle standard stuff
                string fmt = GetFormatString(flags, a_width, a_precision);
                string s = string.Format(flags.FormatInfo, fmt, (flags[Flags.Absolute] == true) ? Math.Abs(a_value) : a_value);

                // cannot get the format to accomodate a trailing zero removal so we have to 
                // do special handling here
                if (flags[Flags.TrimTrailingZero] == true)
                {
                    // Trims the literal '.' rather than the locale's decimal separator: "2.50"
                    // becomes "2.5" and "3.00" becomes "3".
                    s = (s.IndexOf('.') != -1) ? s.TrimEnd('0').TrimEnd('.') : s;
                }

                // <hammertime>U CAN'T TOUCH THIS</hammertime>
                // the .NET Framework doesn't seem to support making the 'grouping space' into a zero
                // thus it does not properly width when both a grouping and zero filler are applied
                // fortunately we can detect those conditions and just swap out the space with a zero
                // since it's the only circumstance where we would have a comma grouping, a defined width,
                // and the zerofill flag
                if ((flags[Flags.ZeroFill] == true) && (flags[Flags.LeftJust] == false))
                {
                    // Every space becomes '0', alignment padding included, so with flags "0",
                    // width 8 and precision 2 the value 12.5 goes from "   12.50" to "00012.50".
                    // Left-justified output is skipped because its padding sits on the right,
                    // where zeros would read as extra digits.
                    s = ZeroFill(s);
                }

                return s;
            }

            /// <summary>
            /// Every space becomes '0'; a minus sign after the padding moves ahead of the zeros, so
            /// "  -12" becomes "-0012".
            /// </summary>
            private static string ZeroFill(string a_text)
            {
                int pad = a_text.Length - a_text.TrimStart(' ').Length;
                string s = a_text.Replace(' ', '0');
                if ((pad > 0) && (pad < s.Length) && (s[pad] == '-'))
                {
                    s = "-" + s.Remove(pad, 1);
                }
                return s;
            }

            public static string Format(long a_value, string a_flags, int a_width, int a_precision)
            {
                FormatFlags flags = new FormatFlags(a_flags, a_precision);

                // can handle standard stuff (fixed point precision for integers makes no sense)
                string fmt = GetFormatString(flags, a_width, 0);
                // Precision 0 drops decimals for whole numbers whatever a_precision is: 1234 with
                // 't' gives "1,234" in a comma-grouping locale. With 'a' set, Math.Abs throws
                // OverflowException for long.MinValue.
                string s = string.Format(flags.FormatInfo, fmt, (flags[Flags.Absolute] == true) ? Math.Abs(a_value) : a_value);

                // <hammertime>U CAN'T TOUCH THIS</hammertime>
                // the .NET Framework doesn't seem to support making the 'grouping space' into a zero
                // thus it does not properly width when both a grouping and zero filler are applied
                // fortunately we can detect those conditions and just swap out the space with a zero
                // since it's the only circumstance where we would have a comma grouping, a defined width,
                // and the zerofill flag
                if ((flags[Flags.ZeroFill] == true) && (flags[Flags.LeftJust] == false))
                {
                    s = ZeroFill(s);
                }

                return s;
            }

            public static string Format(ulong a_value, string a_flags, int a_width, int a_precision)
            {
                FormatFlags flags = new FormatFlags(a_flags, a_precision);

                // can handle standard stuff (fixed point precision for integers makes no sense)
                string fmt = GetFormatString(flags, a_width, 0);
                // 'a' has no effect here, since the value is never negative.
                string s = string.Format(flags.FormatInfo, fmt, a_value);

                // <hammertime>U CAN'T TOUCH THIS</hammertime>
                // the .NET Framework doesn't seem to support making the 'grouping space' into a zero
                // thus it does not properly width when both a grouping and zero filler are applied
                // fortunately we can detect those conditions and just swap out the space with a zero
                // since it's the only circumstance where we would have a comma grouping, a defined width,
                // and the zerofill flag
                if ((flags[Flags.ZeroFill] == true) && (flags[Flags.LeftJust] == false))
                {
                    s = s.Replace(' ', '0');
                }

                return s;
            }

            public static string Format(string a_value, string a_flags, int a_width, int a_precision)
            {
                // Flags, width and precision are ignored; null becomes empty.
                return (a_value ?? string.Empty);
            }
        }
        #endregion


        private readonly string m_madlibToken = string.Empty;
        /// <summary>
        /// Stays default(T) when a token-only constructor is used.
        /// </summary>
        private readonly T m_madlibArgument;

        public MadlibArg()
        {
        }

        public MadlibArg(string a_token)
        {
            m_madlibToken = a_token;
        }

        public MadlibArg(string a_token, T a_argument)
        {
            m_madlibToken = a_token;
            m_madlibArgument = a_argument;
        }

        public MadlibArg(MadlibArg<T> a_copy)
        {
            m_madlibToken = a_copy.Token;
            // A reference-type argument is shared with the copy, not duplicated.
            m_madlibArgument = a_copy.m_madlibArgument;
        }

        #region *** Static/Lambda CTOR ***
        /// <summary>
        /// Runs once per closed type MadlibArg&lt;T&gt;. Each run assigns the defaults for T first
        /// and then every specialization, so when T is one of the listed types its specialized
        /// lambda overwrites the default; reversing the order would leave such a T on plain
        /// ToString().
        /// </summary>
        static MadlibArg()
        {
            GetOptions =
                (T a_value) =>
                {
                    return string.Empty;
                };

            // Default for any other T; a null reference-type value throws NullReferenceException
            // here.
            FormatValue =
                (T a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return a_value.ToString();
                };

            // specializations
            MadlibArg<double>.GetOptions =
                (double a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };
            // float widens to double, so it shares the double thresholds and formatting.
            MadlibArg<float>.GetOptions =
                (float a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };

            MadlibArg<sbyte>.GetOptions =
                (sbyte a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };
            MadlibArg<short>.GetOptions =
                (short a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };
            MadlibArg<int>.GetOptions =
                (int a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };
            MadlibArg<long>.GetOptions =
                (long a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };

            // byte, ushort and uint bind to the long overloads, because C# prefers long over
            // ulong; only ulong itself reaches the ulong overloads.
            MadlibArg<byte>.GetOptions =
                (byte a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };
            MadlibArg<ushort>.GetOptions =
                (ushort a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };
            MadlibArg<uint>.GetOptions =
                (uint a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };
            MadlibArg<ulong>.GetOptions =
                (ulong a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };

            MadlibArg<string>.GetOptions =
                (string a_value) =>
                {
                    return Specialize.GetOption(a_value);
                };

            MadlibArg<double>.FormatValue =
                (double a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };
            MadlibArg<float>.FormatValue =
                (float a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };

            MadlibArg<sbyte>.FormatValue =
                (sbyte a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };
            MadlibArg<short>.FormatValue =
                (short a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };
            MadlibArg<int>.FormatValue =
                (int a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };
            MadlibArg<long>.FormatValue =
                (long a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };

            MadlibArg<byte>.FormatValue =
                (byte a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };
            MadlibArg<ushort>.FormatValue =
                (ushort a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };
            MadlibArg<uint>.FormatValue =
                (uint a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };
            MadlibArg<ulong>.FormatValue =
                (ulong a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };

            MadlibArg<string>.FormatValue =
                (string a_value, string a_flags, int a_width, int a_precision) =>
                {
                    return Specialize.Format(a_value, a_flags, a_width, a_precision);
                };


        }
        #endregion

        // hack to allow for non-standard dereferencing if necessary at some point in future
        public string Token
        {
            get
            {
                return m_madlibToken;
            }
        }

        public MadlibArg Clone()
        {
            return new MadlibArg<T>(this);
        }

        #region *** Lambdas ***
        // lambda members to standardize customization of the core behavior
        public static Func<T, string> GetOptions;
        /// <summary>
        /// Static per closed type: replacing one changes formatting for every MadlibArg of that T.
        /// </summary>
        public static Func<T, string, int, int, string> FormatValue;

        #endregion


        #region *** Public API ***
        // return the non-localized portion of the argument - this will
        // have a string form similar to that of the text we use for the tokens
        // we need to be able to match the string so that we can locate the index
        // in the token that maps to the setter
        public string GetOptionBlock()
        {
            return GetOptions(m_madlibArgument);
        }

        /// <summary>
        /// The default width -1 means left alignment to one column, which pads nothing unless the
        /// value renders empty.
        /// </summary>
        public string Format(string a_flags, int a_width = -1, int a_precision = 2)
        {
            string s = FormatValue(m_madlibArgument, a_flags, a_width, a_precision);

            // BUT WAIT, THERE'S MORE!
            // since we will store the complete arg option with the format strings
            // in the string, we have to look for it and chop it out before returning
            Match m = MadlibBlock.ArgRegex.Match(s);
            if (m.Success == true)
            {
                int i = m.Groups[1].Index;
                // Cuts from the character just before capture group 1 onward, so an option block
                // carried inside a formatted argument never reaches the rendered text.
                s = s.Substring(0, i - 1);
            }

            return s;
        }
        #endregion
    }
}
