/*
 * Holds one shared Type object each for the built-in integer and floating-point types, decimal,
 * bool and string, so callers can compare against them without repeating typeof expressions.
 */
using System;

public class BasicReflectionTypes {
	public static Type ByteType = typeof(byte);
	public static Type BoolType = typeof(bool);
	public static Type UShortType = typeof(ushort);
	public static Type ShortType = typeof(short);
	public static Type UIntType = typeof(uint);
	public static Type IntType = typeof(int);
	public static Type ULongType = typeof(ulong);
	public static Type LongType = typeof(long);
	public static Type FloatType = typeof(float);
	public static Type DoubleType = typeof(double);
	public static Type DecimalType = typeof(decimal);
	public static Type StringType = typeof(string);
}
