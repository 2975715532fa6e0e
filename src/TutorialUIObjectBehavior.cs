/*
 * Switches a tutorial-controlled UI element between an enabled state and a hidden or locked one.
 * Enable and Disable both update the Enabled flag and then invoke OnStateChangeEvent.
 */
using UnityEngine;
using UnityEngine.UI;

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class TutorialUIObjectBehavior : MonoBehaviour
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject NewUIIcon = null;
	
	public bool Enabled { get { return m_enabled; } }
	private bool m_enabled = false;
	
	[System.Serializable]
	public class OnTutorialStateChange : UnityEngine.Events.UnityEvent {}
	public OnTutorialStateChange OnStateChangeEvent = new OnTutorialStateChange();
	
	public void Enable(bool a_showNewUIIcon = true)
	{
		if (gameObject)
		{
			gameObject.SetActive(true);
		}
		// The icon is switched on only when requested and currently inactive.
		if (a_showNewUIIcon && NewUIIcon && !NewUIIcon.activeSelf)
		{
			NewUIIcon.SetActive(true);
		}
		var button = GetComponent<Selectable>();
		if (button)
		{
			button.interactable = true;
		}
		m_enabled = true;
		OnStateChange();
	}
	public void Disable(UITutorialState a_uiState)
	{
		// Hidden hides both the icon and the object. Locked makes the Selectable non-interactive,
		// or hides the icon when there is none. Other states change only the flag.
		switch (a_uiState.State)
		{
		case TutorialObjUIState.Hidden:
			if (NewUIIcon)
			{
				NewUIIcon.SetActive(false);
			}
			if (gameObject)
			{
				gameObject.SetActive(false);
			}
			break;
		case TutorialObjUIState.Locked:
			var button = GetComponent<Selectable>();
			if (button)
			{
				button.interactable = false;
			}
			else if (NewUIIcon)
			{
				NewUIIcon.SetActive(false);
			}
			break;
		}
		m_enabled = false;
		OnStateChange();
	}
	private void OnStateChange()
	{
		// Invoked after every Enable and Disable, even if nothing visibly changed.
		if (OnStateChangeEvent != null)
		{
			OnStateChangeEvent.Invoke();
		}
	}
}
