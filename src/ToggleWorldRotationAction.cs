/*
 * Passes m_bEnabled to the combat world-transition setting, but only when the game exists and the
 * game screen object is itself active; it always returns true.
 */
using UnityEngine;
  
public class ToggleWorldRotationAction : KeyFrameAction 
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnabled = true; 

	public override bool RunCommand(GameActionContext a_context)
	{
        if(Game.instance && GameScreen.Instance != null && GameScreen.Instance.gameObject.activeSelf )
        {
            Game.instance.Combat.SetWorldTransition( m_bEnabled );
        }
        return (true);
	}
}
