
/// <summary>
/// Groups the named stats for one hero, plus the player's current gold and a global damage
/// modifier, as typed wrapper fields that all point at one shared stats container. Until
/// SetStatsContainer is called, Loaded is false and Table and both GetStat overloads return null.
/// SetStatsContainer first stores the container and then passes that same container to every
/// wrapper field, so the typed fields and the name-based GetStat lookups all read one table.
/// Callers are expected to bind a container before relying on the wrappers, and any new wrapper
/// field must also be added to SetStatsContainer.
/// </summary>
public class HeroStatsTable
{
    public const string SUBSYSTEM = "HeroStatsTable";
    public const string HeroEffectDamageScale = "HeroEffectDamageScale";
    public const string HeroEffectFixedDamage = "HeroEffectFixedDamage";

    /// <summary>
    /// Each wrapper is built with a name string equal to its field name, and this string is the
    /// only link to a stat. Renaming a field leaves the string unchanged, so the two can drift
    /// apart.
    /// </summary>
    public readonly StatWrapper<long>       HeroIndex                           = new StatWrapper<long>("HeroIndex");
    public readonly StatWrapper<long>       HeroAwake                           = new StatWrapper<long>("HeroAwake");
    public readonly StatWrapper<long>       HeroUnlocked                        = new StatWrapper<long>("HeroUnlocked");
    public readonly StatWrapper<long>       HeroLevel                           = new StatWrapper<long>("HeroLevel");
    public readonly StatWrapper<long>       HeroNextLevel                       = new StatWrapper<long>("HeroNextLevel");
    public readonly StatWrapper<long>       HerosHighestObtainedLevel           = new StatWrapper<long>("HerosHighestObtainedLevel");
    /// <summary>
    /// The type parameter differs per stat (long, double, BigInteger, BigFloat). Changing one
    /// changes the type every caller of that wrapper gets back.
    /// </summary>
    public readonly StatWrapper<double>     HeroLevelCostScalar                 = new StatWrapper<double>("HeroLevelCostScalar");
    public readonly StatWrapper<BigInteger> HeroLevelCostTotal                  = new StatWrapper<BigInteger>("HeroLevelCostTotal");
    public readonly StatWrapper<long>       HeroLevelCostFinalLevel             = new StatWrapper<long>("HeroLevelCostFinalLevel");
    /// <summary>
    /// The first two max-levels-purchasable wrappers use BigFloat, while the Two, LogOne and LogTwo
    /// variants below use double.
    /// </summary>
    public readonly StatWrapper<BigFloat>   HeroMaxLevelsPurchasable            = new StatWrapper<BigFloat>("HeroMaxLevelsPurchasable");
    public readonly StatWrapper<BigFloat>   HeroMaxLevelsPurchasableOne         = new StatWrapper<BigFloat>("HeroMaxLevelsPurchasableOne");
    public readonly StatWrapper<double>     HeroMaxLevelsPurchasableTwo         = new StatWrapper<double>("HeroMaxLevelsPurchasableTwo");
    public readonly StatWrapper<double>     HeroMaxLevelsPurchasableLogOne      = new StatWrapper<double>("HeroMaxLevelsPurchasableLogOne");
    public readonly StatWrapper<double>     HeroMaxLevelsPurchasableLogTwo      = new StatWrapper<double>("HeroMaxLevelsPurchasableLogTwo");

    public readonly StatWrapper<BigInteger> HeroDPT                             = new StatWrapper<BigInteger>("HeroDPT");
    public readonly StatWrapper<BigInteger> HeroBaseDPT                         = new StatWrapper<BigInteger>("HeroBaseDPT");
    public readonly StatWrapper<BigInteger> HeroDisplayDPT                      = new StatWrapper<BigInteger>("HeroDisplayDPT");
    public readonly StatWrapper<BigInteger> HeroDPTNextLevel                    = new StatWrapper<BigInteger>("HeroDPTNextLevel");
    public readonly StatWrapper<BigInteger> HeroDisplayDPTNextLevel             = new StatWrapper<BigInteger>("HeroDisplayDPTNextLevel");    

    public readonly StatWrapper<BigInteger> HeroUnlockCost                      = new StatWrapper<BigInteger>("HeroUnlockCost");

