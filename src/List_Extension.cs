using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// List extension methods.
/// </summary>
public static class List_Extension
{
    // SHARED --

    /// <summary>
    /// Internal randomizer.
    /// </summary>
    private static Random m_listRandom = new Random();


    /// <summary>
    /// Swaps the elements at index 1 and index 2 in the list.
    /// </summary>
    public static List<T> Swap<T>(this List<T> a_list, int a_index1, int a_index2)
    {
        if (a_list.IsNullOrEmpty() || a_index1 < 0 || a_index1 >= a_list.Count || a_index2 < 0 || a_index2 >= a_list.Count)
        {
            throw new IndexOutOfRangeException();
        }

        // The input is never changed; a swapped copy is returned.
        List<T> shiftedList = new List<T>(a_list);
        T buffer = shiftedList[a_index1];
        shiftedList[a_index1] = shiftedList[a_index2];
        shiftedList[a_index2] = buffer;

        return shiftedList;
    } // Swap()


    /// <summary>
    /// Resizes a list to the given size.
    /// </summary>
    public static void Resize<T>(this List<T> a_list, int a_size, T a_value)
    {
        if (a_list == null)
        {
            // This only reassigns the local parameter, so a null caller list stays null and
            // nothing is resized.
            a_list = new List<T>(a_size);
        }
        else if (a_size < a_list.Count)
        {
            a_list.RemoveRange(a_size, a_list.Count - a_size);
        }
        else if (a_size > a_list.Count)
        {
            // Every added slot holds the same a_value; for reference types that means one shared
            // instance.
            a_list.AddRange(Enumerable.Repeat(a_value, a_size - a_list.Count));
        }
    } // Resize()


    /// <summary>
    /// Resizes a list to the given size.
    /// </summary>
    public static void Resize<T>(this List<T> a_list, int a_size) where T : new()
    {
        if (a_list == null)
        {
            a_list = new List<T>(a_size);
        }
        else if (a_size < a_list.Count)
        {
            a_list.RemoveRange(a_size, a_list.Count - a_size);
        }
        else
        {
            while (a_list.Count < a_size)
            {
                // Reference types get a fresh instance per added slot, so added slots are never
                // null and never shared.
                a_list.Add(default(T) == null ? new T() : default(T));
            }
        }
    } // Resize()


    /// <summary>
    /// Shuffle a list of values.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            // Fisher-Yates: pick from the first n items, then park it at the end, so each order is
            // equally likely.
            int randomIndex = m_listRandom.Next(n);
            --n;
            T val = list[randomIndex];
            list[randomIndex] = list[n];
            list[n] = val;
        }
    } // Shuffle()

    
    /// <summary>
    /// Randomly select a single element from this list.
    /// </summary>
    public static T SelectRandom<T>(this List<T> a_enumerable, Func<T, bool> a_match)
    {
        IEnumerable<T> enumerable = a_enumerable.Where(a_match);
        if (enumerable.IsNullOrEmpty())
        {
            return default(T);
        }

        // The filter runs twice, once to count and once to skip, so a_match must give the same
        // answer both times.
        return enumerable.Skip(m_listRandom.Next(enumerable.Count())).FirstOrDefault();
    } // SelectRandom()


    /// <summary>
    /// Move an an item in the list to the front.
    /// </summary>
    /// <typeparam name="T">The type in the list.</typeparam>
    /// <param name="a_list">The list.</param>
    /// <param name="a_index">Index of item to move.</param>
    public static void MoveToFront<T>(this List<T> a_list, int a_index)
    {
        // Out-of-range indexes are ignored silently rather than throwing.
        if (a_index < 0 || a_index >= a_list.Count)
        {
            return;
        }

        T item = a_list[a_index];
                
        a_list.RemoveAt(a_index);
        a_list.Insert(0, item);
    } // MoveToFront()

    
    /// <summary>
    /// Move an an item in the list to the back.
    /// </summary>
    /// <typeparam name="T">The type in the list.</typeparam>
    /// <param name="a_list">The list.</param>
    /// <param name="a_index">Index of item to move.</param>
    public static void MoveToBack<T>(this List<T> a_list, int a_index)
    {
        if (a_index < 0 || a_index >= a_list.Count)
        {
            return;
        }

        T item = a_list[a_index];
                
        a_list.RemoveAt(a_index);
        a_list.Add(item);
    } // MoveToBack()
} // List_Extension
