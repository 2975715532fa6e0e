/*
 * Manages spirit templates and their saved inventory: loading levels, summoning, levelling up,
 * rerolling the offered spirits and keeping global essence and summon totals in step.
 * LoadFromPersistence binds the saved inventory and initializes each template from shared or
 * overridden stats. Methods that need an inventory and find none build an in-memory one with every
 * spirit available. Summons and level-ups spend essence through the GameClient singleton, and
 * rerolls spend gems. Each accepted summon or level-up is written to the inventory and followed by
 * a UI event.
 */
using System.Collections.Generic;
using Platform.Analytics;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Accounting;

///<summary>
/// Holds the data on how the progression of spirits is calculated and persisted.
///</summary>
public class SpiritProgressionAsset : TemplateObject
{
    /// <summary>
    /// Every template this asset manages; lookups by UTID or debug name, and the totals, walk this
    /// list in order.
    /// </summary>
    [SerializeField]
    private List<SpiritTemplateAsset> m_spiritList = new List<SpiritTemplateAsset>();

    /// <summary>
    /// While set and still at level 0 or below, ShouldForceFirstSpiritSummon returns true.
    /// </summary>
    [SerializeField]
    private SpiritTemplateAsset m_forceSpiritSummonFirst = null;

    /// <summary>
    /// Base stats shared by spirits without overrides; its table also yields the reroll cost.
    /// </summary>
    [SerializeField]
    private StatsContainer m_stats;

    /// <summary>
    /// Rerolls are allowed only while at least this many spirits remain available; with 4, having
    /// three left blocks rerolling.
    /// </summary>
    [SerializeField]
    private int m_spiritsRequiredToAllowReroll = 4;

    /// <summary>
    /// Null until LoadFromPersistence finds saved data or a method builds a fresh inventory on
    /// demand.
    /// </summary>
    private SpiritInventoryPersistData m_spiritInventoryPersistData;
    
    #region Public Interfaces

    public List<SpiritTemplateAsset> SpiritList
    {
        get 
        {
            return m_spiritList; 
        }
    }

    public SpiritInventoryPersistData SpiritInventory
    {
        get 
        {
            return m_spiritInventoryPersistData; 
        }
    }

    public SpiritTemplateAsset ForcedFirstSpirit
    {
        get
        {
            return m_forceSpiritSummonFirst;
        }
    }

    public void LoadFromPersistence()
    {
        // Without the template list or base stats, nothing is loaded and the inventory stays as it
        // was.
        if (SpiritList == null || m_stats == null)
        {
            Logger.LogError("Spirit", "LoadFromPersistence - SpiritList/Stats is null!");
            return;
        }

        // This may come back null, in which case every spirit below is given level 0.
        m_spiritInventoryPersistData = Singleton<PersistenceManager>.Instance().GetObject<SpiritInventoryPersistData>(null, false);

        m_stats.ResetStatsTable();

        foreach (SpiritTemplateAsset spirit in SpiritList)
        {
            //override system changes
            StatsContainer tempStats = m_stats;

            // A spirit with overrides gets its own clone of the base stats, with its override
            // stats replacing same-named ones; the override table is then reset. Spirits without
            // overrides all share the single m_stats instance.
            if (spirit.StatsOverrides != null)
            {
                tempStats = m_stats.Clone();
                tempStats.Table.MergeWith(spirit.StatsOverrides.Table);
                spirit.StatsOverrides.ResetStatsTable();
            }

            spirit.Initialize(tempStats);

            if (m_spiritInventoryPersistData != null)
            {
                SpiritPersistData persistData = m_spiritInventoryPersistData.FindSpirit(spirit.UID);
                // A spirit missing from the saved data starts at level 0 and is added to the
                // inventory as available.
                if (persistData == null)
                {
                    spirit.Level = 0;
                    m_spiritInventoryPersistData.AddAvailableSpirit(spirit);
                }
                else
                {
                    spirit.Level = persistData.m_level;
                }
            }
            else
            {
                spirit.Level = 0;
            }
        }

        // Both totals are computed from the levels just assigned, so they must run after the loop.
        CalculateTotalEssenceSpent();
        UpdateTotalSpiritsSummoned();
    }

    public void ResetPersistence()
    {
        // Clears the saved inventory and each spirit's talent data; template levels are left
        // unchanged.
        if (m_spiritInventoryPersistData != null)
        {
            m_spiritInventoryPersistData.Clear();
        }

        for (int i = 0; i < m_spiritList.Count; i++)
        {
            SpiritTemplateAsset spirit = m_spiritList[i];

            if (spirit != null)
            {
                spirit.Talent.ResetData();
            }
        }
    }

