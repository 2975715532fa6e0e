/// <summary>
/// Parses the talent value as a float and adds it to the global base critical chance. The add
/// happens only when a game exists and the string parses: "0.05" adds 0.05, while "abc" adds
/// nothing.
/// </summary>
public class ApplyCriticalChanceValueBuffResult : TalentResult
{
    public ApplyCriticalChanceValueBuffResult()
        : base()
    { }

    public override Result Clone()
    {
        ApplyCriticalChanceValueBuffResult res = new ApplyCriticalChanceValueBuffResult();
        res.m_value = this.m_value;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        float critChanceAdditional;
        if (game != null && m_value != null && m_value != string.Empty && float.TryParse(m_value, out critChanceAdditional))
        {
            GlobalStats.CriticalChanceBase.Add(critChanceAdditional);
        }

        return true;
    }
}
