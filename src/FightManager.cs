/*
 * Tracks the fights placed on a planet, keyed by CombatPosition, and creates, looks up, damages,
 * kills, vanishes and clears them. Init must supply a PlanetController before anything is created
 * or removed, because those paths call Planet methods. SetFight drops any fight already at a
 * position and builds a new one through CreateFight. CreateFight settles type, subtype, scale,
 * world, mob data and a pooled visual in that order, and returns null if any step fails. Fights
 * whose SaveFight returns true stay in the dictionary through VanishEnemy and
 * ClearAllEnemies(false), though their visuals are cleaned up.
 */
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class FightManager
{
    private const string SUBSYSTEM = "FightManager";
    /// <summary>
    /// The gold/silver gate compares this against GlobalStats.CurrentLevel, not against the level
    /// of the fight being created.
    /// </summary>
    private const int GOLD_SILVER_DONT_SPAWN_BEFORE_LEVEL = 6;

    // Easy look ups
    private Dictionary<CombatPosition, FightData> m_fights = new Dictionary<CombatPosition, FightData>();

    public FightManager()
    {

    }

    /// <summary>
    /// Null until Init and again after Cleanup; every removal path calls methods on it without
    /// checking.
    /// </summary>
    PlanetController Planet { get; set; }

    /// <summary>
    /// Set the planet the fights are placed on.
    /// </summary>
    /// <param name="a_planet">The PlanetController</param>
    public void Init(PlanetController a_planet)
    {
        Planet = a_planet;
    }

    /// <summary>
    /// Clearing must come before Planet is nulled because ClearAllEnemies calls Planet.RemoveEnemy;
    /// passing false leaves fights whose SaveFight is true in m_fights.
    /// </summary>
    public void Cleanup()
    {
        ClearAllEnemies(false);
        Planet = null;
    }

    /// <summary>
    /// Any existing fight at the position is removed before creation is tried, so a failed
    /// CreateFight returns null with the old fight already gone. The two flags are read to block
    /// repeats and set when a gold or silver subtype is picked, so a caller reusing them over
    /// several calls gets at most one of each.
    /// </summary>
    public FightData SetFight(CombatPosition a_position, FightData.TypeEnum a_type, ref bool a_goldEnemyDidSpawn, ref bool a_silverEnemyDidSpawn)
    {
        FightData fight = GetFightForCombatPosition(a_position);
        if (fight != null)
        {
            Planet.RemoveEnemy(a_position);
            fight.Cleanup();
            m_fights.Remove(a_position);
        }

        fight = CreateFight(a_position, a_type, ref a_goldEnemyDidSpawn, ref a_silverEnemyDidSpawn);
        if (fight == null)
        {
            return null;
        }

        // The key is the clone returned by Clone rather than the caller's instance.
        m_fights.Add(a_position.Clone(), fight);
        return fight;
    }

    /// <summary>
    /// Get a Fight based on a position from m_fights
    /// </summary>
    /// <param name="a_position">pos of tile</param>
    public FightData GetFight(CombatPosition a_position)
    {
        // A stored fight without a visual gets a new pooled one from its MobData and Boss flag;
        // EnemyObject is kept in step and becomes null when creation fails.
        FightData fight = GetFightForCombatPosition(a_position);
        if (fight != null && fight.Visual == null)
        {
            fight.Visual = CreateEnemy(fight.MobData, fight.Boss);
            fight.EnemyObject = fight.Visual != null ? fight.Visual.gameObject : null;
        }
        return fight;
    }

    /// <summary>
    /// Damage an enemy
    /// </summary>
    /// <param name="a_position">pos of tile</param>
    public bool AttackEnemy(CombatPosition a_position, BigInteger a_dmg, BigInteger a_attack, BigInteger a_crit,
                            BigInteger a_directDamage, BigInteger a_petDamage)
    {
        // Because this goes through GetFight, the visual is ensured before OnAttacked runs; false
        // means only that no fight exists at the position.
        FightData fight = GetFight(a_position);
        if (fight == null)
        {
            return false;
        }

        fight.OnAttacked(a_dmg, a_attack, a_crit, a_directDamage, a_petDamage);

        return true;
    }

    public bool ClickEnemy(CombatPosition a_position)
    {
        // Only reports whether a fight exists, but still creates a missing visual as a side effect
        // of GetFight.
        FightData fight = GetFight(a_position);
        if (fight == null)
        {
            return false;
        }

        return true;
    }

    public bool KillEnemy(CombatPosition a_position, ref bool a_wasBoss)
    {
        // Reset first so callers see false when no fight is found.
        a_wasBoss = false;

        FightData fight = GetFight(a_position);
        if (fight == null)
        {
            return false;
        }

        a_wasBoss = fight.Boss;
        // Order is Kill, Cleanup, removal from the planet, then removal from the dictionary; the
        // fight is dropped regardless of SaveFight.
        fight.Kill();
        fight.Cleanup();

        Planet.RemoveEnemy(a_position);
        m_fights.Remove(a_position);
        return true;
    }

    public bool VanishEnemy(CombatPosition a_position)
    {
        FightData fight = GetFight(a_position);
        if (fight == null)
        {
            return false;
        }

        fight.Vanish();
        fight.Cleanup();

        Planet.RemoveEnemy(a_position);

        // A saved fight stays registered, so a later GetFight at this position returns it and
        // requests a fresh visual.
        if(!fight.SaveFight())
            m_fights.Remove(a_position);

        return true;
    }

    public bool EnemyPerformAttack(CombatPosition a_position)
    {
        FightData fight = GetFight(a_position);
        if (fight == null)
        {
            return false;
        }

        fight.PerformAttack();

        return true;
    }

    /// <summary>
    /// Every fight gets RemoveEnemy and Cleanup, but only unsaved ones (or all, when a_includeSaved
    /// is true) leave the dictionary. Removal happens in a second loop because changing a
    /// Dictionary while enumerating it throws InvalidOperationException.
    /// </summary>
    public void ClearAllEnemies(bool a_includeSaved)
    {
        List<KeyValuePair<CombatPosition, FightData>> poisToClear = new List<KeyValuePair<CombatPosition, FightData>>();
        foreach (KeyValuePair<CombatPosition, FightData> fight in m_fights)
        {
            // When a_includeSaved is true the || short-circuits, so SaveFight is not consulted.
            if (a_includeSaved || fight.Value == null || !fight.Value.SaveFight())
            {
                poisToClear.Add(fight);
            }

            Planet.RemoveEnemy(fight.Key);
            fight.Value.Cleanup();
        }

        foreach (KeyValuePair<CombatPosition, FightData> fight in poisToClear)
        {
            m_fights.Remove(fight.Key);
        }
    }

    /// <summary>
    /// Linear scan comparing keys with Equals instead of a dictionary lookup; returns the first
    /// match, or null when none matches.
    /// </summary>
    public FightData GetFightForCombatPosition(CombatPosition a_position)
    {
        foreach (KeyValuePair<CombatPosition, FightData> pair in m_fights)
        {
            if (pair.Key != null && pair.Key.Equals(a_position))
            {
                return pair.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike KillEnemy and VanishEnemy this calls neither Kill nor Vanish, and it uses the direct
    /// lookup, so no visual is created first; false means no fight at the position.
    /// </summary>
    public bool ClearEnemy(CombatPosition a_position)
    {
        FightData fight = GetFightForCombatPosition(a_position);
        if (fight != null)
        {
            Planet.RemoveEnemy(a_position);
            fight.Cleanup();
            // Like KillEnemy and VanishEnemy, this also calls Planet.RemoveEnemy.
            m_fights.Remove(a_position);
            return true;
        }

        return false;
    }

    private FightData CreateFight(CombatPosition a_position, FightData.TypeEnum a_type, ref bool a_goldEnemyDidSpawn, ref bool a_silverEnemyDidSpawn)
    {
        FightData fight = new FightData();
        fight.Position = a_position.Clone();
        fight.Type = GetEnemyType(a_position, a_type);
        // The subtype depends on the resolved type, so GetEnemyType must run first.
        fight.SubType = GetEnemySubType(a_position, fight.Type, a_type, a_goldEnemyDidSpawn, a_silverEnemyDidSpawn);

        // The flags are set here, before the world, mob data and visual checks, so a creation that
        // later returns null still counts as a gold or silver spawn for the caller.
        if (fight.SubType == FightData.SubTypeEnum.GOLD)
        {
            a_goldEnemyDidSpawn = true;
        }
        else if (fight.SubType == FightData.SubTypeEnum.SILVER)
        {
            a_silverEnemyDidSpawn = true;
        }

        // Non-zero only for TIME_GATE fights while the time gate is active.
        fight.ScaleAdditive = GetEnemyMobScaleAdditive(fight.Type);

        World world = GetWorldForEnemy(fight.Type, fight.Position);
        // world isn't always found
        if (world == null)
        {
            Logger.LogError(SUBSYSTEM, "PlanetController.GetWorldForLevel(" + fight.Position.Level + ") failed to return a world. Fight Type - " + fight.Type);
            return null;
        }

        // A null result here, including from the default case of GetWorldMobData, aborts creation
        // below.
        fight.MobData = GetWorldMobData(fight.Type, world);

        // if enemy was null, some thing aren't working properly
        if (fight.MobData == null || tid.IsNull(fight.MobData.prefabID))
        {
            Logger.LogError(SUBSYSTEM, "Encounter for world " + world.WorldName + " failed to return an enemy visual of type " + fight.Type);
            return null;
        }

        // Create an instance of the visual
        fight.Visual = CreateEnemy(fight.MobData, fight.Boss);
        // CreateEnemy has already logged the reason or returned the object to the pool.
        if (fight.Visual == null)
        {
            return null;
        }

        fight.EnemyObject = fight.Visual.gameObject;
        return fight;
    }

    private EnemyVisual CreateEnemy(EncounterAsset.Mob a_mobData, bool a_isBoss)
    {
        if (a_mobData == null)
        {
            return null;
        }
        // The pooled object is looked up by prefabID; failure is logged and yields null.
        GameObject obj = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(a_mobData.prefabID, null);
        if (obj == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to create an instance of " + a_mobData.prefabID);
            return null;
        }

        EnemyVisual enemy = obj.GetComponent<EnemyVisual>();

        if (enemy == null)
        {
            Logger.LogError(SUBSYSTEM, "Enemy " + obj.name + " does not have a EnemyVisual");
            // An object without EnemyVisual is returned to the pool so it is not lost.
            MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(obj);
            return null;
        }

        enemy.Preload(a_isBoss);

        // Preloaded with the boss flag, then left inactive so it stays hidden until shown
        // elsewhere.
        obj.SetActive(false);

        return enemy;
    }

    /// <summary>
    /// An explicit type is kept as given. UNDEFINED becomes STANDARD unless the level is a boss
    /// level, and time devourer is checked before main boss, which is checked before mini boss, so
    /// the first match wins.
    /// </summary>
    private FightData.TypeEnum GetEnemyType(CombatPosition a_position, FightData.TypeEnum a_type)
    {
        if (a_type == FightData.TypeEnum.UNDEFINED)
        {
            if (a_type == FightData.TypeEnum.UNDEFINED)
            {
                a_type = FightData.TypeEnum.STANDARD;
            }

            if (CombatHelpers.IsTimeDevourerLevel(a_position.Level))
            {
                a_type = FightData.TypeEnum.TIME_DEVOURER;
            }
            else if (CombatHelpers.IsMainBossLevel(a_position.Level))
            {
                a_type = FightData.TypeEnum.MAIN_BOSS;
            }
            else if (CombatHelpers.IsMiniBossLevel(a_position.Level))
            {
                a_type = FightData.TypeEnum.MINI_BOSS;
            }
        }

        return a_type;
    }

    private FightData.SubTypeEnum GetEnemySubType(CombatPosition a_position, FightData.TypeEnum a_type, FightData.TypeEnum a_originalType, bool a_goldDidSpawn, bool a_silverDidSpawn)
    {
        FightData.SubTypeEnum subType = FightData.SubTypeEnum.DEFAULT;
        // TIMESCAR is considered only for MAIN_BOSS and MINI_BOSS; TIME_DEVOURER and TIME_GATE
        // always get DEFAULT.
        if (a_type == FightData.TypeEnum.MAIN_BOSS || a_type == FightData.TypeEnum.MINI_BOSS)
        {
            long level = a_position.Level;
            // Four gates must all pass: at least one new game, level at or above
            // TimescarBossLevel, level not the recorded NotTimescarBossLevel, and level the
            // highest of the playthrough.
            bool startedNewGame = GlobalStats.NewGameCount.Value >= 1;
            bool reachedStartLevel = level >= GlobalStats.TimescarBossLevel;
            bool notAlreadyNotTS = level != GlobalStats.NotTimescarBossLevel;
            bool isHighestLevel = CombatHelpers.IsHighestLevelPlaythrough(level);

            Logger.LogStatus(SUBSYSTEM, string.Format("Timescar Check1 - Level[{0}] ReachedStartLevel[{1}] NotAlreadyNotTS[{2}] HighestLevel[{3}]",
                level, reachedStartLevel, notAlreadyNotTS, isHighestLevel));

            //check settings now
            if (startedNewGame)
            {
                if (reachedStartLevel)
                {
                    if (notAlreadyNotTS)
                    {
                        if (isHighestLevel)
                        {
                            //is this the last ts level
                            bool alreadyTS = level == GlobalStats.TimescarLastLevel;
                            //is the level a ts level and guaranted
                            bool guarMulti = (level % GlobalStats.TimescarBossLevelMultiple) == 0;
                            //is this the guaranteed start level and also the first time through
                            bool guarFirstTime = level == GlobalStats.TimescarBossLevel && GlobalStats.NewGameCount.Value == 1;
                            //is the random roll successful
                            bool rolledTimescar = Game.instance.Combat.Rand() < GlobalStats.TimescarBossChance;

                            Logger.LogStatus(SUBSYSTEM, string.Format("Timescar Check2 - Level[{0}] AlreadyTS[{1}] GuarMult[{2}] GuarFT[{3}] Roll[{4}]",
                                level, alreadyTS, guarMulti, guarFirstTime, rolledTimescar));

                            // All four reasons are computed before the OR, so the random roll is
                            // drawn even when a guarantee already applies. For example, if the
                            // multiple were 5, level 25 would be guaranteed.
                            if (alreadyTS || guarMulti || guarFirstTime || rolledTimescar)
                            {
                                subType = FightData.SubTypeEnum.TIMESCAR;
                                // Recording the level makes reevaluation stable: a timescar level
                                // matches alreadyTS next time, and a rejected level fails
                                // notAlreadyNotTS, so it never rolls again.
                                GlobalStats.TimescarLastLevel.Set(level);
                            }
                            else
                            {
                                GlobalStats.NotTimescarBossLevel.Set(level);
                            }
                        }
                    }
                }
            }
        }
        else if (a_type == FightData.TypeEnum.STANDARD && GlobalStats.CurrentLevel >= GOLD_SILVER_DONT_SPAWN_BEFORE_LEVEL)
        {
            //Golden Enemy
            if (!a_goldDidSpawn && GlobalStats.GoldenEnemyThreshold.Value <= a_position.Level && Game.instance.Combat.Rand() < GlobalStats.GoldenEnemyChance)
            {
                // Reached when no gold has spawned yet, the fight's level is at or above
                // GoldenEnemyThreshold and the roll is below GoldenEnemyChance. Rand is called
                // only after the first two checks pass.
                subType = FightData.SubTypeEnum.GOLD;
            }
            //Silver Enemy
            else if (!a_silverDidSpawn && GlobalStats.SilverEnemyThreshold.Value <= a_position.Level && Game.instance.Combat.Rand() < GlobalStats.SilverEnemyChance)
            {
                // Tried only when the gold test fails, so a standard enemy gets at most one
                // special subtype.
                subType = FightData.SubTypeEnum.SILVER;
            }
        }

        return subType;
    }

    private EncounterAsset.Mob GetWorldMobData(FightData.TypeEnum a_type, World a_world)
    {
        EncounterAsset.Mob mob = null;
        switch (a_type)
        {
            case FightData.TypeEnum.STANDARD:
                // Get enemy from the encounter asset
                if (a_world.WorldVariant.Encounter != null)
                {
                    // Only STANDARD fights draw from the world's encounter asset; a missing asset
                    // leaves mob null.
                    mob = a_world.WorldVariant.Encounter.NextEnemy();
                }
                else
                {
                    Logger.LogError(SUBSYSTEM, "No valid EncounterAsset available!");
                }
                break;
            case FightData.TypeEnum.MAIN_BOSS:
            // TIME_DEVOURER reuses MainBoss, but of the world chosen by GetWorldForEnemy, which is
            // the time devourer world.
            case FightData.TypeEnum.TIME_DEVOURER:
                mob = a_world.WorldBossData.MainBoss;
                break;
            case FightData.TypeEnum.MINI_BOSS:
                mob = a_world.WorldBossData.MiniBoss;
                break;
            case FightData.TypeEnum.TIME_GATE:
                if (Game.instance == null || Game.instance.Combat == null || !Game.instance.Combat.TimeGateActive)
                {
                    Logger.LogError(SUBSYSTEM, "GetWorldMobData - Trying to get TimeGate MobData but the TimeGate is not active");
                    // Falls back to the main boss so an inactive time gate still yields mob data,
                    // with the error logged.
                    mob = a_world.WorldBossData.MainBoss; //this should not happen
                }
                else //normal behavior
                {
                    mob = Game.instance.Combat.TimeGates.TimeGateEnemyData;
                }
                break;
            default:
                // Any other type leaves mob null, which CreateFight treats as failure.
                Logger.LogError(SUBSYSTEM, "GetFightData() cannot handle the fight type " + a_type);
                break;
        }

        return mob;
    }

    // Time Devourer fights ignore Position and always uses the current TimeDevourer world. It's always in plain sight so thats ok
    private World GetWorldForEnemy(FightData.TypeEnum a_type, CombatPosition a_position)
    {
        World world = null;

        switch (a_type)
        {
            case FightData.TypeEnum.TIME_DEVOURER:
                // Every type except TIME_DEVOURER resolves its world from the position's level.
                world = Planet.GetTimeDevourerWorld();
                break;
            default:
                world = Planet.GetWorldForLevel(a_position.Level);
                break;
        }

        return world;
    }

    private float GetEnemyMobScaleAdditive(FightData.TypeEnum a_type)
    {
        // Stays 0 for every type except TIME_GATE with an active gate, where it becomes
        // CurrentScalePercent.
        float additive = 0.0f;
        switch (a_type)
        {
            case FightData.TypeEnum.TIME_GATE:
                if (Game.instance == null || Game.instance.Combat == null || !Game.instance.Combat.TimeGateActive)
                {
                    Logger.LogError(SUBSYSTEM, "GetEnemyMobScaleAdditive - Trying to get TimeGate scale but the TimeGate is not active");
                }
                else //normal behavior
                {
                    additive = Game.instance.Combat.TimeGates.CurrentScalePercent;
                }
                break;
        }
        return additive;
    }
}
