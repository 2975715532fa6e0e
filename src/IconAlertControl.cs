/*
 * Base class for icon alert badges. It shows or hides m_alertImage from a check chosen by the
 * serialized m_alertType, and subclasses can override AlertUpdate with their own checks. Every
 * enabled instance hooks its AlertUpdate to one static shared timer, and OnAlertActive fires only
 * when the badge actually changes state. The static Has… checks are shared, so subclasses can
 * combine them.
 */
using System.Collections.Generic;




using UnityEngine;
using System;

public class IconAlertControl : MonoBehaviour
{
    #region Editor Variables
    [SerializeField] protected GameObject m_alertImage;
    [SerializeField] private Type m_alertType;
    #endregion

	/// <summary>
	/// One timer for all instances. The first OnEnable creates it, and it is kept after every
	/// subscriber leaves.
	/// </summary>
	private static GameUtils.SharedTimer m_timer;
    /// <summary>
    /// Receives the new visibility, and only when it changes.
    /// </summary>
    public Action<bool> OnAlertActive;
    public bool IsAlertActive { get { return m_alertImage.activeSelf; } }

    public enum Type
    {
        NONE,
        MAIL,
        STORE,
        TIME_GATE,
        ACHIEVEMENTS,
        HOMEWORLD
    }

    protected virtual void Start()
	{
        AlertUpdate();
	}

    protected virtual void OnEnable()
    {
        if(m_timer == null)
		{
            m_timer = new GameUtils.SharedTimer("AlertUpdate", 0.1f, true, 3.0f);
        }

		// Subscribes the virtual method, so a subclass override is what the timer calls.
		m_timer.m_timedEvent += AlertUpdate;
    }
    
    protected virtual void OnDisable()
	{
		if(m_timer != null)
		{
			m_timer.m_timedEvent -= AlertUpdate;
		}		
    }

    protected virtual void AlertUpdate()
    {
        // NONE has no case, so the badge is left as it is.
        switch (m_alertType)
        {
            case Type.TIME_GATE:
                SetAlertActive(HasTimeGate());
                break;
            case Type.MAIL:
                SetAlertActive(HasMailToAlert());
                break;
            case Type.STORE:
                SetAlertActive(Singleton<EverStoreManager>.Instance().IsSaleActive);
                break;
            case Type.ACHIEVEMENTS:
                SetAlertActive(HasAchievementToAlert());
                break;
            case Type.HOMEWORLD:
                SetAlertActive(HomeworldMapAlert());
                break;
        }
    }

    protected virtual void SetAlertActive(bool a_active)
    {
        if (m_alertImage == null)
        {
            return;
        }
        // Returning early on no change keeps OnAlertActive from firing on every timer tick.
        if (m_alertImage.activeSelf == a_active)
        {
            return;
        }

        m_alertImage.SetActive(a_active);

        OnAlertActivated();
    }

    private void OnAlertActivated()
    {
        if (OnAlertActive != null)
        {
            OnAlertActive(m_alertImage.activeSelf);
        }
    }

    public static bool HasAchievementToAlert()
    {
        return AchievementsManger.Instance().HasAwardPending;
    }

    public static bool HasQuestToAlert()
    {
        // Checks in dictionary order. A collectable quest on any hero reached first returns true,
        // but the first hero met with an active quest ends the whole check with false, so the
        // quest spells below are not looked at.
        foreach(var heroPair in Platform.Utility.MonoSingleton<GameClient>.Instance.HeroDataInstances)
        {
            if (HasCompletedHeroQuestToAlert(heroPair.Value))
            {
                return true;
            }

            if (heroPair.Value.HasActiveQuest)
            {
                return false;
            }
        }

        // Reached only when no hero has an active quest. It then alerts if a collected quest
        // spell's hero can enter a quest and the spell can be cast.
        List<SpellAsset> spells = InventoryManager.GetCollectedSpells(SpellTab.Quest);
        foreach (QuestSpellAsset questSpell in spells)
        {
            if (questSpell == null) { continue; }
            if (HasNewHeroQuestToAlert(questSpell, questSpell.HeroDataInstance))
            {
                return true;
            }
        }
        
        return false;
    }

    public static bool HasMailToAlert()
    {
        return MailboxDisplay.HasUnreadMail;
    }

