using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// How full the away-gold vault is: a fill bar and a whole percent label.
/// </summary>
public class AwayArrowPercentCompleteUI : MonoBehaviour
{
	[SerializeField]
	private Image m_fillImage;
	[SerializeField]
	private Text m_percentText;

	/// <summary>
	/// Takes a fraction, clamped to 0..1: 0.25 shows "25%".
	/// </summary>
	public void SetPercent(float a_percent)
	{
		float percent = Mathf.Clamp01(a_percent);
		if (m_fillImage != null)
		{
			m_fillImage.fillAmount = percent;
		}
		m_percentText.text = Mathf.FloorToInt(percent * 100.0f) + "%";
	}
}
