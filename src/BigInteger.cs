using System;
using System.Globalization;

/// <summary>
/// Whole number of any size (gold, damage, health, costs). Immutable; the arithmetic is handed on
/// to System.Numerics.BigInteger. ToString gives the plain digits, which the string constructor
/// reads back.
/// </summary>
[Serializable]
public class BigInteger : IComparable<BigInteger>
{
	public enum RoundingModeType
	{
		RoundDown,
		RoundNearest,
		RoundNearestValue,
		RoundUp
	}

	public static Type BigIntegerType = typeof(BigInteger);
	public const string ZeroString = "0";

	/// <summary>
	/// What SetMaxValue sets: above any amount the game reaches (10^400 - 1).
	/// </summary>
	private static readonly System.Numerics.BigInteger s_maxValue = System.Numerics.BigInteger.Pow(10, 400) - 1;

	// Changed only by SetMaxValue; every operator gives a new instance.
	private System.Numerics.BigInteger m_value;

	public BigInteger() { }

	public BigInteger(long a_value) { m_value = a_value; }

	public BigInteger(ulong a_value) { m_value = a_value; }

	public BigInteger(BigInteger a_value) { m_value = a_value.m_value; }

	/// <summary>
	/// Reads plain digits with an optional sign; a fraction after '.' (as a decimal's text may
	/// carry) is dropped. Anything else throws FormatException.
	/// </summary>
	public BigInteger(string a_value)
	{
		if (!TryParse(a_value, out this.m_value))
		{
			throw new FormatException("BigInteger: " + a_value);
		}
	}

	internal BigInteger(System.Numerics.BigInteger a_value) { m_value = a_value; }

	internal System.Numerics.BigInteger Value { get { return m_value; } }

	public static BigInteger CreateWithValueZero { get { return new BigInteger(); } }

	public static BigInteger CreateWithValueOne { get { return new BigInteger(1L); } }

	public static BigInteger CreateWithValue(long a_value) { return new BigInteger(a_value); }

	public static BigInteger ConvertFromString(string a_value) { return new BigInteger(a_value); }

	public static bool TryParse(string a_value, out BigInteger a_result)
	{
		System.Numerics.BigInteger v;
		bool ok = TryParse(a_value, out v);
		a_result = new BigInteger(v);
		return ok;
	}

