/*
 * Summons the time devourer through the game instance and returns false from RunResult.
 */
using ClickerEffects;

public class ResTutorialSummonStarDevourer : ClickerResult
{
    public ResTutorialSummonStarDevourer()
        : base()
    {
    }
	
	public override bool RunResult(EventParticipant a_participant)
    {
        Game.instance.SummonTimeDevourer();
        return false;
	}
}
