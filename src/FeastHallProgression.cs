/*
 * Holds the feast hall's per-rank configuration: prefab template IDs, rank icons, stat modifier
 * lists, cauldron ranks and localized rank-limit texts, each exposed through a getter property
 * that returns the list itself. On Start it loads the serialized list of FHUpgrade entries and
 * initializes the key-framed actions against this GameObject. GetByEvent then looks up an action
 * by its type. GetCauldronForLevel picks the highest cauldron rank that a given level qualifies
 * for.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// This table holds a bunch of ranks which contain object IDs for the components required when representing the ranking.
/// </summary>

[System.Serializable]
public class TableObject
{
    [TemplateIDFieldAttribute(typeof(GameObject), "Table Prefab", "Table prefab to use for this rank" )]
    public int m_tablePrefabID;
}

[System.Serializable]
public class HallObject
{
    [TemplateIDFieldAttribute(typeof(GameObject), "Hall Prefab", "Hall prefab to use for this rank" )]
    public int m_hallPrefabID;
}

[System.Serializable]
public class DecorObject
{
    [TemplateIDFieldAttribute(typeof(GameObject), "Decoration Prefab", "Decoration prefab to use for this rank" )]
    public int m_decorPrefabID;
}

/// <summary>
/// Pairs an event type with the GameAction that GetByEvent returns for it.
/// </summary>
[System.Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class FHUpgrade
{
    public FHUpgradeActionType m_actionType;
    /// <summary>
    /// Constructed here so that a new entry already has an action whose HasKeyFrames Start can
    /// read.
    /// </summary>
    public GameAction m_action = new GameAction();
}

public class FeastHallProgression : MonoBehaviour
{
    [SerializeField] private List<UpgradeSpellAsset> m_feastHallUpgradeLevels;

    [SerializeField] private List<TableObject> m_tableRanks;
    [SerializeField] private List<ChairObject> m_chairRanks;
    [SerializeField] private List<HallObject> m_hallRanks;
    [SerializeField] private List<DecorObject> m_decorRanks;
    [SerializeField] private List<CauldronObjects> m_cauldronRanks;
    [SerializeField] [TemplateIDFieldAttribute(typeof(SpriteDisplayData), "Rank Icon Data", "Rank Icon Data" )]
    private List<int> m_rankIconTIDs = new List<int>();
    [SerializeField] [TemplateIDFieldAttribute(typeof(SpriteDisplayData), "Inactive Rank Icon Data", "Inactive Rank Icon Data" )]
    private List<int> m_inactiveRankIconTIDs = new List<int>();

    [SerializeField] private List<float> m_heroCooldownModifiers;
    [SerializeField] private List<float> m_criticalChanceBonuses;
    [SerializeField] private List<float> m_boostDurationModifiers;

    [SerializeField] private LocalizationText m_spellRankTooLowText;
    [SerializeField] private LocalizationText m_spellRankTooHighText;

    /// <summary>
    /// The element type is given here and again in Start, just before LoadList.
    /// </summary>
    public SerializedList m_upgradeActions = new SerializedList(typeof(FHUpgrade));

    public List<UpgradeSpellAsset> FeastHallUpgradeLevels { get { return m_feastHallUpgradeLevels; } }

    public List<TableObject> TableRanks { get { return m_tableRanks; } }
    public List<ChairObject> ChairRanks { get { return m_chairRanks; } }
    public List<HallObject> HallRanks { get { return m_hallRanks; } }
    public List<DecorObject> DecorRanks { get { return m_decorRanks; } }
    public List<CauldronObjects> CauldronRanks { get { return m_cauldronRanks; } }
    public List<int> RankIconTIDs { get{ return m_rankIconTIDs; } }
    public List<int> InactiveRankIconTIDs { get{ return m_inactiveRankIconTIDs; } }

    public List<float> HeroCooldownModifiers { get { return m_heroCooldownModifiers; } }
    public List<float> CriticalChanceBonuses { get { return m_criticalChanceBonuses; } }
    public List<float> BoostDurationModifiers { get { return m_boostDurationModifiers; } }

    public string SpellRankTooLow { get { return m_spellRankTooLowText.Text; } }
    public string SpellRankTooHigh { get { return m_spellRankTooHighText.Text; } }

    public void Start()
    {
        // Sets the element type before LoadList so that the loaded entries can be enumerated as
        // FHUpgrade in the loop below.
        m_upgradeActions.SetListType(typeof(FHUpgrade));
        m_upgradeActions.LoadList();
        foreach (FHUpgrade v in m_upgradeActions)
        {
            // Only actions with key frames are initialized; the rest stay as they were loaded.
            if ( v.m_action.HasKeyFrames )
            {
                v.m_action.Initialize(this.gameObject);
            }
        }
    }

    /// <summary>
    /// Returns the first entry whose type matches, so later duplicates are never reached. Returns
    /// null when nothing matches, so callers must check. It reads m_upgradeActions, so results
    /// depend on Start having loaded the list.
    /// </summary>
    public GameAction GetByEvent(FHUpgradeActionType a_actionType)
    {
        foreach (FHUpgrade v in m_upgradeActions)
        {
            if ( v.m_actionType == a_actionType )
            {
                return v.m_action;
            }
        }
        return null;
    }

    /// <summary>
    /// Relies on CauldronRanks being ordered by ascending m_requiredCauldronLevel. It keeps the
    /// last rank whose requirement is at most the level and stops at the first one above it. For
    /// example, with requirements 0, 2 and 5 and a level of 3, it returns the rank requiring 2.
    /// Null entries are skipped, and a level below every requirement returns null.
    /// </summary>
    public CauldronObjects GetCauldronForLevel(int a_cauldronLevel)
    {
        CauldronObjects cauldron = null;

        for (int i = 0; i < CauldronRanks.Count; i++)
        {
            CauldronObjects tempAsset = CauldronRanks[i];

            if (tempAsset != null)
            {
                if (tempAsset.m_requiredCauldronLevel <= a_cauldronLevel)
                {
                    cauldron = tempAsset;
                }
                else
                {
                    break;
                }
            }
        }
        return cauldron;
    }
}
