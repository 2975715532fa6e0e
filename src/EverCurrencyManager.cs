using System.Collections.Generic;
using Platform;
using Platform.Logging;

/// <summary>
/// Loads and keeps track of all the currencies.
/// </summary>
public class EverCurrencyManager : Singleton<EverCurrencyManager>, ICurrencyManager
{
	/// The SUBSYSTEM this should log as.
	public static string SUBSYSTEM = "EverCurrencyManager";
	/// <summary>
	/// Public read-only list the currencies.
	/// </summary>
	public List<EverCurrencyType> Currencies
	{
		get { return m_currencies; }
	}
	private List<EverCurrencyType> m_currencies;
	private StatsContainer m_statsContainer;
	private bool m_coreCurrenciesActive;
	
	/// <summary>
	/// Load the currencies when the manager is created.
	/// </summary>
	public void OnCreateInstance()
	{
		Load();
	}
	
	/// <summary>
	/// Get the currency with the specified ID.
	/// </summary>
	/// <param name="a_currencyID">The local ID or CID depending on the type.</param>
	/// <returns>The currency type whose ID and/or CID matches the one specified.</returns>
	public EverCurrencyType GetCurrency(string a_currencyID)
	{
		// Known currencies are searched first, in list order, so a duplicate ID or tag is shadowed
		// by the earlier entry.
		foreach (EverCurrencyType currencyType in m_currencies)
		{
			if (currencyType.IsCurrency(a_currencyID))
			{
				return currencyType;
			}
		}
		
		// An unknown ID only falls through to the exchange after HookupCoreCurrencies. Before
		// that, or when the exchange lacks the ID, the result is null.
		if (m_coreCurrenciesActive)
		{
			Accounting.Currency coreCurrency = Accounting.Exchange.GetCurrency(a_currencyID);
			if (coreCurrency != null)
			{
				// The wrapper is stored, so later lookups find it in the loop above instead of
				// wrapping again. AddCurrency also gives it the current binding and hookup state.
				EverCurrencyType wrapped = EverCurrencyType.Wrap(coreCurrency);
				AddCurrency(wrapped);
				return wrapped;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Tells all the currencies to bind to the specified container.
	/// </summary>
	/// <param name="a_container">The container to look for stats in.</param>
	public void SetStatContainer(StatsContainer a_container)
	{
		foreach (EverCurrencyType currency in m_currencies)
		{
			currency.SetStatContainer(a_container);
		}
		// Kept so that currencies added later through AddCurrency bind to the same container.
		m_statsContainer = a_container;
	}
	
	public bool StatContainerBound()
	{
		return m_statsContainer != null;
	}

	/// <summary>
	/// All currencies will try to hookup to their related core currency.
	/// </summary>
	public void HookupCoreCurrencies()
	{	
		// Each currency fetches its core currency before any defaults are reset.
		foreach (EverCurrencyType currency in m_currencies)
		{
			currency.HookupCoreCurrency();
		}

		//We need to set the currency to default, server is empty
		if (LoginManager.NeedToSetCurrencyToDefault)
		{
			Accounting.Exchange.GetCurrency(GameClient.Instance.Gems.m_currencyID).SetToDefault();
			Accounting.Exchange.GetCurrency(GameClient.Instance.Essence.m_currencyID).SetToDefault();
			Accounting.Exchange.GetCurrency(GameClient.Instance.SkillPoints.m_currencyID).SetToDefault();
			
			Accounting.Exchange.GetCurrency("KI-EVER-RESOURCE-2").SetToDefault();
			Accounting.Exchange.GetCurrency("KI-EVER-RESOURCE-3").SetToDefault();
			Accounting.Exchange.GetCurrency("KI-EVER-RESOURCE-4").SetToDefault();
			Accounting.Exchange.GetCurrency("KI-EVER-RESOURCE-5").SetToDefault();
			Accounting.Exchange.GetCurrency("KI-EVER-RESOURCE-6").SetToDefault();
			Accounting.Exchange.GetCurrency("KI-EVER-RESOURCE-7").SetToDefault();
			Accounting.Exchange.GetCurrency("KI-EVER-RESOURCE-8").SetToDefault();
			Accounting.Exchange.GetCurrency("KI-EVER-RESOURCE-9").SetToDefault();
		}
		// From here on, GetCurrency may wrap exchange currencies and AddCurrency hooks up new
		// ones.
		m_coreCurrenciesActive = true;
	}
	
	/// <summary>
	/// Unhook any core currency listeners on our currencies.
	/// </summary>
	public void CleanupCoreCurrencies()
	{
		foreach (EverCurrencyType currency in m_currencies)
		{
			currency.CleanupCoreCurrency();
		}
		// After this, unknown IDs return null instead of being wrapped.
		m_coreCurrenciesActive = false;
	}
	
	/// <summary>
	/// Creates a currency stub formatted for debuging with a possible preselected tag for easy removal later.
	/// </summary>
	/// <param name="a_tag">A string to make this currency stub easy to find in modification html.  
	/// Not required to be unique but should be human readable and formatted like a tag.</param>
	/// <returns>A currency type that wraps a stub currency whose base value is decided by the type's settings.</returns>
	public EverCurrencyType CreateStubCurrency(string a_tag)
	{
		EverCurrencyType currency = EverCurrencyType.CreateStub(a_tag);
		AddCurrency(currency);
		return currency;
	}
	
	/// <summary>
	/// Load all the currencies out of the prefabs.
	/// </summary>
	private void Load()
	{
		// LoadAll gives an empty array when the folder has none, which leaves an empty but
		// non-null list.
		EverCurrencyType[] currencies = UnityEngine.Resources.LoadAll<EverCurrencyType>(EverCurrencyType.DIR);
		// A fresh list, so each load replaces any earlier entries.
		m_currencies = new List<EverCurrencyType>();
		foreach (EverCurrencyType currency in currencies)
		{
			AddCurrency(currency);
		}
	}
	
	/// <summary>
	/// Add a currency to the list.
	/// </summary>
	/// <param name="a_currency">The currency to add.</param>
	private void AddCurrency(EverCurrencyType a_currency)
	{
		// Binding runs before hookup. A stat-ledger source syncs only once it has both a stat and
		// a core currency, whichever arrives last.
		m_currencies.Add(a_currency);
		
		// If the binding is currently active, run it on the new currency.
		if (m_statsContainer != null)
		{
			a_currency.SetStatContainer(m_statsContainer);
		}
		
		if (m_coreCurrenciesActive)
		{
			a_currency.HookupCoreCurrency();
		}
	}
}