    public readonly StatWrapper<long>       HeroUnlockedTalents                 = new StatWrapper<long>("HeroUnlockedTalents");
    public readonly StatWrapper<long>       HeroTalentLevel                     = new StatWrapper<long>("HeroTalentLevel");
    public readonly StatWrapper<BigInteger> HeroTalentCost                      = new StatWrapper<BigInteger>("HeroTalentCost");
    public readonly StatWrapper<BigInteger> HeroTalentDPSMultiplier             = new StatWrapper<BigInteger>("HeroTalentDPSMultiplier");
    public readonly StatWrapper<long>       HeroTalentDPSMultiplierNextLevel    = new StatWrapper<long>("HeroTalentDPSMultiplierNextLevel");

    public readonly StatWrapper<long>       HeroUnlockedSkills                  = new StatWrapper<long>("HeroUnlockedSkills");

    public readonly StatWrapper<long>       HeroQuestsCompleted                 = new StatWrapper<long>("HeroQuestsCompleted");
    public readonly StatWrapper<long>       HeroQuestLevel                      = new StatWrapper<long>("HeroQuestLevel");
    public readonly StatWrapper<long>       HeroQuestDPTBonus                   = new StatWrapper<long>("HeroQuestDPTBonus");
    public readonly StatWrapper<long>       HeroQuestDPTBonusSkill              = new StatWrapper<long>("HeroQuestDPTBonusSkill");
    public readonly StatWrapper<long>       HeroQuestDPTBonusSpirit             = new StatWrapper<long>("HeroQuestDPTBonusSpirit");
    public readonly StatWrapper<long>       HeroQuestMultiplier                 = new StatWrapper<long>("HeroQuestMultiplier");
    public readonly StatWrapper<long>       HeroQuestReducedTime                = new StatWrapper<long>("HeroQuestReducedTime");
    public readonly StatWrapper<long>       HeroQuestStartTime                  = new StatWrapper<long>("HeroQuestStartTime");
    public readonly StatWrapper<long>       HeroQuestActive                     = new StatWrapper<long>("HeroQuestActive");
    public readonly StatWrapper<BigInteger> HeroQuestEssenceToReward            = new StatWrapper<BigInteger>("HeroQuestEssenceToReward");

    public readonly StatWrapper<long>       HeroLastFlavorText                  = new StatWrapper<long>("HeroLastFlavorText");

    public readonly StatWrapper<long>       HeroRelicLevel                      = new StatWrapper<long>("HeroRelicLevel");
    public readonly StatWrapper<long>       HeroRelicDPTBonus                   = new StatWrapper<long>("HeroRelicDPTBonus");
    public readonly StatWrapper<long>       HeroRelicDPTBonusSkill              = new StatWrapper<long>("HeroRelicDPTBonusSkill");
    public readonly StatWrapper<long>       HeroRelicDPTBonusSpirit             = new StatWrapper<long>("HeroRelicDPTBonusSpirit");
    public readonly StatWrapper<long>       HeroRelicMultiplier                 = new StatWrapper<long>("HeroRelicMultiplier");

    public readonly StatWrapper<long>       HeroLifetimeAwakens                 = new StatWrapper<long>("HeroLifetimeAwakens");

    /// <summary>
    /// These two stats are not hero-specific, but they are bound to the same container as the hero
    /// stats in SetStatsContainer.
    /// </summary>
    public readonly StatWrapper<BigInteger> PlayerCurrentGold                   = new StatWrapper<BigInteger>("PlayerCurrentGold");
    public readonly StatWrapper<BigFloat>   GlobalStatsDPTModifiers             = new StatWrapper<BigFloat>("GlobalStatsDPTModifiers");

    /// <summary>
    /// The constructor binds nothing, so a new table starts with Container null and Loaded false.
    /// </summary>
    public HeroStatsTable() {}

    /// <summary>
    /// Loaded is true after SetStatsContainer receives a non-null container. Passing null later
    /// makes it false again.
    /// </summary>
    public bool Loaded {
        get { return Container != null; }
    }

    /// <summary>
    /// Only SetStatsContainer can change this, because the setter is private.
    /// </summary>
    public StatsContainer Container { get; private set; }
    /// <summary>
    /// Table returns null instead of throwing when no container has been bound.
    /// </summary>
    public StatsTable     Table     { get { return Container == null ? null : Container.Table; } }

