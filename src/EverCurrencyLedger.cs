using System;
using Accounting;
using Platform.Logging;
using Platform.Utility;

public class EverCurrencyLedger : EverCurrencySource
{
	protected string m_currencyID;
	protected Currency m_coreCurrency;
	protected string m_currentCID;

	/// <summary>
	/// Creates a new ledger wrapper.
	/// </summary>
	/// <param name="a_currencyID">The core currency ID to wrap.</param>
	public EverCurrencyLedger(string a_currencyID)
	{
		m_currencyID = a_currencyID;
	}
	
	/// <summary>
	/// Holds the currency straight away, so it works before HookupCoreCurrency. Hookup then fetches
	/// it again by ID.
	/// </summary>
	public EverCurrencyLedger(Currency a_currency)
	{
		m_currencyID = a_currency.ID;
		m_coreCurrency = a_currency;
	}
	
	public override void HookupCoreCurrency()
	{
		base.HookupCoreCurrency();
		// This is null if the exchange has no such ID. Get then returns zero and every change
		// fails.
		m_coreCurrency = Exchange.GetCurrency(m_currencyID);
	}
	
	public override void CleanupCoreCurrency()
	{
		m_coreCurrency = null;
		base.CleanupCoreCurrency();
	}
	
	/// <summary>
	/// Gets this source's current value.
	/// </summary>
	/// <returns>The current value of this ledger source.</returns>
	public override BigInteger Get()
	{
		if (m_coreCurrency == null)
		{
			return BigInteger.CreateWithValueZero;
		}
		
		// Convert clamps the balance into the BigInteger range 0..long.MaxValue.
		return Convert(m_coreCurrency.Balance);
	}
	
	/// <summary>
	/// Sets this source's value to the one specified.
	/// </summary>
	/// <param name="a_value">The new value for this source.</param>
	/// <returns>True if the ledger's value could be successfully set.</returns>
	public override bool Set(BigInteger a_value, PurchaseInfo a_purchaseInfo)
	{
		if (m_coreCurrency == null)
		{
			Logger.LogStatus("EverCurrencyLedger", "Set - m_coreCurrency is null");
			return false;
		}
		
		// Targets outside 0..long.MaxValue are refused, since the balance is held as a decimal
		// within the long range.
		if (a_value < LONG_MIN || LONG_MAX < a_value )
		{
			Logger.LogStatus("EverCurrencyLedger", "Set - value larger then a long");
			return false;
		}
		
		// For example, a balance of 100 and a target of 40 give a delta of -60, which defaults to
		// Consume.
		decimal delta = Convert(a_value) - m_coreCurrency.Balance;
		
		if (a_purchaseInfo == null)
		{
			Logger.LogStatus("EverCurrencyLedger", "EverCurrencyStatLedger:SyncCurrency() - Has no purchaseInfo, setting to consume or reward as a default");
			a_purchaseInfo = new PurchaseInfo(delta < 0 ? Accounting.Ledger.Reason.Consume : Accounting.Ledger.Reason.Reward);
		}
		if (a_purchaseInfo.reason == Accounting.Ledger.Reason.Unknown)
		{
			Logger.LogStatus("EverCurrencyLedger", "EverCurrencyLedger:Set() - Has an unknown ledger reason, setting to consume or reward as a default");
			a_purchaseInfo.reason = delta < 0 ? Accounting.Ledger.Reason.Consume : Accounting.Ledger.Reason.Reward;
		}
		
		// A zero delta records nothing in the ledger but still returns true.
		if (delta < 0)
		{
			m_coreCurrency.Subtract(delta, a_purchaseInfo);
		}
		else if (delta > 0)
		{
			m_coreCurrency.Add(delta, a_purchaseInfo);
		}
		return true;
	}
	
	/// <summary>
	/// Adds the specified amount to this ledger's value.
	/// </summary>
	/// <param name="a_value">The value to add. Must be positive.</param>
	/// <returns>True if the ledger's value could be successfully updated.</returns>
	public override bool Add(BigInteger a_value, PurchaseInfo a_purchaseInfo)
	{
		if (m_coreCurrency == null)
		{
			return false;
		}
		
		// Add goes through Set, so a sum above long.MaxValue fails rather than wrapping.
		return Set(Get() + a_value, a_purchaseInfo);
	}
	
	/// <summary>
	/// Subtracts the specified amount from this ledger's value if it would produce a postive value.
	/// </summary>
	/// <param name="a_value">The value to subtract. Must be positive.</param>
	/// <returns>True if the ledger's value could be successfully updated.</returns>
	public override bool Spend(BigInteger a_value, PurchaseInfo a_purchaseInfo)
	{
		if (m_coreCurrency == null) 
		{
			Logger.LogStatus("EverCurrencyLedger", "Spend - m_coreCurrency is null");
			return false;
		}
		
		BigInteger currentValue = Get();
		if (a_value > currentValue)
		{
			Logger.LogStatus("EverCurrencyLedger", "a_value > currentValue returning");
			return false;
		}
		
		bool result = Set(currentValue - a_value, a_purchaseInfo);
		return result;
	}

	/// <summary>
	/// Determines whether this ledger currently has enough value to pay the specified cost.
	/// </summary>
	/// <param name="a_cost">The cost in question.</param>
	/// <returns>True if the ledger can afford the cost.</returns>
	public override bool CanAfford(BigInteger a_cost)
	{
		if (m_coreCurrency == null)
		{
			return false;
		}
		// Real-money tender counts as always affordable, whatever the balance.
		if (m_coreCurrency.Type == Currency.TenderType.Real)
		{
			return true;
		}
		return a_cost <= Get();
	}
}
