using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class CombatManager
{
    public const string SUBSYTEM = "CombatManager";
    public const string BOSS_LEVEL_CR = "BossLevelCR";

    private class SM
        : StateMachine<Events, Keys> { }

    private enum Events
    {
        // External event types
        SPAWN_IN_PLACE,
        SPAWN_NEXT_WORLD_POS,
        FORCE_LEVEL_SYNC,

        START_NORMAL_FIGHT,
        START_BOSS_FIGHT,
        WIN_NORMAL,
        WIN_TD,
        WIN_MAIN_BOSS,
        WIN_MINI_BOSS,
        LOSE_BOSS,
        END_DEVOURER_TUTORIAL,
        LEVEL_COMPLETE_AUTO_ADVANCED,
        LEVEL_COMPLETE,
        GET_FIGHT,

        LEVEL_SCRUB,
        LEVEL_SCRUB_WORLD_LOADING,
        LEVEL_SCRUB_WORLD_LOADED,

        PAUSE,
        RESUME,
        RESUME_TIMEGATE_FINISHED,
        START_QUEST,
        STOP_QUEST,
        SUMMON_TD,
        LOAD,

        // Internal event types
        SUCCESS,
        FAILURE,

        LEVEL_COMPLETE_MANUALLY_ADVANCED,
        AVATAR_SET,
        
        START_TIME_GATE,
        START_TIME_GATE_FIGHT,

        TIME_GATE_PREP_FINISHED,
        TIME_GATE_KILL,
        TIME_GATE_FINISHED,
        SUCCESS_FOR_NEXT_WORLD_CHECK
    }

    private enum Keys
    {
        START,
        LOAD,
        IDLE,

        PRE_FIGHT_PAUSE,
        GET_FIGHT,

        SPAWN_IN_PLACE,
        SPAWN_IN_PLACE_DELAY,
        SPAWN_IN_PLACE_PAUSE,
        SPAWN_IN_PLACE_ADD_ENEMY,
        SPAWN_NEXT_WORLD_POS,

        ROTATE_WORLD_FORWARD_DELAY,
        ROTATE_WORLD_FORWARD_DELAY_PAUSE,
        ROTATE_WORLD_FORWARD_START,
        ROTATE_WORLD_FORWARD_CHECK,
        ROTATE_WORLD_FORWARD_PAUSE,
        ROTATE_WORLD_FORWARD_STOP,

        FORCE_LEVEL_SYNC,
        FORCE_LEVEL_SYNC_PAUSE,

        BIND_TO_SIM,
        BIND_TO_SIM_PAUSE,
        BIND_TO_SIM_SWITCH,

        NORMAL_FIGHT,
        NORMAL_FIGHT_BEGIN,
        NORMAL_FIGHT_LOOP,
        NORMAL_FIGHT_LOOP_PAUSE,

        BOSS_FIGHT,
        BOSS_FIGHT_BEGIN,
        BOSS_FIGHT_LOOP,
        BOSS_FIGHT_LOOP_PAUSE,

        ADVANCE_POSITION,
        LEVEL_COMPLETE_AUTO_ADVANCED,
        LEVEL_COMPLETE,
        LEVEL_COMPLETE_PAUSE,

        WIN_NORMAL_FIGHT,
        WIN_NORMAL_FIGHT_PAUSE,

        WIN_TIME_DEVOURER,
        TIME_DEVOURER_DEATH_DELAY,
        TIME_DEVOURER_DEATH_DELAY_PAUSE,
        TIME_DEVOURER_NEXT_WORLD,

        WIN_MAIN_BOSS,
        MAIN_BOSS_DEATH_DELAY,
        MAIN_BOSS_DEATH_DELAY_PAUSE,
        MAIN_BOSS_ADVANCE_POSITION,
        MAIN_BOSS_NEXT_WORLD,
        MAIN_BOSS_NEXT_WORLD_FROM_PAUSE,
        NEXT_WORLD_CHECK,
        NEXT_WORLD_PAUSE,
        NEXT_WORLD_STOP,
        
        WIN_MINI_BOSS,
        MINI_BOSS_DEATH_DELAY,
        MINI_BOSS_DEATH_DELAY_PAUSE,

        PLAY_BOSS_ATTACK,
        PLAY_BOSS_ATTACK_PREP,
        PLAY_BOSS_ATTACK_PAUSE,
        PLAY_BOSS_ATTACK_ANIMATION,

        BOSS_ROTATION_DELAY,
        BOSS_ROTATION_DELAY_PAUSE,

        ROTATE_WORLD_BACKWARDS_START,
        ROTATE_WORLD_BACKWARDS_CHECK,
        ROTATE_WORLD_BACKWARDS_PAUSE,
        ROTATE_WORLD_BACKWARDS_STOP,

        LEVEL_SCRUB,
        LEVEL_SCRUB_FROM_PAUSE,
        LEVEL_SCRUB_WORLD_LOADING,
        LEVEL_SCRUB_WORLD_LOADING_PAUSED,
        START_QUEST,
        START_QUEST_FROM_PAUSE,
        STOP_QUEST,
        STOP_QUEST_FROM_PAUSE,
        SUMMON_TD,
        SUMMON_TD_FROM_PAUSE,
        SUMMON_TD_FROM_TUTORIAL,

        BOSS_FIGHT_TUTORIAL,

        LEVEL_COMPLETE_MANUAL_ADVANCED,

        WAIT_FOR_AVATAR,
        WAIT_FOR_AVATAR_PAUSE,

        START_TIME_GATE,
        START_TIME_GATE_FROM_PAUSE,
        STOP_TIME_GATE,
        
        TIME_GATE_PRE_FIGHT_PAUSE,
        TIME_GATE_FIGHT_PREP,
        TIME_GATE_FIGHT,
        TIME_GATE_FIGHT_BEGIN,
        TIME_GATE_FIGHT_LOOP,
        TIME_GATE_FIGHT_LOOP_PAUSE,
        TIME_GATE_FIGHT_KILL,
        TIME_GATE_FIGHT_FINISHED
    }

    public event Action OnLoaded;

    public event Action OnEnemySet;
    public event Action OnEnemyModified;
    public event Action OnBeginNormalFight;
    public event Action OnWinNormalFight;
    public event Action OnBeginBossFight;
    public event Action OnWinBossFight;
    public event Action OnLoseBossFight;
    public event Action OnBossFightCleanupComplete;
    public event Action OnRotateForwardStart;
    public event Action OnRotateForwardStop;
    public event Action OnRotateBackwardsStart;
    public event Action OnRotateBackwardsStop;
    public event Action OnEarlyTDSummon;
    public event Action OnTimeGateStart;
    public event Action OnTimeGateFightStart;
    public event Action OnTimeGateFightWin;
    public event Action<TimeGateInstance> OnTimeGateFinished;

    public CombatPosition Position { get; private set; }
    private CombatPosition PrevPosition { get; set; }
    public FightData CurrentFight { get; private set; }
    public BossTimer Timer { get; private set; }

    public PlanetController Planet { get; private set; }

    public TimeGateCombatManager TimeGates { get; private set; }
    public string CurrentWorldName { get { return GetWorldName(Position); } }

    public double Rand() { return Sim.Rand(); }
    public bool AutoAdvanceLevel { get; set; }

    public FightManager Fights { get; private set; }

    public bool LevelCompleted { get; set; }
    public bool TimeGateActive { get { return TimeGates.TimeGateActive; } }

    public long ActiveEnemyReduction { get; private set; }

    private int m_multiStrike;
    private float m_multiStrikeChance;
    private float m_multiStrikeDelay;
    private List<string> m_multiStrikeTimerIDs = new List<string>();
    private int m_currentMultiStrike;
    private bool showWorldTransition;
    private SM m_sm;

    private Simulation Sim { get; set; }

    private long Attacks { get; set; }
    private long Crits { get; set; }
    private BigInteger DirectDamage { get; set; }
    private BigInteger PetDamage { get; set; }

    public bool Paused { get { return m_paused; } }
    private bool m_paused;

    private bool TimerWasPaused { get; set; }

    private float m_fightDuration;
    
	public void SetWorldTransition(bool a_bEnabled) {
        Planet.SetWorldTransition(a_bEnabled);
    }

    public string GetWorldName(CombatPosition a_position)
    {
        return GetWorldName(a_position.Level);
    }

    public string GetWorldName(long a_level)
    {
        World description = Planet.GetWorldForLevel(a_level);
        return description.WorldName;
    }

    public Simulation.Enemy GetEnemyForLevel(long a_level)
    {
        return Sim.GetEnemyForLevel(a_level, FightData.TypeEnum.UNDEFINED, FightData.SubTypeEnum.DEFAULT);
    }

    public float FightDuration
    {
        get { return m_fightDuration; }
        set { m_fightDuration = value; }
    }

    public float NormalDynamicRotationDuration
    {
        get
        {
            if (FightDuration >= MonoSingleton<GameClient>.Instance.ClientConstants.MaxEnemyKillSpeed)
            {
                return MonoSingleton<GameClient>.Instance.ClientConstants.NormalMaxRotationDuration;
            }
            else if (FightDuration <= MonoSingleton<GameClient>.Instance.ClientConstants.MinEnemyKillSpeed)
            {
                return MonoSingleton<GameClient>.Instance.ClientConstants.NormalMinRotationDuration;
            }
            else
            {
                float currentDurationRatio = (FightDuration - MonoSingleton<GameClient>.Instance.ClientConstants.MinEnemyKillSpeed) / 
                    (MonoSingleton<GameClient>.Instance.ClientConstants.MaxEnemyKillSpeed - MonoSingleton<GameClient>.Instance.ClientConstants.MinEnemyKillSpeed);
                float tempFightDuration = MonoSingleton<GameClient>.Instance.ClientConstants.NormalMinRotationDuration +
                    (MonoSingleton<GameClient>.Instance.ClientConstants.NormalMaxRotationDuration - MonoSingleton<GameClient>.Instance.ClientConstants.NormalMinRotationDuration) * currentDurationRatio;

                if (tempFightDuration < MonoSingleton<GameClient>.Instance.ClientConstants.NormalMinRotationDuration || tempFightDuration > MonoSingleton<GameClient>.Instance.ClientConstants.NormalMaxRotationDuration)
                {
                    Logger.LogWarning(SUBSYTEM, "The CalculatedRotationDuration is invalid.  Setting it to a default value of 3.0 seconds.");
                    tempFightDuration = 3.0f;
                }

                return tempFightDuration;
            }
        }
    }

    public void Init()
    {
        Position = new CombatPosition();
        Sim = new Simulation();

        Planet = MonoSingleton<GameClient>.Instance.PlanetController;
        Planet.OnRotationComplete += OnRotationComplete;

        Fights = new FightManager();
        TimeGates = new TimeGateCombatManager();

        Sim.OnEnemyAttack += EnemyAttackCallback;
        Sim.OnEnemyDeath += EnemyDeathCallback;

        AutoAdvanceLevel = true;

        Fights.Init(Planet);
        Runnable.Run(PreloadBasicCombatAssets(), "PreloadBasicCombatAssets");
        ConfigureStateMachine();

        if (MonoSingleton<GameClient>.Instance.ClientConstants.MaxEnemyKillSpeed < MonoSingleton<GameClient>.Instance.ClientConstants.MinEnemyKillSpeed)
        {
            Logger.LogError(SUBSYTEM, "The Max Enemy Kill Speed is lower than the Min Enemy Kill Speed.");
        }

        if (MonoSingleton<GameClient>.Instance.ClientConstants.NormalMaxRotationDuration < MonoSingleton<GameClient>.Instance.ClientConstants.NormalMinRotationDuration)
        {
            Logger.LogError(SUBSYTEM, "The Max Enemy Kill Speed is lower than the Min Enemy Kill Speed.");
        }
    }

    public IEnumerator PreloadBasicCombatAssets()
    {
        yield return null;
        GameUtils.PreloadStringTableSection("Enemy");

        Singleton<TextureRenderRequester>.Instance().IssueTextureRequest(MonoSingleton<GameClient>.Instance.ClientConstants.m_heroSwapVisual);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_enemyVanishFX);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_bossEnemyDeathFX);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_goldenEnemyDeathFX);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_normalEnemyDeathFX);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_attackVisual);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_critialVisual);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_NormalLootPrefab);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_BossLootPrefab);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_GoldPrefab);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_EssencePrefab);
        yield return null;
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_GemPrefab);
        MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.m_HiddenObjectsIdleFx);
    }

    public void StopStateMachine()
    {
        Logger.LogStatus(SUBSYTEM, "CombatManager SM SetDone");
        m_sm.SetDone();
    }

    public void Cleanup()
    {
        Logger.LogStatus(SUBSYTEM, "CombatManager cleanup started");

        m_sm.SetDone();

        if (Fights != null)
        {
            Logger.LogStatus(SUBSYTEM, "Cleaning up FightManager");
            Fights.Cleanup();
            Fights = null;
        }

        if (Planet != null)
        {
            Logger.LogStatus(SUBSYTEM, "Cleaning up PlanetController");
            Planet.Cleanup();
            Planet = null;
        }

        TimeGates = null;

        Logger.LogStatus(SUBSYTEM, "Cleaning up Simulation");
        Sim.Cleanup();

        OnLoaded = null;

        OnEnemySet = null;
        OnEnemyModified = null;
        OnBeginNormalFight = null;
        OnWinNormalFight = null;
        OnBeginBossFight = null;
        OnWinBossFight = null;
        OnLoseBossFight = null;
        OnRotateForwardStart = null;
        OnRotateForwardStop = null;
        OnRotateBackwardsStart = null;
        OnRotateBackwardsStop = null;
        OnEarlyTDSummon = null;

        Logger.LogStatus(SUBSYTEM, "CombatManager cleanup complete");
    }

    public void LogoffCleanup()
    {
        Runnable.Stop(BOSS_LEVEL_CR);
    }

    public void Load()
    {
        if (!m_sm.Post(Events.LOAD, null))
        {
            Logger.LogError(SUBSYTEM, "State " + m_sm.GetCurrentState() + " does not handle the event " + Events.LOAD);
        }
    }

    public void Pause()
    {
        if (!m_sm.Post(Events.PAUSE, null))
        {
            Logger.LogError(SUBSYTEM, "State " + m_sm.GetCurrentState() + " does not handle the event " + Events.PAUSE);
        }
        m_paused = true;
    }

    public void Resume()
    {
        /* A bit of a hack to manage weirdness around disabled timegate triggering a Timer resume,
         * but not hitting success on the other state.
         */
        Events resumeEvent = Events.RESUME;
        if (m_sm.IsInState(Keys.TIME_GATE_FIGHT_LOOP_PAUSE))
        {
            if (Timer == null || Timer.Expired || TimeGates == null || TimeGates.TimeGate == null || TimeGates.TimeGate.IsExpired)
            {
                resumeEvent = Events.RESUME_TIMEGATE_FINISHED;
            }
        }

        if (!m_sm.Post(resumeEvent, m_sm.GetEventData()))
        {
            Logger.LogError(SUBSYTEM, "State " + m_sm.GetCurrentState() + " does not handle the event " + Events.RESUME);
        }
        m_paused = false;
    }

    public void SummonTD()
    {
        m_sm.Post(Events.SUMMON_TD, null);
    }

    public void AvatarSet()
    {
        m_sm.Post(Events.AVATAR_SET, null);
    }

    public void StartTimeGate(TimeGateInstance a_timeGateInstance)
    {
        Logger.LogStatus(SUBSYTEM, "StartTimeGate - " + a_timeGateInstance);
        m_sm.Post(Events.START_TIME_GATE, a_timeGateInstance);
    }

    public void ModifyEnemySubType(FightData a_fightToModify, FightData.SubTypeEnum a_newSubType)
    {
        a_fightToModify.SetSubType(a_newSubType);
        if (CurrentFight == a_fightToModify)
        {
            EnemyModified();
        }
    }

    public void EnemyModified()
    {
        if (OnEnemyModified != null)
        {
            OnEnemyModified();
        }
    }

    public void LevelScrubFromPersistence()
    {
        LevelScrub(GetPositionFromPersist());
    }

    public void LevelScrub(long a_level, bool a_override = false)
    {
        long fightNumber = 0;
        if( CombatHelpers.IsHighestLevel(a_level) )
            fightNumber = Math.Min((long)GlobalStats.CurrentDefeatedCount, CombatHelpers.FightsInLevel(a_level) );

        LevelScrub( new CombatPosition( a_level, fightNumber ), a_override );
    }

    private void LevelScrub(CombatPosition a_pos, bool a_override = false)
    {
        if (a_pos == Position && !a_override) return;

        if (!m_sm.Post(Events.LEVEL_SCRUB, a_pos))
        {
            Logger.LogError(SUBSYTEM, "State " + m_sm.GetCurrentState() + " does not handle the event "
                + Events.LEVEL_SCRUB + ". All non-instant states are assumed to support this event.");
        }
    }

    public bool IsFightingEnemy()
    {
        Keys[] fCheckStates = {Keys.NORMAL_FIGHT_LOOP, Keys.BOSS_FIGHT_LOOP, Keys.TIME_GATE_FIGHT_LOOP};
        foreach (Keys k in fCheckStates)
        {
            if (m_sm.IsInState(k)) return true;
        }
        return false;
    }

    /// <summary>
    /// This method exists mostly so tutorials know when to delay. This isn't a sim level check
    /// </summary>
    /// <returns></returns>
    public bool HasAliveEnemy()
    {
        if (Sim.CurrentEnemy != null && Sim.CurrentEnemy.curHealth > 0)
        {
            return true;
        }

        return false;
    }

    public bool PlayerAttack(HeroInstance a_hero, bool a_bCrit)
    {
        if (a_hero == null)
        {
            return false;
        }

        //Below is a temporary hack to make sure that you can't attack only good until a model is up.
        if (m_sm.IsInState(Keys.SPAWN_IN_PLACE_DELAY))
        {
            if (a_hero.HeroVisualActive)
            {
                a_hero.VisualInstance.PlayAttackAnimation(false, false);
            }
            return false;
        }

        if (!IsFightingEnemy())
        {
            return false;
        }
        
        if (!HasAliveEnemy())
        {
            if (a_hero.HeroVisualActive)
            {
                a_hero.VisualInstance.PlayAttackAnimation(false, false);
            }
            return false;
        }
        long strikes = 1;
        long multiStrikeBoost = GlobalStats.MultiStrikeBoostTotal.Value.LongValue();
        if (multiStrikeBoost > 0)
        {
            strikes = multiStrikeBoost;
        }

        if (a_bCrit)
        {
            Crits += strikes;

            MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_CRITICAL_HIT, null);

            if (a_hero.HeroVisualActive)
            {
                a_hero.VisualInstance.PlayAttackAnimation(true, true);
            }    
        }
        else
        {
            Attacks += strikes;
            MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_HIT, null);

            if (a_hero.HeroVisualActive)
            {
                a_hero.VisualInstance.PlayAttackAnimation(false, true);
            }
        }

        Fights.ClickEnemy(Position);

        if (m_multiStrike > 0 &&
            m_multiStrikeChance >= UnityEngine.Random.Range(0f, 100f))
        {
            m_multiStrikeTimerIDs.Add(GameUtils.AddTimer(MultiStrike, "MultiStrike", m_multiStrikeDelay, true, -1, true));
        }
        return true;
    }

    public void MultiStrike()
    {
        Fights.ClickEnemy(Position);
        AutoAttack();
        if ((++m_currentMultiStrike) >= m_multiStrike)
        {
            Runnable.Cancel(m_multiStrikeTimerIDs[0]);
            m_currentMultiStrike = 0;
            m_multiStrikeTimerIDs.RemoveAt(0);
        }
    }

    public void EnableMultiStrike(int a_multiStrike, float a_multiStrikeChance, float a_multiStrikeDelay)
    {
        m_multiStrike = a_multiStrike;
        m_multiStrikeChance = a_multiStrikeChance;
        m_multiStrikeDelay = a_multiStrikeDelay;
    }


    public void DisableMultiStrike()
    {
        m_multiStrike = 0;
        m_multiStrikeChance = 0;
        m_multiStrikeDelay = 0;
    }
    public void AutoAttack()
    {
        if (!IsFightingEnemy() || !HasAliveEnemy())
        {
            return;
        }

        Attacks += 1;

        // ngui slowly leaks pool object, so only use the effect if we're on a high memory device
        if (!SystemProfile.LowMemory)
        {
            Vector3 position = new Vector3(Game.instance.m_enemyPosition.x, Game.instance.m_enemyPosition.y + 1.5f, Game.instance.m_enemyPosition.z);
            new TimedReturnObject(MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(Game.instance.AttackEffect, null, position), 0.5f);
        }
    }

    public void AutoCritAttack()
    {
        if (!IsFightingEnemy() || !HasAliveEnemy())
        {
            return;
        }

        Crits += 1;

        // ngui slowly leaks pool object, so only use the effect if we're on a high memory device
        if (!SystemProfile.LowMemory)
        {
            Vector3 position = new Vector3(Game.instance.m_enemyPosition.x, Game.instance.m_enemyPosition.y + 1.5f, Game.instance.m_enemyPosition.z);
            new TimedReturnObject(MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(Game.instance.CritEffect, null, position), 0.5f);
        }
    }
    
    public bool DealDirectDamage(BigInteger a_directDamage)
    {
        if (!IsFightingEnemy() && 
            !m_sm.IsInState(Keys.BOSS_FIGHT_LOOP_PAUSE) && 
            !m_sm.IsInState(Keys.NORMAL_FIGHT_LOOP_PAUSE))
        {
            return false;
        }

        DirectDamage += a_directDamage;
        return true;
    }

    public bool DealPetDamage(BigInteger a_petdamage)
    {
        if (!IsFightingEnemy() &&
            !m_sm.IsInState(Keys.BOSS_FIGHT_LOOP_PAUSE) &&
            !m_sm.IsInState(Keys.NORMAL_FIGHT_LOOP_PAUSE))
        {
            return false;
        }

        PetDamage += a_petdamage;
        return true;
    }

    public void SetDPSOverride(BigInteger a_value)
    {
        if (Sim != null)
        {
            Sim.DPSOverride = a_value;
            Sim.UseDPSOverride = !a_value.IsZero() ? true : false;
        }
    }

    private void ConfigureStateMachine()
    {
        if (m_sm != null)
        {
            return;
        }

        m_sm = new SM();

        // List these events in order of appearance in the state machine
        m_sm.Add(
            new SM.State(Keys.START)
            {
                { Events.LOAD, Keys.LOAD }
            });
        m_sm.SetState(Keys.START);

        m_sm.Add(
            new SM.Delegates(
                Keys.LOAD,
                LoadInternal)
            {
                { Events.SUCCESS, Keys.IDLE }
            });

        m_sm.Add(
            new SM.State(Keys.IDLE)
            {
                { Events.RESUME, Keys.WAIT_FOR_AVATAR }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.WAIT_FOR_AVATAR,
                CheckForAvatar,
                null,
                OnAvatarSet)
            {
                { Events.AVATAR_SET, Keys.GET_FIGHT },
                { Events.SUMMON_TD, Keys.SUMMON_TD_FROM_TUTORIAL },
                { Events.PAUSE, Keys.WAIT_FOR_AVATAR_PAUSE }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.WAIT_FOR_AVATAR_PAUSE,
                CheckForAvatar,
                null,
                OnAvatarSet)
            {
                { Events.AVATAR_SET, Keys.PRE_FIGHT_PAUSE },
                { Events.RESUME, Keys.WAIT_FOR_AVATAR },
            });

        // Set the transitions for State Machine events that are handled at multiple state of the state machine
        SMTransitionAlias levelScrubFromRun = new SM.TransitionAlias
        {
            { Events.LEVEL_SCRUB, Keys.LEVEL_SCRUB },
            { Events.LOAD, Keys.LOAD },
            { Events.SUMMON_TD, Keys.SUMMON_TD },
            { Events.START_TIME_GATE, Keys.START_TIME_GATE },
            { Events.END_DEVOURER_TUTORIAL, Keys.WAIT_FOR_AVATAR },
        };

        SMTransitionAlias levelScrubFromPause = new SM.TransitionAlias
        {
            { Events.LEVEL_SCRUB, Keys.LEVEL_SCRUB_FROM_PAUSE },
            { Events.LOAD, Keys.LOAD },
            { Events.SUMMON_TD, Keys.SUMMON_TD_FROM_PAUSE },
            { Events.START_TIME_GATE, Keys.START_TIME_GATE_FROM_PAUSE }
        };

        m_sm.Add(
            new SM.State(Keys.PRE_FIGHT_PAUSE)
            {
                { Events.RESUME, Keys.GET_FIGHT },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.LEVEL_SCRUB,
                LevelScrubInternal)
            {
                { Events.LEVEL_SCRUB_WORLD_LOADING, Keys.LEVEL_SCRUB_WORLD_LOADING },
                { Events.LEVEL_SCRUB_WORLD_LOADED, Keys.GET_FIGHT },
                { Events.LEVEL_COMPLETE_AUTO_ADVANCED, Keys.MAIN_BOSS_NEXT_WORLD },
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.LEVEL_SCRUB_FROM_PAUSE,
                LevelScrubInternal)
            {
                { Events.LEVEL_SCRUB_WORLD_LOADING, Keys.LEVEL_SCRUB_WORLD_LOADING_PAUSED },
                { Events.LEVEL_SCRUB_WORLD_LOADED, Keys.PRE_FIGHT_PAUSE },
                { Events.LEVEL_COMPLETE_AUTO_ADVANCED, Keys.MAIN_BOSS_NEXT_WORLD_FROM_PAUSE }
            });

        // have to delay logic until pause checkpoint because LEVEL_SCRUB can try to
        // pause the machine, which would be ignored (e.g. losing and not getting the
        // sim running from a failed level scrub, eventually running out of fights)
        m_sm.Add(
            new SM.Delegates(
                Keys.LEVEL_SCRUB_WORLD_LOADING,
                LevelScrubWaitForWorld,
                null,
                LevelScrubWaitCleanup)
            {
                { Events.PAUSE, Keys.LEVEL_SCRUB_WORLD_LOADING_PAUSED },
                { Events.LEVEL_SCRUB_WORLD_LOADED, Keys.GET_FIGHT}
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.LEVEL_SCRUB_WORLD_LOADING_PAUSED,
                LevelScrubWaitForWorld,
                null,
                LevelScrubWaitCleanup)
            {
                { Events.RESUME, Keys.LEVEL_SCRUB_WORLD_LOADING },
                { Events.LEVEL_SCRUB_WORLD_LOADED, Keys.PRE_FIGHT_PAUSE }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.SUMMON_TD,
                SummonTDInternal)
            {
                { Events.SUCCESS, Keys.GET_FIGHT },
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.SUMMON_TD_FROM_PAUSE,
                SummonTDInternal)
            {
                { Events.SUCCESS, Keys.PRE_FIGHT_PAUSE}
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.SUMMON_TD_FROM_TUTORIAL,
                SummonTDInternalTutorial)
            {
                { Events.SUCCESS, Keys.GET_FIGHT }
            });


        m_sm.Add(
            new SM.Delegates(
                Keys.START_TIME_GATE,
                StartTimeGateInternal)
            {
                { Events.SUCCESS, Keys.TIME_GATE_FIGHT_PREP},
                { Events.FAILURE, Keys.GET_FIGHT}
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.START_TIME_GATE_FROM_PAUSE,
                StartTimeGateInternal)
            {
                { Events.SUCCESS, Keys.TIME_GATE_PRE_FIGHT_PAUSE},
                { Events.FAILURE, Keys.GET_FIGHT}
            });
        m_sm.Add(
            new SM.Delegates(
                Keys.STOP_TIME_GATE,
                StopTimeGateInternal)
            {
                { Events.SUCCESS, Keys.GET_FIGHT}
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.GET_FIGHT,
                GetNextFight)
            {
                { Events.SPAWN_IN_PLACE, Keys.SPAWN_IN_PLACE },
                { Events.SPAWN_NEXT_WORLD_POS, Keys.SPAWN_NEXT_WORLD_POS },
                { Events.FORCE_LEVEL_SYNC, Keys.FORCE_LEVEL_SYNC }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.SPAWN_IN_PLACE,
                PostSuccess)
            {
                { Events.SUCCESS, Keys.SPAWN_IN_PLACE_DELAY }
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.SPAWN_IN_PLACE_DELAY,
                SpawnInPlaceDelay)
            {
                { Events.RESUME, Keys.SPAWN_IN_PLACE_ADD_ENEMY },
                { Events.SUCCESS, Keys.SPAWN_IN_PLACE_ADD_ENEMY },
                { Events.PAUSE, Keys.SPAWN_IN_PLACE_PAUSE },
                levelScrubFromRun
            });

        m_sm.Add(
            new SM.State(Keys.SPAWN_IN_PLACE_PAUSE)
            {
                { Events.RESUME, Keys.SPAWN_IN_PLACE },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.SPAWN_IN_PLACE_ADD_ENEMY,
                AddEnemyToWorld)
            {
                { Events.SUCCESS, Keys.BIND_TO_SIM }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.SPAWN_NEXT_WORLD_POS,
                AddEnemyToWorld)
            {
                { Events.SUCCESS, Keys.ROTATE_WORLD_FORWARD_DELAY }
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.ROTATE_WORLD_FORWARD_DELAY,
                RotateForwardDelay)
            {
                { Events.SUCCESS, Keys.ROTATE_WORLD_FORWARD_START },
                { Events.PAUSE, Keys.ROTATE_WORLD_FORWARD_DELAY_PAUSE },

                levelScrubFromRun
            });

        m_sm.Add(
            new SM.State(Keys.ROTATE_WORLD_FORWARD_DELAY_PAUSE)
            {
                { Events.RESUME, Keys.ROTATE_WORLD_FORWARD_START },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.ROTATE_WORLD_FORWARD_START,
                RotateForwardStart)
            {
                { Events.SUCCESS, Keys.ROTATE_WORLD_FORWARD_CHECK },
                { Events.PAUSE, Keys.ROTATE_WORLD_FORWARD_PAUSE }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.ROTATE_WORLD_FORWARD_CHECK,
                RotateCheck)
            {
                { Events.SUCCESS, Keys.ROTATE_WORLD_FORWARD_STOP },
                { Events.PAUSE, Keys.ROTATE_WORLD_FORWARD_PAUSE },
                { levelScrubFromRun, RotateWorldForwardCleanup }
            });

        m_sm.Add(
            new SM.State(Keys.ROTATE_WORLD_FORWARD_PAUSE)
            {
                { Events.RESUME, Keys.ROTATE_WORLD_FORWARD_CHECK },
                { levelScrubFromPause, RotateWorldForwardCleanup },
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.ROTATE_WORLD_FORWARD_STOP,
                RotateForwardStop)
            {
                { Events.SUCCESS, Keys.BIND_TO_SIM }
            });

        m_sm.Add(
           new SM.Delegates(
               Keys.FORCE_LEVEL_SYNC,
               ForceLevelSync,
               null,
               ForceLevelSyncExit)
           {
               { Events.PAUSE, Keys.FORCE_LEVEL_SYNC_PAUSE },
               { Events.GET_FIGHT, Keys.GET_FIGHT },
               levelScrubFromRun
           });

        m_sm.Add(
            new SM.State(Keys.FORCE_LEVEL_SYNC_PAUSE)
            {
                { Events.RESUME, Keys.FORCE_LEVEL_SYNC },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.BIND_TO_SIM,
                BindToSim)
            {
                { Events.SUCCESS, Keys.BIND_TO_SIM_SWITCH },
                { Events.PAUSE, Keys.BIND_TO_SIM_PAUSE }
            });

        m_sm.Add(
            new SM.State(Keys.BIND_TO_SIM_PAUSE)
            {
                { Events.RESUME, Keys.BIND_TO_SIM_SWITCH }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.BIND_TO_SIM_SWITCH,
                BindToSimSwitch)
            {
                { Events.START_NORMAL_FIGHT, Keys.NORMAL_FIGHT },
                { Events.START_BOSS_FIGHT, Keys.BOSS_FIGHT },
                { Events.START_TIME_GATE_FIGHT, Keys.TIME_GATE_FIGHT}
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.NORMAL_FIGHT,
                PostSuccess)
            {
                { Events.SUCCESS, Keys.NORMAL_FIGHT_BEGIN }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.NORMAL_FIGHT_BEGIN,
                NormalFightBegin)
            {
                { Events.SUCCESS, Keys.NORMAL_FIGHT_LOOP }
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.NORMAL_FIGHT_LOOP,
                NormalFightLoop)
            {
                { Events.WIN_NORMAL, Keys.WIN_NORMAL_FIGHT },
                { Events.PAUSE, Keys.NORMAL_FIGHT_LOOP_PAUSE },
                { levelScrubFromRun, NormalFightMidCleanup }
            });

        m_sm.Add(
            new SM.State(Keys.NORMAL_FIGHT_LOOP_PAUSE)
            {
                { Events.RESUME, Keys.NORMAL_FIGHT_LOOP },
                { levelScrubFromPause, NormalFightMidCleanup }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.WIN_NORMAL_FIGHT,
                NormalFightWin)
            {
                { Events.SUCCESS, Keys.ADVANCE_POSITION },
                { Events.PAUSE, Keys.WIN_NORMAL_FIGHT_PAUSE }
            });

        m_sm.Add(
            new SM.State(Keys.WIN_NORMAL_FIGHT_PAUSE)
            {
                { Events.RESUME, Keys.ADVANCE_POSITION }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.BOSS_FIGHT,
                PostSuccess)
            {
                { Events.SUCCESS, Keys.BOSS_FIGHT_BEGIN }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.BOSS_FIGHT_BEGIN,
                BossFightBegin)
            {
                { Events.SUCCESS, Keys.BOSS_FIGHT_LOOP },
                { Events.PAUSE, Keys.BOSS_FIGHT_LOOP_PAUSE }
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.BOSS_FIGHT_LOOP,
                BossFightLoop)
            {
                { Events.WIN_TD, Keys.WIN_TIME_DEVOURER },
                { Events.WIN_MAIN_BOSS, Keys.WIN_MAIN_BOSS },
                    { Events.WIN_MINI_BOSS, Keys.WIN_MINI_BOSS},
                { Events.LOSE_BOSS, Keys.PLAY_BOSS_ATTACK },
                { Events.PAUSE, Keys.BOSS_FIGHT_LOOP_PAUSE },
                { levelScrubFromRun, BossFightMidCleanup }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.BOSS_FIGHT_LOOP_PAUSE,
                BossFightLoopOnPause,
                null,
                BossFightLoopOnResume)
            {
                { Events.RESUME, Keys.BOSS_FIGHT_LOOP },
                { levelScrubFromPause, BossFightMidCleanup }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.WIN_TIME_DEVOURER,
                WinTimeDevourer)
            {
                { Events.SUCCESS, Keys.TIME_DEVOURER_DEATH_DELAY }
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.TIME_DEVOURER_DEATH_DELAY,
                TimeDevourerDeathDelay)
            {
                { Events.SUCCESS, Keys.TIME_DEVOURER_NEXT_WORLD },
                { Events.PAUSE, Keys.TIME_DEVOURER_DEATH_DELAY_PAUSE },
                levelScrubFromRun
            });

        m_sm.Add(
            new SM.State(Keys.TIME_DEVOURER_DEATH_DELAY_PAUSE)
            {
                { Events.RESUME, Keys.TIME_DEVOURER_NEXT_WORLD },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.TIME_DEVOURER_NEXT_WORLD,
                TimeDevourerNextWorld)
            {
                { Events.RESUME, Keys.TIME_DEVOURER_NEXT_WORLD },
                { Events.PAUSE, Keys.NEXT_WORLD_PAUSE },
                levelScrubFromRun
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.WIN_MAIN_BOSS,
                WinMainBoss)
            {
                { Events.SUCCESS, Keys.MAIN_BOSS_DEATH_DELAY }
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.MAIN_BOSS_DEATH_DELAY,
                MainBossDeathDelay)
            {
                { Events.SUCCESS, Keys.MAIN_BOSS_ADVANCE_POSITION },
                { Events.PAUSE, Keys.MAIN_BOSS_DEATH_DELAY_PAUSE },
                levelScrubFromRun
            });

        m_sm.Add(
            new SM.State(Keys.MAIN_BOSS_DEATH_DELAY_PAUSE)
            {
                { Events.RESUME, Keys.MAIN_BOSS_ADVANCE_POSITION },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.MAIN_BOSS_ADVANCE_POSITION,
                AdvancePosition)
            {
                { Events.GET_FIGHT, Keys.GET_FIGHT },
                { Events.LEVEL_COMPLETE, Keys.LEVEL_COMPLETE },
                { Events.LEVEL_COMPLETE_AUTO_ADVANCED, Keys.MAIN_BOSS_NEXT_WORLD },
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.MAIN_BOSS_NEXT_WORLD,
                MainBossNextWorld)
            {
                { Events.SUCCESS, Keys.NEXT_WORLD_CHECK },
                { Events.PAUSE, Keys.NEXT_WORLD_PAUSE },
                levelScrubFromRun
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.MAIN_BOSS_NEXT_WORLD_FROM_PAUSE,
                MainBossNextWorld)
            {
                { Events.SUCCESS, Keys.NEXT_WORLD_PAUSE },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.NEXT_WORLD_CHECK,
                NextWorldCheck,
                null,
                NextWorldCheckExit)
            {
                { Events.SUCCESS_FOR_NEXT_WORLD_CHECK, Keys.GET_FIGHT },
                { Events.PAUSE, Keys.NEXT_WORLD_PAUSE },
                levelScrubFromRun
            });

        m_sm.Add(
            new SM.State(Keys.NEXT_WORLD_PAUSE)
            {
                { Events.RESUME, Keys.NEXT_WORLD_CHECK },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.WIN_MINI_BOSS,
                WinMiniBoss)
            {
                { Events.SUCCESS, Keys.MINI_BOSS_DEATH_DELAY }
            });
        m_sm.Add(
            new SM.Coroutine(
                Keys.MINI_BOSS_DEATH_DELAY,
                MiniBossDeathDelay)
            {
                { Events.SUCCESS, Keys.ADVANCE_POSITION },
                { Events.PAUSE, Keys.MINI_BOSS_DEATH_DELAY_PAUSE },
                levelScrubFromRun
            });

        m_sm.Add(
            new SM.State(Keys.MINI_BOSS_DEATH_DELAY_PAUSE)
            {
                { Events.RESUME, Keys.ADVANCE_POSITION },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.PLAY_BOSS_ATTACK,
                PostSuccess)
            {
                { Events.SUCCESS, Keys.PLAY_BOSS_ATTACK_PREP }
            });
        //Setup the boss attack stuff
        m_sm.Add(
            new SM.Delegates(
                Keys.PLAY_BOSS_ATTACK_PREP,
                PlayBossAttackPrep)
            {
                { Events.SUCCESS, Keys.PLAY_BOSS_ATTACK_ANIMATION },
                { Events.PAUSE, Keys.PLAY_BOSS_ATTACK_PAUSE }
            });

        m_sm.Add(
            new SM.State(Keys.PLAY_BOSS_ATTACK_PAUSE)
            {
                { Events.RESUME, Keys.PLAY_BOSS_ATTACK_ANIMATION}
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.PLAY_BOSS_ATTACK_ANIMATION,
                PlayBossAttack,
                null)
            {
                { Events.SUCCESS, Keys.BOSS_ROTATION_DELAY }
            });



        m_sm.Add(
            new SM.Coroutine(
                Keys.BOSS_ROTATION_DELAY,
                BossRotationDelay)
            {
                { Events.SUCCESS, Keys.ROTATE_WORLD_BACKWARDS_START },
                { Events.PAUSE, Keys.BOSS_ROTATION_DELAY_PAUSE, BossRotationDelayMidCleanup},
                { levelScrubFromRun, BossRotationDelayMidCleanup }
            });

        m_sm.Add(
            new SM.State(Keys.BOSS_ROTATION_DELAY_PAUSE)
            {
                { Events.RESUME, Keys.ROTATE_WORLD_BACKWARDS_START },
                levelScrubFromPause
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.ROTATE_WORLD_BACKWARDS_START,
                RotateBackwardsStart)
            {
                { Events.SUCCESS, Keys.ROTATE_WORLD_BACKWARDS_CHECK },
                { Events.PAUSE, Keys.ROTATE_WORLD_BACKWARDS_PAUSE }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.ROTATE_WORLD_BACKWARDS_CHECK,
                RotateCheck)
            {
                { Events.SUCCESS, Keys.ROTATE_WORLD_BACKWARDS_STOP },
                { Events.PAUSE, Keys.ROTATE_WORLD_BACKWARDS_PAUSE },
                { levelScrubFromRun, RotateWorldBackwardsCleanup }
            });

        m_sm.Add(
            new SM.State(Keys.ROTATE_WORLD_BACKWARDS_PAUSE)
            {
                { Events.RESUME, Keys.ROTATE_WORLD_BACKWARDS_CHECK },
                { levelScrubFromPause, RotateWorldBackwardsCleanup }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.ROTATE_WORLD_BACKWARDS_STOP,
                RotateBackwardsStop)
            {
                { Events.SUCCESS, Keys.GET_FIGHT }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.ADVANCE_POSITION,
                AdvancePosition)
            {
                { Events.GET_FIGHT, Keys.GET_FIGHT },
                { Events.LEVEL_COMPLETE, Keys.LEVEL_COMPLETE },
                { Events.LEVEL_COMPLETE_AUTO_ADVANCED, Keys.LEVEL_COMPLETE_AUTO_ADVANCED }
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.LEVEL_COMPLETE,
                LevelComplete)
            {
                { Events.SUCCESS, Keys.GET_FIGHT },
                { Events.PAUSE, Keys.LEVEL_COMPLETE_PAUSE },
                { Events.LEVEL_COMPLETE_MANUALLY_ADVANCED, Keys.LEVEL_COMPLETE_MANUAL_ADVANCED },
                levelScrubFromRun
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.LEVEL_COMPLETE_MANUAL_ADVANCED,
                LevelCompleteManualAdvance)
            {
                { Events.SUCCESS, Keys.GET_FIGHT },
                levelScrubFromRun
            }
        );

        m_sm.Add(
            new SM.Delegates(
                Keys.LEVEL_COMPLETE_PAUSE,
                LevelCompletePuase)
            {
                { Events.RESUME, Keys.GET_FIGHT },
                levelScrubFromPause
            });


        m_sm.Add(
            new SM.Delegates(
                Keys.LEVEL_COMPLETE_AUTO_ADVANCED,
                LevelCompleteAutoAdvanced)
            {
                { Events.SUCCESS, Keys.GET_FIGHT }
            });

        // Time Gate
        m_sm.Add(
            new SM.State(Keys.TIME_GATE_PRE_FIGHT_PAUSE)
            {
                { Events.RESUME, Keys.TIME_GATE_FIGHT_PREP },
            });
        m_sm.Add(
            new SM.Coroutine(
                Keys.TIME_GATE_FIGHT_PREP,
                TimeGateFightPrep)
            {
                { Events.TIME_GATE_PREP_FINISHED, Keys.GET_FIGHT}
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.TIME_GATE_FIGHT,
                PostSuccess)
            {
                { Events.SUCCESS, Keys.TIME_GATE_FIGHT_BEGIN }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.TIME_GATE_FIGHT_BEGIN,
                TimeGateFightBegin)
            {
                { Events.SUCCESS, Keys.TIME_GATE_FIGHT_LOOP }
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.TIME_GATE_FIGHT_LOOP,
                TimeGateFightLoop)
            {
                { Events.TIME_GATE_KILL, Keys.TIME_GATE_FIGHT_KILL },
                { Events.TIME_GATE_FINISHED, Keys.TIME_GATE_FIGHT_FINISHED },
                { Events.PAUSE, Keys.TIME_GATE_FIGHT_LOOP_PAUSE }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.TIME_GATE_FIGHT_LOOP_PAUSE,
                TimeGateFightLoopOnPause,
                null,
                TimeGateFightLoopOnResume)
            {
                { Events.RESUME, Keys.TIME_GATE_FIGHT_LOOP },
                { Events.RESUME_TIMEGATE_FINISHED, Keys.TIME_GATE_FIGHT_FINISHED }
            });

        m_sm.Add(
            new SM.Delegates(
                Keys.TIME_GATE_FIGHT_KILL,
                TimeGateFightKill)
            {
                { Events.SUCCESS, Keys.GET_FIGHT },
                {Events.TIME_GATE_FINISHED, Keys.TIME_GATE_FIGHT_FINISHED}
            });

        m_sm.Add(
            new SM.Coroutine(
                Keys.TIME_GATE_FIGHT_FINISHED,
                TimeGateFightFinished)
            {
                { Events.SUCCESS, Keys.STOP_TIME_GATE }
            });
    }

    

