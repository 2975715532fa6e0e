/*
 * Serializable base for modifiers that attach a temporary stat to a named stat list. It holds the
 * list name and the temporary stat's name, and its AddModifier and RemoveModifier do nothing until
 * a subclass overrides them. The parameterless constructor gives each instance a new GUID string
 * as its temp name, so temporary stats from different modifiers don't clash by name.
 */
using System;
using Platform.Logging;

[System.Serializable]
public class StatModifier {

    #region member variables
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public string m_sStatListName = string.Empty;
    /// <summary>
    /// Subclasses use this as the name of the stat they add to the list, and later remove by the
    /// same name.
    /// </summary>
    protected string m_sTempStatName = string.Empty;
    #endregion

    #region constructors
    public StatModifier() {
        m_sTempStatName = Guid.NewGuid().ToString();
    }
    /// <summary>
    /// This constructor doesn't run the parameterless one. A null or empty argument therefore
    /// leaves the temp name as string.Empty instead of a GUID.
    /// </summary>
    public StatModifier(string a_sStatName) {
        if (!string.IsNullOrEmpty(a_sStatName)) {
            m_sTempStatName = a_sStatName;
        }
    }
    #endregion

    /// <summary>
    /// Reads and writes the temp stat name, not the list name.
    /// </summary>
    public string Name {
        get {
            return m_sTempStatName;
        }
        set {
            m_sTempStatName = value;
        }
    }
    #region Clone method
    /// <summary>
    /// Get a clone of this object
    /// </summary>
    virtual public StatModifier Clone() {
        // Copies both names, so the clone shares the original's temp name.
        // StatListIntModifier.Clone instead keeps the clone's new GUID.
        StatModifier clone = new StatModifier();
        clone.m_sStatListName = this.m_sStatListName;
        clone.m_sTempStatName = this.m_sTempStatName;

        return clone;
    }
    #endregion
    virtual public void AddModifier(StatsTable a_table) {
    }

    virtual public void RemoveModifier() {
    }
}
