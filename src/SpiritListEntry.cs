/*
 * Shows one spirit in the full spirit list: Init stores a template, and Refresh copies its full
 * icon, name, generic description and level into whichever fields are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpiritListEntry : MonoBehaviour
{
    [Tooltip("Icon for the Spirit")]
    [SerializeField]
    private Image              m_icon;
    [Tooltip("Name text field for the Spirit")]
    [SerializeField]
    private Text               m_nameText;
    [Tooltip("Description text field for the Spirit")]
    [SerializeField]
    private Text               m_descText;
    [Tooltip("Current level text field for the Spirit")]
    [SerializeField] 
    private Text               m_currentLevelText;
    [Tooltip("Transform that turns on/off based on whether the Spirit is summoned")]
    [SerializeField]
    private RectTransform      m_spiritSummonedParent;

    private SpiritTemplateAsset m_spiritTemp;

    public void Init(SpiritTemplateAsset a_spiritTemplate)
    {
        m_spiritTemp = a_spiritTemplate;
        Refresh();
    }

    /// <summary>
    /// Can be called again after a level change. The summoned section is shown only when Level is
    /// above 0, so a spirit at level 0 hides it.
    /// </summary>
    public void Refresh()
    {
        if (m_spiritTemp == null)
        {
            return;
        }

        if (m_icon != null)
        {
            m_icon.sprite = m_spiritTemp.FullIcon;
        }
        if (m_nameText != null)
        {
            m_nameText.text = m_spiritTemp.Name;
        }
        if (m_descText != null)
        {
            m_descText.text = m_spiritTemp.GenericDescription.Text;
        }
        if (m_currentLevelText != null)
        {
            m_currentLevelText.text = m_spiritTemp.Level.ToString();   
        }

        UIUtils.SetActive(m_spiritSummonedParent, m_spiritTemp.Level > 0);
    }
}
