/*
 * Turns the game's ability effects on or off per m_active when a game instance exists; it always
 * returns true.
 */
using UnityEngine;
  
public class ToggleFXAction : KeyFrameAction 
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_active = false;

	public override bool RunCommand(GameActionContext a_context)
	{
        if (Game.instance)
		{
			Game.instance.SetAbilityFXActive(m_active);
		}
		return(true);	
	}
}
