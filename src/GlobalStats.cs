/*
 * Holds one named, typed handle for each game statistic and points all of them at a single shared
 * stats container. The static fields are created with a lookup key and a value type (long, double,
 * BigInteger or BigFloat), but they get no container until SetStatsContainer runs. That method
 * stores the container, passes it to each wrapper in turn and logs how long the pass took. Before
 * that, Loaded is false, Table is null and both GetStat overloads return null, so a container has
 * to be supplied before any lookup can succeed. The static Container property is the one piece of
 * state that every member here reads.
 */
using System;

/// <summary>
/// The field initializers below run no later than the first access to one of this class's static
/// fields. So the wrappers already exist, with no container yet, before SetStatsContainer is first
/// called.
/// </summary>
public static class GlobalStats
{
    /// <summary>
    /// Each field pairs a value type with the string key the stat is known by. The key passed to
    /// the constructor, not the field name, identifies the stat. The fields are readonly, so
    /// SetStatsContainer later rebinds these same objects rather than replacing them, and
    /// references to a wrapper held elsewhere stay valid when the container changes.
    /// </summary>
    public static readonly StatWrapper<long> CurrentLevel = new StatWrapper<long>("CurrentLevel");
    /// <summary>
    /// HighestLevel, HighestLevelPlaythrough and HighestLevelLifetime are three separate keys. This
    /// class never compares them with CurrentLevel or with each other, so the code that writes them
    /// has to keep them consistent.
    /// </summary>
    public static readonly StatWrapper<long> HighestLevel = new StatWrapper<long>("HighestLevel");
    public static readonly StatWrapper<long> HighestLevelPlaythrough = new StatWrapper<long>("HighestLevelPlaythrough");
    public static readonly StatWrapper<long> HighestLevelLifetime = new StatWrapper<long>("HighestLevelLifetime");
    /// <summary>
    /// This counter is a long, while LifetimeDefeatedEnemies further down is a BigInteger. Code
    /// that carries a count from one to the other therefore moves between two wrapper types.
    /// </summary>
    public static readonly StatWrapper<long> CurrentDefeatedCount = new StatWrapper<long>("CurrentDefeatedCount");
	/// <summary>
	/// The key here is "AchievementBonusPercentIncreaseClickDamage", which is longer than the field
	/// name. The next two fields follow the same pattern with "...IncreaseDPS" and
	/// "...IncreaseGoldCollected". A string lookup through GetStat must use these keys, and
	/// searching for the field names will not find lookups made by key.
	/// </summary>
	public static readonly StatWrapper<BigInteger> AchievementBonusPercentClickDamage = new StatWrapper<BigInteger>("AchievementBonusPercentIncreaseClickDamage");
    public static readonly StatWrapper<BigInteger> AchievementBonusPercentDPS = new StatWrapper<BigInteger>("AchievementBonusPercentIncreaseDPS");
    public static readonly StatWrapper<BigInteger> AchievementBonusPercentGold = new StatWrapper<BigInteger>("AchievementBonusPercentIncreaseGoldCollected");
    /// <summary>
    /// The ability-duration and boost-replace modifiers are doubles, unlike the long and BigInteger
    /// counters around them. A matching GetStat&lt;T&gt; call for these keys would therefore name T
    /// as double.
    /// </summary>
    public static readonly StatWrapper<double> AllAbilityDurationModifier = new StatWrapper<double>("AllAbilityDurationModifier");
    public static readonly StatWrapper<double> BoostReplaceChance = new StatWrapper<double>("BoostReplaceChance");
    /// <summary>
    /// Health maxima are BigInteger for every enemy kind declared here: boss, normal, golden and
    /// time gate. Drop amounts are BigInteger as well, except PrizeGemDropAmount and its premium
    /// variant, which are long.
    /// </summary>
    public static readonly StatWrapper<BigInteger> BossGoldDropAmount = new StatWrapper<BigInteger>("BossGoldDropAmount");
    public static readonly StatWrapper<BigInteger> BossHealthMax = new StatWrapper<BigInteger>("BossHealthMax");
    /// <summary>
    /// CriticalChance, CriticalChanceBase and CriticalChanceBoostPerClick are separate doubles,
    /// while the two critical damage buffs after them are long. Nothing in this class derives one
    /// of these from another; each value is reached only through its own wrapper.
    /// </summary>
    public static readonly StatWrapper<double> CriticalChance = new StatWrapper<double>("CriticalChance");
    public static readonly StatWrapper<double> CriticalChanceBase = new StatWrapper<double>("CriticalChanceBase");
    public static readonly StatWrapper<double> CriticalChanceBoostPerClick = new StatWrapper<double>("CriticalChanceBoostPerClick");
    public static readonly StatWrapper<long> CriticalDamageBuffSpirit = new StatWrapper<long>("CriticalDamageBuffSpirit");
    public static readonly StatWrapper<long> CriticalDamageBuffTalents = new StatWrapper<long>("CriticalDamageBuffTalents");
    public static readonly StatWrapper<double> CriticalMultiplier = new StatWrapper<double>("CriticalMultiplier");
    /// <summary>
    /// CurrentGem is a BigInteger, but the gem amounts that feed it here (HiddenObjectGemAmount,
    /// PrizeGemDropAmount and PrizeGemDropAmountPremium) are long. Adding a drop to the balance
    /// therefore crosses from long to BigInteger.
    /// </summary>
    public static readonly StatWrapper<BigInteger> CurrentGem = new StatWrapper<BigInteger>("CurrentGem");
    public static readonly StatWrapper<BigInteger> CurrentGold = new StatWrapper<BigInteger>("CurrentGold");
    public static readonly StatWrapper<long> CurrentSelectedHeroEnchantWeapon = new StatWrapper<long>("CurrentSelectedHeroEnchantWeapon");
    public static readonly StatWrapper<long> CurrentZodiac = new StatWrapper<long>("CurrentZodiac");
    public static readonly StatWrapper<long> CurrentZodiacStars = new StatWrapper<long>("CurrentZodiacStars");
    /// <summary>
    /// The DPAttack group mixes value types. DPAttack, DPAttackBase, DPAttackSpiritBoost and
    /// DPAttackPermPercentBuff are BigInteger, while the ability, DPS, quest and relic buffs are
    /// long. Code that combines them has to work across both wrappers.
    /// </summary>
    public static readonly StatWrapper<BigInteger> DPAttack = new StatWrapper<BigInteger>("DPAttack");
    public static readonly StatWrapper<BigInteger> DPAttackBase = new StatWrapper<BigInteger>("DPAttackBase");
    public static readonly StatWrapper<long> DPAttackAbilityBoost = new StatWrapper<long>("DPAttackAbilityBoost");
    public static readonly StatWrapper<BigInteger> DPAttackSpiritBoost = new StatWrapper<BigInteger>("DPAttackSpiritBoost");
    public static readonly StatWrapper<long> DPAttackDPSBuff = new StatWrapper<long>("DPAttackDPSBuff");
    public static readonly StatWrapper<BigInteger> DPAttackPermPercentBuff = new StatWrapper<BigInteger>("DPAttackPermPercentBuff");
    public static readonly StatWrapper<long> DPAttackQuestBuff = new StatWrapper<long>("DPAttackQuestBuff");
    public static readonly StatWrapper<long> DPAttackRelicBuff = new StatWrapper<long>("DPAttackRelicBuff");
    public static readonly StatWrapper<BigInteger> DPCrit = new StatWrapper<BigInteger>("DPCrit");
    /// <summary>
    /// DPS, DPT and the DPT entries after it are BigInteger, except DPTBoost, which is long, and
    /// DPTBaseFormula, which is BigFloat.
    /// </summary>
    public static readonly StatWrapper<BigInteger> DPS = new StatWrapper<BigInteger>("DPS");
    public static readonly StatWrapper<BigInteger> DPT = new StatWrapper<BigInteger>("DPT");
    public static readonly StatWrapper<BigInteger> DPTBase = new StatWrapper<BigInteger>("DPTBase");
    public static readonly StatWrapper<BigInteger> DPTActiveClickingBonus = new StatWrapper<BigInteger>("DPTActiveClickingBonus");
    public static readonly StatWrapper<BigInteger> DPTActiveClickingBonusMultiplier = new StatWrapper<BigInteger>("DPTActiveClickingBonusMultiplier");
    public static readonly StatWrapper<long> DPTBoost = new StatWrapper<long>("DPTBoost");
    public static readonly StatWrapper<BigInteger> DPTBonusBaseSpirit = new StatWrapper<BigInteger>("DPTBonusBaseSpirit");
    public static readonly StatWrapper<BigInteger> DPTFormula = new StatWrapper<BigInteger>("DPTFormula");
    /// <summary>
    /// DPTBaseFormula is the only BigFloat-backed stat in the class. DPTFormula just above it is
    /// BigInteger, so the two formula keys do not share a value type.
    /// </summary>
    public static readonly StatWrapper<BigFloat> DPTBaseFormula = new StatWrapper<BigFloat>("DPTBaseFormula");
    public static readonly StatWrapper<BigInteger> EnemyHealthMax = new StatWrapper<BigInteger>("EnemyHealthMax");
    /// <summary>
    /// EnemyGoldDropBuffOnSpawn is a double, while EnemyReductionTalent is a long. Percent-style
    /// buffs in this class come in both types, so the declared type, not the name, tells what a
    /// caller reads back.
    /// </summary>
    public static readonly StatWrapper<double> EnemyGoldDropBuffOnSpawn = new StatWrapper<double>("EnemyGoldDropBuffOnSpawn");
    public static readonly StatWrapper<long> EnemyReductionTalent = new StatWrapper<long>("EnemyReductionTalent");
    public static readonly StatWrapper<BigInteger> EssenceDropAmount = new StatWrapper<BigInteger>("EssenceDropAmount");
    public static readonly StatWrapper<double> FeastHallBoostDurationModifier = new StatWrapper<double>("FeastHallBoostDurationModifier");
    public static readonly StatWrapper<double> FeastHallCriticalChanceBonus = new StatWrapper<double>("FeastHallCriticalChanceBonus");
    public static readonly StatWrapper<double> FeastHallHeroCooldownModifier = new StatWrapper<double>("FeastHallHeroCooldownModifier");
    /// <summary>
    /// FighterDPAttack is BigInteger. FighterNextLevel and PrePurchasedFighterLevels are plain long
    /// level counts.
    /// </summary>
    public static readonly StatWrapper<BigInteger> FighterDPAttack = new StatWrapper<BigInteger>("FighterDPAttack");
    public static readonly StatWrapper<long> FighterNextLevel = new StatWrapper<long>("FighterNextLevel");
    public static readonly StatWrapper<long> FyberTransitionCounter = new StatWrapper<long>("FyberTransitionCounter");
    /// <summary>
    /// The gold buff and boost stats from here through GoldDropBuff are doubles. Only
    /// GoldDropAmount among them is a BigInteger.
    /// </summary>
    public static readonly StatWrapper<double> GoldAbilitiesPercentBuffFromTalent = new StatWrapper<double>("GoldAbilitiesPercentBuffFromTalent");
    public static readonly StatWrapper<double> GoldAutoBonusBuff = new StatWrapper<double>("GoldAutoBonusBuff");
    public static readonly StatWrapper<double> GoldBoostSunSpirit = new StatWrapper<double>("GoldBoostSunSpirit");
    public static readonly StatWrapper<double> GoldClickBonusBuff = new StatWrapper<double>("GoldClickBonusBuff");
    public static readonly StatWrapper<BigInteger> GoldDropAmount = new StatWrapper<BigInteger>("GoldDropAmount");
    public static readonly StatWrapper<double> GoldDropBuff = new StatWrapper<double>("GoldDropBuff");
    /// <summary>
    /// Within the golden enemy group, the chance and health percent buffs are doubles, but
    /// GoldenEnemyGoldDropPercentBuff is a long. Three stats with parallel names therefore carry
    /// different value types. GoldenEnemyThreshold is also a long.
    /// </summary>
    public static readonly StatWrapper<double> GoldenEnemyChance = new StatWrapper<double>("GoldenEnemyChance");
    public static readonly StatWrapper<double> GoldenEnemyChancePercentBuff = new StatWrapper<double>("GoldenEnemyChancePercentBuff");
    public static readonly StatWrapper<BigInteger> GoldenEnemyHealthMax = new StatWrapper<BigInteger>("GoldenEnemyHealthMax");
    public static readonly StatWrapper<double> GoldenEnemyHealthPercentBuff = new StatWrapper<double>("GoldenEnemyHealthPercentBuff");
    public static readonly StatWrapper<BigInteger> GoldenEnemyGoldDropAmount = new StatWrapper<BigInteger>("GoldenEnemyGoldDropAmount");
    public static readonly StatWrapper<long> GoldenEnemyGoldDropPercentBuff = new StatWrapper<long>("GoldenEnemyGoldDropPercentBuff");
    public static readonly StatWrapper<long> GoldenEnemyThreshold = new StatWrapper<long>("GoldenEnemyThreshold");
    /// <summary>
    /// The hero modifiers (ability damage buff, cost discount, talent cooldown) are doubles. The
    /// quest time, rush cost and started count are long, and HeroQuestEssenceGained is BigInteger,
    /// matching the other essence amounts.
    /// </summary>
    public static readonly StatWrapper<double> HeroAbilityDamagePercentBuff = new StatWrapper<double>("HeroAbilityDamagePercentBuff");
    public static readonly StatWrapper<double> HeroRelatedCostDiscount = new StatWrapper<double>("HeroRelatedCostDiscount");
    public static readonly StatWrapper<double> HeroTalentCoolDownModifier = new StatWrapper<double>("HeroTalentCoolDownModifier");
    public static readonly StatWrapper<long> HeroQuestTimeRemaining = new StatWrapper<long>("HeroQuestTimeRemaining");
    public static readonly StatWrapper<long> HeroQuestRushCost = new StatWrapper<long>("HeroQuestRushCost");
    public static readonly StatWrapper<long> HeroQuestsStartedTotal = new StatWrapper<long>("HeroQuestsStartedTotal");
    public static readonly StatWrapper<BigInteger> HeroQuestEssenceGained = new StatWrapper<BigInteger>("HeroQuestEssenceGained");
    /// <summary>
    /// The hidden object gold amount is BigInteger, while the gem amount is long. The two chances
    /// next to them are doubles.
    /// </summary>
    public static readonly StatWrapper<double> HiddenObjectChance = new StatWrapper<double>("HiddenObjectChance");
    public static readonly StatWrapper<long> HiddenObjectGemAmount = new StatWrapper<long>("HiddenObjectGemAmount");
    public static readonly StatWrapper<double> HiddenObjectGemChance = new StatWrapper<double>("HiddenObjectGemChance");
    public static readonly StatWrapper<BigInteger> HiddenObjectGoldAmount = new StatWrapper<BigInteger>("HiddenObjectGoldAmount");
    public static readonly StatWrapper<double> IdleGoldBoostSnakeSpirit = new StatWrapper<double>("IdleGoldBoostSnakeSpirit");
    /// <summary>
    /// ItemChance and ItemChanceBase are BigInteger even though the other chances in this class are
    /// doubles. The attack and kill boosts are long, and ItemDoubleBonusChance is a double, so this
    /// group spans three value types.
    /// </summary>
    public static readonly StatWrapper<BigInteger> ItemChance = new StatWrapper<BigInteger>("ItemChance");
    public static readonly StatWrapper<long> ItemChanceAttackBoost = new StatWrapper<long>("ItemChanceAttackBoost");
    public static readonly StatWrapper<BigInteger> ItemChanceBase = new StatWrapper<BigInteger>("ItemChanceBase");
    public static readonly StatWrapper<long> ItemChanceKillBoost = new StatWrapper<long>("ItemChanceKillBoost");
    public static readonly StatWrapper<long> ItemChanceKillBoostSpirit = new StatWrapper<long>("ItemChanceKillBoostSpirit");
    public static readonly StatWrapper<double> ItemDoubleBonusChance = new StatWrapper<double>("ItemDoubleBonusChance");
    /// <summary>
    /// LeaderBoardTierPlayerCount, MaximumClicksPerSecond and MaxLevel are long.
    /// MultiStrikeBoostTotal just below them is BigInteger.
    /// </summary>
    public static readonly StatWrapper<long> LeaderBoardTierPlayerCount = new StatWrapper<long>("LeaderBoardTierPlayerCount");
    public static readonly StatWrapper<long> MaximumClicksPerSecond = new StatWrapper<long>("MaximumClicksPerSecond");
    public static readonly StatWrapper<long> MaxLevel = new StatWrapper<long>("MaxLevel");
    public static readonly StatWrapper<BigInteger> MultiStrikeBoostTotal = new StatWrapper<BigInteger>("MultiStrikeBoostTotal");
    /// <summary>
    /// Among the NewGame stats, the count and starting level are long and the reward and
    /// starting-gold amounts are BigInteger. NewGameStartingKills and NewGameSkipStartingKills are
    /// doubles, so kill counts read from them can carry fractions unless a caller rounds them.
    /// </summary>
    public static readonly StatWrapper<long> NewGameCount = new StatWrapper<long>("NewGameCount");
    public static readonly StatWrapper<BigInteger> NewGameEssenceReward = new StatWrapper<BigInteger>("NewGameEssenceReward");
    public static readonly StatWrapper<BigInteger> NewGameEssenceRewardBoost = new StatWrapper<BigInteger>("NewGameEssenceRewardBoost");
    public static readonly StatWrapper<BigInteger> NewGameEssenceSummonReward = new StatWrapper<BigInteger>("NewGameEssenceSummonReward");
    public static readonly StatWrapper<BigInteger> NewGameSkillPointsReward = new StatWrapper<BigInteger>("NewGameSkillPointsReward");
    public static readonly StatWrapper<double> NewGameSkipStartingKills = new StatWrapper<double>("NewGameSkipStartingKills");
    public static readonly StatWrapper<BigInteger> NewGameStartingGoldBonus = new StatWrapper<BigInteger>("NewGameStartingGoldBonus");
    public static readonly StatWrapper<double> NewGameStartingKills = new StatWrapper<double>("NewGameStartingKills");
    public static readonly StatWrapper<long> NewGameStartingLevel = new StatWrapper<long>("NewGameStartingLevel");
    /// <summary>
    /// NotTimescarBossLevel and TimescarBossLevel further down are distinct long keys. Nothing here
    /// ties one to the other.
    /// </summary>
    public static readonly StatWrapper<long> NotTimescarBossLevel = new StatWrapper<long>("NotTimescarBossLevel");
    public static readonly StatWrapper<double> PetEffectBuff = new StatWrapper<double>("PetEffectBuff");
    /// <summary>
    /// PremiumAutoClickLevel and PremiumTreasureVaultLevel are long levels. The other premium
    /// levels, PremiumBootsOfSpeedLevel and PremiumPotOfGoldLevel, are declared near the end of the
    /// class with the same type.
    /// </summary>
    public static readonly StatWrapper<long> PremiumAutoClickLevel = new StatWrapper<long>("PremiumAutoClickLevel");
    public static readonly StatWrapper<long> PremiumTreasureVaultLevel = new StatWrapper<long>("PremiumTreasureVaultLevel");
    public static readonly StatWrapper<long> PrePurchasedFighterLevels = new StatWrapper<long>("PrePurchasedFighterLevels");
    /// <summary>
    /// The prize gold and essence amounts and their premium variants are BigInteger, the gem
    /// amounts are long, and PrizeGoldJackpotMod is a double.
    /// </summary>
    public static readonly StatWrapper<BigInteger> PrizeGoldDropAmount = new StatWrapper<BigInteger>("PrizeGoldDropAmount");
    public static readonly StatWrapper<BigInteger> PrizeGoldDropAmountPremium = new StatWrapper<BigInteger>("PrizeGoldDropAmountPremium");
    public static readonly StatWrapper<double> PrizeGoldJackpotMod = new StatWrapper<double>("PrizeGoldJackpotMod");
    public static readonly StatWrapper<BigInteger> PrizeEssenceDropAmount = new StatWrapper<BigInteger>("PrizeEssenceDropAmount");
    public static readonly StatWrapper<BigInteger> PrizeEssenceDropAmountPremium = new StatWrapper<BigInteger>("PrizeEssenceDropAmountPremium");
    public static readonly StatWrapper<long> PrizeGemDropAmount = new StatWrapper<long>("PrizeGemDropAmount");
    public static readonly StatWrapper<long> PrizeGemDropAmountPremium = new StatWrapper<long>("PrizeGemDropAmountPremium");
    /// <summary>
    /// PrizeSpawnMinTime and PrizeSpawnMaxTime are two independent doubles. Nothing in this class
    /// checks that the minimum stays at or below the maximum.
    /// </summary>
    public static readonly StatWrapper<double> PrizeSpawnMinTime = new StatWrapper<double>("PrizeSpawnMinTime");
    public static readonly StatWrapper<double> PrizeSpawnMaxTime = new StatWrapper<double>("PrizeSpawnMaxTime");
	/// <summary>
	/// The relic reroll pair is declared here but is bound near the end of SetStatsContainer, after
	/// the RateMyApp stats. When adding or moving a stat, compare both lists rather than relying on
	/// matching order.
	/// </summary>
	public static readonly StatWrapper<long> RelicRerollCost = new StatWrapper<long>("RelicRerollCost");
	public static readonly StatWrapper<long> RelicRerollCount = new StatWrapper<long>("RelicRerollCount");
    /// <summary>
    /// SilverEnemyChance and its percent buff are doubles, like the golden enemy chance pair.
    /// </summary>
    public static readonly StatWrapper<double> SilverEnemyChance = new StatWrapper<double>("SilverEnemyChance");
    public static readonly StatWrapper<double> SilverEnemyChancePercentBuff = new StatWrapper<double>("SilverEnemyChancePercentBuff");
	/// <summary>
	/// The two cauldron XP buffs sit between the silver enemy stats. They are bound in that same
	/// position inside SetStatsContainer.
	/// </summary>
	public static readonly StatWrapper<double> CauldronXPPercentBuff = new StatWrapper<double>("CauldronXPPercentBuff");
	public static readonly StatWrapper<double> CauldronXPPercentBuffSkills = new StatWrapper<double>("CauldronXPPercentBuffSkills");

