using Accounting;
using Platform;
using Platform.Analytics;
using Platform.CSR;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Platform.UI;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

public class GameClient : MonoSingleton<GameClient>
{
	public const int PRIZE_PROGRESSION_ASSET_TID = 1752847514;
	public const int HERO_PROGRESSION_ASSET_TID = 1609483734;
	public const int SPIRIT_PROGRESSION_ASSET_TID = 2118368749;
	public const int ZODIAC_PROGRESSION_ASSET_TID = 1718461599;
	public const int ITEM_PROGRESSION_ASSET_TID = 2108129249;
	public const int BOSS_ITEM_PROGRESSION_ASSET_TID = 2004738616;
	public const int ATTACK_EFFECT_PREFAB_TID = 1689790917;
	public const int CRITICAL_EFFECT_PREFAB_TID = 162136314;
	public const int STATS_ASSET_TID = 129241149;
	public const int CLIENT_CONSTANTS_TID = 2079832773;
	public const String PLAYERPREFS_HERO_KEY = "SelectedHero";
	public const String PLAYERPREFS_LEADERBOARD_KEY = "ShowLeaderBoard";
	public const String PLAYERPREFS_VIBRATION_SETTING_KEY = "VibrationOnOff";
	public const String PLAYERPREFS_LEADERBOARD_SHOW_FRIENDS_ONLY = "ShowLeaderBoardFriendsOnly";
	public const String PLAYERPREFS_FILTER_SPELLS = "FilterSpells";
	public const String PLAYERPREFS_ABILITY_LISTVIEW = "AbilityListView";

	/// <summary>
	/// Determines whether or not the user can interact with the game
	/// </summary>
	private bool m_allowUserInput = true;

	/// <summary>
	/// Determines whether or not the current or next scene can change
	/// </summary>
	private bool m_allowSceneChange = true;

	protected PoolManager m_poolManager;
	protected EventManager m_clientEventManager;
	protected string m_levelLoadedName;
	protected bool m_isLevelReloaded;
	protected int m_pauseCounter;

	protected static bool m_isInitialized;
	protected static bool m_clientConstantsInitialized;

	protected Dictionary<int, HeroInstance> m_heroInstances = new Dictionary<int, HeroInstance>();
	protected List<Quaternion> m_currentWedgeRotations = new List<Quaternion>();
	private EverLeaderboardBucket m_playerscurrentbucket;

	protected IntervalCounter m_GoldObtainedInTheLastMinute;
	public IntervalCounter m_ClicksPerSecond;
	public IntervalCounter m_CritsPerSecond;

    private static string SUBSYSTEM = "GameClient";

	public delegate void OnGamePauseHandler(object sender, bool pauseState);

    public event OnGamePauseHandler OnGamePause;

	protected override bool DestroyGameObjectOnQuit {
		get {
			return true;
		}
	}

	/// <summary>
	/// The settings for the global prestige around the WorldLevel
	/// </summary>
	public PlanetController PlanetController { get; set; }

	/// <summary>
	/// Gets the feast hall progression.
	/// </summary>
	/// <value>The feast hall progression.</value>
	public FeastHallProgression FeastHallProgression { get; private set; }

	/// <summary>
	/// The current level of the world
	/// </summary>
	/// <value>The world level.</value>
	public int WorldLevel { get; set; }

    /// <summary>
    /// Determines whether or not the user can interact with the game
    /// </summary>
    /// <value><c>true</c> if allow user input; otherwise, <c>false</c>.</value>
	public bool AllowUserInput {
		get { return m_allowUserInput; }
		set { m_allowUserInput = value; }
	}

    /// <summary>
    /// Determines whether or not the current or next scene can change
    /// </summary>
    /// <value><c>true</c> if allow scene change; otherwise, <c>false</c>.</value>
	public bool AllowSceneChange {
		get { return m_allowSceneChange; }
		set { m_allowSceneChange = value; }
	}
  
	/// <summary>
	/// Fields that should be sent from Editor to the client
	/// </summary>
	public ClientConstants ClientConstants { get; protected set; }

	// remembers the state of the stays of each hero
	public Dictionary<int, HeroInstance> HeroDataInstances {
		get { return m_heroInstances; }
		set { m_heroInstances = value; }
	}

	/// <summary>
	/// Event Manager
	/// </summary>
	/// <value>The client event manager.</value>
	public EventManager ClientEventManager {
		get { return m_clientEventManager; }
	}

    /// <summary>
    /// Used for instantiating and destroying frequently-used objects.
    /// E.g. Instead of Instantiating and destroying enemies constantly, when creating new enemies simply request
    /// them from the PoolManager, which has already prepooled the enemy prefab.
    /// </summary>
    /// <value>The pool manager.</value>
	public PoolManager PoolManager {
		get { return m_poolManager; }
	}

    /// <summary>
    /// The name of the currently loaded level.
    /// </summary>
    /// <value>The name of the loaded level.</value>
	public string LoadedLevelName {
		get { 
			if(string.IsNullOrEmpty(m_levelLoadedName))
			{
				Scene s = SceneManager.GetActiveScene();
				return (!s.IsValid()) ? "NOT FOUND" : s.name;
			}
			return m_levelLoadedName;
		}
	}

