/*
 * Drops gold from the current enemy on a timer driven by the game's world tick, with a cap on
 * drops between deaths. RunResult clears the cooldown and hooks the tick event and client death
 * events. Each death resets the drop count, and UndoResult unhooks both handlers.
 */
using Platform;

public class ApplySpawnGoldOverTimeResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_maximumSpawnsPerEnemy = 20;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_timeBetweenSpawns = 5f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_goldValuePerSpawn = 0.05f;

    /// <summary>
    /// Counts drops since the last enemy death of any kind, not per enemy object.
    /// </summary>
    private int m_currentEnemySpawns;

    private float m_cooldown;

    public override Result Clone()
    {
        ApplySpawnGoldOverTimeResult cloneObj = new ApplySpawnGoldOverTimeResult();
        cloneObj.m_maximumSpawnsPerEnemy = m_maximumSpawnsPerEnemy;
        cloneObj.m_timeBetweenSpawns = m_timeBetweenSpawns;
        cloneObj.m_goldValuePerSpawn = m_goldValuePerSpawn;
        return cloneObj;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        m_cooldown = 0f;

        Game.instance.OnTickWorldEvent += TickWorldHandler;
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_DEATH, OnEnemyKilled);

        return true;
    }

    public override bool UndoResult()
    {
        Game.instance.OnTickWorldEvent -= TickWorldHandler;
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_DEATH, OnEnemyKilled);

        return true;
    }

    private void TickWorldHandler(float a_deltaTime)
    {
        // Once the cap is hit, the cooldown stops accumulating until a death resets the count.
        if (m_currentEnemySpawns >= m_maximumSpawnsPerEnemy)
        {
            return;
        }

        m_cooldown += a_deltaTime;

        // With the defaults, a living enemy gets a 0.05 drop every 5 seconds of ticks and stops
        // after 20 drops. Time keeps building up while no enemy lives, so a drop can fire on the
        // first tick an enemy is alive.
        if (m_cooldown >= m_timeBetweenSpawns && Game.instance.Combat != null && Game.instance.Combat.HasAliveEnemy())
        {
            Game.instance.SpawnEnemyGold(m_goldValuePerSpawn, 1);
            m_currentEnemySpawns += 1;
            m_cooldown = 0;
        }
    }

    private void OnEnemyKilled(EventParticipant a_participant, ClickerEvents a_event)
    {
        m_currentEnemySpawns = 0;
    }
}
