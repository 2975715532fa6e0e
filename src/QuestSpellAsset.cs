/*
 * Spell that starts a hero quest. Cast refuses when the spell's hero cannot be found or cannot
 * cast a quest. It also refuses when any hero already has an active quest, showing a popup that
 * names that hero. Otherwise it runs the base cast, whose Process raises the quest-start event and
 * clears the feast hall's casting flag.
 */
using System.Collections.Generic;
using Platform;
using Platform.Utility;
using UnityEngine;

public class QuestSpellAsset : SpellAsset
{
    [SerializeField]
    protected LocalizationText m_questNameText;

    [SerializeField]
    protected LocalizationText m_questDescriptionText;

    public LocalizationText QuestNameText
    {
        get
        {
            return this.m_questNameText;
        }
    }

    public LocalizationText QuestDescriptionText
    {
        get
        {
            return this.m_questDescriptionText;
        }
    }

    public HeroInstance HeroDataInstance
    {
        get
        {
            // The hero is looked up through GameClient on every access, and the result is null
            // while no client exists.
            if (!MonoSingleton<GameClient>.HasInstance)
            {
                return null;
            }
            return MonoSingleton<GameClient>.Instance.GetHeroInstanceByQuestSpell(this);
        }
    }

    public override bool Cast()
    {
        HeroInstance heroDataInstance = this.HeroDataInstance;
        if (heroDataInstance == null || !heroDataInstance.CanCastQuest)
        {
            return false;
        }
        // Only one active quest may exist across all heroes; the first hero found with one is the
        // one named in the popup.
        if (!MonoSingleton<GameClient>.Instance.HeroDataInstances.IsNullOrEmpty())
        {
            foreach (HeroInstance current in MonoSingleton<GameClient>.Instance.HeroDataInstances.Values)
            {
                if (current.HasActiveQuest)
                {
                    L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
                    madlibBlock.AddArg<string>("HERO", current.HeroTemplate.DisplayName);
                    GenericPopupControl.DisplayWindow(null, FeastHallScreen.Instance.CompleteHeroQuestDescription.GetStringWithFormat(madlibBlock), GenericPopupControl.ButtonType.OK, null, null, true);
                    // Returning before base.Cast means no recipe items are checked or consumed for
                    // this refusal.
                    return false;
                }
            }
        }
        return base.Cast();
    }

    public override bool Process()
    {
        this.NotifyStartQuest();
        // Process clears the feast hall's casting flag after notifying, and reports success
        // unconditionally.
        FeastHall.m_instance.IsCastingSpell = false;
        return true;
    }

    public void NotifyStartQuest()
    {
        EventParticipant eventParticipant = new EventParticipant();
        QuestEventData questEventData = new QuestEventData();
        eventParticipant.AddData(questEventData);
        // Resolves the hero again through HeroDataInstance instead of reusing the instance found
        // in Cast.
        questEventData.Hero = this.HeroDataInstance;
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_QUEST_START, eventParticipant);
    }
}