	public List<Quaternion> CurrentWedgeRotations {
		get { return m_currentWedgeRotations; }
		set { m_currentWedgeRotations = value; }
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="GameClient"/> is initialized.
	/// </summary>
	/// <value><c>true</c> if is initialized; otherwise, <c>false</c>.</value>
	public static bool IsInitialized {
		get { return m_isInitialized; }
	}

	#region Currency
	/// <summary>
	/// Gold is aquired through harvesting and is the currency
	/// used to acquire Heroes and Spirits
	/// </summary>
	/// <value>The gold.</value>
	public EverCurrencyType Gold {
		get { return m_gold; }
	}

	/// <summary>
	/// Gems are purchased with real cash
	/// Gems can be used to open chests or used in place of gold to
	/// refresh Quests.
	/// </summary>
	/// <value>The gems.</value>
	public EverCurrencyType Gems {
		get { return m_gems; }
	}

	/// <summary>
	/// Essence is acquired from prestiging and is a meta currency
	/// that is used to prestige Global Progression
	/// </summary>
	/// <value>The essence.</value>
	public EverCurrencyType Essence {
		get { return m_essence; }
	}

	/// <summary>
	/// SkillPoints is acquired through leveling up and Quests.
	/// Is the currency used to learn skills.
	/// </summary>
	/// <value>The skill points.</value>
	public EverCurrencyType SkillPoints {
		get { return m_skillPoints; }
	}

	/// <summary>
	/// Get the current amount of gold
	/// </summary>
	/// <value>The current gold.</value>
	public BigInteger CurrentGold {
		get { return Gold.Get(); }
	}

	/// <summary>
	/// Gets the current gems.
	/// </summary>
	/// <value>The current gems.</value>
	public BigInteger CurrentGems {
		get { return Gems.Get(); }
	}
	
	/// <summary>
	/// Gets the current essence.
	/// </summary>
	/// <value>The current essence.</value>
	public BigInteger CurrentEssence {
		get { return Essence.Get(); }
	}

	/// <summary>
	/// Gets the current skill points.
	/// </summary>
	/// <value>The current skill points.</value>
	public BigInteger CurrentSkillPoints {
		get { return SkillPoints.Get(); }
	}		

	EverCurrencyType m_gold;
	EverCurrencyType m_gems;
	EverCurrencyType m_essence;
	EverCurrencyType m_skillPoints;
	Coroutine m_goldAccumulationCoroutine;
	BigInteger m_goldAccumulation = BigInteger.CreateWithValueZero;
	EverLeaderboard m_leaderboard;

	/// <summary>
	/// Gets the gold obtained in the last minute.
	/// </summary>
	/// <value>The gold obtained in the last minute.</value>
	public BigInteger GoldObtainedInTheLastMinute {
		get { return m_GoldObtainedInTheLastMinute.Sum; }
	}

	/// <summary>
	/// Gets the clicks per second.
	/// </summary>
	/// <value>The clicks per second.</value>
	public int ClicksPerSecond {
		get { return m_ClicksPerSecond.Sum.IntValue(); }
	}

	/// <summary>
	/// Gets the crits per second.
	/// </summary>
	/// <value>The crits per second.</value>
	public int CritsPerSecond {
		get { return m_CritsPerSecond.Sum.IntValue(); }
	}

	#endregion

    /// <summary>
    /// Level load progress for the currently loading level.
    /// 0.0 indicates the level has started to load, 1 indicates it has completed loading.
    /// If there is not level being loaded, value is null.
    /// </summary>
    /// <value>The load level progress.</value>
	public float? LoadLevelProgress
	{
		get { return SceneLoader.Instance.LoadLevelProgress; }
	}

	/// <summary>
	/// Initializes the game when we connect to the Game Server (MonoBehaviour.Start)
	/// </summary>
	public IEnumerator Initialize()
	{
		yield return null;

		// The static flag guards against a second initialization while this class is loaded. A run
		// that stops early at a failed prefab load leaves it false, so a later call starts over.
		if(m_isInitialized)
			yield break;

		var opStopWatch = Stopwatch.StartNew();

        Logger.LogStatus(SUBSYSTEM, "Loading client constants");

		// Load ClientConstants to Client.  
		StartCoroutine(AssetFactory.Instance().AsyncLoadAsset<GameObject>(CLIENT_CONSTANTS_TID, ClientConstantsCallback));
		while (!m_clientConstantsInitialized) yield return null;
		if (ClientConstants == null)
		{
			m_clientConstantsInitialized = false;
			yield break;
		}
        // Inventory starts loading here, and its readiness is awaited further down, so the pool,
        // currencies and counters are set up while it loads.
        Runnable.Run(InventoryManager.InitializeCR(), "InventoryManager::InitializeCR");

		opStopWatch.Stop();
        
        Logger.LogStatus(SUBSYSTEM, "Loading Client constants took " + opStopWatch.ElapsedMilliseconds);
		opStopWatch = Stopwatch.StartNew();


        Logger.LogStatus(SUBSYSTEM, "Creating PoolManager");
        m_poolManager = new PoolManager();

		opStopWatch.Stop();
        
        Logger.LogStatus(SUBSYSTEM, "poolmanager creation took " + opStopWatch.ElapsedMilliseconds);
		opStopWatch = Stopwatch.StartNew();


		StartCoroutine(StartAudioManagerCR());

        Logger.LogStatus(SUBSYSTEM, "Initializing CurrencyManager");

		m_gold = GetCurrency("Gold");
		m_gems = GetCurrency("Gems");
		m_essence = GetCurrency("Essence");
		m_skillPoints = GetCurrency("SkillPoints");
		
		opStopWatch.Stop();

        Logger.LogStatus(SUBSYSTEM, "currency creation took " + opStopWatch.ElapsedMilliseconds);
		opStopWatch = Stopwatch.StartNew();
		
		// The arguments are the window lengths: gold over 60, clicks and crits over 3.
		// ClicksPerSecond and CritsPerSecond report the plain sum of the window and do not divide
		// it.
		m_GoldObtainedInTheLastMinute = new IntervalCounter(60);
		m_CritsPerSecond = new IntervalCounter(3);
		m_ClicksPerSecond = new IntervalCounter(3);
		

		// Wait For Inventory to be ready and log status
        Logger.LogStatus(SUBSYSTEM, "waiting for InventoryManager");
		while (!InventoryManager.IsInitialized) yield return null;
        
		opStopWatch.Stop();
        
        Logger.LogStatus(SUBSYSTEM, "inventory initialization took " + opStopWatch.ElapsedMilliseconds);
		opStopWatch = Stopwatch.StartNew();
		

		m_clientEventManager = gameObject.AddComponent<EventManager>();
		
		// This keeps the device screen from dimming or locking while the game runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		var tf = transform;
				
		PlanetController = LoadComponent<PlanetController>(AssetFactory.Instance().LoadAsset<GameObject>(ClientConstants.m_globalProgression), "Global Progression object", tf);
		// A missing global progression object stops initialization, and m_isInitialized stays
		// false.
		if (PlanetController == null)
			yield break;

		opStopWatch.Stop();
        
        Logger.LogStatus(SUBSYSTEM, "Planet controller loading took " + opStopWatch.ElapsedMilliseconds);
		opStopWatch = Stopwatch.StartNew();

        FeastHallProgression = LoadComponent<FeastHallProgression>(AssetFactory.Instance().LoadAsset<GameObject>(ClientConstants.m_feastHallProgression), "Feast Hall Progression object", tf);
		if (FeastHallProgression == null)
			yield break;

		opStopWatch.Stop();
        
        Logger.LogStatus(SUBSYSTEM, "feast hall loading took " + opStopWatch.ElapsedMilliseconds);
		opStopWatch = Stopwatch.StartNew();

		CSRManager.Instance.VerifyCreate();
		// The flag is set only after both progression objects are loaded, so IsInitialized means
		// they are present.
		m_isInitialized = true;
		
		LoginManager.Instance.AuditRecommendedFriends();

		opStopWatch.Stop();

		Logger.LogStatus(SUBSYSTEM, "CSR Manager creation took " + opStopWatch.ElapsedMilliseconds);
	}

	IEnumerator StartAudioManagerCR()
	{
		yield return null;
		
		var opStopWatch = Stopwatch.StartNew();
		Logger.LogStatus(SUBSYSTEM, "Initializing AudioManager");
		LoginManager.Instance.VerifyCreate();
		opStopWatch.Stop();
		Logger.LogStatus(SUBSYSTEM, "audio manager creation took " + opStopWatch.ElapsedMilliseconds);
	}

	EverCurrencyType GetCurrency(string a_tag)
	{
		var currency = EverCurrencyManager.Instance().GetCurrency(a_tag);
		if(currency == null)
		{
			Logger.LogError(SUBSYSTEM, "Failed to find the currency type \"" + a_tag + "\"");
			// A missing currency is replaced by a stub so callers never get null, and only the
			// error log shows that it is absent.
			currency = EverCurrencyManager.Instance().CreateStubCurrency(a_tag);
		}
		return currency;
	}

	static T LoadComponent<T>(GameObject a_prefab, string a_prefabName, Transform a_transform) where T : Component
	{
		Logger.LogStatus(SUBSYSTEM, "Loading " + a_prefabName);
        // The object comes from the pool parented under a_transform. It needs Instance.PoolManager
        // to exist already, so this must run after the PoolManager is created.
        var obj = Instance.PoolManager.RequestObject(a_prefab, a_transform, null, true);
        
		if (!obj) // null is false
        {
			Logger.LogError(SUBSYSTEM, "Unable to load " + a_prefabName);
			return null;
		}

        var component = obj.GetComponent<T>();
		// Returns null when the component is missing too, and callers treat that the same as a
		// failed load.
		if(!component) // null is false
        {
			Logger.LogError(SUBSYSTEM, string.Format("No {0} found on {1}", typeof(T).Name, a_prefabName));
		}
		return component;
	}

	void ClientConstantsCallback(object a_obj)
	{
		var go = a_obj as GameObject;
		if (go)
			ClientConstants = go.GetComponent<ClientConstants>();

		if (ClientConstants != null)
		{
            Logger.LogStatus(SUBSYSTEM, "Finding LogDebug LogReactor");
			LogReactor logReactor = Logger.FindReactor("LogDebug");
			if (logReactor != null)
			{
                Logger.LogStatus(logReactor.Name, "Setting LogLevel to " + ClientConstants.m_debugLogLevel);
				logReactor.DefaultTriggerLevel = ClientConstants.m_debugLogLevel;
			}
		}
		else
		{
            Logger.LogError(SUBSYSTEM, "Unable to get Component ClientConstants");
		}

		// The flag is set even on failure so Initialize stops waiting. In that case
		// ClientConstants stays null, and Initialize stops there.
		m_clientConstantsInitialized = true;
	}

	protected override void OnDestroy()
	{
		// The pool is destroyed before the base teardown and cleared so that the level-loaded
		// handler skips it.
		if (m_poolManager != null)
		{
			// This will remove all centralized events listeners
			m_poolManager.Destroy();
			m_poolManager = null;
		}

		base.OnDestroy();
	}
	
	public virtual void Stop()
	{
		Destroy(this);
	}
	
	public static void Quit()
	{
        Logger.LogStatus("GameClient", "Quit() - quiting");
		// This kills the process straight away, so no OnDestroy, OnApplicationQuit or pending
		// PlayerPrefs save runs.
		Process.GetCurrentProcess().Kill();
	}
	
	public virtual void Pause()
	{
		// The counter is clamped before use, so a negative value from any source is treated as
		// "not paused".
		if (m_pauseCounter < 0)
			m_pauseCounter = 0; // Invalid inputs

		// Pausing nests. Only the first Pause stops time and raises OnGamePause. For example, two
		// Pause calls followed by one Unpause leave the game paused.
		if (m_pauseCounter == 0)
		{
			Time.timeScale = 0;
			if (this.OnGamePause != null)
				this.OnGamePause (this, true);
		}

		m_pauseCounter++;
	}
	
	public virtual void Unpause()
	{
		// An Unpause with no matching Pause is ignored, so the counter never goes below zero here.
		if (m_pauseCounter == 0) // Invalid inputs
			return;
		
		// Only the Unpause that balances the first Pause restores time and raises
		// OnGamePause(false).
		if (m_pauseCounter == 1)
		{
			Time.timeScale = 1;
			if (this.OnGamePause != null)
				this.OnGamePause (this, false);
		}
		
		m_pauseCounter--;
	}
	
	public virtual bool IsPaused()
	{
		// This reads the global time scale, not the counter, so code elsewhere that sets
		// Time.timeScale to 0 also makes this return true.
		return Time.timeScale == 0;
	}

	public void Update()
	{
	}

	private void OnEnable()
	{
		// The handler is subscribed and unsubscribed together with enable and disable, so a
		// disabled or destroyed client gets no scene callbacks.
		SceneManager.sceneLoaded += this.OnLevelFinishedLoading;
	}

	private void OnDisable()
	{
		SceneManager.sceneLoaded -= this.OnLevelFinishedLoading;
	}

    /// <summary>
    /// Called when, well, a level finished loading
    /// </summary>
	private void OnLevelFinishedLoading(Scene a_scene, LoadSceneMode a_mode)
	{
		Scene s = SceneManager.GetActiveScene();
		string activeSceneName = (!s.IsValid()) ? "NOT FOUND" : s.name;
        
		Logger.LogStatus(SUBSYSTEM, "OnLevelWasLoaded: " + LoadedLevelName + " [" + activeSceneName + "]");

		// Cleanup Memory
		MemoryDisplay.Free();

		// Both the stored name and the active scene are checked, because LoadedLevelName falls
		// back to the active scene when no name is stored.
		if(LoadedLevelName == "feastHall" 
			|| activeSceneName == "feastHall")
		{
            Logger.LogStatus(SUBSYSTEM, "Loaded Feast Hall");
		}
		if(LoadedLevelName == "main" 
			|| activeSceneName == "main")
		{
            Logger.LogStatus(SUBSYSTEM, "Loaded main");
		}


		if (m_poolManager != null)
			m_poolManager.OnLevelWasLoaded();

	}
	
	public void StartZone(string a_zone)
	{
		// When scene changes are blocked, the request is dropped without a message.
		if (!AllowSceneChange)
			return;


		AudioManager.Instance.FadeOutEverything(1f);

		// Listeners get EVENT_ON_SCENE_CHANGE before the loading screen starts the new scene.
		CleanupScene();

		Scene s = SceneManager.GetActiveScene();
		string activeSceneName = (!s.IsValid()) ? "NOT FOUND" : s.name;
		// A reload means the requested zone matches either the stored name or the active scene
		// name.
		m_isLevelReloaded = a_zone == LoadedLevelName || a_zone == activeSceneName;

        Logger.LogStatus(SUBSYSTEM, "StartZone() - " + a_zone + " - IsReload: " + m_isLevelReloaded);


		LoadingScreen.CreateLoadingScreen (a_zone, ClickerEvents.EVENT_ON_WORLD_LOADED, ClientEventManager);
	}

	void CleanupScene()
	{
		if (GameClient.HasInstance && GameClient.Instance.ClientEventManager != null)
		{
			GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_SCENE_CHANGE, null);
		}
	}

