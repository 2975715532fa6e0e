/*
 * Holds the designer-authored level tables for four premium upgrades: auto-clicker, treasure
 * vault, pot of gold and boots of speed. Each entry carries a localized name, a description, an
 * icon template id and its own value. Load fetches the asset from Resources by FILE_NAME and,
 * after logging an error, falls back to an empty in-memory instance. Each table has a count and a
 * lookup that treat levels as 1-based, so level 1 reads the first entry, and level 0 or anything
 * past the count gives null.
 */
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

/// <summary>
/// The settings for the set of Premium Upgrades
/// </summary>
[System.Serializable]
public class PremiumUpgradesSettings : ScriptableObject
{
    public const string SUBSYTEM    = "Premium";
	public const string FILE_NAME	= "PremiumUpgradesSettings";

    /// <summary>
    /// One auto-clicker tier; the entry at list position n-1 describes level n.
    /// </summary>
    [System.Serializable]
    public class AutoClickerLevel
    {
        [SerializeField]
        private LocalizationText m_name;

        [SerializeField]
        private LocalizationText m_description;

        [TemplateIDField(typeof(SpriteDisplayData), "Icon TID", "Icon TID")]
        [SerializeField]
        private int m_iconTID;

        /// <summary>
        /// Click rate granted at this tier, exposed through Rate.
        /// </summary>
        [SerializeField]
        private int m_rate;

        /// <summary>
        /// Exposed as CritChancePercentIncrease.
        /// </summary>
        [SerializeField]
        private int m_critIncrease;

        public LocalizationText Name { get { return m_name; } }
        public LocalizationText Description { get { return m_description; } }

        public int IconTID { get { return m_iconTID; } }

        public int Rate { get { return m_rate; } }

        public int CritChancePercentIncrease { get { return m_critIncrease; } }
    }

    [SerializeField]
    private List<AutoClickerLevel> m_autoClickerLevels = new List<AutoClickerLevel>();

    /// <summary>
    /// One treasure vault tier, returned by GetTreasureVaultLevel.
    /// </summary>
    [System.Serializable]
    public class TreasureValutLevel
    {
        [SerializeField]
        private LocalizationText m_name;

        [SerializeField]
        private LocalizationText m_description;

        [TemplateIDField(typeof(SpriteDisplayData), "Icon TID", "Icon TID")]
        [SerializeField]
        private int m_iconTID;

        /// <summary>
        /// Exposed as MaxGoldMultiplier; a double, unlike the integer auto-clicker values.
        /// </summary>
        [SerializeField]
        private double m_maxGoldMultiplier;

        public LocalizationText Name { get { return m_name; } }
        public LocalizationText Description { get { return m_description; } }

        public int IconTID { get { return m_iconTID; } }

        public double MaxGoldMultiplier { get { return m_maxGoldMultiplier; } }
    }

    [SerializeField]
    private List<TreasureValutLevel> m_treasureVaultLevels = new List<TreasureValutLevel>();

    /// <summary>
    /// One pot of gold tier, returned by GetPotOfGoldLevel with the same 1-based indexing.
    /// </summary>
    [System.Serializable]
    public class PotOfGoldLevel
    {
        [SerializeField]
        private LocalizationText m_name;

        [SerializeField]
        private LocalizationText m_description;

        [TemplateIDField(typeof(SpriteDisplayData), "Icon TID", "Icon TID")]
        [SerializeField]
        private int m_iconTID;

        [SerializeField]
        private double m_bonusPercent;

        public LocalizationText Name { get { return m_name; } }
        public LocalizationText Description { get { return m_description; } }

        public int IconTID { get { return m_iconTID; } }

        public double BonusPercent { get { return m_bonusPercent; } }
    }

    [SerializeField]
    private List<PotOfGoldLevel> m_potOfGoldLevels = new List<PotOfGoldLevel>();

	
    /// <summary>
    /// One boots of speed tier; its single value is a percentage reduction exposed as
    /// HeroQuestReductionPercent.
    /// </summary>
    [System.Serializable]
    public class BootsOfSpeedLevel
    {
        [SerializeField]
        private LocalizationText m_name;

