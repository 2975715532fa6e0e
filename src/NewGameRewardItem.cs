/*
 * Shows one reward entry by writing a caption into a Text and an icon into an Image.
 */
using UnityEngine;
using UnityEngine.UI;



public class NewGameRewardItem : MonoBehaviour
{
    [SerializeField]
    protected Text m_itemText;

    [SerializeField]
    protected Image m_itemImage;

    /// <summary>
    /// Each half is skipped when its reference is unassigned, so a row with only text or only an
    /// image still works.
    /// </summary>
    public void SetDisplay(string a_text, Sprite a_icon)
    {
        if (m_itemText != null)
        {
            m_itemText.text = a_text;
        }

        if (m_itemImage != null)
        {
            m_itemImage.sprite = a_icon;
        }
    }
}