    /// <summary>
    /// SilverEnemyItemDropBuff and SilverEnemyThreshold are long, as GoldenEnemyThreshold is.
    /// </summary>
    public static readonly StatWrapper<long> SilverEnemyItemDropBuff = new StatWrapper<long>("SilverEnemyItemDropBuff");
    public static readonly StatWrapper<long> SilverEnemyThreshold = new StatWrapper<long>("SilverEnemyThreshold");
    /// <summary>
    /// TalentCooldownPercentDecrease is a double, and TicksPerSecond just after it is a long.
    /// </summary>
    public static readonly StatWrapper<double> TalentCooldownPercentDecrease = new StatWrapper<double>("TalentCooldownPercentDecrease");
    public static readonly StatWrapper<long> TicksPerSecond = new StatWrapper<long>("TicksPerSecond");
    /// <summary>
    /// TimeDevourerSpawnLevel and TimeDevourerSpawnLevelBase are separate long keys. Any relation
    /// between them is kept by the code that writes them, not here.
    /// </summary>
    public static readonly StatWrapper<long> TimeDevourerLevelCount = new StatWrapper<long>("TimeDevourerLevelCount");
    public static readonly StatWrapper<long> TimeDevourerLevelInterval = new StatWrapper<long>("TimeDevourerLevelInterval");
    public static readonly StatWrapper<long> TimeDevourerSpawnLevel = new StatWrapper<long>("TimeDevourerSpawnLevel");
    public static readonly StatWrapper<long> TimeDevourerSpawnLevelBase = new StatWrapper<long>("TimeDevourerSpawnLevelBase");
    /// <summary>
    /// TimeDevourerSummonCost is the only stat named ...Cost that is BigInteger; every other cost
    /// key in this class is long.
    /// </summary>
    public static readonly StatWrapper<BigInteger> TimeDevourerSummonCost = new StatWrapper<BigInteger>("TimeDevourerSummonCost");
    public static readonly StatWrapper<long> TimeDevourerEarlySummon = new StatWrapper<long>("TimeDevourerEarlySummon");
    /// <summary>
    /// Both play-time totals are BigInteger, while the RateMyAppLastAskTime and
    /// FreeGemsCooldownExpiration time values further down are long.
    /// </summary>
    public static readonly StatWrapper<BigInteger> TimePlayedLifetime = new StatWrapper<BigInteger>("TimePlayedLifetime");
    public static readonly StatWrapper<BigInteger> TimePlayedThisPlayThru = new StatWrapper<BigInteger>("TimePlayedThisPlayThru");
    /// <summary>
    /// The time gate battle index and the quick and slow poll values are long. The time gate
    /// health, health formula, gold drop and spirit gold bonus are BigInteger.
    /// </summary>
    public static readonly StatWrapper<long> TimeGateCurrentBattle = new StatWrapper<long>("TimeGateCurrentBattle");
    public static readonly StatWrapper<BigInteger> TimeGateEnemyHealthMax = new StatWrapper<BigInteger>("TimeGateEnemyHealthMax");
    public static readonly StatWrapper<BigInteger> TimeGateEnemyHealthMaxFormula = new StatWrapper<BigInteger>("TimeGateEnemyHealthMaxFormula");
    public static readonly StatWrapper<BigInteger> TimeGateEnemyGoldDropAmount = new StatWrapper<BigInteger>("TimeGateEnemyGoldDropAmount");
    public static readonly StatWrapper<BigInteger> TimeGateSpiritGoldBonus = new StatWrapper<BigInteger>("TimeGateSpiritGoldBonus");
    public static readonly StatWrapper<long> TimeGateQuickPollInSec = new StatWrapper<long>("TimeGateQuickPollInSec");
    public static readonly StatWrapper<long> TimeGateSlowPollInSec = new StatWrapper<long>("TimeGateSlowPollInSec");
    /// <summary>
    /// The Timescar chance and both percent buffs are doubles. The essence drop is BigInteger, and
    /// the level, level multiple and last level are long.
    /// </summary>
    public static readonly StatWrapper<double> TimescarBossChance = new StatWrapper<double>("TimescarBossChance");
    public static readonly StatWrapper<double> TimescarBossChancePercentBuff = new StatWrapper<double>("TimescarBossChancePercentBuff");
    public static readonly StatWrapper<BigInteger> TimescarBossEssenceDrop = new StatWrapper<BigInteger>("TimescarBossEssenceDrop");
    public static readonly StatWrapper<double> TimescarBossEssenceDropPercentBuff = new StatWrapper<double>("TimescarBossEssenceDropPercentBuff");
    public static readonly StatWrapper<long> TimescarBossLevel = new StatWrapper<long>("TimescarBossLevel");
    public static readonly StatWrapper<long> TimescarBossLevelMultiple = new StatWrapper<long>("TimescarBossLevelMultiple");
    public static readonly StatWrapper<long> TimescarLastLevel = new StatWrapper<long>("TimescarLastLevel");
    /// <summary>
    /// TimeToIdleReduction is a long.
    /// </summary>
    public static readonly StatWrapper<long> TimeToIdleReduction = new StatWrapper<long>("TimeToIdleReduction");
    /// <summary>
    /// TotalStars is the only long among these totals; the essence, skill point and hero level
    /// totals are BigInteger.
    /// </summary>
    public static readonly StatWrapper<BigInteger> TotalEssenceSpent = new StatWrapper<BigInteger>("TotalEssenceSpent");
    public static readonly StatWrapper<BigInteger> TotalEssenceRerolled = new StatWrapper<BigInteger>("TotalEssenceRerolled");
    public static readonly StatWrapper<BigInteger> TotalSkillPointsSpent = new StatWrapper<BigInteger>("TotalSkillPointsSpent");
    public static readonly StatWrapper<BigInteger> TotalHeroLevelsPurchased = new StatWrapper<BigInteger>("TotalHeroLevelsPurchased");
    public static readonly StatWrapper<long> TotalStars = new StatWrapper<long>("TotalStars");
    /// <summary>
    /// Every Lifetime-prefixed stat from here down to LifetimeMostCriticalHitsPerSecond is
    /// BigInteger. HighestLevelLifetime near the top is long, so it does not follow this group's
    /// type.
    /// </summary>
    public static readonly StatWrapper<BigInteger> LifetimeAddedItemToCauldron = new StatWrapper<BigInteger>("LifetimeAddedItemToCauldron");
    public static readonly StatWrapper<BigInteger> LifetimeAwakenedHeros = new StatWrapper<BigInteger>("LifetimeAwakenedHeros");
    public static readonly StatWrapper<BigInteger> LifetimeCastSpells = new StatWrapper<BigInteger>("LifetimeCastSpells");
    public static readonly StatWrapper<BigInteger> LifetimeCastWeaponEnchantments = new StatWrapper<BigInteger>("LifetimeCastWeaponEnchantments");
    public static readonly StatWrapper<BigInteger> LifetimeDefeatedGoldenEnemies = new StatWrapper<BigInteger>("LifetimeDefeatedGoldenEnemies");
    public static readonly StatWrapper<BigInteger> LifetimeDefeatedSilverEnemies = new StatWrapper<BigInteger>("LifetimeDefeatedSilverEnemies");
    public static readonly StatWrapper<BigInteger> LifetimeDefeatedTimeDevourEnemies = new StatWrapper<BigInteger>("LifetimeDefeatedTimeDevourEnemies");
    public static readonly StatWrapper<BigInteger> LifetimeDefeatedTimeScarEnemies = new StatWrapper<BigInteger>("LifetimeDefeatedTimeScarEnemies");
    public static readonly StatWrapper<BigInteger> LifetimeDefeatedBossEnemies = new StatWrapper<BigInteger>("LifetimeDefeatedBossEnemies");
    public static readonly StatWrapper<BigInteger> LifetimeCompletedWorlds = new StatWrapper<BigInteger>("LifetimeCompletedWorlds");
    public static readonly StatWrapper<BigInteger> LifetimeEarnedItems = new StatWrapper<BigInteger>("LifetimeEarnedItems");
    public static readonly StatWrapper<BigInteger> LifetimeEarnedEssence = new StatWrapper<BigInteger>("LifetimeEarnedEssence");
	public static readonly StatWrapper<BigInteger> LifetimeEarnedSkillPoints = new StatWrapper<BigInteger>("LifetimeEarnedSkillPoints");
    public static readonly StatWrapper<BigInteger> LifetimeEarnedGold = new StatWrapper<BigInteger>("LifetimeEarnedGold");
    public static readonly StatWrapper<BigInteger> LifetimeEnemyHits = new StatWrapper<BigInteger>("LifetimeEnemyHits");
    public static readonly StatWrapper<BigInteger> LifetimeEnemyCriticalHits = new StatWrapper<BigInteger>("LifetimeEnemyCriticalHits");
    public static readonly StatWrapper<BigInteger> LifetimeSpiritLevels = new StatWrapper<BigInteger>("LifetimeSpiritLevels");
    public static readonly StatWrapper<BigInteger> LifetimeSpiritSummonings = new StatWrapper<BigInteger>("LifetimeSpiritSummonings");
    public static readonly StatWrapper<BigInteger> LifetimeClicks = new StatWrapper<BigInteger>("LifetimeClicks");
    public static readonly StatWrapper<BigInteger> LifetimeAutoClicks = new StatWrapper<BigInteger>("LifetimeAutoClicks");
    public static readonly StatWrapper<BigInteger> LifetimeHeroLevels = new StatWrapper<BigInteger>("LifetimeHeroLevels");
    /// <summary>
    /// FeastHallLevel is declared among the lifetime counters and shares their BigInteger type. The
    /// three other feast hall stats near the top of the class are doubles.
    /// </summary>
    public static readonly StatWrapper<BigInteger> FeastHallLevel = new StatWrapper<BigInteger>("FeastHallLevel");
    public static readonly StatWrapper<BigInteger> LifetimeHighestAchievedSpiritLevel = new StatWrapper<BigInteger>("LifetimeHighestAchievedSpiritLevel");
    public static readonly StatWrapper<BigInteger> LifetimeDefeatedEnemies = new StatWrapper<BigInteger>("LifetimeDefeatedEnemies");
    public static readonly StatWrapper<BigInteger> LifetimeSocialNetworkLogins = new StatWrapper<BigInteger>("LifetimeSocialNetworkLogins");
    public static readonly StatWrapper<BigInteger> LifetimeEarnedGems = new StatWrapper<BigInteger>("LifetimeEarnedGems");
    public static readonly StatWrapper<BigInteger> LifetimeHeroAbilityCastings = new StatWrapper<BigInteger>("LifetimeHeroAbilityCastings");
    public static readonly StatWrapper<BigInteger> LifetimeMostCriticalHitsPerSecond = new StatWrapper<BigInteger>("LifetimeMostCriticalHitsPerSecond");
    /// <summary>
    /// RateMyAppTriggerLevel is BigInteger, while RateMyAppTriggerLevelBase is long. Code that sets
    /// the trigger level from its base therefore moves between the two types.
    /// </summary>
    public static readonly StatWrapper<BigInteger> RateMyAppTriggerLevel = new StatWrapper<BigInteger>("RateMyAppTriggerLevel");
	public static readonly StatWrapper<long> RateMyAppCount = new StatWrapper<long>("RateMyAppCount");
    public static readonly StatWrapper<long> RateMyAppYesCount = new StatWrapper<long>("RateMyAppYesCount");
    public static readonly StatWrapper<long> RateMyAppTriggerLevelBase = new StatWrapper<long>("RateMyAppTriggerLevelBase");
    /// <summary>
    /// RateMyAppLastAskTime and RateMyAppReAskDelayHR are two separate long keys. This class does
    /// not combine them or fix their units.
    /// </summary>
    public static readonly StatWrapper<long> RateMyAppLastAskTime = new StatWrapper<long>("RateMyAppLastAskTime");
    public static readonly StatWrapper<long> RateMyAppReAskDelayHR = new StatWrapper<long>("RateMyAppReAskDelayHR");
    /// <summary>
    /// The three social link stats are long values kept under separate keys.
    /// </summary>
    public static readonly StatWrapper<long> FacebookSocialLinkFollowed = new StatWrapper<long>("FacebookSocialLinkFollowed");
    public static readonly StatWrapper<long> TwitterSocialLinkFollowed = new StatWrapper<long>("TwitterSocialLinkFollowed");
    public static readonly StatWrapper<long> EverclickerSocialLinkFollowed = new StatWrapper<long>("EverclickerSocialLinkFollowed");
    /// <summary>
    /// FreeGemsCooldownExpiration is a long, and nothing in this class interprets it.
    /// </summary>
    public static readonly StatWrapper<long> FreeGemsCooldownExpiration = new StatWrapper<long>("FreeGemsCooldownExpiration");
    /// <summary>
    /// PotOfGoldUncollected and PotOfGoldVisualHasLotsOfGold are both declared BigInteger.
    /// </summary>
    public static readonly StatWrapper<BigInteger> PotOfGoldUncollected = new StatWrapper<BigInteger>("PotOfGoldUncollected");
    public static readonly StatWrapper<BigInteger> PotOfGoldVisualHasLotsOfGold = new StatWrapper<BigInteger>("PotOfGoldVisualHasLotsOfGold");
    public static readonly StatWrapper<long> PremiumBootsOfSpeedLevel = new StatWrapper<long>("PremiumBootsOfSpeedLevel");
    public static readonly StatWrapper<long> PremiumPotOfGoldLevel = new StatWrapper<long>("PremiumPotOfGoldLevel");
    /// <summary>
    /// The ability reset, super charge, respec and reset-all costs are long. The two
    /// cooldown-seconds values are doubles, so remaining and total cooldown can hold fractional
    /// seconds.
    /// </summary>
    public static readonly StatWrapper<long> EarlyPlayerTimeGateHelpCount = new StatWrapper<long>("EarlyPlayerTimeGateHelpCount");
    public static readonly StatWrapper<long> AbilityCooldownResetCost = new StatWrapper<long>("AbilityCooldownResetCost");
    public static readonly StatWrapper<double> AbilityCooldownSecondsRemaining = new StatWrapper<double>("AbilityCooldownSecondsRemaining");
    public static readonly StatWrapper<double> AbilityCooldownSecondsTotal = new StatWrapper<double>("AbilityCooldownSecondsTotal");
    public static readonly StatWrapper<long> AbilitySuperChargeCost = new StatWrapper<long>("AbilitySuperChargeCost");
    public static readonly StatWrapper<long> RespecSpiritsCost = new StatWrapper<long>("RespecSpiritsCost");
    public static readonly StatWrapper<long> ResetAllAbilitiesCost = new StatWrapper<long>("ResetAllAbilitiesCost");
    /// <summary>
    /// The long stats from here to the end of the declarations are read and written like any other
    /// wrapper. This class gives them no special handling.
    /// </summary>
    public static readonly StatWrapper<long> CauldronBaselineEventFired = new StatWrapper<long>("CauldronBaselineEventFired");
    public static readonly StatWrapper<long> ShowPlanetUnlockAnimation = new StatWrapper<long>("ShowPlanetUnlockAnimation");
    public static readonly StatWrapper<long> RebirthTalentsExecuted = new StatWrapper<long>("RebirthTalentsExecuted");
    public static readonly StatWrapper<long> GrantOneTimeSkillpoints = new StatWrapper<long>("GrantOneTimeSkillpoints");
    public static readonly StatWrapper<long> EssenceBarberDevouererSkillBonus = new StatWrapper<long>("EssenceBarberDevouererSkillBonus");
    
