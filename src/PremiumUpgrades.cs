using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Singleton - handles the logic for AutoClick, BootsOfSpeed, etc.
/// </summary>
public class PremiumUpgrades : Singleton<PremiumUpgrades>
{
    #region -- CONST --

    public const string SUBSYSTEM = "Premium";

    #endregion

    #region -- INTERNAL --

    public delegate void AutoClickChangedHandler(int a_rate);

    #endregion

    #region -- MEMBER VARIABLES --

    private PremiumUpgradesSettings m_settings;

    #endregion

    #region -- PROPERTIES --

    /// <summary>
    /// Levels are stored in GlobalStats, so this singleton holds no level state of its own; level 0
    /// means not owned, and level N maps to settings entry N-1.
    /// </summary>
    public long AutoClickLevel
    {
        get { return GlobalStats.PremiumAutoClickLevel.Value; }
        private set { GlobalStats.PremiumAutoClickLevel.Set(value); }
    }

    /// <summary>
    /// Returns 0 when the level has no settings entry, including level 0 and levels past the
    /// configured count.
    /// </summary>
    public int AutoClickRate
    {
        get
        {
            PremiumUpgradesSettings.AutoClickerLevel lvl = m_settings.GetAutoClickerLevel(AutoClickLevel);
            if (lvl != null)
            {
                return lvl.Rate;
            }
            return 0;
        }
    }

    public int AutoClickCritChanceIncrease
    {
        get
        {
            PremiumUpgradesSettings.AutoClickerLevel lvl = m_settings.GetAutoClickerLevel(AutoClickLevel);
            if (lvl != null)
            {
                return lvl.CritChancePercentIncrease;
            }
            return 0;
        }
    }

    public long TreasureVaultLevel
    {
        get { return GlobalStats.PremiumTreasureVaultLevel.Value; }
        private set { GlobalStats.PremiumTreasureVaultLevel.Set(value); }
    }

    public long PotOfGoldLevel
    {
        get { return GlobalStats.PremiumPotOfGoldLevel.Value; }
        private set { GlobalStats.PremiumPotOfGoldLevel.Set(value); }
    }

    public long BootsOfSpeedLevel
    {
        get { return GlobalStats.PremiumBootsOfSpeedLevel.Value; }
        private set { GlobalStats.PremiumBootsOfSpeedLevel.Set(value); }
    }

    #endregion

    /// <summary>
    /// Raised by ApplyAutoClick with the current rate, both on load and after a successful level
    /// change.
    /// </summary>
    public event AutoClickChangedHandler m_onAutoClickChanged;

    #region -- PUBLIC INTERFACE --

    /// <summary>
    /// Creation initialization.
    /// </summary>
    public void OnCreateInstance()
    {
        // Load the settings
        m_settings = PremiumUpgradesSettings.Load();
    }

    /// <summary>
    /// Call once we have loaded all the persisitence data
    /// IE: HighestGold etc.
    /// </summary>
    public void LoadFromPersistence()
    {
        // Apply the AutoClick level
        ApplyAutoClick();
    }

    #region -- AUTOCLICK --

    /// <summary>
    /// Can we move to the given level?
    /// </summary>
    /// <param name="a_level"></param>
    /// <param name="a_csrAllowDegrade">Allow Degradation - note this is bypasses security checks</param>
    private bool CanSetAutoClickLevel(long a_level, bool a_csrAllowDegrade = false)
    {
        // Only upgrades pass by default; setting the same level counts as a downgrade and is
        // rejected unless degrading is allowed.
        if (a_level <= AutoClickLevel)
        {
            if (!a_csrAllowDegrade)
                return false;

            Logger.LogWarning(SUBSYSTEM, "CanSetAutoClickLevel - We are allowing the Premium Upgrade to be degraded! Should only be through CSR command");
        }
            

        // Level equal to the count is the highest valid level because levels are 1-based. With
        // a_csrAllowDegrade, level 0 also passes and clears the upgrade.
        if (a_level > m_settings.AutoClickerLevelCount())
            return false;

        return true;
    }

