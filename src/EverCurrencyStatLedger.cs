/*
 * Keeps a named big-integer stat and an Accounting currency in step in both directions. Set, Add
 * and Spend change the stat through the base class, then push the difference between the stat's
 * before and after values into the currency. Changes arriving through the static
 * Currency.BalanceChanged event are applied to the stat, and the Syncing flag stops this class's
 * own pushes from echoing back. HookupCoreCurrency subscribes and CleanupCoreCurrency
 * unsubscribes; the starting balance is reconciled once both the currency and the stat exist,
 * whichever arrives last.
 */
using System;
using Accounting;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// An EverCurrencySource that keeps an EverCurrencyStat and a CoreCurrency synced.
/// </summary>
public class EverCurrencyStatLedger : EverCurrencyStat
{
	protected string m_currencyID;
	protected Currency m_coreCurrency;
	protected string m_currentCID;
	/// <summary>
	/// True only while SyncCurrency pushes to the core currency, so OnBalanceChanged ignores
	/// balance events raised meanwhile instead of applying the same change to the stat twice.
	/// </summary>
	protected bool Syncing
	{
		get; set;
	}
	
	/// <summary>
	/// Creates a new ledger wrapper.
	/// </summary>
	/// <param name="a_statName">The name of the big integer stat to wrap.</param>
	/// <param name="a_currencyID">The core currency ID to keep in sync.</param>
	public EverCurrencyStatLedger(string a_statName, string a_currencyID) : base(a_statName)
	{
		m_currencyID = a_currencyID;
	}
	
	public override void HookupCoreCurrency()
	{
		base.HookupCoreCurrency();
		
		// Drops any earlier hookup first so the static event handler is not subscribed twice.
		if (m_coreCurrency != null)
		{
			CleanupCoreCurrency();
		}
		
		m_coreCurrency = Exchange.GetCurrency(m_currencyID);
		
		// An unknown ID leaves the ledger unhooked, and the stat still works on its own.
		if (m_coreCurrency == null)
		{
			return;
		}
		
		Currency.BalanceChanged += OnBalanceChanged;
		InitLedgerBalance();
	}
	
	public override void CleanupCoreCurrency()
	{
		if (m_coreCurrency == null)
		{
			return;
		}
		
		Currency.BalanceChanged -= OnBalanceChanged;
		
		m_coreCurrency = null;
		base.CleanupCoreCurrency();
	}
	
	public override bool Set(BigInteger a_value, PurchaseInfo a_purchaseInfo)
	{
		BigInteger originalValue = Get();
		if (!base.Set(a_value, a_purchaseInfo))
		{
			return false;
		}
		bool wasNegative;
		// The delta comes from the stat after CheckBounds clamped it, not from a_value. With the
		// stat at 100, Set(-20) clamps it to 0, so 100 is subtracted from the currency, not 120.
		BigInteger delta = AbsoluteDifference(m_stat.Value, originalValue, out wasNegative);
		SyncCurrency(delta, wasNegative, a_purchaseInfo);
		return true;
	}
	
	public override bool Add(BigInteger a_value, PurchaseInfo a_purchaseInfo)
	{
		BigInteger originalValue = Get();
		if (!base.Add(a_value, a_purchaseInfo))
		{
			return false;
		}
		bool wasNegative;
		BigInteger delta = AbsoluteDifference(m_stat.Value, originalValue, out wasNegative);
		SyncCurrency(delta, wasNegative, a_purchaseInfo);
		return true;
	}
	
	public override bool Spend(BigInteger a_value, PurchaseInfo a_purchaseInfo)
	{
		BigInteger originalValue = Get();
		if (!base.Spend(a_value, a_purchaseInfo))
		{
			Logger.LogStatus("EverCurrencyStatLedger", "Spend - base.Spend failed");
			return false;
		}
		bool wasNegative;
		BigInteger delta = AbsoluteDifference(m_stat.Value, originalValue, out wasNegative);
		SyncCurrency(delta, wasNegative, a_purchaseInfo);
		return true;
	}

