using UnityEngine;
  
public class ToggleWorldPortalAction : KeyFrameAction 
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnabled = true; 

	/// <summary>
	/// Hides or shows the world progress display so it lines up with the city container animation.
	/// </summary>
	public override bool RunCommand(GameActionContext a_context)
	{
        // Toggling off world portal progress UI as a means to time it with when the city
        // container is animating.
        if (GameScreen.Instance && GameScreen.Instance.ProgressionUI != null)
        {
            GameScreen.Instance.ProgressionUI.gameObject.SetActive(m_bEnabled);
        }
        return (true);
	}
}
