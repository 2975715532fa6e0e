/*
 * Spins the current enemy's visual with a saved rotation and speed, and keeps new enemies spinning
 * through an enemy-set event. Game.instance.EnemySpinAbilityCount is shared by all active
 * instances: each run adds one and each undo removes one. The spin stops only when the last active
 * instance is undone. A handler that fires after the count has fallen to zero unregisters itself
 * instead of spinning.
 */
using UnityEngine;

public class ApplyEnemySpinFXResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public Vector3 m_rotation;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_speed;

    public ApplyEnemySpinFXResult() : base()
    { }

    public override Result Clone()
    {
        ApplyEnemySpinFXResult res = new ApplyEnemySpinFXResult();
        res.m_rotation = m_rotation;
        res.m_speed = m_speed;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        if (game != null)
        {
            FightData fightData = Game.instance.CurrentFight;
            if (fightData != null && fightData.Visual != null)
            {
                fightData.Visual.SetSpin(m_rotation, m_speed);
            }

            // Counted even when no fight visual exists yet, so the enemy-set handler can apply the
            // spin later.
            Game.instance.EnemySpinAbilityCount += 1;
            GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CURRENT_ENEMY_SET, OnCurrentEnemySet);
        }

        return true;
    }

    public void OnCurrentEnemySet(EventParticipant a_participant, ClickerEvents a_event)
    {
        // A count of zero or less means no instance is active, so the handler removes itself.
        if (Game.instance.EnemySpinAbilityCount <= 0)
        {
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CURRENT_ENEMY_SET, OnCurrentEnemySet);
            return;
        }
        FightData fightData = Game.instance.CurrentFight;
        if (fightData != null && fightData.Visual != null)
        {
            fightData.Visual.SetSpin(m_rotation, m_speed);
        }
    }

    public override bool UndoResult()
    {
        // With two active instances the count is 2, so undoing one leaves the spin running; only a
        // count of 1 here stops it, before the decrement.
        if (Game.instance != null && Game.instance.EnemySpinAbilityCount == 1)
        {
            FightData fightData = Game.instance.CurrentFight;
            if (fightData != null && fightData.Visual != null)
            {
                fightData.Visual.StopSpin();
            }
        }

        Game.instance.EnemySpinAbilityCount -= 1;
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CURRENT_ENEMY_SET, OnCurrentEnemySet);

        return true;
    }
}
