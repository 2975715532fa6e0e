using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The notice shown while the connection is lost. The popup in the scene registers itself; the
/// static calls show and hide it and move it vertically by the offset set.
/// </summary>
public class ConnectivityPopup : MonoBehaviour
{
	private static ConnectivityPopup sm_instance;
	private static float sm_offset;

	[SerializeField]
	private GameObject m_panel;
	[SerializeField]
	private Text m_messageText;
	[SerializeField]
	private LocalizationText m_defaultMessage = new LocalizationText();

	protected void Awake()
	{
		sm_instance = this;
		ApplyOffset();
		m_panel.SetActive(false);
	}

	protected void OnDestroy()
	{
		if (sm_instance == this)
		{
			sm_instance = null;
		}
	}

	/// <summary>
	/// Shows the given message, or the default one for null.
	/// </summary>
	public static void Show(string a_message = null)
	{
		if (sm_instance == null)
		{
			return;
		}
		if (sm_instance.m_messageText != null)
		{
			sm_instance.m_messageText.text = a_message ?? sm_instance.m_defaultMessage.Text;
		}
		sm_instance.m_panel.SetActive(true);
	}

	public static void Hide()
	{
		if (sm_instance != null)
		{
			sm_instance.m_panel.SetActive(false);
		}
	}

	public static void SetOffset(float a_offset)
	{
		sm_offset = a_offset;
		if (sm_instance != null)
		{
			sm_instance.ApplyOffset();
		}
	}

	private void ApplyOffset()
	{
		RectTransform rect = m_panel.GetComponent<RectTransform>();
		if (rect != null)
		{
			rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, sm_offset);
		}
	}
}
