/*
 * Gives each hero ability activation a chance to have its duration multiplied, through two
 * game-wide ability events that RunResult hooks and UndoResult unhooks. Instant-use abilities are
 * handled before they start, by telling the ability a multiplier of either 1 or m_multiplier.
 * Other abilities have their remaining active time multiplied right after they start.
 */
using Platform;

public class ApplyMultiplyAbilityDurationResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_percentChance = 0.25f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_multiplier = 2f;

    protected HeroEventData m_heroData;

    public override Result Clone()
    {
        ApplyMultiplyAbilityDurationResult cloneObj = new ApplyMultiplyAbilityDurationResult();
        cloneObj.m_percentChance = m_percentChance;
        cloneObj.m_multiplier = m_multiplier;
        return cloneObj;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game.instance.OnHeroAbilityPreStartEvent += OnAbilityPreStart;
        Game.instance.OnHeroAbilityStartedEvent += OnAbilityStarted;
        return true;
    }

    public override bool UndoResult()
    {
        Game.instance.OnHeroAbilityPreStartEvent -= OnAbilityPreStart;
        Game.instance.OnHeroAbilityStartedEvent -= OnAbilityStarted;
        return true;
    }

    private void OnAbilityStarted(HeroAbilityTemplate a_template)
    {
        // Random.value lies in [0,1], so m_percentChance is a fraction. The default 0.25 passes
        // about one start in four, and a multiplier of 2 turns 10 seconds remaining into 20.
        if (!a_template.IsInstantUse && UnityEngine.Random.value <= m_percentChance)
        {
            a_template.ActiveTimeRemaining = a_template.ActiveTimeRemaining * m_multiplier;
        }
    }

    private void OnAbilityPreStart(HeroAbilityTemplate a_template)
    {
        if (a_template.IsInstantUse && a_template.Ability != null)
        {
            // A failed roll still passes 1, so the ability is told a multiplier on every
            // instant-use start.
            float multiplier = 1f;

            if (UnityEngine.Random.value <= m_percentChance)
            {
                multiplier = m_multiplier;
            }

            a_template.Ability.OnDurationIncreaseMultiplier(multiplier);
        }
    }
}
