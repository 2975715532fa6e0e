using System.Collections.Generic;

/// <summary>
/// Dictionary extension.
/// </summary>
public static class Dictionary_Extension
{
    /// <summary>
    /// Returns the dictionary as a read-only dictionary
    /// or gets a new empty instance of a read-only dictionary if the source dictionary is null.
    /// </summary>
    public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> a_dictionary)
    {
        // A null source still yields a usable, empty read-only view instead of null.
        return (a_dictionary == null) ? new ReadOnlyDictionary<TKey, TValue>() : new ReadOnlyDictionary<TKey, TValue>(a_dictionary);
    } // AsReadOnly()
} // Dictionary_Extension
