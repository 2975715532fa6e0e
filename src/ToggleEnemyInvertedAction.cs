/*
 * Inverts the current fight's visual, or resets its rotation when m_reset is set. It does nothing
 * when there is no game instance, fight or visual, and returns true in every case.
 */
using UnityEngine;
  
public class ToggleEnemyInvertedAction : KeyFrameAction 
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_reset = false;

    public override bool RunCommand(GameActionContext a_context)
	{
        if(Game.instance)
        {
            FightData fight = Game.instance.CurrentFight;
            if (fight != null && fight.Visual != null)
            {
                if (m_reset)
                {
                    fight.Visual.ResetRotation();
                }
                else
                {
                    fight.Visual.Invert();
                }
            }
        }
        
        return (true);
	}

}
