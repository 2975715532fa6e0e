using System;
using Platform.Logging;

/// <summary>
/// This file contains the definition and interface to a currency prefab.
/// Allowing the setup of virtual currencies and different sources of their base value.
/// </summary>
[Serializable]
public class EverCurrencyType : UnityEngine.ScriptableObject
{
	public const string SUBSYSTEM = "EverCurrency"; /// The SUBSYSTEM this should log as.
	/// <summary>
	///  The folder path within the game's resources containing EverCurrencyTypes.
	/// </summary>
	public static string DIR = "Currencies";
	
	public string m_currencyID; /// The core currency ID to use when tracking balance.
	public string m_tag; /// A tag to allow EverCurrencyManager.Get* functions to easily find stubs by a specified key.  Used when this currency is not a core currency.
	public string m_statName; /// The name of the stat to allow stats to be a source for this currency.
	public bool m_writeToLedger; /// Flag to track whether or not changes in this value should be sent to the core currency sub system.
	public CommonDisplayData m_displayData; /// Common details of this currency.
	public ClickerEvents m_addEvent = ClickerEvents.EVENT_NONE; /// Optional event fired when this currency is increased.
	public ClickerEvents m_spendEvent = ClickerEvents.EVENT_NONE; /// Optional event fired when this currency is spend.
	public ClickerTutorialEvents m_addTutorialEvent = ClickerTutorialEvents.TUTORIAL_EVENT_NONE; /// Optional tutorial event fired when this currency is increased.
	private EverCurrencySource m_value;
	private StatsContainer m_statContainer;
	private bool m_coreCurrenciesActive;
	
	/// <summary>
	/// Returns a new EverCurrencyType wrapper around the specified core currency.
	/// </summary>
	/// <param name="a_coreCurrency">The Accounting.Currency to hide.</param>
	/// <returns>A new EverCurrencyType configured for the passed in currency.</returns>
	public static EverCurrencyType Wrap(Accounting.Currency a_coreCurrency)
	{
		// Ledger writing with no stat name, so Init picks EverCurrencyLedger for this wrapper.
		EverCurrencyType wrapped = EverCurrencyType.CreateInstance<EverCurrencyType>();
		wrapped.m_currencyID = a_coreCurrency.ID;
		wrapped.m_writeToLedger = true;
		wrapped.m_displayData = new CommonDisplayData();
		wrapped.m_displayData.m_name = a_coreCurrency.Name;
		wrapped.Init();
		return wrapped;
	}
	
	/// <summary>
	/// Creates a new stub type for use by the EverCurrencyManger when requesting a currency that isn't defined.
	/// </summary>
	/// <param name="a_tag">A string tag to set with this stub type.</param>
	/// <returns>A new EverCurrencyType configured as a stub.</returns>
	public static EverCurrencyType CreateStub(string a_tag)
	{
		EverCurrencyType currency = EverCurrencyType.CreateInstance<EverCurrencyType>();
		currency.m_tag = a_tag;
		// The tag doubles as the ID, so IsCurrency matches the stub by either field.
		currency.m_currencyID = a_tag;
		currency.m_displayData = new CommonDisplayData();
		currency.m_displayData.m_name = "Stub Currency " + a_tag;
		currency.m_displayData.m_description = "Placeholder currency type";
		currency.MakeStub();
		return currency;
	}

