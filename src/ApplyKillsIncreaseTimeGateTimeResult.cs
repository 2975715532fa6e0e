/// <summary>
/// Adds m_timeToAdd seconds to the combat boss timer for every m_killsPerTimeIncrease enemy deaths
/// during a time gate, capped at m_maximumTimeIncreases additions per gate. RunResult hooks the
/// combat manager's gate start and the timer's expiry. A gate start resets the counters and
/// subscribes to client death events, and expiry unsubscribes. UndoResult drops the death
/// subscription before unhooking both events.
/// </summary>
public class ApplyKillsIncreaseTimeGateTimeResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_killsPerTimeIncrease = 5;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_maximumTimeIncreases = 5;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_timeToAdd = 1f;

    private int m_enemyCount;

    private int m_increaseCount;

    public override Result Clone()
    {
        ApplyKillsIncreaseTimeGateTimeResult cloneObj = new ApplyKillsIncreaseTimeGateTimeResult();
        cloneObj.m_killsPerTimeIncrease = m_killsPerTimeIncrease;
        cloneObj.m_maximumTimeIncreases = m_maximumTimeIncreases;
        cloneObj.m_timeToAdd = m_timeToAdd;
        return cloneObj;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        CombatManager combatManager = Game.instance.Combat;
        if (combatManager != null)
        {
            combatManager.OnTimeGateStart += OnTimeGateStart;

            // Expiry is hooked only if the timer already exists when the result runs.
            if (combatManager.Timer != null)
            {
                combatManager.Timer.BossTimerExpiredEvent += OnTimeGateFinished;
            }
        }

        return true;
    }

    public override bool UndoResult()
    {
        // Stops counting kills immediately, even in the middle of a gate, before the gate hooks
        // are removed.
        OnTimeGateFinished();

        CombatManager combatManager = Game.instance.Combat;
        if (combatManager != null)
        {
            combatManager.OnTimeGateStart -= OnTimeGateStart;

            if (combatManager.Timer != null)
            {
                combatManager.Timer.BossTimerExpiredEvent -= OnTimeGateFinished;
            }
        }

        return true;
    }

    private void OnTimeGateStart()
    {
        m_enemyCount = 0;
        m_increaseCount = 0;
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_DEATH, OnEnemyKilled);
    }

    private void OnTimeGateFinished()
    {
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_DEATH, OnEnemyKilled);
    }

    private void OnEnemyKilled(EventParticipant a_participant, ClickerEvents a_event)
    {
        // With the defaults of 5 kills and 5 increases, deaths 5, 10, 15, 20 and 25 of a gate each
        // add 1 second. Later deaths are ignored until the next gate start.
        if (m_increaseCount >= m_maximumTimeIncreases)
        {
            return;
        }

        m_enemyCount += 1;
        if (m_enemyCount >= m_killsPerTimeIncrease)
        {
            m_increaseCount += 1;

            CombatManager combatManager = Game.instance.Combat;
            // An expired or missing timer receives no time, but the increase above has already
            // counted toward the cap.
            if (combatManager != null && combatManager.Timer != null && !combatManager.Timer.Expired)
            {
                combatManager.Timer.AddTime(m_timeToAdd);
            }

            m_enemyCount = 0;
        }
    }

    public ApplyKillsIncreaseTimeGateTimeResult()
    {
    }
}
