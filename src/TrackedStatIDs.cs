/// <summary>
/// The stats the stat tracking screen can show; TrackedStats keeps one display string for each.
/// Saved by name (TrackedStatsEntry writes it as a string).
/// </summary>
public enum TrackedStatIDs
{
    CurrentClickDamage,
    CurrentDPS,
    CurrentGold,
    CurrentEssence,
    CurrentSkillPoints,
    CriticalStrikeChance,
    CriticalDamageMultiplier,
    MostClicksPerSecondEver,
    TotalHeroLevelsBought,
    GoldGainedInTheLastMinute,
    TimePlayedThisPlaythrough,
    TotalDPSFromAchievements,
    LifetimeMonsterKills,
    LifetimeBossKills,
    LifetimeItemsFound,
    LifetimeSpellsCast,
    LifetimeGoldenEnemiesFought,
    LifetimeSilverEnemiesFought,
    LifetimeHighestLevelReached,
    LifetimeTotalCriticalHits,
    LifetimeMostCriticalHitsPerSecond,
    LifetimeNumberOfTimeDevourersSlain,
    LifeTimePlayed,
    LifetimeGoldEarned,
    LifetimeEssenceEarned,
    LifetimeSkillPointsEarned
}