        [SerializeField]
        private LocalizationText m_description;

        [TemplateIDField(typeof(SpriteDisplayData), "Icon TID", "Icon TID")]
        [SerializeField]
        private int m_iconTID;

        [SerializeField]
        private double m_heroQuestReductionPercent;

        public LocalizationText Name { get { return m_name; } }
        public LocalizationText Description { get { return m_description; } }

        public int IconTID { get { return m_iconTID; } }

        public double HeroQuestReductionPercent { get { return m_heroQuestReductionPercent; } }
    }

    [SerializeField]
    private List<BootsOfSpeedLevel> m_bootsOfSpeedLevels = new List<BootsOfSpeedLevel>();

	#region -- STATIC --

    /// <summary>
    /// Load the settings
    /// </summary>
    /// <returns></returns>
	public static PremiumUpgradesSettings Load()
	{
		// Resources.Load yields null when no asset named FILE_NAME exists under a Resources
		// folder.
		PremiumUpgradesSettings settings = Resources.Load<PremiumUpgradesSettings>( FILE_NAME );
		if ( settings == null )
		{
			Platform.Logging.Logger.LogError( SUBSYTEM, "Failed to load PremiumUpgradeSettings" );
			// The fallback keeps callers working: its lists come from the field initializers, so
			// every count is 0 and every lookup returns null.
			settings = CreateInstance<PremiumUpgradesSettings>();
		}
		return settings;
	}

	#endregion

    #region -- PUBLIC INTERFACE --

    /// <summary>
    /// Returns the number of AutoClickerLevels we have
    /// </summary>
    /// <returns></returns>
    public long AutoClickerLevelCount()
    {
        // Returned as long so callers can compare it directly with long level values.
        return m_autoClickerLevels.Count;
    }

    /// <summary>
    /// Returns the AutoClickerLevel entry for the given level.
    /// </summary>
    /// <param name="a_level"></param>
    /// <returns></returns>
    public AutoClickerLevel GetAutoClickerLevel(long a_level)
    {
        // Levels are 1-based. With three entries, level 3 reads index 2, while level 0 gives index
        // -1 and level 4 gives index 3, and both of those return null.
        long index = a_level - 1;
        if (index < 0 || index >= m_autoClickerLevels.Count)
            return null;

        // The cast to int happens only after the index is known to lie below Count.
        return m_autoClickerLevels[(int)index];
    }

    /// <summary>
    /// Returns the number of TreasureVaultLevels we have
    /// </summary>
    /// <returns></returns>
    public long TreasureVaultLevelCount()
    {
        return m_treasureVaultLevels.Count;
    }

    /// <summary>
    /// Returns the TreasureVaultLevel entry for the given level.
    /// </summary>
    /// <param name="a_level"></param>
    /// <returns></returns>
    public TreasureValutLevel GetTreasureVaultLevel(long a_level)
    {
        // Same 1-based mapping and null on out-of-range levels as GetAutoClickerLevel.
        long index = a_level - 1;
        if (index < 0 || index >= m_treasureVaultLevels.Count)
            return null;

        return m_treasureVaultLevels[(int)index];
    }

    public long PotOfGoldLevelCount()
    {
        return m_potOfGoldLevels.Count;
    }

    public PotOfGoldLevel GetPotOfGoldLevel(long a_level)
    {
        // Same 1-based mapping as GetAutoClickerLevel.
        long index = a_level - 1;
        if (index < 0 || index >= m_potOfGoldLevels.Count)
            return null;

        return m_potOfGoldLevels[(int)index];
    }

    public long BootsOfSpeedLevelCount()
    {
        return m_bootsOfSpeedLevels.Count;
    }

    public BootsOfSpeedLevel GetBootsOfSpeedLevel(long a_level)
    {
        // Same 1-based mapping; level n reads entry n-1 and anything outside 1..Count returns
        // null.
        long index = a_level - 1;
        if (index < 0 || index >= m_bootsOfSpeedLevels.Count)
            return null;

        return m_bootsOfSpeedLevels[(int)index];
    }

    #endregion
}
