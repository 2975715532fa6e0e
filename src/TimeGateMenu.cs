/*
 * Runs the popup for one time gate. It shows kill progress, reward tiers, MVP rewards and a ranked
 * participant list, and it chooses which of the join, fight, cooldown, invite, collect or waiting
 * controls to show. Create makes a single static instance. Init then binds a TimeGateInstance,
 * subscribes to its data-update event, rebuilds the whole view with Refresh and starts a polling
 * coroutine. Refresh first tears down every spawned panel, so it can run again whenever new data
 * arrives. Join, start-session and collect actions send requests and handle their status callbacks
 * with a popup, a refresh or a close through OnExit.
 */
using UnityEngine;
using System.Collections;
using Platform;
using Platform.Utility;
using Platform.Logging;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Runtime.CompilerServices;

/// <summary>
/// Inherits the avatar and name handling from PlayerAvatarItem; the two overrides below make the
/// displayed name come from the time gate's title, with the owner filled in.
/// </summary>
public class TimeGateMenu : PlayerAvatarItem
{
	/// <summary>
	/// Subsystem tag passed to every Logger.LogStatus call in this class.
	/// </summary>
	private const string SUBSYSTEM = "TimeGateMenu";

	//Images
	[SerializeField] private Animator m_playerHeaderAnim;
	[SerializeField] private GameObject m_timeGatePlayerContent;
	[SerializeField] private GameObject m_timeGateRewardContent;
	[SerializeField] private Text m_defeatedCount;
	[SerializeField] private GameObject m_defeatedText;
	[SerializeField] private GameObject m_completedText;
	[SerializeField] private LocalizedText m_timerText;
	[SerializeField] private Image m_icon;

	//Buttons
	[SerializeField] private GameObject m_headerMVP;
	[SerializeField] private GameObject m_headerPlayer;
	[SerializeField] private Button m_cooldownBtn;
	[SerializeField] private LocalizedText m_cooldownText;
	[SerializeField] private Button m_fightBtn;
	[SerializeField] private Button m_collectBtn;
	[SerializeField] private GameObject m_enterTimerGate;
	[SerializeField] private GameObject m_waitingOnRewards;
	[SerializeField] private GameObject m_inviteButton;

	//MVP Data
	[SerializeField] private LocalizationText m_mvpMostKills;
	[SerializeField] private LocalizationText m_mvpLongestKillStreak;
	[SerializeField] private LocalizationText m_mvpLastKill;

	//Anchor
	[SerializeField] private Transform m_expandingPopupParent;
	[SerializeField] private GameObject m_buttonsAnchor;
	[SerializeField] private GameObject m_loadingIndicatorAnchor;

	/// <summary>
	/// Set only while a reward collection is in progress; OnRewardsReadyForCollection sets it back
	/// to null.
	/// </summary>
	private TimeGateRewardHandler m_rewardHandler;
	private TimeGateInstance m_timeGate;
	/// <summary>
	/// Handle to the polling coroutine. Init checks it against null so that only one polling loop
	/// runs, and OnDisable clears it so the next Init starts a new one.
	/// </summary>
	private Coroutine m_timeGateUpdateCR;
	/// <summary>
	/// Handle to the streak/kills toggle coroutine. ClearTimeGateMenu stops it and sets it to null,
	/// and Refresh starts it again.
	/// </summary>
	private Coroutine m_toggleScoreCR;

	/// <summary>
	/// The one shared menu. Create and Start fill it, and the static Destroy clears it.
	/// </summary>
	private static TimeGateMenu m_instance;
	private GameObject m_rewardPrefab;
	private GameObject m_playerPanelPrefabCache;
	private GameObject m_mvpPanelPrefabCache;
	/// <summary>
	/// Name of the pending one-second UpdateStatus timer. It is kept so the timer can be cancelled
	/// before a new one is added and when the menu is disabled.
	/// </summary>
	private string m_runnableName;
	/// <summary>
	/// Set once rewards have been collected. After that, CollectRewards and
	/// OnRewardsReadyForCollection do nothing, so the same gate cannot be collected twice from this
	/// menu.
	/// </summary>
	private bool m_collectedRewarded = false;

	/// <summary>
	/// Identifiers passed to AssetCacher and AssetFactory to load the player row, MVP row, main
	/// menu and reward tier prefabs.
	/// </summary>
	private const int TIMEGATE_PLAYER_ENTRY_TID = 162885659;
	private const int TIMEGATE_MVP_ENTRY_TID = 1689262738;
	private const int TIMEGATE_MAIN_TID = 1781227573;
	private const int REWARD_TID = 568364761;

	/// <summary>
	/// Seconds between each flip of the player list between kill counts and kill streaks.
	/// </summary>
	[SerializeField]
	private float m_playerStatusToggleSpeed = 3f;