    /// <summary>
    /// Loaded is true exactly when Container is non-null. Calling SetStatsContainer(null) sets it
    /// back to false.
    /// </summary>
    public static bool Loaded
    {
        get { return Container != null; }
    }

    /// <summary>
    /// The setter is private, and SetStatsContainer is the one place that assigns it. Every other
    /// member here reads it.
    /// </summary>
    public static StatsContainer Container { get; private set; }
    /// <summary>
    /// When no container is loaded, Table returns null instead of throwing, so callers must check
    /// the result before using it.
    /// </summary>
    public static StatsTable Table
    {
        get { return Container == null ? null : Container.Table; }
    }

    /// <summary>
    /// Looks up a stat by its key string, which is the constructor argument above and not the field
    /// name. Before a container is loaded it returns null without touching the table. For example,
    /// GetStat("CurrentGold") called at startup, before SetStatsContainer, yields null. Once
    /// loaded, the result is whatever Container.Table.TryGetStat gives for that key.
    /// </summary>
    public static Stat GetStat(string a_statName)
    {
        if (Container == null)
        {
            return null;
        }

        return Container.Table.TryGetStat(a_statName);
    }

    /// <summary>
    /// This overload behaves like the untyped one: it returns null before loading and otherwise
    /// passes the key to TryGetStat&lt;T&gt; on the table. For stats declared above, T corresponds
    /// to the wrapper type, for example long for "CurrentLevel" and BigInteger for "CurrentGold".
    /// </summary>
    public static Stat<T> GetStat<T>(string a_statName)
    {
        if (Container == null)
        {
            return null;
        }

        return Container.Table.TryGetStat<T>(a_statName);
    }

