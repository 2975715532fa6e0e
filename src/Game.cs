/*
 * Runs the game client's top-level flow as a MonoBehaviour reached through the static instance
 * field, with a nested state machine (SM, over Events and Keys) deciding which phase is active.
 * Start launches Initialize, which builds every state across several frames in
 * ConfigureStateMachineCR, waits for that to finish and posts INIT. The INIT chain loads
 * progression assets, hero instances, persistence and the world, then moves through START_RUNNING
 * and the marketing states into RUNNING. Update drives the machine every frame, and pause, popups,
 * login changes, feast hall, daily rewards and end-of-game are all handled by posting events. The
 * class also handles clicks, crits, loot and gold, camera fullscreen, sound and music.
 */
using Core.Common;
using DarkTonic.MasterAudio;
using Platform;
using Platform.Analytics;
using Platform.CrossPromo;
using Platform.CSR;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Networking;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Logger = Platform.Logging.Logger;

public class Game : MonoBehaviour {
  /// <summary>
  /// Tutorial id that must be complete before OnShowSuspendedPlayClosed may open the leaderboard
  /// popup.
  /// </summary>
  private const int FIRST_TUTORIAL_ID = 2;
  /// <summary>
  /// While this tutorial is incomplete, OnShowDailyRewards skips the reward check unless
  /// CheckForDailyRewardTutorial forced one run; once it is complete, every pass through
  /// DAILY_REWARD runs the check.
  /// </summary>
  private const int DAILY_REWARD_TUTORIAL_ID = 57;
  public const int GUILDS_TUTORIAL_ID = 82;
  /// <summary>
  /// The level test in CheckForDailyRewardTutorial is a strict greater-than, so with this value 5 a
  /// HighestLevel of 6 is the first that lets the tutorial-driven daily reward run.
  /// </summary>
  private const int DONT_SPAWN_DAILY_REWARD_BEFORE_LEVEL = 5;  // Required max level before the Daily Rewards pop up appears.

  /// <summary>
  /// Default bank id for the static sound helpers and for every sound this class plays.
  /// </summary>
  public const int GenericSoundBankID = 1191013482;
  public const string BUNDLE_IDENTIFIER = "com.SelnoDex.Ever";

  /// <summary>
  /// Raised by SetFullScreen with the requested mode before IsFullScreen changes, and only when the
  /// mode really changes and the screen is not locked.
  /// </summary>
  public Action<bool> OnSetFullScreen;

  /// <summary>
  /// BossTimerSeconds is reset to this value in Initialize; BossTimerDefault exposes it.
  /// </summary>
  private const float m_bossTimerDefault = 30f;
  /// <summary>
  /// Tag for every log line written here and the state machine's LoggingKey.
  /// </summary>
  private const string SUBSYSTEM = "GAME";

  /// <summary>
  /// SetUpNotifications thresholds: at least 1 finished new game, or a current level above 11, or
  /// exactly level 11 with at least 1 defeat, allow PN registration; the first two also mark the
  /// soft-sell as seen so it is skipped.
  /// </summary>
  private const int PN_START_REQUIRED_NEW_GAME_COUNT = 1;
  private const int PN_START_REQUIRED_CURRENT_LEVEL = 11;
  private const int PN_START_REQUIRED_CURRENT_DEFEAT_COUNT = 1;

  /// <summary>
  /// Passed to PromoManager.Initialize once persistence has loaded.
  /// </summary>
  private const int CROSS_PROMO_TID = 190230679;

  /// <summary>
  /// Heroes whose DebugName equals this string exactly have their ability start and complete events
  /// hooked by RegisterToListenToLumberjackSkill.
  /// </summary>
  private const string LUMBERJACK_DEBUG_NAME = "Lumberjack";

  [SerializeField]
  private float m_idleTimeThreshold = 60f;
  [SerializeField]
  private double m_suspendedPlayPauseThreshold;

  /// <summary>
  /// Assigned in Initialize only after the launcher is ready, so it is null before that; the static
  /// sound helpers and EnableAllInput return early while it is null.
  /// </summary>
  public static Game instance;

  [SerializeField]
  private Material[] m_postFXMaterials = new Material[8];
  [SerializeField]
  private Material m_postFXDownsampleMaterial;
  /// <summary>
  /// Anchor for damage numbers: CreateDamageDisplay spawns them 5 units above this point plus a
  /// random offset inside a sphere of radius 2.
  /// </summary>
  public Vector3 m_enemyPosition;
  /// <summary>
  /// Local position that SetHeroAvatar and OnGameTransition give to the active hero's visual.
  /// </summary>
  public Vector3 m_heroPosition;
  /// <summary>
  /// Index into m_abilityNodes for the pet's spot; SetPetAvatar reads the node's Position, so this
  /// must index an existing node.
  /// </summary>
  public int m_petAbilityNodeIDX;
  public Vector3 m_frontDropPosition;
  public Vector3 m_backDropPosition;
  public float m_leftHeroExclusion;
  public float m_rightHeroExclusion;
  public Vector3 m_NextEnemyRotation = new Vector3(40f, 0f, 0f);
  public float m_enemyRotationSpawnSfxScale = 0.1f;

  public GameObject poolRoot;
  public GameObject currentSkybox;
  /// <summary>
  /// Only fetched in Initialize when this object has a parent; without a parent Initialize logs an
  /// error and stops unless the inspector already set this field.
  /// </summary>
  public UIManager uiManager;
  public float m_VictoryDelay = 1f;
  public float m_rotationDelay;
  /// <summary>
  /// This delay and the five after it are replaced in InitFinal when left at zero or below, by 1,
  /// 2, 2, 1, 2 and 4 seconds in field order; m_rotationDelay and m_VictoryDelay get no such
  /// default.
  /// </summary>
  public float m_advanceDelay;
  public float m_bossAdvanceDelay;
  public float m_timeDevAdvanceDelay;
  public float m_spawnDelay;
  public float m_bossSpawnDelay;
  public float m_levelCompleteSpawnDelay;
  public string m_exponentLetter = "e";
  public NumericAbbreviator.NumericAbbreviation[] m_numericAbbreviations;
  /// <summary>
  /// InitManagers replaces this with a fresh instance, so an inspector value does not survive
  /// startup.
  /// </summary>
  public NumericAbbreviator m_numericAbbreviator;
  public bool m_enableSoundEffects = true;
  /// <summary>
  /// Slots for hero and pet visuals; GetNextAbilityNode picks a random slot holding neither, and
  /// the pet always uses the slot at m_petAbilityNodeIDX.
  /// </summary>
  public List<AbilityNode> m_abilityNodes = new List<AbilityNode>();

  public float m_EditModeHoldThreshold = 1f;
  public float m_TutorialStartRotationFactor = 3f;

  /// <summary>
  /// Created in InitProgressionObjects, so null until the INIT chain reaches that step; several
  /// handlers here test it for null and others assume it exists.
  /// </summary>
  public CombatManager Combat;
  /// <summary>
  /// The single state machine for the whole game flow; ConfigureStateMachineCR adds its states and
  /// Update advances it every frame.
  /// </summary>
  private SM m_sm = new SM();
  /// <summary>
  /// Filled by the async load callbacks started in InitProgressionObjects, which polls until this
  /// field, the seven after it and m_statsInstance are all non-null; the prize progression is a
  /// component of a pooled instance, the others are the loaded assets themselves.
  /// </summary>
  private PrizeProgression m_prizeProgressionData;
  private HeroProgressionAsset m_heroProgressionData;
  private SpiritProgressionAsset m_spiritProgressionData;
  private ZodiacProgressionAsset m_zodiacProgressionData;
  private LootTableAsset m_itemProgressionData;
  private LootTableAsset m_bossItemProgressionData;
  private GameObject m_attackEffectPrefab;
  private GameObject m_critEffectPrefab;
  private GameObject m_timerFx;
  /// <summary>
  /// Fetched in InitFinal; TickWorld updates it and the pause and resume handlers forward to it
  /// only once it is set.
  /// </summary>
  private EffectManager m_effectManager;
  /// <summary>
  /// Created once in LoadPersistenceCR when still null, so reloads keep the same instance; cleared
  /// in OnDestroy.
  /// </summary>
  private EverAnalytics m_everAnalytics;
  /// <summary>
  /// Hero whose visual is shown in combat; changed only through SetHeroAvatar and cleared on unload
  /// or one second after EndOfGame.
  /// </summary>
  private HeroInstance m_currentHero;
  private PetInstance m_currentPet;
  /// <summary>
  /// Template stats: LoadPersistenceCR clones it into GlobalStats only when no stats container
  /// exists yet.
  /// </summary>
  private StatsContainer m_statsInstance;
  /// <summary>
  /// Filled by registerAbilityFxCallback; SetAbilityFXActive calls each callback in registration
  /// order before raising OnToggleAbilityFXEvent.
  /// </summary>
  private List<ToggleAbilityFX> m_abilityFX = new List<ToggleAbilityFX>();
  /// <summary>
  /// Seconds since the last Attack, grown by TickWorld and zeroed by ResetIdleStatus; compared
  /// against m_idleTimeThreshold to enter passive play.
  /// </summary>
  private float m_idleTime;
  private float m_clickTimer;
  private bool m_isIdle;
  /// <summary>
  /// Holds the running ConfigureStateMachineCR; Initialize waits until it is null before posting
  /// INIT, and that coroutine clears it as its last statement.
  /// </summary>
  private Coroutine m_createStateMachineCR;
  /// <summary>
  /// True at startup and after a long enough background pause; it makes OnShowSuspendedPlay compute
  /// passive gold and CheckForDailyRewardTutorial route to DAILY_REWARD, and is cleared when the
  /// suspended-play popup opens or that flow closes.
  /// </summary>
  private bool m_needToCheckDailyRewardsAndPassiveGold = true;
  /// <summary>
  /// UTC time, set on pause to now plus m_suspendedPlayPauseThreshold, at or after which a resume
  /// re-arms the check; MinValue until the first pause.
  /// </summary>
  private DateTime m_deviceToRequiredToPopDailyRewardAndPassiveGold = DateTime.MinValue;
  /// <summary>
  /// Source of the item drop and double-prize rolls; crit rolls use Combat.Rand instead.
  /// </summary>
  private System.Random randPrize = new System.Random();
  /// <summary>
  /// Counter moved by EnableCritPocket and DisableCritPocket; while above zero each attack on a
  /// living enemy also rolls ItemChanceAttack.
  /// </summary>
  private short m_critPocketCount = 0;
  /// <summary>
  /// Successful non-crit attacks since the last crit; PerClickBonusChance scales the crit chance by
  /// it and a crit sets it back to zero.
  /// </summary>
  private int m_ClicksSinceLastCritical = 0;
  /// <summary>
  /// Multiplies the new-game essence reward in OnStartNewGame; starts at 1 and is set from the
  /// devourer skill bonus in TimeDevourerDefeatedEndGame, and this class never sets it back.
  /// </summary>
  private int m_essenceMultiplier = 1;
  /// <summary>
  /// Non-null while the 3-second unlock delay runs, which keeps CheckTDScreenUnlock from starting a
  /// second one.
  /// </summary>
  private Coroutine m_screenUnlockCoroutine;
  /// <summary>
  /// Set once SetUpNotifications has reached a decision, so later calls return at once.
  /// </summary>
  private bool m_notificationInitialized;
  /// <summary>
  /// True from the start of DoMarketingChecks until it finds nothing to show or
  /// OnMarketingWaitFinished fires; while true, OnMarketingStarted skips straight to
  /// MARKETING_DONE.
  /// </summary>
  private bool m_runningMarketingOffer;
  /// <summary>
  /// Lets OnShowDailyRewards run the reward check once even though the daily reward tutorial is not
  /// complete; consumed on that run.
  /// </summary>
  private bool m_dailyRewardsFromTutorial = false;
  /// <summary>
  /// Set when the tutorial-driven daily reward fires, so it fires only once until a feast hall or
  /// game transition, or AttemptMarketingPause with a reset, clears it.
  /// </summary>
  private bool m_dailyRewardLoopDetector = false;
  /// <summary>
  /// Once set, OnShowSuspendedPlayClosed stops opening the leaderboard popup for the rest of the
  /// session.
  /// </summary>
  private bool m_dailyRewardTutorialFired = false;

  /// <summary>
  /// Every modifier StackingGlobalDPSBuff adds to the DPTBoost stat list is kept here.
  /// </summary>
  private List<StatListIntModifier> m_stackingDPS = new List<StatListIntModifier>();
  private float m_bossTimerSeconds;
  /// <summary>
  /// True from InitProgressionObjects until the progress bar reaches 1; SetLoadingProgressDone only
  /// raises the target while it is true.
  /// </summary>
  private bool m_loading;
  /// <summary>
  /// Set by InitHeroTemplates when hero instance creation finishes; WaitForHeroTemplatesInit polls
  /// it.
  /// </summary>
  private bool m_heroInstancesLoaded = false;
  /// <summary>
  /// Last seen connectivity values; the change handlers compare against them so a repeated
  /// notification of the same value does nothing.
  /// </summary>
  private Connectivity.ConnectionStrength m_lastConnectivityStrength;
  private ReachabilityStatus m_lastReachabilityStatus;
  /// <summary>
  /// While true, ItemChanceKill rolls for an item even if one already spawned at the current
  /// position.
  /// </summary>
  private bool m_lumberjackSkillActive = false;

  /// <summary>
  /// Set the first time START_RUNNING runs and never cleared in this class.
  /// </summary>
  private bool m_startedRunning = false;

  /// <summary>
  /// Set by other code so WaitForMapTutorialCR holds the INIT or RESET_GAME chain until the map is
  /// shown and closed; cleared when that wait ends.
  /// </summary>
  private bool m_waitForTutorialBeforeLoadWorld = false;

  /// <summary>
  /// True from OnEnterModalPopUp until ModalPopupClosed; also cleared when persistence finishes
  /// loading.
  /// </summary>
  private bool m_modalPopupOpen = false;
  /// <summary>
  /// The guild request polling coroutine; OnDestroy stops it.
  /// </summary>
  private Coroutine m_pendingRequestsCR = null;

  private RecurringWebRequest m_recurringMailCheck = null;

  /// <summary>
  /// Soft-sell popup component while its EnablePNs event is hooked to RegisterPN; RegisterPN
  /// unhooks and clears it.
  /// </summary>
  private PNSoftSellPopup m_popUpScript;

  /// <summary>
  /// Update steps the progress bar only while true; set in InitProgressionObjects and cleared when
  /// LoadProgress reaches 1.
  /// </summary>
  private bool DoTickLoadingProgress { get; set; }
  /// <summary>
  /// Set only through SetGameCamera; the camera helpers return defaults while it is null.
  /// </summary>
  private Camera GameCamera { get; set; }
  /// <summary>
  /// Time.time of the last Attack; Update compares it with ActiveClickingTimeOut to switch the
  /// active-clicking multiplier.
  /// </summary>
  private float LastClickTime { get; set; }

  public float BossTimerDefault {
    get { return m_bossTimerDefault; }
  }
  public float BossTimerSeconds {
    get { return m_bossTimerSeconds; }
    set { m_bossTimerSeconds = value; }
  }
  public float IdleTimeReset { get; set; }
  public LootTableAsset ItemProgression {
    get { return m_itemProgressionData; }
  }
  public ZodiacProgressionAsset ZodiacProgression {
    get { return m_zodiacProgressionData; }
  }
  public SpiritProgressionAsset SpiritProgression {
    get { return m_spiritProgressionData; }
  }
  public PrizeProgression PrizeProgression {
    get { return m_prizeProgressionData; }
  }
  public LootTableAsset BossItemProgression {
    get { return m_bossItemProgressionData; }
  }
  public HeroProgressionAsset HeroProgressionData {
    get { return m_heroProgressionData; }
  }

  public GameObject AttackEffect {
    get { return m_attackEffectPrefab; }
  }
  public GameObject CritEffect {
    get { return m_critEffectPrefab; }
  }
  public bool ShowPrefabName { get; set; }
  /// <summary>
  /// Seconds after the last click during which Update keeps DPTActiveClickingBonusMultiplier at 1;
  /// with the default 0 the multiplier is 1 only while Time.time still equals the click time.
  /// </summary>
  public float ActiveClickingTimeOut { get; set; }
  public bool IsIdle {
    get { return m_isIdle; }
  }
  public Vector3 CameraPosition { get; set; }
  public Quaternion CameraRotation { get; set; }
  public bool LeaderboardSuspendedPlay { get; set; }
  public bool IsFullScreen { get; private set; }
  public bool IsScreenAnimating { get; private set;  }
  /// <summary>
  /// While true SetFullScreen ignores every request; set by CheckTDScreenLock and cleared 3 seconds
  /// after CheckTDScreenUnlock starts its delay.
  /// </summary>
  public bool IsScreenLocked { get; private set; }
  /// <summary>
  /// Displayed progress, stepped toward LoadingTarget by TickLoadingProgress each frame; it never
  /// moves down.
  /// </summary>
  public float LoadProgress { get; private set; }
  /// <summary>
  /// Raised in stages by the startup steps, 0.01 up to 0.85, and to 1 by SetLoadingProgressDone.
  /// </summary>
  public float LoadingTarget { get; set; }
  public Transform Trans { get; private set; }
  /// <summary>
  /// Fractional play seconds not yet added to the time-played stats; UpdatePlayTime moves whole
  /// seconds out and keeps the remainder here.
  /// </summary>
  public float UnrecordedPlaySeconds { get; set; }
  public float FreezeTimer { get; set; }
  public bool TreantAbilityIsActive { get; set; }
  /// <summary>
  /// Null both before Combat exists and while Combat has no fight.
  /// </summary>
  public FightData CurrentFight {
    get { return Combat == null ? null : Combat.CurrentFight; }
  }
  public Animator GameCameraAnimator { get; protected set; }

  public Camera UICamera { get; protected set; }
  public HeroInstance CurrentHero {
    get { return m_currentHero; }
  }
  public PetInstance CurrentPet {
    get { return m_currentPet; }
  }

  public Action<PetInstance> OnActivePetChanged;

  public bool HeroWalkingForwards { get; private set; }
  public bool HeroWalkingBackwards { get; private set; }
  /// <summary>
  /// Seconds the boss timer stays paused after a pausing tutorial ends during a boss fight;
  /// TickWorld counts it down and resumes the timer once it reaches zero.
  /// </summary>
  public float TutorialGracePeriodTimer { get; set; }

  public int EnemySpinAbilityCount { get; set; }
  public Action TriggerAttackModifiersEvent { get; set; }
  public Action<bool> OnToggleAbilityFXEvent { get; set; }
  public TickWorldDelegate OnTickWorldEvent { get; set; }
  public int JackpotCount { get; private set; }
  /// <summary>
  /// Listeners add their share to a value passed by ref; QueryCooldownModifiers starts it at 0 and
  /// QueryEffectModifiers at 1.
  /// </summary>
  public OnQueryCooldownModifiers OnQueryCooldownModifiersEvent { get; set; }
  public OnQueryEffectModifiers OnQueryEffectModifiersEvent { get; set; }
  public HeroAbilityTemplate.HeroAbilityEvent OnHeroAbilityPreStartEvent { get; set; }
  public HeroAbilityTemplate.HeroAbilityEvent OnHeroAbilityStartedEvent { get; set; }
  public HeroAbilityTemplate.HeroAbilityEvent OnHeroAbilityStoppedEvent { get; set; }
  public Action OnActivePlayStartedEvent { get; set; }
  public Action OnPassivePlayStartedEvent { get; set; }
  public Action OnClickEvent { get; set; }
  public Action<HeroInstance> OnAvatarSet { get; set; }
  public PlaylistController PLController { get; private set; }
  public SM StateMachine {
    get { return m_sm; }
  }

  public Action<bool> OnFullScreenAnimFinished { get; set; }

  public Material[] PostFXMaterials {
    get { return m_postFXMaterials; }
  }

  public Material PostFXDownsampleMaterial {
    get { return m_postFXDownsampleMaterial; }
  }

  public bool IsInTapjoyAd { get; set; }

  public bool StartedRunning {
    get { return m_startedRunning; }
  }

  public bool WaitForTutorialBeforeLoadWorld {
    get { return m_waitForTutorialBeforeLoadWorld; }
    set { m_waitForTutorialBeforeLoadWorld = value; }
  }

  public bool ModalPopupOpen {
    get { return m_modalPopupOpen; }
  }

  /// <summary>
  /// Closes the generic state machine over this class's Events and Keys so the type can be named on
  /// its own.
  /// </summary>
  public class SM : StateMachine<Events, Keys> { }

  /// <summary>
  /// Chooses the prefab and fallback lifetime in CreateDamageDisplay.
  /// </summary>
  public enum DamageDisplayType {
    DPS,
    ClickDamage,
    ClickDamageCrit,
    PetDamage,
  }

  #region Events and Delegates
  public delegate void BoostDelegate(BoostAsset a_boost);
  public event BoostDelegate OnBoostUsedEvent;
  public event BoostDelegate OnBoostEffectEndedEvent;
  /// <summary>
  /// Each handler receives the same accumulator by ref, so it sees the total left by earlier
  /// handlers; the remaining arguments are passed through unchanged from the query call.
  /// </summary>
  public delegate void OnQueryCooldownModifiers(ref float a_modifierAccumulation, Transform a_consumeTarget, bool a_consume);
  public delegate void OnQueryEffectModifiers(ref float a_modifierAccumulation, bool a_consume);
  public delegate void TickWorldDelegate(float a_deltaSeconds);
  public delegate void ToggleAbilityFX(bool a_active);
  #endregion

  #region Callbacks and Event Handlers
  /// <summary>
  /// Records the click time that Update uses for the active-clicking multiplier.
  /// </summary>
  private void OnLastClickTimeUpdate() {
    LastClickTime = Time.time;
  }

  private void OnTriggerAttackModifiers() {
    if (TriggerAttackModifiersEvent != null) {
      TriggerAttackModifiersEvent();
    }
  }

  /// <summary>
  /// Returns the sum left by every listener in subscription order, or 0 when there are none.
  /// </summary>
  public float QueryCooldownModifiers(Transform a_consumeTarget, bool a_consume) {
    float accumulation = 0f;
    if (OnQueryCooldownModifiersEvent != null) {
      OnQueryCooldownModifiersEvent(ref accumulation, a_consumeTarget, a_consume);
    }
    return accumulation;
  }
  /// <summary>
  /// Starts at 1 so that with no listeners the result is a neutral factor; each listener updates
  /// the same ref value in turn.
  /// </summary>
  public float QueryEffectModifiers(bool a_consume = false) {
    float accumulation = 1f;
    if (OnQueryEffectModifiersEvent != null) {
      OnQueryEffectModifiersEvent(ref accumulation, a_consume);
    }
    return accumulation;
  }
  public void OnHeroAbilityPreStart(HeroAbilityTemplate a_abiltiyTemplate) {
    if (OnHeroAbilityPreStartEvent != null) {
      OnHeroAbilityPreStartEvent(a_abiltiyTemplate);
    }
  }
  public void OnHeroAbilityStarted(HeroAbilityTemplate a_abilityTemplate) {
    if (OnHeroAbilityStartedEvent != null) {
      OnHeroAbilityStartedEvent(a_abilityTemplate);
    }
  }
  public void OnHeroAbilityStopped(HeroAbilityTemplate a_abilityTemplate) {
    if (OnHeroAbilityStoppedEvent != null) {
      OnHeroAbilityStoppedEvent(a_abilityTemplate);
    }
  }