	/// <summary>
	/// Checks if this currency has the passed in currency ID or tag.
	/// </summary>
	/// <param name="a_id">CurrencyID/tag to check for.</param>
	/// <returns>TRUE if this currency has the specified CID or tag.</returns>
	public bool IsCurrency(string a_id)
	{
		// Null or empty IDs never match, even against a currency whose own ID and tag are empty.
		if (string.IsNullOrEmpty(a_id))
		{
			return false;
		}
		
		if (!string.IsNullOrEmpty(m_currencyID) && m_currencyID == a_id)
		{
			return true;
		}
		if (!string.IsNullOrEmpty(m_tag) && m_tag == a_id)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Makes the current base wrapper type a Stub, retaining the current value.
	/// </summary>
	public void MakeStub()
	{
		// MakeStub keeps the current balance, e.g. a source at 250 becomes a stub starting at 250.
		if (m_value == null)
		{
			SetSource(new EverCurrencyStub());
		}
		else
		{
			SetSource(new EverCurrencyStub(m_value.Get()));
		}
	}
	
	/// <summary>
	/// Sets the stat container to look for the stats stated by this type's stat name.
	/// </summary>
	/// <param name="a_container">The container to look in.</param>
	public void SetStatContainer(StatsContainer a_container)
	{
		// Init runs first, binding any new source to the previous container. The source is then
		// rebound to the one passed in.
		Init();
		m_statContainer = a_container;
		if (m_value != null)
		{
			m_value.SetStatContainer(a_container);
		}
	}
	
	/// <summary>
	/// Tells the current source to try to hookup to the core currency.
	/// </summary>
	public void HookupCoreCurrency()
	{
		Init();
		// Init runs before the flag is set, so SetSource does not hook a freshly built source. The
		// call below then hooks it exactly once.
		m_coreCurrenciesActive = true;
		if (m_value != null)
		{
			m_value.HookupCoreCurrency();
		}
	}
	
	/// <summary>
	/// Tell the current source to lose access to the core currency.
	/// </summary>
	public void CleanupCoreCurrency()
	{
		if (m_value != null)
		{
			m_value.CleanupCoreCurrency();
		}
		m_coreCurrenciesActive = false;
	}
	
	/// <summary>
	/// Gets the current value of this type.
	/// </summary>
	/// <returns>The current value of the source.</returns>
	public BigInteger Get()
	{
		Init();
		return m_value.Get();
	}
	
	/// <summary>
	/// Sets the current value of this type withouth firing any events.
	/// </summary>
	/// <param name="a_value">The new value to use.</param>
	/// <returns>True if the value could be set.</returns>
	public bool Set(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		Init();
		return m_value.Set(a_value, a_purchaseInfo);
	}
	
	/// <summary>
	/// Increases the value of this type.
	/// </summary>
	/// <param name="a_value">The amount to increase the value by.  This must be a positive non zero number.</param>
	/// <returns>True if the value could be increased.</returns>
	public bool Add(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		// Negative amounts are refused here. A zero amount passes, reaches the source and still
		// fires the events.
		if (a_value < 0)
		{
			return false;
		}
		Init();
		
		if (!m_value.Add(a_value, a_purchaseInfo))
		{
			return false;
		}
		
		// The add event fires only after the source has accepted the change, and it carries the
		// amount requested.
		if (m_addEvent != ClickerEvents.EVENT_NONE)
		{
			EventParticipant participant = new EventParticipant();
			participant.AddData(
				new BigIntegerData()
				{
					m_bigInteger = a_value
				});
			GameClient.Instance.ClientEventManager.NotifyEvent(m_addEvent, participant);
		}
		
		if (m_addTutorialEvent != ClickerTutorialEvents.TUTORIAL_EVENT_NONE)
		{
			EverClickerTutorialManager.Instance.PostTrigger(new EventParticipant(), m_addTutorialEvent);
		}
		return true;
	}

	/// <summary>
	/// Determines whether or not this currency could pay the passed in cost.
	/// </summary>
	/// <param name="a_cost">The cost in question.</param>
	/// <returns>TRUE if the cost is not negative and the source can afford it.</returns>
	public bool CanAfford(BigInteger a_cost)
	{
		// Negative costs are refused here, because the stub and stat sources would report any
		// negative cost as affordable.
		if (a_cost < 0)
		{
			return false;
		}
		
		Init();
		return m_value.CanAfford(a_cost);
	}

	/// <summary>
	/// Reduces the value of this type.
	/// </summary>
	/// <param name="a_value">The amount to reduce the vlaue by.  This must be a positive non zero number.</param>
	/// <returns>True if the value could be reduced.</returns>
	public bool Spend(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		if (a_value < 0)
		{
			Logger.LogStatus(SUBSYSTEM, "Spend - value < 0 returning");
			return false;
		}
		// A zero spend succeeds without touching the source and without firing the spend event.
		if (a_value == 0)
		{
			Logger.LogStatus(SUBSYSTEM, "Spend - value is 0 returning");
			return true;
		}
		Init();
		
		if (!m_value.Spend(a_value, a_purchaseInfo))
		{
			Logger.LogStatus(SUBSYSTEM, "Spend - m_value.Spend failed");
			return false;
		}
		
		if (m_spendEvent != ClickerEvents.EVENT_NONE)
		{
			EventParticipant participant = new EventParticipant();
			participant.AddData(
				new BigIntegerData()
				{
					m_bigInteger = a_value
				});
			GameClient.Instance.ClientEventManager.NotifyEvent(m_spendEvent, participant);
		}
		return true;
	}
	
	/// <summary>
	/// Makes sure the current source is initialized.
	/// </summary>
	private void Init()
	{
		// The source is built lazily, once. Changing the settings afterwards has no effect until
		// SetSource or MakeStub replaces it.
		if (m_value != null)
		{
			return;
		}
		// The source is chosen from the settings. A stat name with ledger writing and an ID gives
		// EverCurrencyStatLedger. A stat name alone gives EverCurrencyStat. Ledger writing with an
		// ID but no stat gives EverCurrencyLedger. Anything else gives a zero-valued stub.
		if (!string.IsNullOrEmpty(m_statName))
		{
			Logger.LogStatus(SUBSYSTEM, "Init - calling SetSource " + m_statName);
			if (m_writeToLedger && !string.IsNullOrEmpty(m_currencyID))
			{
				SetSource(new EverCurrencyStatLedger(m_statName, m_currencyID));
			}
			else
			{
				SetSource(new EverCurrencyStat(m_statName));
			}
		}
		else if (m_writeToLedger && !string.IsNullOrEmpty(m_currencyID))
		{
			Logger.LogStatus(SUBSYSTEM, "Init - calling SetSource " + m_currencyID);
			SetSource(new EverCurrencyLedger(m_currencyID));
		}
		else
		{
			SetSource(new EverCurrencyStub());
		}
	}
	
	/// <summary>
	/// Removes the current source if it exists.
	/// </summary>
	private void RemoveSource()
	{
		if (m_value == null)
		{
			return;
		}
		
		// The old source is unhooked and unbound before being dropped, so its event handlers stop
		// firing.
		if (m_coreCurrenciesActive)
		{
			m_value.CleanupCoreCurrency();
		}

		if (m_statContainer != null)
		{
			m_value.SetStatContainer(null);
		}
		
		m_value = null;
	}
	
	/// <summary>
	/// Removes any existing source and replaces it with a new one.
	/// </summary>
	/// <param name="a_source">The new source to use.</param>
	private void SetSource(EverCurrencySource a_source)
	{
		if (m_value != null)
		{
			RemoveSource();
		}
		
		m_value = a_source;

		// A new source picks up whatever binding and hookup state this type already has, in
		// container-then-core order.
		if (m_statContainer != null)
		{
			m_value.SetStatContainer(m_statContainer);
		}
		
		if (m_coreCurrenciesActive)
		{
			m_value.HookupCoreCurrency();
		}
	}
}
