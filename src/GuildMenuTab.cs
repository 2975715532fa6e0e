using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class that represents a tab used in the navigation tabs on the guild window
/// </summary>
public class GuildMenuTab : MonoBehaviour
{
	[SerializeField]
	[Tooltip("Toggle used for the selection of the tab")]
	private Toggle m_toggle;

	[SerializeField]
	[Tooltip("Animator for the tab")]
	private Animator m_animator;

	/// <summary>
	/// Assigned by the tab's owner; it receives this tab so a single handler can serve every tab.
	/// </summary>
	public Action<GuildMenuTab> OnTabClicked;

	/// <summary>
	/// Sets whether or not the tab is selected (the toggle should be on)
	/// </summary>
	/// <param name="a_selected"></param>
	public void SetSelected(bool a_selected)
	{
		if (m_toggle != null)
		{
			m_toggle.isOn = a_selected;
		}

		if (m_animator != null)
		{
			// The animator parameter name "Active" has to match the parameter defined on the tab's
			// animator controller.
			m_animator.SetBool("Active", a_selected);
		}
	}

	/// <summary>
	/// Only raises OnTabClicked; the toggle and animator state change when the owner calls
	/// SetSelected.
	/// </summary>
	public void HandleTabClicked()
	{
		if (OnTabClicked != null)
		{
			OnTabClicked(this);
		}
	}
}
