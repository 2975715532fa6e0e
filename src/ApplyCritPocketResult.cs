/// <summary>
/// Turns the game's crit pocket on when run and off when undone, so a paired run and undo leaves it
/// disabled. It holds no settings, so cloning just makes a new instance.
/// </summary>
public class ApplyCritPocketResult : ClickerEffects.ClickerResult
{
    public ApplyCritPocketResult()
    { }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        if (game != null)
        {
            Game.instance.EnableCritPocket();
        }
        return true;
    }

    public override bool UndoResult()
    {
        if (Game.instance != null)
        {
            Game.instance.DisableCritPocket();
        }
        return true;
    }

    public override Result Clone()
    {
        return new ApplyCritPocketResult();
    }
}
