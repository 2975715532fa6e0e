using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Extension methods for Enumerable and Enumerator.
/// </summary>
public static class Enumerable_Extension
{
    /// <summary>
    /// Gets a count of items in an IEnumerable even if it's null.
    /// </summary>
    public static int CountOrZero<T>(this IEnumerable<T> a_enumerable)
    {
        // Count() walks the whole sequence when it is not a collection.
        return a_enumerable == null ? 0 : a_enumerable.Count();
    } // CountOrZero()

    
    /// <summary>
    /// Determines if the values is null or has no elements.
    /// </summary>
    public static bool IsNullOrEmpty(this IEnumerable a_values)
    {
        // A fresh enumerator is taken and moved once, so a lazy sequence starts running and is not
        // disposed.
        return a_values == null || a_values.GetEnumerator() == null || !a_values.GetEnumerator().MoveNext();
    } // IsNullOrEmpty()


    /// <summary>
    /// Sets this enumerable to null if it is empty.
    /// </summary>
    public static IEnumerable<T> NullIfEmpty<T>(this IEnumerable<T> a_enumerable)
    {
        return IsNullOrEmpty(a_enumerable) ? null : a_enumerable;
    } // NullIfEmpty()


    /// <summary>
    /// TryFind() for IEnumerable.
    /// </summary>
    public static T Find<T>(this IEnumerable<T> a_enumerable, Predicate<T> match)
    {
        if (!IsNullOrEmpty(a_enumerable))
        {
            List<T> list = a_enumerable as List<T>;
            if (list != null)
            {
                // Lists use their own Find; other sequences are scanned in order and the first
                // match wins.
                return list.Find(match);
            }

            IEnumerator<T> enumerator = a_enumerable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (match(enumerator.Current))
                {
                    return enumerator.Current;
                }
            }
        }

