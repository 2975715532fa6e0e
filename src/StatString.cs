/*
 * A string stat built by formatting other stats. It observes each parameter stat, and when any of
 * them is marked dirty, OnDirty formats the string again with string.Format and the stored format.
 * Add and Subtract are ignored. The inherited Set replaces the text only until the next time it is
 * formatted again. Isolate either rebuilds the string from isolated parameters or bakes the
 * current text into a constant.
 */
using System;
using System.Collections.Generic;



using Logger = Platform.Logging.Logger;

public class StatString : Stat<string> {

    private Stat[] parameters;
    private string format;

    /// <summary>
    /// The stat's starting value is the empty string, and v is kept as the format. The constructor
    /// formats once at the end so the value is ready before any parameter changes.
    /// </summary>
    public StatString(string n, string v="", params Stat[] p) : base(n, "") {
        parameters = p;
        format = v;
        for (int i = 0; i < parameters.Length; i++) {
            parameters[i].AddObserver(this);
        }
        OnDirty();
    }

    protected override void OnDirty() {
        // The Stat[] is passed as the object[] argument list, so {i} is filled by
        // parameters[i].ToString(), which gives the value of a Stat<T>. For example, "{0}/{1}"
        // with values 3 and 10 gives "3/10".
        Value = string.Format(format, parameters);
        base.OnDirty();
        // Cleared after notifying, so the next parameter change marks this stat dirty again.
        Dirty = false;
    }

    public override void Add(string a_v) {
    }

    public override void Subtract(string a_v) {
    }

    public override void StopObserving() {
        for (int i = 0; i < parameters.Length; i++) {
            parameters[i].RemoveObserver(this);
        }
    }

    public override void RefreshDependents(StatsTable table) {
        for (int i = 0; i < parameters.Length; i++) {
            // Uses the non-generic lookup, because the parameters can have different value types.
            parameters[i] = table.GetStat(parameters[i].Name);
        }
        Dirty = true;
    }

    /// <summary>
    /// If any parameter depends on a_variables, every parameter is isolated and the same format is
    /// kept. Otherwise the current text becomes the only argument of "{0}", as a constant named
    /// Name_baked.
    /// </summary>
    public override Stat Isolate(List<string> a_variables, StatsTable table) {
        StatString isolatedStat = table.TryGetStat<string>(Name) as StatString;
        if (isolatedStat != null) { return isolatedStat; }

        bool shouldBake = false;
        foreach (Stat s in parameters) {
            // Both the parameters' names and their own dependencies are checked, as in DependsOn
            // below.
            if (a_variables.Contains(s.Name) || s.DependsOn(a_variables)) { shouldBake = true; break; }
        }

        if (shouldBake) {
            Stat[] stats = new Stat[parameters.Length];
            for (int i = 0; i < stats.Length; i++) {
                stats[i] = parameters[i].Isolate(a_variables, table);
            }
            isolatedStat = new StatString(Name, format, stats);
        } else {
            isolatedStat = new StatString(Name, "{0}", new Stat<string>(Name + "_baked", Value));
        }
        table.AddStat(isolatedStat, true);
        return isolatedStat;
    }

    public override bool DependsOn(List<string> a_variables) {
        foreach (Stat s in parameters) {
            if (a_variables.Contains(s.Name) || s.DependsOn(a_variables)) { return true; }
        }
        return false;
    }
}
