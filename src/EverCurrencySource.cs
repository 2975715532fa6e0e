using System;
using Platform;

public abstract class EverCurrencySource
{
	/// <summary>
	/// Upper bound used to clamp and to range-check values bound for a decimal ledger balance.
	/// </summary>
	public static BigInteger LONG_MAX = Convert(long.MaxValue);
	/// <summary>
	/// Zero is the lower bound, because balances are never negative.
	/// </summary>
	public static BigInteger LONG_MIN = BigInteger.CreateWithValueZero;
	
	public virtual void SetStatContainer(StatsContainer a_container){}
	public virtual void HookupCoreCurrency(){}
	public virtual void CleanupCoreCurrency(){}
	
	/// <summary>
	/// Conversion from a decimal number to a BigInteger.
	/// </summary>
	/// <param name="a_value">The decimal number to convert.</param>
	/// <returns>The passed in value as a BigInteger</returns>
	public static BigInteger Convert(decimal a_value)
	{
		return new BigInteger(a_value.ToString());
	}
	
	/// <summary>
	/// Conversion from a long number to a BigInteger.
	/// </summary>
	/// <param name="a_value">The long number to convert.</param>
	/// <returns>The passed in value as a BigInteger</returns>
	public static BigInteger Convert(long a_value)
	{
		return new BigInteger(a_value.ToString());
	}
	
	/// <summary>
	/// Conversion from a BigInteger to a decimal number.
	/// This will cap the values if the BigInteger is too large to be converted to a long.
	/// </summary>
	/// <param name="a_value">The BigInteger to convert.</param>
	/// <returns>The passed in as a decimal number.</returns>
	public static decimal Convert(BigInteger a_value)
	{
		// Clamps into 0..long.MaxValue, e.g. -5 gives 0, and anything at or above long.MaxValue
		// gives long.MaxValue.
		if (a_value >= LONG_MAX)
		{
			return long.MaxValue;
		}
		else if (a_value <= 0)
		{
			return decimal.Zero;
		}
		return decimal.Parse(a_value.ToString());
	}

	public abstract BigInteger Get();
	public abstract bool Set(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo);
	public abstract bool Add(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo);
	public abstract bool Spend(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo);
	public abstract bool CanAfford(BigInteger a_cost);
}
