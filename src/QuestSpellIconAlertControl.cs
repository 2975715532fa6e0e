/*
 * Shows the alert on a quest spell card when its hero has a new quest for that spell or a
 * completed quest; with no card or spell, the alert is left as it was.
 */
#region

using UnityEngine;

#endregion

public class QuestSpellIconAlertControl : IconAlertControl
{
    public QuestSpellCard m_spellCard;

    protected override void AlertUpdate()
    {
        if (m_spellCard == null || m_spellCard.QuestSpell == null)
        {
            return;
        }

        SetAlertActive(
            IconAlertControl.HasNewHeroQuestToAlert(m_spellCard.QuestSpell, m_spellCard.QuestSpell.HeroDataInstance) ||
            IconAlertControl.HasCompletedHeroQuestToAlert(m_spellCard.QuestSpell.HeroDataInstance));
    }
}