#region StateFunctors

    private void LoadInternal()
    {
        ActiveEnemyReduction = GlobalStats.EnemyReductionTalent.Get();

        Planet.ClearSlots();
        Fights.ClearAllEnemies(true);
        CurrentFight = null;

        Position = GetPositionFromPersist();
        Planet.OnWorldLoaded += PlanetLoaded;

        if (Position.AbsoluteFightNumber == 0 && GlobalStats.TotalStars == 0 && Game.instance.CurrentHero == null)
        {
            Position = CombatPosition.InitTutorialPosition();
        }

        Planet.LoadLevel(Position, false);
    }

    private void PlanetLoaded()
    {
        Planet.OnWorldLoaded -= PlanetLoaded;

        m_sm.Post(Events.SUCCESS, null);
        if (OnLoaded != null)
        {
            OnLoaded();
        }
        else
        {
            Resume();
        }
    }

    private void LevelScrubInternal()
    {
        CombatPosition toPosition = m_sm.GetEventData() as CombatPosition;
        if (toPosition == null)
        {
            Logger.LogError(SUBSYTEM, "LEVEL_SCRUB event lost the associated event data");
            m_sm.Post(Events.LEVEL_SCRUB_WORLD_LOADED, null);
            return;
        }
        
        // Ignore lvl scrub requests if we are already at the requesting position
        if (toPosition == Position)
        {
            m_sm.Post(Events.LEVEL_SCRUB_WORLD_LOADED, null);
            return;
        }

        bool completingLevel = toPosition.Equals(Position, 1)
                               && CombatHelpers.IsHighestLevel(toPosition.Level)
                               && showWorldTransition;
        showWorldTransition = false;
        
        if (Position.Level != toPosition.Level)
        {
            SendLevelChangeEvent(Position.Level, toPosition.Level, (! completingLevel));
        }

        if (toPosition.World == Position.World)
        {
            long levels = toPosition.AbsoluteFightNumber - Position.AbsoluteFightNumber;
            if (levels == 1)
            {
                Fights.VanishEnemy(Position);
                Position = toPosition;
                WritePositionToStats();
                m_sm.Post(Events.LEVEL_SCRUB_WORLD_LOADED, null);
                return;
            }
        }

        if (completingLevel)
        {
            Fights.VanishEnemy(Position);
            m_sm.Post(Events.LEVEL_COMPLETE_AUTO_ADVANCED, null);
            return;
        }
        
        // More than one step from the current position, we need to just load the new world and skip to it.
        Position = toPosition.Clone();
        WritePositionToStats();
        
        Planet.ClearSlots();
        Fights.ClearAllEnemies(false);
        GameScreen.Instance.ShowGameTransitionButtons(false);
        Planet.LoadLevel(toPosition, false);
        m_sm.Post(Events.LEVEL_SCRUB_WORLD_LOADING, null);
    }

    private void LevelScrubWaitForWorld()
    {
        if (Planet.WorldLoaded)
        {
            LevelScrubComplete();
        }
        else
        {
            Planet.OnWorldLoaded += LevelScrubComplete;
        }
    }

    private void LevelScrubWaitCleanup()
    {
        Planet.OnWorldLoaded -= LevelScrubComplete;
    }

    private void LevelScrubComplete()
    {
        GameScreen.Instance.ShowGameTransitionButtons(true);
        m_sm.Post(Events.LEVEL_SCRUB_WORLD_LOADED, null);
    }

    private void SummonTDInternalTutorial()
    {
        Fights.ClearAllEnemies(false);
        Planet.ClearSlots();

        bool bSpawnedGold = false;
        bool bSpawnedItem = false;
        FightData newFight = Fights.SetFight(CombatPosition.InitTutorialPosition(),
            FightData.TypeEnum.TIME_DEVOURER,
            ref bSpawnedGold,
            ref bSpawnedItem
        );
        newFight.LevelOverride = 40;

        if (OnEarlyTDSummon != null)
        {
            OnEarlyTDSummon();
        }

        m_sm.Post(Events.SUCCESS, null);
    }

    private void SummonTDInternal()
    {
        Fights.ClearAllEnemies(false);
        Planet.ClearSlots();

        bool bSpawnedGold = false;
        bool bSpawnedItem = false;
        FightData newFight = Fights.SetFight(Position,
            FightData.TypeEnum.TIME_DEVOURER,
            ref bSpawnedGold,
            ref bSpawnedItem
        );
        newFight.LevelOverride = CombatHelpers.GetEarlyTimeDevourerLevel();

        if (OnEarlyTDSummon != null)
        {
            OnEarlyTDSummon();
        }

        GlobalStats.TimeDevourerEarlySummon.Set(1);

        m_sm.Post(Events.SUCCESS, null);
    }

    private void StartTimeGateInternal()
    {
        TimeGateInstance timeGateInstance = m_sm.GetEventData() as TimeGateInstance;
        if (timeGateInstance == null)
        {
            m_sm.Post(Events.FAILURE, null);
            return;
        }
        Fights.ClearAllEnemies(true);
        Planet.ClearSlots();
        TimeGates.Start(timeGateInstance);
        
        if (OnTimeGateStart != null)
        {
            OnTimeGateStart();
        }
        m_sm.Post(Events.SUCCESS, null);
    }

    private void StopTimeGateInternal()
    {
        Fights.ClearAllEnemies(true);
        Planet.ClearSlots();

        TimeGateInstance endedGate = TimeGates.TimeGate;
        
        TimeGates.Stop();

        if (OnTimeGateFinished != null)
        {
            OnTimeGateFinished(endedGate);
        }
        
        m_sm.Post(Events.SUCCESS, null);
    }

    /// <summary>
    /// Posts AVATAR_SET once the current hero has been chosen
    /// </summary>
    private void CheckForAvatar()
    {
        // When forming the avatar, we need to make sure that our Hero choice is initialized before proceeding with TD.
        if ( Game.instance.CurrentHero != null )
        {
            m_sm.Post( Events.AVATAR_SET, null );
        }
    }

    private void OnAvatarSet()
    {
        if (Position.AbsoluteFightNumber == -1)
        {
            Position = Position.CloneAndAdvance(1);
        }
    }

    public void EndDevourerTutorial()
    {
       GameScreen.Instance.HealthBar.ClearEnemyName();
       m_sm.Post(Events.END_DEVOURER_TUTORIAL, null);

       bool bSpawnedGold = Position.GoldEnemyDidSpawn;
       bool bSpawnedItem = Position.SilverEnemyDidSpawn;
       CurrentFight = Fights.SetFight(Position, FightData.TypeEnum.STANDARD, ref bSpawnedGold, ref bSpawnedItem);
    }

    private void GetNextFight()
    {
#if UNITY_EDITOR
        if( CurrentFight != null )
        {
            if( CurrentFight.Type == FightData.TypeEnum.UNDEFINED )
            {
                Logger.LogError( SUBSYTEM, "CurrentFight.Type is undefined after setting a fight and during getting the next fight." );
            }
        }
#endif

        CurrentFight = Fights.GetFight(Position);
        if (CurrentFight == null)
        {
            FightData.TypeEnum fightType = FightData.TypeEnum.UNDEFINED;
            if (TimeGateActive)
            {
                fightType = FightData.TypeEnum.TIME_GATE;
            }
            if (fightType != FightData.TypeEnum.TIME_GATE)
            {
                if (!CombatHelpers.IsHighestLevelPlaythrough(Position.Level))
                {
                    Position.SilverEnemyDidSpawn = true;
                    Position.GoldEnemyDidSpawn = true;
                    Position.ItemDidSpawn = true;
                }
            }

            bool bSpawnedGold = Position.GoldEnemyDidSpawn;
            bool bSpawnedItem = Position.SilverEnemyDidSpawn;
            CurrentFight = Fights.SetFight(Position, fightType, ref bSpawnedGold, ref bSpawnedItem);

            // Handle a failed SetFight Call
            if( CurrentFight == null )
            {
                Logger.LogError( SUBSYTEM, "Failed to create a fight for " + Position + ". Simulation wasn't able to continue. Attempting level sync" );

                // We can't do this immediately because we're still in the middle of the GetNextFight state functor
                GameUtils.AddTimer( () => 
                {
                    // Fetch out of our state and try to resync the posiiton
                    m_sm.Post( Events.FORCE_LEVEL_SYNC, null );
                },
                "FORCE_LEVEL_SYNC", 1f, false, -1f, false);
                return;
            }

            if (CurrentFight.Boss)
            {
                MonoSingleton<MarketingManager>.Instance.IncrementInstitalsDisabledCount();
            }
            else if (MonoSingleton<MarketingManager>.Instance.AreInstitialsDisabled)
            {
                MonoSingleton<MarketingManager>.Instance.DecrementInstitalsDisabledCount();
            }
        }

        if( ActiveEnemyReduction != GlobalStats.EnemyReductionTalent.Get() )
        {
            ActiveEnemyReduction = GlobalStats.EnemyReductionTalent.Get();
            Logger.LogStatus( SUBSYTEM, "EnemyReductionTalent stat changed. We need to force a level sync, rather than advance normally" );
            // This post is executing in the state functor GetNextFight, which is inside a state that doesn't know how to 
            // handle the transition to FORCE_LEVEL_SYNC, but we're specifically posting FORCE_LEVEL_SYNC here within the
            // context of the funcotr, which is not ideal as it's bypassing the most immediate state that we're in
            m_sm.Post( Events.FORCE_LEVEL_SYNC, null );
        }
        else if (Planet.Position == Position)
        {
            if (GlobalStats.CurrentLevel < GlobalStats.HighestLevel)
            {
                EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COMPLETE_LEVEL);
            }
            m_sm.Post(Events.SPAWN_IN_PLACE, null);
        }
        else if (Position.Equals(Planet.Position, 1))
        {
            m_sm.Post(Events.SPAWN_NEXT_WORLD_POS, null);
        }
        else
        {
            Logger.LogError(SUBSYTEM, "Planet (" + Planet.Position + ") is out of sync with the CombatManager (" + Position + ")");
            m_sm.Post(Events.FORCE_LEVEL_SYNC, null);
        }
    }
    
    private IEnumerator SpawnInPlaceDelay()
    {
        if (CurrentFight != null)
        {
            if (CurrentFight.TimeDevourer)
            {
                MonoSingleton<GameClient>.Instance.PoolManager.ClearCache();
                MonoSingleton<GameClient>.Instance.PoolManager.ReapPool();

                if (TextureBaker.instance != null)
                {
                    TextureBaker.instance.ClearCache();
                }

                MonoSingleton<AssetCacher>.Instance.ClearCache();
                yield return Resources.UnloadUnusedAssets();
            }

            if( CurrentFight.Boss )
            {
                yield return new WaitForSeconds( Game.instance.m_bossSpawnDelay );
            }
            else
            {
                yield return new WaitForSeconds( Game.instance.m_spawnDelay );
            }
        }
        else
        {
            Logger.LogError(SUBSYTEM, "SpawnInPlaceDelay() : CurrentFight is null. maybe we should look into why???");
        }

        m_sm.Post( Events.SUCCESS, null );
    }

    private IEnumerator RotateForwardDelay()
    {
        if( CurrentFight.Boss )
        {
            yield return new WaitForSeconds( Game.instance.m_bossAdvanceDelay );
        }
        else
        {
            yield return new WaitForSeconds( Game.instance.m_advanceDelay );
        }

        m_sm.Post( Events.SUCCESS, null );
    }

    private void RotateForwardStart()
    {
        Planet.Advance(1);

        Game.PlaySoundByName( "Hero_MoveForward", Game.GenericSoundBankID, null );

        if (OnRotateForwardStart != null)
        {
            OnRotateForwardStart();
        }
        m_sm.Post( Events.SUCCESS, null );
    }

    private void RotateCheck()
    {
        if( !Planet.IsRotating )
        {
            m_sm.Post( Events.SUCCESS, null );
        }
    }

    private void RotateWorldForwardCleanup()
    {
        if( OnRotateForwardStop != null )
        {
            OnRotateForwardStop();
        }
    }

    private void RotateWorldBackwardsCleanup()
    {
        if( OnRotateBackwardsStop != null )
        {
            OnRotateBackwardsStop();
        }
    }

    private void OnRotationComplete()
    {
        RotateForwardStop();

        if (GameScreen.Instance != null)
        {
            GameScreen.Instance.OnLevelReady();
        }
    }

    private void RotateForwardStop()
    {
        if( OnRotateForwardStop != null )
        {
           OnRotateForwardStop();
        }
        m_sm.Post( Events.SUCCESS, null );
    }

    private void AddEnemyToWorld()
    {
        Planet.PlaceEnemy(CurrentFight);
        m_sm.Post( Events.SUCCESS, null );
    }

    private void ForceLevelSync()
    {
        Planet.OnWorldLoaded += LevelSyncComplete;

        Position.Set(Position.Level, Position.Fight);
        Planet.LoadLevel(Position, true);
    }

    private void ForceLevelSyncExit()
    {
        Planet.OnWorldLoaded -= LevelSyncComplete;
    }

    private void LevelSyncComplete()
    {
        m_sm.Post(Events.GET_FIGHT, null);
    }

    private void BindToSim()
    {
        long level = CurrentFight.Position.Level;
        if( CurrentFight.LevelOverride > 0 )
        {
            level = CurrentFight.LevelOverride;
        }
        CurrentFight.Sim = Sim.GetEnemyForLevel(level, CurrentFight.Type, CurrentFight.SubType);
        Sim.SetEnemy(CurrentFight.Sim);

        ResetDamageAccumulators();

        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_CURRENT_ENEMY_SET, null);

        if (OnEnemySet != null)
        {
            OnEnemySet();
        }

        if (m_sm.GetNextState() == null)
        {
            m_sm.Post(Events.SUCCESS, null);
        }
    }

    private void BindToSimSwitch()
    {
        if (CurrentFight.Boss)
        {
            m_sm.Post(Events.START_BOSS_FIGHT, null);
        }
        else if (TimeGateActive == true)
        {
            m_sm.Post(Events.START_TIME_GATE_FIGHT, null);
        }
        else
        {
            m_sm.Post(Events.START_NORMAL_FIGHT, null);
        }
    }

    private void ResetDamageAccumulators()
    {
        Attacks = 0;
        Crits = 0;
        DirectDamage = BigInteger.CreateWithValueZero;
        PetDamage = BigInteger.CreateWithValueZero;
    }

    private void NormalFightBegin()
    {
        if (OnBeginNormalFight != null)
        {
            OnBeginNormalFight();
        }

        m_sm.Post( Events.SUCCESS, null );
    }

    private IEnumerator NormalFightLoop()
    {
        float stepTime = 1f / GlobalStats.TicksPerSecond;
        float simStart = Time.time;

        long lastTickCount = 0;

        while (Sim.CurrentEnemy != null )
        {
            yield return new WaitForSeconds(stepTime);

            FightDuration = Time.time - simStart;
            long ticks = (long)(FightDuration * GlobalStats.TicksPerSecond);
            if (ticks > lastTickCount)
            {
                long elapsed = ticks - lastTickCount;
                Sim.Run(elapsed, Attacks, Crits, DirectDamage, PetDamage);
                lastTickCount = ticks;
                ResetDamageAccumulators();
            }
        }

        m_sm.Post(Events.WIN_NORMAL, null);
    }

    private void NormalFightMidCleanup()
    {
        Sim.SetEnemy(null);

        if (OnWinNormalFight != null)
        {
            OnWinNormalFight();
        }
    }

    private void NormalFightWin()
    {
        if( OnWinNormalFight != null )
        {
            OnWinNormalFight();
        }

        KillEnemy(Position);

        if (m_sm.GetNextState() == null)
        {
            m_sm.Post(Events.SUCCESS, null);
        }
    }

    private void KillEnemy(CombatPosition a_position)
    {
        bool silverRewardsForFirstKillEnabled = false;
        Fights.KillEnemy(Position, ref silverRewardsForFirstKillEnabled);

        // Allow this check to happen anywhere a fight is killed, not just normal combat sequence, this killfight is also called from other
        // locations such as the level scrub routine which we don't want to miss a count for
        if (silverRewardsForFirstKillEnabled)
        {
            if (MonoSingleton<MarketingManager>.Instance.AreInstitialsDisabled)
            {
                MonoSingleton<MarketingManager>.Instance.DecrementInstitalsDisabledCount();
            }
        }
    }

    private void BossFightBegin()
    {
        Planet.ShowBoss();
        BossFightTutorial();
        Timer = new BossTimer(Game.instance.BossTimerSeconds);

        if (OnBeginBossFight != null)
        {
            OnBeginBossFight();
        }

        if (m_sm.GetNextState() == null)
        {
            m_sm.Post(Events.SUCCESS, null);
        }
    }

    private void BossFightTutorial()
    {
        if (Game.instance.CurrentFight.MiniBoss)
        {
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_MINIBOSS);
        }
        else if (Game.instance.CurrentFight.Boss)
        {
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_BOSS);
        }
    }

    private IEnumerator BossFightLoop()
    {
        float stepTime = 1f / GlobalStats.TicksPerSecond;
        float simStart = Time.time;

        long lastTickCount = 0;

        while (Sim.CurrentEnemy != null && !Timer.Expired )
        {
            yield return new WaitForSeconds(stepTime);

            long ticks = (long)((Time.time - simStart) * GlobalStats.TicksPerSecond);
            if (ticks > lastTickCount)
            {
                long elapsed = ticks - lastTickCount;
                Sim.Run( elapsed, Attacks, Crits, DirectDamage, PetDamage );
                lastTickCount = ticks;
                ResetDamageAccumulators();
            }
        }

        if( Sim.CurrentEnemy == null )
        {
            if (CurrentFight.TimeDevourer)
            {
                m_sm.Post(Events.WIN_TD, null);
            }
            else if( CurrentFight.MainBoss )
            {
                m_sm.Post(Events.WIN_MAIN_BOSS, null);
            }
            else if (CurrentFight.MiniBoss)
            {
                m_sm.Post(Events.WIN_MINI_BOSS, null);
            }
            else
            {
                Logger.LogError(SUBSYTEM, "BossFightLoop() run on a enemy of type " + CurrentFight.Type);
            }
        }
        else if( GameScreen.Instance.IsRotatingMenuInteractable() )
        {
            m_sm.Post( Events.LOSE_BOSS, null );
        }
    }

    private void BossFightLoopOnPause()
    {
        TimerWasPaused = Timer.IsPaused;

        if (!Timer.IsPaused)
        {
            Timer.Pause();
        }
    }

    private void BossFightLoopOnResume()
    {
        if (!TimerWasPaused)
        {
            Timer.Resume();
        }
    }

    private void BossFightMidCleanup()
    {
        Sim.SetEnemy(null);

        if( OnLoseBossFight != null )
        {
            OnLoseBossFight();
        }

        if( OnBossFightCleanupComplete != null )
        {
            OnBossFightCleanupComplete();
        }
    }

    private void WinTimeDevourer()
    {
        if( OnWinBossFight != null )
        {
            OnWinBossFight();
        }

        // All the stuff in here is basically what Game.instance.WinBoss() is doing
        GameScreen.Instance.ShowGameTransitionButtons(false);

        MonoSingleton<MarketingManager>.Instance.PostEvent( "devourerDefeated" ); // in case they are listening for the enemy version instead of the fight version
        if (CurrentFight.Position.Level < GlobalStats.TimeDevourerSpawnLevel.Value)
        {
            MonoSingleton<MarketingManager>.Instance.PostEvent("TimeDevourerEarlyVictory");
        }
        else
        {
            MonoSingleton<MarketingManager>.Instance.PostEvent("TimeDevourerVictory", CurrentFight.Position.Level);
        }
        PlayBossVictoryClips();
        KillEnemy(Position);
        
        m_sm.Post(Events.SUCCESS, null);
    }

    private IEnumerator TimeDevourerDeathDelay()
    {
        Game.instance.TimeDevourerDefeatedEndGame();

        yield return new WaitForSeconds(2.5f);

        Game.instance.EndGameFadeToWhite();

        // Waiting for the camera to finish zooming.
        yield return new WaitForSeconds(Game.instance.m_timeDevAdvanceDelay);

        m_sm.Post(Events.SUCCESS, null);
    }

    private void TimeDevourerNextWorld()
    {
        bool timeDevourerDefeated = CombatHelpers.IsTimeDevourerLevel(CurrentFight.Position.Level);

        Game.instance.EndOfGame(timeDevourerDefeated, true);
    }

    private void WinMainBoss()
    {
        if( OnWinBossFight != null )
        {
            OnWinBossFight();
        }

        if (CombatHelpers.IsHighestLevel(CurrentFight.Position.Level))
        {
            if (Game.instance.PLController == null || Game.instance.PLController.CurrentPlaylist == null)
            {
                Logger.LogError(CombatManager.SUBSYTEM, "WinMainBoss - Unable to TriggerPlaylistClip - CurrentFight - " + CurrentFight);
            }
            else
            {
                PlayBossVictoryClips();
            }
            
            showWorldTransition = true;

            MonoSingleton<MarketingManager>.Instance.PostEvent("BossVictoryGlobal");
            MonoSingleton<MarketingManager>.Instance.PostEvent("BossVictory", CurrentFight.Position.Level);

            Runnable.Run(UpdateHighestLevelFromBossCR(Position.Level, Position.Level + 1), BOSS_LEVEL_CR);
        }

        KillEnemy(Position);
        m_sm.Post(Events.SUCCESS, null);
    }

    private void PlayBossVictoryClips()
    {
        Game.TriggerClip(Game.instance.PLController.CurrentPlaylist.playlistName + "_Boss_Victory", 0f);
        Game.QueueNextClip(Game.instance.PLController.CurrentPlaylist.playlistName);
    }

    private IEnumerator MainBossDeathDelay()
    {
        float timeToWait = 2.0f;
        if( !MonoSingleton<AudioManager>.Instance.MuteMusic )
        {
            timeToWait += MonoSingleton<GameClient>.Instance.ClientConstants.m_bossDeathMusicDelayTime;
        }
        yield return new WaitForSeconds( timeToWait );

        m_sm.Post( Events.SUCCESS, null );
    }

    private void MainBossNextWorld()
    {
        if (Position.WorldFight != 0)
        {
            Position = Position.CloneAndAdvance(Position.FightsInWorld - Position.WorldFight);
            WritePositionToStats();
        }

        GlobalStats.LifetimeCompletedWorlds.Add(BigInteger.CreateWithValue(1));

        if (GameScreen.Instance != null)
        {
            GameScreen.Instance.DisplayLevelCompleteBanner(Position.Level - 1);
        }

        SendLevelChangeEvent(Position.Level, Position.Level, false);
        Planet.InvokeWorldTransition( Position );

        m_sm.Post( Events.SUCCESS, null );
    }

    private void NextWorldCheck()
    {
        if (Planet.WorldTransition
            || ! Planet.WorldLoaded)
        {
            Planet.OnTransitionComplete += WorldTransitionComplete;
        }
        else
        {
            m_sm.Post(Events.SUCCESS_FOR_NEXT_WORLD_CHECK, null);
        }
    }

    private void WorldTransitionComplete()
    {
        if (GameScreen.Instance != null)
        {
            GameScreen.Instance.OnLevelReady();
        }
        m_sm.Post(Events.SUCCESS_FOR_NEXT_WORLD_CHECK, null);
    }

    private void NextWorldCheckExit()
    {
        Planet.OnTransitionComplete -= WorldTransitionComplete;
    }

    private void WinMiniBoss()
    {
        if( OnWinBossFight != null )
        {
            OnWinBossFight();
        }

        KillEnemy( Position );

        if (CombatHelpers.IsHighestLevel(CurrentFight.Position.Level))
        {
            Runnable.Run(UpdateHighestLevelFromBossCR(Position.Level, Position.Level + 1), BOSS_LEVEL_CR);
        }

        m_sm.Post( Events.SUCCESS, null );
    }

    private IEnumerator MiniBossDeathDelay()
    {
        yield return new WaitForSeconds( 2.0f );
        m_sm.Post( Events.SUCCESS, null );
    }

    private void PlayBossAttackPrep()
    {
        if( CurrentFight.TimeDevourer )
        {
            if( !CombatHelpers.IsHighestLevel( CurrentFight.Position.Level ) )
            {
                MonoSingleton<MarketingManager>.Instance.PostEvent( "TimeDevourerEarlyDefeat" );
            }
            else
            {
                MonoSingleton<MarketingManager>.Instance.PostEvent( "TimeDevourerDefeat", CurrentFight.Position.Level );
            }
        }
        else
        {
            MonoSingleton<MarketingManager>.Instance.PostEvent( "BossDefeatGlobal" );
            MonoSingleton<MarketingManager>.Instance.PostEvent( "BossDefeat", CurrentFight.Position.Level );
        }

        if( OnLoseBossFight != null )
        {
            OnLoseBossFight();
        }

        if (m_sm.GetNextState() == null)
        {
            m_sm.Post(Events.SUCCESS, null);
        }
    }

    private void PlayBossAttack()
    {
        Fights.EnemyPerformAttack( Position );

        m_sm.Post( Events.SUCCESS, null );
    }

    private IEnumerator BossRotationDelay()
    {
        //Signal to end playing boss attack come from the hero when they are defeated.
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BOSS_BATTLE_DEFEAT, BossAnimationRotationTrigger);
        if (CurrentFight.Visual.AttackLength > 0.01f) //0.01 float is avoid == comparisons.
        {
            yield return new WaitForSeconds(CurrentFight.Visual.AttackLength);
        }
        else
        {
            yield return new WaitForSeconds(2.0f);
        }
        //Remove the trigger as it has timed out.
        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BOSS_BATTLE_DEFEAT, BossAnimationRotationTrigger);

        m_sm.Post( Events.SUCCESS, null );
    }

    private void BossRotationDelayMidCleanup()
    {
        //Clean up the time out event from.
        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BOSS_BATTLE_DEFEAT, BossAnimationRotationTrigger);
    }

    private void BossAnimationRotationTrigger(EventParticipant a_participant, ClickerEvents a_event)
    {
        //Play the intro animation and then pop back to old playlist.
        Game.TriggerClip(Game.instance.PLController.CurrentPlaylist.playlistName + "_Intro", 0f);
        Game.QueueNextClip(Game.instance.PLController.CurrentPlaylist.playlistName);

        //Clean up the time out event.
        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BOSS_BATTLE_DEFEAT, BossAnimationRotationTrigger);

        m_sm.Post( Events.SUCCESS, null);
    }

    private void RotateBackwardsStart()
    {
        if (Position.WorldFight == 0)
        {
            Fights.VanishEnemy( Position );
        }
        else
        {
            if (Position.Fight == 0)
            {
                SendLevelChangeEvent(Position.Level, Position.Level - 1);
            }

            PrevPosition = Position.Clone();
            Position = Position.CloneAndAdvance(-1);
            WritePositionToStats();

            Planet.Advance( -1 );
        }

        if (OnRotateBackwardsStart != null)
        {
            OnRotateBackwardsStart();
        }

        m_sm.Post( Events.SUCCESS, null );
    }

    private void RotateBackwardsStop()
    {
        Game.instance.AttemptMarketingPause( true, true, true );

        if (OnRotateBackwardsStop != null)
        {
            OnRotateBackwardsStop();
        }

        if (PrevPosition != null)
        {
            Fights.VanishEnemy(PrevPosition);
            PrevPosition = null;
        }

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_DEFEATED_BY_BOSS);

        m_sm.Post(Events.SUCCESS, null);
    }

    private IEnumerator TimeGateFightPrep()
    {
        Planet.StartTimeGatePortal();

        yield return new WaitForSeconds(2f);
        Timer = new BossTimer(TimeGates.TotalTimeGateTime);

        if (OnTimeGateFightStart != null)
        {
            OnTimeGateFightStart();
        }
        m_sm.Post(Events.TIME_GATE_PREP_FINISHED, null);
    }

    private void TimeGateFightBegin()
    {
        m_sm.Post(Events.SUCCESS, null);
    }

    private IEnumerator TimeGateFightLoop()
    {
        float stepTime = 1f / GlobalStats.TicksPerSecond;
        float simStart = Time.time;

        long lastTickCount = 0;

        while (Sim.CurrentEnemy != null && Timer != null && !Timer.Expired && !Timer.IsPaused && TimeGates.TimeGate != null && !TimeGates.TimeGate.IsExpired )
        {
            yield return new WaitForSeconds(stepTime);

            long ticks = (long)((Time.time - simStart) * GlobalStats.TicksPerSecond);
            if (ticks > lastTickCount)
            {
                long elapsed = ticks - lastTickCount;
                Sim.Run(elapsed, Attacks, Crits, DirectDamage, PetDamage);
                lastTickCount = ticks;
                ResetDamageAccumulators();
            }
        }

        if (Sim.CurrentEnemy == null)
        {
            m_sm.Post(Events.TIME_GATE_KILL, null);
        }
        else
        {
            m_sm.Post(Events.TIME_GATE_FINISHED, null);
        }
    }

    private void TimeGateFightLoopOnPause()
    {
        if (Timer != null)
        {
            TimerWasPaused = Timer.IsPaused;

            if (!Timer.IsPaused)
            {
                Timer.Pause();
            }
        }
    }

    private void TimeGateFightLoopOnResume()
    {
        if (Timer != null && ! TimerWasPaused)
        {
            Timer.Resume();
        }
    }

    private void TimeGateFightKill()
    {
        KillEnemy(Position);
        
        if (TimeGateActive)
            TimeGates.OnEnemyKilled();

        if (OnTimeGateFightWin != null)
        {
            OnTimeGateFightWin();
        }

        if (!TimeGates.CanContinueFighting || Timer == null || Timer.Expired || Timer.IsPaused)
        {
            m_sm.Post(Events.TIME_GATE_FINISHED, null);
        }
        else
        {
            m_sm.Post(Events.SUCCESS, null);
        }
    }

    private IEnumerator TimeGateFightFinished()
    {
        if (CurrentFight != null)
        {
            CurrentFight.Vanish();
        }

        Planet.CloseTimeGatePortal();

        yield return new WaitForSeconds(2f);

        m_sm.Post(Events.SUCCESS, null);
    }

    // While this doesn't look like it does much it does directly modify the members of CombatManager
    private void AdvancePosition()
    {
        if ( Position.Level != GlobalStats.HighestLevel )
        {
            m_sm.Post( Events.GET_FIGHT, null );
            return;
        }

        if (Position.Fight + 1 == Position.FightsInLevel)
        {
            if (AutoAdvanceLevel == true &&
                (GlobalStats.CurrentLevel.Value > 1 || GlobalStats.NewGameCount.Value != 0))
            {
                Position = Position.CloneAndAdvance(1);
                WritePositionToStats();

                m_sm.Post(Events.LEVEL_COMPLETE_AUTO_ADVANCED, null);
            }
            else
            {
                LevelCompleted = true;

                GlobalStats.HighestLevel.Add(1);
                GlobalStats.CurrentDefeatedCount.Set(0);

                WritePositionToStats();

                m_sm.Post( Events.LEVEL_COMPLETE, null );
            }
        
            MonoSingleton<MarketingManager>.Instance.PostEvent( "levelComplete" );
        }
        else
        {
            Position = Position.CloneAndAdvance(1);
            WritePositionToStats();
            m_sm.Post( Events.GET_FIGHT, null );
        }
    }

    private IEnumerator LevelComplete()
    {
        // Notify the tutorial system that we dismissed the level complete banner
        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COMPLETE_LEVEL);

        // Queue the end level trigger to run when the level up animation is finished
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_COMPLETE_LEVEL, null);

        yield return new WaitForSeconds( Game.instance.m_levelCompleteSpawnDelay );

        GlobalStats.CurrentDefeatedCount.Set( 0 );
        LevelCompleted = false;

        // Story mode, advance to next state, need to one bit of code that waits for the screen to clear (story screens are special when they are
        // constructed they can send an event to say how long until the screen is cleared).
        m_sm.Post(Events.SUCCESS, null);
    }

    private void LevelCompleteManualAdvance()
    {
        // The critical difference between this and LevelCompleted is that this version shouldn't trigger any delay for animation or anything of that sort, its 
        // intended to be a very fast progression
        GlobalStats.CurrentDefeatedCount.Set( 0 );
        LevelCompleted = false;

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COMPLETE_LEVEL);
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_COMPLETE_LEVEL, null);
        MonoSingleton<MarketingManager>.Instance.PostEvent("levelComplete");

        m_sm.Post(Events.SUCCESS, null);
    }

    private void LevelCompletePuase()
    {
        if (LevelCompleted)
        {
            GlobalStats.CurrentDefeatedCount.Set(0);
            LevelCompleted = false;

            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COMPLETE_LEVEL);

            MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_COMPLETE_LEVEL, null);
        }
    }

    private void LevelCompleteAutoAdvanced()
    {
        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COMPLETE_LEVEL);
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_COMPLETE_LEVEL, null);

        SendLevelChangeEvent(Position.Level - 1, Position.Level);
        m_sm.Post(Events.SUCCESS, null);
    }

