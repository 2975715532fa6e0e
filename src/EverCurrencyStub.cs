using Platform;

/// <summary>
/// The most basic implementation of the EverCurrencySource class.
/// </summary>
public class EverCurrencyStub : EverCurrencySource
{
	/// <summary>
	/// Held only in memory. Nothing is persisted or sent to a ledger.
	/// </summary>
	protected BigInteger m_value;

	/// <summary>
	/// Makes a stub currency source that has a base value of zero.
	/// </summary>
	public EverCurrencyStub()
	{
		m_value = BigInteger.CreateWithValueZero;
	}

	/// <summary>
	/// Makes a stub currency source with a specific starting value.
	/// </summary>
	/// <param name="a_value">The value of this eventual currency on creation.</param>
	public EverCurrencyStub(BigInteger a_value)
	{
		m_value = a_value;
	}

	/// <summary>
	/// Gets this source's current value.
	/// </summary>
	/// <returns>The current value of this stub source.</returns>
	public override BigInteger Get()
	{
		return m_value;
	}
	
	/// <summary>
	/// Sets this source's value to the one specified.
	/// </summary>
	/// <param name="a_value">The new value for this source.</param>
	/// <returns>True if the stub's value could be successfully set.</returns>
	public override bool Set(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		m_value = a_value;
		return true;
	}
	
	/// <summary>
	/// Adds the specified amount to this source's value.
	/// </summary>
	/// <param name="a_value">The value to add. Must be positive.</param>
	/// <returns>True if the stub's value could be successfully updated.</returns>
	public override bool Add(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		// No sign check here. EverCurrencyType.Add refuses negative amounts before reaching this.
		m_value += a_value;
		return true;
	}
	
	/// <summary>
	/// Subtracts the specified amount from this source's value if it would produce a postive value.
	/// </summary>
	/// <param name="a_value">The value to subtract. Must be positive.</param>
	/// <returns>True if the stub's value could be successfully updated.</returns>
	public override bool Spend(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		// Refuses overdrafts, e.g. a stub at 10 cannot spend 11, while spending 10 leaves 0.
		if (a_value > m_value)
		{
			return false;
		}
		m_value -= a_value;
		return true;
	}

	/// <summary>
	/// Determines whether this stub currently has enough value to pay the specified cost.
	/// </summary>
	/// <param name="a_cost">The cost in question.</param>
	/// <returns>True if the stub can afford the cost.</returns>
	public override bool CanAfford(BigInteger a_cost)
	{
		// A negative cost always passes here. EverCurrencyType.CanAfford filters those out.
		return a_cost <= m_value;
	}
}
