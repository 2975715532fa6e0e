/*
 * Shows a hero's ability icon, name and description. Once the hero is awakened, the panel is drawn
 * in white with the active material; before that it is gray with the inactive material.
 */
using UnityEngine;

public class HeroInspectionAbilityView : HeroInspectionPanelView
{
    public void Display(HeroInstance a_hero)
    {
        m_icon.sprite = a_hero.HeroTemplate.AbilityIconExpandedView;
        m_name.text = a_hero.HeroAbility.AbilityName;
        m_description.text = a_hero.HeroAbility.AbilityDescription;

        if (a_hero.IsAwakened)
        {
            m_background.color = Color.white;
            m_icon.color = Color.white;
            m_icon.material = m_activeMaterial;
        }
        else
        {
            m_background.color = Color.gray;
            m_icon.color = Color.gray;
            m_icon.material = m_inactiveMaterial;
        }
    }
}
