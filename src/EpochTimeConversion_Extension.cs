using System;

/// <summary>
/// Date time extension methods.
/// </summary>
public static class EpochTimeConversion_Extension
{
    /// <summary>
    /// The unix base date.
    /// </summary>
    private static readonly DateTime sm_baseDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);


    /// <summary>
    /// Tries to parse a UTC DateTime from the given object value.
    /// </summary>
    public static DateTime TryParseUTC(this ValueType a_valueType)
    {
        double value = 0d;

        try
        {
            // A value that cannot be converted leaves 0, which maps to the epoch itself.
            value = Convert.ToDouble(a_valueType);
        }
        catch (Exception) { }
        
        try
        {
            return sm_baseDate.AddMilliseconds(value);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Out-of-range milliseconds clamp to the nearest DateTime limit instead of throwing.
            return (value > 0) ? DateTime.MaxValue : DateTime.MinValue;
        }
    } // TryParseUTC()


    /// <summary>
    /// Tries to parse a UTC DateTime from the given string value.
    /// </summary>
    public static DateTime TryParseUTC(this string a_stringEpochMillis)
    {
        double epochTimeMills;
        // A failed parse leaves 0, so bad text gives the epoch; there is no clamping here, so a
        // huge value throws.
        double.TryParse(a_stringEpochMillis, out epochTimeMills);

        return sm_baseDate.AddMilliseconds(epochTimeMills);
    } // TryParseUTC()


    /// <summary>
    /// Tries to parse a Local Time DateTime from the given object value.
    /// </summary>
    public static DateTime TryParseLocalTime(this ValueType a_valueType)
    {
        return TryParseUTC(a_valueType).ToLocalTime();
    } // TryParseLocalTime()


    /// <summary>
    /// Tries to parse a Local Time DateTime from the given string value.
    /// </summary>
    public static DateTime TryParseLocalTime(this string a_stringEpochMillis)
    {
        return TryParseUTC(a_stringEpochMillis).ToLocalTime();
    } // TryParseLocalTime()


    /// <summary>
    /// Converts the given date time to count milliseconds since the unix epoch.
    /// </summary>
    public static double ToUnixMS(this DateTime a_dateTime)
    {
        // Local and unspecified kinds are both treated as local time before subtracting the UTC
        // epoch.
        return (a_dateTime.ToUniversalTime() - sm_baseDate).TotalMilliseconds;
    } // ToUnixMS()
} // EpochTimeConversion_Extension