    /// <summary>
    /// Sets the AutoClick level, Only works if we don't downgrade
    /// </summary>
    /// <param name="a_level"></param>
    /// <param name="a_csrAllowDegrade">Allow Degradation - note this is bypasses security checks</param>
    public void SetAutoClickLevel(long a_level, bool a_csrAllowDegrade = false)
    {
        // A rejected level is silently ignored: no stat change, no notification, no purchase
        // event.
        if (!CanSetAutoClickLevel(a_level, a_csrAllowDegrade))
            return;

        // Set the new level and update
        AutoClickLevel = a_level;
        // Must run after the stat is written, because AutoClickRate reads the new level from
        // GlobalStats.
        ApplyAutoClick();

        // Fired for every accepted change, including a degrade, not just for purchases.
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED);
    }

    /// <summary>
    /// Returns the AutoClickerLevel entry for the given level
    /// </summary>
    /// <param name="a_level"></param>
    /// <returns></returns>
    public PremiumUpgradesSettings.AutoClickerLevel GetAutoClickerLevel(long a_level)
    {
        return m_settings.GetAutoClickerLevel(a_level);
    }

    #endregion

    #region -- TREASURE VAULT --

    /// <summary>
    /// Can we move to the given level?
    /// </summary>
    /// <param name="a_level"></param>
    /// <param name="a_csrAllowDegrade">Allow Degradation - note this is bypasses security checks</param>
    private bool CanSetTreasureVaultLevel(long a_level, bool a_csrAllowDegrade = false)
    {
        // Same rule as AutoClick: strictly increasing unless degrading is allowed, and capped at
        // the configured level count.
        if (a_level <= TreasureVaultLevel)
        {
            if (!a_csrAllowDegrade)
                return false;

            Logger.LogWarning(SUBSYSTEM, "CanSetTreasureVaultLevel - We are allowing the Premium Upgrade to be degraded! Should only be through CSR command");
        }
            

        if (a_level > m_settings.TreasureVaultLevelCount())
            return false;

        return true;
    }

    /// <summary>
    /// Sets the Treasure Vault level, Only works if we don't downgrade
    /// </summary>
    /// <param name="a_level"></param>
    /// <param name="a_csrAllowDegrade">Allow Degradation - note this is bypasses security checks</param>
    public void SetTreasureVaultLevel(long a_level, bool a_csrAllowDegrade = false)
    {
        if (!CanSetTreasureVaultLevel(a_level, a_csrAllowDegrade))
            return;

        // Set the new level and update
        TreasureVaultLevel = a_level;

        // Unlike AutoClick, there is no rate listener to notify; only the shared purchase event is
        // fired.
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED);
    }

    /// <summary>
    /// Returns the TreasureVaultLevel entry for the given level
    /// </summary>
    /// <param name="a_level"></param>
    /// <returns></returns>
    public PremiumUpgradesSettings.TreasureValutLevel GetTreasureVaultLevel(long a_level)
    {
        return m_settings.GetTreasureVaultLevel(a_level);
    }
    #endregion

    #region -- POT OF GOLD --

    /// <summary>
    /// Can we move to the given level?
    /// </summary>
    /// <param name="a_level"></param>
    /// <param name="a_csrAllowDegrade">Allow Degradation - note this is bypasses security checks</param>
    private bool CanSetPotOfGoldLevel(long a_level, bool a_csrAllowDegrade = false)
    {
        // Same strictly-increasing, 1-based capped rule as the other upgrades.
        if (a_level <= PotOfGoldLevel)
        {
            if (!a_csrAllowDegrade)
                return false;

            Logger.LogWarning(SUBSYSTEM, "CanSetPotOfGoldLevel - We are allowing the Premium Upgrade to be degraded! Should only be through CSR command");
        }
            

        if (a_level > m_settings.PotOfGoldLevelCount())
            return false;

        return true;
    }

    /// <summary>
    /// Sets the PotOfGold level, Only works if we don't downgrade
    /// </summary>
    /// <param name="a_level"></param>
    /// <param name="a_csrAllowDegrade">Allow Degradation - note this is bypasses security checks</param>
    public void SetPotOfGoldLevel(long a_level, bool a_csrAllowDegrade = false)
    {
        if (!CanSetPotOfGoldLevel(a_level, a_csrAllowDegrade))
            return;

        // Set the new level and update
        PotOfGoldLevel = a_level;

        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED);
    }

    /// <summary>
    /// Returns the PotOfGoldLevel entry for the given level
    /// </summary>
    /// <param name="a_level"></param>
    /// <returns></returns>
    public PremiumUpgradesSettings.PotOfGoldLevel GetPotOfGoldLevel(long a_level)
    {
        return m_settings.GetPotOfGoldLevel(a_level);
    }
    #endregion

    #region -- BOOTS OF SPEED --

    /// <summary>
    /// Can we move to the given level?
    /// </summary>
    /// <param name="a_level"></param>
    /// <param name="a_csrAllowDegrade">Allow Degradation - note this is bypasses security checks</param>
    private bool CanSetBootsOfSpeedLevel(long a_level, bool a_csrAllowDegrade = false)
    {
        // Same strictly-increasing, 1-based capped rule as the other upgrades.
        if (a_level <= BootsOfSpeedLevel)
        {
            if (!a_csrAllowDegrade)
                return false;

            Logger.LogWarning(SUBSYSTEM, "CanSetBootsOfSpeedLevel - We are allowing the Premium Upgrade to be degraded! Should only be through CSR command");
        }
            

        if (a_level > m_settings.BootsOfSpeedLevelCount())
            return false;

        return true;
    }

    /// <summary>
    /// Sets the BootsOfSpeed level, Only works if we don't downgrade
    /// </summary>
    /// <param name="a_level"></param>
    /// <param name="a_csrAllowDegrade">Allow Degradation - note this is bypasses security checks</param>
    public void SetBootsOfSpeed(long a_level, bool a_csrAllowDegrade = false)
    {
        if (!CanSetBootsOfSpeedLevel(a_level, a_csrAllowDegrade))
            return;

        // Set the new level and update
        BootsOfSpeedLevel = a_level;

        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED);
    }

    /// <summary>
    /// Returns the BootsOfSpeed entry for the given level
    /// </summary>
    /// <param name="a_level"></param>
    /// <returns></returns>
    public PremiumUpgradesSettings.BootsOfSpeedLevel GetBootsOfSpeedLevel(long a_level)
    {
        return m_settings.GetBootsOfSpeedLevel(a_level);
    }

    #endregion

    #endregion

    #region -- INTERNAL --

    /// <summary>
    /// Notifies listeners of the current AutoClick rate.
    /// </summary>
    private void ApplyAutoClick()
    {
        // Notify about the change
        if (m_onAutoClickChanged != null)
            m_onAutoClickChanged(AutoClickRate);
    }

    #endregion
}
