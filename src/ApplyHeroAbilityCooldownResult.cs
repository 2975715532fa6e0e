/// <summary>
/// Parses the talent value as a float and passes it as a cooldown reduction to the ability of the
/// hero held in m_hero. Empty or unparsable values change nothing.
/// </summary>
public class ApplyHeroAbilityCooldownResult : TalentResult
{
    public ApplyHeroAbilityCooldownResult() : base()
    { }

    public override Result Clone()
    {
        ApplyHeroAbilityCooldownResult res = new ApplyHeroAbilityCooldownResult();
        res.m_value = m_value;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        float heroAbilityCooldownTimePercent;

        if (!string.IsNullOrEmpty(m_value) && float.TryParse(m_value, out heroAbilityCooldownTimePercent))
        {
            // The parsed number is passed unchanged, so "10" arrives as 10.
            m_hero.HeroAbility.UpdateCoolDownReduction(heroAbilityCooldownTimePercent);
        }

        return true;
    }
}