#endregion StateFunctors

    private CombatPosition GetPositionFromPersist()
    {
        long level = GlobalStats.CurrentLevel;
        long highest = GlobalStats.HighestLevel;
        long fight = GlobalStats.CurrentDefeatedCount;

        if (level != highest)
        {
            fight = 0;
        }

        return new CombatPosition(level, fight);
    }

    private void WritePositionToStats()
    {
        GlobalStats.CurrentLevel.Set(Position.Level);

        if (GlobalStats.HighestLevel <= Position.Level)
        {
            GlobalStats.CurrentDefeatedCount.Set(Position.Fight);

            UpdateHighestLevel(Position.Level);
        }

        if (GlobalStats.HighestLevelLifetime.Value < GlobalStats.HighestLevel.Value)
        {
            GlobalStats.HighestLevelLifetime.Set(GlobalStats.HighestLevel.Value);
        }

        if (GlobalStats.HighestLevelPlaythrough.Value < GlobalStats.HighestLevel.Value)
        {
            GlobalStats.HighestLevelPlaythrough.Set(GlobalStats.HighestLevel.Value);
        }

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_LEVEL_CHANGE);
    }

    private void UpdateHighestLevel( long a_highestLevel )
    {
        if( GlobalStats.HighestLevel < a_highestLevel )
        {
            GlobalStats.HighestLevel.Set(a_highestLevel);

            MonoSingleton<MarketingManager>.Instance.PostEvent("LevelReached", Position.Level, GlobalStats.NewGameCount.Value);
            MonoSingleton<GameClient>.Instance.Leaderboard.ReportScore(GlobalStats.TotalStars, GlobalStats.HighestLevel);
            
            if (GlobalStats.HighestLevel.Value % MonoSingleton<GameClient>.Instance.ClientConstants.GuildUpdateInfoEverLevel == 0)
            {
                // Update the stats occasionally for guilds to change the ui
                EverGuildManager.Instance().UpdateEverGuildMemberInfo();
            }
            
            Game.instance.CheckCrownTriggers();
            MonoSingleton<FriendManager>.Instance.PostFriendData();
        }
    }

    private IEnumerator UpdateHighestLevelFromBossCR( long a_currentPosition, long a_nextPosition )
    {
        while( a_currentPosition == Position.Level )
        {
            yield return null;
        }

        UpdateHighestLevel( a_nextPosition );
    }

    // Broadcast a world loaded event
    // Level up? ( yes, to get the crown banner and in anticipation to other possible events surrounding the level up)
    private void SendLevelChangeEvent(long a_oldLevel, long a_newLevel, bool a_displayBanner = true)
    {
        EventParticipant participant = new EventParticipant();
        LevelEventData levelData = new LevelEventData();

        levelData.PreviousLevel = a_oldLevel;
        levelData.CurrentLevel = a_newLevel;
        levelData.DisplayBanner = a_displayBanner;
        participant.AddData(levelData);

        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, participant);
    }

    private void PostSuccess()
    {
        m_sm.Post(Events.SUCCESS, null);
    }

    private void BossFightBeginExit()
    {
        
    }

    public void GameEndResetFight()
    {
        CurrentFight = null;
    }

#region CallbackHandlers

    private void EnemyAttackCallback(Simulation.Enemy a_e , BigInteger a_dmg, BigInteger a_attack, BigInteger a_crit, BigInteger a_directDamage, BigInteger a_petDamage )
    {
        Fights.AttackEnemy(Position, a_dmg, a_attack, a_crit, a_directDamage, a_petDamage);
    }

    private void EnemyDeathCallback(Simulation.Enemy a_e)
    {
        // NOTE: Enemy deaths are handled by the state transitions that respond to the different
        // fight outcomes (screen transitions, boss music, etc).
    }
#endregion CallbackHandlers

    internal void PostManualAdvance()
    {
        m_sm.Post(Events.LEVEL_COMPLETE_MANUALLY_ADVANCED, null);
    }
}
