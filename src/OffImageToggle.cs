/*
 * Shows the assigned image only while the toggle is off. Start applies the current state once and
 * then follows each change through the toggle's value-changed event.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Logging;

[RequireComponent(typeof(Toggle))]
public class OffImageToggle : MonoBehaviour
{
	#region inspector variables

	[SerializeField] protected Toggle m_toggle;
	[SerializeField] protected Image m_offImage;

	#endregion

	#region functions

	private bool IsOn
	{
		get
		{
			return !m_toggle.isOn;
		}
	}
	
	void Start()
	{
		ToggleValueChangedHandler(m_toggle.isOn);
		m_toggle.onValueChanged.AddListener(ToggleValueChangedHandler);
	}
	
	void OnDestroy()
	{
		m_toggle.onValueChanged.RemoveListener(ToggleValueChangedHandler);
	}

	public void ToggleValueChangedHandler(bool a_on)
	{
		m_offImage.gameObject.SetActive(!a_on);
	}
	
	#endregion
}
