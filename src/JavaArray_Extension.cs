using System;
using System.Collections.Generic;

/// <summary>
/// While a byte array can be sent to/from Java easily,
/// and a string array can be parsed for a file easily,
/// anything that Java has declared within its VM (Native) can't be stored or sent easily.
///
/// This is because we are not exchanging any meta-data or any 'more complicated' (I use the term loosely)
/// containers from Java.
///
/// For the sake of being simple and having only a few methods to maintain,
/// I send/receive these variables via a "DELIMITED" string, and then cast back into the respective typed container.
///
/// The delimeters used for sending/receiving are 'space' and 'comma'.
/// </summary>
public static class JavaArray_Extension
{
    /// <summary>
    /// Tries to return a key-value-pair of indexes in format [100 - 200, 300 - 400, ...]
    /// </summary>
    /// <param name="a_stringFromJava">String delimited with commas and hyphens</param>
    /// <returns>List of key-value-pair indexes of format [100 - 200, 300 - 400, ...]</returns>
    public static List<KeyValuePair<long, long>> TryParseJavaIndexes(this string a_stringFromJava)
    {
        List<KeyValuePair<long, long>> indexes = null;
        // The first and last characters are dropped as brackets, so a string must be longer than
        // two characters to hold any entry.
        if (a_stringFromJava != null && a_stringFromJava.Length > 2)
        {
            indexes = new List<KeyValuePair<long, long>>();
            // Only commas split, so "100 - 200" stays one entry; spaces around its parts are
            // skipped when the numbers are parsed.
            string[] data = a_stringFromJava.Substring(1, a_stringFromJava.Length - 2).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in data)
            {
                string[] vs = s.Split('-');

                // iOS may return Int64 values, so I'm using longs now.
                long start;
                // An unparsable part becomes 0 rather than failing the whole list.
                long.TryParse(vs[0], out start);
                // A single number with no hyphen becomes a range with equal start and end, e.g.
                // "7" gives 7-7.
                long end = start;
                // A negative start such as "-5" splits into three parts, so only the empty first
                // part is read and both ends are 0.
                if (vs.Length == 2)
                {
                    long.TryParse(vs[1], out end);
                }
                
                indexes.Add(new KeyValuePair<long, long>(start, end));
            }
        }

        return indexes;
    } // TryParseJavaIndexes()
} // JavaArray_Extension
