/// <summary>
/// Reads the talent's value as a big integer from its string and adds it to the global permanent
/// percent buff for click attacks each time the result runs.
/// </summary>
public class ApplyClickPercentBuffPermResult : TalentResult
{
    public ApplyClickPercentBuffPermResult() : base()
    { }

    public override Result Clone()
    {
        ApplyClickPercentBuffPermResult res = new ApplyClickPercentBuffPermResult();
        res.m_value = m_value;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        // Without a game, or with a null or empty value, nothing is added.
        if (game != null && m_value != null && m_value != string.Empty)
        {
            GlobalStats.DPAttackPermPercentBuff.Add(new BigInteger(m_value));
        }

        return true;
    }
}
