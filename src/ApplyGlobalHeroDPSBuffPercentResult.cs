/// <summary>
/// Reads the talent value as a big integer and adds it to the HeroEffectDamageScale stat of every
/// hero data instance the client holds, so all heroes get the same increase each time the result
/// runs.
/// </summary>
public class ApplyGlobalHeroDPSBuffPercentResult : TalentResult
{
    public ApplyGlobalHeroDPSBuffPercentResult() : base()
    { }

    public override Result Clone()
    {
        ApplyGlobalHeroDPSBuffPercentResult res = new ApplyGlobalHeroDPSBuffPercentResult();
        res.m_value = m_value;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        if (game != null && !string.IsNullOrEmpty(m_value))
        {
            foreach (var dataInstance in GameClient.Instance.HeroDataInstances.Values)
            {
                // Each hero gets its own BigInteger built from the same string.
                var heroBuffStat = dataInstance.GetStat<BigInteger>("HeroEffectDamageScale");
                heroBuffStat.Add(new BigInteger(m_value));
            }
        }

        return true;
    }
}
