/// <summary>
/// Array extension.
/// </summary>
public static class Array_Extension
{
    /// <summary>
    /// Populates the array with non-null default values.
    /// </summary>
    public static T[] Populate<T>(this T[] a_array) where T : new()
    {
        // A null or empty array is returned as it is, with nothing allocated.
        if (!a_array.IsNullOrEmpty())
        {
            for (int i = 0; i < a_array.Length; i++)
            {
                // Reference types get a fresh instance per slot; value types keep their default,
                // so no slot is left null.
                a_array[i] = (default(T) == null) ? new T() : default(T);
            }
        }
        return a_array;
    } // Populate()
} // Array_Extension
