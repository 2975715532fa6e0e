/// <summary>
/// Deals a share of the current enemy's maximum health each time it runs, up to a per-enemy cap.
/// The first activation subscribes to the death event, and that handler resets the counter and
/// unsubscribes, so the cap starts over for the next enemy.
/// </summary>
public class ApplyDealDamageResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_maximumActivationsPerEnemy = 10;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_healthPercent = 0.02f;

    /// <summary>
    /// Activations since the last enemy death. Clone does not copy it, so each clone starts at
    /// zero.
    /// </summary>
    private int m_currentActivations = 0;

    public ApplyDealDamageResult() : base()
    { }

    public override Result Clone()
    {
        ApplyDealDamageResult res = new ApplyDealDamageResult();
        res.m_maximumActivationsPerEnemy = m_maximumActivationsPerEnemy;
        res.m_healthPercent = m_healthPercent;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        // With the default cap of 10, the eleventh run against one enemy deals nothing; runs
        // beyond the cap are still reported as success.
        if (m_currentActivations >= m_maximumActivationsPerEnemy)
        {
            return true;
        }

        if(m_currentActivations == 0)
        {
            GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_DEATH, OnEnemyKilled);
        }
        m_currentActivations++;

        // The counter has already risen at this point, so runs with no enemy visual still count
        // toward the cap.
        if (Game.instance.CurrentFight != null &&
            Game.instance.CurrentFight.Visual != null &&
            Game.instance.CurrentFight.Visual.Enemy != null)
        {
            Game.instance.DealDirectDamage(BigInteger.GetPercent(Game.instance.CurrentFight.Visual.Enemy.maxHealth, m_healthPercent));
        }

        return true;
    }

    private void OnEnemyKilled(EventParticipant a_participant, ClickerEvents a_event)
    {
        m_currentActivations = 0;
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_DEATH, OnEnemyKilled);
    }

}