    public List<SpiritTemplateAsset> GetSummonedSpirits()
    {
        if (m_spiritInventoryPersistData == null)
        {
            InitializeSpiritInventory();
        }

        List<SpiritTemplateAsset> summonedSpirits = new List<SpiritTemplateAsset>();
        
        // Saved IDs are mapped back to templates by UTID, and IDs with no template in the list are
        // dropped.
        foreach (SpiritPersistData spirit in m_spiritInventoryPersistData.SummonedSpirits)
        {
            SpiritTemplateAsset spiritTemplate = FindSpirit(spirit.m_spiritID);
            if (spiritTemplate != null)
            {
                summonedSpirits.Add(spiritTemplate);
            }
        }

        return summonedSpirits;
    }

    public SpiritTemplateAsset FindSpirit(uint a_spiritID)
    {
        return m_spiritList.Find(spirit => spirit.UTID == a_spiritID);
    }

    public SpiritTemplateAsset GetSpirit(string a_debugName)
    {
        if (m_spiritList == null)
        {
            return null;
        }

        foreach (SpiritTemplateAsset spirit in m_spiritList)
        {
            // Compares debug names ignoring case under the current culture; the first match wins.
            if (spirit.DebugName.Equals(a_debugName, System.StringComparison.CurrentCultureIgnoreCase))
            {
                return spirit;
            }
        }

        return null;
    }

    public bool ShouldForceFirstSpiritSummon()
    {
        if (m_forceSpiritSummonFirst != null && m_forceSpiritSummonFirst.Level <= 0)
        {
            return true;
        }

        return false;
    }

    public bool CanSummon(SpiritTemplateAsset a_template)
    {
        // With no inventory, summoning is allowed without checking the template or its cost.
        if (m_spiritInventoryPersistData == null)
        {
            return true;
        }

        //Check if we have already summoned it
        if (a_template == null || m_spiritInventoryPersistData.IsSummoned(a_template.UTID))
        {
            return false;
        }

        //Check if we can afford it
        BigInteger cost = a_template.GetSummonCost();
        BigInteger currentEssence = GetCurrentEssence();

        // Affordable when current essence is at least the cost; with no GameClient, essence counts
        // as zero.
        if (currentEssence >= cost)
        {
            return true;
        }

        return false;
    }

    public bool HasSummonedAllSpirits()
    {
        if (m_spiritInventoryPersistData == null)
        {
            return false;
        }

        return !m_spiritInventoryPersistData.AnySpiritsAvailable;
    }

    public bool IsRerollAllowed()
    {
        if (m_spiritInventoryPersistData == null)
        {
            return true;
        }

        return m_spiritInventoryPersistData.AvailableSpiritCount >= m_spiritsRequiredToAllowReroll;
    }

    public bool CanAffordReroll()
    {
        return MonoSingleton<GameClient>.Instance.Gems.CanAfford(GetRerollCost());
    }

    public bool CanReroll()
    {
        if (!IsRerollAllowed())
        {
            return false;
        }

        return CanAffordReroll();
    }

    public bool RerollSpirits(ref List<SpiritTemplateAsset> a_spirits)
    {
        if (m_spiritInventoryPersistData == null)
        {
            InitializeSpiritInventory();
        }

        // Requires both the available-spirit minimum and enough gems for the current reroll cost.
        if (!CanReroll())
        {
            return false;
        }

        BigInteger cost = GetRerollCost();

        bool result = MonoSingleton<GameClient>.Instance.SpendGem(
            cost,
            GameClient.CreatePurchaseInfo(Ledger.Reason.Consume, "Reroll Spirits", GameClient.GameItemType.REROLL, 0u)
            );

        // The inventory's reroll of the passed list runs only after the gems were spent; a failed
        // spend leaves the list untouched.
        if (!result)
        {
            return false;
        }

        m_spiritInventoryPersistData.RerollSpirits(ref a_spirits);

        return true;
    }

    public void SelectSpirits(ref List<SpiritTemplateAsset> a_spirits)
    {
        if (m_spiritInventoryPersistData == null)
        {
            InitializeSpiritInventory();
        }

        m_spiritInventoryPersistData.SelectSpirits(ref a_spirits);
    }

