/*
 * Holds editor data for one time gate: display text and icon, session timing and participant
 * limits, the collective kill target, and loot tables. RollTimeGateRewards rolls each of the three
 * award tables once, plus one table per progress entry, into a new TimeGateRewardData. It is all
 * or nothing: if any roll fails, it logs an error with the ToString summary and returns null. The
 * properties are read-only views of the serialized fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZenvaTor;
using Platform.LootTables;
using Platform.Logging;


/// <summary>
/// Template data used to create and display Time Gates
/// </summary>
public class TimeGateTemplate : TemplateObject
{
    [Header("Basic Info")]
    [SerializeField]
    private string m_debugName;

    [SerializeField]
    private LocalizationText m_timeGateTitle;

    [SerializeField]
    private LocalizationText m_timeGateDescription;

    [SerializeField]
    private Sprite m_timeGateIcon;

    [Header( "Session Info" )]
    [SerializeField]
    [Tooltip( "Total time allowed for the Time Gate to be entered by users" )]
    private float m_totalTimeLimitHours;

    [SerializeField]
    [Tooltip( "Wait time required before a user can reenter the Time Gate" )]
    private float m_sessionIntervalHours;

    /// <summary>
    /// Unlike the other two time limits, this one is in seconds, not hours.
    /// </summary>
    [SerializeField]
    [Tooltip( "Combat Time allowed in one session of a Time Gate" )]
    private float m_sessionTimeLimitSeconds;

    [SerializeField]
    [Tooltip( "Total number of users allowed in the Time Gate" )]
    private int m_participantLimit;

    [Header( "Enemy Info" )]
    [SerializeField]
    [Tooltip( "Total enemy kills needed collectively by all participants to complete the Time Gate" )]
    private int m_totalKillsNeeded;

    [Header( "Loot Info" )]
    [SerializeField]
    [Tooltip( "List of Loot to give out based on progress made in Time Gate" )]
    private List<ProgressLootEntry> m_lootProgress;

    [SerializeField]
    [Tooltip( "LootTable to use for player awarded the Most Total Kills" )]
    private LootTable m_lootTableMostTotalKills;

    [SerializeField]
    [Tooltip( "LootTable to use for player awarded the Highest Kill Streak" )]
    private LootTable m_lootTableKillStreak;

    [SerializeField]
    [Tooltip( "LootTable to use for player awarded the Final Hit/Last Kill" )]
    private LootTable m_lootTableFinalHit;

    #region Properties
    public string DebugName
    {
        get { return m_debugName; }
    }

    public LocalizationText TimeGateTitle
    {
        get { return m_timeGateTitle; }
    }

    public LocalizationText TimeGateDescription
    {
        get { return m_timeGateDescription; }
    }

    public Sprite TimeGateIcon
    {
        get { return m_timeGateIcon; }
    }

    public float TotalTimeLimitHours
    {
        get { return m_totalTimeLimitHours; }
    }

    public float SessionIntervalHours
    {
        get { return m_sessionIntervalHours; }
    }

    public float SessionTimeLimitSeconds
    {
        get { return m_sessionTimeLimitSeconds; }
    }

    public int ParticipantLimit
    {
        get { return m_participantLimit; }
    }

    public int TotalKillsNeeded
    {
        get { return m_totalKillsNeeded; }
    }
    #endregion //Properties

    /// <summary>
    /// Roll all Loot Tables to make a TimeGateRewardData
    /// </summary>
    public ZenvaTor.TimeGateRewardData RollTimeGateRewards()
    {
        // Each call rolls fresh, so two calls can give different rewards.
        TimeGateRewardData result = new TimeGateRewardData();

        result.m_rewardMostTotalKills = RollLootTable( m_lootTableMostTotalKills );
        result.m_rewardLongestKillStreak = RollLootTable( m_lootTableKillStreak );
        result.m_rewardLastKill = RollLootTable( m_lootTableFinalHit );
        result.m_rewardProgress = RollLootProgress( m_lootProgress );

        // m_rewardProgress is null only when a progress roll failed; a missing or empty progress
        // list gives an empty list, which passes this check.
        if( result.m_rewardMostTotalKills == null
            || result.m_rewardLongestKillStreak == null
            || result.m_rewardLastKill == null
            || result.m_rewardProgress == null )
        {
            Logger.LogError( "TimeGateTemplate", "RollTimeGateRewards - Failed to create all needed loot - " + ToString() );
            return null;
        }

        return result;
    }

    private TimeGateRewardData.Reward RollLootTable( LootTable a_table )
    {
        // The rolled item's Key and Quantity are copied into a new Reward; a null roll is logged
        // and returned as null.
        LootEntryItem lootResult = a_table.Roll();
        if( lootResult == null )
        {
            Logger.LogError( "TimeGateTemplate", "RollLootTable return null for - " + a_table + " : " + ToString() );
            return null;
        }

        TimeGateRewardData.Reward rewardResult = new TimeGateRewardData.Reward();
        rewardResult.m_rewardID = lootResult.Key;
        rewardResult.m_quantity = lootResult.Quantity;

        return rewardResult;
    }

    private List<TimeGateRewardData.RewardProgress> RollLootProgress( List<ProgressLootEntry> a_lootProgress )
    {
        List<TimeGateRewardData.RewardProgress> result = new List<TimeGateRewardData.RewardProgress>();

        for( int i = 0; i < a_lootProgress.CountOrZero(); ++i )
        {
            ProgressLootEntry entry = a_lootProgress[ i ];
            if( entry != null )
            {
                TimeGateRewardData.RewardProgress rewardProgress = new TimeGateRewardData.RewardProgress();
                // Kill requirements are copied in list order and are not sorted here.
                rewardProgress.m_killsRequired = entry.KillsNeeded;
                rewardProgress.m_reward = RollLootTable( entry.LootTableReward );

                // The first failed roll returns null for the whole list, throwing away progress
                // rewards already rolled; null entries are skipped instead.
                if( rewardProgress.m_reward == null ) { return null; }

                result.Add( rewardProgress );
            }
        }

        return result;
    }

    public override string ToString()
    {
        // Used in the error logs above to identify which asset failed.
        return string.Format( "TimeGateTemplate - Asset[{0}] TID[{1}] Debug[{2}] TotalTime[{3}] SessionInterval[{4}] " +
            "SessionTime[{5}] TotalKills[{6}]", name, TID, DebugName, TotalTimeLimitHours, SessionIntervalHours,
            SessionTimeLimitSeconds, TotalKillsNeeded );
    }

    /// <summary>
    /// One progress tier: the kill count that unlocks it and the loot table rolled for it.
    /// </summary>
    [Serializable]
    public class ProgressLootEntry
    {
        [SerializeField]
        private int m_killsNeeded;

        [SerializeField]
        [Tooltip("LootTable to give for completing Kill Requirement")]
        private LootTable m_lootTableReward;

        public int KillsNeeded
        {
            get { return m_killsNeeded; }
        }

        public LootTable LootTableReward
        {
            get { return m_lootTableReward; }
        }
    }
}