    public static bool HasNewHeroQuestToAlert(SpellAsset a_questSpell, HeroInstance a_hero)
    {
        if (a_hero == null || a_questSpell == null)
        {
            return false;
        }

        // All three conditions must hold, so an affordable spell for a hero already questing gives
        // no alert.
        if (a_hero.CanEnterQuest() && !a_hero.HasActiveQuest && a_questSpell.CanCast())
        {
            return true;
        }

        return false;
    }

    public static bool HasCompletedHeroQuestToAlert(HeroInstance a_hero)
    {
        if (a_hero == null)
        {
            return false;
        }

        if (a_hero.CanCollectQuest())
        {
            return true;
        }

        return false;
    }

    public static bool HasUpgradesToAlert()
    {
        if (FeastHall.m_instance == null ||
            FeastHall.m_instance.FeastHallProgression.FeastHallUpgradeLevels == null ||
            FeastHall.m_instance.FeastHallProgression.FeastHallUpgradeLevels.Count == 0)
        {
            return false;
        }

        int feastHallLevel = FeastHall.m_instance.GetFeastHallCurrentLevel();
        // The current level is used as the index of the next upgrade. With 3 upgrades, level 3
        // means all are bought and gives false, while level 1 checks index 1.
        if (feastHallLevel >= FeastHall.m_instance.FeastHallProgression.FeastHallUpgradeLevels.Count)
        {
            return false;
        }

        SpellAsset feastHallUpgradeLevel = FeastHall.m_instance.FeastHallProgression.FeastHallUpgradeLevels[feastHallLevel]; // At 0 index, we have our first feasthall level. 
        bool canCastUpgrade = feastHallUpgradeLevel.CanCast();

        return canCastUpgrade;
    }

    public static bool HasRelicToAlert()
    {
        // Alerts only after at least one relic is collected. It then scans the whole relic
        // catalogue, not just the collected relics, for one that can be cast.
        if(InventoryManager.GetCollectedSpells(SpellTab.Relic).Count == 0)
        {
            return false;
        }

        List<ItemAsset> relicSpells = InventoryManager.GetSpellCatalogue(SpellTab.Relic);

        if(!relicSpells.IsNullOrEmpty())
        {
            foreach(ItemAsset spell in relicSpells)
            {
                if (spell != null)
                {
                    RelicSpellAsset relicSpell = spell as RelicSpellAsset;
                    if (relicSpell != null && relicSpell.CanCast())
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public static bool HasCauldronToAlert(List<ItemAsset> a_cauldronItems)
    {
        if (a_cauldronItems.IsNullOrEmpty())
        {
            return false;
        }
        // A cauldron at its maximum level never alerts.
        if (FeastHall.m_instance.CauldronLevel >= FeastHall.m_instance.MaxCauldronLevel)
        {
            return false;
        }

        Stat<BigInteger> formula = GlobalStats.Table.GetStat<BigInteger>("CauldronLevelXPFormula");
        Stat<BigInteger> currentXp = GlobalStats.Table.GetStat<BigInteger>("CurrentCauldronEXP");

        // Adds up the XP of every owned item, weighting each by the quantity held, and skips null
        // entries and items with zero quantity.
        int totalMaxXp = 0;
        for (int i = 0; i < a_cauldronItems.Count; ++i)
        {
            ItemAsset item = a_cauldronItems[i];
            int inventoryQuantity = item != null ? InventoryManager.GetQuantity(item.TID) : 0;
            if (item != null && inventoryQuantity > 0)
            {
                totalMaxXp += item.Experience * inventoryQuantity;
            }
        }

        // Compares the total with the XP still needed. With 4 items at 50 XP, a formula value of
        // 500 and 350 current XP: 200 >= 150, so the alert shows.
        if (totalMaxXp >= formula.Value - currentXp.Value)
        {
            return true;
        }

        return false;
    }

    public static bool HasTimeGate()
    {
        // Without a time gate manager there is nothing to alert.
        if (Platform.Utility.MonoSingleton<TimeGateManager>.HasInstance)
        {
            if (Platform.Utility.MonoSingleton<TimeGateManager>.Instance.CanActivateTimeGateKey || Platform.Utility.MonoSingleton<TimeGateManager>.Instance.HasReadyTimeGate)
            {
                return true;
            }
        }
        return false;
    }

    public static bool HomeworldMapAlert()
    {
        return false;
    }
}
