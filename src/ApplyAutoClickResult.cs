/*
 * Drives automatic attacks from one click rate shared by every active instance. Static fields hold
 * the summed clicks per second, the number of active instances and a cooldown timer. The first
 * RunResult attaches one static tick handler, and later calls only add their rate. UndoResult
 * subtracts the rate and detaches the handler when the count returns to zero. Each tick adds to
 * the cooldown and fires one auto attack once a full interval of 1 / total clicks has passed.
 */
using System.Xml.Serialization;

public class ApplyAutoClickResult : ClickerEffects.ClickerResult
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_clicksPerSecond = 0f;


    private static float m_cooldown = 0f;
    private static int m_activeCount = 0;
    private static float m_totalClicks = 0f;


    public ApplyAutoClickResult() : base()
    {
    }

    public override Result Clone()
    {
        ApplyAutoClickResult newAutoClickResult = new ApplyAutoClickResult();
        newAutoClickResult.m_clicksPerSecond = this.m_clicksPerSecond;

        return newAutoClickResult;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        // A zero rate never touches the shared counters, so RunResult and UndoResult stay
        // symmetric for it.
        if (m_clicksPerSecond == 0)
        {
            return true;
        }

        if (m_activeCount == 0)
        {
            // The cooldown is reset only when the handler is first attached, so the first attack
            // waits a full interval.
            m_cooldown = 0;
            Game.instance.OnTickWorldEvent += TickWorldHandler;
        }

        m_activeCount++;
        m_totalClicks += m_clicksPerSecond;

        return true;
    }

    public override bool UndoResult()
    {
        if (m_clicksPerSecond == 0)
        {
            return true;
        }

        m_activeCount--;
        m_totalClicks -= m_clicksPerSecond;

        if (m_activeCount == 0)
        {
            Game.instance.OnTickWorldEvent -= TickWorldHandler;
        }

        return true;
    }

    private static void TickWorldHandler(float a_deltaTime)
    {
        m_cooldown += a_deltaTime;

        // Example: two instances at 2 and 3 clicks per second give a total of 5, so an attack
        // fires once at least 0.2 s has accumulated.
        if (m_cooldown >= 1f / m_totalClicks)
        {
            // Without combat the time still accrues and is then reset, so no attack is banked for
            // later.
            if (Game.instance.Combat != null)
            {
                Game.instance.Combat.AutoAttack();
                Game.instance.CheckAttackEffects();
            }

            // The cooldown is set to zero rather than reduced by the interval, so at most one
            // attack fires per tick and any leftover time is dropped.
            m_cooldown = 0;
        }
    }
}
