/*
 * Shows or hides the game screen's HUD and TopPanel children per m_bEnabled. Each child is changed
 * only if it is found by name, and the method always returns true.
 */
using UnityEngine;
  
public class ToggleUITDDeathAction : KeyFrameAction 
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bEnabled = true; 

	public override bool RunCommand(GameActionContext a_context)
	{
		//instance of GameScreen
		if (GameScreen.Instance != null)
		{
			//Toggles HUD
			Transform HUD = GameScreen.Instance.transform.FindChild("HUD");
			if (HUD)
			{
				HUD.gameObject.SetActive(m_bEnabled);
			}
			//Toggles TopPanel 
			Transform TopPanel = GameScreen.Instance.transform.FindChild("TopPanel");
			if (TopPanel)
			{
				TopPanel.gameObject.SetActive(m_bEnabled);
			}
		}
		return (true);
	}
}
