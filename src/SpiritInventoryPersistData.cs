/*
 * Keeps the player's spirit-summoning state and saves it through the persistence manager after
 * changes. Only fields marked JsonProperty are serialized: the summoned spirits with their levels,
 * the IDs currently offered and the reroll count. The weighted pool of summonable templates exists
 * only in memory and is filled through AddAvailableSpirit. SelectSpirits builds the offer from the
 * previously shown IDs plus weighted random picks from the pool, and RerollSpirits discards the
 * previous offer first. SummonSpirit records the chosen spirit, takes it out of the pool, logs an
 * analytic event, resets the offer and reroll count, and notifies OnSpiritSummonedEvent
 * subscribers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Platform.Analytics;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;

/// <summary>
/// Saved record of one summoned spirit; m_spiritID is matched against a template's UTID.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class SpiritPersistData
{
    [JsonProperty]
    public uint m_spiritID;
    [JsonProperty]
    public int m_level;

    public SpiritPersistData(uint a_spiritID, int a_level)
    {
        m_spiritID = a_spiritID;
        m_level = a_level;
    }
}

[JsonObject(MemberSerialization.OptIn)]
public class SpiritInventoryPersistData
{
    /// <summary>
    /// Upper limit on random picks. When the pool holds this many spirits or fewer, all of them are
    /// offered instead.
    /// </summary>
    private const int SPIRIT_SELECTION_COUNT = 3;

    [JsonProperty]
    protected int m_rerollCount;
    [JsonProperty]
    protected List<SpiritPersistData> m_spirits = new List<SpiritPersistData>();
    /// <summary>
    /// IDs shown in the last offer, saved so the same choices come back on the next selection.
    /// RerollSpirits and SummonSpirit empty it.
    /// </summary>
    [JsonProperty]
    protected List<uint> m_displaySpirits = new List<uint>();

    /// <summary>
    /// Not serialized; each option is weighted by its template's SelectionWeight.
    /// </summary>
    private SelectRandom<SpiritTemplateAsset> m_availableSpirits = new SelectRandom<SpiritTemplateAsset>();

    public Action<SpiritTemplateAsset> OnSpiritSummonedEvent;

    public List<SpiritPersistData> SummonedSpirits
    {
        get { return m_spirits; }
    }

    public int SummonedSpiritCount
    {
        get { return m_spirits.Count; }
    }

    public int RerollCount
    {
        get { return m_rerollCount; }
    }

    public int AvailableSpiritCount
    {
        get { return m_availableSpirits.Count; }
    }

    public bool AnySpiritsAvailable
    {
        get { return !m_availableSpirits.IsNullOrEmpty; }
    }

    public bool IsSummoned(uint a_spiritID)
    {
        return null != FindSpirit(a_spiritID);
    }

    public SpiritPersistData FindSpirit(uint a_spiritID)
    {
        return m_spirits.Find((entry) => { return entry.m_spiritID == a_spiritID; });
    }

    /// <summary>
    /// An unknown ID is ignored and nothing is saved; a known one gets the new level and is saved
    /// at once.
    /// </summary>
    public void UpdateSpirit(uint a_spiritID, int a_level)
    {
        SpiritPersistData persistData = FindSpirit(a_spiritID);
        if (persistData == null)
        {
            return;
        }

        persistData.m_level = a_level;
        Save();
    }

    public void AddAvailableSpirit(SpiritTemplateAsset a_spirit)
    {
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "AddAvailableSpirit - " + a_spirit.TID);
        m_availableSpirits.AddOption(a_spirit, a_spirit.SelectionWeight);
    }

    /// <summary>
    /// The pool is drained by selecting and removing options one at a time until it is empty.
    /// </summary>
    public void Clear()
    {
        m_spirits.Clear();
        m_displaySpirits.Clear();
        while (!m_availableSpirits.IsEmpty)
        {
            m_availableSpirits.SelectAndRemove();
        }
        Save();
    }

    /// <summary>
    /// Clearing the shown IDs first means the new offer is drawn from the pool instead of repeating
    /// the last one.
    /// </summary>
    public void RerollSpirits(ref List<SpiritTemplateAsset> a_selectedSpirits)
    {
        m_displaySpirits.Clear();
        SelectSpirits(ref a_selectedSpirits);
        ++m_rerollCount;
    }

    public void SelectSpirits(ref List<SpiritTemplateAsset> a_selectedSpirits)
    {
        a_selectedSpirits.Clear();

        SpiritProgressionAsset spiritProgression = Game.instance.SpiritProgression;
        // While a forced first summon applies, the offer is only that spirit, and both the shown
        // IDs and the pool are ignored.
        if (spiritProgression.ShouldForceFirstSpiritSummon())
        {
            a_selectedSpirits.Add(spiritProgression.ForcedFirstSpirit);
        }
        else
        {
            // Previously shown spirits are added first, skipping unknown IDs, spirits already
            // summoned and duplicates.
            foreach(uint spiritID in m_displaySpirits)
            {
                SpiritTemplateAsset spirit = spiritProgression.FindSpirit(spiritID);
                if (spirit != null && !IsSummoned(spirit.UTID) && !a_selectedSpirits.Contains(spirit))
                {
                    a_selectedSpirits.Add(spirit);
                }
            }

            if (!m_availableSpirits.IsNullOrEmpty)
            {
                if (m_availableSpirits.Count <= SPIRIT_SELECTION_COUNT)
                {
                    // Not enough available to pick from, show them all
                    foreach (SpiritTemplateAsset spiritTemplate in m_availableSpirits.Options)
                    {
                        if (!a_selectedSpirits.Contains(spiritTemplate) && !IsSummoned(spiritTemplate.UTID))
                        {
                            a_selectedSpirits.Add(spiritTemplate);
                        }
                    }
                }
                else
                {
                    // Make a copy of the available spirit options so selecting doesn't alter state
                    SelectRandom<SpiritTemplateAsset> avilablePicks = new SelectRandom<SpiritTemplateAsset>(m_availableSpirits);
                    // Example: with a pool of 5 and 1 kept spirit, random picks go on until 3 are
                    // offered or the copy runs out. Each pick is removed from the copy whether or
                    // not it was accepted, so a rejected pick is not drawn again.
                    while (a_selectedSpirits.Count < SPIRIT_SELECTION_COUNT && avilablePicks.Count > 0)
                    {
                        SpiritTemplateAsset spiritTemplate = avilablePicks.Select();
                        if (spiritTemplate != null && !a_selectedSpirits.Contains(spiritTemplate) && !IsSummoned(spiritTemplate.UTID))
                        {
                            a_selectedSpirits.Add(spiritTemplate);
                        }
                        avilablePicks.RemoveOption(spiritTemplate);
                    }
                }
            }
        }

        // The final offer replaces the stored IDs and is saved, so the next call starts from it.
        m_displaySpirits.Clear();
        foreach(SpiritTemplateAsset spirit in a_selectedSpirits)
        {
            m_displaySpirits.Add(spirit.UTID);
        }
        Save();
    }

    public void SummonSpirit(SpiritTemplateAsset a_spirit, string a_logCost)
    {
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "SummonSpirit - start " + a_spirit.TID);

        // Save spirit
        m_spirits.Add(new SpiritPersistData(a_spirit.UTID, a_spirit.Level));
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "SummonSpirit - removing spirit from available options " + a_spirit.TID);
        m_availableSpirits.RemoveOption(a_spirit);

        // The shown IDs are read here, before the offer is cleared below; a missing slot is logged
        // as 0.
        uint optionOne = (m_displaySpirits.Count > 0) ? m_displaySpirits[0] : 0;
        uint optionTwo = (m_displaySpirits.Count > 1) ? m_displaySpirits[1] : 0;

        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "SummonSpirit - posting analytic event " + a_spirit.TID);
        Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("SPIRIT_SUMMON_V2", a_spirit.TID, optionOne, optionTwo, a_logCost, (int)GlobalStats.CurrentLevel.Get(), (int)GlobalStats.CurrentDefeatedCount.Get() + 1);
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "SummonSpirit - clearing displayed spirits " + a_spirit.TID);
        // Reset reroll data
        m_displaySpirits.Clear();
        m_rerollCount = 0;
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "SummonSpirit - saving " + a_spirit.TID);
        Save();

        // Notify delegates
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "SummonSpirit - calling OnSpiritSummoned " + a_spirit.TID);
        // Subscribers are notified only after the save, so they see the spirit already recorded
        // and removed from the pool.
        OnSpiritSummoned(a_spirit);
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "SummonSpirit - end " + a_spirit.TID);
    }

    private void Save()
    {
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "Save - start");
        Singleton<PersistenceManager>.Instance().SaveObject(this);
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "Save - end");
    }

    private void OnSpiritSummoned(SpiritTemplateAsset a_spirit)
    {
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "OnSpiritSummoned - start");
        if (OnSpiritSummonedEvent != null)
        {
            OnSpiritSummonedEvent(a_spirit);
        }
        Platform.Logging.Logger.LogStatus("SpiritInventoryPersistData", "OnSpiritSummoned - end");
    }
}
