using Platform;
using Platform.Analytics;
using Platform.DynamicMonetization;
using Platform.Logging;
using Platform.Login.AuthV1;
using Platform.Mailbox;
using Platform.UI;
using Platform.Utility;
using Store;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Client = Platform.DynamicMonetization.Client;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Marketing manager handles all offers that can be presented to the user.
/// </summary>
public class MarketingManager : MonoSingleton<MarketingManager>, IMarketingManager
{
	/// <summary>
	/// Enum for the different ad request types.
	/// </summary>
	public enum AdRequestType
	{
		None,				//No ad is currently being requested
		OfferWall,			//The offer wall is being requested
		RewardedVideoAd,	//The rewarded video ad is being requested
		ClientRewardedVideoAd	//The rewarded video ad is being requested from a client to server request
	}

	public enum AdRequestResponse
	{
		Success,
		Error_Reachability,
		Error_Server,
		Error_API_Failure,
		Error_API_NonExistent,
		Error_Already_Processing_Ad,
		Error_NotConnected,
		Error_Showing_Ad
	}

	#region Constants

	public const float DMHI_POSTTRIGGEREVENT_TIMEOUT = 15.0f;

	/// <summary>
	/// Number of frame to skip before unmuting audio.
	/// </summary>
	public const int VIDEO_PLAY_SOUND_MUTE_FRAME_SKIP = 2;

	/// <summary>
	/// Runnable ID used when tapjoy ad view has finished.
	/// </summary>
	public const string AD_VIEW_FINISHED_RUNNABLE_ID = "HandleAdViewFinishedCR";

	/// <summary>
	/// The levelComplete AppsFlyer event name.
	/// </summary>
	public const string APPSFLYER_ONETIME_LEVELCOMPLETE = "levelComplete";

	/// <summary>
	/// The devourerDefeated AppsFlyer event name.
	/// </summary>
	public const string APPSFLYER_ONETIME_DEVOURERDEFEATED = "devourerDefeated";

	/// <summary>
	/// The timegateInvite AppsFlyer event name.
	/// </summary>
	public const string APPSFLYER_RECURRING_TIMEGATE_INVITE = "timegateInvite";

	/// <summary>
	/// The playTimer AppsFlyer event name.
	/// </summary>
	public const string APPSFLYER_RECURRING_PLAYTIMER = "playTimer";

	/// <summary>
	/// The purchase (for AppsFlyer) event name.
	/// </summary>
	public const string APPSFLYER_RECURRING_PURCHASE = "purchase";

	/// <summary>
	/// The upgrade purchase (for AppsFlyer) event name.
	/// </summary>
	public const string APPSFLYER_RECURRING_UPGRADEPURCHASE = "upgradePurchase";

	/// <summary>
	/// The spellCast (for AppsFlyer) event name.
	/// </summary>
	public const string APPSFLYER_RECURRING_SPELLCAST = "spellCast";

	/// <summary>
	/// The watchedVideoAd (for AppsFlyer) event name.
	/// </summary>
	public const string APPSFLYER_WATCHED_VIDEO_AD = "watchedVideoAd";


	/// <summary>
	/// The WelcomeBack event name.
	/// </summary>
	public const string TAPJOY_WELCOME_BACK_EVENT = "WelcomeBack";

	/// <summary>
	/// The Critter event name.
	/// </summary>
	public const string TAPJOY_PRIZE_CRITTER_EVENT = "Critter";

	/// <summary>
	/// The Critter Plus event name.
	/// </summary>
	public const string TAPJOY_PRIZE_CRITTER_PLUS_EVENT = "CritterPlus";

	/// <summary>
	/// The FreeGems eventname
	/// </summary>
	public const string TAPJOY_FREE_GEMS_EVENT = "FreeGems";

	/// <summary>
	/// The event key for Login.
	/// </summary>
	public const string DMHI_LOGIN = "Login";

	/// <summary>
	/// The event key for HeroAwakened.
	/// </summary>
	public const string DMHI_HERO_AWAKENED = "HeroAwakened";

	/// <summary>
	/// The event key for LevelReached.
	/// </summary>
	public const string DMHI_LEVEL_REACHED = "LevelReached";

	/// <summary>
	/// The event key for BossVictory.
	/// </summary>
	public const string DMHI_BOSS_VICTORY = "BossVictory";

	/// <summary>
	/// The event key for BossVictory.
	/// </summary>
	public const string DMHI_BOSS_VICTORY_GLOBAL = "BossVictoryGlobal";

	/// <summary>
	/// The event key for BossDefeat.
	/// </summary>
	public const string DMHI_BOSS_DEFEAT = "BossDefeat";

	/// <summary>
	/// The event key for BossDefeat.
	/// </summary>
	public const string DMHI_BOSS_DEFEAT_GLOBAL = "BossDefeatGlobal";

	/// <summary>
	/// The event key for FeastHallVisit.
	/// </summary>
	public const string DMHI_FEAST_HALL_VISIT = "FeastHallVisit";

	/// <summary>
	/// The event key for FeastHallUpgrade.
	/// </summary>
	public const string DMHI_FEAST_HALL_UPGRADE = "FeastHallUpgrade";

	/// <summary>
	/// The event key for QuestAttempt.
	/// </summary>
	public const string DMHI_QUEST_ATTEMPT = "QuestAttempt";

	/// <summary>
	/// The event key for QuestFail.
	/// </summary>
	public const string DMHI_QUEST_FAIL = "QuestFail";

	/// <summary>
	/// The event key for RelicUpgrade.
	/// </summary>
	public const string DMHI_RELIC_UPGRADE = "RelicUpgrade";

	/// <summary>
	/// The event key for TimeDevourerVictory.
	/// </summary>
	public const string DMHI_TIME_DEV_VICTORY = "TimeDevourerVictory";

	/// <summary>
	/// The event key for TimeDevourerDefeat.
	/// </summary>
	public const string DMHI_TIME_DEV_DEFEAT = "TimeDevourerDefeat";

	/// <summary>
	/// The event key for TimeDevourerEarlyVictory.
	/// </summary>
	public const string DMHI_TIME_DEV_EARLY_VICTORY = "TimeDevourerEarlyVictory";

	/// <summary>
	/// The event key for TimeDevourerEarlyDefeat.
	/// </summary>
	public const string DMHI_TIME_DEV_EARLY_DEFEAT = "TimeDevourerEarlyDefeat";
		
	/// <summary>
	/// The event key for ReturnedToGame.
	/// </summary>
	public const string DMHI_LIFETIME_RESUME_GAME = "ReturnedToGame";

	/// <summary>
	/// The event key to post when the player runs out of boost time
	/// </summary>
	public const string DMHI_BOOST_EMPTY = "BoostEmpty";

	/// <summary>
	/// The event key to post when the player updates their permanent cauldron multiplier
	/// </summary>
	public const string DMHI_PERM_UPDATE_STATUS = "PermanentUpgradeStatus";


    /// <summary>
    /// How long in seconds to wait before updating the playiq-provided catalog
    /// </summary>
    private const int CATALOG_REUPDATE_TIME = 60;
		
	/// <summary>
	/// Subsystem used for Marketing Manager logging.
	/// </summary>
	private const string SUBSYSTEM = "MKTG";

	/// <summary>
	/// The sound mute key.
	/// </summary>
	private const string SfxMuteKey = "EV_sfxMute";

	/// <summary>
	/// The music mute key.
	/// </summary>
	private const string MusicMuteKey = "EV_musicMute";

	#endregion


    #region Members

    /// <summary>
    /// Reports the result of every completed ad request.
    /// </summary>
    public System.Action<AdRequestType, AdRequestResponse> OnAdRequestComplete;

