/*
 * Keeps stats keyed by name and lets one table be merged into another. When a stat replaces one
 * with the same name, it takes over the old stat's observers and persistence store, and the old
 * stat is detached.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatsTable
{
    private Dictionary<string, Stat> stats = new Dictionary<string, Stat>();

    public Dictionary<string, Stat>.ValueCollection AllStats
    {
        get { return stats.Values; }
    }

    public void MergeWith(StatsTable other)
    {
        // Stats from the other table are inserted as the same objects, not copies. Observer
        // refreshes wait for the second pass, so each refresh runs after all of the other table's
        // stats are in this table.
        foreach (Stat s in other.AllStats)
        {
            AddStat(s, false);
        }

        foreach (Stat s in other.AllStats)
        {
            Stat.RefreshObservers(s, this);
        }
    }

    public Stat GetStat(string n)
    {
        Stat s = null;
        // A missing name yields null; the generic form also yields null when the stat's value type
        // differs.
        stats.TryGetValue(n, out s);
        return s;
    }

    public Stat<T> GetStat<T>(string n)
    {
        return GetStat(n) as Stat<T>;
    }

    public Stat TryGetStat(string n)
    {
        if (stats.ContainsKey(n))
        {
            return GetStat(n);
        }

        return null;
    }

    public Stat<T> TryGetStat<T>(string n)
    {
        Stat s = TryGetStat(n);
        if (s != null && s is Stat<T>) {
            return s as Stat<T>;
        }

        return null;
    }

    public void AddStat(Stat s, bool refresh = true)
    {
        if (stats.ContainsKey(s.Name))
        {
            Stat o = stats[s.Name];

            // The replacement takes the old stat's observers and store first; only then does the
            // old stat stop observing and get unbound from persistence.
            s.AddObserversFrom(o);
            o.StopObserving();
            s.BindToPersist(o.GetStore());
            o.BindToPersist(null);

            stats[s.Name] = s;

            if (refresh)
            {
                Stat.RefreshObservers(s, this);
            }
        }
        else
        {
            stats[s.Name] = s;
        }
    }

    public void RemoveStat(string n)
    {
        stats.Remove(n);
    }

    /// <summary>
    /// Adds v to the stat of that name with the matching value type.
    /// </summary>
    internal void ModifyStat(string n, BigFloat v)
    {
        Stat<BigFloat> s = GetStat<BigFloat>(n);
        s.Add(v);
    }

    internal void ModifyStat(string n, BigInteger v)
    {
        Stat<BigInteger> s = GetStat<BigInteger>(n);
        s.Add(v);
    }

    internal void ModifyStat(string n, double v)
    {
        Stat<double> s = GetStat<double>(n);
        s.Add(v);
    }

    internal void ModifyStat(string n, long v)
    {
        Stat<long> s = GetStat<long>(n);
        s.Add(v);
    }
}
