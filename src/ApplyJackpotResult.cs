/// <summary>
/// Spawns a prize jackpot through the game's prize progression when run, if a game instance exists.
/// Undoing only reports success and leaves the jackpot in place.
/// </summary>
public class ApplyJackpotResult : ClickerEffects.ClickerResult
{
    public override bool RunResult(EventParticipant a_participant)
    {
        if (Game.instance != null)
        {
            Game.instance.PrizeProgression.SpawnPrizeJackpot();
        }

        return true;
    }

    public override bool UndoResult()
    {
        // Can't undo this.

        return true;
    }

    public override Result Clone()
    {
        return new ApplyJackpotResult();
    }
}
