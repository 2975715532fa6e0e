/// <summary>
/// Parses the talent's string value as a whole number and appends it, as a new stat named
/// TalentBuff, to the global click DPS buff list when that list holds long values.
/// </summary>
public class ApplyClickBuffByDPSResult : TalentResult
{
    public ApplyClickBuffByDPSResult() : base()
    { }

    public override Result Clone()
    {
        ApplyClickBuffByDPSResult res = new ApplyClickBuffByDPSResult();
        res.m_value = m_value;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        if (game == null ||
            string.IsNullOrEmpty(m_value))
        {
            return true;
        }

        long value;
        // Missing, empty or non-numeric values end the result early with success and no buff, for
        // example "1.5" or a number beyond the long range.
        if (!long.TryParse(m_value, out value))
        {
            return true;
        }

        Stat<long> stat = new Stat<long>("TalentBuff");
        stat.Set(value);

        // Don't blow up if the DPAttackDPSBuff is scaled into something non-long
        var StatList = GlobalStats.DPAttackDPSBuff.Stat as StatList<long>;
        if(StatList != null)
        {
            StatList.AddStat(stat);
        }

        return true;
    }
}
