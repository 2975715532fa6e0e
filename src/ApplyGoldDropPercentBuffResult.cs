/// <summary>
/// Parses the talent value as a percentage and adds it to the global gold drop buff as a fraction.
/// </summary>
public class ApplyGoldDropPercentBuffResult : TalentResult
{
    public ApplyGoldDropPercentBuffResult() : base()
    { }

    public override Result Clone()
    {
        ApplyGoldDropPercentBuffResult res = new ApplyGoldDropPercentBuffResult();
        res.m_value = m_value;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        float multiplier;
        if (game != null && m_value != null && m_value != string.Empty && float.TryParse(m_value, out multiplier))
        {
            // For example, "25" becomes 0.25 before being added. Unparsable or empty values add
            // nothing.
            multiplier /= 100.0f;
            GlobalStats.GoldDropBuff.Add(multiplier);
        }

        return true;
    }
}