    public bool SummonSpirit(SpiritTemplateAsset a_spiritTemplate, bool a_byPassCost = false)
    {
        Logger.LogStatus("SpiritProgressionAsset", "SummonSpirit - start " + a_spiritTemplate.TID);

        if (m_spiritInventoryPersistData == null)
        {
            Logger.LogStatus("SpiritProgressionAsset", "SummonSpirit - initializing spirit inventory " + a_spiritTemplate.TID);
            InitializeSpiritInventory();
        }

        //Check if we can summon it
        if (m_spiritInventoryPersistData.IsSummoned(a_spiritTemplate.UTID))
        {
            Logger.LogStatus("SpiritProgressionAsset", "SummonSpirit - spirit is already summoned" + a_spiritTemplate.TID);
            return false;
        }

        // Stays zero when the cost is bypassed, so the inventory records a zero cost for that
        // summon.
        BigInteger cost = BigInteger.CreateWithValueZero;
        if (!a_byPassCost)
        {
            //Subtract it's essence cost and save it to persist data
            cost = a_spiritTemplate.GetSummonCost();

            // Essence is spent before any state changes, so a failed spend returns false with the
            // spirit untouched.
            bool spent = SubtractEssence(cost, true, "Summon Spirit", a_spiritTemplate);
            if (!spent)
            {
                return false;
            }
        }
        else
        {
            Logger.LogStatus("SpiritProgressionAsset", "SummonSpirit - bypassing cost" + a_spiritTemplate.TID);
        }


        //InitializeSpirit
        Logger.LogStatus("SpiritProgressionAsset", "SummonSpirit - initializing spirit" + a_spiritTemplate.TID);
        // Level 1 is the lowest level that LevelUpSpirit and CalculateTotalEssenceSpent treat as
        // summoned.
        a_spiritTemplate.Level = 1;

        m_spiritInventoryPersistData.SummonSpirit(a_spiritTemplate, cost.ToDisplayString());
        
        //global stuff
        Logger.LogStatus("SpiritProgressionAsset", "SummonSpirit - calling UpdateTotalSpriritsSummoned" + a_spiritTemplate.TID);
        // Sets the lifetime count to the inventory's current summoned count rather than adding
        // one.
        UpdateTotalSpiritsSummoned();
        
        //update the UI
        Logger.LogStatus("SpiritProgressionAsset", "SummonSpirit - calling notification" + a_spiritTemplate.TID);
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE);
        Logger.LogStatus("SpiritProgressionAsset", "SummonSpirit - end " + a_spiritTemplate.TID);
        return true;
    }

    public bool LevelUpSpirit(SpiritTemplateAsset a_template, int a_targetLevel, bool a_bypassCost = false)
    {
        // Level 0 means not summoned, so only summoned spirits can level up, and only to a level
        // the template accepts.
        if (a_template == null || a_template.Level == 0 || !a_template.IsValidLevel(a_targetLevel))
        {
            return false;
        }

        BigInteger levelUpCost = BigInteger.CreateWithValueZero;
        if (!a_bypassCost)
        {
            levelUpCost = a_template.GetLevelUpCost(a_targetLevel);
            // The cost for the target level is spent first; if that fails, the level and saved
            // data stay unchanged.
            if (!SubtractEssence(levelUpCost, true, "Level Up Spirit", a_template))
            {
                return false;
            }
        }

        a_template.Level = a_targetLevel;
        //Save Progress
        m_spiritInventoryPersistData.UpdateSpirit(a_template.UTID, a_targetLevel);
        // Records the UTID, the new level and the cost paid, which reads as zero when the cost was
        // bypassed.
        Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("SPIRIT_UPGRADE_V2", new object[] {a_template.UTID, a_targetLevel, levelUpCost.ToDisplayString()});
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE);
        return true;
    }

    public int GetNumberOfPurchasedSpirits()
    {
        if (m_spiritInventoryPersistData == null || SpiritList == null || m_stats == null)
        {
            return 0;
        }
        
        return m_spiritInventoryPersistData.SummonedSpiritCount;
    }
    #endregion Public Interfaces

    public BigInteger GetRerollCost()
    {
        BigInteger cost = BigInteger.CreateWithValueZero;

        // Missing stats give a zero cost.
        if (m_stats == null || m_stats.Table == null)
        {
            return cost;
        }

        // With no inventory yet, no rerolls have been made, so the count is taken as 0.
        long rerollCount = m_spiritInventoryPersistData != null ? m_spiritInventoryPersistData.RerollCount : 0;
        // NumRerolls holds the reroll count only while the cost stat is read and is then put back
        // to 0, so the shared table keeps 0 between calls. For example, after two rerolls the cost
        // is read with NumRerolls at 2.
        m_stats.Table.GetStat<long>("NumRerolls").Set(rerollCount);
        cost = m_stats.Table.GetStat<BigInteger>("SpiritRerollCost").Value;
        m_stats.Table.GetStat<long>("NumRerolls").Set(0);
        return cost;
    }

    #region Private Interfaces
    private void InitializeSpiritInventory()
    {
        Logger.LogStatus("SpiritProgressionAsset", "InitializeSpiritInventory - start");

        // The fresh inventory lists every template as available, is not loaded from persistence
        // and leaves template levels as they are.
        m_spiritInventoryPersistData = new SpiritInventoryPersistData();

        foreach (SpiritTemplateAsset spiritTemplate in m_spiritList)
        {
            m_spiritInventoryPersistData.AddAvailableSpirit(spiritTemplate);
        }

        Logger.LogStatus("SpiritProgressionAsset", "InitializeSpiritInventory - end");
    }

    private bool SubtractEssence(BigInteger a_cost, bool a_countsTowardTotalSpent, string gameDetails, SpiritTemplateAsset a_template)
    {
        Logger.LogStatus("SpiritProgressionAsset", "SubtractEssence - start");
        // Returns false without spending until the GameClient exists and global stats are loaded.
        if (!MonoSingleton<GameClient>.HasInstance || !GlobalStats.Loaded)
        {
            Logger.LogStatus("SpiritProgressionAsset", "SubtractEssence - stats are not loaded returning");
            return false;
        }

        Logger.LogStatus("SpiritProgressionAsset", "SubtractEssence - creating purchase info");

        // Describes the spend as one spirit-template item, carrying the template's UID and the
        // action label.
        PurchaseInfo purchaseInfo = GameClient.CreatePurchaseInfo(
            Ledger.Reason.Consume, 
            GameClient.GameItemType.SPIRIT_TEMPLATE,
            1,
            a_template.UID,
            gameDetails);
        
        Logger.LogStatus("SpiritProgressionAsset", "SubtractEssence - spending essence");
        bool spendResult = MonoSingleton<GameClient>.Instance.SpendEssence(
            a_cost, 
            a_countsTowardTotalSpent, 
            purchaseInfo
            );

        Logger.LogStatus("SpiritProgressionAsset", "SubtractEssence - end " + spendResult);
        return spendResult;
    }

    private BigInteger GetCurrentEssence()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            return MonoSingleton<GameClient>.Instance.CurrentEssence;
        }

        return BigInteger.CreateWithValueZero;
    }

    private void CalculateTotalEssenceSpent()
    {
        // Skipped until the GameClient exists and global stats are loaded, which leaves the stored
        // total unchanged.
        if (!MonoSingleton<GameClient>.HasInstance || !GlobalStats.Loaded)
        {
            return;
        }
        // Summons are priced by position: each summoned spirit, in list order, takes the next
        // summon index. With A at level 0, B at 3 and C at 1, B adds GetSummonCost(0) plus
        // GetLevelUpCost(3, 1), and C adds GetSummonCost(1).
        int summonCount = 0;

        BigInteger totalEssenceSpent = BigInteger.CreateWithValueZero;
        foreach (SpiritTemplateAsset spirit in SpiritList)
        {
            if (spirit.Level > 0)
            {
                totalEssenceSpent += spirit.GetSummonCost(summonCount++);
            }

            if (spirit.Level > 1)
            {
                totalEssenceSpent += spirit.GetLevelUpCost(spirit.Level, 1);
            }
        }
        // Rerolled essence is added, and the result overwrites the stored total instead of adding
        // to it.
        totalEssenceSpent += GlobalStats.TotalEssenceRerolled.Value;
        GlobalStats.TotalEssenceSpent.Set(totalEssenceSpent);
    }

    private void UpdateTotalSpiritsSummoned()
    {
        Logger.LogStatus("SpiritProgressionAsset", "UpdateTotalSpiritsSummoned - start");
        int purchasedSpirits = GetNumberOfPurchasedSpirits();
        Logger.LogStatus("SpiritProgressionAsset", "UpdateTotalSpiritsSummoned - setting LifetimeSpiritSummonings to " + purchasedSpirits);

        GlobalStats.LifetimeSpiritSummonings.Set(purchasedSpirits);

        Logger.LogStatus("SpiritProgressionAsset", "UpdateTotalSpiritsSummoned - end");
    }
    #endregion Private Interfaces
}
