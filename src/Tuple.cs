using System;

/// <summary>
/// Represents a tuple of values (2 values).
/// </summary>
/// <typeparam name="T1">The type of the first value.</typeparam>
/// <typeparam name="T2">The type of the second value.</typeparam>
public class Tuple<T1, T2>
{
    /// <summary>
    /// Constructors are internal, so other assemblies must create instances through Tuple.New.
    /// </summary>
    internal Tuple(T1 first, T2 second)
    {
        this.First = first;
        this.Second = second;
    }
	
    /// <summary>
    /// Both values are left at their defaults.
    /// </summary>
    internal Tuple()
	{
	}
		
    /// <summary>
    /// Equals is not overridden, so two tuples holding equal values still compare unequal.
    /// </summary>
    public T1 First
	{ 
		get;
		set;
	}
	
    public T2 Second
    {
		get;
		set;
	}
}

/// <summary>
/// Provides the <see cref="Create"/> method for creating tuples.
/// </summary>
public static class Tuple
{
    /// <summary>
    /// Creates a new <see cref="Tuple{T1,T2}"/>.
    /// </summary>
    /// <typeparam name="T1">The type of the first tuple value.</typeparam>
    /// <typeparam name="T2">The type of the second tuple value.</typeparam>
    /// <param name="first">The first tuple value.</param>
    /// <param name="second">The second tuple value.</param>
    /// <returns>A new <see cref="Tuple{T1,T2}"/> with the specified values.</returns>
    public static Tuple<T1, T2> New<T1, T2>(T1 first, T2 second)
    {
        var tuple = new Tuple<T1, T2>(first, second);
        return tuple;
    }
}