	public void AllowSceneActivation()
	{
		SceneLoader.Instance.AllowSceneActivation();
	}

    /// <summary>
    /// Adds the gold.
    /// </summary>
    /// <param name="a_amount">A amount.</param>
	public void AddGold( BigInteger a_amount, bool a_gameEnding = false)
	{
		// Non-positive amounts are dropped here, so zero or negative gold never reaches the
		// wallet, the lifetime stats or the last-minute counter.
		if( a_amount <= 0 )
		{
			return;
		}

		// Gold is batched: every AddGold before the pending coroutine runs is summed into one
		// Gold.Add call. For example, three adds of 5, 7 and 8 in one frame credit 20 once, not
		// three times.
		m_goldAccumulation += a_amount;

		// Only one accumulation coroutine runs at a time. Later calls only grow the pending sum,
		// and the coroutine clears this field when it finishes.
		if( m_goldAccumulationCoroutine == null )
		{
			// The a_gameEnding flag of the first call in a batch decides whether the credit waits
			// a frame. Flags passed by later calls in the same batch have no effect.
			m_goldAccumulationCoroutine = StartCoroutine( ProcessGoldAccumulationCR(a_gameEnding) );
		}
	}

    /// <summary>
    /// Process the accumulated gold value.
    /// </summary>
	private IEnumerator ProcessGoldAccumulationCR(bool a_gameEnding)
	{
		// When the game is ending, the credit is applied at once with no one-frame wait. Since a
		// coroutine runs to its first yield inside StartCoroutine, the gold is added before
		// AddGold returns.
		if (!a_gameEnding)
		yield return null;

        // Lifetime gold and the last-minute counter only grow if the wallet accepted the amount,
        // so the stats never count gold the player did not receive.
        if (Gold.Add(m_goldAccumulation, null))
        {
			GlobalStats.LifetimeEarnedGold.Add(m_goldAccumulation);
			m_GoldObtainedInTheLastMinute.Add(m_goldAccumulation);
        }

		// The pending sum is cleared whether or not Gold.Add succeeded, so a rejected batch is
		// dropped rather than retried.
		m_goldAccumulation = 0;

		m_goldAccumulationCoroutine = null;
	}

