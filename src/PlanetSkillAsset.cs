/*
 * Serialized planet skill template holding a localized name and description, an icon, a skill
 * point cost and one effect. Its effect is applied to a hero or removed through the EffectManager
 * singleton. Its description is formatted from that effect's display values. A separate method
 * spends skill points and logs the change to analytics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Utility;
using Platform;
using L10N;
using Logger = Platform.Logging.Logger;

[Serializable]
public class PlanetSkillAsset : TemplateObject
{
    private const string SUBSYSTEM = "PlanetSkillAsset";

    [SerializeField]
    private LocalizationText m_name;
    [SerializeField]
    private LocalizationText m_description;
    [SerializeField]
    private Sprite m_icon;
    [SerializeField]
    private int m_skillPointCost;
    [SerializeField]
    private ClickerEffects.ClickerEffect m_effect = new ClickerEffects.ClickerEffect();


    public LocalizationText Name
    {
        get { return m_name; }
    }

    public LocalizationText Description
    {
        get { return m_description; }
    }

    public string GetDescription()
    {
        MadlibBlock block = new MadlibBlock();

        var displayInfoList = new List<DisplayInfo>();
        // A new EventParticipant with no hero data attached is passed, so the display values are
        // gathered without any hero context.
        m_effect.m_effectResults.GetDisplayInfo(new EventParticipant(), ref displayInfoList);
        // Only MadlibDisplayInfo entries are added to the block; other display info types are
        // skipped. The block is then handed to Description's GetStringWithFormat.
        foreach (DisplayInfo info in displayInfoList)
        {
            MadlibDisplayInfo madInfo = info as MadlibDisplayInfo;
            if (madInfo != null)
            {
                madInfo.AddToBlock(ref block);
            }
        }

        // Get the description
        string baseDescription = Description.GetStringWithFormat(block);
        return baseDescription;
    }

    public Sprite Icon
    {
        get { return m_icon; }
    }

    public int Cost
    {
        get { return m_skillPointCost; }
    }

    public ClickerEffects.ClickerEffect Effect
    {
        get { return m_effect; }
    }

    public void Activate(HeroInstance a_hero)
    {
        // Wraps the hero in HeroEventData with an event count of 1 and applies the effect through
        // EffectManager.
        EventParticipant participant = new EventParticipant();
        HeroEventData heroEventData = new HeroEventData();
        heroEventData.HeroData = a_hero;
        heroEventData.EventCount = 1;
        participant.AddData(heroEventData);

        Singleton<EffectManager>.Instance().ApplyEffect(participant, Effect);
    }

    public void Deactivate()
    {
        // Removes by the same m_effect instance that Activate applied, so the two calls pair up by
        // object.
        Singleton<EffectManager>.Instance().RemoveEffect(Effect);
    }

    public bool SubtractSkillPoints(BigInteger a_cost, string a_gameDetails, PlanetSkillAsset a_skillTemplate)
    {
        Logger.LogStatus(SUBSYSTEM, "SubtractSkillPoints - start");
        // Returns false before any purchase is created or points are spent when there is no
        // GameClient instance or global stats are not loaded.
        if (!MonoSingleton<GameClient>.HasInstance ||
           !GlobalStats.Loaded)
        {
            Logger.LogStatus(SUBSYSTEM, "SubtractSkillPoints - stats are not loaded returning");
            return false;
        }

        Logger.LogStatus(SUBSYSTEM, "SubtractSkillPoints - creating purchase info");
        // The cost is converted with IntValue for the purchase record. The template id comes from
        // a_skillTemplate rather than this asset, so that argument must not be null.
        Accounting.PurchaseInfo purchase = GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Consume, GameClient.GameItemType.HERO_SKILL_TEMPLATE, a_cost.IntValue(), a_skillTemplate.UTID, a_gameDetails);

        Logger.LogStatus(SUBSYSTEM, "SubtractSkillPoints - spending SkillPoints");
        bool result = MonoSingleton<GameClient>.Instance.SpendSkillPoints(a_cost, purchase);
        // Analytics is logged whether or not SpendSkillPoints succeeded.
        Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("SKILL_POINT_CHANGE",
                                                                       purchase.templateId,
                                                                       GlobalStats.NewGameCount.Value,
                                                                       "assign",
                                                                       purchase.quantity);
        Logger.LogStatus(SUBSYSTEM, "SubtractSkillPoints - end " + result.ToString());
        return result;
    }
}
