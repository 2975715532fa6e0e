using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an ad-style loading background: its picture always, its title and description only
/// when asked to.
/// </summary>
public class AdBackgroundUI : MonoBehaviour
{
	[SerializeField]
	private Image m_image;
	[SerializeField]
	private Text m_titleText;
	[SerializeField]
	private Text m_descriptionText;

	public void SetDisplay(EverUIPatching.BackgroundDisplay a_display, bool a_showText)
	{
		m_image.sprite = a_display.DisplaySprite;
		m_titleText.text = a_display.DisplayTitleText;
		m_descriptionText.text = a_display.DisplayDescriptionText;
		m_titleText.gameObject.SetActive(a_showText);
		m_descriptionText.gameObject.SetActive(a_showText);
	}
}
