/*
 * Lazily creates a singleton that caches display strings for game stats in m_StatTable, keyed by
 * TrackedStatIDs. Each private getter reads a live value from GlobalStats or GameClient and
 * formats it: most go through the game's numeric abbreviator, a few use plain ToString, and time
 * values go through FormatSeconds. On first use, Instance() constructs the object and runs Init,
 * which adds every key. DataUpdate then overwrites those same keys with fresh values. Readers
 * therefore see values as of the last DataUpdate, not live ones.
 */
using System.Collections.Generic;
using UnityEngine;
using Platform.Utility;
//Helper Class to Store and Refresh stats that can be used on stat tracking UI components
public class TrackedStats
{
    /// <summary>
    /// Stays null until the first Instance() call and is never reset here.
    /// </summary>
    private static TrackedStats m_Instance = null;
    /// <summary>
    /// Stores formatted strings, not numbers. Only the keys added in Init exist, so indexing with
    /// any other TrackedStatIDs value throws KeyNotFoundException.
    /// </summary>
    public Dictionary<TrackedStatIDs, string> m_StatTable = new Dictionary<TrackedStatIDs, string>(); //A Dictionary to store the actual value of our data represented by the enum/key 
    /// <summary>
    /// This initializer reads Game.instance when the singleton is built, so Game.instance must
    /// exist before the first Instance() call; the abbreviator is captured once.
    /// </summary>
    private NumericAbbreviator abrv = Game.instance.m_numericAbbreviator;
    /// <summary>
    /// The private constructor forces all access through Instance(), which also runs Init.
    /// </summary>
    private TrackedStats()
    {

    }

