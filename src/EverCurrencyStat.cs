using Platform.Logging;

/// <summary>
/// An EverCurrencySourece that attaches to a stat container and wraps a specified stat.
/// </summary>
public class EverCurrencyStat : EverCurrencySource
{
	protected string m_statName;
	protected Stat<BigInteger> m_stat;
	protected StatsContainer m_container;
	
	/// <summary>
	/// Creates a new stat wrapper.
	/// </summary>
	/// <param name="a_statName">The name of the big integer stat to wrap.</param>
	public EverCurrencyStat(string a_statName)
	{
		m_statName = a_statName;
	}

	/// <summary>
	/// Sets the container to look for the specified stat inside.  
	/// This will also callback immediately if the table is valid at the time of binding.
	/// </summary>
	/// <param name="a_container">The container to look for stats in.</param>
	public override void SetStatContainer(StatsContainer a_container)
	{
		// Unsubscribes from the old container so a rebind does not leave duplicate callbacks.
		if (m_container != null)
		{
			m_container.OnTableCreated -= OnTableCreated;
		}
		m_container = a_container;
		if (m_container != null)
		{
			StatsTable table = m_container.Table;
			// Reads any table that already exists now, since the event only reports tables created
			// later.
			OnTableCreated(m_container, table);
			m_container.OnTableCreated += OnTableCreated;
		}
		else
		{
			// With no container the stat is dropped, so Get returns zero and changes return false.
			m_stat = null;
		}
	}
	
	/// <summary>
	/// Gets this source's current value.
	/// </summary>
	/// <returns>The current value of the wrapped stat.</returns>
	public override BigInteger Get()
	{
		if (m_stat == null)
		{
			return BigInteger.CreateWithValueZero;
		}
		return m_stat.Value;
	}
	
	/// <summary>
	/// Sets this source's value to the one specified.
	/// </summary>
	/// <param name="a_value">The new value for the stat.</param>
	/// <returns>True if the stat's value could be successfully set.</returns>
	public override bool Set(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		if (m_stat == null)
		{
			return false;
		}
		m_stat.Set(a_value);
		CheckBounds();
		return true;
	}
	
	/// <summary>
	/// Adds the specified amount to this wrapper's stat.
	/// </summary>
	/// <param name="a_value">The value to add. Must be positive.</param>
	/// <returns>True if the stat's value could be successfully updated.</returns>
	public override bool Add(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		if (m_stat == null)
		{
			return false;
		}
		m_stat.Add(a_value);
		CheckBounds();
		return true;
	}
	
	/// <summary>
	/// Subtracts the specified amount from this wrapper's stat if it would produce a postive value.
	/// </summary>
	/// <param name="a_value">The value to subtract. Must be positive.</param>
	/// <returns>True if the stat's value could be successfully updated.</returns>
	public override bool Spend(BigInteger a_value, Accounting.PurchaseInfo a_purchaseInfo)
	{
		if (m_stat == null)
		{
			Logger.LogStatus("EverCurrencyStat", "Spend - stat is null returning");
			return false;
		}
		// Refuses overdrafts, so a stat at 10 can spend 10 but not 11.
		if (a_value > m_stat.Value)
		{
			Logger.LogStatus("EverCurrencyStat", "Spend - value > m_stat.Value returning");
			return false;
		}
		m_stat.Subtract(a_value);
		CheckBounds();
		return true;
	}

	/// <summary>
	/// Determines whether this wrapper currently has enough value to pay the specified cost.
	/// </summary>
	/// <param name="a_cost">The cost in question.</param>
	/// <returns>True if this wrapper can afford the cost.</returns>
	public override bool CanAfford(BigInteger a_cost)
	{
		if (m_stat == null)
		{
			return false;
		}
		
		return a_cost <= m_stat.Value;
	}
	
	/// <summary>
	/// Does nothing here. Subclasses override it to clamp after each change.
	/// </summary>
	protected virtual void CheckBounds(){}
	
	/// <summary>
	/// Callback when the container has created a table.
	/// </summary>
	/// <param name="a_container">The container that owns the table.</param>
	/// <param name="a_table">The table that was created.</param>
	protected virtual void OnTableCreated(StatsContainer a_container, StatsTable a_table)
	{
		// This is null when the table lacks the stat. The wrapper then reports zero and refuses
		// changes.
		m_stat = a_table.TryGetStat<BigInteger>(m_statName);
	}
}
