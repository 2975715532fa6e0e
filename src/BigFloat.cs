using System;
using System.Globalization;
using Num = System.Numerics.BigInteger;

/// <summary>
/// Decimal floating number of any size: mantissa * 10^exponent, kept to MaxDigits significant
/// digits. Immutable. ToString gives a form the string constructor reads back exactly.
/// </summary>
[Serializable]
public class BigFloat : IComparable<BigFloat>
{
	public static Type BigFloatType = typeof(BigFloat);
	public const int MaxDigits = 64;

	private readonly Num m_mantissa;
	private readonly int m_exponent;

	public BigFloat() { }

	public BigFloat(long a_value) : this((Num)a_value, 0) { }

	public BigFloat(BigInteger a_value) : this(a_value.Value, 0) { }

	/// <summary>
	/// Takes the shortest decimal that reads back as the same double, so 0.1 is exactly 0.1.
	/// </summary>
	public BigFloat(double a_value) : this(Parse(a_value.ToString("R", CultureInfo.InvariantCulture))) { }

	/// <summary>
	/// Reads "[-]digits[.digits][E[+|-]digits]"; anything else throws FormatException.
	/// </summary>
	public BigFloat(string a_value) : this(Parse(a_value)) { }

	private BigFloat(BigFloat a_copy)
	{
		m_mantissa = a_copy.m_mantissa;
		m_exponent = a_copy.m_exponent;
	}

	private BigFloat(Num a_mantissa, int a_exponent)
	{
		if (a_mantissa.IsZero)
		{
			return;
		}
		// Round to MaxDigits significant digits, halves away from zero.
		int extra = Digits(a_mantissa) - MaxDigits;
		if (extra > 0)
		{
			Num rest;
			Num div = Num.Pow(10, extra);
			Num q = Num.DivRem(a_mantissa, div, out rest);
			if (Num.Abs(rest) * 2 >= div)
			{
				q += a_mantissa.Sign;
			}
			a_mantissa = q;
			a_exponent += extra;
		}
		// Trailing zeros go into the exponent, so each value has one form.
		while (!a_mantissa.IsZero && (a_mantissa % 10).IsZero)
		{
			a_mantissa /= 10;
			a_exponent++;
		}
		m_mantissa = a_mantissa;
		m_exponent = a_exponent;
	}

	private static int Digits(Num a_value)
	{
		return Num.Abs(a_value).ToString(CultureInfo.InvariantCulture).Length;
	}

