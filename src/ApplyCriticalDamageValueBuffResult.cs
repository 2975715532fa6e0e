/*
 * Adds the talent's whole-number value to the global critical damage talent buff on run and adds
 * its negative on undo, so a run followed by an undo nets zero, for example +50 then -50.
 */
using Platform.Logging;

public class ApplyCriticalDamageValueBuffResult : TalentResult
{
    public ApplyCriticalDamageValueBuffResult()
        : base()
    { }

    public override Result Clone()
    {
        ApplyCriticalDamageValueBuffResult res = new ApplyCriticalDamageValueBuffResult();
        res.m_value = this.m_value;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        long value;
        // A null, empty or non-numeric value is logged as an error and still reported as success,
        // leaving the buff unchanged.
        if (!long.TryParse(m_value, out value))
        {
            Logger.LogError("TalentResult", "ApplyCriticalDamageValueBuffResult - Unable to parse value - " + m_value);
            return true;
        }

        GlobalStats.CriticalDamageBuffTalents.Add(value);

        return true;
    }

    public override bool UndoResult()
    {
        long value;
        // Parse failure here is silent and changes nothing, matching a run that added nothing.
        if (!long.TryParse(m_value, out value))
        {
            return true;
        }

        GlobalStats.CriticalDamageBuffTalents.Add(-value);

        return true;
    }
}
