/// <summary>
/// Deals periodic damage equal to a share of the current enemy's maximum health while active.
/// Running the result resets the timer and subscribes a handler to the game's world tick; undoing
/// unsubscribes it. The handler accumulates elapsed time and deals damage once the interval is
/// reached.
/// </summary>
public class ApplyDamageOverTimeResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_timeBetweenTicks = 1.0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_healthPercentPerTick = 0.01f;

    /// <summary>
    /// Seconds accumulated since the last damage tick; reset on each run so a fresh activation
    /// waits a full interval.
    /// </summary>
    private float m_cooldown;

    public ApplyDamageOverTimeResult() : base()
    { }

    public override Result Clone()
    {
        ApplyDamageOverTimeResult res = new ApplyDamageOverTimeResult();
        res.m_timeBetweenTicks = m_timeBetweenTicks;
        res.m_healthPercentPerTick = m_healthPercentPerTick;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        m_cooldown = 0f;
        Game game = Game.instance;
        game.OnTickWorldEvent += new Game.TickWorldDelegate(TickWorldHandler);

        return true;
    }

    public override bool UndoResult()
    {
        Game game = Game.instance;
        // A new delegate removes the earlier subscription because delegates compare equal by
        // target and method.
        game.OnTickWorldEvent -= new Game.TickWorldDelegate(TickWorldHandler);

        return true;
    }

    private void TickWorldHandler(float a_deltaTime)
    {
        m_cooldown += a_deltaTime;
        // With defaults 1.0 and 0.01, each full second deals 1% of max health. Resetting to zero
        // drops any overshoot, so after a 1.04 s total the next interval starts from zero.
        if (m_cooldown >= m_timeBetweenTicks)
        {
            if (Game.instance.CurrentFight != null &&
                Game.instance.CurrentFight.Visual != null &&
                Game.instance.CurrentFight.Visual.Enemy != null)
            {
                Game.instance.DealDirectDamage(BigInteger.GetPercent(Game.instance.CurrentFight.Visual.Enemy.maxHealth, m_healthPercentPerTick));
            }

            m_cooldown = 0;
        }
    }
}
