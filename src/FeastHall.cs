/*
 * Runs the feast hall scene. It keeps five prop ranks and a cauldron level in global stats and
 * swaps the matching prop when a rank changes. It seats awakened heroes at hero nodes and runs the
 * spell flows for hall upgrades, quests and relics. Start publishes the singleton, and a coroutine
 * waits for the launcher before registering event handlers: a feast hall transition builds the
 * hero list, camera and screen, and a game transition tears them down. Prop swaps run as game
 * actions whose created object comes back through the create-object event, matched to its slot by
 * the last upgrade type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platform;
using Platform.Analytics;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

public class FeastHall : MonoBehaviour
{
    /// <summary>
    /// Shared by the furniture-slot choice and the relic pick; Next(count) yields an index from 0
    /// to count - 1.
    /// </summary>
    private static readonly System.Random m_random = new System.Random();
    /// <summary>
    /// Tag passed to every log call from this class.
    /// </summary>
    private static readonly string SUBSYSTEM = "FEASTHALL";

    /// <summary>
    /// Names of the global stats behind each prop rank and the cauldron level; the properties below
    /// look the Stat up by name on every access instead of caching it.
    /// </summary>
    private const string m_tableStatName = "FeastHallTableLevel";
    private const string m_chairStatName = "FeastHallChairLevel";
    private const string m_cauldronStatName = "CauldronLevel";
    private const string m_hallStatName = "FeastHallHallLevel";
    private const string m_decorStatName = "FeastHallDecorLevel";

	/// <summary>
	/// FeastHall is a singleton; this is the one and only instance.
	/// </summary>
	#region Core Data Objects
	public static FeastHall m_instance;
    /// <summary>
    /// Taken from this GameObject in Initialize when it has a parent; otherwise the serialized
    /// value stays, and if neither exists Initialize stops before registering any event handler.
    /// </summary>
    public UIManager m_uiManager;

    /// <summary>
    /// Template ID of the camera prefab; OnFeastHallTransition instantiates a copy of it whenever
    /// no live camera exists.
    /// </summary>
    [TemplateIDField(typeof(Camera), "sceneCamera")]
    public int m_sceneCamera;
    private Camera m_sceneCameraInstance;
    public Camera SceneCameraObject
    {
        get
        {
            // Resolved on first access and then cached; this is the prefab asset, not the live
            // camera that SceneCamera returns.
            if (m_sceneCameraInstance == null)
            {
                m_sceneCameraInstance = MonoSingleton<AssetCacher>.Instance.CacheAsset<Camera>(m_sceneCamera);
            }
            return m_sceneCameraInstance;
        }
    }

    /// <summary>
    /// Context of the running quest transition, kept so TriggerHeroQuestAction can stop it before
    /// starting another; m_questTransitionAction must be assigned before any quest starts, since
    /// every trigger initializes it.
    /// </summary>
    public GameActionContext m_questTransitionContext = null;
    public GameAction m_questTransitionAction = null;

    /// <summary>
    /// The live camera and its controller exist only inside the feast hall: they are created on the
    /// feast hall transition and destroyed and nulled on the game transition, which turns drag and
    /// input calls into no-ops.
    /// </summary>
    protected Camera m_feastHallCamera = null;
    protected CameraController m_feastHallCameraController = null;
    /// <summary>
    /// Speed passed to PanToObject for relic pans and hero centering.
    /// </summary>
    [SerializeField]
    float m_relicUpgradeCameraPanSpeed;

    /// <summary>
    /// Stats template; Initialize seeds the global stat container from its clone when no container
    /// exists yet.
    /// </summary>
    [TemplateIDField(typeof(StatsContainer), "Stats")]
    [SerializeField]
    private int m_stats;
    private StatsContainer m_statsInstance;
    public StatsContainer Stats
    {
        get
        {
            if (m_statsInstance == null)
            {
                m_statsInstance = MonoSingleton<AssetCacher>.Instance.CacheAsset<StatsContainer>(m_stats);
            }
            return m_statsInstance;
        }
    }

    /// <summary>
    /// Delay between the relic camera pan finishing and IsCastingSpell being cleared.
    /// </summary>
    [SerializeField]
    float m_timeToWaitAfterCastingRelic;
	#endregion

	#region Heroes

	/// <summary>
	/// Awakened heroes seated at hero nodes; filled on each feast hall transition and relies on the
	/// game transition clearing it, so heroes from one visit are not added again on the next.
	/// </summary>
	private readonly List<HeroInstance> m_unlockedHeroes = new List<HeroInstance>();
    public List<HeroInstance> UnlockedHeroes
	{
		get { return m_unlockedHeroes; }
	}

    private Stat<long> TableStat
    {
        get { return GlobalStats.Table.GetStat<long>(m_tableStatName); }
    }
    /// <summary>
    /// Reads the long stat narrowed to int; setting stores the rank and then swaps the table prop
    /// to the prefab for that rank, which is used directly as an index into TableRanks.
    /// </summary>
    public int TableRank
    {
        get { return (int)TableStat.Value; }
        set
        {
            TableStat.Set(value);
            UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_TABLE);
        }
    }

    private Stat<long> ChairStat
    {
        get { return GlobalStats.Table.GetStat<long>(m_chairStatName); }
    }
    /// <summary>
    /// Same read-and-swap pattern as TableRank, for the chair prop.
    /// </summary>
    public int ChairRank
    {
        get { return (int)ChairStat.Value; }
        set
        {
            ChairStat.Set(value);
            UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_CHAIRS);
        }
    }

    private Stat<long> CauldronStat
    {
        get { return GlobalStats.Table.GetStat<long>(m_cauldronStatName); }
    }
    /// <summary>
    /// Unlike the ranks, setting this only clamps and stores; UpdateCauldronVisual swaps the
    /// cauldron prop. Values above the maximum are cut, so 1200 becomes 999 with the default
    /// maximum; there is no lower bound.
    /// </summary>
    public int CauldronLevel
    {
        get { return (int)CauldronStat.Value; }
        set
        {
            if (value > m_maxCauldronLevel)
            {
                value = m_maxCauldronLevel;
            }

            CauldronStat.Set(value);
        }
    }

    private Stat<long> HallStat
    {
        get { return GlobalStats.Table.GetStat<long>(m_hallStatName); }
    }
    public int HallRank
    {
        get { return (int)HallStat.Value; }
        set
        {
            HallStat.Set(value);
            UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_HALL);
        }
    }

    private Stat<long> DecorStat
    {
        get { return GlobalStats.Table.GetStat<long>(m_decorStatName); }
    }
    public int DecorRank
    {
        get { return (int)DecorStat.Value; }
        set
        {
            DecorStat.Set(value);
            UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_DECOR);
        }
    }

    /// <summary>
    /// Null when no GameClient exists; UpdateFurnitureObject and UpdateFeastHallBonuses then return
    /// early, so the rank setters still store the stat but swap nothing.
    /// </summary>
    public FeastHallProgression FeastHallProgression
    {
        get { return !MonoSingleton<GameClient>.HasInstance ? null : MonoSingleton<GameClient>.Instance.FeastHallProgression; }
    }

    public bool InFeastHall
    {
        get { return m_inFeastHall; }
    }

    public Camera SceneCamera
    {
        get { return m_feastHallCamera; }
    }
    
    public CameraController SceneCameraController
    {
        get { return m_feastHallCameraController; }
    }
    #endregion

    #region Spell Cooldowns
    /// <summary>
    /// Raises EVENT_ON_FINISH_SPELLCASTING only on a change from true to false: setting false twice
    /// raises one event, and setting true raises none.
    /// </summary>
    public bool IsCastingSpell
    {
        get { return m_isCastingSpell; }
        set
        {
            var oldValue = m_isCastingSpell;
            m_isCastingSpell = value;

            // if the value just went false do things
            if (oldValue && !value && MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
            {
                MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_FINISH_SPELLCASTING);
            }
        }
    }
    #endregion

    #region Level Up Cauldron
    /// <summary>
    /// Serialized cap applied by the CauldronLevel setter.
    /// </summary>
    [SerializeField]
    private int m_maxCauldronLevel = 999;

    public int MaxCauldronLevel
    {
        get { return m_maxCauldronLevel; }
    }
    public GameObject Cauldron
    {
        get { return m_feastHallCauldronObj; }
    }
    #endregion

    #region FeastHall
    /// <summary>
    /// Slot of the most recent swap started by UpdateFurnitureObject; OnCreateFeastHallUpgrade uses
    /// it to choose which field receives the object named by the create event, so each create event
    /// goes to whichever swap started last.
    /// </summary>
    private FHUpgradeActionType m_lastUpgrade;
    private GameObject m_feastHallTableObj;
    private GameObject m_feastHallChairObj;
    private GameObject m_feastHallCauldronObj;
    /// <summary>
    /// Prefab ID of the current cauldron object; UpdateCauldronVisual compares it to decide whether
    /// a level change needs a new prefab or only new level text.
    /// </summary>
    private int m_feastHallCauldronTID;
    private GameObject m_feastHallObj;
    private GameObject m_feastHallDecorObj;

	protected HeroNodeManager m_nodeManager;
    private HeroInstance m_selectedHeroInstance;
	private bool m_isCastingSpell;
    private bool m_inFeastHall = false;

    /// <summary>
    /// Relic candidates, rebuilt from unlocked heroes on every SelectRelic, and the heroes rerolled
    /// away during the current selection; conjuring a relic clears both.
    /// </summary>
    private List<HeroInstance> m_availableRelics = new List<HeroInstance>();
    private List<HeroInstance> m_rerollRelics = new List<HeroInstance>();
    #endregion

	#region MonoBehaviour Methods

    // ReSharper disable once UnusedMember.Local
	private void Start()
	{
        // Set before the coroutine starts, so other code can reach the instance while
        // initialization is still waiting.
        m_instance = this;

        StartCoroutine(Initialize());
	}
    private IEnumerator Initialize()
    {
        // Checks every 0.1 seconds until the launcher reports ready; nothing below runs before
        // that.
        while (!Launcher.IsInitialized)
        {
            yield return new WaitForSeconds(.1f);
        }

        // Seeds the global stats only once, from a clone of the Stats asset, and points the
        // currency manager at that same container.
        if (GlobalStats.Container == null)
        {
            GlobalStats.SetStatsContainer(Stats.Clone());
            Singleton<EverCurrencyManager>.Instance().SetStatContainer(GlobalStats.Container);
        }

        if (transform.parent)
        {
            m_uiManager = GetComponent<UIManager>();
        }

        // Returning here leaves every event handler unregistered and the node manager unset, so
        // the feast hall never opens.
        if (!m_uiManager)
        {
            Logger.LogError(SUBSYSTEM, "Failed to find UI Manager");
            yield break;
        }

        // Each registration here is mirrored by an unregister in OnDestroy; a new event must be
        // added to both.
        if (MonoSingleton<GameClient>.Instance.ClientEventManager)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CREATE_GAMEOBJECT, OnCreateFeastHallUpgrade);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CAMERA_PAN_COMPLETE, OnRelicCameraPanComplete);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, OnFeastHallTransition);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, OnGameTransition);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_QUEST_START, OnQuestStart);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_QUEST_COLLECT, OnQuestCollect);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_UNLOAD, OnGameUnloaded);
            
        }
    
		// The node manager is found by object name; seating, quests, relics and celebrations all
		// depend on it.
		GameObject heroNodes = GameObject.Find("HeroNodes");
		m_nodeManager = heroNodes.GetComponent<HeroNodeManager>();
    }

    public void OnPersistenceLoaded()
    {
        // Recomputes the bonuses from the loaded hall level so the global modifiers match saved
        // progress.
        UpdateFeastHallBonuses();
    }

    // ReSharper disable once UnusedMember.Local
	private void OnDestroy()
	{
		m_unlockedHeroes.Clear();

		if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CREATE_GAMEOBJECT, OnCreateFeastHallUpgrade);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CAMERA_PAN_COMPLETE, OnRelicCameraPanComplete);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, OnFeastHallTransition);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, OnGameTransition);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_QUEST_START, OnQuestStart);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_QUEST_COLLECT, OnQuestCollect);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_UNLOAD, OnGameUnloaded);
        }
        // Unused assets are released on destroy only on devices flagged as low memory.
        if (SystemProfile.LowMemory)
        {
            Resources.UnloadUnusedAssets();
        }
	}
	#endregion

	#region Event Watchers

    protected void OnFeastHallTransition(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Only awakened heroes are collected. Relic candidates come from unlocked heroes instead,
        // so the two sets can differ.
        foreach (KeyValuePair<int, HeroInstance> pair in MonoSingleton<GameClient>.Instance.HeroDataInstances)
        {
            if (pair.Value.IsAwakened)
            {
                m_unlockedHeroes.Add (pair.Value);
            }
        }

        // Seating happens before the screen is pushed; if the node manager is not ready yet,
        // SeatHeros defers through WaitForNodeManager.
        SeatHeros();
        m_uiManager.PushScreen ("FeastHallScreen", true);
        CauldronView cauldronView = FeastHallScreen.Instance.CauldronTab;
        // Subscribed here and removed in OnGameTransition, so cauldron visual changes trigger
        // celebrations only while the screen is up.
        cauldronView.CauldronVisualUpdated += OnCauldrenVisualUpdated;

        // Usually null here because OnGameTransition destroys the camera; the reactivate branch
        // covers a camera that exists but is inactive.
        if (!m_feastHallCamera)
        {
            m_feastHallCamera = Instantiate(SceneCameraObject);
            m_feastHallCamera.gameObject.transform.parent = transform;
            m_feastHallCameraController = m_feastHallCamera.GetComponent<CameraController>();
        }
        else
        {
            m_feastHallCamera.gameObject.SetActive(true);
        }
        // Recorded so SetCameraZoomFOV can refocus on it and OnGameTransition can restore it.
        StartingCameraPos = m_feastHallCamera.gameObject.transform.position;

        EverClickerTutorialManager.Instance.RefreshLockedUI();

        MonoSingleton<AudioManager>.Instance.AttachListener(m_feastHallCamera.gameObject);
        
        WorldRenderSettings renderSettings = m_feastHallCamera.GetComponent<WorldRenderSettings>();
        if (renderSettings == null)
        {
            Logger.LogError(SUBSYSTEM, "No WorldRenderSettings on FeastHallCamera - " + m_feastHallCamera);
        }
        else
        {
            renderSettings.SetRenderSettings();
        }

        // KillLoadingScreen runs on a timer after the configured transition time and signals that
        // the transition is complete.
        GameUtils.AddTimer(new System.Action(KillLoadingScreen), "KillLoadingScreen", MonoSingleton<GameClient>.Instance.ClientConstants.m_gameFeastHallTransitionTime, false);
        
        MonoSingleton<MarketingManager>.Instance.PostEvent("FeastHallVisit");

        Game.instance.AttemptMarketingPause(true, false, true);
    }

	protected void OnGameTransition(EventParticipant a_participant, ClickerEvents a_event)
	{
		// put the camera back on the character
		Game.instance.AttachCurrentCameraAsListener();

        // turn off the feast hall camera tracing the scene
        if (m_feastHallCamera && m_feastHallCamera.gameObject && m_feastHallCamera.gameObject.activeInHierarchy)
        {
            // The position is reset before the camera is destroyed; the next visit instantiates a
            // fresh camera.
            m_feastHallCamera.gameObject.transform.position = StartingCameraPos;
            m_feastHallCamera.gameObject.SetActive(false);
            Destroy(m_feastHallCamera.gameObject);
            m_feastHallCamera = null;
            m_feastHallCameraController = null;
        }

        if (m_uiManager && FeastHallScreen.Instance != null)
        {
            // remove the cauldron event subscription for changes
            CauldronView cauldronView = FeastHallScreen.Instance.CauldronTab;
            cauldronView.CauldronVisualUpdated -= OnCauldrenVisualUpdated;

            // this should be the only screen but, as a precaution...
            m_uiManager.PopScreen ("FeastHallScreen");
        }
        
        // Each link is checked so that leaving works even with no world loaded; the world's render
        // settings replace the ones the feast hall camera applied.
        if (Game.instance != null && Game.instance.Combat != null && Game.instance.Combat.Planet != null && Game.instance.Combat.Planet.CurrentWorld != null && Game.instance.Combat.Planet.CurrentWorld.WorldVariant != null)
        {
            Game.instance.Combat.Planet.CurrentWorld.WorldVariant.ApplyWorldRenderSettings();
        }

		EverClickerTutorialManager.Instance.RefreshLockedUI();
        // Hero visuals are removed while the list still holds them, and only then is the list
        // cleared.
        RemoveHeroes();
		m_unlockedHeroes.Clear();

        // The event data is checked only after all cleanup, so a missing participant still leaves
        // the feast hall torn down; only the marketing pause depends on this data.
        if (a_participant == null) {
            Logger.LogError (SUBSYSTEM, "No participant data sent for OnGameTransition");
            return;
        }

        TransitionToGameEventData gameEventData = a_participant.GetDataByType<TransitionToGameEventData>();
        if (gameEventData == null) {
            Logger.LogError(SUBSYSTEM, "No TransitionToGameEventData in OnGameTransition event");
            return;
        }

        // The pause is attempted only when the transition was not caused by a pause.
        if (gameEventData.DueToPause == false) {
            Game.instance.AttemptMarketingPause(true, true, true);
        }
	}

    private void KillLoadingScreen()
    {
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_TRANSITION_COMPLETE, new EventParticipant());
    }

    /// <summary>
    /// Checks every half second. If the node manager is destroyed while waiting, the loop ends and
    /// SeatHeros logs the missing manager.
    /// </summary>
    protected IEnumerator WaitForNodeManager()
    {
        while (m_nodeManager && !m_nodeManager.Initialized)
        {
            yield return new WaitForSeconds(0.5f);
        }

        SeatHeros();
    }

    protected void RemoveHeroes()
    {
        if (m_nodeManager)
        {
            m_nodeManager.RemoveAllHeroes();
        }
    }

    /// <summary>
    /// Does nothing without a GameClient; with one, it either seats the current list, defers until
    /// the node manager is initialized, or logs a missing manager.
    /// </summary>
    protected void SeatHeros()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            if (!m_nodeManager)
            {
                Logger.LogError(SUBSYSTEM, "Node Manager not set!  Seating heroes failed!");
                return;
            }
            else if (!m_nodeManager.Initialized)
            {
                // Returns at once; the coroutine calls SeatHeros again after Initialized turns
                // true, and seating happens then.
                Runnable.Run (WaitForNodeManager (), "WaitForNodeManager");
                return;
            }

            if (m_nodeManager)
            {
                m_nodeManager.SeatHeroes(m_unlockedHeroes);
            }
        }
    }


	/// <summary>
	/// Receives the object created by a furniture swap action and stores it in the field for
	/// m_lastUpgrade. For the cauldron it also re-reads the prefab ID for the current level,
	/// keeping m_feastHallCauldronTID in step with the new object. Types outside the five slots are
	/// ignored.
	/// </summary>
	private void OnCreateFeastHallUpgrade(EventParticipant a_participant, ClickerEvents a_event)
	{
        GameObjectEventData GameObjectData = a_participant.GetDataByType<GameObjectEventData>();

        switch (m_lastUpgrade) {
        case FHUpgradeActionType.UPGRADE_TABLE:
            m_feastHallTableObj = GameObjectData.GameObject;
            break;

        case FHUpgradeActionType.UPGRADE_CHAIRS:
            m_feastHallChairObj = GameObjectData.GameObject;
            break;

        case FHUpgradeActionType.UPGRADE_CAULDRON:
            {
                m_feastHallCauldronObj = GameObjectData.GameObject;

                CauldronObjects cauldronData = FeastHallProgression.GetCauldronForLevel(CauldronLevel);
                if (cauldronData != null)
                {
                    m_feastHallCauldronTID = cauldronData.m_cauldronPrefabID;
                }
            }
            break;

        case FHUpgradeActionType.UPGRADE_HALL:
            m_feastHallObj = GameObjectData.GameObject;
            break;

        case FHUpgradeActionType.UPGRADE_DECOR:
            m_feastHallDecorObj = GameObjectData.GameObject;
            break;
        }
    }

	private void OnQuestStart(EventParticipant a_participant, ClickerEvents a_event)
	{
        // Every failure path below clears IsCastingSpell; on success it stays set until
        // CompletedQuestAction runs after the hero's transition action.
        QuestEventData questData = a_participant.GetDataByType<QuestEventData>();

        var hero = questData.Hero;
		if (hero == null)
		{
			Logger.LogError (SUBSYSTEM, "OnQuestStart called but the quest hero is null");
            m_instance.IsCastingSpell = false;
			return;
		}

		if (!hero.CanEnterQuest())
		{
			Logger.LogError (SUBSYSTEM, "OnQuestStart called but the quest is locked - " + hero);
            m_instance.IsCastingSpell = false;
			return;
		}

		if (Game.instance.StartQuest(hero))
		{
            // On success the hero's quest transition plays, and its callback ends the casting
            // state.
            this.TriggerHeroQuestAction(hero, CompletedQuestAction, 0.1f);
        }
        else
        {
            Logger.LogStatus(SUBSYSTEM, "StartQuest() failed");
            m_instance.IsCastingSpell = false;
        }
        // The marketing and analytics events are sent whether or not StartQuest succeeded.
        MonoSingleton<MarketingManager>.Instance.PostEvent("QuestAttempt", hero.DebugName, hero.HeroStats.HeroQuestsCompleted);

        Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("QUESTSTART", hero.HeroTemplate.TID);
	}

    /// <summary>
    /// Plays the quest transition action on the hero's visual. If no visual exists, the callback
    /// runs at once with a null context, so callers that clear the casting state still do so.
    /// </summary>
    public void TriggerHeroQuestAction(HeroInstance a_hero, GameActionContext.Del a_callBack = null, float a_time = 0.1f, bool a_startQuest = true)
    {
        Logger.LogStatus (SUBSYSTEM, "TriggerHeroQuestAction() started");
        HeroVisual visual = m_nodeManager.GetHeroVisualForHeroInstance(a_hero);
        if (visual == null)
        {
            Logger.LogStatus (SUBSYSTEM, "TriggerHeroQuestAction - no hero visual for hero " + a_hero);
            if (a_callBack != null)
            {
                a_callBack(null);
            }
            return;
        }

        // The shared action is initialized for this visual before the context that uses it is
        // built.
        m_questTransitionAction.Initialize(visual.gameObject);
        GameObjectData gameObjData = new GameObjectData();
        gameObjData.ObjectPosition = visual.transform.position;

        CameraAnimOverrideData camData = new CameraAnimOverrideData();
        camData.PlayCameraAnim = false;

        GameActionBehavior questTransitionActionBehavior = visual.GetComponent<GameActionBehavior>();
        if (questTransitionActionBehavior != null) {
            // A running transition is stopped before its context is replaced, so the previous
            // context is not left running on this behavior.
            if (m_questTransitionContext != null) {
                questTransitionActionBehavior.Stop(m_questTransitionContext);
            }

            m_questTransitionContext = new GameActionContext(visual.gameObject, m_questTransitionAction, null, a_callBack);
            m_questTransitionContext.AddData(gameObjData);
            m_questTransitionContext.AddData(camData);

            questTransitionActionBehavior.StartAction(m_questTransitionContext);
        }
        Logger.LogStatus (SUBSYSTEM, "TriggerHeroQuestAction() finished");
    }

    private void CompletedQuestAction(GameActionContext a_pActionContext)
    {
        m_instance.IsCastingSpell = false;
    }

    /// <summary>
    /// Last hero whose quest was collected; set in OnQuestCollect.
    /// </summary>
    public HeroInstance FocusQuestHero { get; private set; }

    private void OnQuestCollect(EventParticipant a_participant, ClickerEvents a_event)
    {
        HeroEventData HeroData = a_participant.GetDataByType<HeroEventData>();
        
        HeroInstance hero = HeroData.HeroData;
        // The quest is collected before the visual refresh, so the visual reflects the collected
        // state.
        hero.CollectQuest();
        HeroVisual visual = m_nodeManager.GetHeroVisualForHeroInstance(hero);
        if (visual != null)
        {
            visual.UpdateHeroVisual(true, true);
        }

        FocusQuestHero = hero;

        Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("QUESTEND_V2", hero.HeroTemplate.TID, hero.CompletedQuests);

        // The flag is true when the hero's completed-quest count equals 1 after this collection,
        // meaning this was its first.
        FeastHallScreen.Instance.OnQuestCollected(hero.HeroStats.HeroQuestsCompleted == 1);
    }

    /// <summary>
    /// Props are destroyed and their fields nulled, so the next UpdateFurnitureObject for each slot
    /// takes the direct pool-request path instead of a swap action.
    /// </summary>
    private void OnGameUnloaded(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (m_feastHallTableObj != null) {
            Destroy(m_feastHallTableObj);
            m_feastHallTableObj = null;
        }

        if (m_feastHallChairObj != null) {
            Destroy(m_feastHallChairObj);
            m_feastHallChairObj = null;
        }

        if (m_feastHallCauldronObj != null) {
            Destroy(m_feastHallCauldronObj);
            m_feastHallCauldronObj = null;
        }

        if (m_feastHallObj != null) {
            Destroy(m_feastHallObj);
            m_feastHallObj = null;
        }

        if (m_feastHallDecorObj != null) {
            Destroy(m_feastHallDecorObj);
            m_feastHallDecorObj = null;
        }
    }
	#endregion

    #region FeastHall Methods
    public Vector3 StartingCameraPos
    {
        get;
        set;
    }

    /// <summary>
    /// Requests all five props for their current ranks, then applies the bonuses for the current
    /// hall level.
    /// </summary>
    private void CreateFeastHallObjects ()
    {
        UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_TABLE);
        UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_CHAIRS);
        UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_CAULDRON);
        UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_HALL);
        UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_DECOR);

        UpdateFeastHallBonuses();
    }

    public int GetFeastHallCurrentLevel()
    {
        return GlobalStats.FeastHallLevel.Value.IntValue();
    }

    /// <summary>
    /// Applies one hall-upgrade spell. At or above the last level it refunds the spell and shows a
    /// popup. Otherwise it raises one random prop rank that is not yet maxed, shows a banner,
    /// advances the hall level by one and refreshes the bonuses.
    /// </summary>
    public void UpgradeFeastHall(SpellAsset a_spell) {
        int level = GetFeastHallCurrentLevel();

        // If we've hit the max level, let the player know and bail.
        if (level >= FeastHallProgression.FeastHallUpgradeLevels.Count) {
            a_spell.Refund();

            // This can happen during SpellManager setup, before the screen has fully initalized.
            if (FeastHallScreen.Instance != null && FeastHallProgression != null) {
                FeastHallScreen.Instance.ShowSimplePopup(FeastHallProgression.SpellRankTooHigh);
            }

            return;
        }

        // decide which objects need to be upgraded
        List<FHUpgradeActionType> upgradesToDo = new List<FHUpgradeActionType>();
        if ((TableRank + 1) < FeastHallProgression.TableRanks.Count) {
            upgradesToDo.Add(FHUpgradeActionType.UPGRADE_TABLE);
        }

        if ((ChairRank + 1) < FeastHallProgression.ChairRanks.Count) {
            upgradesToDo.Add(FHUpgradeActionType.UPGRADE_CHAIRS);
        }

        if ((HallRank + 1) < FeastHallProgression.HallRanks.Count) {
            upgradesToDo.Add(FHUpgradeActionType.UPGRADE_HALL);
        }

        if ((DecorRank + 1) < FeastHallProgression.DecorRanks.Count) {
            upgradesToDo.Add(FHUpgradeActionType.UPGRADE_DECOR);
        }

        int actionTID = 0;
        FHUpgradeActionType eventUpgrade = FHUpgradeActionType.UPGRADE_NONE;
        // With no candidates, eventUpgrade stays UPGRADE_NONE and actionTID stays 0, yet the hall
        // level still advances below.
        if (upgradesToDo.Count > 0) {
            // randomly choose if an upgrade should occur - spell just refreshes if already maxed
            int upgradeChoice = m_random.Next(upgradesToDo.Count);
            eventUpgrade = upgradesToDo[upgradeChoice];
			switch (eventUpgrade) {
			case FHUpgradeActionType.UPGRADE_TABLE:
				if ((TableRank + 1) < FeastHallProgression.TableRanks.Count) {
					// The rank setter itself swaps the prop for the new rank; actionTID only
					// records that prefab for analytics.
					TableRank += 1;
					actionTID = FeastHallProgression.TableRanks[TableRank].m_tablePrefabID;
				}
				break;

			case FHUpgradeActionType.UPGRADE_CHAIRS:
				if ((ChairRank + 1) < FeastHallProgression.ChairRanks.Count) {
					ChairRank += 1;
					actionTID = FeastHallProgression.ChairRanks[ChairRank].m_chairPrefabID;
				}
				break;

			case FHUpgradeActionType.UPGRADE_HALL:
				if ((HallRank + 1) < FeastHallProgression.HallRanks.Count) {
					HallRank += 1;
					actionTID = FeastHallProgression.HallRanks[HallRank].m_hallPrefabID;
				}
				break;

			case FHUpgradeActionType.UPGRADE_DECOR:
				if ((DecorRank + 1) < FeastHallProgression.DecorRanks.Count) {
					DecorRank += 1;
					actionTID = FeastHallProgression.DecorRanks[DecorRank].m_decorPrefabID;
				}
				break;

			case FHUpgradeActionType.UPGRADE_RANDOM_COUNT:
				Logger.LogError(SUBSYSTEM, "Cannot upgrade the feast hall object " + eventUpgrade);
                break;
			}
        }
        // Re-read after the rank change; the banner shows level + 1, the level being reached.
        level = GetFeastHallCurrentLevel();

        FeastHallScreen screen = m_uiManager.Canvas.GetComponentInChildren<FeastHallScreen> ();
        if (screen != null)
        {
            // show this so users understand what is happening when use upgrade house
            Sprite bannerImage = null;
            // The icon list is indexed by the level before the increment, so icon 0 is shown when
            // reaching level 1.
            if (FeastHallProgression != null && FeastHallProgression.RankIconTIDs != null && level < FeastHallProgression.RankIconTIDs.Count)
            {
                SpriteDisplayData displayData = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>( FeastHallProgression.RankIconTIDs[level] );
                if (displayData != null)
                {
                    bannerImage = displayData.UISprite;
                }
            }

            screen.ShowRankBanner( bannerImage, level + 1, eventUpgrade );
        }

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COMPLETE_FEASTHALL_UPGRADE);

        // next level, unlocks maybe new furniture
        GlobalStats.FeastHallLevel.Set((BigInteger)(level + 1));

        // update global counts to include new bonuses
        UpdateFeastHallBonuses();

        // make them dance
        AllHerosCelebrate();

        // Logs the prefab ID of the upgraded prop, or 0 if none was upgraded, together with the
        // new level.
        Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("FEAST_HALL_UPGRADE_V2", actionTID, level + 1);
    }

    /// <summary>
    /// Brings one prop slot in line with its current rank. An existing prop is replaced through a
    /// game action carrying create, delete, position and camera data, and the created object comes
    /// back via OnCreateFeastHallUpgrade. A missing prop is requested from the pool under this
    /// transform and stored at once.
    /// </summary>
    public void UpdateFurnitureObject (FHUpgradeActionType a_actionType)
    {
        if (FeastHallProgression == null)
        {
            return;
        }

        GameObject furnObject = null;
        int furnitureTID = 0;
        switch (a_actionType) {
		case FHUpgradeActionType.UPGRADE_TABLE:
			furnObject = m_feastHallTableObj;
            // Ranks are used directly as indexes, so each rank list needs more entries than the
            // stored rank.
            furnitureTID = FeastHallProgression.TableRanks[TableRank].m_tablePrefabID;
			break;

		case FHUpgradeActionType.UPGRADE_CHAIRS:
			furnObject = m_feastHallChairObj;
            furnitureTID = FeastHallProgression.ChairRanks[ChairRank].m_chairPrefabID;
            break;

		case FHUpgradeActionType.UPGRADE_CAULDRON:
			furnObject = m_feastHallCauldronObj;
            CauldronObjects cauldronData = FeastHallProgression.GetCauldronForLevel(CauldronLevel);
            furnitureTID = cauldronData == null ? 0 : cauldronData.m_cauldronPrefabID;
            break;

		case FHUpgradeActionType.UPGRADE_HALL:
			furnObject = m_feastHallObj;
            furnitureTID = FeastHallProgression.HallRanks[HallRank].m_hallPrefabID;
            break;

		case FHUpgradeActionType.UPGRADE_DECOR:
			furnObject = m_feastHallDecorObj;
            furnitureTID = FeastHallProgression.DecorRanks[DecorRank].m_decorPrefabID;
            break;
        }

        // Stops before touching the scene when no prefab is set for the slot.
        if (tid.IsNull(furnitureTID))
        {
            Logger.LogError(SUBSYSTEM, "UpdateFurnitorObject - PrefabTID is null for - ActionType - " + a_actionType + " FurnObj - " + furnObject);
            return;
        }

        if (furnObject != null) {
            // Build up and commit a new GameAction context to clean up the old prop and create the new one.
            m_lastUpgrade = a_actionType;

            // m_lastUpgrade, set just above, must be in place before the action starts, so that
            // the create event the action raises is stored in this slot.
            CreateGameObjectData createData = new CreateGameObjectData();
            createData.TID = furnitureTID;

            DeleteGameObjectData deleteData = new DeleteGameObjectData();
            deleteData.GameObject = furnObject;

            GameObjectData gameObjData = new GameObjectData();
            gameObjData.GameObject = furnObject;
            gameObjData.ObjectPosition = furnObject.transform.position;

            CameraData cameraData = new CameraData();
            // This is the live feast hall camera, which is null outside the feast hall.
            cameraData.CameraObject = SceneCamera;

            StartSounds(furnObject);

            // The action is looked up by upgrade type and runs on the GameActionBehavior found on
            // the progression object.
            GameActionContext furnitureUpgradeContext = new GameActionContext(
                gameObject,
                FeastHallProgression.GetByEvent(a_actionType));

            furnitureUpgradeContext.AddData(createData);
            furnitureUpgradeContext.AddData(deleteData);
            furnitureUpgradeContext.AddData(gameObjData);
            furnitureUpgradeContext.AddData(cameraData);

            GameActionBehavior actionBehavior = FeastHallProgression.GetComponent<GameActionBehavior>();
            if (actionBehavior != null) {
                actionBehavior.StartAction( furnitureUpgradeContext );
            }
        }
        else
        {
            // The pooled object is parented to this transform, and the TID is narrowed to uint for
            // the pool request.
            furnObject = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject((uint)furnitureTID, transform);

            // store that new object
            switch (a_actionType) {
            case FHUpgradeActionType.UPGRADE_TABLE:
                m_feastHallTableObj = furnObject;
                break;

            case FHUpgradeActionType.UPGRADE_CHAIRS:
                m_feastHallChairObj = furnObject;
                break;

            case FHUpgradeActionType.UPGRADE_CAULDRON:
                m_feastHallCauldronObj = furnObject;
                m_feastHallCauldronTID = furnitureTID;
                break;

            case FHUpgradeActionType.UPGRADE_HALL:
                m_feastHallObj = furnObject;
                break;

            case FHUpgradeActionType.UPGRADE_DECOR:
                m_feastHallDecorObj = furnObject;
                break;
            }
        }
    }

    /// <summary>
    /// Sends the start event to the prop's event sounds component, if it has one.
    /// </summary>
    private void StartSounds(GameObject a_furniture)
    {
        DarkTonic.MasterAudio.EventSounds eventSound = a_furniture.GetComponent<DarkTonic.MasterAudio.EventSounds>();
        if (eventSound != null)
        {
            eventSound.ReceiveEvent("StartFeastHallSound", Vector3.zero);
        }
    }

    /// <summary>
    /// Sets three global modifiers from per-level tables indexed by the current hall level, so each
    /// table needs more entries than the highest level; level 3 reads index 3 of each.
    /// </summary>
    private void UpdateFeastHallBonuses()
    {
        int level = GetFeastHallCurrentLevel();

        if(FeastHallProgression == null)
        {
            return;
        }

        GlobalStats.FeastHallBoostDurationModifier.Set(FeastHallProgression.BoostDurationModifiers[level]);
        GlobalStats.FeastHallCriticalChanceBonus.Set(FeastHallProgression.CriticalChanceBonuses[level]);
        GlobalStats.FeastHallHeroCooldownModifier.Set(FeastHallProgression.HeroCooldownModifiers[level]);
    }

    /// <summary>
    /// Props are requested before the display is enabled, so SetFeastHallDisplay finds them and
    /// starts their sounds.
    /// </summary>
    public void Show()
    {
        CreateFeastHallObjects();
        SetFeastHallDisplay(true);
    }

    /// <summary>
    /// Hiding destroys the props instead of deactivating them; a later Show requests them again
    /// from the pool.
    /// </summary>
    public void Hide()
    {
        SetFeastHallDisplay(false);
    }

    /// <summary>
    /// Runs a zoom command directly, without the refocus that SetCameraZoomFOV does first.
    /// </summary>
    public void SetCameraZoomStandard(float a_fov)
    {
        ZoomOnObject zoomAction = new ZoomOnObject();
        ZoomData zoomData = new ZoomData();
        zoomData.FOVAmount = a_fov;

        GameActionContext Context = new GameActionContext(gameObject, null, zoomData);
        zoomAction.RunCommand(Context);
    }

    /// <summary>
    /// Refocuses on the position saved on entry and then zooms, so the zoom starts from the hall's
    /// starting view.
    /// </summary>
    public void SetCameraZoomFOV(float a_fov) {
        // reset camera position
        FocusOnObject focus = new FocusOnObject();
        GameObjectData objData = new GameObjectData();
        objData.ObjectPosition = StartingCameraPos;
        GameActionContext focusContext = new GameActionContext(gameObject, null, objData);
        focus.RunCommand(focusContext);

        // want to zoom in a bit when focusing on cauldron
        ZoomOnObject zoomAction = new ZoomOnObject();
        ZoomData zoomData = new ZoomData();
        zoomData.FOVAmount = a_fov;
        GameActionContext context = new GameActionContext(gameObject, null, zoomData);
        zoomAction.RunCommand(context);
    }

    private void SetFeastHallDisplay(bool a_enabled)
    {
        // The flag is set first; each prop is then either activated with its sound or destroyed
        // and nulled.
        m_inFeastHall = a_enabled;

        if (m_feastHallCauldronObj != null) {
            if (a_enabled) {
                m_feastHallCauldronObj.SetActive(a_enabled);
                StartSounds(m_feastHallCauldronObj);
            } else {
                Destroy(m_feastHallCauldronObj);
                m_feastHallCauldronObj = null;
            }
        }

        if (m_feastHallChairObj != null) {
            if (a_enabled) {
                m_feastHallChairObj.SetActive(a_enabled);
                StartSounds(m_feastHallChairObj);
            } else {
                Destroy(m_feastHallChairObj);
                m_feastHallChairObj = null;
            }
        }

        if (m_feastHallDecorObj != null) {
            if (a_enabled) {
                m_feastHallDecorObj.SetActive(a_enabled);
                StartSounds(m_feastHallDecorObj);
            } else {
                Destroy(m_feastHallDecorObj);
                m_feastHallDecorObj = null;
            }
        }

        // Hall
        if (m_feastHallObj != null) {
            if (a_enabled) {
                m_feastHallObj.SetActive(a_enabled);
                StartSounds(m_feastHallObj);
            } else {
                Destroy(m_feastHallObj);
                m_feastHallObj = null;
            }
        }

        // table
        if (m_feastHallTableObj != null) {
            if (a_enabled) {
                m_feastHallTableObj.SetActive(a_enabled);
                StartSounds(m_feastHallTableObj);
            } else {
                Destroy(m_feastHallTableObj);
                m_feastHallTableObj = null;
            }
        }
    }

    /// <summary>
    /// Logs a cauldron upgrade, then swaps the cauldron prop only when none exists or the level's
    /// prefab differs; otherwise it refreshes the level text on the current prop. For example, a
    /// level change that keeps the same prefab ID only updates the text.
    /// </summary>
    public void UpdateCauldronVisual() {
        CauldronObjects newCauldron = FeastHallProgression.GetCauldronForLevel(CauldronLevel);
        LogCauldronUpgrade(false);
        if (newCauldron != null)
        {
            if (m_feastHallCauldronObj == null || m_feastHallCauldronTID != newCauldron.m_cauldronPrefabID)
            {
                UpdateFurnitureObject(FHUpgradeActionType.UPGRADE_CAULDRON);
                return;
            }
        }

        // Reached when the prefab is unchanged or no cauldron entry exists for the level.
        CauldronBehaviour behaviour = m_feastHallCauldronObj.GetComponent<CauldronBehaviour>();
        if (behaviour != null) {
            behaviour.UpdateLevelText();
        }
    }

    public void FireOneTimeCauldronEvent() {
        // The stored flag lets the baseline event fire once; later calls see 1 and do nothing.
        if (GlobalStats.CauldronBaselineEventFired.Value == 0) {
            LogCauldronUpgrade(true);
            GlobalStats.CauldronBaselineEventFired.Set (1);
        }
    }

    public void LogCauldronUpgrade(bool a_initialBaseline)
    {
        Logger.LogStatus (SUBSYSTEM, "Logging CAULDRON_UPGRADE message");
        // The arguments are the cauldron level, 1 for the baseline event or else 0, the total
        // stars, and the combat level, or 0 when there is no combat position.
        Singleton<Platform.Analytics.Analytics>.Instance().LogEvent ("CAULDRON_UPGRADE", CauldronLevel,
            (a_initialBaseline ? 1 : 0),
            (int)GlobalStats.TotalStars.Value,
            (Game.instance.Combat.Position != null ? (int)Game.instance.Combat.Position.Level : 0));
    }
    #endregion

    /// <summary>
    /// Drag, drag end and the input toggle reach the camera controller only while it exists, which
    /// is only inside the feast hall.
    /// </summary>
    public void OnDrag(Vector3 a_vDragDir)
    {
        if (m_feastHallCameraController)
        {
            m_feastHallCameraController.DragCamera(a_vDragDir);
        }
    }

    public void OnDragEnd()
    {
        if (m_feastHallCameraController)
        {
            m_feastHallCameraController.DragEnd();
        }
    }

    public void SetCameraInput(bool a_enabled)
    {
        if (m_feastHallCameraController)
        {
            m_feastHallCameraController.InputEnabled = a_enabled;
        }
    }

    /// <summary>
    /// Relic candidate offered to the player; cleared on reroll and on conjure.
    /// </summary>
    public HeroInstance SelectedRelicHero { get; private set; }

    /// <summary>
    /// Returns the current candidate if there is one. Otherwise it restores the hero saved in
    /// CurrentSelectedHeroEnchantWeapon, unless that hero was rerolled away, or else picks a random
    /// unlocked hero not yet rerolled and saves its TID. Returns null with an error when no
    /// candidate remains.
    /// </summary>
    public HeroInstance SelectRelic()
    {
        // Candidates are rebuilt on every call, even when a selection already exists, so CanReroll
        // works from the latest count.
        GetAvailableRelics();
        if (SelectedRelicHero != null) {
            return SelectedRelicHero;
        }

        var prevHero = MonoSingleton<GameClient>.Instance.GetHeroInstanceByTID((int)(long)GlobalStats.CurrentSelectedHeroEnchantWeapon, true);
        // The saved TID lets a selection survive leaving and re-entering; only conjuring resets it
        // to 0.
        if (prevHero != null && !m_rerollRelics.Contains(prevHero))
        {
            SelectedRelicHero = prevHero;
            return SelectedRelicHero;
        }

        if (m_availableRelics.Count <= 0)
        {
            Logger.LogError(SUBSYSTEM, string.Format("SelectRelic - Available Relics is empty! Reroll[{0}] Available[{1}] PrevHero[{2}] Selected[{3}]", m_rerollRelics.Count, m_availableRelics.Count, prevHero, SelectedRelicHero));
            return null;
        }

        // Candidates minus rerolled heroes; 4 unlocked heroes with 2 rerolled leaves 2 to choose
        // from.
        var removedRerolls = new List<HeroInstance>();
        foreach (var hero in m_availableRelics)
        {
            if(!m_rerollRelics.Contains(hero))
                removedRerolls.Add(hero);
        }

        if (removedRerolls.Count <= 0)
        {
            Logger.LogError(SUBSYSTEM, string.Format("SelectRelic - Available Heroes after removing rerolled is empty! Reroll[{0}] Available[{1}] PrevHero[{2}] Selected[{3}]", m_rerollRelics.Count, m_availableRelics.Count, prevHero, SelectedRelicHero));
            return null;
        }
        
        int nNextHero = m_random.Next(removedRerolls.Count);
        SelectedRelicHero = removedRerolls[nNextHero];
        GlobalStats.CurrentSelectedHeroEnchantWeapon.Set(SelectedRelicHero.HeroTemplate.TID);

        return SelectedRelicHero;
    }

    public bool CanReroll()
    {
        // Allows a reroll while at least two candidates are not yet rerolled, so one remains after
        // the current one is rerolled. With 4 candidates, rerolls are allowed at counts 0, 1 and
        // 2, and the third reroll leaves one.
        return m_rerollRelics.Count < (m_availableRelics.Count - 1);
    }

    public bool RerollRelic()
    {
        if (!CanReroll()) { return false; }

        // The current candidate is marked as rerolled before reselecting; the saved TID still
        // points at it, so SelectRelic skips it as rerolled and picks at random.
        m_rerollRelics.Add(SelectedRelicHero);
        // This stored count is reset to 0 when a relic is conjured.
        GlobalStats.RelicRerollCount.Add(1);

        SelectedRelicHero = null;
        SelectRelic();

        return true;
    }

    public bool ConjureRelicSelected()
    {
        if (SelectedRelicHero == null) { return false; }

        return ConjureRelic(SelectedRelicHero);
    }

    /// <summary>
    /// Applies the hero's relic, pans to the hero when possible, shows the enchant popup and resets
    /// all relic selection state. Returns false only for a null hero.
    /// </summary>
    public bool ConjureRelic(HeroInstance a_heroInstance)
    {
        if (a_heroInstance == null) { return false; }

        // Cast the hero's personal enchants 
        a_heroInstance.ApplyRelic();

        HeroVisual heroVisual = null;

        // attempt to find this hero in the hero collection
        m_selectedHeroInstance = m_unlockedHeroes.Find((HeroInstance hero) => { return hero == a_heroInstance; });

        // Pan over and do some thrusting
        if (m_selectedHeroInstance != null && m_feastHallCameraController)
        {
            heroVisual = m_nodeManager.GetHeroVisualForHeroInstance(m_selectedHeroInstance);
        }

        if (heroVisual == null)
        {
            DoneCastingSpell();
        }
        else
        {
            // The pan's completion event reaches OnRelicCameraPanComplete, which plays the
            // celebration and schedules the end of casting.
            m_feastHallCameraController.PanToObject(heroVisual.gameObject, m_relicUpgradeCameraPanSpeed);
            heroVisual.UpdateHeroVisual(true, true);
        }

        L10N.MadlibBlock block = new L10N.MadlibBlock();
        block.AddArg("Hero", a_heroInstance.HeroTemplate.DisplayName);
        block.AddArg("Buff", a_heroInstance.HeroTemplate.Relic.StatUpgrade.UpgradeMultiplier);
        block.AddArg("Type", a_heroInstance.HeroTemplate.Relic.StatUpgrade.UpgradeTypeName);
        SimplePopup.Create(GameScreen.Instance.gameObject.transform.parent, 361368725);
        SimplePopup.m_instance.Show(FeastHallScreen.Instance.EnchantedHeroWeaponText.GetStringWithFormat(block));

        // Clears the selection, both lists, the saved TID and the reroll count, so the next
        // SelectRelic starts fresh.
        SelectedRelicHero = null;
        m_availableRelics.Clear();
        m_rerollRelics.Clear();
        GlobalStats.CurrentSelectedHeroEnchantWeapon.Set(0);
        GlobalStats.RelicRerollCount.Set(0);

        MonoSingleton<MarketingManager>.Instance.PostEvent("RelicUpgrade");

        return true;
    }

    /// <summary>
    /// Pans to the first seated hero with the given TID; does nothing if no hero matches or no
    /// camera controller exists.
    /// </summary>
    public void CenterToHero(int a_heroTID) {
        for (int i = 0;  i < m_unlockedHeroes.Count; i++) {
            HeroInstance heroInstance = m_unlockedHeroes[i];
            if (heroInstance.HeroTemplate.TID == a_heroTID) {
                if (m_feastHallCameraController != null) {
                    HeroVisual visual = m_nodeManager.GetHeroVisualForHeroInstance(heroInstance);
                    m_feastHallCameraController.PanToObject(visual.gameObject, m_relicUpgradeCameraPanSpeed);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Plays the celebration on every seated hero that has a visual; runs after a hall upgrade and
    /// whenever the cauldron view reports a visual change.
    /// </summary>
    public void AllHerosCelebrate()
    {
        foreach (HeroInstance heroInst in m_unlockedHeroes)
        {
            HeroVisual HeroVisual = m_nodeManager.GetHeroVisualForHeroInstance(heroInst);
            if (HeroVisual != null) {
                HeroVisual.PlayCelebrateAnimation();
            }
        }
    }

    private void OnCauldrenVisualUpdated() {
        AllHerosCelebrate();
    }

	/// <summary>
	/// Handles every pan-complete event. If a relic hero is selected, it plays that hero's
	/// celebration and optionally spawns the celebration object, handed to a TimedReturnObject with
	/// the configured lifetime. In every case it ends casting after m_timeToWaitAfterCastingRelic.
	/// </summary>
	private void OnRelicCameraPanComplete(EventParticipant a_participant, ClickerEvents a_event)
	{
        if (m_selectedHeroInstance != null && MonoSingleton<GameClient>.Instance && MonoSingleton<GameClient>.Instance.ClientConstants)
        {
            HeroVisual HeroVisual = m_nodeManager.GetHeroVisualForHeroInstance(m_selectedHeroInstance);
            if (HeroVisual != null)
            {
                HeroVisual.PlayCelebrateAnimation();

                if (MonoSingleton<GameClient>.Instance.ClientConstants.CelebrateUpgrade)
                {
                    GameObject CelebGO = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(
                        MonoSingleton<GameClient>.Instance.ClientConstants.CelebrateUpgrade,
                        HeroVisual.RootTrans,
                        HeroVisual.RootTrans.position);

                    if (CelebGO)
                    {
                        TimedReturnObject TimedReturn = new TimedReturnObject(CelebGO, MonoSingleton<GameClient>.Instance.ClientConstants.m_iCelebrateLifetime);
                    }
                }
            }
        }

        GameUtils.AddTimer(new System.Action(DoneCastingSpell), "DoneCastingSpell", m_timeToWaitAfterCastingRelic);
	}

    /// <summary>
    /// Clearing the flag here raises the finish-spellcasting event through the IsCastingSpell
    /// setter.
    /// </summary>
    private void DoneCastingSpell()
    {
        IsCastingSpell = false;
    }

    /// <summary>
    /// Rebuilds the candidates from every hero with IsUnlocked set, whether awakened or not; an
    /// empty result is only logged.
    /// </summary>
    private void GetAvailableRelics()
    {
        m_availableRelics.Clear();

        foreach (var heroData in MonoSingleton<GameClient>.Instance.HeroDataInstances.Values)
        {
            // Only lets you will the weapon on unlocked heros.
            if (!heroData.IsUnlocked)
                continue;

            m_availableRelics.Add(heroData);
        }

        if (m_availableRelics.Count <= 0)
        {
            Logger.LogError(SUBSYSTEM, "GetAvailableRelics - AvailableRelics is empty!");
        }
    }
}