    #region Getters
    private string CurrentClickDamage
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.DPAttack.Value ); }
    }
    private string CurrentDPS
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.DPS.Value ); }
    }
    private string CurrentGold
    {
        get { return abrv.GetNumericAbbreviatedValue( MonoSingleton<GameClient>.Instance.Gold.Get() ); }
    }

    private string CurrentEssence
    {
        get { return abrv.GetNumericAbbreviatedValue( MonoSingleton<GameClient>.Instance.Essence.Get() ); }
    }

    private string CurrentSkillPoints
    {
        get { return abrv.GetNumericAbbreviatedValue( MonoSingleton<GameClient>.Instance.SkillPoints.Get() ); }
    }

    private string CriticalStrikeChance
    {
        // Critical chance, critical multiplier and the other plain ToString values are shown
        // unabbreviated.
        get { return GlobalStats.CriticalChance.Value.ToString(); }
    }

    private string CriticalDamageMultiplier
    {
        get { return GlobalStats.CriticalMultiplier.Value.ToString(); }
    }

    private string TotalHeroLevelsBought
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeHeroLevels.Value ); }
    }

    private string TotalDPSFromAchievements
    {
        get
        {
            // A zero bonus short-circuits to "0".
            if( GlobalStats.AchievementBonusPercentDPS.Value.IsZero() ) { return "0"; }

            // The percent is scaled by 0.01, multiplied by DPT, then 1 is added and the result
            // truncated to long. Example: a bonus of 25 gives 0.25, and DPT 1000 gives 1 + 250 =
            // 251. A bonus of 5 with DPT 10 gives 1 + 0.5 = 1.5, shown as "1".
            double percentBonus = (double)( GlobalStats.AchievementBonusPercentDPS.Value.LongValue() * 0.01 );
            return ( (long)( 1 + ( GlobalStats.DPT.Value.LongValue() ) * percentBonus ) ).ToString();
        }
    }

    private string TimePlayedThisPlaythrough
    {
        get { return FormatSeconds( GlobalStats.TimePlayedThisPlayThru.Value ); }
    }

    private string LifetimeBossKills
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeDefeatedBossEnemies.Value ); }
    }

    private string LifetimeItemsFound
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeEarnedItems.Value ); }
    }

    private string LifetimeSpellsCast
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeCastSpells.Value ); }
    }

    private string LifetimeGoldenEnemiesFought
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeDefeatedGoldenEnemies.Value ); }
    }

    private string LifetimeSilverEnemiesFought
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeDefeatedSilverEnemies.Value ); }
    }

    private string LifetimeTotalCriticalHits
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeEnemyCriticalHits.Value ); }
    }

    private string LifetimeNumberOfTimeDevourersSlain
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeDefeatedTimeDevourEnemies.Value ); }
    }

    private string LifetimeGoldEarned
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeEarnedGold.Value ); }
    }

    private string LifetimeEssenceEarned
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeEarnedEssence.Value ); }
    }

    private string LifetimeSkillPointsEarned
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeEarnedSkillPoints.Value ); }
    }

    private string LifetimeMonsterKills
    {
        get { return abrv.GetNumericAbbreviatedValue( GlobalStats.LifetimeDefeatedEnemies.Value ); }
    }

    private string LifetimeHighestLevelReached
    {
        get { return GlobalStats.HighestLevelLifetime.Value.ToString(); }
    }

    private string LifeTimePlayed
    {
        get { return FormatSeconds( GlobalStats.TimePlayedLifetime.Value ); }
    }

    private string MostClicksPerSecondEver
    {
        get { return GlobalStats.MaximumClicksPerSecond.Value.ToString(); }
    }
    private string GoldGainedInTheLastMinute
    {
        get { return abrv.GetNumericAbbreviatedValue( MonoSingleton<GameClient>.Instance.GoldObtainedInTheLastMinute ); }
    }

    private string LifetimeMostCriticalHitsPerSecond
    {
        get { return GlobalStats.LifetimeMostCriticalHitsPerSecond.Value.ToString(); }
    }

    private string FormatSeconds( BigInteger a_secs )
    {
        // Example: 3725 seconds gives 5 seconds, 62 % 60 = 2 minutes and 1 hour, so "1:02:05".
        // With 125 seconds there are no hours, so "2:05", and the minutes are not zero-padded.
        int seconds = a_secs.IntValue() % 60;
        int minutes = a_secs.IntValue() / 60 % 60;
        int hours = a_secs.IntValue() / 3600;

        if( hours > 0 )
        {
            return string.Format( "{0}:{1:00}:{2:00}", hours, minutes, seconds );
        }
        else
        {
            return string.Format( "{0}:{1:00}", minutes, seconds );
        }
    }
    #endregion
    /// <summary>
    /// Indexer assignment overwrites each key in place. It refreshes the same set of keys that Init
    /// adds, and the table only changes when this is called.
    /// </summary>
    public void DataUpdate() //Performs the updates of our data
    {
        m_StatTable[TrackedStatIDs.CurrentClickDamage] = CurrentClickDamage;
        m_StatTable[TrackedStatIDs.CurrentDPS] = CurrentDPS;
        m_StatTable[TrackedStatIDs.CurrentGold] = CurrentGold;
        m_StatTable[TrackedStatIDs.CurrentEssence] = CurrentEssence;
        m_StatTable[TrackedStatIDs.CurrentSkillPoints] = CurrentSkillPoints;
        m_StatTable[TrackedStatIDs.CriticalStrikeChance] = CriticalStrikeChance;
        m_StatTable[TrackedStatIDs.CriticalDamageMultiplier] = CriticalDamageMultiplier;
        m_StatTable[TrackedStatIDs.MostClicksPerSecondEver] = MostClicksPerSecondEver;
        m_StatTable[TrackedStatIDs.TotalHeroLevelsBought] = TotalHeroLevelsBought;
        m_StatTable[TrackedStatIDs.GoldGainedInTheLastMinute] = GoldGainedInTheLastMinute;
        m_StatTable[TrackedStatIDs.TimePlayedThisPlaythrough] = TimePlayedThisPlaythrough;  
        m_StatTable[TrackedStatIDs.TotalDPSFromAchievements] = TotalDPSFromAchievements;
        m_StatTable[TrackedStatIDs.LifetimeMonsterKills] = LifetimeMonsterKills;
        m_StatTable[TrackedStatIDs.LifetimeBossKills] = LifetimeBossKills;
        m_StatTable[TrackedStatIDs.LifetimeItemsFound] = LifetimeItemsFound;
        m_StatTable[TrackedStatIDs.LifetimeSpellsCast] = LifetimeSpellsCast;
        m_StatTable[TrackedStatIDs.LifetimeGoldenEnemiesFought] = LifetimeGoldenEnemiesFought;
        m_StatTable[TrackedStatIDs.LifetimeSilverEnemiesFought] = LifetimeSilverEnemiesFought;
        m_StatTable[TrackedStatIDs.LifetimeHighestLevelReached] = LifetimeHighestLevelReached;
        m_StatTable[TrackedStatIDs.LifetimeTotalCriticalHits] = LifetimeTotalCriticalHits;
        m_StatTable[TrackedStatIDs.LifetimeMostCriticalHitsPerSecond] = LifetimeMostCriticalHitsPerSecond;
        m_StatTable[TrackedStatIDs.LifetimeNumberOfTimeDevourersSlain] = LifetimeNumberOfTimeDevourersSlain;
        m_StatTable[TrackedStatIDs.LifeTimePlayed] = LifeTimePlayed;
        m_StatTable[TrackedStatIDs.LifetimeGoldEarned] = LifetimeGoldEarned;
        m_StatTable[TrackedStatIDs.LifetimeEssenceEarned] = LifetimeEssenceEarned;
        m_StatTable[TrackedStatIDs.LifetimeSkillPointsEarned] = LifetimeSkillPointsEarned;
    }

    /// <summary>
    /// Add throws on a duplicate key, so this must run only once per instance; Instance() calls it
    /// only right after construction.
    /// </summary>
    private void Init() //Performs first time setup 
    {
        m_StatTable.Add(TrackedStatIDs.CurrentClickDamage, CurrentClickDamage);
        m_StatTable.Add(TrackedStatIDs.CurrentDPS, CurrentDPS);
        m_StatTable.Add(TrackedStatIDs.CurrentGold, CurrentGold);
        m_StatTable.Add(TrackedStatIDs.CurrentEssence, CurrentEssence);
        m_StatTable.Add(TrackedStatIDs.CurrentSkillPoints, CurrentSkillPoints);
        m_StatTable.Add(TrackedStatIDs.CriticalStrikeChance, CriticalStrikeChance);
        m_StatTable.Add(TrackedStatIDs.CriticalDamageMultiplier, CriticalDamageMultiplier);
        m_StatTable.Add(TrackedStatIDs.MostClicksPerSecondEver, MostClicksPerSecondEver);
        m_StatTable.Add(TrackedStatIDs.TotalHeroLevelsBought, TotalHeroLevelsBought);
        m_StatTable.Add(TrackedStatIDs.GoldGainedInTheLastMinute, GoldGainedInTheLastMinute);
        m_StatTable.Add(TrackedStatIDs.TimePlayedThisPlaythrough, TimePlayedThisPlaythrough);
        m_StatTable.Add(TrackedStatIDs.TotalDPSFromAchievements, TotalDPSFromAchievements);
        m_StatTable.Add(TrackedStatIDs.LifetimeMonsterKills, LifetimeMonsterKills);
        m_StatTable.Add(TrackedStatIDs.LifetimeBossKills, LifetimeBossKills);
        m_StatTable.Add(TrackedStatIDs.LifetimeItemsFound, LifetimeItemsFound);
        m_StatTable.Add(TrackedStatIDs.LifetimeSpellsCast, LifetimeSpellsCast);
        m_StatTable.Add(TrackedStatIDs.LifetimeGoldenEnemiesFought, LifetimeGoldenEnemiesFought);
        m_StatTable.Add(TrackedStatIDs.LifetimeSilverEnemiesFought, LifetimeSilverEnemiesFought);
        m_StatTable.Add(TrackedStatIDs.LifetimeHighestLevelReached, LifetimeHighestLevelReached);
        m_StatTable.Add(TrackedStatIDs.LifetimeTotalCriticalHits, LifetimeTotalCriticalHits);
        m_StatTable.Add(TrackedStatIDs.LifetimeMostCriticalHitsPerSecond, LifetimeMostCriticalHitsPerSecond);
        m_StatTable.Add(TrackedStatIDs.LifetimeNumberOfTimeDevourersSlain, LifetimeNumberOfTimeDevourersSlain);
        m_StatTable.Add(TrackedStatIDs.LifeTimePlayed, LifeTimePlayed);
        m_StatTable.Add(TrackedStatIDs.LifetimeGoldEarned, LifetimeGoldEarned);
        m_StatTable.Add(TrackedStatIDs.LifetimeEssenceEarned, LifetimeEssenceEarned);
        m_StatTable.Add(TrackedStatIDs.LifetimeSkillPointsEarned, LifetimeSkillPointsEarned);
    }

    //Our accessor to the Singleton class, this will create a new instance if it is new, and perform our setup code
    public static TrackedStats Instance()
    {
        // The first call constructs the singleton and fills the table; later calls return the same
        // object without refreshing it.
        if( m_Instance == null )
        {
            m_Instance = new TrackedStats();
            m_Instance.Init();
        }

        return m_Instance;
    }

}