	private static BigFloat Parse(string a_value)
	{
		if (a_value == null)
		{
			throw new FormatException("BigFloat: null");
		}
		string s = a_value.Trim();
		int exponent = 0;
		int e = s.IndexOfAny(new[] { 'e', 'E' });
		if (e >= 0)
		{
			exponent = int.Parse(s.Substring(e + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
			s = s.Substring(0, e);
		}
		int dot = s.IndexOf('.');
		if (dot >= 0)
		{
			exponent -= s.Length - dot - 1;
			s = s.Remove(dot, 1);
		}
		if (s.Length == 0 || s == "-" || s == "+" || s.IndexOfAny(new[] { ' ', '.' }) >= 0)
		{
			throw new FormatException("BigFloat: " + a_value);
		}
		return new BigFloat(Num.Parse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture), exponent);
	}

	public static bool TryParse(string a_value, out BigFloat a_result)
	{
		try
		{
			a_result = Parse(a_value);
			return true;
		}
		catch (Exception ex) when (ex is FormatException || ex is OverflowException)
		{
			a_result = CreateWithValueZero;
			return false;
		}
	}

	public static BigFloat CreateWithValueZero { get { return new BigFloat(); } }

	public bool IsZero() { return m_mantissa.IsZero; }

	/// <summary>
	/// Whole number of this value: RoundDown and RoundUp go to the lower and upper whole number,
	/// RoundNearest takes halves away from zero, RoundNearestValue rounds to the nearest multiple of
	/// a_roundToValue (plain nearest when 0).
	/// </summary>
	public BigInteger ToBigInteger(BigInteger.RoundingModeType a_round = BigInteger.RoundingModeType.RoundDown, long a_roundToValue = 0)
	{
		if (a_round == BigInteger.RoundingModeType.RoundNearestValue && a_roundToValue != 0)
		{
			BigInteger steps = (this / new BigFloat(a_roundToValue)).ToBigInteger(BigInteger.RoundingModeType.RoundNearest);
			return steps * a_roundToValue;
		}
		if (m_exponent >= 0)
		{
			return new BigInteger(m_mantissa * Num.Pow(10, m_exponent));
		}
		if (-m_exponent > Digits(m_mantissa) + 1)
		{
			// |value| < 0.01: only the sign matters for the rounding.
			Num whole = Num.Zero;
			if (a_round == BigInteger.RoundingModeType.RoundDown && m_mantissa.Sign < 0) { whole = Num.MinusOne; }
			if (a_round == BigInteger.RoundingModeType.RoundUp && m_mantissa.Sign > 0) { whole = Num.One; }
			return new BigInteger(whole);
		}
		Num rest;
		Num div = Num.Pow(10, -m_exponent);
		Num q = Num.DivRem(m_mantissa, div, out rest);
		if (!rest.IsZero)
		{
			switch (a_round)
			{
			case BigInteger.RoundingModeType.RoundDown:
				if (rest.Sign < 0) { q -= 1; }
				break;
			case BigInteger.RoundingModeType.RoundUp:
				if (rest.Sign > 0) { q += 1; }
				break;
			default:
				if (Num.Abs(rest) * 2 >= div) { q += rest.Sign; }
				break;
			}
		}
		return new BigInteger(q);
	}

	/// <summary>
	/// Natural logarithm, also for values beyond the range of double.
	/// </summary>
	public double Log()
	{
		return Math.Log((double)m_mantissa) + m_exponent * Math.Log(10.0);
	}

	public static BigFloat Pow(BigFloat a_value, long a_exponent)
	{
		if (a_exponent < 0)
		{
			return new BigFloat(1L) / Pow(a_value, -a_exponent);
		}
		BigFloat result = new BigFloat(1L);
		BigFloat square = a_value;
		while (a_exponent > 0)
		{
			if ((a_exponent & 1) != 0) { result *= square; }
			a_exponent >>= 1;
			if (a_exponent > 0) { square *= square; }
		}
		return result;
	}

	public static BigFloat Min(BigFloat a_lhs, BigFloat a_rhs) { return (a_lhs <= a_rhs) ? a_lhs : a_rhs; }

	public static BigFloat Max(BigFloat a_lhs, BigFloat a_rhs) { return (a_lhs >= a_rhs) ? a_lhs : a_rhs; }

	/// <summary>
	/// Plain decimal form ("-12.5") while it stays short, else "d.dddE+n".
	/// </summary>
	public override string ToString()
	{
		string digits = Num.Abs(m_mantissa).ToString(CultureInfo.InvariantCulture);
		string sign = (m_mantissa.Sign < 0) ? "-" : string.Empty;
		int pointAt = digits.Length + m_exponent; // digits before the decimal point
		if (m_exponent >= 0 && pointAt <= MaxDigits)
		{
			return sign + digits + new string('0', m_exponent);
		}
		if (m_exponent < 0 && pointAt > -6)
		{
			return sign + ((pointAt > 0) ? digits.Substring(0, pointAt) + "." + digits.Substring(pointAt)
				: "0." + new string('0', -pointAt) + digits);
		}
		string fraction = (digits.Length > 1) ? "." + digits.Substring(1) : string.Empty;
		return sign + digits.Substring(0, 1) + fraction + "E" + ((pointAt - 1 >= 0) ? "+" : string.Empty) + (pointAt - 1).ToString(CultureInfo.InvariantCulture);
	}

	public override bool Equals(object a_obj)
	{
		BigFloat other = a_obj as BigFloat;
		return !ReferenceEquals(other, null) && m_mantissa == other.m_mantissa && m_exponent == other.m_exponent;
	}

	public override int GetHashCode() { return m_mantissa.GetHashCode() ^ m_exponent; }

	public int CompareTo(BigFloat a_other) { return ReferenceEquals(a_other, null) ? 1 : (this - a_other).m_mantissa.Sign; }

	public static implicit operator BigFloat(double a_value) { return new BigFloat(a_value); }

	public static BigFloat operator +(BigFloat a_lhs, BigFloat a_rhs)
	{
		if (a_lhs.IsZero()) { return a_rhs; }
		if (a_rhs.IsZero()) { return a_lhs; }
		// A term more than MaxDigits places below the other does not reach the kept digits.
		int lhsTop = Digits(a_lhs.m_mantissa) + a_lhs.m_exponent;
		int rhsTop = Digits(a_rhs.m_mantissa) + a_rhs.m_exponent;
		if (lhsTop - rhsTop > MaxDigits + 1) { return a_lhs; }
		if (rhsTop - lhsTop > MaxDigits + 1) { return a_rhs; }
		int e = Math.Min(a_lhs.m_exponent, a_rhs.m_exponent);
		return new BigFloat(a_lhs.m_mantissa * Num.Pow(10, a_lhs.m_exponent - e) + a_rhs.m_mantissa * Num.Pow(10, a_rhs.m_exponent - e), e);
	}

	public static BigFloat operator -(BigFloat a_value) { return new BigFloat(-a_value.m_mantissa, a_value.m_exponent); }

	public static BigFloat operator -(BigFloat a_lhs, BigFloat a_rhs) { return a_lhs + (-a_rhs); }

	public static BigFloat operator *(BigFloat a_lhs, BigFloat a_rhs)
	{
		return new BigFloat(a_lhs.m_mantissa * a_rhs.m_mantissa, a_lhs.m_exponent + a_rhs.m_exponent);
	}

	/// <summary>
	/// Kept to MaxDigits significant digits; dividing by zero throws DivideByZeroException.
	/// </summary>
	public static BigFloat operator /(BigFloat a_lhs, BigFloat a_rhs)
	{
		int shift = Math.Max(0, MaxDigits + 1 + Digits(a_rhs.m_mantissa) - Digits(a_lhs.m_mantissa));
		return new BigFloat(a_lhs.m_mantissa * Num.Pow(10, shift) / a_rhs.m_mantissa, a_lhs.m_exponent - a_rhs.m_exponent - shift);
	}

	public static bool operator ==(BigFloat a_lhs, BigFloat a_rhs)
	{
		if (ReferenceEquals(a_lhs, a_rhs)) { return true; }
		if (ReferenceEquals(a_lhs, null) || ReferenceEquals(a_rhs, null)) { return false; }
		return a_lhs.m_mantissa == a_rhs.m_mantissa && a_lhs.m_exponent == a_rhs.m_exponent;
	}

	public static bool operator !=(BigFloat a_lhs, BigFloat a_rhs) { return !(a_lhs == a_rhs); }

	public static bool operator <(BigFloat a_lhs, BigFloat a_rhs) { return a_lhs.CompareTo(a_rhs) < 0; }

	public static bool operator >(BigFloat a_lhs, BigFloat a_rhs) { return a_lhs.CompareTo(a_rhs) > 0; }

	public static bool operator <=(BigFloat a_lhs, BigFloat a_rhs) { return a_lhs.CompareTo(a_rhs) <= 0; }

	public static bool operator >=(BigFloat a_lhs, BigFloat a_rhs) { return a_lhs.CompareTo(a_rhs) >= 0; }
}
