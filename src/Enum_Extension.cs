using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// Helpers that read enum values, names and attributes through reflection.
/// </summary>
public static class Enum_Extension
{
    /// <summary>
    /// Gets the maximum under of the given enum type.
    /// </summary>
    public static int Max<T>() where T : IComparable, IConvertible, IFormattable
    {
        Type type = typeof(T);

        // precondition
        if (!type.IsEnum)
        {
            throw new ArgumentException("T must be an enumerated type");
        }

        // Cast<int> throws at enumeration when the underlying type is not int, for example long or
        // byte enums.
        return Enum.GetValues(type).Cast<int>().Max();
    } // Max()
    

    /// <summary>
    /// Converts a value to an enumeration.
    /// </summary>
    /// <param name="a_value">Value as string.</param>
    /// <param name="a_result">The enum cast from a_value.</param>
    /// <returns>True if conversion successful.</returns>
    public static bool TryParse<T>(string a_value, out T a_result) where T : struct, IConvertible
    {
        return Enum<T>.TryParse(a_value, out a_result);
    } // TryParse()


    /// <summary>
    /// Converts a value to an enumeration.
    /// </summary>
    /// <param name="a_enum">Just needed to get around extension typing.</param>
    /// <returns>True if conversion successful.</returns>
    public static bool TryParse<T>(this Enum a_enum, string a_value, out T a_result) where T : struct, IConvertible
    {
        return Enum<T>.TryParse(a_value, out a_result);
    } // TryParse()


    /// <summary>
    /// Gets the set of flags assigned.
    /// </summary>
    public static IEnumerable<T> GetFlags<T>(this T a_flags) where T : struct, IConvertible
    {
        return Enum<T>.GetFlags(a_flags);
    } // GetFlags()


    /// <summary>
    /// Gets whether the given 'name' has been deprecated.
    /// </summary>
    public static bool IsNameObsolete<T>(string a_name) where T : IComparable, IConvertible, IFormattable
    {
        Type type = typeof(T);
        FieldInfo info = type.GetField(a_name);

        // A name that is not a field of an enum reports false, not an exception.
        if (type.IsEnum && info != null)
        {
            ObsoleteAttribute deprecation = Attribute.GetCustomAttribute(info, typeof(ObsoleteAttribute)) as ObsoleteAttribute;
            return deprecation != null;
        }

        return false;
    } // IsNameObsolete()


    /// <summary>
    /// Gets the enum description stored by the 'Description' attribute.
    /// </summary>
    public static string GetDescription(this Enum a_enum)
    {
        DescriptionAttribute description = GetAttribute<DescriptionAttribute>(a_enum);

        if (description != null)
        {
            return description.Description;
        }
        
        // Without a Description attribute the member name is used, so the result is never null for
        // a defined value.
        return a_enum.ToString();
    } // GetDescription()

    
    /// <summary>
    /// Gets the enum attribute cast as the given type.
    /// </summary>
    public static T GetAttribute<T>(this Enum a_enum) where T : Attribute
    {
        // For a value with no single named member, such as combined flags, no field is found and
        // null is returned.
        FieldInfo field = a_enum.GetType().GetField(a_enum.ToString());
        if (field != null)
        {
            // resolve the attribute
            return Attribute.GetCustomAttribute(field, typeof(T)) as T;
        }

        return null;
    } // GetAttribute()
} // Enum_Extension


