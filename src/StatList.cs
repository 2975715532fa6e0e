/*
 * Makes a stat whose value is the sum of its member stats. The list observes each member, so
 * whenever a member is marked dirty, OnDirty adds the members up again and assigns the total. Add,
 * Subtract and Set are passed on to the first member, and a change there flows back through
 * observation. Isolate builds a smaller copy of the list for a set of variable names: members that
 * depend on none of those names are folded into constant stats.
 */
using System;
using System.Collections.Generic;

using StatMath;

public class StatList<T> : Stat<T> {
    /// <summary>
    /// Members in order. Index 0 receives forwarded writes, and Isolate relies on this order when
    /// it groups constants.
    /// </summary>
    private List<Stat<T>> m_counters = new List<Stat<T>>();

    public StatList(string n, params Stat<T>[] c) : base(n) {
        m_counters.AddRange(c);
        foreach(Stat<T> stat in m_counters) {
            stat.AddObserver(this);
        }
        OnDirty();
    }

    protected override void OnDirty() {
        // Starts from a fresh default instance of T, which is 0 for long. For example, members
        // with values 2 and 5 give 7.
        T val = (T)Activator.CreateInstance(typeof(T));
        for (int i = 0; i < m_counters.Count; i++) {
            val = (T)StatOperation.Perform<T>(Operator.Addition, val, m_counters[i].Value);
        }
        Value = val;
        base.OnDirty();
        // Cleared after base.OnDirty has notified, so the list ends clean and the next member
        // change marks it dirty again.
        Dirty = false;
    }

    public override void Add(T a_v) {
        // With no members, m_counters[0] throws instead of adding.
        m_counters[0].Add(a_v);
    }

    public override void Subtract(T a_v) {
        m_counters[0].Subtract(a_v);
    }

    public override void Set(T a_v) {
        m_counters[0].Set(a_v);
    }

    public override void StopObserving() {
        foreach (Stat<T> stat in m_counters) {
            stat.RemoveObserver(this);
        }
    }

    /// <summary>
    /// Swaps each member for the table's stat with the same name, then marks the list Dirty so the
    /// sum is taken from the new members.
    /// </summary>
    public override void RefreshDependents(StatsTable table) {
        for (int i = 0; i < m_counters.Count; i++) {
            m_counters[i] = table.GetStat<T>(m_counters[i].Name);
        }
        Dirty = true;
    }

    public virtual void AddStat(Stat<T> stat) {
        m_counters.Add(stat);
        stat.AddObserver(this);
        Dirty = true;
    }

    public virtual void RemoveStat(Stat<T> a_stat) {
        a_stat.RemoveObserver(this);
        m_counters.Remove(a_stat);
        Dirty = true;
    }

    public virtual void RemoveStat(string n) {
        // Every member with that name is taken out, not only the first, and each one stops being
        // observed.
        List<Stat<T>> toRemove = m_counters.FindAll(a_entry => a_entry.Name == n);
        m_counters.RemoveAll(a_entry => a_entry.Name == n);
        foreach (Stat<T> stat in toRemove) {
            stat.RemoveObserver(this);
        }
        Dirty = true;
    }

    /// <summary>
    /// Walks the members in order. A run of members that don't depend on a_variables is summed into
    /// one "_baked_N" constant, where N is the number of pieces made so far. A dependent member is
    /// isolated on its own. For example, with members a=1, x, b=2, c=3 and variables [x], the
    /// pieces are Name_baked_0=1, the isolated x, and Name_baked_2=5.
    /// </summary>
    public override Stat Isolate(List<string> a_variables, StatsTable table) {
        Stat<T> isolatedStat = table.TryGetStat<T>(Name);
        if (isolatedStat != null) { return isolatedStat; }

        List<Stat<T>> searchableStats = new List<Stat<T>>();
        bool constantBuild = false;
        T value = (T)Activator.CreateInstance(typeof(T));
        for (int i = 0; i < m_counters.Count; i++) {
            Stat<T> counter = m_counters[i];
            if (a_variables.Contains(counter.Name) || counter.DependsOn(a_variables)) {
                if (constantBuild) {
                    searchableStats.Add(new Stat<T>(Name + "_baked_" + searchableStats.Count, value));
                    value = (T)Activator.CreateInstance(typeof(T));
                    constantBuild = false;
                }
                searchableStats.Add(counter.Isolate(a_variables, table) as Stat<T>);
            } else {
                constantBuild = true;
                value = (T)StatOperation.Perform<T>(Operator.Addition, value, counter.Value);
            }
        }
        if (constantBuild) { searchableStats.Add(new Stat<T>(Name + "_baked_" + searchableStats.Count, value)); }

        // Every member ends up in some piece, so the count is zero only when the list has no
        // members. The result is then a plain stat holding the default value.
        if (searchableStats.Count == 0) {
            isolatedStat = new Stat<T>(Name, value);
        } else if (searchableStats.Count == 1) {
            // With a single piece, the result is a list of that one piece, so it keeps following
            // that piece.
            isolatedStat = new StatList<T>(Name, searchableStats[0]);
        } else {
            isolatedStat = new StatList<T>(Name, searchableStats.ToArray());
        }
        table.AddStat(isolatedStat, true);
        return isolatedStat;
    }

    /// <summary>
    /// Recursive: a member counts as dependent if its own name is listed or if anything beneath it
    /// is.
    /// </summary>
    public override bool DependsOn(List<string> a_variables) {
        foreach (Stat counter in m_counters) {
            if (a_variables.Contains(counter.Name) || counter.DependsOn(a_variables)) { return true; }
        }
        return false;
    }
}
