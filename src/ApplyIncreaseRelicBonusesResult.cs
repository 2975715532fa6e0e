/// <summary>
/// Gives every hero in the client's hero table a relic skill buff of m_amount when run, and sets
/// that buff back to zero when undone. The private m_active flag turns a second run or a second
/// undo in a row into a no-op that still reports success.
/// </summary>
public class ApplyIncreaseRelicBonusesResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_amount = 25;

    private bool m_active;

    /// <summary>
    /// Only m_amount is copied, so a clone starts inactive, even if this instance is active.
    /// </summary>
    public override Result Clone()
    {
        ApplyIncreaseRelicBonusesResult result = new ApplyIncreaseRelicBonusesResult();
        result.m_amount = m_amount;
        return result;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if (m_active)
        {
            return true;
        }

        m_active = true;
        foreach (HeroInstance heroData in Platform.Utility.MonoSingleton<GameClient>.Instance.HeroDataInstances.Values)
        {
            heroData.ApplyRelicSkillBuff(m_amount);
        }
        return true;
    }

    public override bool UndoResult()
    {
        if (!m_active)
        {
            return true;
        }

        m_active = false;

        foreach (HeroInstance heroData in Platform.Utility.MonoSingleton<GameClient>.Instance.HeroDataInstances.Values)
        {
            // Undo passes 0 instead of subtracting m_amount.
            heroData.ApplyRelicSkillBuff(0);
        }

        return true;
    }
}