	/// <summary>
	/// Seconds between the server data requests made by TimeGateUpdateRoutine.
	/// </summary>
	[SerializeField]
	private float m_timeGateUpdateTimer = 30f;
	/// <summary>
	/// Spawned UI rows. ClearTimeGateMenu destroys every row and empties these lists before each
	/// rebuild.
	/// </summary>
	private List<TimeGateRewardTier> m_rewardTiers = new List<TimeGateRewardTier>();
	private List<TimeGatePlayerPanel> m_playerPanels = new List<TimeGatePlayerPanel>();
	private List<TimeGateMVPPanel> m_mvpPanels = new List<TimeGateMVPPanel>();

	protected override LocalizationText PlayerNameText
	{
		get
		{
			return m_timeGate.TitleText;
		}
	}

	/// <summary>
	/// Madlib key under which the base class is expected to insert the owner's name into
	/// PlayerNameText.
	/// </summary>
	protected override string PlayerNameMadLib
	{
		get
		{
			return "OWNER";
		}
	}

	/// <summary>
	/// Returns the shared menu and instantiates it from the main prefab only when none exists. Each
	/// call moves it under a_parent, so calling again moves the same menu rather than opening a
	/// second one.
	/// </summary>
	public static TimeGateMenu Create(Transform a_parent)
	{
		if (m_instance == null)
		{
			m_instance = AssetFactory.Instance().InstantiateComponent<TimeGateMenu>(TIMEGATE_MAIN_TID);
		}

		EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), a_parent, -1, true);

		return m_instance;
	}

	/// <summary>
	/// Loads the player and MVP row prefabs once and reuses them until the fields are cleared.
	/// SetMVPs and SetPlayers both call this before spawning rows.
	/// </summary>
	private void CachePrefabs()
	{
		if (m_playerPanelPrefabCache == null)
		{
			m_playerPanelPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(TIMEGATE_PLAYER_ENTRY_TID, 1, AssetCacher.FlushMethod.Remove);
		}

		if (m_mvpPanelPrefabCache == null)
		{
			m_mvpPanelPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(TIMEGATE_MVP_ENTRY_TID, 1, AssetCacher.FlushMethod.Remove);
		}
	}

	/// <summary>
	/// Init calls UnregisterEvents before this, so calling Init again does not add
	/// OnTimeGateUpdated to the static event a second time.
	/// </summary>
	private void RegisterEvents()
	{
		TimeGateInstance.OnInstanceDataUpdated += OnTimeGateUpdated;		
	}

	private void UnregisterEvents()
	{
		TimeGateInstance.OnInstanceDataUpdated -= OnTimeGateUpdated;
	}

	/// <summary>
	/// Removes the click handlers before destroying each reward tier and MVP row, so destroyed rows
	/// hold no links back to this menu. Null entries are skipped. The toggle coroutine is also
	/// stopped here, and Refresh restarts it afterwards.
	/// </summary>
	private void ClearTimeGateMenu()
	{
		for (int i = 0; i < m_rewardTiers.Count; ++i)
		{
			TimeGateRewardTier rewardTier = m_rewardTiers[i];
			if (rewardTier != null)
			{
				rewardTier.OnRewardClickedEvent -= OnRewardClicked;
				Destroy(rewardTier.gameObject);
			}
		}
		m_rewardTiers.Clear();

		for (int i = 0; i < m_playerPanels.Count; ++i)
		{
			TimeGatePlayerPanel playerPanel = m_playerPanels[i];
			if (playerPanel != null)
			{
				Destroy(playerPanel.gameObject);
			}
		}
		m_playerPanels.Clear();

		for (int i = 0; i < m_mvpPanels.Count; ++i)
		{
			TimeGateMVPPanel mvpPanel = m_mvpPanels[i];
			if (mvpPanel != null)
			{
				mvpPanel.OnMVPClickedEvent -= OnMVPClicked;
				Destroy(mvpPanel.gameObject);
			}
		}
		m_mvpPanels.Clear();

		if (m_toggleScoreCR != null)
		{
			StopCoroutine(m_toggleScoreCR);
			m_toggleScoreCR = null;
		}
	}

	/// <summary>
	/// Must be called before anything else that reads m_timeGate. The avatar is set up for the gate
	/// owner's handle, the loading indicator is cleared, events are subscribed, and the view is
	/// built. It may also open the invite menu for a new gate.
	/// </summary>
	public void Init(TimeGateInstance a_timeGate)
	{
		m_timeGate = a_timeGate;
		InitializeAvatarItem(m_timeGate.Reference.m_ownerHandleID);
		EnableLoadingIndicator(false);

		UnregisterEvents();
		RegisterEvents();

		Refresh();

		CheckShouldAutoOpenInvite();

		if (m_timeGateUpdateCR == null)
		{
			m_timeGateUpdateCR = StartCoroutine(TimeGateUpdateRoutine());
		}
	}

	/// <summary>
	/// Runs for as long as the component is enabled. Every m_timeGateUpdateTimer seconds (30 by
	/// default) it asks for fresh server data, but only while the gate is still running; finished
	/// and reward-state gates are not polled. The view is redrawn when OnInstanceDataUpdated
	/// reports this same instance.
	/// </summary>
	private IEnumerator TimeGateUpdateRoutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(m_timeGateUpdateTimer);

			if (m_timeGate != null && !m_timeGate.IsFinished && !m_timeGate.IsReward)
			{
				m_timeGate.GetTimeGateServerData(null);
			}
		}
	}

	/// <summary>
	/// Rebuilds the full view from the current m_timeGate. Tiers, MVPs and players must be rebuilt
	/// after ClearTimeGateMenu, or the rows would be doubled. Buttons are set before UpdateStatus,
	/// which may change them again.
	/// </summary>
	private void Refresh()
	{
		ClearTimeGateMenu();

		if (m_toggleScoreCR == null)
		{
			m_toggleScoreCR = StartCoroutine(StartPlayerTogglingRoutine());
		}

		if (m_timeGate.Template.TimeGateIcon != null)
		{
			m_icon.sprite = m_timeGate.Template.TimeGateIcon;
		}

		// Caps the shown kills at the target. For example, 120 kills with 100 needed shows
		// "100/100".
		int currentTotalKills = m_timeGate.TotalKillsAcquired;
		if (currentTotalKills > m_timeGate.TotalKillsNeeded)
			currentTotalKills = m_timeGate.TotalKillsNeeded;

		m_defeatedCount.text = currentTotalKills + "/" + m_timeGate.TotalKillsNeeded;

		SetRewards();

		SetMVPs();

		SetPlayers();
		UpdateButtons();

		UpdateStatus();
	}

	/// <summary>
	/// Shows the client's loading text until the gate has instance data. With no gate bound, or
	/// once data exists, the base name logic runs.
	/// </summary>
	protected override void RefreshName(bool a_kiWrapLoaded)
	{
		if (m_timeGate == null)
		{
			base.RefreshName(a_kiWrapLoaded);
			return;
		}

		if (!m_timeGate.HasInstanceData)
		{
			if (MonoSingleton<GameClient>.HasInstance)
				UpdateNameText(MonoSingleton<GameClient>.Instance.ClientConstants.PlayerInfoLoadingText);
			return;
		}

		base.RefreshName(a_kiWrapLoaded);
	}

	/// <summary>
	/// Creates one reward tier row per entry in the instance's reward progress list, in list order.
	/// Each row is told whether the gate is in its reward state and reports clicks to
	/// OnRewardClicked.
	/// </summary>
	private void SetRewards()
	{
		if (m_rewardPrefab == null)
		{
			m_rewardPrefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(REWARD_TID, 1, AssetCacher.FlushMethod.Remove);
		}

		foreach (ZenvaTor.TimeGateRewardData.RewardProgress rewardProgress in m_timeGate.InstanceData.m_rewardData.m_rewardProgress)
		{
			TimeGateRewardTier rewardTier = TimeGateRewardTier.Create(m_timeGateRewardContent.transform, m_rewardPrefab);
			if (rewardTier != null)
			{
				rewardTier.Init(rewardProgress, m_timeGate, m_timeGate.IsReward);
				rewardTier.OnRewardClickedEvent += OnRewardClicked;
				m_rewardTiers.Add(rewardTier);
			}
		}
	}

	/// <summary>
	/// While the gate is still active, this writes the time left until EventExpireTime and re-arms
	/// itself to run again in one second. For example, an expiry 90 seconds after server time
	/// passes 90 to FormatTime. The previous timer is cancelled first, so only one is ever pending.
	/// Once the gate is finished, waiting to complete or expired, it stops re-arming, updates the
	/// buttons and hides the timer.
	/// </summary>
	private void UpdateStatus()
	{
		if (!m_timeGate.IsFinished && !m_timeGate.IsWaitingToComplete && !m_timeGate.IsExpired)
		{
			System.DateTime currentTime = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();

			if (m_timerText != null)
			{
				UpdateLocalizedText(m_timerText, "Timer", EverUIUtils.FormatTime((float)(m_timeGate.EventExpireTime - currentTime).TotalSeconds));
			}

			// When the cooldown ends while the cooldown button is still showing, UpdateButtons
			// swaps it for the fight button.
			if (m_timeGate.CanSpawnTimeGate())
			{
				if (m_cooldownBtn.gameObject.activeSelf)
				{
					UpdateButtons();
				}
			}
			else if (m_timeGate.IsJoined && m_cooldownText != null)
			{
				// Until server time has been received at least once, the cooldown would be worked
				// out from an unsynced clock, so a waiting message is shown instead.
				if (!MonoSingleton<PelletixServerTime>.Instance.TimeUpdatedAtLeastOnce)
				{
					LocalizationText waitingText = new LocalizationText("TimeGate", "WaitingForServerTimeUpdate");
					UpdateLocalizedText(m_cooldownText, "Timer", waitingText.Text); 
				}
				else
				{
					// Shows the time left until the local participant's next session.
					UpdateLocalizedText(m_cooldownText, "Timer", EverUIUtils.FormatTime((float)(m_timeGate.LocalParticipant.NextSessionTime - currentTime).TotalSeconds));

				}
			}

			if (!string.IsNullOrEmpty(m_runnableName)) { Runnable.Cancel(m_runnableName); }
			m_runnableName = GameUtils.AddTimer(UpdateStatus, "TGM:UpdateStatus", 1.0f);
		}
		else
		{
			// Set and finished buttons are the same
			UpdateButtons();
			m_timerText.enabled = false;
		}
	}

	/// <summary>
	/// Picks exactly one control state. An invite not yet joined shows only the enter option. A
	/// reward state shows collect. A finished or waiting-to-complete gate shows the waiting notice.
	/// Otherwise the gate is active: fight or cooldown depends on CanSpawnTimeGate, and invite
	/// appears only for the owner while participants are below the template's ParticipantLimit.
	/// </summary>
	private void UpdateButtons()
	{
		if (m_timeGate.IsInvite && !m_timeGate.IsJoined)
		{
			m_enterTimerGate.SetActive(true);

			m_fightBtn.gameObject.SetActive(false);
			m_cooldownBtn.gameObject.SetActive(false);
			m_collectBtn.gameObject.SetActive(false);
			m_inviteButton.SetActive(false);
			m_waitingOnRewards.SetActive(false);
		}
		else if (m_timeGate.IsReward)
		{
			m_collectBtn.gameObject.SetActive(true);

			m_fightBtn.gameObject.SetActive(false);
			m_cooldownBtn.gameObject.SetActive(false);
			m_inviteButton.SetActive(false);
			m_waitingOnRewards.SetActive(false);
			Logger.LogStatus(SUBSYSTEM, "Time gate reward has received reward mail");
		}
		else if (m_timeGate.IsFinished || m_timeGate.IsWaitingToComplete)
		{
			m_waitingOnRewards.SetActive(true);

			m_enterTimerGate.SetActive(false);
			m_fightBtn.gameObject.SetActive(false);
			m_cooldownBtn.gameObject.SetActive(false);
			m_collectBtn.gameObject.SetActive(false);
			m_inviteButton.SetActive(false);
			Logger.LogStatus(SUBSYSTEM, "Time gate reward is waiting for mail");
		}
		else
		{
			m_collectBtn.gameObject.SetActive(false);
			m_enterTimerGate.SetActive(false);
			m_waitingOnRewards.SetActive(false);

			if (m_timeGate.IsOwner && m_timeGate.GetParticipants().Count < m_timeGate.Template.ParticipantLimit)
			{
				m_inviteButton.SetActive(true);
			}
			else
			{
				m_inviteButton.SetActive(false);
			}

			if (m_timeGate.CanSpawnTimeGate())
			{
				m_fightBtn.gameObject.SetActive(true);
				m_cooldownBtn.gameObject.SetActive(false);
			}
			else
			{
				m_fightBtn.gameObject.SetActive(false);
				m_cooldownBtn.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Shows the MVP section only when the gate is in its reward state; otherwise the header is
	/// hidden and no rows are made. Each row is placed directly after the header, so the last one
	/// inserted ends up on top. The final order is most total kills, then longest streak, then last
	/// kill.
	/// </summary>
	private void SetMVPs()
	{
		// Cache
		CachePrefabs();

		bool showMVPRewards = m_timeGate != null && m_timeGate.IsReward;
		if (!showMVPRewards)
		{
			m_headerMVP.SetActive(false);
			return;
		}

		m_headerMVP.SetActive(true);

		ZenvaTor.TimeGateRewardData.Reward mvpReward = m_timeGate.InstanceData.m_rewardData.m_rewardLastKill;
		TimeGateMVPPanel mvpPanel = null;

		mvpPanel = TimeGateMVPPanel.Create(m_timeGatePlayerContent.transform, m_mvpPanelPrefabCache);
		mvpPanel.Init(m_timeGate, mvpReward, m_mvpLastKill.Text, m_timeGate.InstanceData.m_rewardData.m_handleIDLastKill, false, false);
		mvpPanel.gameObject.transform.SetSiblingIndex(m_headerMVP.transform.GetSiblingIndex() + 1);
		mvpPanel.OnMVPClickedEvent += OnMVPClicked;
		m_mvpPanels.Add(mvpPanel);

		mvpReward = m_timeGate.InstanceData.m_rewardData.m_rewardLongestKillStreak;
		mvpPanel = TimeGateMVPPanel.Create(m_timeGatePlayerContent.transform, m_mvpPanelPrefabCache);
		mvpPanel.Init(m_timeGate, mvpReward, m_mvpLongestKillStreak.Text, m_timeGate.InstanceData.m_rewardData.m_handleIDLongestKillStreak, false, true);
		mvpPanel.gameObject.transform.SetSiblingIndex(m_headerMVP.transform.GetSiblingIndex() + 1);
		mvpPanel.OnMVPClickedEvent += OnMVPClicked;
		m_mvpPanels.Add(mvpPanel);

		mvpReward = m_timeGate.InstanceData.m_rewardData.m_rewardMostTotalKills;
		mvpPanel = TimeGateMVPPanel.Create(m_timeGatePlayerContent.transform, m_mvpPanelPrefabCache);
		mvpPanel.Init(m_timeGate, mvpReward, m_mvpMostKills.Text, m_timeGate.InstanceData.m_rewardData.m_handleIDMostTotalKills, true, false);
		mvpPanel.gameObject.transform.SetSiblingIndex(m_headerMVP.transform.GetSiblingIndex() + 1);
		mvpPanel.OnMVPClickedEvent += OnMVPClicked;
		m_mvpPanels.Add(mvpPanel);
	}

	/// <summary>
	/// Groups participants by total kills in a SortedList, whose keys go from lowest to highest.
	/// Rank starts at the number of distinct kill totals and drops by one for each group, so tied
	/// players share a rank. For example, kills 2, 5, 5 and 10 give keys 2, 5 and 10: 2 gets rank
	/// 3, both 5s get rank 2, and 10 gets rank 1.
	/// </summary>
	private void SetPlayers()
	{
		// Cache
		CachePrefabs();

		m_headerPlayer.SetActive(true);

		// Sort our players from lowest to highest
		System.Collections.Generic.SortedList<int, List<ZenvaTor.TimeGateParticipantData>> participantSortByTotalKills = new System.Collections.Generic.SortedList<int, List<ZenvaTor.TimeGateParticipantData>>();
		foreach (ZenvaTor.TimeGateParticipantData participantData in m_timeGate.GetParticipants())
		{
			int key = participantData.TotalKills;
			if (!participantSortByTotalKills.ContainsKey(key))
			{
				participantSortByTotalKills[key] = new System.Collections.Generic.List<ZenvaTor.TimeGateParticipantData>();
			}
			participantSortByTotalKills[key].Add(participantData);
		}

		int rank = participantSortByTotalKills.Count;
		foreach (KeyValuePair<int, List<ZenvaTor.TimeGateParticipantData>> playerkvp in participantSortByTotalKills)
		{
			foreach (ZenvaTor.TimeGateParticipantData participantData in playerkvp.Value)
			{
				TimeGatePlayerPanel playerPanel = TimeGatePlayerPanel.Create(m_timeGatePlayerContent.transform, m_playerPanelPrefabCache);
				m_playerPanels.Add(playerPanel);

				bool isTimeGateOwner = participantData.m_userHandleID == m_timeGate.Reference.m_ownerHandleID;
				bool isMostKills = participantData.m_userHandleID == m_timeGate.GetMostKillsHandleID();
				bool isLongestKillStreak = participantData.m_userHandleID == m_timeGate.GetLongestStreakHandleID();

				playerPanel.Init(participantData, rank, playerkvp.Key, isTimeGateOwner, isMostKills, isLongestKillStreak);
				// Each new row goes directly under the header, pushing earlier rows down. Because
				// groups are visited from fewest kills to most, the highest kill totals end up at
				// the top.
				playerPanel.gameObject.transform.SetSiblingIndex(m_headerPlayer.transform.GetSiblingIndex() + 1);
			}

			rank--;
		}
	}

	/// <summary>
	/// A null field is ignored. Otherwise the value is stored as madlib argument a_key and the text
	/// is rebuilt.
	/// </summary>
	private void UpdateLocalizedText(LocalizedText a_field, string a_key, string a_text)
	{
		if (a_field == null)
		{
			return;
		}

		a_field.m_madLibs.AddArg(a_key, a_text);
		a_field.RefreshText();
	}

	/// <summary>
	/// Destroys the shared menu's GameObject and clears the static reference, so the next Create
	/// builds a new menu.
	/// </summary>
	public static void Destroy()
	{
		if (m_instance != null)
			GameObject.Destroy(m_instance.gameObject);

		m_instance = null;
	}

	/// <summary>
	/// Adopts this object as the shared menu when it was not made through Create, and subscribes to
	/// the back-button close event. OnDisable removes that subscription.
	/// </summary>
	void Start()
	{
		if (m_instance == null)
		{
			m_instance = this;
		}

		if (MonoSingleton<GameClient>.HasInstance)
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
	}

	/// <summary>
	/// Checks locally before contacting the server, in this order: finished or waiting to complete,
	/// full, then the player's limit on active gates. For the first two, pressing OK declines the
	/// invite. If the request is sent, the buttons are hidden behind the loading indicator until
	/// OnTimeGateJoined runs.
	/// </summary>
	public void JoinTimeGate()
	{
		if (m_timeGate.IsFinished || m_timeGate.IsWaitingToComplete)
		{
			GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.JoinFailedCompleteText.Text
				, GenericPopupControl.ButtonType.OK, delegate { DeclineTimeGate(); }, null);
			return;
		}

		if (m_timeGate.IsFull)
		{
			GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.JoinFailedFullText.Text
				, GenericPopupControl.ButtonType.OK, delegate { DeclineTimeGate(); }, null);
			return;
		}

		if (MonoSingleton<TimeGateManager>.Instance.IsAtMaxActiveTimeGates())
		{
			GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.JoinFailedMaxActiveText.Text, GenericPopupControl.ButtonType.OK);
			return;
		}

		if (!m_timeGate.JoinTimeGateEvent(OnTimeGateJoined))
		{
			GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.JoinFailedDefaultText.Text, GenericPopupControl.ButtonType.OK);
		}
		else
		{
			EnableLoadingIndicator(true);
		}
	}

	/// <summary>
	/// A successful join rebuilds the view and shows no popup. An invalid, complete or full
	/// response closes the menu once the popup is acknowledged. An already-joined response, an
	/// error or any other status shows the default message and leaves the menu open.
	/// </summary>
	private void OnTimeGateJoined(ZenvaTor.JoinTimeGateResponse.Status a_status)
	{
		Logger.LogStatus(SUBSYSTEM, "OnTimeGateJoined - starting " + a_status);

		EnableLoadingIndicator(false);

		LocalizationText errorMessage = null;
		bool closeWindow = false;

		switch (a_status)
		{
			case ZenvaTor.JoinTimeGateResponse.Status.SUCCESS:
				Refresh();
				return;
			case ZenvaTor.JoinTimeGateResponse.Status.FAIL_INVALID:
				errorMessage = MonoSingleton<TimeGateManager>.Instance.JoinFailedInvalidText;
				closeWindow = true;
				break;
			case ZenvaTor.JoinTimeGateResponse.Status.FAIL_COMPLETE:
				errorMessage = MonoSingleton<TimeGateManager>.Instance.JoinFailedCompleteText;
				closeWindow = true;
				break;
			case ZenvaTor.JoinTimeGateResponse.Status.FAIL_FULL:
				errorMessage = MonoSingleton<TimeGateManager>.Instance.JoinFailedFullText;
				closeWindow = true;
				break;
			case ZenvaTor.JoinTimeGateResponse.Status.FAIL_ALREADY_JOINED:
			case ZenvaTor.JoinTimeGateResponse.Status.ERROR:
			default:
				errorMessage = MonoSingleton<TimeGateManager>.Instance.JoinFailedDefaultText;
				break;
		}

		if (errorMessage != null)
		{
			GenericPopupControl.DisplayWindow(string.Empty, errorMessage.Text, GenericPopupControl.ButtonType.OK, delegate { OnJoinFailPrompt(closeWindow);	});
		}

		Logger.LogStatus(SUBSYSTEM, "OnTimeGateJoined - complete");
	}

	private void OnJoinFailPrompt(bool a_closeWindow)
	{
		if (a_closeWindow)
		{
			OnExit();
		}
	}

	/// <summary>
	/// Denies the invite, resets the time gate popup and closes this menu.
	/// </summary>
	public void DeclineTimeGate()
	{
		m_timeGate.DenyTimeGateInvite();
		TimeGateMenuPopup.Reset();

		OnExit();
	}

	/// <summary>
	/// Opens the invite menu on the main UI canvas for this gate; nothing more happens if creation
	/// returns no menu.
	/// </summary>
	public void InvitePlayers()
	{
		TimeGateInviteMenu entryMenu = TimeGateInviteMenu.Create(Game.instance.uiManager.Canvas.transform);
		if (entryMenu)
		{
			entryMenu.Init(m_timeGate);
		}
	}

	/// <summary>
	/// Hides the collect button at once so it cannot be pressed twice. With a non-null gate
	/// reference, the handler raises OnRewardsCollected during BeginCollectTimeGateReward, so
	/// OnRewardsReadyForCollection runs before this method returns.
	/// </summary>
	public void CollectRewards()
	{
		if (m_timeGate.IsReward && !m_collectedRewarded)
		{
			m_collectBtn.gameObject.SetActive(false);
			m_rewardHandler = new TimeGateRewardHandler();
			m_rewardHandler.OnRewardsCollected += OnRewardsReadyForCollection;
			m_rewardHandler.BeginCollectTimeGateReward(m_timeGate.Reference);
		}
	}

	/// <summary>
	/// Checks the same guard again, then collects the rewards, marks the collection as done and
	/// closes the menu.
	/// </summary>
	private void OnRewardsReadyForCollection()
	{
		if (m_timeGate.IsReward && !m_collectedRewarded)
		{
			m_rewardHandler = null;
			m_timeGate.CollectRewards(true, false);

			TimeGateMenuPopup.Reset();

			m_collectedRewarded = true;
			OnExit();
		}
	}

	/// <summary>
	/// Asks for confirmation with a yes/no popup; only the confirm action, OnDeleteConfirmed,
	/// deletes the gate.
	/// </summary>
	public void OnDeleteClicked()
	{
		GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.DeleteTimegateMessage.Text,
			GenericPopupControl.ButtonType.YES_NO, new System.Action(OnDeleteConfirmed), null, false);
	}

	private void OnDeleteConfirmed()
	{
		if (m_timeGate != null)
		{
			m_timeGate.DeleteTimeGate();
			OnExit();
		}
	}

	/// <summary>
	/// A false result from StartTimeGateSession means the request could not be sent, so an error
	/// popup is shown. Otherwise the loading indicator stays up until OnStartTimeGateComplete runs.
	/// </summary>
	public void OpenTimeGate()
	{
		if (!m_timeGate.StartTimeGateSession(OnStartTimeGateComplete))
		{
			GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedUnableToSendDataToServer.Text, GenericPopupControl.ButtonType.OK);
		}
		else
		{
			EnableLoadingIndicator(true);
		}
	}

	/// <summary>
	/// FAIL_NONE is the success status: the gate popup is destroyed, combat starts for this gate
	/// and the menu closes. Every other status shows its own manager message and leaves the menu
	/// open.
	/// </summary>
	private void OnStartTimeGateComplete(ZenvaTor.StartTimeGateSessionResponse.Status a_status)
	{
		Logger.LogStatus(SUBSYSTEM, "OnStartTimeGateComplete - started " + a_status);

		EnableLoadingIndicator(false);

		switch (a_status)
		{
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_NONE:
				{
					TimeGateMenuPopup.Destroy();
					Game.instance.Combat.StartTimeGate(m_timeGate);
					OnExit();
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_USER_COOLDOWN:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedCooldownText.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_TIMEGATE_COMPLETED:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedCompleteText.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_INVALID_TIMEGATE:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedInvalidTimeGate.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_NOT_PARTICIPANT:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedNotParticipant.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_NO_SERVER_DATA:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedNoServerData.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_SAVE_ID_NULL:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedSaveIdNull.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_SAVE_RESPONSE_NULL:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedSaveResponseNull.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_SAVE_STATUS_INVALID:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedSaveStatusInvalid.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_SERVER_RESPONSE_NULL:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedServerResponseNull.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
			case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_SERVER_RESPONSE_DATA_NULL:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedServerResponseDataNull.Text, GenericPopupControl.ButtonType.OK);
					break;
				}

			default:
				{
					GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.StartSessionFailedDefaultText.Text, GenericPopupControl.ButtonType.OK);
					break;
				}
		}

		Logger.LogStatus(SUBSYSTEM, "OnStartTimeGateComplete - complete");
	}

	/// <summary>
	/// Calls the static Destroy, which removes the shared menu instance and not just this
	/// component.
	/// </summary>
	public void OnExit()
	{
		Destroy();
	}

	/// <summary>
	/// Switches the header animator and every player row between two views, starting with
	/// showStreak false. It reads the list's count on every pass because Refresh can rebuild
	/// m_playerPanels between ticks.
	/// </summary>
	IEnumerator StartPlayerTogglingRoutine()
	{
		var showStreak = false;
		while (true)
		{
			if (m_playerHeaderAnim != null)
			{
				m_playerHeaderAnim.SetBool("bShowStreak", showStreak);
			}

			for (int i = 0; i < m_playerPanels.CountOrZero(); ++i)
			{
				TimeGatePlayerPanel player = m_playerPanels[i];
				if (player != null)
					player.ShowStreak(showStreak);
			}

			showStreak = !showStreak;
			yield return new WaitForSeconds(m_playerStatusToggleSpeed);
		}
	}

	/// <summary>
	/// The event is static and fires for every TimeGateInstance, so only updates for the bound gate
	/// cause a refresh.
	/// </summary>
	private void OnTimeGateUpdated(TimeGateInstance a_instance)
	{
		if (a_instance == m_timeGate)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Opens the invite menu automatically only for the owner of a still-active gate that has at
	/// most one participant and no invites sent yet. A null participant list or null invite data
	/// counts as empty.
	/// </summary>
	private void CheckShouldAutoOpenInvite()
	{
		if (m_timeGate == null)
		{
			return;
		}

		if (!m_timeGate.IsOwner)
		{
			return;
		}

		if (m_timeGate.IsFinished || m_timeGate.IsWaitingToComplete || m_timeGate.IsReward)
		{
			return;
		}

		if (m_timeGate.InstanceData.m_participants != null && m_timeGate.InstanceData.m_participants.Count > 1)
		{
			return;
		}

		if(m_timeGate.InstanceData.m_inviteData != null && m_timeGate.InstanceData.m_inviteData.GetTotalInvites() > 0)
		{
			return;
		}
		
		InvitePlayers();
	}

	/// <summary>
	/// Builds the popup from the first display entry for the tier's reward, so the list is expected
	/// to have at least one entry. When the reward's creator is an ItemCreator whose item is a
	/// BoostAsset, the item's flavor text replaces the description.
	/// </summary>
	private void OnRewardClicked(TimeGateRewardTier a_rewardTier)
	{
		ExpandingPopup popup = ExpandingPopup.Create(m_expandingPopupParent);
		List<CommonDisplayData> lootDataList =
			m_timeGate.GetRewardDisplayData(a_rewardTier.RewardProgress.m_reward);
		LocalizationText text = lootDataList[0].DescriptionKey;
		EverStoreCreator cr = EverStoreManager.GetCreator(a_rewardTier.RewardProgress.m_reward.m_rewardID);
		
		//Flavor Text for Exotic Boosts
		if(cr != null && cr is ItemCreator)
		{
			ItemCreator ic = cr as ItemCreator;
			if(ic != null && ic.m_item != null && ic.m_item is BoostAsset)
			{
				text = ic.m_item.LocalizationFlavorText;
			}
		}
		
		popup.Show(lootDataList[0].NameKey.Text, text.Text, lootDataList[0].GetIcon());
	}

	/// <summary>
	/// Same popup logic as OnRewardClicked, using the reward held by the clicked MVP row.
	/// </summary>
	private void OnMVPClicked(TimeGateMVPPanel a_mvpPanel)
	{
		ExpandingPopup popup = ExpandingPopup.Create(m_expandingPopupParent);
		List<CommonDisplayData> lootDataList =
			m_timeGate.GetRewardDisplayData(a_mvpPanel.Reward);
		LocalizationText text = lootDataList[0].DescriptionKey;
		EverStoreCreator cr = EverStoreManager.GetCreator(a_mvpPanel.Reward.m_rewardID);

		//Flavor Text for Exotic Boosts
		if (cr != null && cr is ItemCreator)
		{
			ItemCreator ic = cr as ItemCreator;
			if (ic != null && ic.m_item != null && ic.m_item is BoostAsset)
			{
				text = ic.m_item.LocalizationFlavorText;
			}
		}

		popup.Show(lootDataList[0].NameKey.Text, text.Text, lootDataList[0].GetIcon());
	}

	/// <summary>
	/// Marks the back-button event as handled, if it carries data, so it goes no further, then
	/// closes the menu.
	/// </summary>
	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		BackButtonEventData data = a_participant.GetDataByType<BackButtonEventData>();
		if (data != null)
			data.Complete = true;

		OnExit();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		FriendManager.OnFriendDataUpdated += OnFriendDataUpdated;
	}

	/// <summary>
	/// Undoes everything the menu set up while active: the friend, back-button and time gate
	/// subscriptions and the pending status timer. The coroutine handles are set to null before all
	/// coroutines are stopped, so a later Init and Refresh start fresh loops.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		FriendManager.OnFriendDataUpdated -= OnFriendDataUpdated;

		if (!string.IsNullOrEmpty(m_runnableName))
		{
			Runnable.Cancel(m_runnableName);
		}

		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}

		UnregisterEvents();

		m_toggleScoreCR = null;
		m_timeGateUpdateCR = null;

		StopAllCoroutines();
	}

	/// <summary>
	/// Shows either the loading indicator or the button area, never both; either anchor may be
	/// unassigned.
	/// </summary>
	private void EnableLoadingIndicator(bool a_val)
	{
		if (m_loadingIndicatorAnchor != null)
		{
			m_loadingIndicatorAnchor.SetActive(a_val);
		}

		if (m_buttonsAnchor != null)
		{
			m_buttonsAnchor.SetActive(!a_val);
		}
	}

	/// <summary>
	/// Lets every player row refresh its guild display when friend data changes.
	/// </summary>
	private void OnFriendDataUpdated()
	{
		foreach (TimeGatePlayerPanel panel in m_playerPanels)
		{
			panel.RefreshGuildData();
		}
	}

	/// <summary>
	/// Signals collection right away: BeginCollectTimeGateReward raises OnRewardsCollected on the
	/// spot unless the reference is null, in which case nothing is raised.
	/// </summary>
	private class TimeGateRewardHandler
	{
		/// <summary>
		/// Marks the event's add and remove accessors as synchronized, so subscribing and
		/// unsubscribing run one at a time on this handler.
		/// </summary>
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event System.Action OnRewardsCollected;

		public void BeginCollectTimeGateReward(ZenvaTor.TimeGateRef a_timeGateRef)
		{
			if (a_timeGateRef == null)
			{
				return;
			}

			if (OnRewardsCollected != null)
			{
				OnRewardsCollected();
			}
		}
	}

}