    /// <summary>
    /// Removes gold from the Player's wallet
    /// </summary>
    /// <returns><c>true</c>, if gold was spent, <c>false</c> otherwise.</returns>
    public bool SpendGold(BigInteger a_amount)
	{
		return Gold.Spend(a_amount, null);
	}

    /// <summary>
    /// Adds the gems to the Player's wallet
    /// </summary>
    /// <returns><c>true</c>, if gems were added, <c>false</c> otherwise.</returns>
	public bool AddGems(BigInteger a_amount, PurchaseInfo a_purchaseInfo)
	{
		if (Gems.Add(a_amount, a_purchaseInfo))
		{
			EverClickerTutorialManager.Instance.PostTrigger(new EventParticipant(), ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_GEM);
			GlobalStats.LifetimeEarnedGems.Add(a_amount);
			return true;
		}

		return false;
	}
	
    /// <summary>
    /// Removes gems from the players wallet.
    /// </summary>
    /// <returns><c>true</c>, if gems were spent, <c>false</c> otherwise.</returns>
    public bool SpendGem(BigInteger a_amount, PurchaseInfo a_purchaseInfo)
	{
		if (!Gems.Spend(a_amount, a_purchaseInfo))
			return false;

		return true;
	}

	/// <summary>
	/// Adds more essence to the Player's wallet
	/// </summary>
	/// <returns><c>true</c>, if essence was added, <c>false</c> otherwise.</returns>
	public bool AddEssence(BigInteger a_amount, PurchaseInfo a_purchaseInfo)
	{
		bool result = Essence.Add(a_amount, a_purchaseInfo);

		if (result)
		{
			EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_ESSENCE);
		}
		