        // No match and an empty input both return default(T), so a match equal to default cannot
        // be told apart.
        return default(T);
    } // Find()


    public delegate bool TryParseFunc<TSource, TResult>(TSource a_input, out TResult a_output);

    /// <summary>
    /// Enumerates over an enumerable of different types for a conversion.
    /// http://stackoverflow.com/a/10185096
    /// </summary>
    public static IEnumerable<TResult> SelectWhere<TSource, TResult>(this IEnumerable<TSource> a_values, TryParseFunc<TSource, TResult> a_select)
    {
        IEnumerator<TSource> enumerator = a_values != null ? a_values.GetEnumerator() : null;
        if (enumerator == null || a_select == null)
        {
            yield break;
        }

        TResult result;
        while (enumerator.MoveNext())
        {
            // Items whose conversion returns false are dropped, not returned as defaults.
            if (a_select(enumerator.Current, out result))
            {
                yield return result;
            }
        }
    } // SelectWhere()


    /// <summary>
    /// Enumerates a mixed-type list of values. For parsing.
    /// </summary>
    public static IEnumerable<TResult> SelectMany<TSource, TResult>(this IEnumerable<TSource> a_values, Func<TSource, IEnumerable<TResult>> a_select)
    {
        IEnumerator<TSource> valuesEnum = a_values != null ? a_values.GetEnumerator() : null;
        if (valuesEnum == null || a_select == null)
        {
            yield break;
        }

        while (valuesEnum.MoveNext())
        {
            // A null inner sequence is skipped instead of throwing.
            IEnumerable<TResult> enumerable = a_select(valuesEnum.Current);
            IEnumerator<TResult> resultEnum = enumerable != null ? enumerable.GetEnumerator() : null;
            if (resultEnum != null)
            {
                while (resultEnum.MoveNext())
                {
                    yield return resultEnum.Current;
                }
            }
        }
    } // SelectMany()


    /// <summary>
    /// Iterator based max value parsing.
    /// </summary>
    /// <param name="a_comparer">Comparison delegate.</param>
    /// <param name="a_default">Default value.</param>
    public static T MaxOrDefault<T>(this IEnumerable<T> a_values, IComparer<T> a_comparer, T a_default = default(T))
    {
        return a_comparer == null ? a_default : MaxOrDefault(a_values, new Comparison<T>(a_comparer.Compare), a_default);
    } // MaxOrDefault()


    /// <summary>
    /// Iterator based max value parsing.
    /// </summary>
    /// <param name="a_comparison">Comparison delegate.</param>
    /// <param name="a_default">Default value.</param>
    public static T MaxOrDefault<T>(this IEnumerable<T> a_values, Comparison<T> a_comparison, T a_default = default(T))
    {
        IEnumerator<T> enumerator = a_values != null ? a_values.GetEnumerator() : null;
        if (a_comparison == null || enumerator == null || !enumerator.MoveNext())
        {
            // The default is returned for a null comparison, a null source or an empty source
            // alike.
            return a_default;
        }

        T max = enumerator.Current;

        while (enumerator.MoveNext())
        {
            // Strictly greater only, so among equal maxima the first one seen is kept.
            if (a_comparison(enumerator.Current, max) > 0)
            {
                max = enumerator.Current;
            }
        }

        return max;
    } // MaxOrDefault()


    /// <summary>
    /// Iterator based min value parsing.
    /// </summary>
    /// <param name="a_comparer">Comparison delegate.</param>
    /// <param name="a_default">Default value.</param>
    public static T MinOrDefault<T>(this IEnumerable<T> a_values, IComparer<T> a_comparer, T a_default = default(T))
    {
        return a_comparer == null ? a_default : MinOrDefault(a_values, new Comparison<T>(a_comparer.Compare), a_default);
    } // MinOrDefault()


    /// <summary>
    /// Iterator based min value parsing.
    /// </summary>
    /// <param name="a_comparison">Comparison delegate.</param>
    /// <param name="a_default">Default value.</param>
    public static T MinOrDefault<T>(this IEnumerable<T> a_values, Comparison<T> a_comparison, T a_default = default(T))
    {
        IEnumerator<T> enumerator = a_values != null ? a_values.GetEnumerator() : null;
        if (a_comparison == null || enumerator == null || !enumerator.MoveNext())
        {
            return a_default;
        }

        T min = enumerator.Current;

        while (enumerator.MoveNext())
        {
            // Strictly less only, so among equal minima the first one seen is kept.
            if (a_comparison(enumerator.Current, min) < 0)
            {
                min = enumerator.Current;
            }
        }

        return min;
    } // MinOrDefault()


    /// <summary>
    /// Gets an empty enumerable collection.
    /// </summary>
    public static IEnumerable<T> Empty<T>()
    {
        yield break;
    } // Empty()


    /// <summary>
    /// Gets an enumerator for the given collection or an empty collection if the values don't exist.
    /// </summary>
    public static IEnumerator<T> SafeEnumerator<T>(IEnumerable<T> a_values)
    {
        return a_values == null ? Empty<T>().GetEnumerator() : (a_values.GetEnumerator() ?? Empty<T>().GetEnumerator());
    } // SafeEnumerator()


    /// <summary>
    /// Repeats a value a given number of times in an enumerable collection.
    /// </summary>
    public static IEnumerable<T> Repeat<T>(T a_value, int a_count)
    {
        // A zero or negative count yields nothing.
        for (int i = 0; i < a_count; i++)
        {
            yield return a_value;
        }
    } // Repeat()


    /// <summary>
    /// Executes the given action for each element in the given IEnumerable.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> a_values, Action<T> a_action)
    {
        IEnumerator<T> enumerator = (a_values == null) ? null : a_values.GetEnumerator();

        if (enumerator == null || a_action == null)
        {
            return;
        }

        while (enumerator.MoveNext())
        {
            a_action(enumerator.Current);
        }
    } // ForEach()
} // Enumerable_Extension
