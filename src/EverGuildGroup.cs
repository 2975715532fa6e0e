/*
 * Base for collapsible guild list panels: the list parent's active state is the visibility, kept
 * in step with the animator's "bOpen" flag, with helpers for count labels and scrolling to the
 * top. Enabling the component always forces the list open.
 */
using Platform.Logging;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class EverGuildGroup : MonoBehaviour
{
	public const string SUBSYSTEM = "EverGuildGroup";

	[SerializeField]
	protected Transform m_listParent;

	[SerializeField]
	protected ScrollRect m_scrollRect;

	[Tooltip("Animator for the toggle UI")]
	[SerializeField]
	protected Animator m_toggleAnimator;

	#region Properties
	public bool EntriesVisible
	{
		get { return m_listParent != null && m_listParent.gameObject.activeSelf; }
	}
	#endregion

	#region MonoBehaviour
	protected virtual void Awake()
	{
		
	}

	protected virtual void OnEnable()
	{
		// Forced so the animator flag is written again even when the list is already active.
		SetMembersVisible(true, true);
	}

	protected virtual void OnDestroy()
	{
		
	}
	#endregion

	protected virtual void DisplayEmptyMessage(bool a_empty)
	{

	}

	protected void SetCountText(LocalizedText a_text, int a_count, int a_max)
	{
		if (a_text != null)
		{
			// Cleared first so arguments from an earlier call are not kept.
			a_text.MadLibs.Clear();
			a_text.MadLibs.AddArg<int>("TOTAL", a_count);
			a_text.MadLibs.AddArg<int>("MAX", a_max);
			a_text.RefreshText();
		}
	}

	#region Methods
	/// <summary>
	/// Waits one frame, then sets the normalized position to 1, which is the top of a vertical
	/// ScrollRect.
	/// </summary>
	protected IEnumerator ScrollToTopCR()
	{
		yield return null;

		if (m_scrollRect != null)
		{
			m_scrollRect.verticalNormalizedPosition = 1.0f;
		}
	}

	public virtual void SetMembersVisible(bool a_enabled, bool a_force = false)
	{
		// Without force, a request that matches the current state changes nothing.
		if(EntriesVisible == a_enabled && !a_force)
		{
			return;
		}

		if (m_listParent != null)
		{
			m_listParent.gameObject.SetActive(a_enabled);
		}

		if (m_toggleAnimator != null)
		{
			m_toggleAnimator.SetBool("bOpen", a_enabled);
		}
	}
	#endregion

	#region Callbacks
	public void OnToggleDisplayClicked()
	{
		SetMembersVisible(!EntriesVisible);
	}
	#endregion
}