  /// <summary>
  /// Registered for EVENT_ON_BEGIN_ACTIVE_PLAY and also called once directly at the end of
  /// Initialize; the participant and event arguments are ignored.
  /// </summary>
  public void OnActivePlayStarted(EventParticipant a_participant, ClickerEvents a_event) {
    if (OnActivePlayStartedEvent != null) {
      OnActivePlayStartedEvent();
    }
  }
  public void OnPassivePlayStarted(EventParticipant a_participant, ClickerEvents a_event) {
    if (OnPassivePlayStartedEvent != null) {
      OnPassivePlayStartedEvent();
    }
  }
  /// <summary>
  /// Registered for both normal and critical hit events, so OnClickEvent fires once per hit of
  /// either kind.
  /// </summary>
  public void OnClick(EventParticipant a_participant, ClickerEvents a_event) {
    if (OnClickEvent != null) {
      OnClickEvent();
    }
  }

  public void SummonTimeDevourer() {
    Combat.SummonTD();
  }

  /// <summary>
  /// During INIT the machine has a SHUTTING_DOWN transition, so the event is posted and loading is
  /// diverted through OnShutdown; no other state built here has that transition, so the machine is
  /// marked done and each subsystem is stopped directly, each one guarded in case it does not
  /// exist.
  /// </summary>
  public void ShutdownPause() {

    if (m_sm.IsInState(Keys.INIT)) {
      m_sm.Post(Events.SHUTTING_DOWN);
    }
    else {
      // After SetDone, CheckForBackButton stops sending back-button events because it tests for
      // SMStatus.DONE.
      m_sm.SetDone();

      if (Combat != null) {
        Combat.StopStateMachine();
      }
      if (GameClient.HasInstance && GameClient.Instance.PlanetController != null) {
        if (GameClient.Instance.PlanetController.TimeDevourerWorldLoaded) {
          GameClient.Instance.PlanetController.Cleanup();
        }
      }
      if (EverStoreManager.HasInstance) {
        EverStoreManager.Instance().Stop();
      }

      if (Instruction.TutorialManager.HasInstance) {
        EverClickerTutorialManager.Instance.Cleanup();
        EverClickerTutorialManager.Instance.ClearActiveTutorials();
      }
      LoadingScreen.Kill();
    }
  }

  /// <summary>
  /// Returns Post's result for HERO_AWAKENED; of the states built here only RUNNING and TUTORIAL
  /// list that event.
  /// </summary>
  public bool HeroAwakenPause() {
    if (m_sm.Post(Events.HERO_AWAKENED)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Both awakened states map SUCCESS back to where they came from, RUNNING or TUTORIAL, so the
  /// event is only posted from one of them.
  /// </summary>
  public void HeroAwakenUnpause() {
    if (m_sm.IsInState(Keys.HERO_AWAKENED) || m_sm.IsInState(Keys.HERO_AWAKENED_TUTORIAL)) {
      m_sm.Post(Events.SUCCESS);
    }
  }

  /// <summary>
  /// Entry action of NON_MODAL_POPUP: combat keeps running under a non-modal popup,
  /// OnExitNonModalPopUp pauses it on leaving, and OnRunning resumes it again when RUNNING is
  /// entered.
  /// </summary>
  private void OnEnterNonModalPopUp() {
    Combat.Resume();
    GameScreen.Instance.CloseLevelCompleteBanner();
  }

  private void OnExitNonModalPopUp() {
    Combat.Pause();
  }

  /// <summary>
  /// Entry action of STORE_PURCHASE_END: returns to the feast hall when its screen still exists and
  /// to MODAL_POPUP otherwise, so the NON_MODAL_POPUP transition is never chosen here.
  /// </summary>
  private void OnEndPurchase() {
    if (FeastHallScreen.Instance != null) {
      m_sm.Post(Events.FEAST_HALL);
    }
    else {
      m_sm.Post(Events.MODAL_POPUP);
    }
  }

  /// <summary>
  /// Entry action of MODAL_POPUP: returns pooled objects, flags the popup and notifies listeners;
  /// while a time gate is active it posts MODAL_POPUP_SUCCESS at once, so the state is left
  /// immediately for MARKETING.
  /// </summary>
  private void OnEnterModalPopUp() {
    if (GameClient.HasInstance && GameClient.Instance.PoolManager != null) {
      GameClient.Instance.PoolManager.ReapPool();
    }
    m_modalPopupOpen = true;
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP);

    if (Combat.TimeGateActive) {
      m_sm.Post(Events.MODAL_POPUP_SUCCESS);
    }
  }

  /// <summary>
  /// Ignored while the guild menu is open unless a_forceUnpause is set; otherwise
  /// MODAL_POPUP_SUCCESS moves MODAL_POPUP on to MARKETING, listeners hear the exit and the modal
  /// flag is cleared.
  /// </summary>
  public void ModalPopupClosed(bool a_forceUnpause = false) {

    if(!a_forceUnpause && GuildMenuUI.Instance != null) {
      return;
    }

    StateMachine.Post(Events.MODAL_POPUP_SUCCESS);
    if (GameClient.HasInstance) {
      GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP);
    }
    m_modalPopupOpen = false;
  }

  /// <summary>
  /// Runs on both transitions out of MODAL_POPUP and as the exit action of MODAL_RESUME.
  /// </summary>
  private void OnExitModalPopUp() {
    if (GameClient.HasInstance && GameClient.Instance.PoolManager != null) {
      GameClient.Instance.PoolManager.ReapPool();
    }
  }

