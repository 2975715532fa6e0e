/*
 * Creates the homeworld map UI; Clone just returns a new instance, as there are no fields to copy.
 */
using ClickerEffects;

public class ResTutorialOpenMap : ClickerResult
{
    public ResTutorialOpenMap()
        : base()
    {
    }
	
	public override Result Clone()
	{
		ResTutorialOpenMap result = new ResTutorialOpenMap();
		return result;
	}
	
	public override bool RunResult(EventParticipant a_participant)
    {
        HomeworldMapUI.CreateHomeworldMapUI();
		return true;
	}
}
