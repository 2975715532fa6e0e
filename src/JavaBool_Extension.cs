/// <summary>
/// Unity tends to store boolean values as '1' and '0'.
/// Java uses 'true' and 'false' instead and thus needs a more lenient
/// boolean/string parsing system.
/// </summary>
public static class JavaBool_Extension
{
    /// <summary>
    /// Tries to parse a java bool to a C# bool
    /// </summary>
    public static bool TryParseJavaBool(this string a_stringFromJava)
    {
        // Only "true", in any case, is true; "1" and anything else are false.
        return (string.IsNullOrEmpty(a_stringFromJava) || (a_stringFromJava.ToLower() != "true")) ? false : true;
    } // TryParseJavaBool()


    /// <summary>
    /// Convert to bool for Java.
    /// </summary>
    public static string ToJavaBool(this bool a_bool)
    {
        return (a_bool ? "true" : "false");
    } // ToJavaBool()
} // JavaBool_Extension
