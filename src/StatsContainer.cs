/*
 * Builds a StatsTable of Stat objects from the serialized StatDescription list and links the
 * flagged stats to a PersistedKeyValueStore found or created under PersistID. Table access builds
 * lazily, and LoadFromPersistence builds explicitly. Every table build or reload raises
 * OnTableCreated so listeners can re-resolve their stats. CreateStatsTable builds in passes:
 * formula, list and text stats whose dependencies are still pending are retried in later passes.
 * Unbinding writes the store out and detaches every stat, and it runs before any rebuild, on
 * ResetStatsTable and whenever PersistID changes. Binding happens lazily on the next load or
 * write.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class StatsContainer : TemplateObject
{
    public const string SUBSYSTEM = "STATS";

    public delegate void TableChangeHandler(StatsContainer a_container, StatsTable a_table);
    /// <summary>
    /// Raised after the table is built through Table or LoadFromPersistence, with the container and
    /// its new table; Clone builds its table without raising it.
    /// </summary>
    public event TableChangeHandler OnTableCreated = null;

    /// <summary>
    /// Source descriptions for the table. CreateStatsTable writes "0" into empty basic values here,
    /// so the list is changed by building.
    /// </summary>
    [SerializeField]
    List<StatDescription> m_stats = null;

    StatsTable              m_table = null;
    PersistedKeyValueStore  m_persistStore = null;
    string                  m_persistID = string.Empty;

    /// <summary>
    /// Returns empty for both null and empty IDs; an empty ID makes BindToPersist fail, so nothing
    /// is loaded or written.
    /// </summary>
    public string PersistID
    {
        get 
        { 
            if(string.IsNullOrEmpty(m_persistID))
                return string.Empty;
                           
            return m_persistID; 
        }
        set
        {
            // The old store, if any, is written out and dropped so that the next BindToPersist
            // looks up or creates the store under the new ID.
            m_persistID = value;

            UnbindFromPersist();
        }
    }

    /// <summary>
    /// Builds the table on first read and raises OnTableCreated only for that first build; later
    /// reads return the same table until ResetStatsTable clears it.
    /// </summary>
    public StatsTable Table
    {
        get 
        { 
            if (m_table == null)
            {
                CreateStatsTable(m_stats);

                if (OnTableCreated != null)
                {
                    OnTableCreated(this, m_table);
                }
            }
            return m_table; 
        }
    }

    /// <summary>
    /// Without merging, or when no table exists yet, the table is rebuilt from descriptions before
    /// loading. With merging and an existing table, the same Stat objects receive the persisted
    /// values. OnTableCreated is raised in both cases; in the merge case listeners find the same
    /// stat objects again. With a null description list the result is an empty table and nothing is
    /// loaded.
    /// </summary>
    public void LoadFromPersistence(bool a_bMergeWithCurrent = false, bool a_newGame = false)
    {
        if (!a_bMergeWithCurrent || m_table == null)
        {
            ResetStatsTable();
            CreateStatsTable(m_stats);
        }
        if (m_stats != null)
            LoadStatsFromPersistance(a_newGame);

        if (OnTableCreated != null)
        {
            OnTableCreated(this, m_table);
        }
    }

    /// <summary>
    /// Returns true at once if a store is already bound, without rebinding stats. This is enough
    /// because every rebuild unbinds first. Expects m_table and m_stats to be non-null, which its
    /// callers arrange.
    /// </summary>
    bool BindToPersist()
    {
        if (m_persistStore != null)
            return true;
        string persistID = PersistID;
        if (string.IsNullOrEmpty(persistID))
        {
            return false;
        }       
        
        // A store absent from the persistence manager is created and saved under this ID; an
        // existing one is fetched instead.
        if (Singleton<PersistenceManager>.Instance().HasObject<PersistedKeyValueStore>(persistID) == false)
        {
            m_persistStore = new PersistedKeyValueStore();
            m_persistStore.PersistID = persistID;
            Singleton<PersistenceManager>.Instance ().SaveObject<PersistedKeyValueStore> (m_persistStore,persistID);

        }
        else
        {
            m_persistStore = Singleton<PersistenceManager>.Instance().GetObject<PersistedKeyValueStore>(persistID, true);
        }       

        if (m_persistStore == null)
        {
            return false;
        }

        // Only stats flagged m_persist or m_NewGamePersist are bound. A flagged description with
        // no stat in the table is logged. That happens, for example, when its formula was invalid
        // and CreateStatsTable dropped it.
        foreach (StatDescription statDef in m_stats)
        {
            if (statDef != null)
            {
                if (statDef.m_persist ||  statDef.m_NewGamePersist)
                {
                    Stat stat = m_table.TryGetStat(statDef.m_name);
                    if (stat != null)
                    {
                        stat.BindToPersist(m_persistStore);
                    }
                    else
                    {
                        Platform.Logging.Logger.LogError(SUBSYSTEM, "Failed to find the stat "+statDef.m_name);
                    }
                }
            }
        }

        return true;
    }

    void UnbindFromPersist()
    {
        if (m_persistStore == null)
        {
            return;
        }

        // The store is flushed before the reference is dropped so pending values reach
        // persistence.
        m_persistStore.WriteToPersistence();
        m_persistStore = null;

        if (m_table != null)
        {
            foreach (Stat stat in m_table.AllStats)
            {
                stat.BindToPersist(null);
            }
        }
    }

    /// <summary>
    /// For a new game, a stat flagged m_persist but not m_NewGamePersist has its persisted value
    /// cleared instead of loaded. For example m_persist=true, m_NewGamePersist=false,
    /// a_newGame=true clears it, while m_NewGamePersist=true loads it in either case.
    /// </summary>
    bool LoadStatsFromPersistance(bool a_newGame)
    {
        if (!BindToPersist())
        {
            return false;
        }

        foreach (StatDescription statDef in m_stats)
        {
            if (statDef != null)
            {
                if (statDef.m_persist || statDef.m_NewGamePersist)
                {
                    Stat stat = m_table.TryGetStat(statDef.m_name);
                    if (stat != null)
                    {
                        if (a_newGame && statDef.m_NewGamePersist == false)
                        {
                            stat.ClearPersistValue();
                        }
                        else
                        {
                            stat.LoadFromPersist();
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Writes in reset mode, then does a full non-merging reload, so the table is rebuilt from
    /// descriptions and reloaded from the pruned store.
    /// </summary>
    public void ResetPersistence()
    {
        WriteToPersistence(true);

        LoadFromPersistence();
    }

    public void WriteToPersistence()
    {
        WriteToPersistence(false);
    }

    /// <summary>
    /// Only persisted stats enter the inner branch, so in a normal write persist is always true and
    /// each one is written. In reset mode m_resetPersist alone decides. For example m_persist=true
    /// with m_resetPersist=false is removed from the store. Returns without writing when there is
    /// no table, no descriptions or no bindable store.
    /// </summary>
    void WriteToPersistence(bool a_isReset)
    {
        if (m_stats == null || m_table == null)
        {
            return;
        }

        if (!BindToPersist())
        {
            return;
        }

        foreach (StatDescription statDef in m_stats)
        {
            Stat stat = m_table.GetStat(statDef.m_name);
            if (stat != null)
            {
                if (statDef.m_persist || statDef.m_NewGamePersist)
                {
                    bool persist = statDef.m_persist || statDef.m_NewGamePersist || statDef.m_resetPersist;
                    if (a_isReset)
                    {
                        persist = statDef.m_resetPersist;

                    }
                    if (persist)
                    {
                        stat.WriteToPersist();
                    }
                    else
                    {
                        stat.RemoveFromPersist();
                    }
                }
            }
        }
        // Flushes the store once after all stats have written their values to it.
        m_persistStore.WriteToPersistence();
    }

    /// <summary>
    /// The clone shares this container's description list, not a copy, and builds its own table at
    /// once. It has no PersistID, so it never binds to persistence until one is set.
    /// </summary>
    public StatsContainer Clone()
    {
        StatsContainer clone = CreateInstance<StatsContainer>();
        clone.m_stats = m_stats;
        clone.CreateStatsTable(clone.m_stats);
        return clone;
    }

    public void ResetStatsTable()
    {
        UnbindFromPersist();

        m_table = null;
    }

    /// <summary>
    /// Returns the first description with that name, or null when none matches.
    /// </summary>
    protected StatDescription FindStat(string a_name)
    {
        return m_stats.Find(a_entry => a_entry.m_name == a_name);
    }

    /// <summary>
    /// Each pass tries every remaining description. Stats whose dependency is still pending are
    /// collected in missingList and become the next pass's list. Stats that fail for any other
    /// reason (invalid formula, wrong dependency type, self-reference, unknown name) are neither
    /// added nor retried. Example: formula A depends on B and is listed first; pass 1 defers A and
    /// adds B, pass 2 builds A from the table, and pass 3 starts with an empty list, ending the
    /// loop.
    /// </summary>
    protected void CreateStatsTable(List<StatDescription> a_statsToAdd)
    {
        UnbindFromPersist();

        m_table = new StatsTable();

        if (a_statsToAdd == null)
        {
            return;
        }

        while (a_statsToAdd.Count > 0)
        {
            // for stats that flat out can't be added yet
            HashSet<StatDescription> missingList = new HashSet<StatDescription>();

            foreach (StatDescription stat in a_statsToAdd)
            {
                // An empty basic value becomes "0" and is written back into the description, so
                // the numeric parses below see a number.
                if (stat.TypeCategory == StatDescription.StatCategory.CategoryBasic)
                {
                    if (string.IsNullOrEmpty(stat.m_value))
                        stat.m_value = "0";
                }

                Stat newStat = null;
                switch (stat.m_type)
                {
                    case StatDescription.StatType.StatBigFloat:
                        {
                            BigFloat val;
                            // A failed parse is ignored and the stat is created with whatever val
                            // TryParse left.
                            BigFloat.TryParse(stat.m_value, out val);
                            newStat = new Stat<BigFloat>(stat.m_name, val);
                            break;
                        }
                    case StatDescription.StatType.StatSecureBigFloat:
                        {
                            BigFloat val;
                            BigFloat.TryParse(stat.m_value, out val);
                            newStat = new StatSecureBigFloat(stat.m_name, val);
                            break;
                        }
                    case StatDescription.StatType.StatBigFloatFormula:
                        {
                            bool allOK = true;
                            // Formula dependencies only have to exist in the table, whatever their
                            // type; the loop stops at the first unresolved one.
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                Stat dependent = GetDependent<Stat>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependent != null);
                            }
                            if (allOK)
                            {
                                newStat = GetStatFormula<BigFloat>(stat, m_table);
                            }
                            break;
                        }
                    case StatDescription.StatType.StatBigFloatList:
                        {
                            bool allOK = true;
                            // List dependencies must be exactly Stat<BigFloat>. A dependency of
                            // another stat type makes GetDependent return null and the list is
                            // dropped.
                            Stat<BigFloat>[] dependents = new Stat<BigFloat>[stat.NumDependents];
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                dependents[ii] = GetDependent<Stat<BigFloat>>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependents[ii] != null);
                            }
                            if (allOK)
                            {
                                newStat = new StatList<BigFloat>(stat.m_name, dependents);
                            }
                            break;
                        }
                    case StatDescription.StatType.StatBigInt:
                        {
                            BigInteger val;
                            BigInteger.TryParse(stat.m_value, out val);
                            newStat = new Stat<BigInteger>(stat.m_name, val);
                            break;
                        }
                    case StatDescription.StatType.StatSecureBigInt:
                        {
                            BigInteger val;
                            BigInteger.TryParse(stat.m_value, out val);
                            newStat = new StatSecureBigInteger(stat.m_name, val);
                            break;
                        }
                    case StatDescription.StatType.StatBigIntFormula:
                        {
                            bool allOK = true;
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                Stat dependent = GetDependent<Stat>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependent != null);
                            }
                            if (allOK)
                            {
                                newStat = GetStatFormula<BigInteger>(stat, m_table);
                            }
                            break;
                        }
                    case StatDescription.StatType.StatBigIntList:
                        {
                            bool allOK = true;
                            Stat<BigInteger>[] dependents = new Stat<BigInteger>[stat.NumDependents];
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                dependents[ii] = GetDependent<Stat<BigInteger>>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependents[ii] != null);
                            }
                            if (allOK)
                            {
                                newStat = new StatList<BigInteger>(stat.m_name, dependents);
                            }
                            break;
                        }
                    case StatDescription.StatType.StatFloat:
                        {
                            double val;
                            // Parsing uses the invariant culture with thousands separators
                            // allowed, so "1,234.5" gives 1234.5; an unparseable value gives 0.
                            double.TryParse(stat.m_value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val);
                            newStat = new Stat<double>(stat.m_name, val);
                            break;
                        }
                    case StatDescription.StatType.StatFloatFormula:
                        {
                            bool allOK = true;
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                Stat dependent = GetDependent<Stat>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependent != null);
                            }
                            if (allOK)
                            {
                                newStat = GetStatFormula<double>(stat, m_table);
                            }
                            break;
                        }
                    case StatDescription.StatType.StatFloatList:
                        {
                            bool allOK = true;
                            Stat<double>[] dependents = new Stat<double>[stat.NumDependents];
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                dependents[ii] = GetDependent<Stat<double>>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependents[ii] != null);
                            }
                            if (allOK)
                            {
                                newStat = new StatList<double>(stat.m_name, dependents);
                            }
                            break;
                        }
                    case StatDescription.StatType.StatInt:
                        {
                            long val;
                            // long.TryParse here uses the current culture and integer style, so
                            // "1,000" fails and the stat starts at 0.
                            long.TryParse(stat.m_value, out val);
                            newStat = new Stat<long>(stat.m_name, val);
                            break;
                        }
                    case StatDescription.StatType.StatIntOverridable:
                        {
                            long val;
                            long.TryParse(stat.m_value, out val);
                            newStat = new StatOverridable<long>(stat.m_name, val);
                            break;
                        }
                    case StatDescription.StatType.StatSecureInt:
                        {
                            long val;
                            long.TryParse(stat.m_value, out val);
                            newStat = new StatSecureLong(stat.m_name, val);
                            break;
                        }
                    case StatDescription.StatType.StatIntFormula:
                        {
                            bool allOK = true;
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                Stat dependent = GetDependent<Stat>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependent != null);
                            }
                            if (allOK)
                            {
                                newStat = GetStatFormula<long>(stat, m_table);
                            }
                            break;
                        }
                    case StatDescription.StatType.StatIntList:
                        {
                            bool allOK = true;
                            Stat<long>[] dependents = new Stat<long>[stat.NumDependents];
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                dependents[ii] = GetDependent<Stat<long>>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependents[ii] != null);
                            }
                            if (allOK)
                            {
                                newStat = new StatList<long>(stat.m_name, dependents);
                            }
                            break;
                        }
                    case StatDescription.StatType.StatText:
                        {
                            bool allOK = true;
                            // Text stats accept dependencies of any stat type and keep the
                            // description's value as their text.
                            Stat[] dependents = new Stat[stat.NumDependents];
                            for (int ii = 0; allOK && (ii < stat.NumDependents); ++ii)
                            {
                                dependents[ii] = GetDependent<Stat>(stat, ii, missingList, a_statsToAdd);

                                allOK = (dependents[ii] != null);
                            }
                            if (allOK)
                            {
                                newStat = new StatString(stat.m_name, stat.m_value, dependents);
                            }
                            break;
                        }
                }
                // A null newStat means the stat was deferred or rejected, so nothing is added in
                // this pass.
                if (newStat != null)
                {
                    m_table.AddStat(newStat, true);
                }
            }

            // Reassigning the local leaves m_stats untouched; only deferred descriptions are
            // retried.
            a_statsToAdd = missingList.ToList();
        }
    }

    /// <summary>
    /// An empty or non-numeric m_roundValue parses to 0. The formula is built against the table, so
    /// it can see stats already added in earlier passes. An invalid formula yields null and the
    /// stat is dropped.
    /// </summary>
    StatFormula<T> GetStatFormula<T>(StatDescription stat, StatsTable table)
    {
        long round;
        long.TryParse(stat.m_roundValue, out round);
        Formula f = new Formula(stat.m_value, typeof(T), stat.m_roundMode, round, table);
        if (f.Valid)
        {
            return new StatFormula<T>(stat.m_name, f, stat.m_roundMode, round);
        }
        return null;
    }
    
    /// <summary>
    /// Returns null for an out-of-range index, an unknown dependency name, or a dependency whose
    /// description references the parent's name. It also returns null for a dependency not yet in
    /// the table, or a table stat that is not a T.
    /// </summary>
    T GetDependent<T>(StatDescription a_parent, int a_index, HashSet<StatDescription> a_missing, IList<StatDescription> a_remaining) where T : Stat
    {
        if ((a_index < 0) || (a_index >= a_parent.NumDependents))
        {
            return null;
        }

        StatDescription dep = FindStat(a_parent.m_dependents[a_index]);
        if ((dep == null) || dep.ContainsReference(a_parent.m_name, FindStat, null))
        {
            return null;
        }

        Stat result = m_table.TryGetStat(dep.m_name);
        // A dependency still pending in this pass's list defers the parent. One that is not
        // pending will never be built, so the parent is rejected. For example, when B's formula
        // was invalid, A is deferred once and then dropped on the next pass, because B is not in
        // that pass's list.
        if (result == null)
        {
            if (a_remaining.FirstOrDefault(a_entry => a_entry.m_name == dep.m_name) == null)
            {
                return null;
            }
            a_missing.Add(a_parent);
            return null;
        }

        if (result is T)
        {
            return (result as T);
        }
        return null;
    }
}