	/// <summary>
	/// Stores the container and passes it to each wrapper declared above. Because the fields are
	/// readonly, this rebinds the existing wrapper objects and does not create new ones. It can be
	/// called again with another container, which rebinds each listed wrapper to that container.
	/// </summary>
	public static void SetStatsContainer(StatsContainer a_container)
	{
		// The stopwatch times the container assignment and all binding calls. The elapsed time is
		// reported once, in the log line at the end.
		System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
		stopWatch.Start();
        // Container is assigned before any wrapper is bound, so Loaded, Table and GetStat already
        // reflect the new container while the calls below run. If one of the binding calls throws,
        // Container keeps the new value, the wrappers after it are not rebound by this call, and
        // no log line is written.
        Container = a_container;

        // Each wrapper receives the same container. A stat declared above but left out of this
        // list would not be bound here, so a new stat needs both a field and a line in this list.
        CurrentLevel.SetStatsContainer(a_container);
        HighestLevel.SetStatsContainer(a_container);
        HighestLevelPlaythrough.SetStatsContainer(a_container);
        HighestLevelLifetime.SetStatsContainer(a_container);
        CurrentDefeatedCount.SetStatsContainer(a_container);
        AchievementBonusPercentClickDamage.SetStatsContainer(a_container);
        AchievementBonusPercentDPS.SetStatsContainer(a_container);
        AchievementBonusPercentGold.SetStatsContainer(a_container);
        AllAbilityDurationModifier.SetStatsContainer(a_container);
        BoostReplaceChance.SetStatsContainer(a_container);
        BossGoldDropAmount.SetStatsContainer(a_container);
        BossHealthMax.SetStatsContainer(a_container);
        CriticalChance.SetStatsContainer(a_container);
        CriticalChanceBase.SetStatsContainer(a_container);
        CriticalChanceBoostPerClick.SetStatsContainer(a_container);
        CriticalDamageBuffSpirit.SetStatsContainer(a_container);
        CriticalDamageBuffTalents.SetStatsContainer(a_container);
        CriticalMultiplier.SetStatsContainer(a_container);
        CurrentGem.SetStatsContainer(a_container);
        CurrentGold.SetStatsContainer(a_container);
        CurrentSelectedHeroEnchantWeapon.SetStatsContainer(a_container);
        CurrentZodiac.SetStatsContainer(a_container);
        CurrentZodiacStars.SetStatsContainer(a_container);
        DPAttack.SetStatsContainer(a_container);
        DPAttackBase.SetStatsContainer(a_container);
        DPAttackAbilityBoost.SetStatsContainer(a_container);
        DPAttackSpiritBoost.SetStatsContainer(a_container);
        DPAttackDPSBuff.SetStatsContainer(a_container);
        DPAttackPermPercentBuff.SetStatsContainer(a_container);
        DPAttackQuestBuff.SetStatsContainer(a_container);
        DPAttackRelicBuff.SetStatsContainer(a_container);
        DPCrit.SetStatsContainer(a_container);
        DPS.SetStatsContainer(a_container);
        DPT.SetStatsContainer(a_container);
        DPTBase.SetStatsContainer(a_container);
        DPTActiveClickingBonus.SetStatsContainer(a_container);
        DPTActiveClickingBonusMultiplier.SetStatsContainer(a_container);
        DPTBoost.SetStatsContainer(a_container);
        DPTBonusBaseSpirit.SetStatsContainer(a_container);
        DPTFormula.SetStatsContainer(a_container);
        DPTBaseFormula.SetStatsContainer(a_container);
        EnemyHealthMax.SetStatsContainer(a_container);
        EnemyGoldDropBuffOnSpawn.SetStatsContainer(a_container);
        EnemyReductionTalent.SetStatsContainer(a_container);
        EssenceDropAmount.SetStatsContainer(a_container);
        FeastHallBoostDurationModifier.SetStatsContainer(a_container);
        FeastHallCriticalChanceBonus.SetStatsContainer(a_container);
        FeastHallHeroCooldownModifier.SetStatsContainer(a_container);
        FighterDPAttack.SetStatsContainer(a_container);
        FighterNextLevel.SetStatsContainer(a_container);
        FyberTransitionCounter.SetStatsContainer(a_container);
        GoldAbilitiesPercentBuffFromTalent.SetStatsContainer(a_container);
        GoldAutoBonusBuff.SetStatsContainer(a_container);
        GoldBoostSunSpirit.SetStatsContainer(a_container);
        GoldClickBonusBuff.SetStatsContainer(a_container);
        GoldDropAmount.SetStatsContainer(a_container);
        GoldDropBuff.SetStatsContainer(a_container);
        GoldenEnemyChance.SetStatsContainer(a_container);
        GoldenEnemyChancePercentBuff.SetStatsContainer(a_container);
        GoldenEnemyHealthMax.SetStatsContainer(a_container);
        GoldenEnemyHealthPercentBuff.SetStatsContainer(a_container);
        GoldenEnemyGoldDropAmount.SetStatsContainer(a_container);
        GoldenEnemyGoldDropPercentBuff.SetStatsContainer(a_container);
        GoldenEnemyThreshold.SetStatsContainer(a_container);
        HeroAbilityDamagePercentBuff.SetStatsContainer(a_container);
        HeroRelatedCostDiscount.SetStatsContainer(a_container);
        HeroTalentCoolDownModifier.SetStatsContainer(a_container);
        HeroQuestTimeRemaining.SetStatsContainer(a_container);
        HeroQuestRushCost.SetStatsContainer(a_container);
        HeroQuestsStartedTotal.SetStatsContainer(a_container);
        HeroQuestEssenceGained.SetStatsContainer(a_container);
        HiddenObjectChance.SetStatsContainer(a_container);
        HiddenObjectGemAmount.SetStatsContainer(a_container);
        HiddenObjectGemChance.SetStatsContainer(a_container);
        HiddenObjectGoldAmount.SetStatsContainer(a_container);
        IdleGoldBoostSnakeSpirit.SetStatsContainer(a_container);
        ItemChance.SetStatsContainer(a_container);
        ItemChanceAttackBoost.SetStatsContainer(a_container);
        ItemChanceBase.SetStatsContainer(a_container);
        ItemChanceKillBoost.SetStatsContainer(a_container);
        ItemChanceKillBoostSpirit.SetStatsContainer(a_container);
        ItemDoubleBonusChance.SetStatsContainer(a_container);
        LeaderBoardTierPlayerCount.SetStatsContainer(a_container);
        MaximumClicksPerSecond.SetStatsContainer(a_container);
        MaxLevel.SetStatsContainer(a_container);
        MultiStrikeBoostTotal.SetStatsContainer(a_container);
        NewGameCount.SetStatsContainer(a_container);
        NewGameEssenceReward.SetStatsContainer(a_container);
        NewGameEssenceRewardBoost.SetStatsContainer(a_container);
        NewGameEssenceSummonReward.SetStatsContainer(a_container);
        NewGameSkillPointsReward.SetStatsContainer(a_container);
        NewGameSkipStartingKills.SetStatsContainer(a_container);
        NewGameStartingGoldBonus.SetStatsContainer(a_container);
        NewGameStartingKills.SetStatsContainer(a_container);
        NewGameStartingLevel.SetStatsContainer(a_container);
        NotTimescarBossLevel.SetStatsContainer(a_container);
        PetEffectBuff.SetStatsContainer(a_container);
        PremiumAutoClickLevel.SetStatsContainer(a_container);
        PremiumTreasureVaultLevel.SetStatsContainer(a_container);
        PrePurchasedFighterLevels.SetStatsContainer(a_container);
        PrizeGoldDropAmount.SetStatsContainer(a_container);
        PrizeGoldDropAmountPremium.SetStatsContainer(a_container);
        PrizeGoldJackpotMod.SetStatsContainer(a_container);
        PrizeEssenceDropAmount.SetStatsContainer(a_container);
        PrizeEssenceDropAmountPremium.SetStatsContainer(a_container);
        PrizeGemDropAmount.SetStatsContainer(a_container);
        PrizeGemDropAmountPremium.SetStatsContainer(a_container);
        PrizeSpawnMinTime.SetStatsContainer(a_container);
        PrizeSpawnMaxTime.SetStatsContainer(a_container);
        // The cauldron pair is bound between the silver enemy stats, matching where it is
        // declared.
        SilverEnemyChance.SetStatsContainer(a_container);
        SilverEnemyChancePercentBuff.SetStatsContainer(a_container);
		CauldronXPPercentBuff.SetStatsContainer(a_container);
		CauldronXPPercentBuffSkills.SetStatsContainer(a_container);
        SilverEnemyItemDropBuff.SetStatsContainer(a_container);
        SilverEnemyThreshold.SetStatsContainer(a_container);
        TalentCooldownPercentDecrease.SetStatsContainer(a_container);
        TicksPerSecond.SetStatsContainer(a_container);
        TimeDevourerLevelCount.SetStatsContainer(a_container);
        TimeDevourerLevelInterval.SetStatsContainer(a_container);
        TimeDevourerSpawnLevel.SetStatsContainer(a_container);
        TimeDevourerSpawnLevelBase.SetStatsContainer(a_container);
        TimeDevourerSummonCost.SetStatsContainer(a_container);
        TimeDevourerEarlySummon.SetStatsContainer(a_container);
        TimePlayedLifetime.SetStatsContainer(a_container);
        TimePlayedThisPlayThru.SetStatsContainer(a_container);
        TimeGateCurrentBattle.SetStatsContainer(a_container);
        TimeGateEnemyHealthMax.SetStatsContainer(a_container);
        TimeGateEnemyHealthMaxFormula.SetStatsContainer(a_container);
        TimeGateEnemyGoldDropAmount.SetStatsContainer(a_container);
        TimeGateSpiritGoldBonus.SetStatsContainer(a_container);
        TimeGateQuickPollInSec.SetStatsContainer(a_container);
        TimeGateSlowPollInSec.SetStatsContainer(a_container);
        TimescarBossChance.SetStatsContainer(a_container);
        TimescarBossChancePercentBuff.SetStatsContainer(a_container);
        TimescarBossEssenceDrop.SetStatsContainer(a_container);
        TimescarBossEssenceDropPercentBuff.SetStatsContainer(a_container);
        TimescarBossLevel.SetStatsContainer(a_container);
        TimescarBossLevelMultiple.SetStatsContainer(a_container);
        TimescarLastLevel.SetStatsContainer(a_container);
        TimeToIdleReduction.SetStatsContainer(a_container);
        TotalEssenceSpent.SetStatsContainer(a_container);
        TotalEssenceRerolled.SetStatsContainer(a_container);
        TotalSkillPointsSpent.SetStatsContainer(a_container);
        TotalHeroLevelsPurchased.SetStatsContainer(a_container);
        TotalStars.SetStatsContainer(a_container);
        LifetimeAddedItemToCauldron.SetStatsContainer(a_container);
        LifetimeAwakenedHeros.SetStatsContainer(a_container);
        LifetimeCastSpells.SetStatsContainer(a_container);
        LifetimeCastWeaponEnchantments.SetStatsContainer(a_container);
        LifetimeDefeatedGoldenEnemies.SetStatsContainer(a_container);
        LifetimeDefeatedSilverEnemies.SetStatsContainer(a_container);
        LifetimeDefeatedTimeDevourEnemies.SetStatsContainer(a_container);
        LifetimeDefeatedTimeScarEnemies.SetStatsContainer(a_container);
        LifetimeDefeatedBossEnemies.SetStatsContainer(a_container);
        LifetimeCompletedWorlds.SetStatsContainer(a_container);
        LifetimeEarnedItems.SetStatsContainer(a_container);
        LifetimeEarnedEssence.SetStatsContainer(a_container);
        LifetimeEarnedSkillPoints.SetStatsContainer(a_container);
        LifetimeEarnedGold.SetStatsContainer(a_container);
        LifetimeEnemyHits.SetStatsContainer(a_container);
        LifetimeEnemyCriticalHits.SetStatsContainer(a_container);
        LifetimeSpiritLevels.SetStatsContainer(a_container);
        LifetimeSpiritSummonings.SetStatsContainer(a_container);
        LifetimeClicks.SetStatsContainer(a_container);
        LifetimeAutoClicks.SetStatsContainer(a_container);
        LifetimeHeroLevels.SetStatsContainer(a_container);
        FeastHallLevel.SetStatsContainer(a_container);
        LifetimeHighestAchievedSpiritLevel.SetStatsContainer(a_container);
        LifetimeDefeatedEnemies.SetStatsContainer(a_container);
        LifetimeSocialNetworkLogins.SetStatsContainer(a_container);
        LifetimeEarnedGems.SetStatsContainer(a_container);
        LifetimeHeroAbilityCastings.SetStatsContainer(a_container);
        LifetimeMostCriticalHitsPerSecond.SetStatsContainer(a_container);
        // From here the order departs from the declarations. RateMyAppTriggerLevelBase is bound
        // before RateMyAppYesCount, and the relic reroll pair follows the RateMyApp stats.
        RateMyAppTriggerLevel.SetStatsContainer(a_container);
        RateMyAppCount.SetStatsContainer(a_container);
        RateMyAppTriggerLevelBase.SetStatsContainer(a_container);
        RateMyAppYesCount.SetStatsContainer(a_container);
		RateMyAppLastAskTime.SetStatsContainer(a_container);
		RateMyAppReAskDelayHR.SetStatsContainer(a_container);
        RelicRerollCost.SetStatsContainer(a_container);
        RelicRerollCount.SetStatsContainer(a_container);
        FacebookSocialLinkFollowed.SetStatsContainer(a_container);
        TwitterSocialLinkFollowed.SetStatsContainer(a_container);
        EverclickerSocialLinkFollowed.SetStatsContainer(a_container);
        FreeGemsCooldownExpiration.SetStatsContainer(a_container);
        PotOfGoldUncollected.SetStatsContainer(a_container);
        PotOfGoldVisualHasLotsOfGold.SetStatsContainer(a_container);
        PremiumBootsOfSpeedLevel.SetStatsContainer(a_container);
        PremiumPotOfGoldLevel.SetStatsContainer(a_container);
        EarlyPlayerTimeGateHelpCount.SetStatsContainer(a_container);
        AbilityCooldownResetCost.SetStatsContainer(a_container);
        AbilityCooldownSecondsRemaining.SetStatsContainer(a_container);
        AbilityCooldownSecondsTotal.SetStatsContainer(a_container);
        AbilitySuperChargeCost.SetStatsContainer(a_container);
        RespecSpiritsCost.SetStatsContainer(a_container);
        ResetAllAbilitiesCost.SetStatsContainer(a_container);
        CauldronBaselineEventFired.SetStatsContainer(a_container);
        ShowPlanetUnlockAnimation.SetStatsContainer(a_container);
        RebirthTalentsExecuted.SetStatsContainer(a_container);
        GrantOneTimeSkillpoints.SetStatsContainer(a_container);
        EssenceBarberDevouererSkillBonus.SetStatsContainer(a_container);

        // Stopping here means the measured time covers only the assignment and the binding calls,
        // not the log call that follows.
        stopWatch.Stop();

        // Get the elapsed time as a TimeSpan value.
        TimeSpan ts = stopWatch.Elapsed;

        // TotalSeconds is a double, and it is joined into the message by string concatenation. The
        // log line therefore reports fractional seconds in the current culture's number format,
        // tagged with "GlobalStats".
        Platform.Logging.Logger.LogStatus("GlobalStats", "Initialized in " + ts.TotalSeconds + " seconds");
	}
}
