/*
 * Extends a hero's running ability by m_timeToAdd seconds for every m_killsPerTimeIncrease enemy
 * deaths, up to m_maximumTimeIncreases extensions per activation. RunResult takes the hero from
 * the participant and hooks its ability's start, complete and stop events. A start resets both
 * counters and subscribes to client death events, and complete or stop unsubscribes again.
 * UndoResult drops the death subscription first and then unhooks the ability events.
 */
using Platform;
using UnityEngine;

public class ApplyKillsIncreaseAbilityDurationResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_killsPerTimeIncrease = 1;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_maximumTimeIncreases = 30;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_timeToAdd = 1f;

    /// <summary>
    /// Kept from RunResult so that UndoResult and OnEnemyKilled reach the same ability. It stays
    /// null if the participant carries no HeroEventData, and then nothing is hooked.
    /// </summary>
    protected HeroEventData m_heroData;

    private int m_enemyCount;

    private int m_increaseCount;

    public override Result Clone()
    {
        ApplyKillsIncreaseAbilityDurationResult cloneObj = new ApplyKillsIncreaseAbilityDurationResult();
        cloneObj.m_killsPerTimeIncrease = m_killsPerTimeIncrease;
        cloneObj.m_maximumTimeIncreases = m_maximumTimeIncreases;
        cloneObj.m_timeToAdd = m_timeToAdd;
        return cloneObj;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        m_heroData = a_participant.GetDataByType<HeroEventData>();

        if (m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
        {
            m_heroData.HeroData.HeroAbility.OnAbilityStartedEvent += OnAbilityStarted;
            m_heroData.HeroData.HeroAbility.OnAbilityCompleteEvent += OnAbilityStopped;
            m_heroData.HeroData.HeroAbility.OnAbilityStopEvent += OnAbilityStopped;
        }

        return true;
    }

    public override bool UndoResult()
    {
        // Passing null is fine because the handler ignores its template. Kills made after undo
        // during an ability that is still running no longer extend it.
        OnAbilityStopped(null);

        if (m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
        {
            m_heroData.HeroData.HeroAbility.OnAbilityStartedEvent -= OnAbilityStarted;
            m_heroData.HeroData.HeroAbility.OnAbilityCompleteEvent -= OnAbilityStopped;
            m_heroData.HeroData.HeroAbility.OnAbilityStopEvent -= OnAbilityStopped;
        }

        return true;
    }

    private void OnAbilityStarted(HeroAbilityTemplate a_template)
    {
        // Counters restart on each activation, so the cap applies per activation and not over the
        // result's lifetime.
        m_enemyCount = 0;
        m_increaseCount = 0;
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_DEATH, OnEnemyKilled);
    }

    private void OnAbilityStopped(HeroAbilityTemplate a_template)
    {
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_DEATH, OnEnemyKilled);
    }

    private void OnEnemyKilled(EventParticipant a_participant, ClickerEvents a_event)
    {
        // With the defaults of 1 kill and 30 increases, each of the first 30 deaths in an
        // activation adds 1 second. Later deaths return here without counting.
        if (m_increaseCount >= m_maximumTimeIncreases)
        {
            return;
        }

        m_enemyCount += 1;
        if (m_enemyCount >= m_killsPerTimeIncrease)
        {
            m_increaseCount += 1;

            if (m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
            {
                m_heroData.HeroData.HeroAbility.ActiveTimeRemaining += m_timeToAdd;
            }

            // The kill count resets only after reaching the threshold, so with 3 kills per
            // increase the extensions come on deaths 3, 6, 9 and so on.
            m_enemyCount = 0;
        }
    }

    public ApplyKillsIncreaseAbilityDurationResult()
    {
    }
}