    // general stat retrieval
    public Stat      GetStat(string a_statName)  { return Container == null ? null : Container.Table.TryGetStat(a_statName); }
    /// <summary>
    /// The typed lookup follows the same path as the untyped one, through
    /// Container.Table.TryGetStat. Both return null when there is no container; for a known
    /// container, the result for an unknown name is whatever TryGetStat returns.
    /// </summary>
    public Stat<T>   GetStat<T>(string a_statName) { return Container == null ? null : Container.Table.TryGetStat<T>(a_statName); }

    /// <summary>
    /// Rebinding replaces the container for the table and for every wrapper at once, so calling it
    /// again with another hero's container switches the whole table over to that hero.
    /// </summary>
    public void      SetStatsContainer(StatsContainer a_container)
    {
        // The container is stored before the wrappers are bound, so Loaded, Table and GetStat
        // already report the new container while the wrappers are being updated.
        Container = a_container;

        HeroIndex                           .SetStatsContainer(a_container);
        HeroAwake                           .SetStatsContainer(a_container);
        HeroUnlocked                        .SetStatsContainer(a_container);
        HeroLevel                           .SetStatsContainer(a_container);
        HeroNextLevel                       .SetStatsContainer(a_container);
        HeroLevelCostScalar                 .SetStatsContainer(a_container);
        HeroLevelCostTotal                  .SetStatsContainer(a_container);
        HeroLevelCostFinalLevel             .SetStatsContainer(a_container);
        HeroMaxLevelsPurchasable            .SetStatsContainer(a_container);
        HeroMaxLevelsPurchasableOne         .SetStatsContainer(a_container);
        HeroMaxLevelsPurchasableTwo         .SetStatsContainer(a_container);
        HeroMaxLevelsPurchasableLogOne      .SetStatsContainer(a_container);
        HeroMaxLevelsPurchasableLogTwo      .SetStatsContainer(a_container);

        HeroDPT                             .SetStatsContainer(a_container);
        HeroBaseDPT                         .SetStatsContainer(a_container);
        HeroDisplayDPT                      .SetStatsContainer(a_container);
        HeroDPTNextLevel                    .SetStatsContainer(a_container);
        HeroDisplayDPTNextLevel             .SetStatsContainer(a_container);

        HeroUnlockCost                      .SetStatsContainer(a_container);

        HeroUnlockedTalents                 .SetStatsContainer(a_container);
        HeroTalentLevel                     .SetStatsContainer(a_container);
        HeroTalentCost                      .SetStatsContainer(a_container);
        HeroTalentDPSMultiplier             .SetStatsContainer(a_container);
        HeroTalentDPSMultiplierNextLevel    .SetStatsContainer(a_container);

        HeroUnlockedSkills                  .SetStatsContainer(a_container);

        HeroQuestsCompleted                 .SetStatsContainer(a_container);
        HeroQuestLevel                      .SetStatsContainer(a_container);
        HeroQuestDPTBonus                   .SetStatsContainer(a_container);
        HeroQuestDPTBonusSkill              .SetStatsContainer(a_container);
        HeroQuestDPTBonusSpirit             .SetStatsContainer(a_container);
        HeroQuestEssenceToReward            .SetStatsContainer(a_container);
        HeroQuestMultiplier                 .SetStatsContainer(a_container);
        HeroQuestReducedTime                .SetStatsContainer(a_container);
        HeroQuestStartTime                  .SetStatsContainer(a_container);
        HeroQuestActive                     .SetStatsContainer(a_container);

        HeroLastFlavorText                  .SetStatsContainer(a_container);

        HeroRelicLevel                      .SetStatsContainer(a_container);
        HeroRelicDPTBonus                   .SetStatsContainer(a_container);
        HeroRelicDPTBonusSkill              .SetStatsContainer(a_container);
        HeroRelicDPTBonusSpirit             .SetStatsContainer(a_container);
        HeroRelicMultiplier                 .SetStatsContainer(a_container);

        HeroLifetimeAwakens                 .SetStatsContainer(a_container);                

        PlayerCurrentGold                   .SetStatsContainer(a_container);
        GlobalStatsDPTModifiers             .SetStatsContainer(a_container);
        // HerosHighestObtainedLevel is declared near the top but bound here at the end. When
        // adding or removing fields, check the list by name rather than by position.
        HerosHighestObtainedLevel           .SetStatsContainer(a_container);
    }
}