	/// <summary>
	/// Broadcasts that a purchase was finished, i.e. an in-app purchase or virtual purchase.
	/// </summary>
	public System.Action<Store.Purchasing.Response> OnPurchaseCallback;

	/// <summary>
	/// Report when a Tapjoy ad has completed.
	/// </summary>
	public System.Action OnTapjoyAdCompleted;

	/// <summary>
	/// Report when an ad has been closed.
	/// </summary>
	public System.Action OnAdClosed;

	/// <summary>
	/// This is invoked when our marketing routine having finished with our offer
	/// </summary>
	public System.Action<bool> OnMarketingFinished;

	/// <summary>
	/// The current ad request.
	/// </summary>
	private AdRequestType m_currentAdRequest = AdRequestType.None;

	/// <summary>
	/// The current event type that specifies a client side dm request.
	/// </summary>
	private string m_currentEventType = null;

	/// <summary>
	/// Whether or not daily news is ready.
	/// </summary>
	private bool m_dailyNewsReady;

	/// <summary>
	/// Whether or not we are processing interstitials.
	/// </summary>
	private bool m_processingDMTriggers;

	/// <summary>
	/// Tells us how many PostTriggerEvents are pending response.
	/// </summary>
	private int m_numPendingDMTriggerResults;

	/// <summary>
	/// The last time that PlayIQ catalog was updated, measured in seconds since the epoch
	/// </summary>
	private double m_lastCatalogUpdateTime;

    #endregion

    #region AppsFlyer Settings

    /// <summary>
    /// Interval (in seconds) for sending a playTimer event.
    /// </summary>
    [SerializeField, Header("AppsFlyer Settings"), Tooltip("Interval (in seconds) for sending a playTimer event.")]
    private float m_appsFlyerPlayTimerInterval = 300;

    #endregion

    #region Interstitial Settings

    [SerializeField, Header("Interstitial Settings"), Tooltip("Message displayed when an interstitial purchase has failed.")]
	private LocalizationText m_messagePurchaseFailed = new LocalizationText();

	[SerializeField, Tooltip("Message displayed when an interstitial purchase is pending.")]
	private LocalizationText m_messagePurchasePending = new LocalizationText();

	[SerializeField, Tooltip("Message displayed when an interstitial purchase is successful.")]
	private LocalizationText m_messagePurchaseSuccess = new LocalizationText();

	#endregion

	#region Tapjoy Settings

	[SerializeField, Header("Tapjoy Settings"), Tooltip("Message displayed when we fail to connect to TapJoy")]
	private LocalizationText m_tapJoyConnectionFailed = new LocalizationText();

	[SerializeField, Tooltip("Message displayed when we fail to get content for TapJoy")]
	private LocalizationText m_tapJoyContentFailed = new LocalizationText();

	#endregion

	/// <summary>
	/// When is the tapjoy ad start at?
	/// </summary>
	private DateTime m_tapjoyStart;

	/// <summary>
	/// When did the tapjoy ad finish?
	/// </summary>
	private DateTime m_tapjoyFinished;

	/// <summary>
	/// Has the app lost focus while a tapjoy ad is running.
	/// </summary>
	private bool m_tapjoyLostFocus;

	/// <summary>
	/// A list of DM events to post on session start.
	/// </summary>
	private List<string> m_dmTriggerEvents = new List<string>();

	/// <summary>
	/// A list of interstitial offers for the player to accept.
	/// </summary>
	private List<string> m_interstitialOffers = new List<string>();

	/// <summary>
	/// The CID token.
	/// </summary>
	private string m_cid = string.Empty;

	/// <summary>
	/// If > 0, interstitials are currently disabled.
	/// </summary>
	private int m_interstitialsDisableCount;

	#region Properties

	/// <summary>
	/// Whether a video ad is currently being watched.
	/// </summary>
	public bool WatchingVideo { get; set; }

