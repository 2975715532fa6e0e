/// <summary>
/// Extends a boss fight's timer when the boss is nearly defeated as time runs out. Running
/// subscribes to the combat manager's boss-begin, win and lose events. Each fight start hooks a
/// one-shot handler on the timer's pre-expiry event, and fight completion removes that hook. Undo
/// removes any pending hook and then the fight subscriptions.
/// </summary>
public class ApplyExtraBossTimeResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_bossHealthThreshold = 0.05f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_timeToAdd = 5.0f;

    public ApplyExtraBossTimeResult() : base()
    { }

    public override Result Clone()
    {
        ApplyExtraBossTimeResult res = new ApplyExtraBossTimeResult();
        res.m_bossHealthThreshold = m_bossHealthThreshold;
        res.m_timeToAdd = m_timeToAdd;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        // With no combat manager at run time nothing is subscribed, and the undo's removals then
        // have nothing to remove.
        if(Game.instance.Combat != null)
        {
            Game.instance.Combat.OnBeginBossFight += OnBossFightBegin;

            Game.instance.Combat.OnWinBossFight += OnBossFightComplete;
            Game.instance.Combat.OnLoseBossFight += OnBossFightComplete;
        }

        return true;
    }

    public override bool UndoResult()
    {
        // Called first so a hook from a fight still in progress is not left on the timer.
        OnBossFightComplete();

        if(Game.instance.Combat != null)
        {
            Game.instance.Combat.OnBeginBossFight -= OnBossFightBegin;

            Game.instance.Combat.OnWinBossFight -= OnBossFightComplete;
            Game.instance.Combat.OnLoseBossFight -= OnBossFightComplete;
        }

        return true;
    }

    private void OnBossFightBegin()
    {
        CombatManager combat = Game.instance.Combat;
        if(combat != null && combat.Timer != null)
        {
            combat.Timer.PreBossTimerExpiredEvent += OnPreTimerExpire;
        }
    }

    private void OnPreTimerExpire()
    {
        CombatManager combat = Game.instance.Combat;
        if (combat != null && combat.Timer != null)
        {
            // Removed before the health check so time is added at most once per fight.
            combat.Timer.PreBossTimerExpiredEvent -= OnPreTimerExpire;
            // The threshold is compared directly with HealthPercent. With the defaults, a boss at
            // 0.04 gets 5 more seconds, while one at 0.06 gets none.
            if (Game.instance.CurrentFight != null &&
                Game.instance.CurrentFight.Sim != null &&
                Game.instance.CurrentFight.Sim.HealthPercent <= m_bossHealthThreshold)
            {
                combat.Timer.AddTime(m_timeToAdd);
            }
        }
    }

    private void OnBossFightComplete()
    {
        CombatManager combat = Game.instance.Combat;
        if (combat != null && combat.Timer != null)
        {
            combat.Timer.PreBossTimerExpiredEvent -= OnPreTimerExpire;
        }
    }
}
