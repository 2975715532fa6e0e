/*
 * Applies a stat modifier for integer stat lists to the global stat table while active. The
 * m_applied flag keeps add and remove paired, so neither one runs twice in a row. RunResult adds
 * the modifier when a game exists, and UndoResult removes it. GetValue reports the modifier's
 * effect on global DPS by toggling it once, measuring the difference and toggling it back.
 */
using Platform;

public class ApplyStatListIntModifier : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public StatListIntModifier m_statModifier = new StatListIntModifier();

    protected Stat<int> tempStat;

    private bool m_applied;

    //---------------------
    // Result Methods
    //---------------------
    public override string GetValue()
    {
        if (GlobalStats.Loaded)
        {
            // Both branches give DPS with the modifier minus DPS without it. For example, 500 with
            // it and 400 without reports "100" whichever state it started in.
            BigInteger xOld = null;
            if (m_applied)
            {
                // Remove modifier, then add it back in.
                xOld = GlobalStats.DPS.Value;
                RemoveModifier();
                xOld = xOld - GlobalStats.DPS.Value;
                AddModifier(false);
            }
            else
            {
                AddModifier(false);
                xOld = GlobalStats.DPS.Value;
                RemoveModifier();
                xOld = xOld - GlobalStats.DPS.Value;
            }
            return xOld.ToString();
        }
        // Before global stats load, it reports "0" without touching the modifier.
        return "0";
    }

    public override Result Clone()
    {
        ApplyStatListIntModifier cloneObj = new ApplyStatListIntModifier();
        // m_applied is not carried over, so a clone starts unapplied and its first run adds its
        // modifier.
        cloneObj.m_statModifier = (StatListIntModifier)m_statModifier.Clone();
        return cloneObj;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if (Game.instance != null)
        {
            AddModifier();
        }
        return true;
    }

    public override bool UndoResult()
    {
        RemoveModifier();
        return true;
    }

    private void AddModifier(bool a_use = true)
    {
        if (Game.instance == null || m_statModifier == null)
        {
            return;
        }

        // This guard makes a repeated RunResult harmless and lets GetValue re-add the modifier
        // without stacking it.
        if (m_applied)
        {
            return;
        }

        m_statModifier.AddModifier(GlobalStats.Table);
        m_applied = true;
    }

    private void RemoveModifier()
    {
        if (m_statModifier == null)
        {
            return;
        }

        // Removing without a matching add is skipped, so UndoResult before RunResult does nothing.
        if (!m_applied)
        {
            return;
        }

        m_statModifier.RemoveModifier();
        m_applied = false;
    }
}