	private static bool TryParse(string a_value, out System.Numerics.BigInteger a_result)
	{
		a_result = System.Numerics.BigInteger.Zero;
		if (a_value == null)
		{
			return false;
		}
		string s = a_value.Trim();
		int dot = s.IndexOf('.');
		if (dot >= 0)
		{
			string fraction = s.Substring(dot + 1);
			s = s.Substring(0, dot);
			if (fraction.Length == 0 || fraction.Trim("0123456789".ToCharArray()).Length != 0)
			{
				return false;
			}
		}
		return System.Numerics.BigInteger.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out a_result);
	}

	/// <summary>
	/// Rounds a BigFloat to a whole number; RoundNearest takes halves away from zero and
	/// RoundNearestValue rounds to the nearest multiple of a_roundToValue (plain nearest when 0).
	/// </summary>
	public static BigInteger FromBigFloat(BigFloat a_value, RoundingModeType a_round = RoundingModeType.RoundDown, long a_roundToValue = 0)
	{
		return a_value.ToBigInteger(a_round, a_roundToValue);
	}

	/// <summary>
	/// a_value * a_multiplier, rounded to a whole number as asked.
	/// </summary>
	public static BigInteger Multiply(BigInteger a_value, double a_multiplier, RoundingModeType a_round)
	{
		return (new BigFloat(a_value) * new BigFloat(a_multiplier)).ToBigInteger(a_round);
	}

	/// <summary>
	/// The given fraction (0-1 for 0-100%) of a_value, rounded down.
	/// </summary>
	public static BigInteger GetPercent(BigInteger a_value, double a_fraction)
	{
		return Multiply(a_value, a_fraction, RoundingModeType.RoundDown);
	}

	/// <summary>
	/// a_value / a_total as a double, cut down to 1/a_precision steps (so a_precision says how
	/// many decimals are kept); 0 when a_total is zero.
	/// </summary>
	public static double ComputePercent(BigInteger a_value, BigInteger a_total, long a_precision = 100000L)
	{
		if (a_total.m_value.IsZero)
		{
			return 0.0;
		}
		return (double)(a_value.m_value * a_precision / a_total.m_value) / a_precision;
	}

	public static BigInteger Pow(BigInteger a_value, long a_exponent)
	{
		return a_value.Pow(a_exponent);
	}

	/// <summary>
	/// A negative exponent gives the whole part of 1 / value^n.
	/// </summary>
	public BigInteger Pow(long a_exponent)
	{
		if (a_exponent < 0)
		{
			return (m_value.IsOne || m_value == System.Numerics.BigInteger.MinusOne) ? Pow(-a_exponent) : CreateWithValueZero;
		}
		return new BigInteger(System.Numerics.BigInteger.Pow(m_value, checked((int)a_exponent)));
	}

	public static BigInteger min(BigInteger a_lhs, BigInteger a_rhs) { return (a_lhs <= a_rhs) ? a_lhs : a_rhs; }

	public static BigInteger max(BigInteger a_lhs, BigInteger a_rhs) { return (a_lhs >= a_rhs) ? a_lhs : a_rhs; }

	public bool IsZero() { return m_value.IsZero; }

	/// <summary>
	/// Sets this instance to a value above any the game reaches, so no amount can pay it.
	/// </summary>
	public void SetMaxValue() { m_value = s_maxValue; }

	/// <summary>
	/// Values beyond the range of long are held at long.MinValue / long.MaxValue.
	/// </summary>
	public long LongValue()
	{
		if (m_value > long.MaxValue) { return long.MaxValue; }
		if (m_value < long.MinValue) { return long.MinValue; }
		return (long)m_value;
	}

	/// <summary>
	/// Values beyond the range of int are held at int.MinValue / int.MaxValue.
	/// </summary>
	public int IntValue() { return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, LongValue())); }

	/// <summary>
	/// The digits grouped the way the player's culture groups them, e.g. "1,234,567".
	/// </summary>
	public string ToDisplayString() { return m_value.ToString("N0", CultureInfo.CurrentCulture); }

	public override string ToString() { return m_value.ToString(CultureInfo.InvariantCulture); }

	public override bool Equals(object a_obj)
	{
		BigInteger other = a_obj as BigInteger;
		return !ReferenceEquals(other, null) && m_value == other.m_value;
	}

	public override int GetHashCode() { return m_value.GetHashCode(); }

	public int CompareTo(BigInteger a_other) { return ReferenceEquals(a_other, null) ? 1 : m_value.CompareTo(a_other.m_value); }

	public static implicit operator BigInteger(int a_value) { return new BigInteger(a_value); }

	public static implicit operator BigInteger(long a_value) { return new BigInteger(a_value); }

	public static implicit operator BigInteger(ulong a_value) { return new BigInteger(a_value); }

	public static BigInteger operator +(BigInteger a_lhs, BigInteger a_rhs) { return new BigInteger(a_lhs.m_value + a_rhs.m_value); }

	public static BigInteger operator -(BigInteger a_lhs, BigInteger a_rhs) { return new BigInteger(a_lhs.m_value - a_rhs.m_value); }

	public static BigInteger operator *(BigInteger a_lhs, BigInteger a_rhs) { return new BigInteger(a_lhs.m_value * a_rhs.m_value); }

	/// <summary>
	/// Whole-number division, cut toward zero; dividing by zero throws DivideByZeroException.
	/// </summary>
	public static BigInteger operator /(BigInteger a_lhs, BigInteger a_rhs) { return new BigInteger(a_lhs.m_value / a_rhs.m_value); }

	public static BigInteger operator %(BigInteger a_lhs, BigInteger a_rhs) { return new BigInteger(a_lhs.m_value % a_rhs.m_value); }

	/// <summary>
	/// Compares values; two nulls are equal and null equals no number.
	/// </summary>
	public static bool operator ==(BigInteger a_lhs, BigInteger a_rhs)
	{
		if (ReferenceEquals(a_lhs, a_rhs)) { return true; }
		if (ReferenceEquals(a_lhs, null) || ReferenceEquals(a_rhs, null)) { return false; }
		return a_lhs.m_value == a_rhs.m_value;
	}

	public static bool operator !=(BigInteger a_lhs, BigInteger a_rhs) { return !(a_lhs == a_rhs); }

	// Lets a long (or what converts to one, as a long stat) be compared with a BigInteger.
	public static bool operator ==(long a_lhs, BigInteger a_rhs) { return new BigInteger(a_lhs) == a_rhs; }

	public static bool operator !=(long a_lhs, BigInteger a_rhs) { return !(a_lhs == a_rhs); }

	public static BigInteger operator ++(BigInteger a_value) { return new BigInteger(a_value.m_value + 1); }

	public static BigInteger operator --(BigInteger a_value) { return new BigInteger(a_value.m_value - 1); }

	public static bool operator <(BigInteger a_lhs, BigInteger a_rhs) { return a_lhs.m_value < a_rhs.m_value; }

	public static bool operator >(BigInteger a_lhs, BigInteger a_rhs) { return a_lhs.m_value > a_rhs.m_value; }

	public static bool operator <=(BigInteger a_lhs, BigInteger a_rhs) { return a_lhs.m_value <= a_rhs.m_value; }

	public static bool operator >=(BigInteger a_lhs, BigInteger a_rhs) { return a_lhs.m_value >= a_rhs.m_value; }
}