/// <summary>
/// Enumeration utilities.
/// </summary>
/// <see cref="http://stackoverflow.com/questions/1424366/c-sharp-generic-equality-operator"/>
public static class Enum<T> where T : struct, IConvertible
{
    /// <summary>
    /// Converts a value to an enumeration.
    /// </summary>
    /// <param name="a_value">Value as string.</param>
    /// <param name="a_result">The converted enum value.</param>
    /// <returns>True if conversion was successful.</returns>
    public static bool TryParse(string a_value, out T a_result)
    {
        a_result = default(T);
        if (a_value == null)
        {
            return false;
        }

        // Exact member names are tried first; the description scan below only runs when no name
        // matches.
        if (Enum.IsDefined(typeof(T), a_value))
        {
            TypeConverter typeConverter = TypeDescriptor.GetConverter(typeof(T));
            a_result = (T)typeConverter.ConvertFromString(a_value);
            return true;
        }
        
        Type enumType = typeof(T);
        string[] stringValues = Enum.GetNames(enumType);

        for (int i = 0; i < stringValues.Length; i++)
        {
            FieldInfo inf = enumType.GetField(stringValues[i]);
            if (inf != null)
            {
                // resolve the description
                DescriptionAttribute description = Attribute.GetCustomAttribute(inf, typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (description != null && description.Description == a_value)
                {
                    // GetNames and GetValues are both ordered by value, so index i picks the value
                    // for the matched name.
                    a_result = (Enum.GetValues(enumType) as T[])[i];
                    return true;
                }
            }
        }

        return false;
    } // TryParse()


    /// <summary>
    /// Gets all values of the current enum type.
    /// </summary>
    public static IEnumerable<T> Values
    {
        get
        {
            // For a non-enum T the sequence is empty rather than throwing.
            if (!typeof(T).IsEnum)
            {
                yield break;
            }

            Array values = Enum.GetValues(typeof(T));
            for (int i = 0; i < values.Length; i++)
            {
                yield return (T)values.GetValue(i);
            }
        }
    } // Values


    /// <summary>
    /// Gets the value types... Duh.
    /// </summary>
    public static IEnumerable<T> GetFlags(T a_flags)
    {
        // Enums of 4 bytes or fewer are masked as uint, wider ones as ulong, so 64-bit flags are
        // not truncated.
        return typeof(T).IsEnum ? (Marshal.SizeOf(Enum.GetUnderlyingType(typeof(T))) <= 4) ? GetFlags(unchecked((uint)Convert.ToInt64(a_flags))) : GetFlags(Convert.ToUInt64(a_flags)) : Enumerable.Empty<T>();
    } // GetFlags()


    /// <summary>
    /// Gets the flags of an integer-like enumerated value.
    /// </summary>
    public static IEnumerable<T> GetFlags(uint a_flags)
    {
        return Values.Where(val =>
        {
            uint value = unchecked((uint)Convert.ToInt64(val));
            // Zero members are skipped, and a multi-bit member counts only when all its bits are
            // set; with A=1, B=2, AB=3 and flags 3, all three are returned.
            return value != 0 && ((value & a_flags) == value);
        });
    } // GetFlags()


    /// <summary>
    /// Gets the flags of a long-like enumerated value.
    /// </summary>
    public static IEnumerable<T> GetFlags(ulong a_flags)
    {
        return Values.Where(val =>
        {
            ulong value = Convert.ToUInt64(val);
            return value != 0 && ((value & a_flags) == value);
        });
    } // GetFlags()


    /// <summary>
    /// Gets the flags of a byte-like enumerated value.
    /// </summary>
    public static IEnumerable<T> GetFlags(byte a_flags)
    {
        return GetFlags((uint)a_flags);
    } // GetFlags()


    /// <summary>
    /// Gets the flags of a ushort-like enumerated value.
    /// </summary>
    public static IEnumerable<T> GetFlags(ushort a_flags)
    {
        return GetFlags((uint)a_flags);
    } // GetFlags()


    /// <summary>
    /// Gets the flags of a short-like enumerated value.
    /// </summary>
    public static IEnumerable<T> GetFlags(short a_flags)
    {
        // A negative value is sign-extended, so -1 becomes 0xFFFFFFFF and every nonzero member
        // matches.
        return GetFlags((uint)a_flags);
    } // GetFlags()


    /// <summary>
    /// Gets the flags of an int-like enumerated value.
    /// </summary>
    public static IEnumerable<T> GetFlags(int a_flags)
    {
        return GetFlags((uint)a_flags);
    } // GetFlags()


    /// <summary>
    /// Gets the flags of a long-like enumerated value.
    /// </summary>
    public static IEnumerable<T> GetFlags(long a_flags)
    {
        return GetFlags((ulong)a_flags);
    } // GetFlags()
} // Enum<T>
