/*
 * Keeps a typed handle on one named stat of type TStat and re-points it at the matching stat in a
 * StatsContainer's table each time that container builds a table. SetStatsContainer attaches to
 * the container's OnTableCreated event. On each new table, OnTableCreated looks the stat up by
 * name and type. On a missing or mistyped stat it logs an error and falls back to a fresh default
 * stat. It moves the old stat's value-change listeners onto whichever stat it installs. Reads,
 * writes, equality and ordering all go through the current m_stat, with values compared by
 * Comparer<TStat>.Default.
 */
using System;
using System.Collections.Generic;
using Platform.Logging;

public class StatWrapper<TStat> : StatWrapper 
    where TStat : new()
{
   	public const string SUBSYSTEM = "StatWrap";

    StatsContainer	m_container		= null;
    Stat<TStat>		m_stat			= null;
    string			m_statName	; 

    public StatWrapper(string a_statName)
    {
        m_statName	= a_statName;
        m_stat		= new Stat<TStat>(m_statName, new TStat());
    }

    /// <summary>
    /// Binds immediately and then subscribes, in that order: reading m_container.Table may build
    /// the table and raise OnTableCreated, and because this handler is not yet subscribed it runs
    /// once, by the explicit call, not twice. Passing null detaches and replaces the stat with a
    /// new default one that carries no listeners from the old stat.
    /// </summary>
    public void SetStatsContainer(StatsContainer a_container)
    {
        if (m_container != null)
        {
            m_container.OnTableCreated -= OnTableCreated;
        }

        m_container = a_container;

        if (m_container != null)
        {
            OnTableCreated(m_container, m_container.Table);
            m_container.OnTableCreated += OnTableCreated;
        }
        else
        {
            m_stat	= new Stat<TStat>(m_statName, new TStat());
        }
    }

    public Stat<TStat> Stat
    {
        get { return m_stat; }
    }

    public TStat Value
    {
        get { return Get(); }
    }

    public TStat Get()
    {
        return m_stat.Value;
    }

    public void Add(TStat a_val)
    {
        m_stat.Add(a_val);
    }

    public void Subtract(TStat a_val)
    {
        m_stat.Subtract(a_val);
    }

    public void Set(TStat a_val)
    {
        m_stat.Set(a_val);
    }

    public override string ToString()
    {
        return m_stat.ToString();
    }

    public override string ToDebugString()
    {
        return string.Format("[{0}] {1}", m_statName, m_stat);
    }

    /// <summary>
    /// Equal means both are wrappers of the same TStat whose current values compare as 0. This
    /// requires TStat to be comparable, since Comparer&lt;TStat&gt;.Default throws when it is
    /// neither IComparable&lt;TStat&gt; nor IComparable.
    /// </summary>
    public override bool Equals(object a_obj)
    {
       	StatWrapper<TStat> wrappedStat = (a_obj as StatWrapper<TStat>);
      	if (wrappedStat == null)
       	{
       		return false;
       	}

       	return (Comparer<TStat>.Default.Compare(Value, wrappedStat.Value) == 0);
    }

    /// <summary>
    /// Hashes the stat's string form, so the hash changes whenever the value changes.
    /// </summary>
    public override int GetHashCode()
    {
       	return ToString().GetHashCode();
    }

    void OnTableCreated(StatsContainer a_container, StatsTable a_table)
    { 
        // Copies the old stat's listeners before m_stat is replaced, because once m_stat points at
        // the table's stat the old delegate is no longer reachable from here.
        Stat<TStat> previousStat = m_stat;
        Action<TStat, TStat> changeEvent = null;
        if (m_stat.OnStatValueChangedEvent != null)
        {
            changeEvent = (m_stat.OnStatValueChangedEvent.Clone() as Action<TStat, TStat>);
        }

        m_stat = a_table.TryGetStat<TStat>(m_statName);
        if (m_stat == null)
        {
            string name = a_container.name;

            Stat baseStat   = a_table.TryGetStat(m_statName);
            if (baseStat == null)
            {
                Logger.LogError(SUBSYSTEM, name + " does not have a stat with the name " + m_statName);
            }
            else
            {
                Type type = baseStat.GetType();

                Type[] genericArgs = type.GetGenericArguments();

                if (type.IsGenericType && genericArgs.Length == 1)
                {
                    Logger.LogError(SUBSYSTEM, name + " has a stat with the name " + m_statName + 
                        " of type " + genericArgs[0].Name + " but code requested type " + typeof(TStat).Name);
                }
                else
                {
                    Logger.LogError(SUBSYSTEM, name + " has a stat with the name " + m_statName + 
                        " of type " + type + " but code requested type " + typeof(TStat).Name);
               }
            }

            m_stat	= new Stat<TStat>(m_statName, new TStat());
        }

        // Reattaches the copied listeners alongside whatever delegate the table's stat
        // already had.
        if (!object.ReferenceEquals(m_stat, previousStat))
        {
            // changeEvent is null when the old stat had no listeners, and adding null to a
            // delegate leaves it unchanged.
            m_stat.OnStatValueChangedEvent += changeEvent;
        }
    }
   	
    /// <summary>
    /// A null wrapper converts to new TStat(), for example 0 when TStat is long, instead of
    /// throwing.
    /// </summary>
    public static implicit operator TStat(StatWrapper<TStat> a_stat)
    {
        if (object.ReferenceEquals(a_stat, null))
        {
            return new TStat();
        }
        else
        {
            return a_stat.Get();
        }
    }

   	/// <summary>
   	/// Reference equality covers both-null and same-instance; exactly one null gives false;
   	/// otherwise values are compared through Equals.
   	/// </summary>
   	public static bool operator ==(StatWrapper<TStat> a_left, StatWrapper<TStat> a_right)
   	{
   	    if (object.ReferenceEquals(a_left, a_right))
       	{
        	return true;
        }

       	if (object.ReferenceEquals(a_left, null))
        {
            return false;
        }

       	if (object.ReferenceEquals(a_right, null))
      	{
            return false;
        }

       	return (a_left.Equals(a_right));
   	}

   	public static bool operator !=(StatWrapper<TStat> a_left, StatWrapper<TStat> a_right)
   	{
   	    return !(a_left == a_right);
   	}

    /// <summary>
    /// These ordering operators read .Value on both operands without null checks, so either side
    /// being null throws NullReferenceException.
    /// </summary>
    public static bool operator <(StatWrapper<TStat> a_left, StatWrapper<TStat> a_right)
    {
        return Comparer<TStat>.Default.Compare(a_left.Value, a_right.Value) < 0;
    }

    public static bool operator <=(StatWrapper<TStat> a_left, StatWrapper<TStat> a_right)
    {
        return Comparer<TStat>.Default.Compare(a_left.Value, a_right.Value) <= 0;
    }

    public static bool operator >(StatWrapper<TStat> a_left, StatWrapper<TStat> a_right)
    {
        return Comparer<TStat>.Default.Compare(a_left.Value, a_right.Value) > 0;
    }

    public static bool operator >=(StatWrapper<TStat> a_left, StatWrapper<TStat> a_right)
    {
        return Comparer<TStat>.Default.Compare(a_left.Value, a_right.Value) >= 0;
    }
}