  private void CloseModalPopUp() {
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_CLOSE_MODAL_POPUP);
  }

  /// <summary>
  /// Tells the passive simulator about a pause first, then returns without further work while a
  /// marketing video plays. A pause stamps the earliest UTC time at which a resume re-arms the
  /// daily reward and passive gold check; a resume compares the current time against it.
  /// </summary>
  public IEnumerator OnApplicationPause(bool a_paused) {
    if (a_paused && Singleton<PassiveSimulator>.HasInstance) {
      Singleton<PassiveSimulator>.Instance().GamePaused();
    }

    if(MarketingManager.Instance.WatchingVideo){
      yield break;
    }

    Logger.LogStatus(SUBSYSTEM, string.Format("Pausing {0}, current memory: {1}", a_paused, MemoryDisplay.ToString(MemoryDisplay.ResidentInUse, MemoryDisplay.VirtualInUse)));
    if (a_paused) {
      m_deviceToRequiredToPopDailyRewardAndPassiveGold = DateTime.UtcNow;
      m_deviceToRequiredToPopDailyRewardAndPassiveGold = m_deviceToRequiredToPopDailyRewardAndPassiveGold.AddSeconds(m_suspendedPlayPauseThreshold);
    }
    else {
      DateTime utcNow = DateTime.UtcNow;
      if (m_deviceToRequiredToPopDailyRewardAndPassiveGold <= utcNow) {
        m_needToCheckDailyRewardsAndPassiveGold = true;
      }
    }
    // Only RUNNING is moved to PAUSED from here, and a resume only posts RESUME from PAUSED; the
    // frame waited before posting RESUME lets the system process the return first.
    if (a_paused && m_sm.IsInState(Keys.RUNNING)) {
      m_sm.Post(Events.PAUSE);
    }
    else if (!a_paused && m_sm.IsInState(Keys.PAUSED)) {

      //making sure the system has had a frame to process the resume
      yield return null;

      //kick off the event that clears loading state and starts the core loop
      m_sm.Post(Events.RESUME);
	}
  }

  /// <summary>
  /// Entry action of PAUSED, NON_MODAL_PAUSE and MODAL_PAUSE: notifies suspend, pauses the combat
  /// timer and effects, and closes social, settings, store and daily reward UI.
  /// </summary>
  private void OnPaused() {
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_SUSPEND);
    if (Combat != null && Combat.Timer != null) {
      Combat.Timer.OnApplicationPause(true);
    }
    if (m_effectManager != null) {
      m_effectManager.OnApplicationPause(true);
    }
    GameScreen.Instance.CloseSocial();
    GameScreen.Instance.EndSocial();
    SettingsPopupControl.Destroy(true);
    StoreScreen.Destroy(false);
    Singleton<DailyRewardManager>.Instance().ClosePopUp();
  }

  /// <summary>
  /// Exit action of PAUSED, run when RESUME moves the machine to MARKETING, and entry action of
  /// NON_MODAL_RESUME and MODAL_RESUME; undoes the timer and effect pauses and notifies both resume
  /// events.
  /// </summary>
  private void OnResumed() {

    Logger.LogStatus(SUBSYSTEM, "OnResumed - started");
    if (Combat != null && Combat.Timer != null) {
      Combat.Timer.OnApplicationPause(false);
    }
    if (m_effectManager != null) {
      m_effectManager.OnApplicationPause(false);
    }
    // alert listeners
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_RESUME);
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_GAME_RESUME);
    Logger.LogStatus(SUBSYSTEM, "OnResumed - completed");
  }

  /// <summary>
  /// Removes the event manager, tutorial, hero ability and connectivity subscriptions and stops the
  /// guild request polling; the event manager part is skipped when no GameClient exists.
  /// </summary>
  private void OnDestroy() {
    if (GameClient.HasInstance && GameClient.Instance.ClientEventManager) {
      GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, OnFeastHallTransition);
      GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, OnGameTransition);
      GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, ItemBannerManager.Instance.OnGameScreenTransition);
      GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, ItemBannerManager.Instance.OnFeastHallScreenTransition);
      GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ACHIEVEMENT_AWARD, AchievementNotification.OnAchievementAward);
      GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BOOST_USED, BoostUsedHandler);
    }
    if (Instruction.TutorialManager.HasInstance) {
      EverClickerTutorialManager.Instance.OnTutorialCompleted -= OnTutorialEnded;
    }
    RegisterToListenToLumberjackSkill(false);
    Connectivity.OnConnectionStrengthChanged -= OnConnectionStrengthChanged;
    Reachability.StatusChanged -= OnReachabilityStatusChanged;

    m_everAnalytics = null;

    if(m_pendingRequestsCR != null) {
      StopCoroutine(m_pendingRequestsCR);
    }
  }
  #endregion

  #region Core Loop
  private void Start() {
    StartCoroutine(Initialize());
  }

  /// <summary>
  /// Startup sequence; every early yield break logs an error and returns before INIT is posted, so
  /// the machine stays at START. The stopwatches only feed timing log lines.
  /// </summary>
  private IEnumerator Initialize() {

    Trans = transform;

    // Started first so that the state setup, spread over several frames, overlaps the launcher
    // wait; the loop further down waits for it to end.
    m_createStateMachineCR = StartCoroutine(ConfigureStateMachineCR());

    Stopwatch opStopWatch = Stopwatch.StartNew();

    if (!Launcher.IsInitialized) {
      Launcher.Initialize();
    }
    while (!Launcher.IsInitialized) {
      yield return null;
    }
    opStopWatch.Stop();
    Logger.LogStatus(SUBSYSTEM, "launcher initializtion took " + opStopWatch.ElapsedMilliseconds);
    opStopWatch = Stopwatch.StartNew();

    // Caps rendering at 30 frames per second for the whole app.
    Application.targetFrameRate = 30;

    // Published here, after the launcher is ready; code that runs earlier sees Game.instance as
    // null.
    instance = this;
    BossTimerSeconds = BossTimerDefault;

    if (!GameClient.Instance) {
      Logger.LogError(SUBSYSTEM, "Game Client is not initialized!");
      yield break;
    }

    if (!GameClient.Instance.ClientConstants) {
      Logger.LogError(SUBSYSTEM, "Client Constants failed to initialize");
      yield break;
    }

    opStopWatch.Stop();
    Logger.LogStatus(SUBSYSTEM, "resolution set took " + opStopWatch.ElapsedMilliseconds);
    opStopWatch = Stopwatch.StartNew();

    if (Trans.parent) {
      uiManager = GetComponent<UIManager>();
    }

    if (!uiManager) {
      Logger.LogError(SUBSYSTEM, "Failed to find UI Manager");
      yield break;
    }
    opStopWatch.Stop();
    Logger.LogStatus(SUBSYSTEM, "uimanager finding took " + opStopWatch.ElapsedMilliseconds);
    opStopWatch = Stopwatch.StartNew();

    //try to bind camera
    if (InitializeUICamera() == false) {
      Logger.LogError(SUBSYSTEM, "Unable to initialize UICamera");
      yield break;
    }
    opStopWatch.Stop();
    Logger.LogStatus(SUBSYSTEM, "InitializeUICamera took " + opStopWatch.ElapsedMilliseconds);
    opStopWatch = Stopwatch.StartNew();

    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnActivePlayStarted);
    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnPassivePlayStarted);
    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, ItemBannerManager.Instance.OnGameScreenTransition);
    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, ItemBannerManager.Instance.OnFeastHallScreenTransition);
    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ACHIEVEMENT_AWARD, AchievementNotification.OnAchievementAward);
    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HIT, OnClick);
    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CRITICAL_HIT, OnClick);
    EverClickerTutorialManager.Instance.OnTutorialCompleted += OnTutorialEnded;

    opStopWatch.Stop();
    opStopWatch = Stopwatch.StartNew();

    // Posting INIT before ConfigureStateMachineCR finishes could reach states that have not been
    // added yet.
    while (m_createStateMachineCR != null) {
      yield return null;
    }

    opStopWatch.Stop();
    Logger.LogStatus(SUBSYSTEM, "registering for events 2.5 took " + opStopWatch.ElapsedMilliseconds);
    opStopWatch = Stopwatch.StartNew();

    m_sm.Post(Events.INIT);

    // connection status stuff
    Connectivity.OnConnectionStrengthChanged += OnConnectionStrengthChanged;
    Reachability.StatusChanged += OnReachabilityStatusChanged;
    // Seeded with the current values so the handlers only react to later changes.
    m_lastConnectivityStrength = Singleton<Connectivity>.Instance().Strength;
    m_lastReachabilityStatus = Reachability.CurrentStatus;
    ConnectivityPopup.SetOffset(-100);

    opStopWatch.Stop();
    Logger.LogStatus(SUBSYSTEM, "registering for events 3 took " + opStopWatch.ElapsedMilliseconds);

    // m_isIdle starts false and only TickWorld sets it, which cannot have run yet, so this
    // normally raises OnActivePlayStartedEvent.
    if (IsIdle) {
      OnPassivePlayStarted(new EventParticipant(), ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY);
    }
    else {
      OnActivePlayStarted(new EventParticipant(), ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY);
    }
  }

  /// <summary>
  /// Not reachable and the two Limited statuses count as a lost connection, any other status as
  /// restored; only an actual change of status acts, so repeats are ignored.
  /// </summary>
  private void OnReachabilityStatusChanged(ReachabilityStatus a_status) {
    Logger.LogStatus(SUBSYSTEM, "OnReachabilityStatusChanged - " + a_status + " current = " + m_lastReachabilityStatus);
    if (m_lastReachabilityStatus != a_status) {
      m_lastReachabilityStatus = a_status;
      if (m_lastReachabilityStatus == ReachabilityStatus.Not_Reachable ||
          m_lastReachabilityStatus == ReachabilityStatus.WiFi_Limited ||
          m_lastReachabilityStatus == ReachabilityStatus.Mobile_Limited) {
        OnConnectionLost();
      }
      else {
        OnConnectionRestored();
      }
    }
  }

  /// <summary>
  /// This only toggles the weak-signal indicator, and only while the game screen exists. A Strong
  /// connection leaves the indicator unchanged.
  /// </summary>
  private void OnConnectionStrengthChanged(Connectivity.ConnectionStrength a_connectionStrength) {
    Logger.LogStatus(SUBSYSTEM, "OnConnectionStrengthChanged - " + a_connectionStrength + " current = " + m_lastConnectivityStrength);
    if (m_lastConnectivityStrength != a_connectionStrength) {
      m_lastConnectivityStrength = a_connectionStrength;
      if (GameScreen.Instance != null) {
        if (m_lastConnectivityStrength == Connectivity.ConnectionStrength.None) {
          GameScreen.Instance.EnableWeakSignalIndicator(false);
        }
        else if (m_lastConnectivityStrength >= Connectivity.ConnectionStrength.Weak) {
          GameScreen.Instance.EnableWeakSignalIndicator(true);
        }
      }
    }
  }

  /// <summary>
  /// The popup is shown in any state; only RUNNING, NON_MODAL_POPUP and FEAST_HALL have
  /// CONNECTION_LOST transitions, each into a state that waits for CONNECTION_RESTORED.
  /// </summary>
  private void OnConnectionLost() {
    Logger.LogStatus(SUBSYSTEM, "OnConnectionLost");
    m_sm.Post(Events.CONNECTION_LOST);
    ConnectivityPopup.Show();
  }

  /// <summary>
  /// Each CONNECTION_LOST_* state returns to the state it came from on this event.
  /// </summary>
  private void OnConnectionRestored() {
    Logger.LogStatus(SUBSYSTEM, "OnConnectionRestored");
    m_sm.Post(Events.CONNECTION_RESTORED);
    ConnectivityPopup.Hide();
  }

  /// <summary>
  /// INIT chain step; it raises nothing itself and posts SUCCESS so the chain moves on to
  /// OnLoadPersist.
  /// </summary>
  private void SetApplicationBackgroundLoad() {
    // Lower the background loading priority so that the main thread
    // gets more time in the scheduler for its core loading needs.
    Application.backgroundLoadingPriority = ThreadPriority.Normal;

    m_sm.Post(Events.SUCCESS);
  }

  /// <summary>
  /// Takes the first camera named exactly UICamera from Camera.allCameras, which lists only enabled
  /// cameras; returns false when none matches, and Initialize then stops.
  /// </summary>
  private bool InitializeUICamera() {
    UICamera = null;

    Camera[] cams = Camera.allCameras;
    foreach (Camera cam in cams) {
      if (cam != null && cam.name == "UICamera") {
        UICamera = cam;
        break;
      }
    }

    return UICamera != null;
  }

  /// <summary>
  /// Hooked to the planet's world-loaded event: locks out fullscreen on a time devourer position
  /// before telling the game screen the level is ready.
  /// </summary>
  private void OnWorldLoaded() {
    CheckTDScreenLock();
    if (GameScreen.Instance != null) {
      GameScreen.Instance.OnLevelReady();
    }
  }

  private void OnEarlyTDSummon() {
    CheckTDScreenLock(true);
  }

  #region Walking  
  /// <summary>
  /// Combat's forward rotation start; the hero and pet walk at the planet's HeroSpeedScaler.
  /// </summary>
  private void OnRotateForwardStart() {
    CheckTDScreenLock();
    StartWalkingAnim();
  }

  /// <summary>
  /// Does nothing without an active hero visual, leaving HeroWalkingForwards unchanged; the pet
  /// only animates when its own visual is active. The flag lets SetHeroAvatar restart the walk on a
  /// newly created visual.
  /// </summary>
  private void StartWalkingAnim() {
    if (m_currentHero == null || !m_currentHero.HeroVisualActive) {
      return;
    }
    m_currentHero.VisualInstance.PlayWalkAnimation(true, true, Combat.Planet.HeroSpeedScaler);
    if (m_currentPet != null && m_currentPet.PetVisualActive) {
      m_currentPet.VisualInstance.PlayWalkAnimation(true, true, Combat.Planet.HeroSpeedScaler);
    }
    HeroWalkingForwards = true;
  }

  /// <summary>
  /// Stops at animation speed 1, while StopBackwardsAnim passes the planet scaler.
  /// </summary>
  private void StopWalkingAnim() {
    if (m_currentHero == null || !m_currentHero.HeroVisualActive) {
      return;
    }
    m_currentHero.VisualInstance.PlayWalkAnimation(false, true, 1f);
    if (m_currentPet != null && m_currentPet.PetVisualActive) {
      m_currentPet.VisualInstance.PlayWalkAnimation(false, true, 1f);
    }
    HeroWalkingForwards = false;
  }

  private void StartBackwardsAnim() {
    if (m_currentHero == null || !m_currentHero.HeroVisualActive) {
      return;
    }
    m_currentHero.VisualInstance.PlayWalkAnimation(true, false, Combat.Planet.HeroSpeedScaler);
    if (m_currentPet != null && m_currentPet.PetVisualActive) {
      m_currentPet.VisualInstance.PlayWalkAnimation(true, false, Combat.Planet.HeroSpeedScaler);
    }
    HeroWalkingBackwards = true;
  }

  private void StopBackwardsAnim() {
    if (m_currentHero == null || !m_currentHero.HeroVisualActive) {
      return;
    }
    m_currentHero.VisualInstance.PlayWalkAnimation(false, false, Combat.Planet.HeroSpeedScaler);
    if (m_currentPet != null && m_currentPet.PetVisualActive) {
      m_currentPet.VisualInstance.PlayWalkAnimation(false, false, Combat.Planet.HeroSpeedScaler);
    }
    HeroWalkingBackwards = false;
  }
  #endregion

  /// <summary>
  /// Posts the type-specific tutorial trigger plus the generic encounter trigger for each flag set,
  /// and the generic one again for any non-boss, so a non-boss golden enemy sends the generic
  /// trigger twice.
  /// </summary>
  private void OnEnemySet() {
    CheckTDScreenUnlock();
    FightData fightData = Combat.CurrentFight;
    if (fightData.Golden) {
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_GOLDEN_MONSTER);
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_ENEMY);
    }
    if (fightData.Silver) {
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_SILVER_MONSTER);
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_ENEMY);
    }
    if (fightData.Timescar) {
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_TIME_SCAR);
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_ENEMY);
    }
    if (fightData.TimeDevourer) {
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_TIME_DEVOURER);
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_ENEMY);
    }
    
    if (!fightData.Boss) {
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_ENEMY);
    }

    GameScreen.Instance.HealthBar.SetEnemyName(fightData.Visual.CurrentName);
  }

  /// <summary>
  /// Re-applies max health and gold from GlobalStats by category, checked in the order golden, time
  /// gate, boss, normal, so a golden boss gets the golden values.
  /// </summary>
  private void OnEnemyModified() {
    if (Combat != null && Combat.CurrentFight != null) {
      FightData fightData = Combat.CurrentFight;
      if (fightData.Sim != null) {
        if (fightData.Golden) {
          fightData.Sim.SetHealth((BigInteger)GlobalStats.GoldenEnemyHealthMax);
          fightData.Sim.SetGold((BigInteger)GlobalStats.GoldenEnemyGoldDropAmount);
        }
        else if (fightData.Type == FightData.TypeEnum.TIME_GATE) {
          fightData.Sim.SetHealth((BigInteger)GlobalStats.TimeGateEnemyHealthMax);
          fightData.Sim.SetGold((BigInteger)GlobalStats.TimeGateEnemyGoldDropAmount);
        }
        else if (fightData.Boss) {
          fightData.Sim.SetHealth((BigInteger)GlobalStats.BossHealthMax);
          fightData.Sim.SetGold((BigInteger)GlobalStats.BossGoldDropAmount);
        } else {
          fightData.Sim.SetHealth((BigInteger)GlobalStats.EnemyHealthMax);
          fightData.Sim.SetGold((BigInteger)GlobalStats.GoldDropAmount);
        }
      }
      if (fightData.Visual != null && GameScreen.Instance != null && GameScreen.Instance.HealthBar != null) {
        GameScreen.Instance.HealthBar.SetEnemyName(fightData.Visual.CurrentName);
      }
    }
  }

  private void OnBeginBossFight() {
    CheckTDScreenUnlock();
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BEGIN_BOSS_BATTLE);
  }

  /// <summary>
  /// Transition buttons show only after a non-main boss. The rate-my-app re-ask needs a previous
  /// ask, no yes answer, active play, a non-devourer level and at least RateMyAppReAskDelayHR hours
  /// since the last ask; with a delay of 48 and the last ask 50 hours ago, it shows.
  /// </summary>
  private void OnWinBossFight() {
    if (Combat != null && !Combat.CurrentFight.MainBoss) {
      GameScreen.Instance.ShowGameTransitionButtons(true);
    }
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BOSS_BATTLE_VICTORY);
    GameScreen.Instance.HealthBar.ClearEnemyName();

    if (GlobalStats.RateMyAppCount > 0 && GlobalStats.RateMyAppYesCount == 0 && !m_isIdle && !CombatHelpers.IsTimeDevourerLevel(GlobalStats.CurrentLevel.Value)) {
      // DisplayRateMyAppPopUp stores this with ToBinary, so FromBinary restores the UTC time.
      DateTime lastAskTime = DateTime.FromBinary(GlobalStats.RateMyAppLastAskTime.Value);
      TimeSpan timeElapsed = (DateTime.UtcNow - lastAskTime);
      TimeSpan timeToAskAgainDelay = new TimeSpan((int)GlobalStats.RateMyAppReAskDelayHR.Value, 0, 0);
      if (timeElapsed >= timeToAskAgainDelay) {
        DisplayRateMyAppPopUp();
      }
    }

    CheckFacebookReminder();
  }

  /// <summary>
  /// SetUpNotifications is retried on each win because a level threshold may now be met. Before the
  /// first ask the popup shows when HighestLevel equals the trigger level exactly; once past it the
  /// trigger moves up by the base each win, e.g. trigger 20, base 10 and highest 23 move it to 30.
  /// </summary>
  private void OnWinNormalFight() {

    SetUpNotifications();

    GameScreen.Instance.HealthBar.ClearEnemyName();

    if (GlobalStats.RateMyAppCount == 0) {
      if (GlobalStats.HighestLevel.Value == GlobalStats.RateMyAppTriggerLevel.Value) {
        DisplayRateMyAppPopUp();
      }
      else if (GlobalStats.HighestLevel.Value > GlobalStats.RateMyAppTriggerLevel.Value) {
        GlobalStats.RateMyAppTriggerLevel.Set(GlobalStats.RateMyAppTriggerLevel.Value + GlobalStats.RateMyAppTriggerLevelBase.Value);
      }
    }

    CheckFacebookReminder();
  }

  /// <summary>
  /// Counting the ask here moves later checks from OnWinNormalFight's first-ask path to
  /// OnWinBossFight's re-ask path.
  /// </summary>
  private void DisplayRateMyAppPopUp() {
    GlobalStats.RateMyAppCount.Add(1);
    GlobalStats.RateMyAppLastAskTime.Set(DateTime.UtcNow.ToBinary());
    RateUsPopUp.Create(uiManager.Canvas.transform);
  }

  private void OnLoseBossFight() {
    GameScreen.Instance.ShowGameTransitionButtons(true);
    GameScreen.Instance.HealthBar.ClearEnemyName();
  }

  /// <summary>
  /// Raises the marketing manager's interstitial-disabled count for the length of the gate, lowered
  /// again in OnTimeGateFinished, and removes active prizes.
  /// </summary>
  private void OnTimeGateStart() {
    if (Combat == null || Combat.TimeGates == null || Combat.TimeGates.TimeGate == null) {
      return;
    }

    MarketingManager.Instance.IncrementInstitalsDisabledCount();
    GameScreen.Instance.ToggleTimeGateElements(true);
    m_prizeProgressionData.KillPrizes();
  }

  private void OnTimeGateFightStart() {
    if (Combat == null || !Combat.TimeGateActive) {
      return;
    }
  }

  private void OnTimeGateFightWin() {
    GameScreen.Instance.HealthBar.ClearEnemyName();
  }

  /// <summary>
  /// The count is lowered only while AreInstitialsDisabled reports true. A null gate logs an error
  /// and skips the session upload.
  /// </summary>
  private void OnTimeGateFinished(TimeGateInstance a_timeGate) {
    if (MarketingManager.Instance.AreInstitialsDisabled) {
      MarketingManager.Instance.DecrementInstitalsDisabledCount();
    }
    GameScreen.Instance.ToggleTimeGateElements(false);
    if (a_timeGate == null) {
      Logger.LogError(SUBSYSTEM, "OnTimeGateFinished - TimeGate is null! Cannot send session");
      return;
    }
    SendTimeGateSession(a_timeGate);
  }

  /// <summary>
  /// When the send is refused and no request is already in flight, the player is asked whether to
  /// retry; Yes schedules this same method one second later, so each retry repeats the same check,
  /// and No does nothing further.
  /// </summary>
  private void SendTimeGateSession(TimeGateInstance a_timeGate) {

    if (!a_timeGate.SendTimeGateSession(SendTimeGateSessionResponseCallback)) {

      if (a_timeGate.RequestingSendSession) {
        return;
      }

      Action sendTimegateSessionRetry = () => {
        GameUtils.AddTimerWithArgument<TimeGateInstance>(SendTimeGateSession, "SendTimeGateSession", a_timeGate, 1.0f, false);
      };

      GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.SendSessionFailedRetryText.Text, GenericPopupControl.ButtonType.YES_NO,
                                        sendTimegateSessionRetry, null, true);
    }
  }

  /// <summary>
  /// NONE is the success case and opens the results popup; a missing gate, an invalid user or an
  /// already completed gate shows a final OK message; every other status, listed or not, logs an
  /// error and offers the same one-second retry.
  /// </summary>
  private void SendTimeGateSessionResponseCallback(ZenvaTor.SendTimeGateSessionResponse.Status a_status, TimeGateInstance a_timeGate) {
    Logger.LogStatus(SUBSYSTEM, string.Format("Server returned response = {0} for timeGate {1}", a_status.ToString(), a_timeGate.ToString()));
    switch (a_status) {
      case ZenvaTor.SendTimeGateSessionResponse.Status.NONE: {
        TimeGateSessionResults results = TimeGateSessionResults.Create(uiManager.Canvas.transform);
        results.Init(a_timeGate);
        break;
      }

      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_TIME_GATE_DOES_NOT_EXIST:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_INVALID_USER: {
        GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.SendSessionFailedInvalidText.Text, GenericPopupControl.ButtonType.OK);
        break;
      }

      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_TIME_GATE_HAS_COMPLETED: {
        GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.SendSessionFailedCompleteText.Text, GenericPopupControl.ButtonType.OK);
        break;
      }

      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_NO_DATA_FROM_CLIENT:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_HAS_OPEN_SESSIONS:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_SAVE_FAILED_RESONSE_NULL:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_SAVE_FAILED_STATUS_INVALID:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_TIME_GATE_CANT_COMPLETE_ALREADY_COMPLETE:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_TIME_GATE_CANT_COMPLETE_FAILED_TO_SEND_MAIL:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_TIME_GATE_CANT_COMPLETE_NO_USERS_TO_MAIL:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_SERVER_RESPONSE_NULL:
      case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_SERVER_RESPONSE_DATA_NULL:
      default: {
        Logger.LogError(SUBSYSTEM, "Send Failed with error " + a_status.ToString());

        Action retryCall = () => {
          GameUtils.AddTimerWithArgument<TimeGateInstance>(SendTimeGateSession, "SendTimeGateSession", a_timeGate, 1.0f, false);
        };

        GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.SendSessionFailedRetryText.Text, GenericPopupControl.ButtonType.YES_NO, 
          retryCall, null, true);
        break;
      }
    }
  }
  #endregion
  #region Updates

  /// <summary>
  /// Builds the game's state graph, yielding a frame between groups of states. Chain states list
  /// steps to run in order followed by event-to-state transitions; Delegates states take actions
  /// for entering, each frame and leaving. Clearing m_createStateMachineCR at the end is what lets
  /// Initialize post INIT.
  /// </summary>
  private IEnumerator ConfigureStateMachineCR() {
    // We're yielding out here to prevent any race conditions on state machine creation
    yield return null;

    m_sm.LoggingKey = SUBSYSTEM;
    m_sm.LogStateTiming = true;
    //Start State
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.START).Add(Events.INIT, Keys.INIT));
    // START's only transition is INIT, which Initialize posts once this coroutine has finished.
    m_sm.SetState(Keys.START);

    // Reaching QUIT calls GameClient.Quit; reaching SHUTTING_DOWN runs OnShutdown.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.QUIT, GameClient.Quit));
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.SHUTTING_DOWN, OnShutdown));

    //Initial Loading Process
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.INIT, Events.SUCCESS)
      .Add(InitProgressionObjects, Events.FAILURE)
      .Add(InitManagers, Events.FAILURE)
      .Add(WaitForHeroTemplatesInit, Events.FAILURE)
      .Add(InitFinal, Events.FAILURE)
      .Add(SetApplicationBackgroundLoad)
      .Add(OnLoadPersist)
      .Add(OnWaitForMapTutorial)
      .Add(OnExecuteRebirthTalentEffects)
      .Add(OnLoadWorld)
      .Add(Events.SUCCESS, Keys.START_RUNNING)
      .Add(Events.SHUTTING_DOWN, Keys.SHUTTING_DOWN)
      .Add(Events.FAILURE, Keys.QUIT)
      .Add(Events.LOGIN_CHANGE, Keys.LOGIN_CHANGE_START_RUNNING, OnLoginChange));

    yield return null;

    // OnStartRunning posts MARKETING, so the usual way out of this state is MARKETING rather than
    // SUCCESS.
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.START_RUNNING, Events.SUCCESS)
      .Add(OnStartRunning)
      .Add(Events.PAUSE, Keys.PAUSED)
      .Add(Events.MARKETING, Keys.MARKETING)
      .Add(Events.SUCCESS, Keys.RUNNING)
      .Add(Events.FAILURE, Keys.QUIT)
      .Add(Events.LOGIN_CHANGE, Keys.LOGIN_CHANGE_START_RUNNING));

      // After the daily reward UI closes, SUCCESS leads to SHOW_SUSPEND_UI for the passive gold
      // popup.
      m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.DAILY_REWARD, Events.SUCCESS)
      .Add(OnShowDailyRewards)
      .Add(Events.SUCCESS, Keys.SHOW_SUSPEND_UI));

    // TickWorld runs every frame while here, which is what advances idle time and the tutorial
    // grace timer; leaving the state pauses combat through OnStopRunning.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.RUNNING, OnRunning, TickWorld, OnStopRunning)
      .Add(Events.RUN_DAILY_REWARDS, Keys.DAILY_REWARD)
      .Add(Events.PAUSE, Keys.PAUSED)
      .Add(Events.START_NEW_GAME, Keys.START_NEW_GAME)
      .Add(Events.START_NEW_LOOP, Keys.START_NEW_LOOP)
      .Add(Events.CLEAR_PERSIST, Keys.CLEAR_PERSIST)
      .Add(Events.LOGIN_CHANGE, Keys.LOGIN_CHANGE_START_RUNNING)
      .Add(Events.TUTORIAL_START, Keys.TUTORIAL)
      .Add(Events.MARKETING, Keys.MARKETING)
      .Add(Events.FEAST_HALL, Keys.FEAST_HALL)
      .Add(Events.TIME_GATE_MENU_START, Keys.TIME_GATE_MENU)
      .Add(Events.HERO_AWAKENED, Keys.HERO_AWAKENED)
      .Add(Events.NON_MODAL_POPUP, Keys.NON_MODAL_POPUP)
      .Add(Events.MODAL_POPUP, Keys.MODAL_POPUP)
      .Add(Events.CONNECTION_LOST, Keys.CONNECTION_LOST_RUNNING)
    );

    // Also ticks the world, so idle and grace timers keep running under non-modal popups; a pause
    // goes to NON_MODAL_PAUSE rather than PAUSED.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.NON_MODAL_POPUP, OnEnterNonModalPopUp, TickWorld, OnExitNonModalPopUp)
      .Add(Events.SUCCESS, Keys.RUNNING)
      .Add(Events.STORE_PURCHASE_START, Keys.STORE_PURCHASE_START)
      .Add(Events.PAUSE, Keys.NON_MODAL_PAUSE)
      .Add(Events.START_NEW_LOOP, Keys.START_NEW_LOOP)
      .Add(Events.START_NEW_GAME, Keys.START_NEW_GAME)
      .Add(Events.CLEAR_PERSIST, Keys.CLEAR_PERSIST)
      .Add(Events.LOGIN_CHANGE, Keys.LOGIN_CHANGE_NON_MODAL)
      .Add(Events.CONNECTION_LOST, Keys.CONNECTION_LOST_NON_MODAL)
    );

    // Waits only for STORE_PURCHASE_END; pause, login and connection events have no transition
    // here.
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.STORE_PURCHASE_START)
      .Add(Events.STORE_PURCHASE_END, Keys.STORE_PURCHASE_END)
    );
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.STORE_PURCHASE_END, OnEndPurchase)
      .Add(Events.FEAST_HALL, Keys.FEAST_HALL)
      .Add(Events.MODAL_POPUP, Keys.MODAL_POPUP)
      .Add(Events.NON_MODAL_POPUP, Keys.NON_MODAL_POPUP)
    );

    yield return null;

    // Each connection-lost state waits only for CONNECTION_RESTORED and returns to the state it
    // was entered from.
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.CONNECTION_LOST_RUNNING)
      .Add(Events.CONNECTION_RESTORED, Keys.RUNNING)
    );
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.CONNECTION_LOST_NON_MODAL)
      .Add(Events.CONNECTION_RESTORED, Keys.NON_MODAL_POPUP)
    );
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.CONNECTION_LOST_FEAST_HALL)
      .Add(Events.CONNECTION_RESTORED, Keys.FEAST_HALL)
    );

    // No per-frame action, so TickWorld stops while a modal popup is open; closing it goes to
    // MARKETING, which re-runs the marketing checks before gameplay continues.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.MODAL_POPUP, OnEnterModalPopUp)
      .Add(Events.SUCCESS, Keys.MARKETING, OnExitModalPopUp)
      .Add(Events.MODAL_POPUP_SUCCESS, Keys.MARKETING, OnExitModalPopUp)
      .Add(Events.PAUSE, Keys.MODAL_PAUSE)
      .Add(Events.START_NEW_LOOP, Keys.START_NEW_LOOP)
      .Add(Events.START_NEW_GAME, Keys.START_NEW_GAME)
      .Add(Events.CLEAR_PERSIST, Keys.CLEAR_PERSIST)
      .Add(Events.LOGIN_CHANGE, Keys.LOGIN_CHANGE_MODAL)
      .Add(Events.STORE_PURCHASE_START, Keys.STORE_PURCHASE_START)
    );

    // Resuming always passes through MARKETING, which is how a return from the background reaches
    // daily rewards and suspended-play gold.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.PAUSED, OnPaused, null, OnResumed)
      .Add(Events.RESUME, Keys.MARKETING)
    );

    // Runs OnShowSuspendedPlay; its SUCCESS goes to START_RUNNING, which posts MARKETING again.
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.SHOW_SUSPEND_UI, Events.SUCCESS)
      .Add(OnShowSuspendedPlay)
      .Add(Events.SUCCESS, Keys.START_RUNNING)
      .Add(Events.MODAL_POPUP, Keys.MODAL_POPUP));

    // Non-modal pause: resuming runs OnResumed on entering NON_MODAL_RESUME, then SUCCESS restarts
    // through START_RUNNING.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.NON_MODAL_PAUSE, OnPaused)
      .Add(Events.RESUME, Keys.NON_MODAL_RESUME)
    );

    yield return null;

    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.NON_MODAL_RESUME, OnResumed)
      .Add(Events.SUCCESS, Keys.START_RUNNING)
    );

    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.MODAL_PAUSE, OnPaused)
      .Add(Events.RESUME, Keys.MODAL_RESUME)
    );

    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.MODAL_RESUME, OnResumed, null, OnExitModalPopUp)
      .Add(Events.SUCCESS, Keys.START_RUNNING)
    );

    // No per-frame action, so the world does not tick while a pausing tutorial runs; TUTORIAL_STOP
    // returns to RUNNING and the other events enter the tutorial variant of the matching state.
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.TUTORIAL)
      .Add(Events.PAUSE, Keys.PAUSED)
      .Add(Events.TUTORIAL_STOP, Keys.RUNNING)
      .Add(Events.FEAST_HALL, Keys.FEAST_HALL_TUTORIAL)
      .Add(Events.TIME_GATE_MENU_START, Keys.TIME_GATE_TUTORIAL)
      .Add(Events.HERO_AWAKENED, Keys.HERO_AWAKENED_TUTORIAL)
    );
    // Awakened hero during a tutorial: SUCCESS returns to TUTORIAL, while TUTORIAL_STOP moves to
    // the plain HERO_AWAKENED state.
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.HERO_AWAKENED_TUTORIAL)
        .Add(Events.SUCCESS, Keys.TUTORIAL)
        .Add(Events.TUTORIAL_STOP, Keys.HERO_AWAKENED)
    );
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.FEAST_HALL_TUTORIAL)
      .Add(Events.RUN_DAILY_REWARDS, Keys.DAILY_REWARD)
      .Add(Events.PAUSE, Keys.FEAST_HALL_PAUSE)
      .Add(Events.TUTORIAL_STOP, Keys.FEAST_HALL)
      .Add(Events.RUNNING, Keys.RUNNING)
    );

    // OnMarketingStarted always posts MARKETING_DONE itself, so this state never waits on an ad.
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.MARKETING, Events.MARKETING_DONE)
      .Add(OnMarketingStarted)
      .Add(Events.MARKETING_DONE, Keys.MARKETING_DONE));

    yield return null;

    // OnMarketingDone decides between the feast hall, daily rewards and RUNNING.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.MARKETING_DONE, OnMarketingDone)
      .Add(Events.RUN_DAILY_REWARDS, Keys.DAILY_REWARD)
      .Add(Events.RUNNING, Keys.RUNNING)
      .Add(Events.FEAST_HALL, Keys.FEAST_HALL)
    );

    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.FEAST_HALL)
      .Add(Events.PAUSE, Keys.FEAST_HALL_PAUSE)
      .Add(Events.RUNNING, Keys.RUNNING)
      .Add(Events.STORE_PURCHASE_START, Keys.STORE_PURCHASE_START)
      .Add(Events.CLEAR_PERSIST, Keys.CLEAR_PERSIST)
      .Add(Events.TUTORIAL_START, Keys.FEAST_HALL_TUTORIAL)
      .Add(Events.MARKETING, Keys.MARKETING)
      .Add(Events.CONNECTION_LOST, Keys.CONNECTION_LOST_FEAST_HALL)
      .Add(Events.LOGIN_CHANGE, Keys.LOGIN_CHANGE_FEAST_HALL)
    );

    // Clears tutorials and returns the feast hall to the game before moving to PAUSED.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.FEAST_HALL_PAUSE, OnFeasthallPaused)
      .Add(Events.SUCCESS, Keys.PAUSED)
    );

    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.HERO_AWAKENED)
        .Add(Events.SUCCESS, Keys.RUNNING)
        .Add(Events.TUTORIAL_START, Keys.HERO_AWAKENED_TUTORIAL)
    );

    // OnStartNewGame posts SHOW_NEW_GAME_REWARDS or, through StartNewLoop, START_NEW_LOOP,
    // carrying the EndOfGameContext as event data.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.START_NEW_GAME, OnStartNewGame)
      .Add(Events.SHOW_NEW_GAME_REWARDS, Keys.SHOW_NEW_GAME_REWARDS)
      .Add(Events.START_NEW_LOOP, Keys.START_NEW_LOOP)
    );
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.SHOW_NEW_GAME_REWARDS, OnShowNewGameRewards)
      .Add(Events.START_NEW_LOOP, Keys.START_NEW_LOOP)
      .Add(Events.SUCCESS, Keys.START_NEW_LOOP)
      .Add(Events.FAILURE, Keys.START_NEW_LOOP)
    );

    yield return null;

    // OnNewGameLoop forwards the context into RESET_GAME.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.START_NEW_LOOP, OnNewGameLoop)
      .Add(Events.SUCCESS, Keys.RESET_GAME)
      .Add(Events.FAILURE, Keys.QUIT));

    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.CLEAR_PERSIST, OnClearPersist)
      .Add(Events.SUCCESS, Keys.RESET_GAME)
      .Add(Events.FAILURE, Keys.QUIT)
    );

    // Reuses the INIT chain's load steps after unloading the game and resetting the level, and
    // announces the new game start at the end.
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.RESET_GAME, Events.SUCCESS)
      .Add(OnUnloadGame)
      .Add(OnResetGameLevel)
      .Add(OnLoadPersist)
      .Add(OnWaitForMapTutorial)
      .Add(OnExecuteRebirthTalentEffects)
      .Add(OnLoadWorld)
      .Add(OnDispatchNewGameStartEvent)
      .Add(Events.SUCCESS, Keys.RUNNING)
      .Add(Events.FAILURE, Keys.QUIT)
    );
    // Each login-change variant returns to the state it came from whether the login succeeds or
    // fails; only a changed user diverts to RELOAD_GAME.
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.LOGIN_CHANGE_START_RUNNING, Events.SUCCESS)
      .Add(OnLoginFB)
      .Add(OnPersistReloadCheck)
      .Add(OnShowSuspendedPlay)
      .Add(Events.RELOAD, Keys.RELOAD_GAME)
      .Add(Events.SUCCESS, Keys.START_RUNNING)
      .Add(Events.FAILURE, Keys.START_RUNNING)
    );
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.LOGIN_CHANGE_FEAST_HALL, Events.SUCCESS)
      .Add(OnLoginFB)
      .Add(OnPersistReloadCheck)
      .Add(Events.RELOAD, Keys.RELOAD_GAME)
      .Add(Events.SUCCESS, Keys.FEAST_HALL)
      .Add(Events.FAILURE, Keys.FEAST_HALL)
    );

    yield return null;

    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.LOGIN_CHANGE_MODAL, Events.SUCCESS)
      .Add(OnLoginFB)
      .Add(OnPersistReloadCheck)
      .Add(Events.RELOAD, Keys.RELOAD_GAME)
      .Add(Events.SUCCESS, Keys.MODAL_POPUP)
      .Add(Events.FAILURE, Keys.MODAL_POPUP)
    );
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.LOGIN_CHANGE_NON_MODAL, Events.SUCCESS)
      .Add(OnLoginFB)
      .Add(OnPersistReloadCheck)
      .Add(Events.RELOAD, Keys.RELOAD_GAME)
      .Add(Events.SUCCESS, Keys.NON_MODAL_POPUP)
      .Add(Events.FAILURE, Keys.NON_MODAL_POPUP)
    );
    // Reload for a changed user: unload, load persistence and the world, then verify the player
    // handle; either outcome restarts through START_RUNNING.
    m_sm.Add(new StateMachine<Events, Keys>.Chain(Keys.RELOAD_GAME, Events.SUCCESS)
      .Add(OnReloadData)
      .Add(OnUnloadGame)
      .Add(OnLoadPersist)
      .Add(OnLoadWorld)
      .Add(OnPlayerHandleCheck)
      .Add(Events.SUCCESS, Keys.START_RUNNING)
      .Add(Events.FAILURE, Keys.START_RUNNING)
      .Add(Events.LOGIN_CHANGE, Keys.LOGIN_CHANGE_START_RUNNING, OnLoginChange)
    );

    // Time gate menu during a tutorial: TUTORIAL_STOP moves to the plain TIME_GATE_MENU state and
    // closing the menu returns to TUTORIAL.
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.TIME_GATE_TUTORIAL)
      .Add(Events.TIME_GATE_MENU_END, Keys.TUTORIAL)
      .Add(Events.TUTORIAL_STOP, Keys.TIME_GATE_MENU)
      .Add(Events.RUNNING, Keys.RUNNING)
    );

    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.TIME_GATE_MENU)
      .Add(Events.RUNNING, Keys.RUNNING)
      .Add(Events.TIME_GATE_MENU_END, Keys.RUNNING)
      .Add(Events.TUTORIAL_START, Keys.TIME_GATE_TUTORIAL)
    );
    m_createStateMachineCR = null;
  }

  /// <summary>
  /// Starts nine async asset loads at high background priority and polls each frame until all nine
  /// fields are set; a failed load posts FAILURE from its callback, which the INIT chain maps to
  /// QUIT.
  /// </summary>
  private IEnumerator InitProgressionObjects() {
    Stopwatch opStopWatch = Stopwatch.StartNew();

    m_loading = true;
    LoadingTarget = 0.01f;
    DoTickLoadingProgress = true;

    // The earlier priority is restored once every asset is in.
    ThreadPriority currPriority = Application.backgroundLoadingPriority;
    Application.backgroundLoadingPriority = ThreadPriority.High;

    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<GameObject>(GameClient.PRIZE_PROGRESSION_ASSET_TID, PrizeProgressionLoaded), "PrizeProgressionLoaded");
    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<HeroProgressionAsset>(GameClient.HERO_PROGRESSION_ASSET_TID, HeroProgressionLoaded), "HeroProgressionLoaded");
    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<ZodiacProgressionAsset>(GameClient.ZODIAC_PROGRESSION_ASSET_TID, ZodiacProgressionLoaded), "ZodiacProgressionLoaded");
    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<LootTableAsset>(GameClient.ITEM_PROGRESSION_ASSET_TID, ItemProgressionLoaded), "ItemProgressionLoaded");
    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<StatsContainer>(GameClient.STATS_ASSET_TID, StatContainerLoaded), "StatContainerLoaded");
    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<SpiritProgressionAsset>(GameClient.SPIRIT_PROGRESSION_ASSET_TID, SpriritProgressionLoaded), "SpriritProgressionLoaded");
    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<LootTableAsset>(GameClient.BOSS_ITEM_PROGRESSION_ASSET_TID, BossItemProgressionLoaded), "BossItemProgressionLoaded");
    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<GameObject>(GameClient.ATTACK_EFFECT_PREFAB_TID, AttackEffectLoaded), "AttackEffectLoaded");
    Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<GameObject>(GameClient.CRITICAL_EFFECT_PREFAB_TID, CritEffectLoaded), "CritEffectLoaded");

    HeroViewerManager.Instance.VerifyCreate();

    while (m_prizeProgressionData == null
        || m_heroProgressionData == null
        || m_zodiacProgressionData == null
        || m_itemProgressionData == null
        || m_statsInstance == null
        || m_spiritProgressionData == null
        || m_bossItemProgressionData == null
        || m_attackEffectPrefab == null
        || m_critEffectPrefab == null
        ) {

      opStopWatch.Stop();
      Logger.LogStatus(SUBSYSTEM, "Combat manager init LOOP took " + opStopWatch.ElapsedMilliseconds);
      yield return null;
      opStopWatch = Stopwatch.StartNew();
    }

    Application.backgroundLoadingPriority = currPriority;
    // Hero instance creation runs in the background from here; WaitForHeroTemplatesInit, two chain
    // steps later, waits on m_heroInstancesLoaded.
    Runnable.Run(InitHeroTemplates(), "InitHeroTemplates");

    Logger.LogStatus(SUBSYSTEM, "registering for events 1 took " + opStopWatch.ElapsedMilliseconds);
    opStopWatch = Stopwatch.StartNew();

    // Combat only exists from this point, after all nine assets are loaded; the subscriptions
    // below wire its events to handlers in this class.
    Combat = new CombatManager();
    Combat.Init();

    opStopWatch.Stop();
    Logger.LogStatus(SUBSYSTEM, "Combat manager init took " + opStopWatch.ElapsedMilliseconds);
    opStopWatch = Stopwatch.StartNew();

    Combat.Planet.OnWorldLoaded += OnWorldLoaded;
    Combat.OnEarlyTDSummon += OnEarlyTDSummon;
    Combat.OnRotateForwardStart += OnRotateForwardStart;
    Combat.OnRotateForwardStop += StopWalkingAnim;
    Combat.OnRotateBackwardsStart += StartBackwardsAnim;
    Combat.OnRotateBackwardsStop += StopBackwardsAnim;
    Combat.OnEnemySet += OnEnemySet;
    Combat.OnEnemyModified += OnEnemyModified;
    Combat.OnBeginBossFight += OnBeginBossFight;
    Combat.OnWinBossFight += OnWinBossFight;
    Combat.OnWinNormalFight += OnWinNormalFight;
    Combat.OnLoseBossFight += OnLoseBossFight;
    Combat.OnTimeGateStart += OnTimeGateStart;
    Combat.OnTimeGateFightStart += OnTimeGateFightStart;
    Combat.OnTimeGateFightWin += OnTimeGateFightWin;
    Combat.OnTimeGateFinished += OnTimeGateFinished;

    opStopWatch.Stop();
    Logger.LogStatus(SUBSYSTEM, "registering for events 2 took " + opStopWatch.ElapsedMilliseconds);

    WeakSpotManager.Instance.VerifyCreate();

    LoadingTarget = 0.1f;
  }

  /// <summary>
  /// Unlike the other load callbacks, the loaded object is a prefab: an instance is taken from the
  /// pool under this transform and its PrizeProgression component is kept.
  /// </summary>
  private void PrizeProgressionLoaded(object a_pObject) {
    GameObject prizeProgressionGO = a_pObject as GameObject;
    if (prizeProgressionGO == null) {
      Logger.LogError(SUBSYSTEM, "PrizeProgressionLoaded - prizeProgressionGO is null");
      m_sm.Post(Events.FAILURE);
      return;
    }

    GameObject prizeProgressionInstance = GameClient.Instance.PoolManager.RequestObject(prizeProgressionGO, Trans);
    if (!prizeProgressionInstance) {
      Logger.LogError(SUBSYSTEM, "Unable to load Prize Progression object");
      m_sm.Post(Events.FAILURE);
      return;
    }

    m_prizeProgressionData = prizeProgressionInstance.GetComponent<PrizeProgression>();
    if (!m_prizeProgressionData) {
      Logger.LogError(SUBSYSTEM, "No Spirit Progression found on spirit progression object!");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  /// <summary>
  /// This and the callbacks below store the cast asset; a null result or wrong type logs and posts
  /// FAILURE.
  /// </summary>
  private void HeroProgressionLoaded(object a_pObject) {
    m_heroProgressionData = a_pObject as HeroProgressionAsset;
    if (m_heroProgressionData == null) {
      Logger.LogError(SUBSYSTEM, "HeroProgressionLoaded - m_heroProgressionData is null");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  private void ZodiacProgressionLoaded(object a_pObject) {
    m_zodiacProgressionData = a_pObject as ZodiacProgressionAsset;
    if (m_zodiacProgressionData == null) {
      Logger.LogError(SUBSYSTEM, "ZodiacProgressionLoaded - m_zodiacProgressionData is null");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  private void ItemProgressionLoaded(object a_pObject) {
    m_itemProgressionData = a_pObject as LootTableAsset;
    if (m_itemProgressionData == null) {
      Logger.LogError(SUBSYSTEM, "ItemProgressionLoaded - m_itemProgressionData is null");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  private void StatContainerLoaded(object a_pObject) {
    m_statsInstance = a_pObject as StatsContainer;
    if (m_statsInstance == null) {
      Logger.LogError(SUBSYSTEM, "StatContainerLoaded - m_statsInstance is null");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  private void SpriritProgressionLoaded(object a_pObject) {
    m_spiritProgressionData = a_pObject as SpiritProgressionAsset;
    if (m_spiritProgressionData == null) {
      Logger.LogError(SUBSYSTEM, "SpriritProgressionLoaded - m_spiritProgressionData is null");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  private void BossItemProgressionLoaded(object a_pObject) {
    m_bossItemProgressionData = a_pObject as LootTableAsset;
    if (m_bossItemProgressionData == null) {
      Logger.LogError(SUBSYSTEM, "BossItemProgressionLoaded - m_bossItemProgressionData is null");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  private void AttackEffectLoaded(object a_pObject) {
    m_attackEffectPrefab = a_pObject as GameObject;
    if (m_attackEffectPrefab == null) {
      Logger.LogError(SUBSYSTEM, "AttackEffectLoaded - m_attackEffectPrefab is null");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  private void CritEffectLoaded(object a_pObject) {
    m_critEffectPrefab = a_pObject as GameObject;
    if (m_critEffectPrefab == null) {
      Logger.LogError(SUBSYSTEM, "CritEffectLoaded - m_critEffectPrefab is null");
      m_sm.Post(Events.FAILURE);
      return;
    }
  }

  /// <summary>
  /// Second INIT step: creates the abbreviator after a frame, registers the feast hall, game
  /// transition and boost handlers, and finds the playlist controller by object name.
  /// </summary>
  private IEnumerator InitManagers() {
    m_numericAbbreviator = new NumericAbbreviator();

    yield return null;

    LoadingTarget = 0.2f;

    if (GameClient.Instance.ClientEventManager) {
      GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, OnFeastHallTransition);
      GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, OnGameTransition);
      GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BOOST_USED, BoostUsedHandler);
    }
    if (PLController == null) {
      PLController = GameObject.Find("PlaylistController").GetComponent<PlaylistController>();
      if (PLController == null) {
        Logger.LogError(SUBSYSTEM, "Unable to get playlist controller object");
      }
    }
  }

  /// <summary>
  /// Sets the flag only after CreateHeroInstancesCR has run to its end.
  /// </summary>
  private IEnumerator InitHeroTemplates() {
    m_heroInstancesLoaded = false;
    //Based on all the info we have initialized, we want to setup the hero instances
    //The hero instances are what contain all the information specific to a users copy of the hero
    yield return Runnable.Run(m_heroProgressionData.CreateHeroInstancesCR(), "CretaeHeroInstancesCR");
    m_heroInstancesLoaded = true;
  }

  /// <summary>
  /// After the instances exist, each is registered with GameClient; the first refused registration
  /// posts FAILURE and ends the loop.
  /// </summary>
  private IEnumerator WaitForHeroTemplatesInit() {
    LoadingTarget = 0.3f;
    Stopwatch opTime = Stopwatch.StartNew();
    while (!m_heroInstancesLoaded) {
      yield return null;
    }

    foreach (HeroInstance heroInstance in m_heroProgressionData.HeroInstances) {
      if (!GameClient.Instance.AddHeroInstance(heroInstance)) {
        m_sm.Post(Events.FAILURE);
        break;
      }
    }

    opTime.Stop();
    Logger.LogStatus(SUBSYSTEM, "WaitForHeroTemplateInit took - " + opTime.ElapsedMilliseconds);
    LoadingTarget = 0.5f;
    m_sm.Post(Events.SUCCESS);
  }

  /// <summary>
  /// Last asset-phase INIT step; besides the delay defaults it fetches the effect manager singleton
  /// after one frame.
  /// </summary>
  private IEnumerator InitFinal() {
    LoadingTarget = 0.6f;
    //Safety default setting for When this property is forgotten and left at 0.
    if (m_advanceDelay <= 0) {
      m_advanceDelay = 1f;
    }
    if (m_bossAdvanceDelay <= 0) {
      m_bossAdvanceDelay = 2f;
    }
    if (m_timeDevAdvanceDelay <= 0) {
      m_timeDevAdvanceDelay = 2f;
    }
    if (m_spawnDelay <= 0) {
      m_spawnDelay = 1f;
    }
    if (m_bossSpawnDelay <= 0) {
      m_bossSpawnDelay = 2f;
    }
    if (m_levelCompleteSpawnDelay <= 0) {
      m_levelCompleteSpawnDelay = 4f;
    }

    yield return null;

    m_effectManager = Singleton<EffectManager>.Instance();
  }

  /// <summary>
  /// Returns false without posting for a user-initiated request during RELOAD_GAME or while a time
  /// gate is active; otherwise returns Post's result for LOGIN_CHANGE, which INIT, START_RUNNING,
  /// RUNNING, NON_MODAL_POPUP, MODAL_POPUP, FEAST_HALL and RELOAD_GAME list.
  /// </summary>
  public bool StartFBLogin(bool a_userInitiated) {
    if (a_userInitiated && m_sm.IsInState(Keys.RELOAD_GAME)) {
      Logger.LogStatus(SUBSYSTEM, "StartFBLogin - Cannot send event for Login Change for a user initiated login. CurrentState - " + m_sm.GetCurrentState());
      return false;
    }
    if (Combat != null && Combat.TimeGateActive) {
      // We need to prevent the user from switching in the middle of a TG
      return false;
    }
    return m_sm.Post(Events.LOGIN_CHANGE);
  }

  // We prevent the user from switching logins if the save is still being written to persistence or we are in the middle of a TG
  public bool StartFBLogoff(bool a_userInitiated) {
    if (a_userInitiated && m_sm.IsInState(Keys.RELOAD_GAME)) {
      Logger.LogStatus(SUBSYSTEM, "StartFBLogoff - Cannot send event for Login Change for a user initiated login. CurrentState - " + m_sm.GetCurrentState());
      return false;
    }
    if (Combat != null && Combat.TimeGateActive) {
      return false;
    }
    // The logoff cleanup runs before the event is posted, so it has run even if the post is
    // refused.
    if (Combat != null) {
      Combat.LogoffCleanup();
    }
    TimeGateManager.Instance.LogoffCleanup();
    EverMailboxManager.Instance.LogoffCleanup();
    return m_sm.Post(Events.LOGIN_CHANGE);
  }

  /// <summary>
  /// First step of every login-change chain; the coroutine posts the result that moves the chain
  /// on.
  /// </summary>
  private void OnLoginFB() {
    Logger.LogStatus(SUBSYSTEM, "OnLoginFB - " + GameClient.LoginData);
    StartCoroutine(WaitForFB());
  }

  /// <summary>
  /// Logs in when there is no login data or a login is in progress, otherwise logs off. A call
  /// reporting nothing to do posts FAILURE, and SUCCESS follows once the login manager is
  /// initialized; the chains map both to the same return state.
  /// </summary>
  private IEnumerator WaitForFB() {
    if (GameClient.LoginData == null || GameClient.LoginData.m_loggingIn) {
      if (!GameClient.LoginFB()) {
        // No reason to perform a login FB... post failure.
        m_sm.Post(Events.FAILURE);
      }
    }
    else if (!GameClient.LogoffFB()) {
      // No reason to perform a logoff FB... post failure.
      m_sm.Post(Events.FAILURE);
    }
    while (!GameClient.LoginManagerInitialized) {
      yield return new WaitForSeconds(0.01f);
    }
    m_sm.Post(Events.SUCCESS);
  }

  /// <summary>
  /// Same user, still logged in and subscribed: the player handle is refreshed from the social
  /// provider's description. A changed user gets a loading screen and RELOAD, which leads to
  /// RELOAD_GAME; otherwise SUCCESS.
  /// </summary>
  private void OnPersistReloadCheck() {
    Logger.LogStatus(SUBSYSTEM, "OnPersistReloadCheck - started");
    bool hasChanged = Singleton<PersistenceManager>.Instance().HasUserChanged();
    if (!hasChanged && LoginManager.IsLoggedInToFacebook() && !Platform.Utility.MonoSingleton<LoginManager>.Instance.WasUnsubscribed) {
      KIWrapSocial kiws = UnityEngine.Social.Active as KIWrapSocial;
      string fullname = kiws.ProviderID.GetDescription();
      Logger.LogStatus(SUBSYSTEM, "OnPersistReloadCheck - New Facebook user - Setting PlayerHandle Avatar to - " + fullname);
      LocalPlayerHandle.SetPlayerHandle(null, fullname);
    }

    //show loading screen if needed.
    if (hasChanged && !LoadingScreen.HasInstance) {
      LoadingScreen.CreateLoadingScreen(null);
    }

    m_sm.Post(hasChanged ? Events.RELOAD : Events.SUCCESS);
    Logger.LogStatus(SUBSYSTEM, "OnPersistReloadCheck - complete hasUserChanged = " + hasChanged);
  }

  /// <summary>
  /// forceInit is true when the login data marks a new user, reused ids, auto login or an id reset.
  /// The OnReady handler is attached before persistence starts one frame later in
  /// StartPersistenceCR, so it is in place before any ready event.
  /// </summary>
  private void OnLoadPersist() {
    LoadingTarget = 0.8f;
    bool forceInit = false;
    if (GameClient.LoginData != null) {
      forceInit = GameClient.LoginData.m_newUser || GameClient.LoginData.m_usePreviousIDs || GameClient.LoginData.m_auto || GameClient.LoginData.m_resetId;
    }
    Logger.LogStatus(SUBSYSTEM, "OnLoadPersist - " + GameClient.LoginData + " forceInit - " + forceInit);

    if (!LoadingScreen.HasInstance) {
      LoadingScreen.CreateLoadingScreen(null);
    }

    Singleton<PersistenceManager>.Instance().OnReady += OnPersistenceLoaded;
    Runnable.Run(StartPersistenceCR(forceInit), "StartPersistenceCR");
  }

  private IEnumerator StartPersistenceCR(bool a_forceInit) {
    yield return null;

    Singleton<PersistenceManager>.Instance().StartPersistence(a_forceInit);
  }

  private void OnPersistenceLoaded() {
    Runnable.Run(LoadPersistenceCR(), "LoadPersistenceCR");
  }

  /// <summary>
  /// Loads each persisted subsystem in a fixed order, pushes the game screen and posts SUCCESS to
  /// continue the chain. The ready handler is detached first so a later ready event does not run
  /// this again. No yield return follows, so the whole body runs in one step.
  /// </summary>
  private IEnumerator LoadPersistenceCR() {

    Singleton<PersistenceManager>.Instance().OnReady -= OnPersistenceLoaded;
    if (m_sm.IsInState(Keys.SHUTTING_DOWN)) {
      yield break;
    }

    // The stats container is cloned from the template only once; later reloads reuse it.
    if(GlobalStats.Container == null){
      GlobalStats.SetStatsContainer(m_statsInstance.Clone());
      Singleton<EverCurrencyManager>.Instance().SetStatContainer(GlobalStats.Container);
    }

    GlobalStats.Container.PersistID = "GlobalStats";
    GlobalStats.Container.LoadFromPersistence(false, false);

    BigInteger totalHeroLevels = BigInteger.CreateWithValueZero;
    HeroInstance highestAwakened = null;
    int awakenedHeroes = 0;

    // Counts awakened heroes and sums their levels; highestAwakened ends as the last awakened hero
    // in dictionary enumeration order, not the one with the highest level.
    foreach (KeyValuePair<int, HeroInstance> entry in GameClient.Instance.HeroDataInstances) {
      entry.Value.LoadFromPersistence();

      if (entry.Value.IsAwakened) {
        awakenedHeroes++;
        totalHeroLevels += entry.Value.HeroLevel;
        highestAwakened = entry.Value;
      }
    }
    // Hooked only after every hero has loaded from persistence.
    RegisterToListenToLumberjackSkill(true);

    GlobalStats.LifetimeAwakenedHeros.Set(awakenedHeroes);
    GlobalStats.TotalHeroLevelsPurchased.Set(totalHeroLevels);
    
    //This needs to be before the pet manager so the pets can auto activate the pet ability
    SpiritProgression.LoadFromPersistence();

    //This needs to be done before the PassiveSimulator
    //so the PS can auto activate the pet ability
    Singleton<PremiumUpgrades>.Instance().LoadFromPersistence();
    MarketingManager.Instance.PostEvent("PermanentUpgradeStatus",
      Singleton<PremiumUpgrades>.Instance().TreasureVaultLevel,
      Singleton<PremiumUpgrades>.Instance().AutoClickLevel,
      Singleton<PremiumUpgrades>.Instance().PotOfGoldLevel,
      Singleton<PremiumUpgrades>.Instance().BootsOfSpeedLevel);

    Logger.LogStatus(SUBSYSTEM, "Loading Push Notification PersistData");
    EverClickerNotificationManager.Instance.ReadFromPersistence();
    Logger.LogStatus(SUBSYSTEM, "Loaded Push Notification PersistData");

    // Start the notification manager, if applicable.
    SetUpNotifications();

    // Clears every canvas child except the loading screen, which stays up until the world has
    // loaded.
    uiManager.ClearCanvas(new List<string>() { LoadingScreen.GetName() });

    EverClickerTutorialManager.Instance.LoadFromPersistence();
    EverClickerTutorialManager.Instance.InitializePopups(); // Repopulates popups beyond what was persisted
    Singleton<PassiveSimulator>.Instance();

    m_prizeProgressionData.LoadFromPersistence();
    InventoryManager.LoadFromPersistence();
    PetManager.Instance.LoadFromPersistence();

    // Pet first, then hero; SetFirstHeroAvatar prefers the saved selection and falls back to
    // highestAwakened.
    RefreshPetAvatar();
    SetFirstHeroAvatar(highestAwakened);

    MarketingManager.Instance.PrecacheAds(true);

    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_PERSISTENCE_LOADED, new EventParticipant());

    Singleton<EverStoreManager>.Instance().Start();
    Singleton<EverStoreManager>.Instance().OnReady += OnStoreReady;

    // A fresh player with no hero and no stars reports a score of 0 at stage 1.
    if (m_currentHero == null && (long)GlobalStats.TotalStars == 0) {
      GameClient.Instance.Leaderboard.ReportScore(0, 1);
    }

    if (m_everAnalytics == null) {
      m_everAnalytics = new EverAnalytics();
      m_everAnalytics.Initialize();
    }

    AchievementsManger.Instance().LoadFromPersistence();

    FriendManager.Instance.Initialize();
    FriendManager.Instance.PostFriendData();

    GuildPersistManager.Instance.LoadFromPersistence();
    TimeGateManager.Instance.LoadFromPersistence();

    PremiumAvatarManager.Instance.LoadFromPersistence();
    FeastHall.m_instance.OnPersistenceLoaded();

    //Create and initialize the GameScreen.
    uiManager.PushScreen("GameScreen");
    SetFullScreen(false, false);

    LoadingScreen.CheckOrder();
    
    EverClickerTutorialManager.Instance.RefreshLockedUI(); // Has to be here to handle auxillary UI which needs banner loaded to work
    Platform.Utility.MonoSingleton<PromoManager>.Instance.Initialize(CROSS_PROMO_TID);

    // Without CSR the LogDebug reactor only triggers on errors.
    if (!CSRManager.CSREnabled) {
      LogReactor debug = Platform.Logging.Logger.FindReactor("LogDebug");
      if (debug != null) {
        debug.DefaultTriggerLevel = Platform.Logging.LogLevel.Error;
      }
    }

    // A pending one-time grant is paid in a coroutine once the ledger is active, and
    // RebirthTalentsExecuted is reset so OnExecuteRebirthTalentEffects runs again.
    if (GlobalStats.GrantOneTimeSkillpoints.Value != 0) {
      StartCoroutine(GrantOneTimeSkillPointsCR());
      GlobalStats.RebirthTalentsExecuted.Set(0);
    }

    m_modalPopupOpen = false;

    Singleton<PotOfGoldManager>.VerifyCreate(Singleton<PotOfGoldManager>.Instance());
    GameDataSanityCheck();
    m_sm.Post(Events.SUCCESS);
  }

  /// <summary>
  /// Once it reaches a decision it never runs again: if the manager cannot register it marks itself
  /// done; if no threshold is met it stays undone so later wins retry. A met threshold registers at
  /// once when the soft-sell was seen, otherwise it shows the soft-sell popup whose EnablePNs calls
  /// RegisterPN.
  /// </summary>
  public void SetUpNotifications () {

    if (m_notificationInitialized) {
      return;
    }

    if (!Platform.Utility.MonoSingleton<EverClickerNotificationManager>.Instance.CanRegisterPN) {
      m_notificationInitialized = true;
      return;
    }

    bool canInitPN = false;

    // E.g. a player on level 11 with 1 defeat and no finished game passes only the third test, so
    // the soft-sell flag is not forced and the popup may appear.
    if (GlobalStats.NewGameCount.Value >= PN_START_REQUIRED_NEW_GAME_COUNT) {
      Logger.LogStatus(SUBSYSTEM, GlobalStats.NewGameCount.ToString() + " >= " + PN_START_REQUIRED_NEW_GAME_COUNT.ToString());
      canInitPN = true;
      Platform.Utility.MonoSingleton<EverClickerNotificationManager>.Instance.HasSeenPNSoftSell = true;
    }

    if (!canInitPN) {
      if (GlobalStats.CurrentLevel.Value > PN_START_REQUIRED_CURRENT_LEVEL) {
        Logger.LogStatus(SUBSYSTEM, GlobalStats.CurrentLevel.ToString() + " > " + PN_START_REQUIRED_CURRENT_LEVEL.ToString());
        canInitPN = true;
        Platform.Utility.MonoSingleton<EverClickerNotificationManager>.Instance.HasSeenPNSoftSell = true;
      } else if (GlobalStats.CurrentLevel.Value == PN_START_REQUIRED_CURRENT_LEVEL &&
                 GlobalStats.CurrentDefeatedCount.Value >= PN_START_REQUIRED_CURRENT_DEFEAT_COUNT) {
        Logger.LogStatus(SUBSYSTEM, GlobalStats.CurrentLevel.ToString() + " == " + PN_START_REQUIRED_CURRENT_LEVEL.ToString() +
          " && " + GlobalStats.CurrentDefeatedCount + " >= " + PN_START_REQUIRED_CURRENT_DEFEAT_COUNT.ToString());
        canInitPN = true;
      }
    }

    Logger.LogStatus(SUBSYSTEM, "canInitPN: " + canInitPN.ToString());
    if (canInitPN)
    {
      if (Platform.Utility.MonoSingleton<EverClickerNotificationManager>.Instance.HasSeenPNSoftSell)
      {
        Logger.LogStatus(SUBSYSTEM, "Skipping the Soft Sell UI and registering the PN system directly.");
        RegisterPN();
      }
      else
      {
        Logger.LogStatus(SUBSYSTEM, "Using the Soft Sell UI to make sure the user wants to try to enable push notifications.");

        // A null cached asset skips the popup, but the method still marks itself initialized
        // below.
        GameObject popObject = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(
          Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.PushNotificationSoftSellPopUpTID, 1, AssetCacher.FlushMethod.Remove);
        GameObject softSellPopUp = null;

        if (popObject != null)
        {
          softSellPopUp = GameObject.Instantiate(popObject);
          Logger.LogStatus(SUBSYSTEM, "softSellPopUp: " + softSellPopUp.name);
          m_popUpScript = softSellPopUp.GetComponent<PNSoftSellPopup>();
          Logger.LogStatus(SUBSYSTEM, "m_popUpScript: " + m_popUpScript.ToString());
          if (m_popUpScript)
          {
            m_popUpScript.EnablePNs += RegisterPN;
          }
          softSellPopUp.transform.SetParent(GameScreen.Instance.transform, false);
        }
      }
      m_notificationInitialized = true;
    }
  }

  /// <summary>
  /// Unhooks and drops the popup before registering, so a second EnablePNs from the same popup does
  /// nothing.
  /// </summary>
  private void RegisterPN() {

      Logger.LogStatus(SUBSYSTEM, "Registering For PN");

      if (m_popUpScript != null)
      {
          m_popUpScript.EnablePNs -= RegisterPN;
          m_popUpScript = null;
      }

      Platform.Utility.MonoSingleton<EverClickerNotificationManager>.Instance.Register();

      Logger.LogStatus(SUBSYSTEM, "Push Notifications initialized!");
  }

  /// <summary>
  /// Waits for the ledger, then two more frames, and grants as many skill points as the total
  /// stars, e.g. 7 stars give 7 points; clearing the flag keeps it from being granted again.
  /// </summary>
  private IEnumerator GrantOneTimeSkillPointsCR() {
    while (!Accounting.Ledger.IsLedgerActive) {
      yield return null;
    }
    //Yield a couple frames to let things initialize first
    yield return null;
    yield return null;

    Logger.LogStatus(SUBSYSTEM, "Granting one time " + GlobalStats.TotalStars.Value + " skillpoints to existing player");
    GameClient.Instance.AddSkillPoints(GlobalStats.TotalStars.Value, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Reward, "Existing player", GameClient.GameItemType.HERO_SKILL_TEMPLATE));
    GlobalStats.GrantOneTimeSkillpoints.Set(0);

    if(HomeworldMapUI.Instance != null){
      HomeworldMapUI.Instance.UpdateUI();
    }
  }

  /// <summary>
  /// For players with at least one star, adds one of each first-new-game reward item and
  /// first-zodiac reward item whose quantity is zero; an item in both lists and missing is added
  /// twice.
  /// </summary>
  private void GameDataSanityCheck() {
    List<int> missingItems = new List<int>();

    //Check for missing starting gear
    if ((long)GlobalStats.TotalStars > 0) {
      if (ZodiacProgression.FirstNewGameItemRewards != null && ZodiacProgression.FirstNewGameItemRewards.Count > 0) {
        foreach (int itemID in ZodiacProgression.FirstNewGameItemRewards) {
          if (InventoryManager.GetQuantity(itemID) == 0) {
            missingItems.Add(itemID);
          }
        }
      }

      if (ZodiacProgression.Zodiacs.Count > 0) {
        foreach (int itemID in ZodiacProgression.Zodiacs[0].ItemRewards) {
          if (InventoryManager.GetQuantity(itemID) == 0) {
            missingItems.Add(itemID);
          }
        }
      }
    }

    foreach (int tid in missingItems) {
      const int QUANTITY_TO_GIVE = 1;
      const bool MUTE_SOUND = false;
      InventoryManager.AddItem(tid, QUANTITY_TO_GIVE, MUTE_SOUND, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Other) { gameDetails = "Fixing missing data" });
    }
  }
  #endregion

  #region Init

  /// <summary>
  /// Chain action for a login change during INIT or RELOAD_GAME; detaching the handler stops an
  /// earlier persistence start from running LoadPersistenceCR.
  /// </summary>
  private void OnLoginChange() {
    Singleton<PersistenceManager>.Instance().OnReady -= OnPersistenceLoaded;
  }

  /// <summary>
  /// Shows the sale alert while the store reports an active sale and refreshes the menu alert; does
  /// nothing before the game screen exists.
  /// </summary>
  public void OnStoreReady() {
    if (GameScreen.Instance == null) {
      return;
    }
    if (Singleton<EverStoreManager>.Instance().IsSaleActive) {
      GameScreen.Instance.SaleAlert.SetActive(true);
    }
    else {
      GameScreen.Instance.SaleAlert.SetActive(false);
    }
    GameScreen.Instance.MenuAlert.UpdateMenuAlert();
  }
  #endregion
  #region Tutorial

  /// <summary>
  /// Only pausing tutorials post; TUTORIAL_START is listed by RUNNING, FEAST_HALL, HERO_AWAKENED
  /// and TIME_GATE_MENU, each into its tutorial variant.
  /// </summary>
  public void TutorialStarted(bool a_pauseGame) {
    if(a_pauseGame){
      m_sm.Post(Events.TUTORIAL_START);
    }
  }

  /// <summary>
  /// A pausing tutorial posts TUTORIAL_STOP to leave its tutorial state; during a boss fight the
  /// container's grace period then pauses the boss timer, which TickWorld resumes when the grace
  /// period runs out.
  /// </summary>
  private void OnTutorialEnded(EventParticipant a_data = null) {
    EverClickerTutorialManager.Instance.RefreshLockedUI();
    if (a_data != null) {
      TutorialCompleteData completeData = a_data.GetDataByType<TutorialCompleteData>();
      if (completeData != null) {
        if (completeData.m_container != null) {
          if (completeData.m_container.m_pausesGameplay) {
            m_sm.Post(Events.TUTORIAL_STOP);
            GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_TUTORIAL_STOPPED);
          }
          if (CurrentFight != null && CurrentFight.Boss) {
            DelayBossTimer(completeData.m_container);
          }
        }
      }
    }
  }

  /// <summary>
  /// TickWorld counts the grace period down only while the combat timer exists.
  /// </summary>
  private void DelayBossTimer(EverClickerPopupSequenceContainer a_container) {
    if (a_container != null && Combat != null) {
      TutorialGracePeriodTimer = a_container.m_bossBattleGracePeriod;
      if (Combat.Timer != null) {
        Combat.Timer.Pause();
      }
    }
  }

  /// <summary>
  /// INIT and RESET_GAME step: posts the show-map trigger, then the coroutine decides whether to
  /// hold the chain.
  /// </summary>
  private void OnWaitForMapTutorial() {
    EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_NEW_GAME_SHOW_MAP);

    StartCoroutine(WaitForMapTutorialCR());
  }

  /// <summary>
  /// When a tutorial asked for the map first, waits for it to appear, hides the loading screen (or
  /// its parent when the map sits under another parent), waits for the map to close, shows it again
  /// and clears the request; SUCCESS is posted in both cases.
  /// </summary>
  private IEnumerator WaitForMapTutorialCR() {
    yield return null;

    if (WaitForTutorialBeforeLoadWorld) {

      if (HomeworldMapUI.Instance == null || !HomeworldMapUI.Instance.IsShowing) {
        while (HomeworldMapUI.Instance == null || !HomeworldMapUI.Instance.IsShowing) {
          yield return null;
        }
      }

      Transform homeworldParent = HomeworldMapUI.Instance.transform.parent;
      
      if (LoadingScreen.HasInstance) {
        if (homeworldParent != LoadingScreen.Instance.transform.parent) {
          LoadingScreen.Instance.transform.parent.gameObject.SetActive(false);
        } else {
          LoadingScreen.Instance.gameObject.SetActive(false);
        }
      }

      while (HomeworldMapUI.Instance != null && HomeworldMapUI.Instance.IsShowing) {
        yield return null;
      }

      if (LoadingScreen.HasInstance) {
        if (homeworldParent != LoadingScreen.Instance.transform.parent) {
          LoadingScreen.Instance.transform.parent.gameObject.SetActive(true);
        } else {
          LoadingScreen.Instance.gameObject.SetActive(true);
        }
      }

      WaitForTutorialBeforeLoadWorld = false;
    }

   m_sm.Post(Events.SUCCESS);
  }
  #endregion
  #region Skillpoints/Spirits

  /// <summary>
  /// Runs once per new game (flag 0) and only with no awakened heroes: zeroes gold and, when the
  /// starting-level talent exceeds 1, sets current, highest and playthrough-highest level to it,
  /// e.g. 25 sets all three to 25.
  /// </summary>
  private void OnExecuteRebirthTalentEffects() {
    if (GlobalStats.RebirthTalentsExecuted.Value == 0 && GetNumberAwakenedHeroes() == 0) {
      Logger.LogStatus(SUBSYSTEM, "Starting rebirth effects");
      if (GlobalStats.CurrentGold.Value > 0) {
        Logger.LogError(SUBSYSTEM, "Player is starting with more than 0 gold! Resetting amount..");
        GlobalStats.CurrentGold.Set(BigInteger.CreateWithValueZero);
      }
      long talentBonus = GlobalStats.NewGameStartingLevel;
      if (talentBonus > 1) {
        Logger.LogStatus(SUBSYSTEM, "Setting starting level to " + talentBonus);
        GlobalStats.CurrentLevel.Set(talentBonus);
        GlobalStats.HighestLevel.Set(talentBonus);
        GlobalStats.HighestLevelPlaythrough.Set(talentBonus);

      }
      GlobalStats.RebirthTalentsExecuted.Set(1);
    }
    m_sm.Post(Events.SUCCESS);
  }

  /// <summary>
  /// Walks levels 1 to startingLevel-1, setting CurrentLevel on each boss level so the essence drop
  /// stat is read with that level current, then restores the saved level. Essence is the summed
  /// drop times TimescarBossChance rounded up; gold is the starting-level enemy gold times the
  /// kills, e.g. 10 gold and 3.5 kills give 35.
  /// </summary>
  public void SpawnStartingResources() {
    const int goldFakeEnemies = 5;
    int currentLevel = (int)GlobalStats.CurrentLevel.Value;
    BigInteger startingGold = GlobalStats.NewGameStartingGoldBonus;
    if (!startingGold.IsZero()) {
      InventoryManager.SpawnGold(GlobalStats.NewGameStartingGoldBonus, goldFakeEnemies);
    }
    long startingLevel = GlobalStats.NewGameStartingLevel;
    double startingKills = GlobalStats.NewGameStartingKills;
    if (startingLevel > 1) {
      startingKills += GlobalStats.NewGameSkipStartingKills;

      BigInteger timescarBossEssenceSpawnCount = BigInteger.CreateWithValueZero;
      for (long levelTick = 1; levelTick < startingLevel; levelTick++) {
        if (CombatHelpers.IsBossLevel(levelTick)) {
          GlobalStats.CurrentLevel.Set(levelTick);
          timescarBossEssenceSpawnCount += GlobalStats.TimescarBossEssenceDrop;
        }
      }
      InventoryManager.SpawnEssence(BigInteger.Multiply(timescarBossEssenceSpawnCount, (double)GlobalStats.TimescarBossChance, BigInteger.RoundingModeType.RoundUp), 1);
    }
    if (startingKills > 0) {
      Simulation.Enemy enemyForThisLevel = Game.instance.Combat.GetEnemyForLevel(startingLevel);
      InventoryManager.SpawnGold(BigInteger.Multiply(enemyForThisLevel.gold, startingKills, BigInteger.RoundingModeType.RoundUp), goldFakeEnemies);
    }

    GlobalStats.CurrentLevel.Set(currentLevel);
  }
  #endregion
  #region LoadWorld

  /// <summary>
  /// Sound is muted until OnFirstWorldLoaded, which Combat.OnLoaded calls; that handler detaches
  /// itself and posts SUCCESS to end the load.
  /// </summary>
  private void OnLoadWorld() {
    LoadingTarget = 0.85f;
    AudioManager.Instance.SoundVolume = 0f;
    Combat.OnLoaded += OnFirstWorldLoaded;
    Combat.Load();

    FeastHall.m_instance.FireOneTimeCauldronEvent();
    GameScreen.Instance.RotatingNavigationMenu.UpdateMenu();
    GameClient.Instance.Leaderboard.ReportScore(GlobalStats.TotalStars.Value, GlobalStats.HighestLevel.Value);

    EverGuildManager.Instance().GetPlayerGuild(OnPlayerGuildLoaded);
  }

  /// <summary>
  /// Errors and guildless players do nothing; members get their banner, chat channel, messages,
  /// join requests and a polling coroutine.
  /// </summary>
  private void OnPlayerGuildLoaded(Core.Common.GuildErrorCode a_errorCode, GuildInfo a_guild) {
    if (a_errorCode != Core.Common.GuildErrorCode.Success || a_guild == null) {
      return;
    }
    EverGuildManager.Instance().UpdateEverGuildMemberInfo();
    EverGuildManager.Instance().LoadBannerImage(a_guild.BannerImageUrl, null);
    ChatManager.Instance.SetChatChannel(EverGuildManager.Instance().GuildMemberChatChannel);
    ChatManager.Instance.RetrieveMessages(true);
    EverGuildManager.Instance().GetGuildRequests(EverGuildManager.Instance().LocalGuildID, null);
    m_pendingRequestsCR = StartCoroutine(CheckForPendingRequestsCR());
  }

  /// <summary>
  /// Polls forever at the ClientConstants interval, skipping while the guild menu is open;
  /// OnDestroy stops it.
  /// </summary>
  private IEnumerator CheckForPendingRequestsCR() {
    while(true) {
      yield return new WaitForSeconds(GameClient.Instance.ClientConstants.RefreshGuildPendingRequests);
      if(EverGuildManager.Instance().LocalPlayerIsGuildMember && GuildMenuUI.Instance == null) {
        EverGuildManager.Instance().GetGuildRequests(EverGuildManager.Instance().LocalGuildInfo.GuildID, null);
      }
    }
  }

  /// <summary>
  /// Last RELOAD_GAME step; SUCCESS is posted from the verification callback, after friend data is
  /// refreshed.
  /// </summary>
  private void OnPlayerHandleCheck() {
    EverUserManager.Instance.VerifyPlayerHandle(() => {
      if (FriendManager.HasInstance) {
        FriendManager.Instance.PostFriendData();
        FriendManager.Instance.AddDefaultRecommendedFriends();
      }
      m_sm.Post(Events.SUCCESS);
    });
  }

  /// <summary>
  /// Only while loading; TickLoadingProgress then keeps stepping until progress reaches 1 and
  /// loading ends.
  /// </summary>
  public void SetLoadingProgressDone() {
    if (m_loading == true) {
      LoadingTarget = 1f;
    }
  }
  private void OnFirstWorldLoaded() {
    Combat.OnLoaded -= OnFirstWorldLoaded;

    AudioManager.Instance.SoundVolume = 1f;
    LoadingScreen.Kill();

    m_sm.Post(Events.SUCCESS);
  }
  #endregion
  #region ShowSuspendedUI

  /// <summary>
  /// Sends a back-button close event marked Complete, unlike the one CheckForBackButton sends.
  /// </summary>
  public void CloseOpenPopups() {
    BackButtonEventData back_button = new BackButtonEventData();
    EventParticipant event_participant = new EventParticipant();
    back_button.Complete = true;
    event_participant.AddData(back_button);
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, event_participant);
  }

  /// <summary>
  /// With the tutorial complete, or once when CheckForDailyRewardTutorial forced it, runs the
  /// reward check and waits for its UI to close; otherwise finishes at once. Either way
  /// OnDailyRewardsClosed posts SUCCESS into SHOW_SUSPEND_UI.
  /// </summary>
  private void OnShowDailyRewards() {
    ItemBannerManager.Instance.Pause();
    if (EverClickerTutorialManager.Instance.IsTutorialComplete(DAILY_REWARD_TUTORIAL_ID) || m_dailyRewardsFromTutorial) {
      m_dailyRewardsFromTutorial = false;
      Singleton<DailyRewardManager>.Instance().OnUIClosed += OnDailyRewardsClosed;
      Singleton<DailyRewardManager>.Instance().CheckForRewards(false, 0);
    }
    else {
      OnDailyRewardsClosed();
    }
  }

  private void OnDailyRewardsClosed() {
    ItemBannerManager.Instance.Resume();
    Singleton<DailyRewardManager>.Instance().OnUIClosed -= OnDailyRewardsClosed;
    m_sm.Post(Events.SUCCESS);
  }

  /// <summary>
  /// Computes passive gold only while the check is armed and the game screen exists; every other
  /// path goes straight to OnShowSuspendedPlayClosed, which posts SUCCESS.
  /// </summary>
  private void OnShowSuspendedPlay() {
    Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlay - started");
    ItemBannerManager.Instance.Pause();
    if (GameScreen.Instance == null) {
      Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlay - GameScreen is null. returning");
      OnShowSuspendedPlayClosed();
      return;
    }
    if (!m_needToCheckDailyRewardsAndPassiveGold) {
      Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlay - m_needToCheckDailyRewardsAndPassiveGold is false. returning.");
      OnShowSuspendedPlayClosed();
      return;
    }
    Singleton<PassiveSimulator>.Instance().CalculatePassiveGoldAsync(OnShowSuspendedPlayComplete);
  }

  /// <summary>
  /// Failure, zero gold or a popup that refuses to open all close at once; otherwise the popup's
  /// close event calls OnShowSuspendedPlayClosed later.
  /// </summary>
  private void OnShowSuspendedPlayComplete(bool a_succeeded) {
    if (!a_succeeded) {
      Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlay - PassiveSimulator stated it completed unsuccessfully returning");
      OnShowSuspendedPlayClosed();
      return;
    }

    if (Singleton<PassiveSimulator>.Instance().PendingPassiveGold <= 0)
    {
      Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlay - PassiveSimulator stated it calculated 0 gold. returning");
      OnShowSuspendedPlayClosed();
      return;
    }
    MarketingManager.Instance.PostEvent("ReturnedToGame");
    SuspendedPlayPopupControl.OnUIClosed += OnShowSuspendedPlayClosed;
    if (!GameScreen.Instance.ShowSuspendedPlayPopup()) {
      SuspendedPlayPopupControl.OnUIClosed -= OnShowSuspendedPlayClosed;
      Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlay - ShowSuspendedPlayPopup returned false, returning");
      OnShowSuspendedPlayClosed();
      return;
    } else {
      m_needToCheckDailyRewardsAndPassiveGold = false;
    }
    Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlay - complete");
  }

  /// <summary>
  /// Disarms the check, so the next MARKETING pass leads to RUNNING. The leaderboard popup opens
  /// only if a leaderboard was saved, the first tutorial is complete and the daily reward tutorial
  /// has not fired this session.
  /// </summary>
  private void OnShowSuspendedPlayClosed() {
    Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlayClosed - started");
    if (ItemBannerManager.HasInstance) {
      ItemBannerManager.Instance.Resume();
    }
    m_needToCheckDailyRewardsAndPassiveGold = false;
    SuspendedPlayPopupControl.OnUIClosed -= OnShowSuspendedPlayClosed;
    m_sm.Post(Events.SUCCESS);

    if (GameClient.HasInstance && Instruction.TutorialManager.HasInstance && GameClient.Instance.GetSavedLeaderBoard() && !m_dailyRewardTutorialFired &&
      EverClickerTutorialManager.Instance.IsTutorialComplete(FIRST_TUTORIAL_ID)) {
      LeaderBoardPopupControl.Create(uiManager.Canvas.transform);
    }
    Logger.LogStatus(SUBSYSTEM, "OnShowSuspendedPlayClosed - complete");
  }
  #endregion
  #region StartRunning

  /// <summary>
  /// Entry action of FEAST_HALL_PAUSE: clears tutorials and returns the feast hall screen to the
  /// game before moving on to PAUSED.
  /// </summary>
  private void OnFeasthallPaused() {
    EverClickerTutorialManager.Instance.ClearActiveTutorials();
    if (FeastHallScreen.Instance) {
      FeastHallScreen.Instance.TransitionToGame(true);
    }
    m_sm.Post(Events.SUCCESS);
  }

  /// <summary>
  /// Posts MARKETING with DM processing requested, so leaving START_RUNNING runs a full marketing
  /// check.
  /// </summary>
  private void OnStartRunning() {
    SettingsPopupControl.Destroy(true);

    AttemptMarketingPause(true, true, false);
    m_startedRunning = true;
  }

  /// <summary>
  /// Last RESET_GAME step before RUNNING; tutorials and listeners learn that the new game started.
  /// </summary>
  private void OnDispatchNewGameStartEvent() {
    EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_NEW_GAME_START);
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_NEW_GAME_INITIALIZED);
    m_sm.Post(Events.SUCCESS);
  }

  /// <summary>
  /// Keeps a loading screen up, ordered for shutdown, while the game quits.
  /// </summary>
  private void OnShutdown() {
    if (!LoadingScreen.HasInstance) {
      LoadingScreen.CreateLoadingScreen(null);
    }
    LoadingScreen.OverrideOrderForShutdown = true;
  }
  #endregion
  #region Running

  /// <summary>
  /// Moves 0.04 per frame while more than 0.1 below the target and 0.01 once within it, e.g. from
  /// 0.5 toward 0.8 it steps 0.54, 0.58 and so on before creeping. Loading ends only at 1, so it
  /// keeps ticking until SetLoadingProgressDone raises the target.
  /// </summary>
  private void TickLoadingProgress() {
    if (LoadProgress < LoadingTarget) {
      float scaler = 1f;

      if ((LoadProgress + 0.1f) < LoadingTarget) {
        scaler = 4f;
      }

      LoadProgress += 0.01f * scaler;
    }

    if (LoadProgress >= 1f) {
      m_loading = false;
      DoTickLoadingProgress = false;
    }
  }

  /// <summary>
  /// Entry action of RUNNING: tutorial triggers and the social login stat first, then combat
  /// resumes.
  /// </summary>
  private void OnRunning() {
    if (!GameClient.HasInstance) {
      return;
    }
    if (Instruction.TutorialManager.HasInstance) {
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_NEW_GAME_START);
    }

    GameClient.UpdateSocialLoginStat();

    OnRunningStateExclusiveTutorialCheck();

    Combat.Resume();
  }

  private void OnRunningStateExclusiveTutorialCheck() {
    if (Instruction.TutorialManager.HasInstance) {
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENTER_RUNNING);
    }
  }

  private void OnTickWorld(float a_deltaSeconds) {
    if (OnTickWorldEvent != null) {
      OnTickWorldEvent(a_deltaSeconds);
    }
  }

  /// <summary>
  /// Per-frame action of RUNNING and NON_MODAL_POPUP only. While the grace timer is positive the
  /// boss timer is paused again each frame, and it is resumed on the frame the timer reaches zero
  /// or below.
  /// </summary>
  private void TickWorld(){

    OnTickWorld(Time.deltaTime);

    if(m_effectManager != null){
      m_effectManager.Update();
    }

    m_clickTimer += Time.deltaTime;
    m_idleTime += Time.deltaTime;

    // The reduction is cast to long; with a threshold of 60 and a reduction of 10, play turns
    // passive once idle time passes 50 seconds.
    if (!m_isIdle && m_idleTime > (m_idleTimeThreshold - (long)GlobalStats.TimeToIdleReduction)) {
      m_isIdle = true;
      GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY);
    }

    if (Combat.Timer != null && TutorialGracePeriodTimer > 0) {
      TutorialGracePeriodTimer -= Time.deltaTime;
      if (TutorialGracePeriodTimer <= 0) {
        Combat.Timer.Resume();
      }
      else {
        Combat.Timer.Pause();
      }
    }
  }

  /// <summary>
  /// Exit action of RUNNING.
  /// </summary>
  private void OnStopRunning() {
    Combat.Pause();
  }

  /// <summary>
  /// Destroys the pet visual and drops the pet; RefreshPetAvatar creates a new one.
  /// </summary>
  public void DestroyActivePet() {
    if (m_currentPet != null) {
      m_currentPet.DestroyPetVisual();
      m_currentPet = null;
    }
  }

  /// <summary>
  /// Creates an empty PetInstance when none exists, then runs SetPetAvatar on the same instance,
  /// which destroys and rebuilds its visual.
  /// </summary>
  public void RefreshPetAvatar() {
    if (m_currentPet == null) {
      m_currentPet = new PetInstance();
    }

    SetPetAvatar(m_currentPet);
  }

  /// <summary>
  /// The swap effect plays before the null check, so it also plays when false is returned. The pet
  /// is placed on the node at m_petAbilityNodeIDX and registered there, and listeners hear the
  /// change.
  /// </summary>
  private bool SetPetAvatar(PetInstance a_petInstance) {
    AbilityNode abilityNode = GetAbilityNode(m_petAbilityNodeIDX);
    PlayPetSwapAnim(abilityNode.Position);

    if (a_petInstance == null) {
      return false;
    }

    if (m_currentPet != null && m_currentPet.PetVisualActive) {
      DestroyActivePet();
    }
    m_currentPet = a_petInstance;
    m_currentPet.CreateVisualInstance();
    if (m_currentPet.VisualInstance != null) {
      m_currentPet.VisualInstance.RootTrans.localPosition = abilityNode.Position;
      m_currentPet.VisualInstance.RootTrans.localEulerAngles = Vector3.zero;
      abilityNode.Pet = m_currentPet;
      m_currentPet.VisualInstance.ShowCombat();
      m_currentPet.VisualInstance.StartSpawn();
      EventManager.NotifyEvent(m_currentPet.VisualInstance.gameObject, ClickerEvents.EVENT_ON_SPAWN);
    }
    
    if (OnActivePetChanged != null) {
      OnActivePetChanged(m_currentPet);
    }

    return true;
  }

  /// <summary>
  /// Prefers the saved selection and falls back to a_highestAwakened; nothing is set when both are
  /// null.
  /// </summary>
  private void SetFirstHeroAvatar(HeroInstance a_highestAwakened) {
    HeroInstance savedSelectedHero = GameClient.Instance.GetSavedHero();
    if (savedSelectedHero == null) {
      savedSelectedHero = a_highestAwakened;
    }
    if (savedSelectedHero != null) {
      SetHeroAvatar(savedSelectedHero);
    }
  }

  /// <summary>
  /// Refuses null, the hero already shown, a hero mid ability animation, or one not awakened.
  /// Otherwise replaces the visual, places it at m_heroPosition, tells combat, restarts any walk in
  /// progress and optionally saves the choice.
  /// </summary>
  public bool SetHeroAvatar(HeroInstance a_heroInstance, bool a_saveSelected = false) {
    if (a_heroInstance == null || (m_currentHero != null && m_currentHero == a_heroInstance) || (a_heroInstance.HeroVisualActive && a_heroInstance.VisualInstance.AbilityAnimActive) || !a_heroInstance.IsAwakened) {
      return false;
    }

    if (m_currentHero != null && m_currentHero.HeroVisualActive) {
      m_currentHero.DestroyHeroVisual();
    }
    m_currentHero = a_heroInstance;
    m_currentHero.CreateVisualInstance();
    m_currentHero.VisualInstance.RootTrans.localPosition = m_heroPosition;
    m_currentHero.VisualInstance.RootTrans.localEulerAngles = Vector3.zero;
    if (a_heroInstance != null) {
      Combat.AvatarSet();
    }
    m_currentHero.VisualInstance.ShowCombat();
    m_currentHero.VisualInstance.StartSpawn();
    if (HeroWalkingForwards) {
      StartWalkingAnim();
    }
    if (HeroWalkingBackwards) {
      StartBackwardsAnim();
    }
    if (a_saveSelected) {
      GameClient.Instance.SaveSelectedHero(m_currentHero);
    }

    if (OnAvatarSet != null) {
      OnAvatarSet(a_heroInstance);
    }

    return true;
  }

  /// <summary>
  /// Random slot holding neither hero nor pet.
  /// </summary>
  public AbilityNode GetNextAbilityNode() {
    return m_abilityNodes.SelectRandom(node => node.Hero == null && node.Pet == null);
  }

  /// <summary>
  /// Null for an index out of range, including negative ones.
  /// </summary>
  public AbilityNode GetAbilityNode(int a_idx) {
    if (a_idx < 0 || a_idx >= m_abilityNodes.Count) {
      return null;
    }

    return m_abilityNodes[a_idx];
  }

  /// <summary>
  /// Skipped on low-memory devices; the pooled visual is handed to TimedReturnObject with the
  /// configured lifetime.
  /// </summary>
  public void PlayAbilitySwapAnim(Vector3 a_vPosition) {

    if(SystemProfile.LowMemory){
      return;
    }

    TimedReturnObject returnObject = new TimedReturnObject(GameClient.Instance.PoolManager.RequestObject(GameClient.Instance.ClientConstants.HeroAbilitySwapVisual, Trans, a_vPosition), GameClient.Instance.ClientConstants.m_fHASVisualLifetime);
    Game.PlaySoundByName("Ability_Spawn_Despawn", Game.GenericSoundBankID);
  }

  /// <summary>
  /// Also skipped before the world has loaded.
  /// </summary>
  private void PlayAvatarSwapAnim(Vector3 a_vPosition) {

    if (SystemProfile.LowMemory || !Combat.Planet.WorldLoaded) {
      return;
    }

    TimedReturnObject returnObject = new TimedReturnObject(GameClient.Instance.PoolManager.RequestObject(GameClient.Instance.ClientConstants.HeroSwapVisual, Trans, a_vPosition), GameClient.Instance.ClientConstants.m_fHSVisualLifetime);
    Game.PlaySoundByName("Hero_Spawn", Game.GenericSoundBankID);
  }

  private void PlayPetSwapAnim(Vector3 a_vPosition) {

    if (SystemProfile.LowMemory || !Combat.Planet.WorldLoaded) {
      return;
    }

    TimedReturnObject returnObject = new TimedReturnObject(GameClient.Instance.PoolManager.RequestObject(GameClient.Instance.ClientConstants.PetSwapVisual, Trans, a_vPosition), GameClient.Instance.ClientConstants.m_fPSVisualLifetime);
    Game.PlaySoundByName("Hero_Spawn", Game.GenericSoundBankID);
  }

  private double Rand() {
    return randPrize.NextDouble();
  }

  /// <summary>
  /// Turns the percent stat into a probability, e.g. 5 becomes 0.05, and rolls the normal loot
  /// table.
  /// </summary>
  private void ItemChanceAttack() {
    double boostAmount = 0;
      boostAmount = GlobalStats.ItemChanceAttackBoost.Value / 100d;
    
    ItemChanceSpawn(boostAmount, false);
  }

  /// <summary>
  /// Outside time gates and where IsHighestLevel is false the kill-boost percent applies, so even a
  /// boss there uses it; otherwise bosses always drop and other enemies use ItemChance. One roll
  /// per position unless the lumberjack ability is active, because ItemDidSpawn is recorded on the
  /// position outside time gates.
  /// </summary>
  public void ItemChanceKill() {
    FightData currentFight = Combat.CurrentFight;
    if (currentFight == null) {
      return;
    }
    double itemChance = 0d;
    bool bossLoot = currentFight.Boss;

    if (!currentFight.TimeGate && !CombatHelpers.IsHighestLevel(currentFight.Position.Level)) {
      itemChance = GlobalStats.ItemChanceKillBoost.Value / 100d;
    }
    else if (bossLoot) {
      itemChance = 1;
    }
    else {
      itemChance = GlobalStats.ItemChance.Value.IntValue() / 100d;
    }

    bool cachedItemDidSpawn = false;
    if(Combat != null && Combat.Position != null && !Combat.TimeGateActive) {
         cachedItemDidSpawn = Combat.Position.ItemDidSpawn;
    }
       
    if (!cachedItemDidSpawn || m_lumberjackSkillActive) {
      
      cachedItemDidSpawn = ItemChanceSpawn(itemChance, bossLoot);

      if(Combat != null && Combat.Position != null && !Combat.TimeGateActive) {
        Combat.Position.ItemDidSpawn = cachedItemDidSpawn;
      }
    }
  }

  /// <summary>
  /// A positive chance beating a uniform roll in [0,1) drops from the boss or normal table, with a
  /// second drop when DoublePrizeBonus also succeeds; always-drop loot for that table is added
  /// regardless. Returns whether the rolled or always-drop spawn reported a drop; the doubled drop
  /// does not count.
  /// </summary>
  private bool ItemChanceSpawn(double a_percent, bool a_bossLoot) {
    bool dropped = false;
    if (a_percent > 0 && a_percent > Rand()) {
      if (a_bossLoot) {
        dropped = InventoryManager.SpawnLoot(BossItemProgression, a_bossLoot, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Boss loot" });

        if(DoublePrizeBonus()){
          InventoryManager.SpawnLoot(BossItemProgression, a_bossLoot, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Boss loot doubled" });
        }
      }
      else {
        dropped = InventoryManager.SpawnLoot(m_itemProgressionData, a_bossLoot, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Enemy loot" });
        
        if (DoublePrizeBonus()){
          InventoryManager.SpawnLoot(m_itemProgressionData, a_bossLoot, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Enemy loot doubled" });
        }
      }
    }
    if (a_bossLoot) {
      dropped |= InventoryManager.SpawnAlwaysDropLoot(BossItemProgression, a_bossLoot, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Boss loot" });
    }
    else {
      dropped |= InventoryManager.SpawnAlwaysDropLoot(m_itemProgressionData, a_bossLoot, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Enemy loot" });
    }
    return dropped;
  }

  /// <summary>
  /// Only for a hero whose visual is active; the effect is attached to the visual's root.
  /// </summary>
  public void PlayHeroLevelUpFX(HeroInstance a_heroInstance) {
    if (a_heroInstance.HeroVisualActive && a_heroInstance.VisualInstance.Active) {
      GameObject go = GameClient.Instance.PoolManager.RequestObject(GameClient.Instance.ClientConstants.LevelUpHeroFXPrefab, a_heroInstance.VisualInstance.RootTrans, a_heroInstance.VisualInstance.RootTrans.position);
      TimedReturnObject returnObject = new TimedReturnObject(go, GameClient.Instance.ClientConstants.m_levelUpFXLifetime);
    }
  }

  public void PlayHeroTalentBuyFX(HeroInstance a_heroInstance) {
    if (a_heroInstance.HeroVisualActive && a_heroInstance.VisualInstance.Active) {
      GameObject go = GameClient.Instance.PoolManager.RequestObject(GameClient.Instance.ClientConstants.TalentBuyHeroFXPrefab, a_heroInstance.VisualInstance.RootTrans, a_heroInstance.VisualInstance.RootTrans.position);
      TimedReturnObject returnObject = new TimedReturnObject(go, GameClient.Instance.ClientConstants.m_talentBuyFXLifetime);
    }
  }

  /// <summary>
  /// The machine updates first, so a state entered this frame acts before the loading bar, click
  /// multiplier, play time and back button are handled.
  /// </summary>
  private void Update() {
    m_sm.Update();

    if(DoTickLoadingProgress){
      TickLoadingProgress();
    }

    // The multiplier is 1 while the last click lies within ActiveClickingTimeOut seconds and 0
    // afterwards; Set is only called on a change.
    if (GlobalStats.Loaded) {
      if (Time.time > LastClickTime + ActiveClickingTimeOut) {
        if(GlobalStats.DPTActiveClickingBonusMultiplier.Value != 0){
          GlobalStats.DPTActiveClickingBonusMultiplier.Set(0);
        }
      }
      else {
        if (GlobalStats.DPTActiveClickingBonusMultiplier.Value != 1) {
          GlobalStats.DPTActiveClickingBonusMultiplier.Set(1);  
        }
      }
    }    

    UpdatePlayTime();
    CheckForBackButton();
  }

  /// <summary>
  /// Escape on Android or the Windows editor sends a back-button event, except once the machine is
  /// done, during tutorials or during an active time gate.
  /// </summary>
  private void CheckForBackButton() {
    if(m_sm.GetStatus() != SMStatus.DONE && !m_sm.IsInState(Keys.FEAST_HALL_TUTORIAL) && !m_sm.IsInState(Keys.TUTORIAL)){
      if(Combat == null || !Combat.TimeGateActive){
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor) {
          if (Input.GetKeyUp(KeyCode.Escape)) {
            BackButtonEventData back_button = new BackButtonEventData();
            EventParticipant event_participant = new EventParticipant();
            event_participant.AddData(back_button);
            GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BACK_BUTTON, event_participant);
          }
        }
      }
    }
  }

  /// <summary>
  /// E.g. 0.7 seconds carried plus a 0.5-second frame gives 1.2: 1 second goes to both stats and
  /// 0.2 carries over.
  /// </summary>
  private void UpdatePlayTime() {
    UnrecordedPlaySeconds += Time.deltaTime;
    if (UnrecordedPlaySeconds >= 1f) {
      int elapsedSeconds = Mathf.FloorToInt(UnrecordedPlaySeconds);
      BigInteger elapsedSecondsBigInt = new BigInteger(elapsedSeconds);
      GlobalStats.TimePlayedThisPlayThru.Add(elapsedSecondsBigInt);
      GlobalStats.TimePlayedLifetime.Add(elapsedSecondsBigInt);
      UnrecordedPlaySeconds -= elapsedSeconds;
    }
  }

  /// <summary>
  /// Returning from idle raises the active-play event; the idle timer is zeroed either way.
  /// </summary>
  public void ResetIdleStatus() {
    m_idleTime = 0f;
    if (m_isIdle) {
      m_isIdle = false;
      GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY);
    }
  }

  /// <summary>
  /// Crit is rolled before the attack modifiers run, and the stats only change when combat accepts
  /// the attack; a crit zeroes the per-click crit bonus, a normal hit raises it by one.
  /// </summary>
  internal void Attack(bool a_playerClicked, Vector2 a_screenLocation) {
    ResetIdleStatus();
    OnLastClickTimeUpdate();
    m_clickTimer = 0f;
    bool crit = IsCrit();

    CheckAttackEffects();//trigger this before the attack call to properly apply loot pocket boosts

    if (!SystemProfile.LowMemory) {
      //don't want to render touch feedback when an attack is triggered by a tutorial.
      if (a_playerClicked) {
        CreateTouchFeedback(crit, a_screenLocation);
      }
    }

    if (Combat.PlayerAttack(m_currentHero, crit)) {

      if (crit) {
        m_ClicksSinceLastCritical = 0;
        GlobalStats.LifetimeEnemyCriticalHits.Add(1);
        GameClient.Instance.m_CritsPerSecond.Add(1);
      }
      else {
        GlobalStats.LifetimeClicks.Add(1);
        GameClient.Instance.m_ClicksPerSecond.Add(1);
        GlobalStats.LifetimeEnemyHits.Add(1);
        m_ClicksSinceLastCritical++;
      }
    }
  }

  /// <summary>
  /// The screen point is mapped to world space 10 units in front of the camera; the crit effect is
  /// used only while an enemy is being fought.
  /// </summary>
  private void CreateTouchFeedback(bool a_wasCrit, Vector2 a_pos) {
    if(GameCamera == null || !GameClient.HasInstance){
      return;
    }

    Vector3 pos = GameCamera.ScreenToWorldPoint(new Vector3(a_pos.x, a_pos.y, 10f));

    if (a_wasCrit && Combat.IsFightingEnemy()) {
      new TimedReturnObject(GameClient.Instance.PoolManager.RequestObject(CritEffect, null, pos), 0.5f);
    }
    else {
      new TimedReturnObject(GameClient.Instance.PoolManager.RequestObject(AttackEffect, null, pos), 0.5f);
    }
  }

  /// <summary>
  /// Runs only against an enemy whose health is above zero; the crit pocket adds an item roll on
  /// top of the attack modifiers.
  /// </summary>
  public void CheckAttackEffects() {
    if (Combat == null || !Combat.IsFightingEnemy()) {
      return;
    }

    if (Combat.CurrentFight == null || Combat.CurrentFight.Sim == null) {
      return;
    }

    if (Combat.CurrentFight.Sim.curHealth <= 0) {
      return;
    }

    OnTriggerAttackModifiers();

    if (this.m_critPocketCount > 0) {
      this.ItemChanceAttack();
    }
  }

  /// <summary>
  /// E.g. a 15 percent discount stat gives 0.85.
  /// </summary>
  public double CalculatePercentDiscount() {
    return 1 - ((double)GlobalStats.HeroRelatedCostDiscount.Value / 100.0);
  }

  /// <summary>
  /// Sums base chance, the per-click bonus and the auto-click bonus given in percent, e.g. 0.05
  /// plus 0.02 plus 1 percent gives 0.08.
  /// </summary>
  private bool IsCrit() {
    double chance = GlobalStats.CriticalChance;
    chance += PerClickBonusChance();
    chance += Singleton<PremiumUpgrades>.Instance().AutoClickCritChanceIncrease / 100d;
    return Combat.Rand() < chance;
  }

  /// <summary>
  /// Percent per click times the clicks since the last crit, e.g. 0.5 times 4 gives 0.02.
  /// </summary>
  private double PerClickBonusChance() {
    return (double)GlobalStats.CriticalChanceBoostPerClick.Value * m_ClicksSinceLastCritical / 100.0;
  }

  /// <summary>
  /// Low-memory devices skip unless a_showLowMemory is set. The fallback lifetime, 0.5 for DPS and
  /// pet damage and 1 otherwise, only applies when the prefab has no NumericDisplay; otherwise its
  /// duration is used.
  /// </summary>
  public void CreateDamageDisplay(BigInteger a_damage, DamageDisplayType a_displayType, bool a_showLowMemory = false) {
    if ((SystemProfile.LowMemory && !a_showLowMemory) || !GameClient.HasInstance || GameClient.Instance.ClientConstants == null) {
      return;
    }

    GameObject prefab;
    Vector3 vPos = (m_enemyPosition + (Vector3.up * 5f)) + (UnityEngine.Random.insideUnitSphere * 2.0f);
    float destroyDelay = 1f;
    switch (a_displayType) {
      case DamageDisplayType.DPS: {
        prefab = GameClient.Instance.ClientConstants.DpsDisplay;
        destroyDelay = 0.5f;
        break;
      }
      case DamageDisplayType.ClickDamage: {
        prefab = GameClient.Instance.ClientConstants.NumericDisplay;
        break;
      }
      case DamageDisplayType.ClickDamageCrit: {
        prefab = GameClient.Instance.ClientConstants.DamageDisplayCrit;
        break;
      }
      case DamageDisplayType.PetDamage: {
        prefab = GameClient.Instance.ClientConstants.DamageDisplayPet;
        destroyDelay = 0.5f;
        break;
      }
      default: {
        prefab = GameClient.Instance.ClientConstants.NumericDisplay;
        break;
      }
    }

    GameObject go = GameClient.Instance.PoolManager.RequestObject(prefab, null, vPos);
    if (go != null) {
      NumericDisplay numericDisplay = go.GetComponent<NumericDisplay>();
      if (numericDisplay != null) {
        numericDisplay.Init(a_damage);
        destroyDelay = numericDisplay.duration;
      }
      TimedReturnObject returnObject = new TimedReturnObject(go, destroyDelay);
    }
  }

  // This call is used to trigger the marketing checks and update the event flow appropriately
  public void AttemptMarketingPause(bool a_processDM, bool a_postEvent, bool a_resetLoopDetector) {
    // MARKETING is listed by START_RUNNING, RUNNING and FEAST_HALL; the data carries the DM flag
    // to OnMarketingStarted.
    MarketingData eventData = new MarketingData();
    eventData.m_processDM = a_processDM;
    if (a_resetLoopDetector) {
      m_dailyRewardLoopDetector = false;
    }
    Logger.LogStatus(SUBSYSTEM, string.Format("AttemptMarketingPause - [{0}] State[{1}]", eventData, m_sm.GetCurrentState()));
    if (a_postEvent) {
      m_sm.Post(Events.MARKETING, eventData);
    }
  }

  /// <summary>
  /// Starts the checks in the background and posts MARKETING_DONE at once, so the machine never
  /// waits for an offer; while a check is already running none is started.
  /// </summary>
  private void OnMarketingStarted() {
    if (MarketingManager.HasInstance) {
      Logger.LogStatus(SUBSYSTEM, string.Format("OnMarketingStarted - HasOffers[{0}] CanProcessDMEvents[{1}] AdInterval[{2}] RunningMarketingOffer[{3}]", MarketingManager.Instance.HasInterstitialOffers, MarketingManager.Instance.CanProcessDMEvents, MarketingManager.Instance.GetAdInterval(), m_runningMarketingOffer));
    }

    MarketingData data = m_sm.GetEventData() as MarketingData;
    if (m_runningMarketingOffer) {
      m_sm.Post(Events.MARKETING_DONE);
      return;
    }

    // By default do not process DM events, they are only processed when sent the proper event flag
    bool processDM = false;
    if (data != null) {
      processDM = data.m_processDM;
    }
    Runnable.Run(DoMarketingChecks(processDM), "DoMarketingChecks");
    m_sm.Post(Events.MARKETING_DONE);
  }

  /// <summary>
  /// Plays an interstitial only when DM processing was requested; if that or a DM trigger starts
  /// something, the flag stays set until OnMarketingFinished arrives.
  /// </summary>
  private IEnumerator DoMarketingChecks(bool a_processDM) {
    m_runningMarketingOffer = true;

    yield return null;

    MarketingManager.Instance.OnMarketingFinished += OnMarketingWaitFinished;

    if (a_processDM && MarketingManager.Instance.PlayInterstitial()) {
      yield break;
    }

    if (MarketingManager.Instance.ProcessAllDMTriggers(true)) {
      yield break;
    }
    m_runningMarketingOffer = false;
  }

  /// <summary>
  /// Detaches itself so each marketing run is heard once, and allows the next check.
  /// </summary>
  private void OnMarketingWaitFinished(bool a_displayedAd) {
    Logger.LogStatus(SUBSYSTEM, string.Format("OnMarketingWaitFinished - DisplayedAd[{0}] State[{1}]", a_displayedAd, m_sm.GetCurrentState()));

    MarketingManager.Instance.OnMarketingFinished -= OnMarketingWaitFinished;
    m_runningMarketingOffer = false;
  }

  /// <summary>
  /// Goes back to the feast hall when its screen exists; otherwise CheckForDailyRewardTutorial
  /// picks the next state.
  /// </summary>
  private void OnMarketingDone() {
    Logger.LogStatus(SUBSYSTEM, "OnMarketingDone");
    if (FeastHallScreen.Instance != null) {
      Logger.LogStatus(SUBSYSTEM, "OnMarketingEnded - posting FEAST_HALL");
      m_sm.Post(Events.FEAST_HALL);
    }
    else {
      CheckForDailyRewardTutorial(true);
    }
  }

  /// <summary>
  /// At startup the armed flag sends the first pass through DAILY_REWARD and SHOW_SUSPEND_UI, which
  /// disarms it and comes back through START_RUNNING and MARKETING, after which RUNNING is posted.
  /// The tutorial branch needs a visible feast hall button, highest level above 5, the tutorial
  /// incomplete and no earlier fire since the last reset.
  /// </summary>
  private void CheckForDailyRewardTutorial(bool a_sendEvent) {
    Logger.LogStatus(SUBSYSTEM, "CheckForDailyRewardTutorial");
    if (GameScreen.Instance != null && GameScreen.Instance.FeastHallButton.isActiveAndEnabled && GlobalStats.HighestLevel.Value > DONT_SPAWN_DAILY_REWARD_BEFORE_LEVEL &&
      Instruction.TutorialManager.HasInstance && !EverClickerTutorialManager.Instance.IsTutorialComplete(DAILY_REWARD_TUTORIAL_ID) && !m_dailyRewardLoopDetector) // We prevent endless spawning which can occur if the user skips the tutorial
    {
      m_dailyRewardsFromTutorial = true;
      m_dailyRewardLoopDetector = true;
      m_dailyRewardTutorialFired = true;
      Logger.LogStatus(SUBSYSTEM, "CheckForDailyRewardTutorial - posting RUN_DAILY_REWARDS");
      m_sm.Post(Events.RUN_DAILY_REWARDS);
    }
    else if (m_needToCheckDailyRewardsAndPassiveGold)
    {
      Logger.LogStatus(SUBSYSTEM, "CheckForDailyRewardTutorial - posting RUN_DAILY_REWARDS due to application pause");
      m_sm.Post(Events.RUN_DAILY_REWARDS);
    }
    else {
      Logger.LogStatus(SUBSYSTEM, "CheckForDailyRewardTutorial - posting RUNNING");

      if(!m_sm.IsInState(Keys.RUNNING)){
        if(a_sendEvent){
          m_sm.Post(Events.RUNNING);
        }
      }
    }
  }

  /// <summary>
  /// Star and level triggers fire when both totals match exactly and the code was not yet received,
  /// marking it pending; pending codes are posted again on each call. Last-hit triggers are dropped
  /// from the received set and posted while pending.
  /// </summary>
  public void CheckCrownTriggers() {
    if (!GameClient.Instance.ClientConstants.CrownCodesEnabled) {
      return;
    }
    foreach (ClientConstants.StarLevelCrownCodeTrigger stCrownCode in GameClient.Instance.ClientConstants.CrownCodeTriggers) {
      if (PersistedSingleton<UserSettings>.Instance().CrownCodeReceived(stCrownCode)) {
        continue;
      }
      if (GlobalStats.TotalStars == stCrownCode.StarCount && GlobalStats.HighestLevel == stCrownCode.Level) {
        PersistedSingleton<UserSettings>.Instance().MarkCrownCodePending(stCrownCode);
        MarketingManager.Instance.PostPromoEvent(stCrownCode);
      }
      else if (PersistedSingleton<UserSettings>.Instance().CrownCodePending(stCrownCode)) {
        MarketingManager.Instance.PostPromoEvent(stCrownCode);
      }
    }
    foreach (ClientConstants.LastHitCrownCodeTrigger lastHitLevelCode in GameClient.Instance.ClientConstants.LastHitCrownCodeTriggers) {
      if (PersistedSingleton<UserSettings>.Instance().CrownCodeReceived(lastHitLevelCode)) {
        PersistedSingleton<UserSettings>.Instance().RemoveCrownCodeFromReceived(lastHitLevelCode);
      }
      if (PersistedSingleton<UserSettings>.Instance().CrownCodePending(lastHitLevelCode)) {
        MarketingManager.Instance.PostPromoEvent(lastHitLevelCode);
      }
    }
  }

  /// <summary>
  /// Shown once, when stars and highest level equal the configured values exactly and the player is
  /// not logged in; closing it calls ModalPopupClosed.
  /// </summary>
  private void CheckFacebookReminder() {
    if (LoginManager.IsLoggedInToFacebook() || PersistedSingleton<UserSettings>.Instance().SeenFacebookReminder) {
      return;
    }
    if (GlobalStats.TotalStars == (BigInteger)GameClient.Instance.ClientConstants.FacebookReminderStars && GlobalStats.HighestLevel == GameClient.Instance.ClientConstants.FacebookReminderStage) {
      StateMachine.Post(Events.MODAL_POPUP);
      FacebookConnectPopup.DisplayWindow(OnFacebookPopupClosed, true);
      PersistedSingleton<UserSettings>.Instance().MarkFacebookReminderSeen();
    }
  }

  private void OnFacebookPopupClosed() {
    ModalPopupClosed();
  }

  public Zodiac GetCurrentZodiac(out int a_zodiacIndex) {
    return GetZodiac(0, out a_zodiacIndex);
  }

  private Zodiac GetNextZodiac() {
    int unused;
    return GetZodiac(1, out unused);
  }

  /// <summary>
  /// CurrentZodiac plus the offset, clamped at 0; past the last zodiac it returns null but still
  /// reports the index. With 3 zodiacs and CurrentZodiac 2, offset 0 gives index 2 and offset 1
  /// gives null with index 3.
  /// </summary>
  private Zodiac GetZodiac(int a_relativeToCurrent, out int a_zodiacIndex) {
    a_zodiacIndex = (int)GlobalStats.CurrentZodiac.Value + a_relativeToCurrent;
    if (a_zodiacIndex < 0) {
      a_zodiacIndex = 0;
    }
    if (a_zodiacIndex >= m_zodiacProgressionData.Zodiacs.Count) {
      return null;
    }
    return m_zodiacProgressionData.Zodiacs[a_zodiacIndex];
  }

  /// <summary>
  /// Scans every zodiac, so with several matches the last one wins; -1 and null when none matches.
  /// </summary>
  public Zodiac GetZodiacForHero(int a_heroTID, out int a_zodiacIndex) {
    a_zodiacIndex = -1;
    Zodiac heroZodiac = null;
    for(int i = 0; i < m_zodiacProgressionData.Zodiacs.Count; ++i){
      Zodiac zodiacTemp = m_zodiacProgressionData.Zodiacs[i];
      if (zodiacTemp != null && zodiacTemp.HeroTemplateID == a_heroTID) {
        heroZodiac = zodiacTemp;
        a_zodiacIndex = i;
      }
    }
    return heroZodiac;
  }

  /// <summary>
  /// Sets the essence multiplier for the coming new-game reward and starts the end-of-game camera
  /// and HUD animations.
  /// </summary>
  public void TimeDevourerDefeatedEndGame() {
    m_essenceMultiplier = (int)GlobalStats.EssenceBarberDevouererSkillBonus.Value;
    instance.SetGameCameraEndofGame();
    GameScreen.Instance.PlayHideHudAnimation();
  }

  public void EndGameFadeToWhite (){
    if (GameCameraAnimator != null) {
      GameCameraAnimator.SetTrigger("TD_Win");
    }
    RemoveGameEffects();
  }

  /// <summary>
  /// Hero visuals are destroyed one second later by EndOfGameDestroyCR, while START_NEW_GAME runs
  /// OnStartNewGame with the context as event data.
  /// </summary>
  public void EndOfGame(bool a_starEarned, bool a_showRewards = true) {
    Logger.LogStatus(SUBSYSTEM, "End of game sequence start");
    EndOfGameContext context = new EndOfGameContext();
    context.m_starEarned = a_starEarned;
    context.m_showRewards = a_showRewards;

    if(m_prizeProgressionData){
      m_prizeProgressionData.KillPrizes();
    }
    StartCoroutine(EndOfGameDestroyCR());
    m_sm.Post(Events.START_NEW_GAME, context);
  }

  /// <summary>
  /// Builds the reward context (stars, essence, skill points, guild points, items, zodiac progress,
  /// hero unlock), applies every grant to the stats, resets and re-saves game stats, then shows
  /// rewards or goes straight to the new loop.
  /// </summary>
  private void OnStartNewGame() {
    EndOfGameContext context = m_sm.GetEventData() as EndOfGameContext;
    if (context == null) {
      Logger.LogError(SUBSYSTEM, "EndOfGameContext not provided to OnStartNewGame() via the StateMachine event data field");
      context = new EndOfGameContext();
    }

    long totalStars = GlobalStats.TotalStars.Value;
    if (context.m_starEarned) {
      totalStars++;
    }
    context.m_totalStars = totalStars;
    // Essence
    context.m_essenceCompleteReward = (context.m_starEarned) ? GlobalStats.NewGameEssenceReward.Value : GlobalStats.NewGameEssenceSummonReward.Value;
    context.m_essenceCompleteReward *= m_essenceMultiplier;
    context.m_totalEssence = GameClient.Instance.CurrentEssence + context.m_essenceCompleteReward;

    // Skillpoints
    context.m_skillPointsCompleteReward = GlobalStats.NewGameSkillPointsReward.Value;
    context.m_totalSkillPoints = GameClient.Instance.CurrentSkillPoints + context.m_skillPointsCompleteReward;

    //guild points
    context.m_guildPointsCompleteReward = EverGuildManager.Instance().LocalPlayerIsGuildMember ? GameClient.Instance.ClientConstants.GuildPointTemplate.StarPoints : 0;

    context.m_firstGameCompletion = GlobalStats.NewGameCount.Value == 0;
    if (context.m_firstGameCompletion && ZodiacProgression.FirstNewGameItemRewards != null && ZodiacProgression.FirstNewGameItemRewards.Count > 0) {
      context.m_itemsToReward.AddRange(ZodiacProgression.FirstNewGameItemRewards);
    }

    // Valid heroes will be asked how much skill points they add.
    foreach (KeyValuePair<int, HeroInstance> heroKeyValue in GameClient.Instance.HeroDataInstances) {
      if (heroKeyValue.Value != null && heroKeyValue.Value.IsAwakened) {
        context.m_validHeroes.Add(heroKeyValue.Value.HeroTemplate);
      }
    }

    // Zodiac
    int zodiacIndex;
    Zodiac currentZodiac = GetCurrentZodiac(out zodiacIndex);
    long currentZodiacStars = GlobalStats.CurrentZodiacStars.Value;

    context.m_currentZodiac = currentZodiac;
    context.m_currentZodiacStars = currentZodiacStars;
    if (currentZodiac != null) {
      // Stars
      if (context.m_starEarned) {
        currentZodiacStars++;
        context.m_currentZodiacStars = currentZodiacStars;
      }

      // Zodiac complete?
      if (currentZodiacStars >= currentZodiac.StarAmount) {
        if (currentZodiac.ItemRewards != null && currentZodiac.ItemRewards.Count > 0) {
          context.m_itemsToReward.AddRange(currentZodiac.ItemRewards);
        }

        if (currentZodiac.ZodiacTypeReward == Zodiac.ZodiacType.Hero) {
          HeroInstance heroUnlocked = GameClient.Instance.GetHeroInstanceByTID(currentZodiac.HeroTemplateID, false);
          if (heroUnlocked != null) {
            context.m_heroUnlocked = heroUnlocked.HeroTemplate;
          }
        }

        zodiacIndex++;
        currentZodiacStars = 0;
      }
    }

    context.m_newZodiacIndex = zodiacIndex;
    context.m_newZodiacStars = currentZodiacStars;

    if (context.m_starEarned) {
      GlobalStats.TotalStars.Add(1);
      // reset league name
      if (GameScreen.Instance != null) {
        GameScreen.Instance.SetStarText();
      }
      // The devourer level count only grows while its spawn level is below the max level.
      if(GlobalStats.TimeDevourerSpawnLevel < GlobalStats.MaxLevel){
        GlobalStats.TimeDevourerLevelCount.Add(1);
      }
    }

    // Grants
    GameClient.Instance.AddEssence(context.m_essenceCompleteReward, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Reward, "New Game"));
    GameClient.Instance.AddSkillPoints(context.m_skillPointsCompleteReward, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Reward, "New Game", GameClient.GameItemType.HERO_SKILL_TEMPLATE));
    if(context.m_guildPointsCompleteReward > 0) { EverGuildManager.Instance().UpdateGuildScore(EverGuildManager.Instance().LocalGuildInfo.GuildID, context.m_guildPointsCompleteReward, null); }
    GlobalStats.NewGameCount.Add(1);

    // Star-based unlocks
    int totalStarCount = (int)GlobalStats.TotalStars.Value;
    // Checks for a single planet to signal the map screen to perform initial logic
    for (int i = 0; i < GameClient.Instance.ClientConstants.HomeworldMapData.PlanetsData.Count; i++) {
      HomeworldMapData.PlanetData planetData = GameClient.Instance.ClientConstants.HomeworldMapData.PlanetsData[i];
      if (totalStarCount == planetData.TotalStarCount) {
        GlobalStats.ShowPlanetUnlockAnimation.Set(1);
        break;
      }
    }

    // Rewards
    for (int i = 0; i < context.m_itemsToReward.Count; i++) {
      int itemID = context.m_itemsToReward[i];
      if (itemID != tid.NULL) {
        ItemAsset newItemToReward = InventoryManager.FindItemByTID(itemID);
        InventoryManager.AddItem(newItemToReward, 1, true, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "New game plus reward" });
      }
    }

    GlobalStats.CurrentZodiac.Set(context.m_newZodiacIndex);
    GlobalStats.CurrentZodiacStars.Set(context.m_newZodiacStars);

    // Hero unlock
    if (context.m_heroUnlocked != null) {
      HeroInstance heroInstance = GameClient.Instance.GetHeroInstanceByTID(context.m_heroUnlocked.TID, false);
      if (heroInstance == null) {
        Logger.LogError(SUBSYSTEM, "Failed to find HeroInstance to unlock - " + context.m_heroUnlocked);
      }
      else {
        heroInstance.Unlock();
      }
    }

    GameClient.Instance.Leaderboard.ReportScore(GlobalStats.TotalStars, 1);
    EverGuildManager.Instance().UpdateEverGuildMemberInfo();

    GlobalStats.RebirthTalentsExecuted.Set(0);

    // Analytics gets 0 when a star was earned and the highest level reached otherwise.
    int levelCompleted = 0;
    if (!context.m_starEarned) {
      levelCompleted = (int)(long)GlobalStats.HighestLevel;
    }

    Singleton<Analytics>.Instance().LogEvent("NEWGAME_V2", levelCompleted, (int)GlobalStats.TimeDevourerSpawnLevel.Value,
      GameClient.Instance.CurrentEssence.ToDisplayString());

    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_NEW_GAME, new EventParticipant());
    // Visuals are kept for now since EndOfGameDestroyCR removes them; persisted stats are then
    // reloaded and written back.
    ResetAllGameStats(true);
    ReloadStatsPersist();

    CheckCrownTriggers();

    if (context.m_showRewards) {
      m_sm.Post(Events.SHOW_NEW_GAME_REWARDS, context);
    }
    else {
      StartNewLoop();
    }
  }

  /// <summary>
  /// With a_delayDestroy false every hero is also reset and the current hero and pet are dropped
  /// immediately.
  /// </summary>
  private void ResetAllGameStats(bool a_delayDestroy) {
    RemoveGameEffects();
    GlobalStats.Container.ResetStatsTable();

    if (!a_delayDestroy) {
      foreach (KeyValuePair<int, HeroInstance> entry in GameClient.Instance.HeroDataInstances) {
        entry.Value.Reset();
      }

      m_currentHero = null;
      DestroyActivePet();
    }
    ItemBannerManager.Instance.OnUnloadGame();
  }

  /// <summary>
  /// Stops every hero ability and the pet's, expires all effects and returns delayed pooled
  /// objects.
  /// </summary>
  public void RemoveGameEffects() {
    foreach (KeyValuePair<int, HeroInstance> entry in GameClient.Instance.HeroDataInstances) {
      if(entry.Value != null && entry.Value.HeroAbility != null){
        entry.Value.HeroAbility.StopAbility();
      }
    }
    if (CurrentPet != null && CurrentPet.HeroAbility != null) {
      CurrentPet.HeroAbility.StopAbility();
    }
    Singleton<EffectManager>.Instance().ExpireAll();
    GameClient.Instance.PoolManager.ReturnAllDelayed();
  }

  /// <summary>
  /// Reloads the stats container from persistence, writes it, then lets each hero start the new
  /// game and saves heroes, inventory and the passive simulator.
  /// </summary>
  private void ReloadStatsPersist() {
    GlobalStats.Container.LoadFromPersistence(false, true);
    GlobalStats.Container.WriteToPersistence();

    foreach (HeroInstance heroInst in GameClient.Instance.HeroDataInstances.Values) {
      heroInst.OnStartNewGame();
    }
    GameClient.Instance.WriteHeroPersistence();

    InventoryManager.WriteToPersistence();

    if (Singleton<PassiveSimulator>.HasInstance) {
      Singleton<PassiveSimulator>.Instance().WriteToPersistence();
    }
  }

  /// <summary>
  /// Waits one second so the end-of-game sequence can start with the visuals still present, then
  /// resets every hero and destroys active visuals.
  /// </summary>
  private IEnumerator EndOfGameDestroyCR() {
    yield return new WaitForSeconds(1f);

    foreach (KeyValuePair<int, HeroInstance> entry in GameClient.Instance.HeroDataInstances) {
      entry.Value.Reset();//setting the hero's private fields to null or whatever the original values were.
      if (!entry.Value.HeroVisualActive) {
        continue;
      }
      entry.Value.DestroyHeroVisual();
    }
    m_currentHero = null;
    DestroyActivePet();
  }

  /// <summary>
  /// The end-of-game sequence gets StartNewLoop as its completion callback; a missing context is
  /// logged and replaced with an empty one, as in the two methods below.
  /// </summary>
  private void OnShowNewGameRewards() {
    EndOfGameContext context = m_sm.GetEventData() as EndOfGameContext;
    if (context == null) {
      Logger.LogError(SUBSYSTEM, "EndOfGameContext not provided to OnShowNewGameRewards() via the StateMachine event data field");
      context = new EndOfGameContext();
    }
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_SHOW_NEW_GAME_REWARDS, new EventParticipant());
    EndOfGameManager.Instance.StartSequence(context, StartNewLoop);
  }

  /// <summary>
  /// Reads the current event data so the context travels on with START_NEW_LOOP.
  /// </summary>
  private void StartNewLoop() {
    EndOfGameContext context = m_sm.GetEventData() as EndOfGameContext;
    if (context == null) {
      Logger.LogError(SUBSYSTEM, "EndOfGameContext not provided to StartNewLoop() via the StateMachine event data field");
      context = new EndOfGameContext();
    }
    m_sm.Post(Events.START_NEW_LOOP, context);
  }

  private void OnNewGameLoop() {
    EndOfGameContext context = m_sm.GetEventData() as EndOfGameContext;
    if (context == null) {
      Logger.LogError(SUBSYSTEM, "EndOfGameContext not provided to OnNewGameLoop() via the StateMachine event data field");
      context = new EndOfGameContext();
    }
    m_sm.Post(Events.SUCCESS, context);
  }

  /// <summary>
  /// Full reset including visuals, then a loading screen; the event data is passed on to the next
  /// chain step.
  /// </summary>
  private void OnUnloadGame() {
    ResetAllGameStats(false);
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_GAME_UNLOAD, new EventParticipant());

    LoadingScreen.CreateLoadingScreen(null);
    m_sm.Post(Events.SUCCESS, m_sm.GetEventData());
  }

  /// <summary>
  /// Clears settings UI and resets the combat fight for the new game.
  /// </summary>
  private void OnResetGameLevel() {
    SettingsPopupControl.Destroy(false);
    Combat.GameEndResetFight();
    m_sm.Post(Events.SUCCESS);
  }

  private void RespecSpiritsWithRefundAmount(BigInteger a_refundAmt) {

    GlobalStats.TotalEssenceSpent.Set(BigInteger.CreateWithValueZero);
    GlobalStats.TotalEssenceRerolled.Set(BigInteger.CreateWithValueZero);

    GameScreen.Instance.ResetSpirits();
    GameClient.Instance.AddEssence(a_refundAmt, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Reward, "Respec Spirits"));
    
    //Reset
    SpiritProgression.ResetPersistence();
    //LoadFromPersistence clears out and resets the spirits
    SpiritProgression.LoadFromPersistence();
  }

  /// <summary>
  /// Refunds everything recorded as spent, e.g. 500 spent adds 500 back, after zeroing the spent
  /// and rerolled totals and resetting the spirits.
  /// </summary>
  public void RespecSpiritsCalcRefundAmount() {
    BigInteger amountToRefund = GlobalStats.TotalEssenceSpent.Value;
    RespecSpiritsWithRefundAmount(amountToRefund);
  }

  /// <summary>
  /// Lowers the spent total and adds the same amount back as skill points.
  /// </summary>
  private void RespecSkillPointsWithRefundAmount(BigInteger a_refundAmount) {
    GlobalStats.TotalSkillPointsSpent.Subtract(a_refundAmount);
    GameClient.Instance.AddSkillPoints(a_refundAmount, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Reward, "Respec Skill Points", GameClient.GameItemType.HERO_SKILL_TEMPLATE));
  }

  public void RespecSkillPointsCalcRefundAmount(int a_refundAmount) {
    RespecSkillPointsWithRefundAmount(a_refundAmount);
  }

  /// <summary>
  /// Counts non-null awakened heroes; OnExecuteRebirthTalentEffects only runs with a count of zero.
  /// </summary>
  public int GetNumberAwakenedHeroes() {
    int count = 0;
    foreach (KeyValuePair<int, HeroInstance> heroKeyValue in GameClient.Instance.HeroDataInstances) {
      if (heroKeyValue.Value != null && heroKeyValue.Value.IsAwakened) {
        count++;
      }
    }
    return count;
  }

  /// <summary>
  /// Wipes every persisted subsystem and reports the reset state; the event data passes on to
  /// RESET_GAME.
  /// </summary>
  private void OnClearPersist() {
    if (FeastHallScreen.Instance != null) {
      FeastHallScreen.Instance.TransitionToGame(false);
    }
    Singleton<PersistenceManager>.Instance().ClearAllObjects();
    GlobalStats.Container.ResetPersistence();
    GameClient.Instance.ResetHeroPersistence();
    InventoryManager.ResetPersistence();
    SpiritProgression.ResetPersistence();
    EverClickerTutorialManager.Instance.ResetPersistence();
    AchievementsManger.Instance().ResetPersistence();
    EverMailboxManager.Instance.ClearMailboxData();
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_NEW_GAME, new EventParticipant());
    GameClient.Instance.Leaderboard.ReportScore(GlobalStats.TotalStars, GlobalStats.HighestLevel);
    EverGuildManager.Instance().UpdateEverGuildMemberInfo();
    m_sm.Post(Events.SUCCESS, m_sm.GetEventData());
  }

  /// <summary>
  /// First RELOAD_GAME step; returns the feast hall to the game before the unload.
  /// </summary>
  private void OnReloadData() {
    if (FeastHallScreen.Instance != null) {
      FeastHallScreen.Instance.TransitionToGame(false);
    }
    m_sm.Post(Events.SUCCESS);
  }
  #endregion

  #region SoundStuff
  public static void PlayGenericErrorSound() {
    if (instance && instance.m_enableSoundEffects) {
      Game.PlaySoundByName("Generic_Error", Game.GenericSoundBankID);
    }
  }

  /// <summary>
  /// Plays nothing before instance is set or while sound effects are disabled.
  /// </summary>
  public static void PlaySoundByName(string a_soundname, int a_soundbankid = Game.GenericSoundBankID, AudioManager.ClipFinishedCallback OnSoundFinished = null) {
    if (instance && instance.m_enableSoundEffects) {
      AudioManager.Instance.Play(a_soundname, a_soundbankid, 1.0f, null, OnSoundFinished);
    }
  }

  public static void PlaySoundAt(GameObject a_originObject, string a_soundName, int a_soundBankID = Game.GenericSoundBankID, AudioManager.ClipFinishedCallback OnSoundFinished = null) {
    if (instance && instance.m_enableSoundEffects) {
      AudioManager.Instance.Play(a_originObject, a_soundName, a_soundBankID, 1.0f, null, OnSoundFinished);
    }
  }
  #endregion

  #region MusicStuff
  /// <summary>
  /// Without a fade, a clip already playing is left alone and true returned; otherwise the
  /// controller's result is returned. With a fade, it fades to silence over a_fade, then restores
  /// volume 1 and starts the clip, returning true at once.
  /// </summary>
  public static bool TriggerClip(string a_clip, float a_fade = 0.0f) {
    if (a_fade == 0.0f) {
      if (instance.PLController.CurrentPlaylistClip == null || instance.PLController.CurrentPlaylistClip.name != a_clip) {
        return instance.PLController.TriggerPlaylistClip(a_clip);
      }
    }
    else {
      instance.PLController.FadeToVolume(0.0f, a_fade, () => {
        instance.PLController.PlaylistVolume = 1.0f;
        instance.PLController.TriggerPlaylistClip(a_clip);
      });
    }
    return true;
  }

  /// <summary>
  /// Replaces the queue only while a different clip is playing; returns true in every case.
  /// </summary>
  public static bool QueueNextClip(string a_clip) {
    if (instance.PLController.CurrentPlaylistClip != null && instance.PLController.CurrentPlaylistClip.name != a_clip) {
      instance.PLController.ClearQueue();
      instance.PLController.QueuePlaylistClip(a_clip);
      return true;
    }
    return true;
  }
  #endregion

  public void EnableCritPocket() {
    m_critPocketCount += 1;
  }

  public void DisableCritPocket() {
    m_critPocketCount -= 1;
  }

  public void EnableJackpot() {
    JackpotCount++;
  }

  public void DisableJackpot() {
    JackpotCount--;
  }

  public void registerAbilityFxCallback(ToggleAbilityFX a_callback) {
    m_abilityFX.Add(a_callback);
  }

  public void removeAbilityFxCallback(ToggleAbilityFX a_callback) {
    m_abilityFX.Remove(a_callback);
  }

  /// <summary>
  /// Registered callbacks run first, then OnToggleAbilityFXEvent; the feast hall and game
  /// transitions switch it off and on.
  /// </summary>
  public void SetAbilityFXActive(bool a_active) {

    foreach (ToggleAbilityFX callback in m_abilityFX) {
      callback(a_active);
    }
    OnToggleAbilityFX(a_active);
  }

  private void OnToggleAbilityFX(bool a_active) {
    if (OnToggleAbilityFXEvent != null) {
      OnToggleAbilityFXEvent(a_active);
    }
  }

  /// <summary>
  /// Each loop spawns one normal-table drop with its own double-prize roll, so a_amount 3 gives 3
  /// to 6 drops.
  /// </summary>
  public void SpawnLoot(int a_amount, Vector3 a_target) {
    for (int i = 0; i < a_amount; ++i) {
      InventoryManager.SpawnLoot(m_itemProgressionData, false, a_target, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Spawn loot" });
      if (DoublePrizeBonus()) {
        InventoryManager.SpawnLoot(m_itemProgressionData, false, a_target, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Spawn loot doubled" });
      }
    }
  }

  /// <summary>
  /// The buff is cast to int before it is added to the DPTBoost list.
  /// </summary>
  private void StackingGlobalDPSBuff(long a_dpsBuff) {
    StatListIntModifier mod = new StatListIntModifier();
    mod.m_iIntModifier = (int)a_dpsBuff;
    mod.m_sStatListName = "DPTBoost";
    mod.AddModifier(GlobalStats.Table);
    m_stackingDPS.Add(mod);
  }

  /// <summary>
  /// A percent of the fight's gold, or the base drop without a fight, floored at 1 when the percent
  /// is positive, then scaled by the spawn buff when it exceeds 1; a tiny percent that rounds to 0
  /// still gives 1.
  /// </summary>
  public BigInteger SpawnEnemyGold(float a_percent, int a_goldVisualAmount = InventoryManager.DEFAULT_DROP_NUMBER) {
    BigInteger goldValue;

    FightData currentFightData = Combat.CurrentFight;
    if (currentFightData != null && currentFightData.Sim != null) {
      goldValue = currentFightData.GetGoldValue();
    } else {
      goldValue = (BigInteger)GlobalStats.GoldDropAmount;
    }

    if (a_percent != 100f) {
      goldValue = BigInteger.GetPercent(goldValue, a_percent);
    }
    if (a_percent > 0f && goldValue <= 0) {
      goldValue = 1;
    }

    double dpsPerClickBoost = GlobalStats.EnemyGoldDropBuffOnSpawn.Value;
    if (dpsPerClickBoost > 1.0) {
      goldValue = BigInteger.Multiply(goldValue, GlobalStats.EnemyGoldDropBuffOnSpawn, BigInteger.RoundingModeType.RoundNearest);
    }
    if (goldValue > 0) {
      InventoryManager.SpawnGold(goldValue, a_goldVisualAmount);
    }
    return goldValue;
  }

  public void DealDirectDamage(BigInteger a_directDamage) {
    Combat.DealDirectDamage(a_directDamage);
  }

  public void DealPetDamage(BigInteger a_petDamage) {
    Combat.DealPetDamage(a_petDamage);
  }

  /// <summary>
  /// Percent stat to probability, e.g. 10 gives a 0.1 chance; never true when the stat is 0 or
  /// below.
  /// </summary>
  public bool DoublePrizeBonus() {
    double bonusprob = GlobalStats.ItemDoubleBonusChance.Value / 100d;
    return bonusprob > 0 && bonusprob > Rand();
  }

  /// <summary>
  /// Returns the hero's own StartQuest result; false for null.
  /// </summary>
  public bool StartQuest(HeroInstance a_questHero) {
    Logger.LogStatus(SUBSYSTEM, "StartQuest() started");
    if (a_questHero == null) {
      Logger.LogError(SUBSYSTEM, "StartQuest() called but no hero is selected");
      return false;
    }

    if (a_questHero.StartQuest()) {
      Logger.LogStatus(SUBSYSTEM, "StartQuest() finished");
      return true;
    }

    Logger.LogStatus(SUBSYSTEM, "StartQuest() finished");
    return false;
  }
  #region Camera Controls

  /// <summary>
  /// Null is ignored. The audio listener moves to the new camera, the previous camera object is
  /// destroyed, and the new one is parented here and set to the current fullscreen mode without
  /// animation.
  /// </summary>
  public void SetGameCamera(Camera a_camera) {
    if (a_camera == null) {
      return;
    }

    AudioManager.Instance.AttachListener(a_camera.gameObject);

    if (GameCamera != null) {
      Destroy(GameCamera.gameObject);
    }

    GameCamera = a_camera;
    GameCamera.transform.parent = transform;
    GameCameraAnimator = GameCamera.GetComponent<Animator>();
    SetGameCameraFullscreen(IsFullScreen, false);
  }

  /// <summary>
  /// Sets the animator flags and starts ScreenAnimatingCoroutine, which clears IsScreenAnimating
  /// when the matching state is reached.
  /// </summary>
  private void SetGameCameraFullscreen(bool a_enabled, bool a_animate) {
    if (GameCameraAnimator == null) {
      return;
    }
    if (IsScreenAnimating) {
      StopCoroutine(ScreenAnimatingCoroutine());
    }
    IsScreenAnimating = true;
    GameCameraAnimator.SetBool("Fullscreen", a_enabled);
    GameCameraAnimator.SetBool("Instant", !a_animate);
    StartCoroutine(ScreenAnimatingCoroutine());  
  }

  /// <summary>
  /// Waits until the animator state tagged Max or Min matches IsFullScreen, at most 5 seconds, then
  /// one more frame before clearing IsScreenAnimating and raising OnFullScreenAnimFinished.
  /// </summary>
  private IEnumerator ScreenAnimatingCoroutine() {
    float startTime = Time.time;
    while (GameCameraAnimator != null && (Time.time - startTime) < 5f) {
      AnimatorStateInfo currentState = GameCameraAnimator.GetCurrentAnimatorStateInfo(0);
      if (IsFullScreen && currentState.IsTag("Max")) {
        break;
      }
      else if (!IsFullScreen && currentState.IsTag("Min")) {
        break;
      }
      yield return null;
    }

    yield return null;

    IsScreenAnimating = false;
    if (OnFullScreenAnimFinished != null) {
      OnFullScreenAnimFinished(IsFullScreen);
    }
  }

  private void SetGameCameraEndofGame() {
    if (GameCameraAnimator == null) {
      return;
    }
    GameCameraAnimator.SetBool("EndGame", true);
  }

  public void ToggleFullScreen() {
    SetFullScreen(!IsFullScreen, true);
  }

  /// <summary>
  /// Ignored while locked or when the mode is unchanged; the game screen and HUD sounds follow only
  /// when the game screen exists.
  /// </summary>
  public void SetFullScreen(bool a_enabled, bool a_animate = true) {
    if (IsScreenLocked || a_enabled == IsFullScreen) {
      return;
    }

    if (OnSetFullScreen != null) {
      OnSetFullScreen(a_enabled);
    }

    IsFullScreen = a_enabled;
    SetGameCameraFullscreen(a_enabled, a_animate);
    
    if (GameScreen.Instance != null) {
      GameScreen.Instance.SetFullScreen(a_enabled, a_animate);
      if (a_enabled) {
        Game.PlaySoundByName("HUD_Bottom_Collapse", Game.GenericSoundBankID);
      } else {
        Game.PlaySoundByName("HUD_Bottom_Expand", Game.GenericSoundBankID);
      }
    }
  }

  private void SetFullScreenLock(bool a_locked) {
    IsScreenLocked = a_locked;
  }

  /// <summary>
  /// Forces windowed mode before locking, since SetFullScreen is ignored once locked.
  /// </summary>
  private void CheckTDScreenLock(bool a_forceLock = false) {
    if (a_forceLock || (Combat != null && Combat.Position.TimeDevourer)) {
      SetFullScreen(false);
      SetFullScreenLock(true);
    }
  }

  /// <summary>
  /// Starts at most one 3-second unlock delay, and only while locked.
  /// </summary>
  private void CheckTDScreenUnlock() {
    if (!IsScreenLocked) {
      return;
    }

    if (m_screenUnlockCoroutine != null) {
      return;
    }

    m_screenUnlockCoroutine = StartCoroutine(ScreenUnlockTime());
  }

  private IEnumerator ScreenUnlockTime() {
    yield return new WaitForSeconds(3f);

    SetFullScreenLock(false);

    m_screenUnlockCoroutine = null;
  }
  #endregion

  #region Unity Events
  /// <summary>
  /// Resetting the loop detector lets the tutorial daily reward fire again; world, camera and
  /// skybox are hidden while the feast hall shows, and the machine moves to FEAST_HALL.
  /// </summary>
  private void OnFeastHallTransition(EventParticipant a_participant, ClickerEvents a_event) {
    m_dailyRewardLoopDetector = false;
    AudioManager.Instance.FireEvent("StopCurrentWorldSounds");
    AudioManager.Instance.FireEvent("PlayFeastHall");
    if(!AudioManager.Instance.MuteMusic){
      AudioManager.Instance.FireEvent("StopBeds");  
    }
    if (GameCamera) {
      GameCamera.gameObject.SetActive(false);
    }

    if (Combat.Planet != null) {
      Combat.Planet.HideCurrentWorld();
    }
    if (currentSkybox != null) {
      currentSkybox.SetActive(false);
    }
    if (FeastHall.m_instance != null) {
      FeastHall.m_instance.Show();
    }

    SetAbilityFXActive(false);
    m_sm.Post(Events.FEAST_HALL);
  }

  /// <summary>
  /// Shows the world again, destroys every active hero visual except the current hero's and
  /// repositions that one, then restores audio, camera and HUD.
  /// </summary>
  private void OnGameTransition(EventParticipant a_participant, ClickerEvents a_event) {
    m_dailyRewardLoopDetector = false;

    if (Combat.Planet != null) {
      Combat.Planet.ShowCurrentWorld(string.Empty);
    }
    if(currentSkybox != null){
      currentSkybox.SetActive(true);
    }
    if (FeastHall.m_instance != null) {
      FeastHall.m_instance.Hide();
    }

    // Display hero avatar model in proper position for game screen
    foreach (KeyValuePair<int, HeroInstance> entry in GameClient.Instance.HeroDataInstances) {
      if (!entry.Value.HeroVisualActive) {
        continue;
      }

      entry.Value.VisualInstance.RootTrans.position = m_heroPosition;
      if (m_currentHero == null || m_currentHero != entry.Value) {
        entry.Value.DestroyHeroVisual();
      }
    }

    if (m_currentHero != null && m_currentHero.HeroVisualActive) {
      m_currentHero.VisualInstance.RootTrans.localPosition = m_heroPosition;
      m_currentHero.VisualInstance.RootTrans.localEulerAngles = Vector3.zero;
      m_currentHero.VisualInstance.ShowCombat();
    }

    AudioManager.Instance.FireEvent("StopFeastHall");
    Combat.Planet.ReloadSound();

    GameClient.Instance.PlanetController.ResetCamera();
    if (GameScreen.Instance != null) {
      GameScreen.Instance.SetFullScreen(IsFullScreen, false);
      GameScreen.Instance.LevelChange(GlobalStats.CurrentLevel.Value, true);
    }

    // Raises the transition-complete event after the configured transition time.
    GameUtils.AddTimer(KillLoadingScreen, "KillLoadingScreen", GameClient.Instance.ClientConstants.m_gameFeastHallTransitionTime);
    SetAbilityFXActive(true);
    if (a_participant == null) {
      Logger.LogError(SUBSYSTEM, "On particpant data for OnGameTransition");
      return;
    }
    TransitionToGameEventData transitionEvent = a_participant.GetDataByType<TransitionToGameEventData>();
    if (transitionEvent == null) {
      Logger.LogError(SUBSYSTEM, "On TransitionToGameEventData for OnGameTransition event");
      return;
    }
  }

  /// <summary>
  /// Posts BoostEmpty only when exactly one boost is collected and its quantity is now zero.
  /// </summary>
  private void BoostUsedHandler(EventParticipant a_participant, ClickerEvents a_event) {
    List<BoostAsset> boosts = InventoryManager.GetCollectedBoosts();
    if (boosts == null || boosts.Count == 0) {
      return;
    }

    if (boosts.Count > 1) {
      return;
    }

    if (boosts.Count == 1) {
      BoostAsset asset = boosts[0];
      if (asset == null || InventoryManager.GetQuantity(asset.TID) != 0) {
        return;
      }
    }
    MarketingManager.Instance.PostEvent("BoostEmpty");
  }

  public void OnBoostUsed(BoostAsset a_asset) {
    if (OnBoostUsedEvent != null) {
      OnBoostUsedEvent(a_asset);
    }
  }

  public void BoostEffectEnded(BoostAsset a_boost) {
    if (OnBoostEffectEndedEvent != null) {
      OnBoostEffectEndedEvent(a_boost);
    }
  }

  private void KillLoadingScreen() {
    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_TRANSITION_COMPLETE, new EventParticipant());
  }
  #endregion
  #region UI Stuff  

  /// <summary>
  /// Toggles the canvas EventSystem and prize input; a canvas without an EventSystem returns before
  /// prize input is touched.
  /// </summary>
  public static void EnableAllInput(bool a_enable = true) {
    if (!instance) {
      return;
    }
    if (instance.uiManager && instance.uiManager.Canvas) {
      EventSystem canvasEventSystem = instance.uiManager.Canvas.GetComponent<EventSystem>();
      if (canvasEventSystem == null) {
        return;
      }
      canvasEventSystem.enabled = a_enable;
    }

    if (instance.m_prizeProgressionData != null) {
      instance.m_prizeProgressionData.InputEnabled = a_enable;
    }
  }

  public static void DisableAllInput() {
    EnableAllInput(false);
  }
  #endregion

  #region Third Party Camera Controls
  public void SetTriggerOnCurrentCamera(string a_trigger) {
    if(GameCameraAnimator == null){
      return;
    }

    GameCameraAnimator.SetTrigger(a_trigger);
  }

  public void SetBoolOnCurrentCamera(string a_trigger, bool a_value)
  {
    if (GameCameraAnimator == null)
    {
      return;
    }

    GameCameraAnimator.SetBool(a_trigger, a_value);
  }

  public void ToggleDefaultMaskOnCurrentCamera(){
    if(GameCamera == null){
      return;
    }

    // Clears the Default layer's bit in the culling mask, e.g. with Default at layer 0 a mask of
    // 0b111 becomes 0b110; calling it again changes nothing.
    GameCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Default"));
  }
  
  public void AttachCurrentCameraAsListener() {
    if (GameCamera != null) {
      AudioManager.Instance.AttachListener(GameCamera.gameObject);
    }
  }

  public Vector3 GetCurrentCameraPosition() {
    if (GameCamera == null) {
      return Vector3.zero;
    }
    return GameCamera.transform.position;
  }

  public Ray DoRaycastAgainstCurrentCamera(Vector2 a_pos){
    if (GameCamera == null) {
      return new Ray();
    }

    return GameCamera.ScreenPointToRay(a_pos);
  }

  public bool IsCurrentCameraAnimatorNull(){
    return GameCameraAnimator == null;
  }

  public int GetCurrentCameraLayerCount(){
    if(GameCameraAnimator == null){
      return 0;
    }

    return GameCameraAnimator.layerCount;
  }

  public string GetCurrentCameraLayerName(int a_layer){
    if(GameCameraAnimator == null){
      return null;
    }

    return GameCameraAnimator.GetLayerName(a_layer);
  }

  public AnimatorStateInfo GetCurrentCameraAnimationStateInfo(int a_layer) {
    if (GameCameraAnimator == null) {
      return new AnimatorStateInfo();
    }

    return GameCameraAnimator.GetCurrentAnimatorStateInfo(a_layer);
  }
  #endregion

  #region Lumberjack Skill change

  /// <summary>
  /// Matches heroes by exact DebugName; true subscribes and false unsubscribes both ability events.
  /// </summary>
  private void RegisterToListenToLumberjackSkill(bool a_val) {
    if (!GameClient.HasInstance) {
      return;
    }

    foreach (KeyValuePair<int, HeroInstance> entry in GameClient.Instance.HeroDataInstances) {
      if (entry.Value.DebugName.CompareTo(LUMBERJACK_DEBUG_NAME) == 0) {
        if (a_val) {
          entry.Value.HeroAbility.OnAbilityStartedEvent += OnLumberjackAbilityStart;
          entry.Value.HeroAbility.OnAbilityCompleteEvent += OnLumberjackAbilityComplete;
        }
        else {
          entry.Value.HeroAbility.OnAbilityStartedEvent -= OnLumberjackAbilityStart;
          entry.Value.HeroAbility.OnAbilityCompleteEvent -= OnLumberjackAbilityComplete;
        }
      }
    }
  }

  public void OnLumberjackAbilityStart(HeroAbilityTemplate a_template) {
    m_lumberjackSkillActive = true;
  }

  public void OnLumberjackAbilityComplete(HeroAbilityTemplate a_template) {
    m_lumberjackSkillActive = false;
  }
  #endregion

  #region MarketingData

  /// <summary>
  /// Event data for MARKETING; OnMarketingStarted reads the DM flag from it.
  /// </summary>
  private class MarketingData {
    public bool m_processDM;

    public override string ToString() {
      return string.Format("MarketingData - ProcessDM[{0}]", m_processDM);
    }
  }
  #endregion

  #region EndOfGameData

  /// <summary>
  /// Carried as state machine event data from EndOfGame through START_NEW_GAME,
  /// SHOW_NEW_GAME_REWARDS, START_NEW_LOOP and RESET_GAME.
  /// </summary>
  public class EndOfGameContext {
    public bool m_starEarned;
    public bool m_showRewards;
    public long m_totalStars;
    public Zodiac m_currentZodiac;
    public long m_currentZodiacStars;
    public int m_newZodiacIndex;
    public long m_newZodiacStars;
    public HeroTemplateAsset m_heroUnlocked;
    public BigInteger m_essenceCompleteReward;
    public BigInteger m_totalEssence;
    public bool m_firstGameCompletion;
    public BigInteger m_skillPointsCompleteReward;
    public BigInteger m_totalSkillPoints;
    public List<HeroTemplateAsset> m_validHeroes = new List<HeroTemplateAsset>();
    public List<int> m_itemsToReward = new List<int>();
    public int m_guildPointsCompleteReward;
  }
  #endregion

  /// <summary>
  /// Events posted to the state machine; each state only reacts to the ones its transitions list.
  /// </summary>
  public enum Events {
    INIT,
    PAUSE,
    RESUME,
    START_NEW_GAME,
    SHOW_NEW_GAME_REWARDS,
    START_NEW_LOOP,
    CLEAR_PERSIST,
    LOGIN_CHANGE,
    RELOAD,
    TUTORIAL_START,
    TUTORIAL_STOP,
    MARKETING,
    MARKETING_DONE,
    FEAST_HALL,
    TIME_GATE_MENU_START,
    TIME_GATE_MENU_END,
    HERO_AWAKENED,
    RUNNING,
    SHUTTING_DOWN,
    SUCCESS,
    FAILURE,
    NON_MODAL_POPUP,
    MODAL_POPUP,
    RUN_DAILY_REWARDS,
    STORE_PURCHASE_START,
    STORE_PURCHASE_END,
    CONNECTION_LOST,
    CONNECTION_RESTORED,
    MODAL_POPUP_SUCCESS,
  }

  /// <summary>
  /// State identifiers; ConfigureStateMachineCR adds a state for the keys it uses.
  /// </summary>
  public enum Keys {
    START,
    INIT,
    RUNNING,
    SHUTTING_DOWN,
    START_NEW_GAME,
    START_NEW_LOOP,
    CLEAR_PERSIST,
    PAUSED,
    NON_MODAL_PAUSE,
    NON_MODAL_RESUME,
    MODAL_PAUSE,
    MODAL_RESUME,
    FEAST_HALL,
    TIME_GATE_MENU,
    TUTORIAL,
    FEAST_HALL_PAUSE,
    FEAST_HALL_TUTORIAL,
    SETTINGS_TUTORIAL,
    STORE_TUTORIAL,
    FRIENDS_TUTORIAL,
    HERO_DETAIL_TUTORIAL,
    TIME_GATE_TUTORIAL,
    LOGIN_CHANGE_START_RUNNING,
    LOGIN_CHANGE_MODAL,
    LOGIN_CHANGE_NON_MODAL,
    LOGIN_CHANGE_FEAST_HALL,
    CONNECTION_LOST_RUNNING,
    CONNECTION_LOST_NON_MODAL,
    CONNECTION_LOST_FEAST_HALL,
    MARKETING,
    MARKETING_DONE,
    START_RUNNING,
    SHOW_NEW_GAME_REWARDS,
    RESET_GAME,
    RELOAD_GAME,
    HERO_AWAKENED,
    HERO_AWAKENED_TUTORIAL,
    NON_MODAL_POPUP,
    MODAL_POPUP,
    DAILY_REWARD,
    STORE_PURCHASE_START,
    STORE_PURCHASE_END,
    QUIT,
    SHOW_SUSPEND_UI,
  }
}
