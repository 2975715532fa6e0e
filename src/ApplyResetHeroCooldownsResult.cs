/*
 * Resets hero cooldowns through the game client singleton when run. If that singleton has no
 * instance, it does nothing and still reports success.
 */
using Platform;

internal class ApplyResetHeroCooldownsResult : ClickerEffects.ClickerResult
{
    public override bool RunResult(EventParticipant a_participant)
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ResetHeroCooldowns();
        }

        return true;
    }

    public override Result Clone()
    {
        return new ApplyResetHeroCooldownsResult();
    }
}
