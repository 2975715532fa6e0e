/*
 * An animation action that, when played, sends the boss battle defeat event through the game
 * client's event manager and does not use the participant.
 */
using Platform;
using Platform.Logging;
using Platform.Utility;

public class ApplyEnemyAttackAction : AnimationAction
{
    public override void Play(EventParticipant a_participant)
    {
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BOSS_BATTLE_DEFEAT, null);
    }
}
