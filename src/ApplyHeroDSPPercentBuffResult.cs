/// <summary>
/// Reads the talent value as a big integer and adds it to the HeroEffectDamageScale stat of the
/// single hero in m_hero. It requires a game and a non-empty value.
/// </summary>
public class ApplyHeroDSPPercentBuffResult : TalentResult
{
    public ApplyHeroDSPPercentBuffResult() : base()
    { }

    public override Result Clone()
    {
        ApplyHeroDSPPercentBuffResult res = new ApplyHeroDSPPercentBuffResult();
        res.m_value = m_value;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        if (game != null && !string.IsNullOrEmpty(m_value))
        {
            // Affects only this hero, unlike the global variant that walks every hero instance.
            var HeroEffectDamageStat = m_hero.GetStat<BigInteger>("HeroEffectDamageScale");
            HeroEffectDamageStat.Add(new BigInteger(m_value));
        }

        return true;
    }
}
