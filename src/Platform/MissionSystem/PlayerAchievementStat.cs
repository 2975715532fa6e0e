namespace Platform
{
    namespace MissionSystem
    {
        /// <summary>
        /// The player stats a mission or achievement can count, for the drop down of
        /// EverClickerStat. Each name is the key of a BigInteger stat in GlobalStats.Table.
        /// </summary>
        public enum PlayerAchievementStat
        {
            LifetimeAddedItemToCauldron,
            LifetimeAwakenedHeros,
            LifetimeCastSpells,
            LifetimeCastWeaponEnchantments,
            LifetimeDefeatedGoldenEnemies,
            LifetimeDefeatedSilverEnemies,
            LifetimeDefeatedTimeDevourEnemies,
            LifetimeDefeatedTimeScarEnemies,
            LifetimeDefeatedBossEnemies,
            LifetimeCompletedWorlds,
            LifetimeEarnedItems,
            LifetimeEarnedEssence,
            LifetimeEarnedSkillPoints,
            LifetimeEarnedGold,
            LifetimeEnemyHits,
            LifetimeEnemyCriticalHits,
            LifetimeSpiritLevels,
            LifetimeSpiritSummonings,
            LifetimeClicks,
            LifetimeAutoClicks,
            LifetimeHeroLevels,
            FeastHallLevel,
            LifetimeHighestAchievedSpiritLevel,
            LifetimeDefeatedEnemies,
            LifetimeSocialNetworkLogins,
            LifetimeEarnedGems,
            LifetimeHeroAbilityCastings,
            LifetimeMostCriticalHitsPerSecond
        }
    }
}
