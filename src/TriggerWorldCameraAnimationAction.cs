/*
 * Sets the bool named m_variableName on the current camera to m_toggle through the game instance,
 * and skips this when there is no instance.
 */
using UnityEngine;
  
public class TriggerWorldCameraAnimationAction : KeyFrameAction 
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_variableName;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_toggle;

	public override bool RunCommand(GameActionContext a_context)
	{
        if (Game.instance)
        {
			Game.instance.SetBoolOnCurrentCamera(m_variableName, m_toggle);
        }
        return (true);
	}
}