		return result;
	}

    /// <summary>
    /// Removes essence from the Player's wallet
    /// </summary>
    /// <returns><c>true</c>, if essence were spent, <c>false</c> otherwise.</returns>
    public bool SpendEssence(BigInteger a_amount, bool a_countsTowardTotalSpent, PurchaseInfo a_purchaseInfo)
	{
		Logger.LogStatus(SUBSYSTEM, "SpendEssence - start");

		// The spent total is raised before the spend is tried and lowered again if the spend
		// fails. Any change here must keep both steps guarded by the same flag, or the stat
		// drifts.
		if (a_countsTowardTotalSpent)
		{
			Logger.LogStatus(SUBSYSTEM, "SpendEssence - adding to TotalEssenceSpent");
            GlobalStats.TotalEssenceSpent.Add(a_amount);
		}

        if (!Essence.Spend(a_amount, a_purchaseInfo))
        {
			Logger.LogStatus(SUBSYSTEM, "SpendEssence - Essence.Spend failed");
			if (a_countsTowardTotalSpent)
			{
				Logger.LogStatus(SUBSYSTEM, "SpendEssence - reducing TotalEssenceSpent");
                GlobalStats.TotalEssenceSpent.Subtract(a_amount);
			}
			Logger.LogStatus(SUBSYSTEM, "SpendEssence - end failed");
            return false;
        }

		Logger.LogStatus(SUBSYSTEM, "SpendEssence - end succeed");
        return true;
	}

	/// <summary>
	/// Adds skill points to the Player's wallet
	/// </summary>
	/// <returns><c>true</c>, if skill points were added, <c>false</c> otherwise.</returns>
	public bool AddSkillPoints(BigInteger a_amount, PurchaseInfo a_purchaseInfo)
    {
		bool result = SkillPoints.Add(a_amount, a_purchaseInfo);

		if (result)
		{
			EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_SKILLPOINT);
		}

		return result;
    }

    /// <summary>
    /// Removes skill points from the Player's wallet
    /// </summary>
    /// <returns><c>true</c>, if skill points were spent, <c>false</c> otherwise.</returns>
    public bool SpendSkillPoints(BigInteger a_amount, PurchaseInfo a_purchaseInfo)
	{
        Logger.LogStatus(SUBSYSTEM, "SpendSkillPoints - start");
        Logger.LogStatus(SUBSYSTEM, "SpendSkillPoints - adding to TotalSkillPointsSpent");
        // The same add-then-undo pattern as SpendEssence applies, but here the spend always counts
        // toward TotalSkillPointsSpent.
        GlobalStats.TotalSkillPointsSpent.Add(a_amount);

        if (!SkillPoints.Spend(a_amount, a_purchaseInfo))
		{
            Logger.LogStatus(SUBSYSTEM, "SpendSkillPoints - SkillPoints.Spend failed");
            Logger.LogStatus(SUBSYSTEM, "SpendSkillPoints - reducing TotalSkillPointsSpent");
            GlobalStats.TotalSkillPointsSpent.Subtract(a_amount);
            Logger.LogStatus(SUBSYSTEM, "SpendSkillPoints - end failed");
            return false;
        }

        Logger.LogStatus(SUBSYSTEM, "SpendSkillPoints - end succeed");
        return true;
	}

	/// <summary>
	/// Reset ALL cooldowns of main hero and party heroes and minion (cooldown for heroes is not saved)
	/// </summary>
	public void ResetHeroCooldowns()
	{
        PetInstance current_pet = Game.instance.CurrentPet;

        List<ItemAsset> pets = InventoryManager.GetSpellCatalogue(SpellTab.Pet);
        foreach (var item in pets)
        {
            PetAsset pet_asset = item as PetAsset;
            // Pets with no ability prefab are skipped.
            if (pet_asset != null && !tid.IsNull(pet_asset.AbilityPrefabTID))
            {
                // The active pet's live ability is reset. Other pets get a temporary instance
                // built only to reset their ability.
                if(current_pet != null && current_pet.HeroAbility != null && current_pet.HeroAbility.AbilityTID == (ulong)pet_asset.AbilityPrefabTID)
                {
                    if (current_pet.HeroAbility != null)
                    {
                        current_pet.HeroAbility.Reset();
                    }
                }
                else
                {
                    PetInstance temp_pet = new PetInstance();
                    temp_pet.InitWithPet(pet_asset);
                    temp_pet.InitPetHeroAbility();

                    if (temp_pet.HeroAbility != null)
                    {
                        temp_pet.HeroAbility.Reset();
                    }
                }
            }
        }

		foreach (HeroInstance instance in HeroDataInstances.Values)
		{
			// Only abilities that are cooling down or have an active context are reset. The loop
			// expects every hero instance to have a HeroAbility.
			if(instance.HeroAbility.IsOnCooldown ||
			   instance.HeroAbility.HasActiveContext)
			{
	            instance.HeroAbility.Reset();
			}
		}
	}
	
	/// <summary>
	/// Display loading animation. It progressively appears on the screen.
	/// </summary>
	/// <param name="a_show">If set to <c>true</c> then show. Otherwise hide</param>
	public void ShowLoadingAnimation(bool a_show)
	{		
		if (a_show)
		{
			LoadingAnimation.Display(null);
		}
		else
		{        
			LoadingAnimation.Close(false);
		}
	}

	public void ChangeBucketCheck()
	{
		// Nothing to compare until the local user has a score on the leaderboard.
		if(Instance.Leaderboard.LocalUserScore == null)
		{
			return;
		}

		foreach (EverLeaderboardBucket bucket in Leaderboard.Buckets)
		{
			int index = bucket.Scores.IndexOf(Instance.Leaderboard.LocalUserScore);
			if(index != -1)
			{
				// The first bucket found is only remembered, and no trigger fires for it.
				if(m_playerscurrentbucket == null)
				{
					m_playerscurrentbucket = bucket;
				}
				else if(m_playerscurrentbucket != bucket)
				{
					EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ADVANCED_IN_LEADERBOARD_BRACKET);
				}
			}
		}
	}

	public static void UpdateSocialLoginStat()
	{
		// The Facebook login is counted only once, when the stat is still zero, so repeated logins
		// do not raise it.
		if(LoginClient.Instance() != null && LoginClient.Instance().IsLoggedIn(AuthenProvider.AP_FACEBOOK) &&
		   GlobalStats.Table != null && GlobalStats.LifetimeSocialNetworkLogins.Value.IsZero())
		{
			
			GlobalStats.LifetimeSocialNetworkLogins.Add(1);
		}
	}

	public string GetLevelDisplayValue(long a_level)
	{
		if (Game.instance == null || Game.instance.Combat == null) 
			return string.Empty;

		return a_level.ToString ();
	}

	public bool AddHeroInstance(HeroInstance a_instance)
	{
		// The lookup does not log, because a missing hero is the expected case here. Each HeroID
		// may be stored only once.
		var oldInstance = GetHeroInstanceByTID(a_instance.HeroTemplate.HeroID, true);
		if (oldInstance != null)
		{
			Logger.LogError(SUBSYSTEM, string.Format( "AddHeroInstance - HeroInstance already exists - Current[{0}] , New[{1}]", oldInstance, a_instance));
			return false;
		}

		m_heroInstances.Add(a_instance.HeroTemplate.HeroID, a_instance);

		return true;
	}

	public HeroInstance GetHeroInstanceByTID(int a_templateID, bool a_suppressLog = false)
	{
		// An empty or null map returns null without logging, even when a_suppressLog is false.
		if (m_heroInstances == null || m_heroInstances.Count == 0)
			return null;

		HeroInstance heroInstance;
		if (!m_heroInstances.TryGetValue(a_templateID, out heroInstance))
		{
			if (!a_suppressLog)
				Logger.LogError(SUBSYSTEM, "GetHeroInstanceByTID failed to find with tid - " + a_templateID);
		}
		return heroInstance;
	}

	public HeroInstance GetHeroInstanceByName(string a_heroName)
	{
		if (m_heroInstances != null && !string.IsNullOrEmpty(a_heroName))
		{
			foreach(HeroInstance heroInstance in m_heroInstances.Values)
			{
				if (heroInstance != null && string.Equals(heroInstance.HeroTemplate.DebugName, a_heroName, StringComparison.OrdinalIgnoreCase))
				{
					return heroInstance;
				}
			}
		}

        Logger.LogError(SUBSYSTEM, "GetHeroInstanceByName failed to find with name - " + a_heroName);
		return null;
	}

	public HeroInstance GetHeroInstanceByQuestSpell(QuestSpellAsset a_questSpell)
	{
		if (m_heroInstances != null && a_questSpell != null)
		{
			// The quest spell asset is converted to its template id through its int
			// conversion.
			int tid = (int)a_questSpell;
			foreach(HeroInstance heroInstance in m_heroInstances.Values)
			{
				if (heroInstance != null && heroInstance.HeroTemplate.Quest.QuestSpellTID == tid)
				{
					return heroInstance;
				}
			}
		}
		
		Logger.LogError(SUBSYSTEM, "GetHeroInstanceByQuestSpell failed to find with QuestSpell - " + a_questSpell);
		return null;
	}

	public void WriteHeroPersistence()
	{
		if (m_heroInstances == null || m_heroInstances.Count == 0)
			return;

		foreach(HeroInstance heroInstance in m_heroInstances.Values)
		{
			heroInstance.WriteToPersistence();
		}
	}

	public void ResetHeroPersistence()
	{
		if (m_heroInstances == null || m_heroInstances.Count == 0)
			return;
		
		foreach(HeroInstance heroInstance in m_heroInstances.Values)
		{
			heroInstance.ResetPersistence();
		}
	}

	public void UpdateTotalAwakenedHeroes()
	{
		int totalCount = 0;
		if(!m_heroInstances.IsNullOrEmpty())
		{
			foreach(HeroInstance heroInstance in m_heroInstances.Values)
			{
				if (heroInstance.IsAwakened)
					totalCount++;
			}
		}

		GlobalStats.LifetimeAwakenedHeros.Set(totalCount);
	}

	public void UpdateTotalQuestsStarted()
	{
		long totalCount = 0;
		if(!m_heroInstances.IsNullOrEmpty())
		{
			foreach(HeroInstance heroInstance in m_heroInstances.Values)
			{
				// The started-quest total counts completed quests plus one for a quest that is
				// still active.
				totalCount += heroInstance.CompletedQuests;

				if (heroInstance.HasActiveQuest)
					totalCount++;
			}
		}

		// The stat is written only when the computed total differs from the stored one.
		if(totalCount != GlobalStats.HeroQuestsStartedTotal)
		{
			GlobalStats.HeroQuestsStartedTotal.Set(totalCount);
		}
	}

	/// <summary>
	/// Get the saved/player pref hero from selected hero
	/// </summary>
	/// <returns></returns>
	public HeroInstance GetSavedHero()
	{
		int selectedHeroID = PlayerPrefs.GetInt(GameClient.PLAYERPREFS_HERO_KEY, 0);
		// A stored value of 0 means no hero is saved, because 0 is also the default when the key
		// is missing.
		if (selectedHeroID == tid.NULL)
		{
			return null;
		}

		HeroInstance heroInstance = GetHeroInstanceByTID(selectedHeroID);
		if (heroInstance == null)
		{
            Logger.LogError(SUBSYSTEM, "Unable to get HeroInstance from selectedHeroID - " + selectedHeroID);
			return null;
		}

		// A saved hero that is not awakened is treated as having no saved hero.
		if(!heroInstance.IsAwakened)
		{
			return null;
		}

		return heroInstance;
	}

	/// <summary>
	/// Save the selected hero value for player prefs
	/// </summary>
	/// <returns></returns>
	public void SaveSelectedHero(HeroInstance a_hero)
	{
		if(a_hero == null)
		{
			return;
		}
		PlayerPrefs.SetInt(GameClient.PLAYERPREFS_HERO_KEY, a_hero.HeroTemplate.HeroID);
	}

	public static LoginManager.LoginData LoginData
	{
		get; private set;
	}
	
	/// <summary>
	/// Stops game and attempts to log in the game.
	/// </summary>
	/// <returns>True if a new game login was started.</returns>
	public static bool AttemptGameLogin(bool a_userInitiated=false)
	{
		LoginData = new LoginManager.LoginData();
		LoginData.m_loggingIn = true;		

		Logger.LogStatus(SUBSYSTEM, "AttemptGameLogin - " + LoginData);

		bool success = false;
		if (Game.instance)
		{
			success = Game.instance.StartFBLogin(a_userInitiated);
		}
		else
		{
			success = LoginFB();
		}

		return success;
	}

	/// <summary>
	/// Stops game and attempts to log off of the game.
	/// </summary>
	/// <returns>True if a new game login was started.</returns>
	public static bool AttemptGameLogoff(LoginManager.LoginData a_data, bool a_userInitiated=false)
	{
		LoginData = a_data;

		Logger.LogStatus(SUBSYSTEM, "AttemptGameLogoff - " + a_data);

		bool success = false;
		if (Game.instance != null)
		{
			success = Game.instance.StartFBLogoff(a_userInitiated);
		}
		else
		{
			success = LogoffFB();
		}

		return success;
	}

	public static bool LoginAuto()
	{
		LoginData = new LoginManager.LoginData();
		LoginData.m_loggingIn = true;
		LoginData.m_auto = true;
		
		LoginManagerInitialized = false;
		
		Logger.LogStatus(SUBSYSTEM, "Loading LoginManager");
		LoginManager.Instance.Start();
		// The handler is subscribed before the login starts, so a completion raised during the
		// call is still caught. It is removed again if the login cannot start.
		LoginManager.Instance.OnReady += OnLoggedIn;
		
		if (!LoginManager.Instance.LoginAuto())
		{
			LoginManager.Instance.OnReady -= OnLoggedIn;
            Logger.LogError(SUBSYSTEM, "LoginManager could not log in");
			return false;
		}
		return true;
	}
	
	public static bool LoginFB()
	{		
		LoginManagerInitialized = false;
		
		Logger.LogStatus(SUBSYSTEM, "Logging into FaceBook");
		if (LoginManager.Instance.Provider == AuthenProvider.AP_UNSUBSCRIBED)
			LoginIDs.CID = string.Empty;

		LoginManager.Instance.OnReady += OnLoggedIn;
		
		if (!LoginManager.Instance.LoginFB())
		{
			LoginManager.Instance.OnReady -= OnLoggedIn;
            Logger.LogError(SUBSYSTEM, "LoginManager could not log in to FaceBook");
			return false;
		}
		return true;
	}
	
	public static bool LogoffFB()
	{
		LoginManagerInitialized = false;
		
		Logger.LogStatus(SUBSYSTEM, "Logging out of FaceBook - LoginManager.LoginData = " + LoginData);
		LoginManager.Instance.OnReady += OnLoggedIn;
		
		if (!LoginManager.Instance.Logoff(LoginData))
		{
			LoginManager.Instance.OnReady -= OnLoggedIn;
            Logger.LogError(SUBSYSTEM, "LoginManager could not log off FaceBook");
			return false;
		}
		return true;
	}


	static IEnumerator StartServerTimeClasses()
	{
		yield return null;
		
		PelletixServerTime.Instance.VerifyCreate();

		yield return null;

		PelletixServerTime.Instance.VerifyCreate();

		yield return null;
	}


	public static bool LoginManagerInitialized 
	{
		get; private set;
	}
	
	public static void OnLoggedIn()
	{
		Runnable.Run(OnLoggedInCR(), "OnLoggedInCR");
	}
	
	static IEnumerator OnLoggedInCR()
	{
		yield return null;

		Logger.LogStatus(SUBSYSTEM, "OnLoggedIn - " + LoginClient.Instance().GetAuthenProvider());
		// The handler removes itself, so each login attempt runs this setup only once.
		LoginManager.Instance.OnReady -= OnLoggedIn;
		
		Runnable.Run(StartServerTimeClasses(), "StartServerTimeClasses");
		Runnable.Run(AnalyticMarketingInitCR(), "AnalyticMarketingInitCR");

		DailyRewardManager.Instance().Initialize();

		MailboxManager.Instance.Init();
		
		// The flag turns true only after the mail and daily reward managers are initialized. The
		// server time and analytics coroutines may still be pending at that point.
		LoginManagerInitialized = true;
	}

	static IEnumerator AnalyticMarketingInitCR()
	{
		yield return null;
		
		Analytics.Instance().Init();

		// Initialize marketing
		MarketingManager.Instance.Init(LoginIDs.CID, false);

		MarketingManager.Instance.PostEvent("Login");
	}

	// Helper
	public EverLeaderboard Leaderboard 
	{
		get
		{
			// The leaderboard is created lazily on first access.
			if (m_leaderboard == null)
				m_leaderboard = new EverLeaderboard("NewGameCount");
			
			return m_leaderboard;
		}
	}
	
	public bool GetSavedLeaderBoard()
	{
		return 1 == PlayerPrefs.GetInt(PLAYERPREFS_LEADERBOARD_KEY, 0);
	}

	public void SaveShowLeaderBoard(bool a_show)
	{
		int showInt = 0;
		if (a_show)
		{
			showInt = 1;
		}
		
		PlayerPrefs.SetInt(PLAYERPREFS_LEADERBOARD_KEY, showInt);
		PlayerPrefs.Save();
	}

	public bool GetSavedVibrationSetting()
	{
		// Vibration is on by default when the key has never been saved.
		return 1 == PlayerPrefs.GetInt(PLAYERPREFS_VIBRATION_SETTING_KEY, 1);
	}

	public void SetSavedVibrationSetting(bool a_show)
	{
		int showInt = 0;
		if (a_show)
		{
			showInt = 1;
		}
		
		PlayerPrefs.SetInt(PLAYERPREFS_VIBRATION_SETTING_KEY, showInt);
		PlayerPrefs.Save();
	}

	public bool GetSavedLeaderboardShowOnlyFriends()
	{
		// Friends-only leaderboard view is on by default when the key has never been saved.
		return 1 == PlayerPrefs.GetInt(PLAYERPREFS_LEADERBOARD_SHOW_FRIENDS_ONLY, 1);
	}
	
	public void SetSavedLeaderboardShowOnlyFriends(bool a_show)
	{
		int showInt = 0;
		if (a_show)
		{
			showInt = 1;
		}
		
		PlayerPrefs.SetInt(PLAYERPREFS_LEADERBOARD_SHOW_FRIENDS_ONLY, showInt);
		PlayerPrefs.Save();
	}

	public bool GetFilterSpells()
	{
		return 1 == PlayerPrefs.GetInt(PLAYERPREFS_FILTER_SPELLS, 0);
	}
	
	public void SetFilterSpells(bool a_show)
	{
		int showInt = 0;
		if (a_show)
		{
			showInt = 1;
		}
		
		PlayerPrefs.SetInt(PLAYERPREFS_FILTER_SPELLS, showInt);
		PlayerPrefs.Save();
	}


	public enum GameItemType
	{
		NONE,
		SPIRIT_TEMPLATE,
		REROLL,
		RESET_HERO_COOLDOWN,
		COMPLETE_QUEST,
		RESPEC_SPIRITS,
		RESET_ALL_COOLDOWNS,
		HERO_SKILL_TEMPLATE,
		RESPEC_HERO_SKILL,
	}
	
	public	void PoolObject(GameObject a_go)
	{
		TemplateID templateID = a_go.GetComponent<TemplateID>();
		int tid = (int)templateID;
		
		PoolObject(tid);
	}

	public void PoolObject(int a_templateId)
	{
		// Null template ids and ids the pool has already preloaded are skipped.
		if (tid.IsNull(a_templateId))
		{
			return;
		}

		if (Instance.PoolManager.HasPreloaded(a_templateId))
		{
			return;
		}

		// A request followed by a return leaves one instance warm in the pool.
		GameObject go = PoolManager.RequestObject(a_templateId, null, null, true);
		if (go != null)
		{
			PoolManager.ReturnObject(go);
		}
	}
		
	#region Analytics

	public static void LogCurrency(Accounting.Currency a_currency, decimal a_change, PurchaseInfo a_purchaseInfo)
	{
        LogTransactionEvent("CURRENCYADJ_V2", a_currency, a_change, a_purchaseInfo);
		LogTransactionEvent("ECONOMY_EVENTS",a_currency, a_change, a_purchaseInfo);
	}

	private static void LogTransactionEvent(string a_event, Accounting.Currency a_currency, decimal a_change, PurchaseInfo a_purchaseInfo)
	{
		// With no purchase info, or an unknown reason, the sign of the change decides the reason:
		// a negative change counts as a purchase and anything else as a gift.
		if (a_purchaseInfo == null)
			a_purchaseInfo = new Accounting.PurchaseInfo(a_change < 0 ? Accounting.Ledger.Reason.Purchase : Accounting.Ledger.Reason.Gift);

		if (a_purchaseInfo.reason == Accounting.Ledger.Reason.Unknown)
			a_purchaseInfo.reason = a_change < 0 ? Accounting.Ledger.Reason.Purchase : Accounting.Ledger.Reason.Gift;
		
		// Analytics takes int-range values, so the change is clamped. For example, 5,000,000,000
		// is reported as 2,147,483,647.
		if (a_change > int.MaxValue)
			a_change = int.MaxValue;
		if (a_change < int.MinValue)
			a_change = int.MinValue;

		// The balance is capped at int.MaxValue only from above. A balance below int.MinValue is
		// not clamped before the cast.
		int currencyBalance = a_currency.Balance > int.MaxValue ? int.MaxValue : (int)a_currency.Balance;
		
		Analytics.Instance().LogEvent(a_event,
		                       (int)a_currency.Type,
		                       a_change,
		                       currencyBalance,
		                       a_purchaseInfo.templateId,
		                       AccountingReasonToString(a_purchaseInfo.reason),
		                       a_purchaseInfo.quantity,
		                       (int)(long)GlobalStats.HighestLevel,
		                       a_change < 0 ? "Pur" : string.Empty,
		                       string.Empty,
		                       a_currency.Name,
		                       a_purchaseInfo.gameDetails);
	}

	private static string AccountingReasonToString(Accounting.Ledger.Reason a_reason)
	{
		switch (a_reason)
		{
			case Accounting.Ledger.Reason.AdOffer:
				return "Ad";
			case Accounting.Ledger.Reason.Consume:
				return "cons";
			case Accounting.Ledger.Reason.CSR:
				return "csr";
			case Accounting.Ledger.Reason.Default:
				return "def";
			case Accounting.Ledger.Reason.Gift:
				return "gift";
			case Accounting.Ledger.Reason.Other:
				return "other";
			case Accounting.Ledger.Reason.Purchase:
				return "pur";
			case Accounting.Ledger.Reason.Refund:
				return "refund";
			case Accounting.Ledger.Reason.Reward:
				return "reward";
			case Accounting.Ledger.Reason.Reset:
				return "reset";
			case Accounting.Ledger.Reason.Unknown:
				return "other";
			// Reasons not listed here fall back to the enum name and log an error.
			default:
				Logger.LogError(SUBSYSTEM, "Unknown ledger reason: " + a_reason + ", converting enum value to string");
				return a_reason.ToString();
		}
	}

	#endregion //Analytics

	public static PurchaseInfo CreatePurchaseInfo(Ledger.Reason a_reason = Ledger.Reason.Unknown, string a_gameDetails = "", GameItemType a_gameItemType = GameItemType.NONE, uint a_templateID = 0)
	{
		PurchaseInfo result = new PurchaseInfo(a_reason);
		result.gameDetails = a_gameDetails;
		result.itemType = GetLedgerItemType(a_gameItemType);
		result.templateId = a_templateID;
		return result;
	}
	
	public static PurchaseInfo CreatePurchaseInfo(Ledger.Reason a_reason, GameItemType a_gameItemType, int a_quantity, uint a_templateID, string a_gameDetails = "")
	{
        return new PurchaseInfo(a_reason)
        {
	        templateId = a_templateID,
            quantity = a_quantity,
	        gameDetails = a_gameDetails,
	        itemType = GetLedgerItemType(a_gameItemType)
        };
	}

	private static Ledger.ItemType GetLedgerItemType(GameItemType a_gameItemType)
	{
		switch (a_gameItemType)
		{
			case GameItemType.SPIRIT_TEMPLATE:
				return Ledger.ItemType.GetItemType("Spirit");
			case GameItemType.REROLL:
				return Ledger.ItemType.GetItemType("Reroll");
			case GameItemType.RESET_HERO_COOLDOWN:
				return Ledger.ItemType.GetItemType("ResetHeroCooldown");
			case GameItemType.COMPLETE_QUEST:
				return Ledger.ItemType.GetItemType("CompleteQuest");
			case GameItemType.RESPEC_SPIRITS:
				return Ledger.ItemType.GetItemType("RespecSpirits");
			case GameItemType.RESET_ALL_COOLDOWNS:
				return Ledger.ItemType.GetItemType("ResetAllCooldowns");
			case GameItemType.HERO_SKILL_TEMPLATE:
				return Ledger.ItemType.GetItemType("HeroSkill");
			case GameItemType.RESPEC_HERO_SKILL:
				return Ledger.ItemType.GetItemType("RespecHeroSkill");
		}

		// NONE and any value not listed map to no ledger item type.
		return Ledger.ItemType.None;
	}
}
