/*
 * Ends the devourer tutorial, then loads the level at the tutorial combat position; RunResult
 * returns false, unlike the map results.
 */
using ClickerEffects;
using Platform.Utility;

public class ResTutorialLoadLevel : ClickerResult
{
    public ResTutorialLoadLevel()
        : base()
    {
    }
	
	public override bool RunResult(EventParticipant a_participant)
    {
		Game.instance.Combat.EndDevourerTutorial();
        CombatPosition pos = CombatPosition.InitTutorialPosition();
		GameClient.Instance.PlanetController.LoadLevel(pos);
		return false;
	}
}
