/*
 * Runs the main in-game HUD screen and exposes its one live copy through a static property, which
 * OnScreenCreate sets and OnDestroy clears. Start subscribes handlers to client events, planet
 * transitions, full-screen animation, guild updates and time gate notifications, and OnDestroy
 * removes each of them, so any new subscription needs a matching removal there. Event handlers
 * pass work on to the inventory tab views, the rotating level menu, the banners and the popups.
 * Update refreshes the active boost fill bar and the time gate cooldown label every frame. Premium
 * boosts collected while the store is open are queued and animated toward the boost tab once the
 * store closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Platform;
using Platform.Utility;
using Core;
using Core.Client;
using Core.Common;
using System;
using Platform.CSR;
using UnityEngine.UI;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

public class GameScreen : UIScreen
{
	/// <summary>
	/// Template id passed to the asset cacher by GetSuspendedPlayPopupPrefab to load the
	/// reconnection popup prefab.
	/// </summary>
	private const int SUSPENDED_PLAY_POPUP_TID = 1834111976;
    /// <summary>
    /// Sequence id that TransitionToFeastHall looks up together with the level-complete tutorial
    /// event. While that sequence is active, the transition is allowed even when the game is not in
    /// the running state.
    /// </summary>
    private const int FEAST_HALL_BUTTON_HIGHLIGHT_TUTORIAL = 12;
    [SerializeField]
	protected Animator m_animator;
	[SerializeField]
	protected GameObject m_activeAbilityEffectsRoot;
	[SerializeField]
	protected float m_activeAbilityYOffset;
	public GameObject ActiveAbilityEffectsRoot
	{
		get{return m_activeAbilityEffectsRoot;}
	}

	/// <summary>
	/// Pool of vertical offsets for active ability effects. CreateScreenCR fills it with one entry
	/// per hero data instance, each entry one m_activeAbilityYOffset above the last. Callers take
	/// offsets from the front and push released ones back to the front. Example: three heroes and
	/// an offset of 40 give 0, 40, 80.
	/// </summary>
	private List<float> m_activeAbilityEffectLocation = new List<float>();
	[Tooltip("Minimum number of pixels to interpret tap vs drag")]
	[SerializeField]
	protected float m_baseDragThreshold;
	[SerializeField]
	protected HeroInventoryView m_heroInventoryView;
	[SerializeField]
	protected AbilityInventoryView m_abilityInventoryView;
	[SerializeField]
	protected BoostInventoryView m_boostInventoryView;
	[SerializeField]
	protected SpiritInventoryView m_spiritInventoryView;
    [SerializeField]
    protected PetInventoryView m_petInventoryView;
	[SerializeField]
	protected BossTimerView m_bossTimer;
	[TemplateIDField(typeof(GameObject), "Daily Reward Prefab", "Daily Reward Prefab")]
	[SerializeField]
	protected int m_dailyRewardPopupTID;
	public int DailyRewardPopupTID
	{
		get{return m_dailyRewardPopupTID;}
	}

	[Tooltip("Number of pixels per inch to increase the base drag threshold by 1. (Example: PPI of 400; Drag Adjustment of 20; Increases Base Drag Threshold by 20 )")]
	[SerializeField]
	protected float m_dragAdjustment;
	[SerializeField]
	protected GameObject m_essenceObject;
	[SerializeField]
	protected Button m_feastHallButton;
	public Button FeastHallButton
	{
		get{ return m_feastHallButton; }
	}

	[SerializeField]
	protected GameObject m_gemObject;
	[SerializeField]
	protected Healthbar m_healthBar;
	public Healthbar HealthBar
	{
		get { return m_healthBar; }
	}

	[SerializeField]
	protected GameObject m_idleDisplay;
	[SerializeField]
	protected Animator m_idleDisplayAnimator;
	[SerializeField]
	protected ItemBanner m_itemBanner;
	public ItemBanner ItemBanner
	{
		get { return m_itemBanner; }
	}

	[SerializeField]
	protected GameObject m_levelCompleteBanner;
	[SerializeField]
	protected AttackPanelControl m_attackArea;
	public AttackPanelControl AttackArea
	{
		get { return m_attackArea; }
	}

	[SerializeField]
	protected MenuAlertControl m_menuAlert;
	public MenuAlertControl MenuAlert
	{
		get { return m_menuAlert; }
	}

	[SerializeField]
	protected GameObject m_saleAlert;
	public GameObject SaleAlert
	{
		get { return m_saleAlert; }
	}

	[SerializeField]
	protected SlidingMenu m_SlidingMenu;
	[SerializeField]
	protected Text m_starText;
	/// <summary>
	/// Starts at -1, so the first SetStarText call writes the label unless the total is itself -1.
	/// After that, the label is rewritten only when the total changes.
	/// </summary>
	long m_lastStarValue = -1;
	[SerializeField]
	protected Button m_timeGatesButton;
	[SerializeField]
	protected Transform m_timeGateTimerParent;
	[SerializeField]
	protected Text m_timeGateCooldownTimer;
	[SerializeField]
	protected TalentPurchaseView m_talentPanel;
	public TalentPurchaseView TalentPanel
	{
		get { return m_talentPanel; }
	}

	[SerializeField]
	protected WorldBanner m_worldBanner;
	[SerializeField]
	protected StarProgressionUI m_progressionUI;
	public StarProgressionUI ProgressionUI
	{
		get { return m_progressionUI;}
	}

	[SerializeField]
	protected Button m_settingsButton;
	[SerializeField]
	protected Button m_shopButton;
	[SerializeField]
	protected RotatingMenu m_RotatingNavigationMenu;
	[SerializeField]
	private GameScreenTab m_BoostsTab;
    [SerializeField]
    private LocalizationText m_noHeroesAwakenedTitle;
    [SerializeField]
    private LocalizationText m_noHeroesAwakenedBody;
    [SerializeField]
    [TemplateIDField(typeof(GuildMenuUI), "GuildMenuUI", "GuildMenuUI")]
    private int m_guildUITID;
    [TemplateIDField(typeof(GuildSetupUI), "GuildSetupUI", "GuildSetupUI")]
    [SerializeField]
    private int m_guildSetupUITID;

    [SerializeField]
    private Button m_guildButton;
    [SerializeField]
    private RawImage m_guildButtonImage;
    [SerializeField]
    private Texture2D m_defaultGuildButtonTexture;

    [Header("Premium Boost Purchased Settings")]
    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Premium Boost FX",
        "FX to use to draw attention to the boost tab after a premium boost was purchased")]
    private int m_premiumBoostFXTID = 0;
    [SerializeField]
    private float m_premiumBoostFXSpeed;
    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Premium Boost Removal FX", 
        "FX to play when the Premium Boost FX reaches its destination")]
    private int m_premiumBoostRemovalFXTID = 0;
    [SerializeField]
    private float m_premiumBoostRemovalLifetime;
    [SerializeField]
    private float m_premiumBoostTimeBetweenEffects = .25f;
    [SerializeField]
    private Transform m_premiumBoostStartPointAnchor;
    [SerializeField]
    private Button m_weakSignalIndicator;
    [SerializeField]
    private PotOfGoldIconView m_potOfGoldIcon;

	private TimeGateCombatUI m_timeGateCombat;
	private TimeGateInstance m_currentTGCoolDownInstance;
	/// <summary>
	/// Placeholder text that the cooldown label shows until server time has been received at least
	/// once.
	/// </summary>
	private LocalizationText m_waitingForServerTimeUpdate = new LocalizationText("TimeGate", "WaitingForServerTimeUpdate");
	/// <summary>
	/// Remaining cooldown last written to the label. Keeping it lets UpdateTimeGateCoolDownTimer
	/// rewrite the text only when the remaining time has moved by a second or more.
	/// </summary>
	private TimeSpan m_timeGateTime = default(TimeSpan);

	/// <summary>
	/// This is a convenience field for writing code that deals with GameScreen Tab indicies.
	/// </summary>
	public enum Tabs
	{

		Heroes  = 0 ,
		Spirits = 1 ,
		Boosts  = 2 ,
		UNUSEDStore = 3 ,
		Ability = 4 ,
        /// <summary>
        /// ShowTab does nothing for None. UNUSEDStore has no case in that switch, so passing it
        /// also has no effect.
        /// </summary>
        None = 5,
        Pets = 6 ,
	}

	/// <summary>
	/// Set in OnScreenCreate. OnDestroy clears it only while it still points to the object being
	/// destroyed, so destroying an older screen does not wipe a newer screen's registration.
	/// </summary>
	public static GameScreen Instance { get; protected set; }
	public static bool HasInstance
	{
		get{return (Instance != null);}
	}

	int m_visibleHeroCount;
	public int VisibleHeroCount
	{
		get{ return m_visibleHeroCount; }
		set{ m_visibleHeroCount = value; }
		
	}

    /// <summary>
    /// At most one boost runs at a time. ActivateBoost cancels the previous instance before
    /// replacing it, and BoostExpiredHandler clears the property after the inventory view has
    /// handled the expiry.
    /// </summary>
    public BoostInstance ActiveBoostInstance { get; private set; }

	long m_currentLevel;
	public long CurrentLevel
	{
		get { return m_currentLevel; }
		set { m_currentLevel = value; }
	}

	/// <summary>
	/// Subsystem tag passed to every Logger call made by this screen.
	/// </summary>
	static readonly string SUBSYSTEM = "GAMESCREEN";

	public bool IsFullScreen
	{
		get{ return (Game.instance != null && Game.instance.IsFullScreen); }
	}

	Vector3	m_abilityRootStartPos;
	/// <summary>
	/// Returns true when social display is open
	/// </summary>
	public bool IsSocialOpen
	{
		get{ return m_friendsDisplay != null; }
	}

	/// <summary>
	/// Returns true when player has clicked the edit ability button to enter edit grid mode
	/// </summary>
	bool m_inEditAbilityMode;
	public AbilityInventoryView AbilityInventoryView
	{
		get{ return m_abilityInventoryView; }
	}

    public RotatingMenu RotatingNavigationMenu
    {
        get { return m_RotatingNavigationMenu; }
    }

	void Start()
	{
		if (Singleton<KILocale>.HasInstance)
		{
			Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
		}
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, OnLevelChange);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_RESUME, OnGameResume);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnBeginActivePlay);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnBeginPassivePlay);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, OnHeroAwakened);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, OnFeastHallTransition);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON, OnBackButton);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_STORE_OPENED, OnStoreOpened);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_STORE_CLOSED, OnStoreClosed);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_COLLECT_BOOST_SPELL, OnCollectBoost);
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_NEW_GAME, OnNewGame);
		MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted += OnTransitionStarted;
		MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete += OnTransitionComplete;
		Game.instance.OnFullScreenAnimFinished += OnFullScreenAnimFinished;
		Game.instance.SetLoadingProgressDone();
		Game.instance.ResetIdleStatus();
        GuildManager.OnLocalGuildUpdated += OnGuildUpdated;
        GuildManager.OnGuildLeft += OnGuildUpdated;

        // With loaded stats, the saved level updates the rotating menu without replaying the world
        // banner. Without them, the screen starts at level 1. Because m_currentLevel is still 0 at
        // that point, that call shows the banner.
        if(Game.instance && GlobalStats.Loaded)
		{
			LevelChange(GlobalStats.CurrentLevel, false);
		}
		else
		{
			LevelChange(1);
		}

		CSRManager csrManager = MonoSingleton<CSRManager>.Instance;
		if(csrManager != null)
		{
			csrManager.ShowCSRButton(true);
		}

		// The time gate button starts visible only for players who have a time gate instance, hold
		// a key, or have a nonzero early-player help count. Otherwise it stays hidden until one of
		// the time gate manager events subscribed below reveals it.
		bool isActivePlayer = TimeGateManager.Instance.TimeGateInstances.CountOrZero() > 0 || TimeGateManager.Instance.HasTimeGateKey || GlobalStats.EarlyPlayerTimeGateHelpCount > 0;
		ToggleTimeGateButton(isActivePlayer);

		TimeGateManager.Instance.OnTimeGateKeyCollected += OnTimeGateKeyCollected;
		TimeGateManager.Instance.OnTimeGateAdded += OnTimeGateShowButton;
		TimeGateManager.Instance.OnTimeGateInvitesUpdated += OnTimeGateShowButton;
		TimeGateManager.Instance.OnTimeGateRewardsUpdated += OnTimeGateShowButton;
		SetStarText();
	}

	/// <summary>
	/// Reveals the time gate button when a key is collected, except while a time gate fight is
	/// running. During such a fight, ToggleTimeGateElements keeps the button hidden and this
	/// handler must not undo that.
	/// </summary>
	void OnTimeGateKeyCollected(TimeGateManager.PersistedTimeGateKey a_key)
	{
		if (Game.instance != null && Game.instance.StateMachine != null && Game.instance.StateMachine.IsInState(Game.Keys.RUNNING)
			&& Game.instance.Combat != null && Game.instance.Combat.TimeGates.TimeGateActive)
		{
			return;
		}
		ToggleTimeGateButton(true);
	}

	/// <summary>
	/// Uses the same running-fight guard as OnTimeGateKeyCollected. It is shared by the gate added,
	/// invites updated and rewards updated events.
	/// </summary>
	void OnTimeGateShowButton(TimeGateInstance a_timeGate)
	{
		if (Game.instance != null && Game.instance.StateMachine != null && Game.instance.StateMachine.IsInState(Game.Keys.RUNNING)
			&& Game.instance.Combat != null && Game.instance.Combat.TimeGates.TimeGateActive)
		{
			return;
		}
		ToggleTimeGateButton(true);
	}

	/// <summary>
	/// Undoes every subscription made in Start. Each block first checks that the owning singleton
	/// or game object still exists, because during shutdown they may already be gone.
	/// </summary>
	void OnDestroy()
	{
		if (Singleton<KILocale>.HasInstance)
		{
			Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
        }
        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, OnLevelChange);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_RESUME, OnGameResume);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnBeginActivePlay);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnBeginPassivePlay);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, OnHeroAwakened);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, OnFeastHallTransition);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON, OnBackButton);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_STORE_OPENED, OnStoreOpened);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_STORE_CLOSED, OnStoreClosed);
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_COLLECT_BOOST_SPELL, OnCollectBoost);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_NEW_GAME, OnNewGame);
        }
		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted -= OnTransitionStarted;
			MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete -= OnTransitionComplete;
		}

		if (MonoSingleton<TimeGateManager>.HasInstance)
		{
			MonoSingleton<TimeGateManager>.Instance.OnTimeGateKeyCollected -= OnTimeGateKeyCollected;
			MonoSingleton<TimeGateManager>.Instance.OnTimeGateAdded -= OnTimeGateShowButton;
			MonoSingleton<TimeGateManager>.Instance.OnTimeGateInvitesUpdated -= OnTimeGateShowButton;
			MonoSingleton<TimeGateManager>.Instance.OnTimeGateRewardsUpdated -= OnTimeGateShowButton;
		}
		if (Game.instance != null)
			Game.instance.OnFullScreenAnimFinished -= OnFullScreenAnimFinished;
		GuildManager.OnLocalGuildUpdated -= OnGuildUpdated;
		GuildManager.OnGuildLeft -= OnGuildUpdated;
		if (Instance == this)
		{
			Instance = null;
		}
	}

	protected void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
	{
		// Pipe the localization change to the fight systems so they can correctly update the name on screen.
		if (Game.instance != null && Game.instance.Combat != null && Game.instance.Combat.CurrentFight != null && Game.instance.Combat.CurrentFight.Visual != null)
		{
			Game.instance.Combat.CurrentFight.Visual.UpdateVisual();
			// The name is read after UpdateVisual, so the health bar receives the name in the new
			// locale.
			HealthBar.SetEnemyName(Game.instance.Combat.CurrentFight.Visual.CurrentName);
		}
	}

	/// <summary>
	/// Acts only while this screen is active. It broadcasts the close-popup event with the same
	/// participant, then checks Complete on the shared data. Only if no listener marked the press
	/// complete does it open the quit popup and mark it, so one back press is handled once.
	/// </summary>
	void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		if (gameObject.activeSelf)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, a_participant);
			BackButtonEventData data = a_participant.GetDataByType<BackButtonEventData>();
			if (data != null && false == data.Complete)
			{
				QuitGamePopup.Create(Game.instance.uiManager.Canvas.transform);
				data.Complete = true;
			}
		}
	}

	void SetIdleDisplayActive(bool a_val)
	{
		UIUtils.SetActive(m_idleDisplay, a_val);
	}

	void DisableIdleDisplay()
	{
		SetIdleDisplayActive(false);
	}

	/// <summary>
	/// A negative IdleTimeReset is treated as a delay. The idle display blinks and is hidden by a
	/// named timer after the negated value; for example, -1.5 schedules the hide after 1.5. Zero or
	/// a positive value hides the display at once.
	/// </summary>
	void OnBeginActivePlay(EventParticipant a_participant, ClickerEvents a_event)
	{
		if (Game.instance.IdleTimeReset < 0)
		{
			UIUtils.SetTrigger(m_idleDisplayAnimator, "tBlink");
			GameUtils.AddTimer(DisableIdleDisplay, "DisableIdleDisplay", -Game.instance.IdleTimeReset);
		}
		else
		{
			SetIdleDisplayActive(false);
		}
	}
	void OnBeginPassivePlay(EventParticipant a_participant, ClickerEvents a_event)
	{
		SetIdleDisplayActive(true);
	}

	void OnGameResume(EventParticipant a_participant, ClickerEvents a_event)
	{
		m_abilityInventoryView.CancelGridViewEdit();
	}

    /// <summary>
    /// True between the store opened and store closed events. OnCollectBoost queues a boost only
    /// while this is set.
    /// </summary>
    private bool m_storeOpen = false;
    /// <summary>
    /// Opening the store cancels any running premium boost animation and empties the queue, so only
    /// boosts collected during this store visit are announced when it closes.
    /// </summary>
    private void OnStoreOpened(EventParticipant a_participant, ClickerEvents a_event)
    {
        m_storeOpen = true;
        StopBoostNotification();
    }
    /// <summary>
    /// Starts the notification coroutine only if boosts were queued during the visit and no
    /// notification is already running.
    /// </summary>
    private void OnStoreClosed(EventParticipant a_participant, ClickerEvents a_event)
    {
        m_storeOpen = false;
        if(m_premiumPurchasedBoosts.Count > 0 && m_premiumBoostNotification == null)
            m_premiumBoostNotification = StartCoroutine(PremiumBoostNofication());
    }

    /// <summary>
    /// The same boost asset is queued only once, so collecting it twice in one store visit plays a
    /// single effect.
    /// </summary>
    private void OnCollectBoost(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (m_storeOpen)
        {
            BoostCreateData data = a_participant.GetDataByType<BoostCreateData>();
            if(null != data)
            {
                if (!m_premiumPurchasedBoosts.Contains(data.m_boost))
                    m_premiumPurchasedBoosts.Add(data.m_boost);
            }
        }
    }

    /// <summary>
    /// Handle of the running PremiumBoostNofication coroutine. It is null when none is running and
    /// is checked before starting another.
    /// </summary>
    private Coroutine m_premiumBoostNotification = null;
    private GameObject m_boostEffect = null;
    private List<BoostAsset> m_premiumPurchasedBoosts = new List<BoostAsset>();
    /// <summary>
    /// Stops the coroutine, returns the in-flight effect to the pool and empties the queue. It is
    /// called when the store opens, when the player transitions to the feast hall, and at the end
    /// of the notification coroutine.
    /// </summary>
    private void StopBoostNotification()
    {
        if(m_premiumBoostNotification != null)
        {
            StopCoroutine(m_premiumBoostNotification);
            m_premiumBoostNotification = null;
        }
        if(m_boostEffect != null)
        {
            MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(m_boostEffect);
            m_boostEffect = null;
        }
        m_premiumPurchasedBoosts.Clear();
    }
    /// <summary>
    /// For each queued boost, takes a pooled effect, swaps in the boost's icon sprite, places it at
    /// the anchor and moves it toward the boost tab every frame. It then plays a pooled removal
    /// effect at the tab. A speed of zero or less skips the flight and the removal effect but still
    /// waits between entries. After the last entry, the boost tab is opened with its scroll reset.
    /// </summary>
    private IEnumerator PremiumBoostNofication()
    {
        foreach (var boost in m_premiumPurchasedBoosts)
        {
            if (m_premiumBoostFXSpeed > 0)
            {
                m_boostEffect = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_premiumBoostFXTID, null);
                if (m_boostEffect != null)
                {
                    var renderer = m_boostEffect.GetComponentInChildren<SpriteRenderer>();
                    if (renderer != null)
                    {
                        SpriteDisplayData sdd = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(boost.IconTID, 1, AssetCacher.FlushMethod.Remove);
                        if (sdd != null)
                        {
                            renderer.sprite = sdd.UISprite;
                        }
                    }

                    var effectTransform = m_boostEffect.transform;
                    // The target is read once per boost, so the effect flies to where the tab was
                    // when that flight started.
                    var targetPosition = m_BoostsTab.gameObject.transform.position;
                    if (m_premiumBoostStartPointAnchor != null)
                    {
                        effectTransform.position = m_premiumBoostStartPointAnchor.position;
                    }
                    // wait a frame so ParticleScale can set the scale correctly before we start moving it
                    yield return null;
                    bool atTarget = false;
                    while (!atTarget)
                    {
                        var toTarget = targetPosition - effectTransform.position;
                        float toTargetDistance = toTarget.magnitude;
                        // Each frame moves speed times frame time toward the target. Example:
                        // speed 600 and a 1/60 s frame give 10 units. Once the remaining distance
                        // is 10 or less, the effect snaps onto the target instead of overshooting,
                        // and the loop ends after that frame.
                        float travelAmount = m_premiumBoostFXSpeed * Time.deltaTime;
                        atTarget = travelAmount >= toTargetDistance;
                        if (!atTarget)
                        {
                            effectTransform.position += toTarget.normalized * travelAmount;
                        }
                        else
                        {
                            effectTransform.position = targetPosition;
                        }
                        yield return null;
                    }
                    MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(m_boostEffect);
                    m_boostEffect = null;
                    // Plays only when a removal template is set and its lifetime is positive. A
                    // separate runner returns it to the pool after the lifetime, independently of
                    // this coroutine, which moves on at once.
                    if (m_premiumBoostRemovalFXTID != tid.NULL && m_premiumBoostRemovalLifetime > 0)
                    {
                        var removalFX = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_premiumBoostRemovalFXTID,null);
                        if (removalFX != null)
                        {
                            removalFX.transform.position = targetPosition;
                            Runnable.Run(ReturnToPoolAfterTime(removalFX, m_premiumBoostRemovalLifetime), "ReturnToPoolAfterTime");
                        }
                    }
                }
            }
            // The wait runs even when no effect was spawned, so successive boosts are spaced
            // evenly.
            yield return new WaitForSeconds(m_premiumBoostTimeBetweenEffects);
        }
        ShowBoosts(false, true);
        StopBoostNotification();
    }

    private IEnumerator ReturnToPoolAfterTime(GameObject a_go, float a_time)
    {
        yield return new WaitForSeconds(a_time);
        MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(a_go);
    }

    /// <summary>
    /// While the boost is active, the tab's fill is BoostTimer divided by BoostTimerLength, clamped
    /// to 0..1. Example: 15 of 60 gives 0.25. Once the timer reaches zero, the fill is reset and
    /// hidden. The instance itself is cleared only by BoostExpiredHandler.
    /// </summary>
    void Update()
	{
        if (ActiveBoostInstance != null)
        {
            if (ActiveBoostInstance.Active)
            {
                float fill = Mathf.Clamp01(ActiveBoostInstance.BoostTimer / ActiveBoostInstance.BoostTimerLength);

                m_BoostsTab.EnableFillArea(true);
                m_BoostsTab.SetFillPercentage(fill);
            }

            if (ActiveBoostInstance.BoostTimer <= 0)
            {
                m_BoostsTab.SetFillPercentage(0);
                m_BoostsTab.EnableFillArea(false);
            }
        }

		UpdateTimeGateCoolDownTimer();
	}

	/// <summary>
	/// Compares the total with m_lastStarValue, so repeated calls rewrite the label only when the
	/// total has changed.
	/// </summary>
	public void SetStarText()
	{
		if (m_starText)
		{
			var stars = GlobalStats.TotalStars.Value;
			if(stars != m_lastStarValue)
			{
				m_starText.text = stars.ToString();
				m_lastStarValue = stars;
			}
		}
	}
	

	void OnNewGame(EventParticipant a_participant, ClickerEvents a_event)
	{
		SetStarText();
	}

	/// <summary>
	/// Due to this bug https://issuetracker.unity3d.com/issues/case-885688-google-plus-button-loses-transparency
	/// We have to work around by redundantly setting opacity of these text elements to fully opaque. Probably leftover shader errors.
	/// In newer versions of Unity 4 would expect that fade effects will work correctly.
	/// </summary>
	/// <param name="a_textField"></param>
	void RemoveTransparency(Text a_textField)
	{
		Color newColor = new Color(a_textField.color.r, a_textField.color.g, a_textField.color.b, 1);
		a_textField.color = newColor;
	}

	/// <summary>
	/// Gets the first ability effect position and remove it from the list.
	/// </summary>
	/// <returns>The first ability effect position.</returns>
	public float GetFirstAbilityEffectPosition()
	{
		// Takes the lowest free offset from the front of the pool. When the pool is empty, it
		// returns -10 and removes nothing.
		float position = -10;
		if(m_activeAbilityEffectLocation.Count > 0)
		{
			position = m_activeAbilityEffectLocation[0];
			m_activeAbilityEffectLocation.RemoveAt(0);
		}
		return position;
	}

	/// <summary>
	/// Sets the first ability effect position so we can reuse it.
	/// </summary>
	/// <param name="v">The v.</param>
	public void SetFirstAbilityEffectPosition(float v)
	{
		// Inserting at the front makes this value the next one GetFirstAbilityEffectPosition hands
		// out, so released offsets are reused before later ones.
		m_activeAbilityEffectLocation.Insert(0, v);
	}

	/// <summary>
	/// The static instance is set before setup is scheduled. Other code can therefore reach the
	/// screen at once, even though its views are only populated a frame later by CreateScreenCR.
	/// </summary>
	public override void OnScreenCreate(UIManager a_uiManager)
	{
		base.OnScreenCreate(a_uiManager);
		Instance = this;
		StartCoroutine(CreateScreenCR(a_uiManager));
	}

	/// <summary>
	/// Builds the effect offset pool, populates the hero, ability, spirit and pet views, and scales
	/// the event system's drag threshold by screen density. It then waits a further frame before
	/// broadcasting that all objects are ready. It appends to the offset pool without clearing it,
	/// so it must run once per screen.
	/// </summary>
	IEnumerator CreateScreenCR(UIManager a_uiManager)
	{
		//Let the UI rebatch before trying to limit messages to them
		yield return null;

		//Calculating the number by which we vertical bump active ability effects 
		m_activeAbilityEffectLocation.Add(0);
		// Each entry adds one offset to the previous one. With four heroes and an offset of 30,
		// the pool becomes 0, 30, 60, 90.
		for (int i = 1; i < MonoSingleton<GameClient>.Instance.HeroDataInstances.Count; i++)
		{
			m_activeAbilityEffectLocation.Add(m_activeAbilityEffectLocation[i - 1] + m_activeAbilityYOffset);
		}

		//Generate the complete view of the MenuTables(Heroes, Abilities, Boosts, InAppPurchases, Equipments)
		m_heroInventoryView.Display();
		m_abilityInventoryView.Initialize();

		m_spiritInventoryView.Display();
        m_petInventoryView.Display();

		//update drag threshold.
		EventSystem eventSystem = a_uiManager.Canvas.GetComponentInChildren<EventSystem>();
		// Example: a base of 10, a screen of 400 dpi and an adjustment of 20 give 10 + 20 = 30
		// pixels. At 326 dpi the sum is 26.3, which is floored to 26.
		eventSystem.pixelDragThreshold = Mathf.FloorToInt(m_baseDragThreshold + (Screen.dpi / m_dragAdjustment));

		yield return null;
		// The extra frame lets the views filled above finish their own setup before listeners
		// react to the ready event.
		EventManager.NotifyEventAll(ClickerEvents.EVENT_ON_ALL_OBJECTS_READY);
	}

	/// <summary>
	/// Finds children by fixed names, including Upper under BottomPanel. The prefab's objects must
	/// keep these names and this nesting for the lookup to succeed.
	/// </summary>
	public void SetGameScreenHeroAbility(bool a_enable)
	{
		Transform child = transform.FindChild("AttackArea");
		child.gameObject.SetActive(a_enable);

		child = transform.FindChild("TopPanel");
		child.gameObject.SetActive(a_enable);

		child = transform.FindChild("BottomPanel");
		child = child.FindChild("Upper");
		child.gameObject.SetActive(a_enable);
	}

	/// <summary>
	/// Leaves full screen only when asked, by calling the toggle, because the toggle flips whatever
	/// mode is current. The hero list is scrolled to its top before the tab is switched on.
	/// </summary>
	void ShowHeroTab(bool a_forceHalfScreen = false, bool a_scrollToTop = false)
	{
		if(this.IsFullScreen)
		{
			if(a_forceHalfScreen)
			{
				OnFullScreenToggle();
			}
		}
		m_heroInventoryView.ScrollToTop();
		m_heroInventoryView.isOn = true;
	}

	void ShowAbilities(bool a_forceHalfScreen = false)
	{
		if(this.IsFullScreen)
		{
			if(a_forceHalfScreen)
			{
				OnFullScreenToggle();
			}
		}
		m_abilityInventoryView.isOn = true;
		EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_SHOW_ABILITES);
	}

	/// <summary>
	/// The premium boost coroutine passes true for a_resetPosition so the list starts from its
	/// initial scroll position. ShowTab passes false, which keeps the current scroll.
	/// </summary>
	void ShowBoosts(bool a_forceHalfScreen, bool a_resetPosition)
	{
		if (IsFullScreen)
		{
			if (a_forceHalfScreen)
				OnFullScreenToggle();
		}

		m_boostInventoryView.isOn = true;
        if(a_resetPosition)
            m_boostInventoryView.ResetScrollRectPosition();
        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_SHOW_BOOST);
	}

	void ShowSpirits(bool a_forceHalfScreen = false)
	{
		if (IsFullScreen)
		{
			if (a_forceHalfScreen)
				OnFullScreenToggle();
		}

		m_spiritInventoryView.isOn = true;
        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_SHOW_SPIRIT);
	}

    void ShowPets(bool a_forceHalfScreen = false)
    {
        if(this.IsFullScreen)
        {
            if(a_forceHalfScreen)
            {
                OnFullScreenToggle();
            }

        }
        m_petInventoryView.isOn = true;
        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_SHOW_PET);
    }
	/// <summary>
	/// Only the Heroes case asks for the list to scroll to its top; the other tabs keep their
	/// state.
	/// </summary>
	public void ShowTab(Tabs a_tabToShow, bool a_forceHalfScreen = false)
	{
		switch(a_tabToShow)
		{	
		case Tabs.Heroes:  ShowHeroTab(a_forceHalfScreen, true); break;
		case Tabs.Spirits: ShowSpirits(a_forceHalfScreen); 	   break;
		case Tabs.Boosts:  ShowBoosts(a_forceHalfScreen, false);		   break;
		case Tabs.Ability: ShowAbilities(a_forceHalfScreen);   break;
        case Tabs.Pets: ShowPets(a_forceHalfScreen); break;
		case Tabs.None:
			break;
		};
	}


	private IEnumerator DisableSoundOnTab(GameScreenTab a_tab)
	{
		// there is a timing issue on whether Start() will be called before this. So just wait until next frame.
		yield return null;
		a_tab.DisableEventSounds(true);
	}

	/// <summary>
	/// This method represents a system button hook for toggling the option menu.
	/// This method is also called by our Keyboard input handler to provide popup menu from the side.
	/// </summary>
	public void ShowSettings()
	{
		// Blocked during a reload and while a tutorial popup is showing. Like the other popups
		// opened here, settings is parented to this screen's parent rather than to the screen
		// itself.
		if (!ValidGameState())
		{
			return;
		}

		if (EverClickerTutorialManager.Instance.TutorialPopupActive())
		{
			return;
		}

		SettingsPopupControl.Create(gameObject.transform.parent);
	}

	/// <summary>
	/// This method represents a system button hook for toggling any mailbox related stuff any.
	/// </summary>
	public void ShowMailbox()
	{
		if (!ValidGameState())
		{
			return;
		}

		MailboxDisplay.OpenMailbox(gameObject.transform.parent);
	}

	/// <summary>
	/// This method represents a system button hook for toggling our in game storefront.
	/// </summary>
	public void ShowStore()
	{
		if (!ValidGameState())
		{
			return;
		}

		ShowStore(null);
	}

	/// <summary>
	/// Unlike the overload without parameters, this one does not call ValidGameState. A caller
	/// opening a specific SKU gets the store regardless of game state.
	/// </summary>
	public void ShowStore(string a_sku)
	{
		StoreScreen.Create(gameObject.transform.parent, null, a_sku);
	}

	/// <summary>
	/// This method represents a system button hook for toggling any achievement related stuff.
	/// </summary>
	public void ShowAchievments()
	{
		if (!ValidGameState())
		{
			return;
		}

		Achievements.Create(gameObject.transform.parent);
	}

	/// <summary>
	/// This method represents a system button hook for toggling any time gate related stuff.
	/// </summary>
	public void ShowTimeGates()
	{
        if (!ValidGameState())
        {
            return;
        }

        // The loop stops at the first awakened hero. With no game data, or with no hero awakened,
        // a localized OK popup is shown instead of the time gate menu.
        bool atLeastOneHeroAwake = false;
        if(Game.instance != null && Game.instance.HeroProgressionData != null)
        {
            for (int i = 0; i < Game.instance.HeroProgressionData.HeroInstances.Count && !atLeastOneHeroAwake; ++i)
            {
                atLeastOneHeroAwake = Game.instance.HeroProgressionData.HeroInstances[i].IsAwakened;
            }
        }

        if (!atLeastOneHeroAwake)
        {
            GenericPopupControl.DisplayWindow(
            this.m_noHeroesAwakenedTitle.Text,
            this.m_noHeroesAwakenedBody.Text,
            GenericPopupControl.ButtonType.OK
            );
            return;
        }

        TimeGateMenuPopup.Create(transform.parent);
    }

	/// <summary>
	/// Update timegate cooldown timer text
	/// </summary>
	private void UpdateTimeGateCoolDownTimer()
	{
		// Picks the gate whose cooldown to display and keeps it across frames. It stops tracking
		// the gate once it finishes or can spawn again, shows the placeholder until server time
		// exists, and then counts down to the local participant's next session time.
		if (m_currentTGCoolDownInstance == null)
		{
			m_currentTGCoolDownInstance = GetCooldownTimeGateInstance();
		}

		// don't show a timer if we're not on cooldown
		if (m_currentTGCoolDownInstance == null)
		{
			SetTimeGateTimerEnabled(false);
			return;
		}

		// without instance data, or once the fight is over, stop tracking this instance
		if (!m_currentTGCoolDownInstance.HasInstanceData || m_currentTGCoolDownInstance.IsFinished || m_currentTGCoolDownInstance.IsWaitingToComplete)
		{
			m_currentTGCoolDownInstance = null;
			return;
		}

		//if the timer is already complete hide the cooldown timer
		if (m_currentTGCoolDownInstance.CanSpawnTimeGate())
		{
			m_currentTGCoolDownInstance = null;
			SetTimeGateTimerEnabled(false);
			return;
		}

		SetTimeGateTimerEnabled(true);

		// don't start until server time has updated. 
		if (!MonoSingleton<PelletixServerTime>.Instance.TimeUpdatedAtLeastOnce)
		{
			// The flag makes the placeholder text be written once rather than every frame. Zeroing
			// m_timeGateTime forces the countdown to be written as soon as server time arrives,
			// unless less than a second remains.
			if (!m_timeGateTextIsWaitingForServerTimeUpdate)
			{
				m_timeGateCooldownTimer.text = m_waitingForServerTimeUpdate.Text;
				m_timeGateTime = new TimeSpan();
				m_timeGateTextIsWaitingForServerTimeUpdate = true;
			}
			return;
		}
		m_timeGateTextIsWaitingForServerTimeUpdate = false;

		DateTime serverTime = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();
		TimeSpan tempTime = m_currentTGCoolDownInstance.LocalParticipant.NextSessionTime - serverTime;

		// Example: the label last showed 125 s and 124.4 s now remain, a difference of -0.6, so
		// the label stays. At 123.9 s the difference reaches -1.1, and the label shows the new
		// value.
		float wait = (float)(tempTime.TotalSeconds - m_timeGateTime.TotalSeconds);
		if (Mathf.Abs(wait) >= 1 && m_timeGateCooldownTimer != null)
		{
			m_timeGateTime = tempTime;
			m_timeGateCooldownTimer.text = EverUIUtils.FormatTime((float)m_timeGateTime.TotalSeconds);
		}
	}

	/// <summary>
	/// Shows or hides the time gate cooldown timer
	/// </summary>
	/// <param name="a_enabled">show or hide them</param>
	private void SetTimeGateTimerEnabled(bool a_enabled)
	{
		// Calls SetActive only when the state actually changes, because this runs every frame from
		// Update.
		if (m_timeGateTimerParent != null && m_timeGateTimerParent.gameObject.activeSelf != a_enabled)
		{
			m_timeGateTimerParent.gameObject.SetActive(a_enabled);
		}
	}

	/// <summary>
	/// Returns player's TimeGateInstance that they need to wait out for cooldown
	/// </summary>
	private TimeGateInstance GetCooldownTimeGateInstance()
	{
		// Considers only gates the player owns or has joined that are neither finished nor waiting
		// to complete. If any of them can spawn a gate now, it returns null at once, because no
		// cooldown needs showing. Otherwise it returns the gate whose local participant has the
		// earliest next session time, skipping gates that have no local participant.
		TimeGateInstance returnValue = null;
		if (TimeGateManager.Instance != null && TimeGateManager.Instance.TimeGateInstances != null && !TimeGateManager.Instance.TimeGateInstances.IsNullOrEmpty())
		{
			foreach (TimeGateInstance tgInstance in TimeGateManager.Instance.TimeGateInstances)
			{
				if (tgInstance.IsOwner || tgInstance.IsJoined)
				{
					if (tgInstance.IsFinished || tgInstance.IsWaitingToComplete)
					{
						continue;
					}
					if (tgInstance.CanSpawnTimeGate())
					{
						return null;
					}
					else if (tgInstance.LocalParticipant != null)
					{
						if (returnValue == null || tgInstance.LocalParticipant.NextSessionTime < returnValue.LocalParticipant.NextSessionTime)
						{
							returnValue = tgInstance;
						}
					}
				}
			}
		}
		return returnValue;
	}

	/// <summary>
	/// Helper method for showing timegate button
	/// </summary>
	void ToggleTimeGateButton(bool a_show)
	{
		UIUtils.SetActive(m_timeGatesButton, a_show);
	}

	/// <summary>
	/// Toggles if time gate elements are on
	/// </summary>
	public void ToggleTimeGateElements(bool a_startTimeGateFights)
	{
		// During a time gate fight, it hides the rotating menu, the feast hall, guild, settings,
		// shop and time gate buttons, and the sliding menu. Leaving the fight restores them, with
		// exceptions. The rotating menu and feast hall button stay off while their tutorial
		// behaviour exists and is disabled. The guild button returns only once the guilds tutorial
		// is complete.
		if (m_RotatingNavigationMenu != null)
		{
			TutorialUIObjectBehavior tub = m_RotatingNavigationMenu.GetComponent<TutorialUIObjectBehavior>();
			m_RotatingNavigationMenu.EnableRotatingMenu(!a_startTimeGateFights && !(tub != null && !tub.Enabled));
		}
		TutorialUIObjectBehavior tutorialObj = FeastHallButton.GetComponent<TutorialUIObjectBehavior>();
		UIUtils.SetActive(FeastHallButton, !a_startTimeGateFights && !(tutorialObj != null && !tutorialObj.Enabled));
		UIUtils.SetActive(m_guildButton, EverClickerTutorialManager.Instance.IsTutorialComplete(Game.GUILDS_TUTORIAL_ID) && !a_startTimeGateFights);

		UIUtils.SetActive(m_SlidingMenu, !a_startTimeGateFights);
		UIUtils.SetActive(m_settingsButton, !a_startTimeGateFights);
		UIUtils.SetActive(m_shopButton, !a_startTimeGateFights);

        if (m_potOfGoldIcon != null)
            m_potOfGoldIcon.HandleTimeGate(a_startTimeGateFights);

		ToggleTimeGateButton(!a_startTimeGateFights);
		
		if (a_startTimeGateFights)
		{
			CreateTimeGateCombatUI();
		}
		else
		{
			RemoveTimeGateTrackers();
		}
	}

	/// <summary>
	/// Disables party / boss count trackers, enables time gate timers
	/// and creates them if needed
	/// </summary>
	void CreateTimeGateCombatUI()
	{
		// The combat UI is created once and then reinitialized with Init for later fights. The
		// reference survives RemoveTimeGateTrackers, which only calls Remove on it.
		if (m_timeGateCombat == null)
		{
			m_timeGateCombat = TimeGateCombatUI.DisplayCombatUI(Game.instance.Combat.TimeGates.TimeGate);
		}
		else
		{
			m_timeGateCombat.Init(Game.instance.Combat.TimeGates.TimeGate);
		}
	}

	/// <summary>
	/// Disables timegate timers and enables boss / party count timers and creates them
	/// if needed
	/// </summary>
	void RemoveTimeGateTrackers()
	{
		if (m_timeGateCombat != null)
		{
			m_timeGateCombat.Remove();
		}
	}

	/// <summary>
	/// Called when a level is ready to display. Flip rotating menu to away from boss icon if necessary. Used to check if this is
	/// reconnect and the level is a boss level already (this happens when we are on a boss level and disconnect).
	/// OnLevelChange only happens first time around, not after we reconnect and are brought back to this boss level.
	/// </summary>
	public void OnLevelReady()
	{
		m_RotatingNavigationMenu.OnLevelReady();
	}

	/// <summary>
	/// Loads the menu template through the asset cacher and instantiates a copy under this screen.
	/// The copy does not keep its world position, so it uses the prefab's local layout.
	/// ShowCreateGuildScreen follows the same steps with the setup template.
	/// </summary>
	void ShowLocalGuildScreen()
	{
		GuildMenuUI uiObject = MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildMenuUI>(m_guildUITID, 1, AssetCacher.FlushMethod.Remove);
		if (uiObject != null)
		{
			GuildMenuUI newUI = GameObject.Instantiate(uiObject);
			if (newUI != null)
			{
				newUI.Initialize();
				newUI.transform.SetParent(transform, false);
			}
		}
	}

	void ShowCreateGuildScreen()
	{
		GuildSetupUI uiObject = MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildSetupUI>(m_guildSetupUITID, 1, AssetCacher.FlushMethod.Remove);
		if (uiObject != null)
		{
			GuildSetupUI newUI = GameObject.Instantiate(uiObject);
			if (newUI != null)
			{
				newUI.Init();
				newUI.transform.SetParent(transform, false);
			}
		}
	}

	/// <summary>
	/// Members open the guild menu directly. For anyone else, the guild is requested from the
	/// server, and the button stays non-interactable until OnReceivedGuild runs, which ignores
	/// repeat presses while the request is pending.
	/// </summary>
	public void OnGuildButton()
	{
		if (m_guildButton == null || !m_guildButton.interactable)
		{
			return;
		}

		if (GuildManager.GuildSystemDisabled)
		{
			EverGuildManager.Instance().DisplayError(GuildErrorCode.SystemDisabled);
			return;
		}

		if (EverGuildManager.Instance().LocalPlayerIsGuildMember)
		{
			ShowLocalGuildScreen();
		}
		else
		{
			m_guildButton.interactable = false;
			EverGuildManager.Instance().GetPlayerGuild(OnReceivedGuild);
		}
	}

    /// <summary>
    /// Shared by the guild-updated and guild-left events. When a local guild exists, its banner is
    /// loaded and applied by OnBannerImageLoaded. Otherwise the button gets the default texture
    /// back.
    /// </summary>
    void OnGuildUpdated()
    {
        if (EverGuildManager.Instance().LocalGuildInfo != null)
        {
            EverGuildManager.Instance().LoadBannerImage(EverGuildManager.Instance().LocalGuildInfo.BannerImageUrl, OnBannerImageLoaded);
        }
        else if (m_guildButtonImage != null)
        {
            m_guildButtonImage.texture = m_defaultGuildButtonTexture;
        }
    }

    void OnBannerImageLoaded(Texture2D a_texture)
    {
        if (a_texture != null && m_guildButtonImage != null)
        {
            m_guildButtonImage.texture = a_texture;
        }
    }

	/// <summary>
	/// Re-enables the button before anything else, so every outcome, including an error, leaves it
	/// usable. None and CallerNotInAnyGuild both continue to the membership check. Any other code
	/// stops the flow only when DisplayError reports that it handled the error.
	/// </summary>
	void OnReceivedGuild(GuildErrorCode a_error, GuildInfo a_info)
	{
		m_guildButton.interactable = true;
		switch (a_error)
		{
			case GuildErrorCode.None:
				break;
			case GuildErrorCode.CallerNotInAnyGuild:
				break;
			default:
				if (EverGuildManager.Instance().DisplayError(a_error))
					return;
				break;
		}

		if (EverGuildManager.Instance().LocalPlayerIsGuildMember)
		{
			ShowLocalGuildScreen();
		}
		else
		{
			ShowCreateGuildScreen();
		}
	}

	/// <summary>
	/// Together with the flag below, limits feast hall transitions. Presses within one second of
	/// the last accepted one are dropped. The flag blocks further presses until the feast hall
	/// transition event reaches OnFeastHallTransition.
	/// </summary>
	DateTime m_timeLastTransitionToFeastHall = DateTime.MinValue;
	bool m_transitioningToFeastHall = false;
	/// <summary>
	/// method called when player clicks on feast hall button to move back to main menu
	/// </summary>
	void TransitionToFeastHall()
	{
		if (!ValidGameState())
		{
			return;
		}

        EverClickerPopupSequenceContainer tutorialContainer = EverClickerTutorialManager.Instance.FindActiveSequence(ClickerTutorialEvents.TUTORIAL_EVENT_ON_COMPLETE_LEVEL, FEAST_HALL_BUTTON_HIGHLIGHT_TUTORIAL);
		//Randomly this can go through anyways... log it so that we can try and track down the cause.
		if ((!Game.instance.StateMachine.IsInState(Game.Keys.RUNNING))
        && tutorialContainer == null)
		{
			Logger.LogStatus(SUBSYSTEM, "OnFeastHallTransition - we are not running denying transition to feast hall");
			return;
		}

		// The initial MinValue makes the first difference huge, so the first press always passes.
		// Example: after a transition accepted at 12.0 s, a press at 12.6 s is dropped because 0.6
		// is less than 1.
		DateTime currentTime = DateTime.UtcNow;
		//make sure the user didn't spam the transition.
		if ((currentTime - m_timeLastTransitionToFeastHall).TotalSeconds < 1) return;
		//check for double click
		if (m_transitioningToFeastHall)
		{
			Logger.LogStatus(SUBSYSTEM, "OnFeastHallTransition button clicked while transitioning, ignoring");
			return;
		}

		m_timeLastTransitionToFeastHall = currentTime;
		m_transitioningToFeastHall = true;
		if (m_abilityInventoryView != null)
		{
			m_abilityInventoryView.CancelGridViewEdit();
		}

        StopBoostNotification();
        // Pending edits and boost effects are stopped before the loading screen appears. The
        // loading screen is given the transition-complete event to wait for. Only then are the
        // transition event sent and the asset cache and unused resources released.
        LoadingScreen.CreateLoadingScreen(null, ClickerEvents.EVENT_ON_TRANSITION_COMPLETE, MonoSingleton<GameClient>.Instance.ClientEventManager);

		// Inform that we are heading back to the feast hall by cleaning up the boss and restoring what monsters to fight.
		EventParticipant participant = new EventParticipant();
		MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, participant);
		// Since we will return to the feast hall kill off the about to be unloaded assets.
		MonoSingleton<AssetCacher>.Instance.ClearCache();
		// Yes, clear off the ash heap, sweep it now!
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Reset and initialize necessary UI components
	/// </summary>
	/// <param name="a_participant"></param>
	/// <param name="a_event"></param>
	public void OnQuestUnloaded(EventParticipant a_participant, ClickerEvents a_event)
	{
		// Sends the same feast hall transition event that this screen listens for to clear its
		// transition flag. It also re-enables the settings button that OnTransitionStarted
		// disabled.
		EventParticipant participant = new EventParticipant();
		MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, participant);
		if (m_settingsButton != null)
		{
			m_settingsButton.interactable = true;
		}
	}


	public void ResetSpirits()
	{
		m_spiritInventoryView.ResetSpirits();
	}

	/// <summary>
	/// Wrapper for disabling/enabling buttons that are involved in transitioning UI up/down
	/// </summary>
	/// <param name="a_bool">turn off</param>
	public void ShowGameTransitionButtons(bool a_bool)
	{
		// Each button's interactable value is written only when it differs from the requested one.
		if (FeastHallButton != null && FeastHallButton.interactable != a_bool)
		{
			FeastHallButton.interactable = a_bool;
		}

		if (m_timeGatesButton != null && m_timeGatesButton.interactable != a_bool)
		{
			m_timeGatesButton.interactable = a_bool;
		}

		if (m_guildButton != null && m_guildButton.interactable != a_bool)
		{
			m_guildButton.interactable = a_bool;
		}
	}

	/// <summary>
	/// Animate UI away for specific events.
	/// </summary>
	public void PlayHideHudAnimation()
	{
		// The buttons and the sliding menu are hidden even when no animator is set. The
		// missing-animator path only skips the Close trigger.
		FeastHallButton.gameObject.SetActive(false);
        m_guildButton.gameObject.SetActive(false);
		m_SlidingMenu.gameObject.SetActive(false);
		m_settingsButton.gameObject.SetActive(false);
		if (m_animator == null)
		{
			Logger.LogError(SUBSYSTEM, "No Animator found on - " + gameObject);
			return;
		}
		m_animator.SetTrigger("Close");
	}

	FriendsDisplay m_friendsDisplay;

	/// <summary>
	/// A system button hook for opening our facebook social panel.
	/// </summary>
	public void OpenSocial()
	{
		if (!ValidGameState())
		{
			return;
		}

		// The display is kept until its close callback sets the field back to null, and
		// IsSocialOpen reports exactly that field.
		m_friendsDisplay = FriendsDisplay.DisplayFriends(FriendsDisplayClosed);
	}

	private void FriendsDisplayClosed()
	{
		m_friendsDisplay = null;
	}

	/// <summary>
	/// Closes through the display's own close-button path. EndSocial instead destroys it without
	/// posting a message. Neither method clears m_friendsDisplay itself.
	/// </summary>
	public void CloseSocial()
	{
		if(m_friendsDisplay != null)
		{
			m_friendsDisplay.OnClickCloseButton();
		}
	}

	/// <summary>
	/// End the social display openough to wrap up any silly communications.
	/// </summary>
	public void EndSocial()
	{
		if(m_friendsDisplay != null)
		{
			m_friendsDisplay.DestroyNoPostMessage();
		}
	}

	/// <summary>
	/// Plays full screen animation when toggled
	/// </summary>
	/// <param name="a_enabled">Value to represent as an animation state</param>
	public void SetFullScreen(bool a_enabled, bool a_animate)
	{
		if (m_animator != null)
		{
			m_animator.SetBool("Fullscreen", a_enabled);
            // Instant is set to the inverse of a_animate, so a call without animation raises the
            // Instant parameter alongside Fullscreen.
            m_animator.SetBool("Instant", !a_animate);
		}
	}

	void FocusScrollAreas()
	{
	}

	/// <summary>
	/// Returns false when there is no game or the game is reloading. Most button hooks here call it
	/// first and do nothing when it fails.
	/// </summary>
	public bool ValidGameState()
	{
		//If the user is restarting would return false since the user is resetting.
		if(Game.instance == null || Game.instance.StateMachine.IsInState(Game.Keys.RELOAD_GAME))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Non-null while a deferred level change is pending. OnLevelChange ignores new events until it
	/// is cleared, so during a burst of level changes only the first is applied.
	/// </summary>
	private Coroutine m_levelChangedCR;
	protected void OnLevelChange(EventParticipant a_participant, ClickerEvents a_event)
	{
        if (m_levelChangedCR != null)
        {
            return;
        }
		if(a_participant == null)
			return;

		LevelEventData data = a_participant.GetDataByType<LevelEventData>();
		if (data == null)
			return;

        // The menu steps one position per accepted event, however many levels were crossed; for
        // example, going from 4 to 7 calls Advance once. Equal levels do not move it.
        if (data.CurrentLevel > data.PreviousLevel)
        {
            m_RotatingNavigationMenu.Advance(false, false);
        }
        else if (data.CurrentLevel < data.PreviousLevel)
        {
            m_RotatingNavigationMenu.Decrease(false, false);
        }

		m_levelChangedCR = Runnable.Run(OnLevelChangeCR(a_participant), "OnLevelChangeCR");
	}

	IEnumerator OnLevelChangeCR(EventParticipant a_participant)
	{
		// Wait a frame so the caller has stored the handle before any path clears it.
		yield return null;
		LevelEventData data = a_participant.GetDataByType<LevelEventData>();
		if (data == null)
		{
			m_levelChangedCR = null;
			yield break;
		}
		if (m_RotatingNavigationMenu == null)
		{
			m_levelChangedCR = null;
			yield break;
		}

		// Waits for the menu's step animation to finish before setting it to the new level.
		while (m_RotatingNavigationMenu.IsAnimating)
		{
			yield return null;
		}

		LevelChange(data.CurrentLevel, data.DisplayBanner);
		m_levelChangedCR = null;
	}

	/// <summary>
	/// The banner shows only when requested and when the level differs from m_currentLevel, which
	/// only DisplayWorldBanner updates. Example: at level 5, LevelChange(6) shows it, and a second
	/// LevelChange(6) does not. With a_displayBanner false, m_currentLevel stays unchanged.
	/// </summary>
	public void LevelChange(long a_newlevel, bool a_displayBanner = true)
	{
		m_RotatingNavigationMenu.UpdateRotatingMenu(a_newlevel);

		if (a_displayBanner && m_currentLevel != a_newlevel)
		{
            DisplayWorldBanner(a_newlevel);
		}
	}

    public void DisplayWorldBanner(long a_newlevel)
    {
        if (m_worldBanner != null && Game.instance != null && Game.instance.Combat != null)
        {
            m_worldBanner.DisplayWorldBanner(a_newlevel, Game.instance.Combat.GetWorldName(a_newlevel), false);
        }
       
        // The level is stored even when the banner or combat is missing, so the next LevelChange
        // compares against it.
        m_currentLevel = a_newlevel;
    }

    /// <summary>
    /// Fills every localized text in the level-complete banner with display values. For a completed
    /// level 9, CurrentLevel gets 9's display value and NextLevel gets 10's. It then fires the
    /// given trigger on the banner's animator and finishes in the same frame.
    /// </summary>
    IEnumerator ShowPlayAndHide(GameObject a_obj, string a_triggerName, long a_completedLevel)
	{
		a_obj.SetActive(true);
		LocalizedText[] textFields = m_levelCompleteBanner.GetComponentsInChildren<LocalizedText>();
		foreach (LocalizedText field in textFields)
		{
			field.m_madLibs = new L10N.MadlibBlock();
			field.m_madLibs.AddArg("CurrentLevel", MonoSingleton<GameClient>.Instance.GetLevelDisplayValue(a_completedLevel));
			field.m_madLibs.AddArg("NextLevel", MonoSingleton<GameClient>.Instance.GetLevelDisplayValue(a_completedLevel + 1));
			field.RefreshText();
		}

		Animator banner = m_levelCompleteBanner.GetComponent<Animator>();

		if (banner != null)
		{
			banner.SetTrigger(a_triggerName);
			yield break;
		}
	}

	public void CloseLevelCompleteBanner()
	{
		//We want to Close our stuff in one of the cases that things didn't setup like they should.
		if(m_levelCompleteBanner == null)
		{
			return;
		}

		Animator banner = m_levelCompleteBanner.GetComponent<Animator>();
		// Close is sent only once the banner has left its START state, so closing a banner that
		// never played sends no trigger.
		if(!banner.GetCurrentAnimatorStateInfo(0).IsName("START"))
		{
			banner.SetTrigger("Close");
		}
	}

	/// <summary>
	/// The banner is skipped in the non-modal popup state, but the completion sound still plays.
	/// </summary>
	public void DisplayLevelCompleteBanner(long a_completedLevel)
	{
		if(m_levelCompleteBanner == null)
		{
			return;
		}

		//Removing this popup when going into the TG fight.
		if (!Game.instance.StateMachine.IsInState(Game.Keys.NON_MODAL_POPUP))
		{
			Runnable.Run(ShowPlayAndHide(m_levelCompleteBanner, "Play", a_completedLevel), "ShowPlayAndHide");
		}

		//Sound for the level banner
		Game.PlaySoundByName("Level_Complete", Game.GenericSoundBankID, null);
	}

	/// <summary>
	/// Set while the cooldown label shows the server-time placeholder, so
	/// UpdateTimeGateCoolDownTimer writes that text only once.
	/// </summary>
	bool m_timeGateTextIsWaitingForServerTimeUpdate = false;

	private void OnFeastHallTransition(EventParticipant a_participant, ClickerEvents a_event)
	{
		m_transitioningToFeastHall = false;
	}

	void OnHeroAwakened(EventParticipant a_participant, ClickerEvents a_event)
	{
		if (a_participant == null)
		{
			Logger.LogError(SUBSYSTEM, "OnHeroAwakened has null participant");
			return;
		}

		HeroAwakenEventData heroEventData = a_participant.GetDataByType<HeroAwakenEventData>();
		if (heroEventData == null || heroEventData.HeroData == null)
		{
			Logger.LogError(SUBSYSTEM, "OnHeroAwakened has invalid HeroData");
			return;
		}

		// don't show awakening for recycled heroes.
		if (!heroEventData.FirstLifetimeAwaken)
		{
			return;
		}

		// Shown only for a hero's first lifetime awakening, and only if the game accepts the
		// pause. The close callback sets the avatar, unpauses and frees the memory display, so
		// each successful pause is paired with one unpause.
		if (!Game.instance.HeroAwakenPause())
		{
			Logger.LogError(SUBSYSTEM, string.Format("OnHeroAwakened Unable to play because of current Game StateMachine[{0}] Hero[{1}] ", Game.instance.StateMachine.GetCurrentState(), heroEventData.HeroData));
			return;
		}
		

		Logger.LogStatus(SUBSYSTEM, string.Format("Attempting Hero Awaken Presentation for Hero[{0}] LifetimeAwakens[{1}]", heroEventData.HeroData, heroEventData.HeroData.HeroStats.HeroLifetimeAwakens));
		NewHeroAwakenedControl.DisplayHero(heroEventData.HeroData, () => OnHeroAwakenedClosed(heroEventData.HeroData));
	}

	void OnHeroAwakenedClosed(HeroInstance a_hero)
	{
		Game.instance.SetHeroAvatar(a_hero, false);
		Game.instance.HeroAwakenUnpause();
		MemoryDisplay.Free();
	}
	

	/// <summary>
	/// Flips the current mode. The Show methods call it only while in full screen, so there it
	/// always leaves full screen.
	/// </summary>
	public void OnFullScreenToggle()
	{
		//Check for this being created in a full screen state
		if(Game.instance != null)
		{			
			Game.instance.ToggleFullScreen();
		}
	}

	public void OnFullScreenSwipeDown()
	{
		if(Game.instance != null)
		{
			Game.instance.SetFullScreen(true, true);
		}
	}
	
	public void OnFullScreenSwipeUp()
	{
		if(Game.instance != null)
		{
			Game.instance.SetFullScreen(false, true);
		}
	}
	
	void OnFullScreenAnimFinished(bool a_isFullScreen)
	{
		if (a_isFullScreen)
		{
			FocusScrollAreas();
		}
	}

	/// <summary>
    /// Open Homeworld Map
	/// </summary>
	public void OnHomeworldClicked()
	{
		//Check the validity of the game state and the combat state.
		if(!ValidGameState() || !Game.instance.StateMachine.IsInState(Game.Keys.RUNNING))
		{
			Logger.LogError(SUBSYSTEM, "Game not in a valid state to open homeworld map");
			return;
		}
        HomeworldMapUI.CreateHomeworldMapUI();
	}

	/// <summary>
	/// Helper that returns the state of the RotatingNavigationMenu
	/// </summary>
	public bool IsRotatingMenuInteractable()
	{
		if (m_RotatingNavigationMenu == null)
		{
			return false;
		}
		return m_RotatingNavigationMenu.IsInteractable;
	}

	public GameObject GetSuspendedPlayPopupPrefab()
	{
		return MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(SUSPENDED_PLAY_POPUP_TID, 1, AssetCacher.FlushMethod.Remove);
	}

    /// <summary>
    /// Shows the reconnection panel; does not create or wire up the event data because the server will be completing that request
    /// </summary>
    public bool ShowSuspendedPlayPopup()
    {
        // Reuses a popup already under this screen. Otherwise it instantiates the cached prefab
        // and initializes the new copy once. Show runs in both cases. Any failure along the way is
        // logged and returns false.
        SuspendedPlayPopupControl suspendedPlayPopupControl = null;
        suspendedPlayPopupControl = GetComponentInChildren<SuspendedPlayPopupControl>();

		if (suspendedPlayPopupControl == null)
		{
			GameObject popupPrefab = Instance.GetSuspendedPlayPopupPrefab();
			if (popupPrefab == null)
			{
				Platform.Logging.Logger.LogError("GameScreen", "SuspendedPlayPopupPrefab is null");
				return false;
			}

			GameObject popup = GameObject.Instantiate(popupPrefab);
			if (popup == null)
			{
				Platform.Logging.Logger.LogError("GameScreen", " unable to instance SuspendedPlayPopupPrefab");
				return false;
			}

			suspendedPlayPopupControl = popup.GetComponent<SuspendedPlayPopupControl>();
			if (suspendedPlayPopupControl == null)
			{
				Platform.Logging.Logger.LogError("GameScreen", "SuspendedPlayPopupPrefab does not contain a SuspendedPlayPopupControl script");
				return false;
			}
			suspendedPlayPopupControl.Initialize();
		}

        suspendedPlayPopupControl.Show();

        return true;
    }

    /// <summary>
    /// The quantity is checked before anything changes, and any running boost is cancelled before
    /// the new instance is made. If subtracting the item then fails, the new instance is dropped
    /// and no boost stays active. Only after a successful subtraction is the expiry handler
    /// attached and the boost activated.
    /// </summary>
    public bool ActivateBoost(BoostAsset a_boost)
    {
        int count = InventoryManager.GetQuantity(a_boost.TID);
        if (count <= 0)
        {
            Logger.LogStatus(SUBSYSTEM, "quantity of boost " + a_boost.TID + " is <= 0, with value" + count);
            return false;
        }

        if (ActiveBoostInstance != null)
        {
            ActiveBoostInstance.Cancel();
        }

        ActiveBoostInstance = new BoostInstance(a_boost);

        if (!InventoryManager.SubtractItem(a_boost.TID, 1, true, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Consume)))
        {
            Logger.LogStatus(SUBSYSTEM, "Boost " + a_boost.TID + " unable to subtract item with item count " + count);
            ActiveBoostInstance = null;
            return false;
        }        

        ActiveBoostInstance.OnBoostExpiredEvent += BoostExpiredHandler;
        ActiveBoostInstance.Activate();
        Game.instance.OnBoostUsed(a_boost);
        // Non-premium boosts can be given back. Random.value lies in 0..1, so a replace chance of
        // 0.2 refunds the boost on about one use in five. A chance of 0 never refunds.
        if(a_boost.ItemBaseType != ItemAsset.ItemType.BOOST_PREMIUM && UnityEngine.Random.value <= GlobalStats.BoostReplaceChance)
        {
            InventoryManager.AddItem(a_boost,1,true,new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Boost replaced" },true);
        }

        return true;
    }

    /// <summary>
    /// Hands the expiring instance to the inventory view before the property is cleared.
    /// </summary>
    protected void BoostExpiredHandler()
    {
        m_boostInventoryView.ProcessExpiredBoost(ActiveBoostInstance);
        ActiveBoostInstance = null;
    }

    void OnTransitionStarted()
    {
        //Cannot simply clear out the reference because pending screens will still reference objects in the warpped screen
        if ( MonoSingleton<GameClient>.Instance.ClientEventManager )
            MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_CLOSE_MODAL_POPUP);

        // Settings stays disabled for the length of a planet transition. It is re-enabled by
        // OnTransitionComplete or OnQuestUnloaded.
        if (m_settingsButton != null)
        {
            m_settingsButton.interactable = false;
        }
    }

    void OnTransitionComplete()
    {
        if (m_settingsButton != null)
        {
            m_settingsButton.interactable = true;
        }
    }

    /// <summary>
    /// Enabling the indicator also invokes its click handlers at once, so whatever is wired to the
    /// button runs each time the indicator is shown.
    /// </summary>
    public void EnableWeakSignalIndicator(bool a_val)
    {
        if (m_weakSignalIndicator != null)
        {
            m_weakSignalIndicator.gameObject.SetActive(a_val);
            if (a_val)
            {
                m_weakSignalIndicator.onClick.Invoke();
            }
        }
    }
}
