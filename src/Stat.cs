/*
 * Named stats that can be watched for changes, can depend on other stats and can be saved. The
 * non-generic Stat gives every stat no-op hooks for re-linking, isolation and persistence, and
 * Stat<T> overrides them around a single stored value. Add, Subtract and Set on Stat<T> all follow
 * the same steps: assign through the Value setter, which raises OnStatValueChangedEvent with the
 * old and new value; mark the stat Dirty; then write to the store. Persistence does nothing until
 * BindToPersist supplies a PersistedKeyValueStore, and the stat's Name is used as the key.
 */
using System;
using System.Collections.Generic;

using StatMath;

public abstract class Stat : DirtyObserver {
    protected string m_name;
    public Stat(string a_name) {
        m_name = a_name;
    }

    public override string Name {
        get {
            return m_name;
        }
    }

    public virtual void RefreshDependents(StatsTable table) {
        //nothing!
    }

    public virtual void StopObserving() {
        //nothing!
    }

    /// <summary>
    /// Runs RefreshDependents on each observer of s, casting it to Stat, so that every watcher
    /// re-finds the stats it reads from table by name.
    /// </summary>
    public static void RefreshObservers(Stat s, StatsTable table) {
        s.RefreshObservers((DirtyObserver o) => { (o as Stat).RefreshDependents(table); });
    }

    /// <summary>
    /// The base version has nothing to isolate and returns null. Subclasses return a copy that they
    /// register in table.
    /// </summary>
    public virtual Stat Isolate(List<string> a_variables, StatsTable table) {
        return null;
    }

    public virtual bool DependsOn(List<string> a_variables) {
        return false;
    }

    public virtual bool IsBoundToPersist() { return false; }
    public virtual bool BindToPersist(PersistedKeyValueStore a_store) { return false; }
    public virtual bool WriteToPersist() { return false; }
    public virtual bool LoadFromPersist() { return false; }
    public virtual bool RemoveFromPersist() { return false; }
    public virtual bool ClearPersistValue() { return false; }
    public virtual PersistedKeyValueStore GetStore() { return null; }
}

public class Stat<T> : Stat {

    /// <summary>
    /// Called with (previous, current) after every assignment through the Value setter, including
    /// one that stores an equal value.
    /// </summary>
    public Action<T, T> OnStatValueChangedEvent;

    private T m_value;

    private PersistedKeyValueStore m_keyValueStore;

    public Stat(string n) : base(n) { }
    public Stat(string n, T v) : base(n) { m_value = v; }

    public virtual T Value {
        get {
            return m_value;
        }
        protected set {
            T previous = m_value;
            m_value = value;
            OnStatValueChanged(previous);
        }
    }

    public virtual void Add(T a_v) {
        // StatOperation picks the working type from T and the operands. For example, T=long with 5
        // and 3 gives 8.
        Value = (T)StatOperation.Perform<T>(Operator.Addition, m_value, a_v);
        Dirty = true;
        WriteToPersist();
    }

    public virtual void Subtract(T a_v) {
        Value = (T)StatOperation.Perform<T>(Operator.Subtraction, m_value, a_v);
        Dirty = true;
        WriteToPersist();
    }

    public virtual void Set(T a_v) {
        Value = a_v;
        Dirty = true;
        WriteToPersist();
    }

    public override string ToString() {
        return Value.ToString();
    }

    /// <summary>
    /// A plain stat depends on nothing, so its isolated form is a snapshot. It reuses the table's
    /// stat of the same name if there is one, or else makes a new Stat&lt;T&gt; holding the current
    /// value, with no store and no observers.
    /// </summary>
    public override Stat Isolate(List<string> a_variables, StatsTable table) {
        Stat<T> isolatedStat = table.TryGetStat<T>(Name);
        if (isolatedStat != null) { return isolatedStat; }

        isolatedStat = new Stat<T>(Name, m_value);
        table.AddStat(isolatedStat, true);
        return isolatedStat;
    }

    public override bool DependsOn(List<string> a_variables) {
        return false;
    }

    public override bool IsBoundToPersist() { return m_keyValueStore != null; }
    public override bool BindToPersist(PersistedKeyValueStore a_store) {
        m_keyValueStore = a_store;
        return true;
    }
    public override bool WriteToPersist() {
        if (m_keyValueStore == null) { return false; }

        // Stores the raw value under the stat name. Each Add, Subtract and Set calls this.
        m_keyValueStore.Set(Name, m_value);

        return true;
    }
    /// <summary>
    /// Assigns the field directly, bypassing the setter, so no change event fires. It still returns
    /// true when the key is absent, because the stat is bound even if nothing was loaded.
    /// </summary>
    public override bool LoadFromPersist() {
        if (m_keyValueStore == null) { return false; }

        if (m_keyValueStore.ContainsKey(Name)) {
            this.m_value = m_keyValueStore.Get<T>(Name);
            Dirty = true;
        }
        return true;
    }
    /// <summary>
    /// Deletes the key and also unbinds the store. ClearPersistValue below deletes only the key and
    /// stays bound.
    /// </summary>
    public override bool RemoveFromPersist() {
        if (m_keyValueStore == null) { return false; }

        m_keyValueStore.Remove(Name);
        m_keyValueStore = null;
        return true;
    }

    public override bool ClearPersistValue() {
        if (m_keyValueStore == null) { return false; }

        m_keyValueStore.Remove(Name);
        return true;
    }

    public override PersistedKeyValueStore GetStore() { return m_keyValueStore; }

    protected override void OnDirty() {
        base.OnDirty();
    }

    protected void OnStatValueChanged(T a_previousValue) {
        if (OnStatValueChangedEvent != null) {
            OnStatValueChangedEvent(a_previousValue, Value);
        }
    }
}