	/// <summary>
	/// Caches sound and music values, saves to playerprefs.
	/// </summary>
	private void CacheSoundAndMusicValues ()
	{
		CachedSoundMuted = MonoSingleton<AudioManager>.Instance.MuteSound;
		CachedMusicMuted = MonoSingleton<AudioManager>.Instance.MuteMusic;

		// Save to disk
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Restores saved values.
	/// </summary>
	private void RestoreCachedSoundAndMusicValues ()
	{
		// The mute flags can only be toggled, so each one is flipped when it differs from the
		// cached value; a missing key leaves that setting unchanged.
		if (CachedSoundMuted.HasValue && CachedSoundMuted != MonoSingleton<AudioManager>.Instance.MuteSound) {
			MonoSingleton<AudioManager>.Instance.MuteSound = !MonoSingleton<AudioManager>.Instance.MuteSound;
		}

		if (CachedMusicMuted.HasValue && CachedMusicMuted != MonoSingleton<AudioManager>.Instance.MuteMusic) {
			MonoSingleton<AudioManager>.Instance.MuteMusic = !MonoSingleton<AudioManager>.Instance.MuteMusic;
		}

		// The keys are deleted after restoring, so a cache left from an ad that crashed is applied
		// only once, at the next Init.
		ResetCachedSoundAndMusicValues ();
	}

	/// <summary>
	/// Resets the cached sound and music values.
	/// </summary>
	private void ResetCachedSoundAndMusicValues ()
	{
		PlayerPrefs.DeleteKey (SfxMuteKey);
		PlayerPrefs.DeleteKey (MusicMuteKey);
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Gets or sets the cached sound muted value.
	/// </summary>
	/// <value><c>true</c> if sound is muted; otherwise, <c>false</c>.</value>
	Boolean? CachedSoundMuted {
		// A missing key means nothing is cached, which is why this returns null and not false.
		get {
			if (PlayerPrefs.HasKey (SfxMuteKey) == false)
				return null;
			return (PlayerPrefs.GetInt (SfxMuteKey) != 0);
		}
		set {
			if (value == null) {
				PlayerPrefs.DeleteKey (SfxMuteKey);
				return;
			}

			bool muted = (bool)value;
			PlayerPrefs.SetInt (SfxMuteKey, (muted ? 1 : 0));
		}
	}

	/// <summary>
	/// Gets a value indicating whether the cached music muted.
	/// </summary>
	/// <value><c>true</c> if chached music muted; otherwise, <c>false</c>.</value>
	static Boolean? CachedMusicMuted {
		get {
			if (PlayerPrefs.HasKey (MusicMuteKey) == false)
				return null;
			return (PlayerPrefs.GetInt (MusicMuteKey) != 0);
		}
		set {
			if (value == null) {
				PlayerPrefs.DeleteKey (MusicMuteKey);
				return;
			}

			bool muted = (bool)value;
			PlayerPrefs.SetInt (MusicMuteKey, (muted ? 1 : 0));
		}
	}

    /// <summary>
    /// Gets the interval (in seconds) for sending a playTimer event.
    /// </summary>
    protected float AppsFlyerPlayTimerInterval
    {
        get { return m_appsFlyerPlayTimerInterval; }
    }

    /// <summary>
    /// Gets the message displayed when an interstitial purchase has failed.
    /// </summary>
    public LocalizationText MessagePurchaseFailed
	{
		get { return m_messagePurchaseFailed; }
	}

	/// <summary>
	/// Gets the message displayed when an interstitial purchase is pending.
	/// </summary>
	public LocalizationText MessagePurchasePending
	{
		get { return m_messagePurchasePending; }
	}

	/// <summary>
	/// Gets the message displayed when an interstitial purchase is successful.
	/// </summary>
	public LocalizationText MessagePurchaseSuccess
	{
		get { return m_messagePurchaseSuccess; }
	}

	/// <summary>
	/// Gets the message displayed when we fail to connect to a Tapjoy offer.
	/// </summary>
	public LocalizationText TapJoyConnectionFailed
	{
		get { return m_tapJoyConnectionFailed; }
	}

	/// <summary>
	/// Gets the message displayed when we fail to get content from a Tapjoy offer.
	/// </summary>
	public LocalizationText TapJoyContentFailed
	{
		get { return m_tapJoyContentFailed; }
	}

	/// <summary>
	/// Gets a value indicating whether or not the marketing manager can process DM events.
	/// </summary>
	public bool CanProcessDMEvents
	{
		get { return !m_processingDMTriggers && m_dmTriggerEvents != null && m_dmTriggerEvents.Count > 0; }
	}

	/// <summary>
	/// Gets a value indicating whether or not the marketing manager has interstitial offers.
	/// </summary>
	public bool HasInterstitialOffers
	{
		get	{ return m_interstitialOffers != null && m_interstitialOffers.Count > 0; }
	}

	/// <summary>
	/// Gets a value indicating whether or not the marketing manager should play the offer immediately, or delay till after the current session.
	/// </summary>
	public bool PlayOfferImmediately
	{
		get;
		private set;
	}

	/// <summary>
	/// Cough csr test.
	/// </summary>
	public bool CSR_TestRecieveOffer
	{
		get;
		set;
	}

	/// <summary>
	/// If true, now is not a valid time to play any interstitials, do not play them!
	/// </summary>
	public bool AreInstitialsDisabled
	{
		get { return m_interstitialsDisableCount > 0; }
	}

	/// <summary>
	/// Is the marketing manager processing an ad request?
	/// </summary>
	public bool IsAdRunning
	{
		get { return m_currentAdRequest != AdRequestType.None; }
	}
	
	/// <summary>
	/// Tells the marketing manager to increment its disabled count
	/// </summary>
	public void IncrementInstitalsDisabledCount()
	{
		m_interstitialsDisableCount++;
		Logger.LogStatus( SUBSYSTEM, "Told to increment institials disabled count = " + m_interstitialsDisableCount);
	}
	
	/// <summary>
	/// Tells the marketing manager to decrement its disabled count
	/// </summary>
	public void DecrementInstitalsDisabledCount()
	{
		// Increments and decrements must pair; extra decrements are clamped to zero with a
		// warning, and the counter never goes negative.
		m_interstitialsDisableCount--;
		Logger.LogStatus( SUBSYSTEM, "Told to decrement institials disabled count = " + m_interstitialsDisableCount);
		
		if (m_interstitialsDisableCount < 0)
		{
			Logger.LogWarning( SUBSYSTEM, "Told to decrement institials disabled count however count was already 0");
			m_interstitialsDisableCount = 0;
		}
	}

    /// <summary>
    /// Returns how often (in terms of the number of celina decisions) we'd like to display an ad.
    /// </summary>
    public int GetAdInterval()
    {
        Platform.Utility.MonetizationData monetization = Platform.Utility.MonetizationData.GetFromCID(m_cid);
        if (monetization == null)
        {
            Platform.Logging.Logger.LogWarning(SUBSYSTEM, string.Format("Cannot GetAdInterval using CID[{0}]", m_cid));
            // -1 means no monetization data exists for the current CID.
            return -1;
        }

        return monetization.AdInterval;
    }

    #endregion

    #region MonoSingleton

    protected override bool DestroyGameObjectOnQuit
    {
        get { return true; }
    }

    #endregion

    #region Initialization

    protected static MarketingManager CreateSingleton()
	{
        // Only one instance may exist; a second creation returns null.
        if (HasInstance)
        {
            Logger.LogError(SUBSYSTEM, "Attempt to CreateFromPrefab when MarketingManager already exists");
            return null;
        }

        MarketingManager instance = AssetFactory.Instance().InstantiateComponent<MarketingManager>(CoreGameData.CORE_MANAGERS_TID);
        if (instance == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to create MarketingManager using AssetPath - " + CoreGameData.CORE_MANAGERS_TID);
            return null;
        }
        return instance;
    }

    /// <summary>
    /// Called by Unity to initialize our Monobehavior.
    /// </summary>
    private void Start ()
    {
		Store.Purchasing.PendingCallback += OnPurchaseFinished;

		InterstitialManager.OnStorePurchase += OnPurchaseFromInterstitial;
		InterstitialManager.Instance.OnAllInterstitialsClosed += OnAllInterstitialsClosed;
		InterstitialManager.Instance.OnOpenShopEvent += OnInterstitialShopOpen;

		// Setup locale change handler.
		Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
    }

	private void OnApplicationFocus (bool a_focus)
	{
		if (WatchingVideo) {
			// Focus loss counts only while an ad has started and not yet finished, which is when
			// start is at or after finish. With an ad from 10:00 that has not finished (finish
			// still 9:58 from the last ad), the flag is set.
			if (a_focus == false && m_tapjoyLostFocus == false && m_tapjoyStart >= m_tapjoyFinished) {
				m_tapjoyLostFocus = true;
			}
		}
	}

	void Update ()
	{
		if (WatchingVideo) {
			// This is a fallback when the view-finished event never arrives after the app lost
			// focus to the ad. The finish handler is started at most once, because it is tracked
			// by the runnable id.
			if (m_tapjoyLostFocus && m_tapjoyStart >= m_tapjoyFinished) {
				if (Runnable.TrackedCount (AD_VIEW_FINISHED_RUNNABLE_ID) == 0) {
					HandleAdViewFinished ();
				}
			}
		}
	}

    protected override void OnDestroy()
    {
		// InterstitialManager may already be destroyed at shutdown; the static purchase event
		// below needs no instance.
		if (InterstitialManager.HasInstance) {
			InterstitialManager.Instance.OnOpenShopEvent -= OnInterstitialShopOpen;
			InterstitialManager.Instance.OnAllInterstitialsClosed -= OnAllInterstitialsClosed;
		}

		InterstitialManager.OnStorePurchase -= OnPurchaseFromInterstitial;
		Store.Purchasing.PendingCallback -= OnPurchaseFinished;

		// Remove locale change handler.
		Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;

		// Unregister tapjoy ad delegates.
		if (KIClientMarketing.HasInstance) {
			UnregisterTapjoyAds();
		}			
        base.OnDestroy();
    }

	private void SendMarketingFinished(bool a_adWatched)
	{
		Logger.LogStatus (SUBSYSTEM, "SendMarketingFinished - AdWatched - " + a_adWatched);

		if (OnMarketingFinished != null) {
			OnMarketingFinished (a_adWatched);
		}
	}

    #endregion

    #region Static Interface

    /// <summary>
    /// Initializes the marketing systems (AppsFlyer, TapJoy, etc.)
    /// </summary>
    /// <param name="a_cid">The CID token.</param>
    /// <param name="a_checkDailyNews">Optional that skips daily news.</param>
    public void Init(string a_cid, bool a_checkDailyNews)
    {
		m_cid = a_cid;
		// Init clears queued offers and events, so anything posted before Init is dropped.
		m_interstitialOffers.Clear();
		m_dmTriggerEvents.Clear();

		Client.Instance().Initialize();
		RegisterAppsFlyer();
		SetupTapjoyAds();

		// Only relevant if client requests interstitials
		if ( a_checkDailyNews )
		{
			Logger.LogStatus("MarketingManager", "checking daily news");
			CheckDailyNewsFresh();
		}
		else
		{
			Logger.LogStatus("MarketingManager", "skipping daily news");
		}

		// This restores audio that an interrupted ad left muted in an earlier session, because the
		// cached values persist in PlayerPrefs.
		RestoreCachedSoundAndMusicValues();
    }

	/// <summary>
	/// Posts the requested event to the appropriate network.
	/// </summary>
	/// <param name="a_eventName">Case sensitive event name</param>
	public bool PostEvent(string a_eventName, params object[] a_args)
	{
		if (!KIClientMarketing.HasInstance) {
			Logger.LogWarning(SUBSYSTEM, string.Format("No KIClientMarketing instance: Cannot post {0} event", a_eventName));
			return false;
		}

		try
		{
			switch (a_eventName) {
				// AppsFlyer event(s).
				case APPSFLYER_ONETIME_LEVELCOMPLETE:
				case APPSFLYER_ONETIME_DEVOURERDEFEATED:
				case APPSFLYER_RECURRING_TIMEGATE_INVITE:
				case APPSFLYER_RECURRING_PLAYTIMER:
				case APPSFLYER_RECURRING_PURCHASE:
				case APPSFLYER_RECURRING_UPGRADEPURCHASE:
				case APPSFLYER_RECURRING_SPELLCAST:
				case APPSFLYER_WATCHED_VIDEO_AD:
					return PostAppsFlyerEvent(a_eventName, a_args);

				// DM event(s).
				case DMHI_LOGIN:
				case DMHI_HERO_AWAKENED:
				case DMHI_LEVEL_REACHED:
				case DMHI_BOSS_VICTORY:
				case DMHI_BOSS_VICTORY_GLOBAL:
				case DMHI_BOSS_DEFEAT:
				case DMHI_BOSS_DEFEAT_GLOBAL:
				case DMHI_FEAST_HALL_VISIT:
				case DMHI_FEAST_HALL_UPGRADE:
				case DMHI_QUEST_ATTEMPT:
				case DMHI_QUEST_FAIL:
				case DMHI_RELIC_UPGRADE:
				case DMHI_TIME_DEV_VICTORY:
				case DMHI_TIME_DEV_DEFEAT:
				case DMHI_TIME_DEV_EARLY_VICTORY:
				case DMHI_TIME_DEV_EARLY_DEFEAT:
				case DMHI_LIFETIME_RESUME_GAME:
				case DMHI_BOOST_EMPTY:
				case DMHI_PERM_UPDATE_STATUS:
					return PostDMEvent(a_eventName, a_args);

				default:
					Logger.LogError(SUBSYSTEM, string.Format("Attempt to post unknown {0} event", a_eventName));
					break;
			}
		}
		catch (Exception e)
		{
			Logger.LogError(SUBSYSTEM, string.Format("Failed to PostEvent: {0}", e));
		}
		return false;
	}

	/// <summary>
	/// Precaches the ads in the sdk.
	/// </summary>
	/// <param name="a_enabled">Whether or not the ads should be precached.</param>
	public void PrecacheAds(bool a_enabled)
	{
	}

	/// <summary>
	/// Sends a request to the TapJoy SDK to download and display its offer wall.
	/// </summary>
	/// <returns>True on success.</returns>
	public bool DisplayOfferWall()
	{
		return SubmitAdRequest(AdRequestType.OfferWall, null);
	}

	/// <summary>
	/// Sends a request to the TapJoy SDK to download and display its rewarded video ad.
	/// </summary>
	public void DisplayRewardedVideoAd()
	{
		SubmitAdRequest(AdRequestType.RewardedVideoAd, null);
	}

	/// <summary>
	/// Requests to download and play a Tapjoy ad based on the request type.
	/// </summary>
	/// <param name="a_type">The request type message from the server.</param>
	public void DisplayClientRewardedVideoAd(string a_type)
	{
		SubmitAdRequest(AdRequestType.ClientRewardedVideoAd, a_type);
	}

	/// <summary>
	/// Deletes daily news
	/// </summary>
	/// <returns> false if cid doesnt exist </returns>
	public bool ClearDailyNews( )
	{
		bool retVal = false;
		if (string.IsNullOrEmpty(m_cid) == false)
		{
			retVal = News.Delete(m_cid);

			CheckDailyNewsFresh();
		}
		return retVal;
	}

	/// <summary>
	/// Attempts to process all DM trigger events.
	/// </summary>
	/// <returns><c>True</c>if able to process events.</returns>
	public bool ProcessAllDMTriggers (bool a_playImmediately = true)
	{
		Logger.LogStatus(SUBSYSTEM, string.Format("ProcessAllDMTriggers - Events[{0}] CanProcess[{1}] PlayImmediately[{2}]", m_dmTriggerEvents.Count, CanProcessDMEvents, a_playImmediately));

		if (!CanProcessDMEvents) {
			// While a batch is in flight, a later call can only switch it to play immediately,
			// never back to deferred, and it reports true so callers treat the batch as accepted.
			if (m_processingDMTriggers)
			{
				// Switch display mode as necessary.
				if (a_playImmediately)
				{
					PlayOfferImmediately = a_playImmediately;
				}
			}
			return m_processingDMTriggers;
		}

		m_processingDMTriggers = true;
		PlayOfferImmediately = a_playImmediately;
		// The pending count must be set before any PostTriggerEvent call, because a callback that
		// returns synchronously decrements it straight away.
		m_numPendingDMTriggerResults = m_dmTriggerEvents.Count;

		foreach(string eventName in m_dmTriggerEvents)
		{
			int playerEventCount = EventCounts.GetCount( LoginIDs.CID, eventName);
			Logger.LogStatus(SUBSYSTEM, string.Format("PostTriggerEvent - Name[{0}] Count[{1}]", eventName, playerEventCount));

			Client.Instance().PostTriggerEvent(eventName, OnPostDMTriggerEvent);
		}
		// The queue is cleared after posting, so events added while results are pending wait for
		// the next ProcessAllDMTriggers call.
		m_dmTriggerEvents.Clear();

		StartCoroutine(CheckForDMTriggerEventTimeout());
		return true;
	}

	/// <summary>
	/// Attempts to display all interstitial offers
	/// </summary>
	/// <returns></returns>
	public bool PlayInterstitial()
	{
		Logger.LogStatus(SUBSYSTEM, string.Format("PlayInterstitial - Offers[{0}] CanPlay[{1}]", m_interstitialOffers.Count, HasInterstitialOffers));

		if (!HasInterstitialOffers)
			return false;

		// Only play interstitials when they are allowed
		if (m_interstitialsDisableCount == 0)
		{
			List<WebViewWrapper.WebViewData> webViewDataList = new List<WebViewWrapper.WebViewData>();

			foreach (string item in m_interstitialOffers)
			{
				WebViewWrapper.WebViewData currentOfferWebViewData = new WebViewWrapper.WebViewData ();
				currentOfferWebViewData.m_url = item;
				currentOfferWebViewData.AddDefaultPostData ();
				currentOfferWebViewData.AddURLSchemeData ("iap"); //Needed for new IAP approach to iOS inapp stuff
				currentOfferWebViewData.AddURLSchemeData ("shop"); //So we can catch shop urls and goto the shop actions

				webViewDataList.Add (currentOfferWebViewData);
			}
			// The offer list is cleared before display, so offers are consumed even if
			// DisplayInterstitials reports failure.
			m_interstitialOffers.Clear();
				
			bool success = InterstitialManager.Instance.DisplayInterstitials(webViewDataList, true);
			if (success && Game.instance != null)
				Game.instance.StateMachine.Post (Game.Events.MODAL_POPUP, null, true);
			return success;
		}
		else
		{
			Logger.LogStatus("MarketingManager", "Interstitals currently disabled");
		}

		// Disabled interstitials count as handled: the offers are kept for a later call, and the
		// caller does not report failure.
		return true;
	}

	IEnumerator CSR_TestOfferCoroutine()
	{
		yield return new WaitForSeconds(5.0f);
		SendMarketingFinished(true);
	}

	/// <summary>
	/// Posts the promo event.
	/// </summary>
	/// <param name="a_trigger">Trigger.</param>
	public void PostPromoEvent (ClientConstants.StarLevelCrownCodeTrigger a_trigger)
	{
		if (a_trigger == null)
			return;
		
		Logger.LogStatus(SUBSYSTEM, string.Format("PostPromoEvent - StarCount[{0}] Level[{1}] Event[{2}]", a_trigger.StarCount, a_trigger.Level, a_trigger.Event));
		// The trigger is captured so the callback can check and record which crown code this
		// result belongs to.
		Client.Instance().PostPromoEvent(a_trigger.Event, (bool s, PromoCode p) => { OnPostPromoEvent(s, p, a_trigger); });
	}

	/// <summary>
	/// Posts the promo event.
	/// </summary>
	/// <param name="a_trigger">Trigger.</param>
	public void PostPromoEvent (ClientConstants.LastHitCrownCodeTrigger a_trigger)
	{
		if (a_trigger == null)
			return;
		
		Logger.LogStatus(SUBSYSTEM, string.Format("PostPromoEvent - Event[{0}]", a_trigger.Event));
		Client.Instance().PostPromoEvent(a_trigger.Event, (bool s, PromoCode p) => { OnPostPromoEvent(s, p, a_trigger); });
	}

	/// <summary>
	/// Raises the ad server ping event.
	/// </summary>
	/// <param name="a_ping">Ping.</param>
	/// <param name="a_status">Status.</param>
	private void OnAdServerPing(PingService a_ping, ReachabilityStatus a_status)
	{	// No need to record the response
		AdRequestResponse response;
		switch (a_status)
		{
			case ReachabilityStatus.No_Connection:
			case ReachabilityStatus.WiFi_Limited:
			case ReachabilityStatus.Mobile_Limited:

				response = AdRequestResponse.Error_Reachability;
				break;

			case ReachabilityStatus.WiFi_Full:
			default:

				// Full or unknown reachability still depends on the ping succeeding before Tapjoy
				// is touched.
				if (!a_ping.IsSuccessful)
				{
					response = AdRequestResponse.Error_Server;
				}
				else
				{
					response = ProcessAdRequest();
				}
				break;
		}
		// Only failures are reported here; on success ProcessAdRequestCR owns the request and
		// clears it when the ad call returns.
		if (response != AdRequestResponse.Success)
		{
			// m_currentAdRequest is reported before it is reset, so listeners receive the type
			// that actually failed.
			SendAdRequestComplete(m_currentAdRequest, response);
			m_currentAdRequest = AdRequestType.None;
			m_currentEventType = null;
		}
	}

	/// <summary>
	/// Performs processing when a Tapjoy ad has completed.
	/// </summary>
	private void HandleAdViewFinished ()
	{
		Logger.LogStatus(SUBSYSTEM, "HandleAdViewFinished");
		// This checks the same tracked id that Update checks, so the Tapjoy event and the focus
		// fallback cannot both start the coroutine.
		if (Runnable.TrackedCount(AD_VIEW_FINISHED_RUNNABLE_ID) == 0)
		{
			Runnable.Run(HandleAdViewFinishedCR(), AD_VIEW_FINISHED_RUNNABLE_ID);
		}
	}

	/// <summary>
	/// Performs processing for when a TapJoy ad view is finished.
	/// </summary>
	private IEnumerator HandleAdViewFinishedCR ()
	{
		Logger.LogStatus(SUBSYSTEM, AD_VIEW_FINISHED_RUNNABLE_ID);
		// Audio is forced muted for VIDEO_PLAY_SOUND_MUTE_FRAME_SKIP frames (2) before the cached
		// values come back, so sound does not play during the frames the ad view takes to close.
		MonoSingleton<AudioManager>.Instance.MuteSound = true;
		MonoSingleton<AudioManager>.Instance.MuteMusic = true;
	
		for (int i = 0; i < VIDEO_PLAY_SOUND_MUTE_FRAME_SKIP; ++i)
		{
			yield return null;
		}

		Logger.LogStatus(SUBSYSTEM, "restoring audio");
		RestoreCachedSoundAndMusicValues();
		// Volume is set to zero first, so the fade always starts from silence and rises to full
		// volume.
		Game.instance.PLController.PlaylistVolume = 0.0f;
		Game.instance.PLController.FadeToVolume(1.0f, MonoSingleton<GameClient>.Instance.ClientConstants.WorldVolumeFadeInTime, FadeComplete);

		if (OnAdClosed != null)
		{
			OnAdClosed();
		}
		// WatchingVideo is cleared last, so Update cannot start this handler again while it is
		// running.
		WatchingVideo = false;
	}

	void FadeComplete()
	{
		Logger.LogStatus( SUBSYSTEM, "Audio volume restored");
	}


	void OnAllInterstitialsClosed () {

        Logger.LogStatus(SUBSYSTEM, "OnAllInterstitialsClosed");
        CheckDailyNewsViewed();

		SendMarketingFinished (true);

		if (Game.instance != null) 
		{
			// Closing the modal returns the game from the modal popup state posted when
			// interstitials were displayed.
			Game.instance.ModalPopupClosed (false);
		}
	}

	void OnInterstitialShopOpen(string a_sku)
	{
		if (GameScreen.Instance != null)
		{
			GameScreen.Instance.ShowStore(a_sku);
		}
		else if (FeastHallScreen.Instance != null)
		{
			FeastHallScreen.Instance.ShowStore(a_sku);
		}
	}

	/// <summary>
	/// Raises the post DM trigger event event.
	/// </summary>
	/// <param name="a_success">If set to <c>true</c> a_success.</param>
	/// <param name="a_offer">A offer.</param>
	void OnPostDMTriggerEvent (bool a_success, Offer a_offer)
	{
		if (a_success && a_offer != null) {
			AddInterstitialOffer(a_offer.URL);
		}

		// If this is the last result returned, finish processing events.
		if (--m_numPendingDMTriggerResults == 0) {
			FinishPostingDMTriggerEvents();
		}
	}

	/// <summary>
	/// Raises the post promo event event.
	/// </summary>
	/// <param name="a_success">If set to <c>true</c> a_success.</param>
	/// <param name="a_promo">A promo.</param>
	/// <param name="a_trigger">A trigger.</param>
	void OnPostPromoEvent (bool a_success, PromoCode a_promo, ClientConstants.CrownCodeTriggerBase a_trigger)
	{
		if (a_success && a_trigger != null) {
			// If we've already recieved this promo code, ignore it
			if (PersistedSingleton<UserSettings>.Instance ().CrownCodeReceived (a_trigger)) {
				return;
			}

			if (a_promo != null) {
				KIWrapUser user = UnityEngine.Social.localUser as KIWrapUser;

				Message message = new Message ();
				// This assumes the local user is a KIWrapUser; any other type makes user null and
				// throws here.
				message.Sender = user.playerHandle.id;
				message.Subject = a_trigger.MessageSubject.Text;
				message.Body = a_trigger.MessageText.Text + " " + a_promo.Code;
				message.Key = System.Guid.NewGuid ().ToString ();
				message.Unread = true;
				message.Category = "ec_offline";

				EverMailFactory.EverOfflineMailMessage offlineMessage = new EverMailFactory.EverOfflineMailMessage (message);

				EverMailboxManager.Instance.AddOfflineMessage (offlineMessage);
                Analytics.Instance().LogEvent("XPROMO_RECEIVED", a_trigger.ID, a_trigger.Event);
			}

			// The trigger is marked received even when the promo is null, so a success without a
			// code is not asked for again.
			PersistedSingleton<UserSettings>.Instance ().MarkCrownCodeReceived (a_trigger);
		}
	}

    /// <summary>
    ///   DM Interstitial Store hook for purchase finish
    /// </summary>
    /// <param name="a_response"></param>

	public void OnPurchaseFromInterstitialFinished( Store.Purchasing.Response a_response ) 
	{
		if( !ValidResponse( a_response ) )
		{
			return;
		}

		// The purchase callback runs once and is then cleared, so each registration handles a
		// single purchase.
		if ( Platform.Utility.MonoSingleton<MarketingManager>.Instance.OnPurchaseCallback != null ) 
		{
			Platform.Utility.MonoSingleton<MarketingManager>.Instance.OnPurchaseCallback( a_response );
			Platform.Utility.MonoSingleton<MarketingManager>.Instance.OnPurchaseCallback = null;
		}

		ProcessPurchaseResponce( a_response );
	}


	void ProcessPurchaseResponce( Store.Purchasing.Response a_response )
	{
		//No item for some reason
		if ( a_response.Item == null )
		{
			return;
		}

		// String tag identifying whether a premium package or premium booster pack was purchased.
		string upgradeTag = StoreScreen.GetAppsFlyerUpgradeTag( a_response.Item );

		// Post to AppsFlyer if it's an in-app premium upgrade.
		if ( string.IsNullOrEmpty ( upgradeTag ) == false ) {
			PostEvent (APPSFLYER_RECURRING_UPGRADEPURCHASE);
		}

		// Virtual-currency purchases stop after the upgrade event; only real-money purchases are
		// reported as purchases and mark the user as paying.
		if( a_response.Item.currency != Accounting.Currency.TenderType.Real )
		{
			return;
		}

		// Post to AppsFlyer for a real-world purchase. In other words, it cost real money!
		PostEvent (APPSFLYER_RECURRING_PURCHASE, a_response.Item.cost, a_response.Item.currencyType);
	
		AppsFlyerMarketing appsFlyer = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<AppsFlyerMarketing>();
		if (appsFlyer != null)
		{
			appsFlyer.PostPurchaseEvent(a_response.Item.currencyType, a_response.Item.cost, 1, "Undefined", "Unknown");
		}

		// Mark the user as a paying user so that ads are no longer shown.
		Platform.Utility.MonetizationData monetization = Platform.Utility.MonetizationData.GetFromCID(m_cid) ?? new Platform.Utility.MonetizationData();
		monetization.PaidUser = true;
		monetization.ShowAds = false;
		monetization.SaveToStorage(m_cid);
	}

    private bool ValidResponse( Store.Purchasing.Response a_response )
	{
		if( a_response.State != Purchasing.State.Completed )
			return false;
		
		if( a_response.ResponseCode != 0 )
			return false;
		
		return true;
	}
		
		
	public void OnPurchaseFinished( Store.Purchasing.Response a_response )
	{
		StoreScreen.OnPurchaseFinished( a_response );

		// Here the one-shot callback runs for every response, including failed or pending ones,
		// before validation; the interstitial path above only calls it for valid purchases.
		if ( MonoSingleton<MarketingManager>.Instance.OnPurchaseCallback != null ) 
		{
			MonoSingleton<MarketingManager>.Instance.OnPurchaseCallback (a_response);
			MonoSingleton<MarketingManager>.Instance.OnPurchaseCallback = null;
		}
		
		if( !ValidResponse( a_response ) )
		{
			return;
		}
		
		ProcessPurchaseResponce( a_response );
	}

	/// <summary>
	/// Raises the purchase from interstitial event.
	/// </summary>
	/// <param name="a_response">A response.</param>
	void OnPurchaseFromInterstitial (Store.Purchasing.Response a_response, Action OnNotificationComplete)
	{
		LocalizationText message = MessagePurchasePending;
		// The response is processed first; the popup text is then chosen with failure winning over
		// success, and success winning over pending.
		OnPurchaseFromInterstitialFinished( a_response );
		if (a_response.State == Purchasing.State.Completed) {
			message = MessagePurchaseSuccess;
		}
		if (a_response.ResponseCode != 0) {
			message = MessagePurchaseFailed;
		}

		Logger.LogStatus (SUBSYSTEM, "Response from interstitial: " + a_response.State + ", code: " + a_response.ResponseCode);

		//Use the closing of the ! notification to resume game!
		OnNotificationComplete -= ResumeGame; //ensure we don't double up with another prompt
		OnNotificationComplete += ResumeGame;
		GenericPopupControl.DisplayWindow(
			null,
			message != null ? message.Text : null,
			GenericPopupControl.ButtonType.OK,
			OnNotificationComplete
		);	
	}
	
	void ResumeGame() { 
		if (Game.instance != null) Game.instance.ModalPopupClosed(false);
	}

	/// <summary>
	/// Posts the event to the appropriate network.
	/// </summary>
	/// <param name="a_eventName">Case sensitive event name</param>
	protected bool PostAppsFlyerEvent(string a_eventName, params object[] a_args)
	{
		// Purchases return true without posting because ProcessPurchaseResponce reports them
		// through PostPurchaseEvent; posting here would count each purchase twice.
		if (a_eventName != APPSFLYER_RECURRING_PURCHASE)
		{
			// Slightly more information: we're not posting if it's a purchase because a simulacrum is already called in PostPurchaseEvent of AppsFlyerMarketing (and thus trackRichEvent is called an extra time)
			Logger.LogStatus(SUBSYSTEM, string.Format("Posting AppsFlyer event {0}", a_eventName));
			AppsFlyerMarketing appsFlyer = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<AppsFlyerMarketing>();
			if (appsFlyer != null)
			{
				appsFlyer.PostRichEvent(a_eventName, null);
				return true;
			}
			Logger.LogWarning(SUBSYSTEM, string.Format("AppsFlyer does not exist: Cannot post {0} event", a_eventName));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Posts the playTimer event using StartCoroutine to frequent intervals.
	/// </summary>
	private IEnumerator PulseAppsFlyerPlayTimer()
    {
        // An interval of zero or less turns the timer off; a failed post also stops it for good.
        while (AppsFlyerPlayTimerInterval > 0.0f)
        {
            yield return new WaitForSeconds(AppsFlyerPlayTimerInterval);
            if (!PostEvent(APPSFLYER_RECURRING_PLAYTIMER))
            {
                yield break;
            }
        }
	}

    /// <summary>
    /// Registers the user with AppsFlyer.
    /// </summary>
    protected void RegisterAppsFlyer()
    {
		AppsFlyerMarketing appsFlyer = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<AppsFlyerMarketing>();
		if (appsFlyer != null)
		{
			appsFlyer.Register(m_cid);
		}
    }

	/// <summary>
	/// Processes an ad request after the reachability has been taken into account.
	/// </summary>
	/// <returns>A boolean if the ad request was successful.</returns>
	protected AdRequestResponse ProcessAdRequest()
	{
		TapjoyAds tapjoy = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<TapjoyAds>();
		if (tapjoy != null)
		{
			// Verify that ads are connected.
			if (!tapjoy.IsConnected())
			{
				Logger.LogError(SUBSYSTEM, "Cannot ProcessAdRequest because no tapjoy offers are available");
				return AdRequestResponse.Error_NotConnected;
			}

			// Verify that the ad isn't currently being shown.
			if (tapjoy.IsAdShowing)
			{
				Logger.LogError(SUBSYSTEM, "Cannot ProcessAdRequest because no tapjoy offers are available");
				return AdRequestResponse.Error_Showing_Ad;
			}

			// Verify that we don't have an ad processing.
			if (Runnable.TrackedCount("ProcessAdRequestCR") != 0)
			{
				Logger.LogError(SUBSYSTEM, "Cannot ProcessAdRequest because we are already processing!");
				return AdRequestResponse.Error_Already_Processing_Ad;
			}

			// The type and event are passed by value, but the coroutine still reports and clears
			// the shared fields when it ends.
			Runnable.Run(ProcessAdRequestCR(m_currentAdRequest, m_currentEventType), "ProcessAdRequestCR");
			return AdRequestResponse.Success;
		}
		return AdRequestResponse.Error_API_NonExistent;
	}

	/// <summary>
	/// Processes an ad request.
	/// </summary>
	/// <param name="a_adType">A request type.</param>
	/// <param name="a_eventType">A string for client side dm requests.</param>
	private IEnumerator ProcessAdRequestCR(AdRequestType a_adType, string a_eventType)
	{
		TapjoyAds tapjoy = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<TapjoyAds>();

		bool retVal = false;
		// The focus flag is reset for each ad, so a focus loss from an earlier ad cannot end this
		// one early.
		m_tapjoyLostFocus = false;
		WatchingVideo = true;

		// Cache audio levels.
		CacheSoundAndMusicValues ();

		// Mute the in-game audio.
		MonoSingleton<AudioManager>.Instance.MuteSound = true;
		Game.instance.PLController.FadeToVolume(0.0f, MonoSingleton<GameClient>.Instance.ClientConstants.WorldVolumeFadeInTime, null);
		Logger.LogStatus(SUBSYSTEM, "ProcessAdRequestCR - Waiting for silence audio");
		yield return new WaitForSeconds (MonoSingleton<GameClient>.Instance.ClientConstants.WorldVolumeFadeInTime);
		MonoSingleton<AudioManager>.Instance.MuteMusic = true;
		Logger.LogStatus(SUBSYSTEM, "ProcessAdRequestCR - waiting complete");

		// Load the ad!
		switch (a_adType)
		{
		case AdRequestType.OfferWall:
			retVal = tapjoy.ShowOfferWall();
			break;

		case AdRequestType.RewardedVideoAd:
			retVal = tapjoy.ShowVideoAd();
			break;

		case AdRequestType.ClientRewardedVideoAd:
			// Show the video using an event hash.
			retVal = tapjoy.ShowClientRewardedVideoAd(a_eventType);
			break;

		default:
			Logger.LogError(SUBSYSTEM, string.Format("Attempt to process unknown ad request type {0} {1}", m_currentAdRequest, (!string.IsNullOrEmpty (m_currentEventType) ? m_currentEventType : string.Empty)));
			break;
		}


		// If the ad fails to open, audio is restored here right away because no view-finished
		// event will follow to do it.
		if (!retVal)
		{
			Logger.LogError(SUBSYSTEM, "marketing ad should have played but for some reason failed. unmuting audio");
			RestoreCachedSoundAndMusicValues();
			// Volume is set directly instead of faded, since the fade-out may have already brought
			// it to zero.
			Game.instance.PLController.PlaylistVolume = 1.0f;
			WatchingVideo = false;
			SendAdRequestComplete(m_currentAdRequest, AdRequestResponse.Error_API_Failure);
		}
		else
		{
			SendAdRequestComplete(m_currentAdRequest, AdRequestResponse.Success);
		}
		m_currentAdRequest = AdRequestType.None;
		m_currentEventType = null;
	}
		
	/// <summary>
	/// Connects to tapjoy and sets up the delegates to handle taspjoy ad events.
	/// </summary>
	void SetupTapjoyAds()
	{
		TapjoyAds tapjoy = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<TapjoyAds>();
		if (tapjoy != null)
		{
			// Define list of event handleds.
			List<string> eventKeys = new List<string>();
			eventKeys.Add(TAPJOY_WELCOME_BACK_EVENT);
			eventKeys.Add(TAPJOY_PRIZE_CRITTER_EVENT);
			eventKeys.Add(TAPJOY_PRIZE_CRITTER_PLUS_EVENT);
			eventKeys.Add(TAPJOY_FREE_GEMS_EVENT);

			// Connect to tapjoy.
			tapjoy.Connect(m_cid, 5.0f, eventKeys);

			// Register tapjoy delegates.
			tapjoy.OnViewFinishedEvent += HandleAdViewFinished;
			tapjoy.OnViewStartEvent += HandleTapjoyViewStartEvent;
			tapjoy.OnViewFinishedEvent += HandleTapjoyViewFinishedEvent;
		}
	}

	/// <summary>
	/// Removes delegates that are registered for tapjoy ad events.
	/// </summary>
	void UnregisterTapjoyAds()
	{
		TapjoyAds tapjoy = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<TapjoyAds>();
		if (tapjoy != null)
		{
			tapjoy.OnViewFinishedEvent -= HandleAdViewFinished;
			tapjoy.OnViewStartEvent -= HandleTapjoyViewStartEvent;
			tapjoy.OnViewFinishedEvent -= HandleTapjoyViewFinishedEvent;
		}
	}

	/// <summary>
	/// Submits an ad request.
	/// </summary>
	/// <returns>True if the request is all set.</returns>
	/// <param name="a_request">The request type.</param>
	/// <param name="a_eventType">The event type for client side dm ads.</param>
	protected bool SubmitAdRequest(AdRequestType a_request, string a_eventType)
	{
		Logger.LogStatus(SUBSYSTEM, "SubmitAdRequest - start");
		TapjoyAds tapjoy = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<TapjoyAds>();
		if (tapjoy == null)
		{
			Logger.LogStatus(SUBSYSTEM, "SubmitAdRequest - no tapjoy object");
			SendAdRequestComplete(AdRequestType.None, AdRequestResponse.Error_API_NonExistent);
			return false;
		}

		// Only one request may be in flight, from submission until the ping callback or the
		// coroutine resets m_currentAdRequest to None.
		if (m_currentAdRequest != AdRequestType.None)
		{
			Logger.LogStatus(SUBSYSTEM, "SubmitAdRequest - already processing ad");
			// The rejection is reported with type None so listeners do not mistake it for the
			// outcome of the request still in flight.
			SendAdRequestComplete(AdRequestType.None, AdRequestResponse.Error_Already_Processing_Ad);
			return false;
		}

		if (tapjoy.IsAdShowing)
		{
			Logger.LogStatus(SUBSYSTEM, "SubmitAdRequest - ad is showing");
			// Not an error as this is a video click, not an overlay on view, no need to notify that we've failed here
			return false;
		}

		// The request state is stored before the ping because OnAdServerPing and ProcessAdRequest
		// read these fields instead of taking parameters.
		m_currentAdRequest = a_request;
		m_currentEventType = a_eventType;
		LoginManager.Instance.PingServer(OnAdServerPing);
		return true;
	}

	/// <summary>
	/// Sends a message for the AdRequest type so that anyone listening for the response can take action.
	/// </summary>
	/// <param name="a_type">The ad request type.</param>
	/// <param name="a_response">The response message.</param>
	protected void SendAdRequestComplete(AdRequestType a_type, AdRequestResponse a_response)
	{
		Logger.LogStatus(SUBSYSTEM, string.Format("OnAdRequestComplete - Type[{0}] Response[{1}]", a_type, a_response));
		if (OnAdRequestComplete != null)
		{
			OnAdRequestComplete(a_type, a_response);
		}

		// Every request other than a successful client rewarded video is logged as an error,
		// including successful offer walls and standard videos.
		if (a_type != AdRequestType.ClientRewardedVideoAd || a_response != AdRequestResponse.Success)
		{	// Need to notify that the marketing system failed to respond
			Logger.LogError(SUBSYSTEM, "Ad request response failed");
		}
	}

	/// <summary>
	/// Determines whether this instance can show the specified client rewarded video ad.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance can show the specified client rewarded video ad; otherwise, <c>false</c>.
	/// </returns>
	/// <param name="a_eventType">A event type.</param>
	public bool CanShowClientRewardedVideoAd(string a_eventType)
	{
		TapjoyAds tapjoy = MonoSingleton<KIClientMarketing>.Instance.GetMarketingObject<TapjoyAds>();
		return tapjoy != null && tapjoy.CanShowClientRewardedVideoAd(a_eventType);
	}

	/// <summary>
	/// Raises the TapJoy ad start event.
	/// </summary>
	private void HandleTapjoyViewStartEvent()
	{
		m_tapjoyStart = DateTime.Now;
	}

	/// <summary>
	/// Raises the TapJoy ad finished event.
	/// </summary>
	private void HandleTapjoyViewFinishedEvent()
	{
		m_tapjoyFinished = DateTime.Now;

		if (OnTapjoyAdCompleted != null)
		{
			OnTapjoyAdCompleted();
		}

		// Post a watchedVideoAd event.
		Logger.LogStatus(SUBSYSTEM, "OnTapjoyAdCompleted - posting AppsFlyer event");
		PostEvent(APPSFLYER_WATCHED_VIDEO_AD);
	}

	/// <summary>
	/// Retrieves the duration of the Tapjoy ad.
	/// </summary>
	/// <returns>Returns the floating point number in seconds.</returns>
	public float GetTapjoyDuration()
	{
		// The result is only meaningful after a finish event that follows its start; until then it
		// can be negative or stale.
		return (float)(m_tapjoyFinished - m_tapjoyStart).TotalMilliseconds / 1000.0f;
	}
	
    /// <summary>
    /// Checks to see if daily news is fresh, if it is it gets added to the offer list
    /// </summary>

	[System.Diagnostics.Conditional( "UNITY_IPHONE" ), System.Diagnostics.Conditional( "UNITY_ANDROID" )]
	public void CheckDailyNewsFresh()
	{
		// This runs only on iOS and Android builds; elsewhere the call is compiled away.
		// m_dailyNewsReady stops the same news from being queued twice until it is viewed.
		if (!m_dailyNewsReady && string.IsNullOrEmpty(m_cid) == false && News.IsNewsFresh(m_cid))
		{
			AddInterstitialOffer(News.GetNewsURL());
			m_dailyNewsReady = true;
		}
	}

    /// <summary>
    /// Returns true if daily news can be shown. Shows it regardless of freshness.
    /// Used for manual triggering. Debug only.
    /// </summary>
    public bool ShowCurrentDailyNews()
    {
        if (m_dailyNewsReady == false && string.IsNullOrEmpty(m_cid) == false)
        {
            AddInterstitialOffer(News.GetNewsURL());
            m_dailyNewsReady = true;
            return true;
        }

        return false;
    }

	/// <summary>
	/// Checks to see if daily news has been viewed, if it has it stamps it as viewed so
	/// we dont accidently show it twice
	/// </summary>
	protected void CheckDailyNewsViewed()
	{
		if( m_dailyNewsReady )
		{
			// The flag is cleared even without a CID, so news can be queued again later.
			m_dailyNewsReady = false;

			if( String.IsNullOrEmpty( m_cid ) == false )
				News.SaveViewed( m_cid );
		}
	}

	/// <summary>
	/// Adds an interstitial offer url to the list.
	/// </summary>
	/// <param name="a_url">A base URL.</param>
	protected void AddInterstitialOffer(string a_url)
	{
		Logger.LogStatus(SUBSYSTEM, string.Format("AddInterstitialOffer - URL[{0}]", a_url));

		// Make sure catalog is populated with shop items
		StoreScreen.ExpiredSaleItems.Clear();
		EverStoreManager.Instance().OpenStoreCatalog();
		
		// Add the url to our list
		m_interstitialOffers.Add( a_url );
	}

	private IEnumerator CheckForDMTriggerEventTimeout()
	{
		DateTime startTime = DateTime.UtcNow;
		// The loop ends on its own once the last trigger callback clears m_processingDMTriggers,
		// so a normal completion never runs FinishPostingDMTriggerEvents twice from here.
		while (m_processingDMTriggers)
		{
			// The timeout is measured in UTC wall-clock seconds; with a 15 second timeout, a start
			// at 10:00:00 finishes processing on the first frame at or after 10:00:15 if callbacks
			// are still pending.
			if ((DateTime.UtcNow - startTime).TotalSeconds >= DMHI_POSTTRIGGEREVENT_TIMEOUT)
			{
				Logger.LogError (SUBSYSTEM, "Timed out posting DM trigger events.");
				FinishPostingDMTriggerEvents();
				break;
			}
			yield return null;
		}
	}

	void FinishPostingDMTriggerEvents()
	{
		m_processingDMTriggers = false;

		if (CSR_TestRecieveOffer) {
			Logger.LogStatus (SUBSYSTEM, "CSR - Adding test offer");
			AddInterstitialOffer (News.GetNewsURL ());
		}

		Logger.LogStatus(SUBSYSTEM, string.Format("FinishPostingDMTriggerEvents - Offers[{0}] PlayImmediately[{1}]", m_interstitialOffers.Count.ToString(), PlayOfferImmediately));
		if (!HasInterstitialOffers)
		{
			SendMarketingFinished (false);
			return; // No point in continuing
		}

		// Deferred offers stay in m_interstitialOffers; a later PlayInterstitial call shows them.
		if (!PlayOfferImmediately)
		{
			// Game.instance is dereferenced here before the null check on the next line.
			if (!Game.instance.StateMachine.IsInState(Game.Keys.START_RUNNING) && !Game.instance.StateMachine.IsInState(Game.Keys.DAILY_REWARD))
			{
				// The middle argument is false in the feast hall and true everywhere else.
				if(Game.instance != null ) Game.instance.AttemptMarketingPause(true, !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL), true);
			}
			return; // Cannot play at this time.
		}

		// Play the offer, if no offers to show, call finish callback ....
		if (PlayInterstitial() == false) 
		{
			Logger.LogStatus (SUBSYSTEM, "FinishPostingDMTriggerEvents - Unable to play offers at this time");
			SendMarketingFinished (false);
		} 
	}

	/// <summary>
	/// Send a message to the player.
	/// </summary>
	/// <param name="a_eventName">Identifier for the message to be sent</param> 
	protected bool PostDMEvent(string a_eventName, params object[] a_args)
	{
		// A null argument element throws on ToString; PostEvent's catch logs it and returns false
		// before the event is queued.
		if (a_args != null)
		{
			foreach (object arg in a_args)
			{
				// Arguments are appended to the event key with underscores; for example,
				// LevelReached posted with 12 becomes "LevelReached_12".
				a_eventName += "_" + arg.ToString();
			}
		}
		m_dmTriggerEvents.Add(a_eventName);
		Logger.LogStatus(SUBSYSTEM, string.Format("Adding DM Event - [{0}]", a_eventName));
		return true;
	}

    /// <summary>
    /// Checks to see whether to redownload the catalog from the server, also checks if we have media downloadable for store items
    /// If the force variable is true the catalog will update regardless of the last update time
    /// </summary>
    public void CatalogUpdate(bool a_forceUpdate = false)
	{
		double currTime = Platform.TimeUtility.TimeUtils.EpochSeconds();

		// Asking for an update more than once a minute? Haha, no.
		if( (currTime - m_lastCatalogUpdateTime > CATALOG_REUPDATE_TIME) || a_forceUpdate )
		{
			// The time is stamped before the request is sent, so a failed update still holds back
			// retries for a minute.
			m_lastCatalogUpdateTime = currTime;
			Logger.LogStatus( SUBSYSTEM, "Updating the catalog" );

			//We're passing in null so it will use store manager to create the catalog and live manager will be refreshed
			Store.Catalog.UpdateFromServer( LoginIDs.CID, null );
		}
	}

	/// <summary>
	/// Raises the locale changed event.
	/// </summary>
	/// <param name="a_cultureInfo">A culture info.</param>
	protected void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
	{
        // Store text is localized, so a locale change forces an update past the one-minute limit.
        CatalogUpdate( true );
    }
	#endregion
}
