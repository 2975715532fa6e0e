/// <summary>
/// A modifier that adds a fixed whole-number amount to a StatList&lt;long&gt; in a stats table.
/// AddModifier creates a temporary Stat&lt;long&gt; named after the modifier's temp name and
/// holding m_iIntModifier, then appends it to the list named m_sStatListName, so that the list's
/// sum includes it. If that list can't be found, an error is logged instead. RemoveModifier takes
/// the temporary stat out again by its name.
/// </summary>
[System.Serializable]
public class StatListIntModifier : StatModifier {
    #region member variables
    [UnityEngine.SerializeField]
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public int m_iIntModifier = 0;
    #endregion
    #region constructors
    public StatListIntModifier() { }
    #endregion

    public StatList<long> TempStatList { get; private set; }
    public Stat<long> TempStat { get; private set; }

    #region StatModifier inherited methods
    /// <summary>
    /// Copies the list name and amount but not the temp name. The clone gets a new GUID from the
    /// base constructor, so the original and the clone can both be added to one list and removed
    /// separately.
    /// </summary>
    public override StatModifier Clone() {
        StatListIntModifier clone = new StatListIntModifier();
        clone.m_sStatListName = this.m_sStatListName;
        clone.m_iIntModifier = m_iIntModifier;
        return clone;
    }

    public override void AddModifier(StatsTable a_table) {
        if (a_table != null) {

            TempStat = new Stat<long>(m_sTempStatName);
            // The value is set before the stat joins the list. The stat is never bound to a store,
            // so Set does not persist it.
            TempStat.Set(m_iIntModifier);
            TempStatList = a_table.GetStat<long>(m_sStatListName) as StatList<long>;
            if (TempStatList != null) {
                TempStatList.AddStat(TempStat);
            } else {
                Platform.Logging.Logger.LogError("Stats", string.Format("AddModifier - Unable to GetStat type[{0}] using name[{1}] from table[{2}]", typeof(StatList<long>), m_sStatListName, a_table));
            }
        }
    }

    public override void RemoveModifier() {
        if (TempStatList != null) {
            // Removes every member of the list that has the temp name. TempStatList itself is
            // kept.
            TempStatList.RemoveStat(m_sTempStatName);
        }
    }
    #endregion
}
