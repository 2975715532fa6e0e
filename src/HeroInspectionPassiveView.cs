/*
 * Shows or hides a hero's hidden-talent panel and sets its name and description labels from
 * localized texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroInspectionPassiveView: MonoBehaviour
{
    [SerializeField] protected LocalizedText m_name = null;
    [SerializeField] protected LocalizedText m_description = null;
    [SerializeField] protected LocalizationText m_defaultHiddenTalentName = null;
    [SerializeField] protected LocalizationText m_defaultHiddenTalentDesc = null;
    [SerializeField] protected LocalizationText m_fighterHiddenTalentName = null;
    [SerializeField] protected LocalizationText m_fighterHiddenTalentDesc = null;

    public void Display(HeroInstance a_hero)
    {
        // The panel appears only for a non-null hero at level 200 or more with UseHeroDPT set. For
        // example, a hero at level 199 hides it.
        bool displayPassive = a_hero != null && a_hero.HeroLevel >= 200 && a_hero.UseHeroDPT;
        // This sets the active state of this component's object, so a hidden panel keeps its old
        // text but is not visible.
        UIUtils.SetActive(this, displayPassive);
        if (displayPassive)
        {
            //Hidden talent for hero class
            if(!a_hero.UseHeroDPT)
            {
                UIUtils.SetText(m_name, m_fighterHiddenTalentName);
                UIUtils.SetText(m_description, m_fighterHiddenTalentDesc);
            }
            else
            {
                UIUtils.SetText(m_name, m_defaultHiddenTalentName);
                UIUtils.SetText(m_description, m_defaultHiddenTalentDesc);
            }
        }
    }
}