	protected override void OnTableCreated(StatsContainer a_container, StatsTable a_table)
	{
		base.OnTableCreated(a_container, a_table);
		// The stat may be found after the currency hookup, so balances are reconciled here as
		// well.
		InitLedgerBalance();
	}
	
	private void InitLedgerBalance()
	{
		if (m_coreCurrency == null || m_stat == null)
		{
			return;
		}
		m_currentCID = LoginManager.Instance.CurrentCID;
		
		// An empty server wallet makes the currency's default balance overwrite the stat; base.Set
		// bypasses this class's override, so nothing is pushed back. Otherwise the stored stat
		// value seeds the currency.
		if (LoginManager.NeedToSetCurrencyToDefault)
		{
			//the server is empty so we need to force the server wallet to be default
			base.Set(new BigInteger(m_coreCurrency.Balance.ToString()), null);
		}
		else
		{
			m_coreCurrency.LoadFromStorage(Convert(m_stat.Value));
		}
	}
	
	private void SyncCurrency(BigInteger a_absoluteDelta, bool a_isNegativeDelta, PurchaseInfo a_purchaseInfo)
	{
		if (m_coreCurrency == null || m_stat == null)
		{
			Logger.LogStatus("EverCurrencyStatLedger", "SyncCurrency - m_coreCurrency or m_stat is null");
			return;
		}
		
		Syncing = true;
		try
		{
			if (a_purchaseInfo == null)
			{
				Logger.LogStatus("EverCurrencyStatLedger", "EverCurrencyStatLedger:SyncCurrency() - Has no purchaseInfo, setting to consume or reward as a default");
				a_purchaseInfo = new PurchaseInfo(a_isNegativeDelta ? Accounting.Ledger.Reason.Consume : Accounting.Ledger.Reason.Reward);
			}
			if (a_purchaseInfo.reason == Accounting.Ledger.Reason.Unknown)
			{
				Logger.LogStatus("EverCurrencyStatLedger", "EverCurrencyStatLedger:SyncCurrency() - Has an unknown ledger reason, setting to consume or reward as a default");
				a_purchaseInfo.reason = a_isNegativeDelta ? Accounting.Ledger.Reason.Consume : Accounting.Ledger.Reason.Reward;
			}
			
			if (a_isNegativeDelta)
			{
				m_coreCurrency.Subtract(a_absoluteDelta.LongValue(), a_purchaseInfo);
			}
			else
			{
				m_coreCurrency.Add(a_absoluteDelta.LongValue(), a_purchaseInfo);
			}
		}
		catch (Exception e)
		{
			// A failed push is only logged: the stat keeps its new value and the caller still gets
			// true.
			Logger.LogError("LedgerStatCurrency", "Failed to update ledger balance for currency " + m_currencyID);
			UnityEngine.Debug.LogException(e);
		}
		Syncing = false;
	}
	
	private void OnBalanceChanged(string a_id, decimal a_change)
	{
		if (Syncing)
		{
			return;
		}
		
		if (a_id != m_currencyID)
		{
			return;
		}
		
		if (m_stat == null)
		{
			return;
		}
		
		if (a_change < 0)
		{
			m_stat.Subtract(Convert(-a_change));
		}
		else
		{
			m_stat.Add(Convert(a_change));
		}
		CheckBounds();
	}

	protected override void CheckBounds()
	{
		// Clamps the stat to the range from 0 to long.MaxValue, then persists the global stats
		// after every change.
		if (m_stat.Value > (BigInteger)long.MaxValue)
		{
			m_stat.Set((BigInteger)long.MaxValue);
		}
		if (m_stat.Value < 0)
		{
			m_stat.Set(BigInteger.CreateWithValueZero);
		}
		if (GlobalStats.Container)
		{
			GlobalStats.Container.WriteToPersistence();
		}
	}
		
	private BigInteger AbsoluteDifference(BigInteger lhs, BigInteger rhs, out bool wasNegative)
	{
		if (lhs >= rhs)
		{
			wasNegative = false;
			return lhs - rhs;
		}
		else
		{
			wasNegative = true;
			return rhs - lhs;
		}
	}
}
