/*
 * Shows the local guild's members ranked by earned guild points, with a row of reward tiers, the
 * guild icon, banner and score, and a countdown to the next weekly reward time. Initialize builds
 * the reward tier entries and then calls Refresh, which updates the timer, banner and score and
 * requests the member list; the reply in OnRefreshMembers rebuilds the culled entry nodes and
 * sorts them, and a coroutine assigns ranks a frame later. Update drives two timers: a countdown
 * tick every 60 or 1 seconds, and a periodic full Refresh. A guild reward mail message triggers
 * OnGuildReward, which builds a popup from that message's score and deletes every guild reward
 * message.
 */
using Core.Client;
using Core.Common;
using Platform;
using Platform.Chat;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the point totals of each member of the guild
/// </summary>
public class GuildMenuLeaderboardView : GuildMenuView
{
	/// <summary>
	/// Subsystem tag passed to the logger with each error this view reports.
	/// </summary>
	private const string SUBSYSTEM = "GuildMenuLeaderboardView";

    //const used to pick the timer update interval once less than an hour remains
    private const int SECONDS_PER_HOUR = 3600;

	/// <summary>
	/// Raised from OnEnable, and only once the view has been initialized, so enabling the view
	/// before Initialize sends no notice.
	/// </summary>
	public static Action OnLeaderboardTabOpened;

	/// <summary>
	/// Used for comparing members for ordering.
	/// </summary>
	public class LeaderboardComparer : IComparer<LeaderboardCullNodeData>
	{
		/// <summary>
		/// Sorts by EarnedGuildPoints in descending order by comparing rhs to lhs. For example,
		/// with lhs at 50 and rhs at 30, 30.CompareTo(50) is negative, so the 50-point member is
		/// placed first.
		/// </summary>
		public int Compare(LeaderboardCullNodeData lhs, LeaderboardCullNodeData rhs)
		{
			if (lhs.Data.PlayerData.EarnedGuildPoints == rhs.Data.PlayerData.EarnedGuildPoints)
				//If score is equal then the order should be the same in each client. Compare by Playerhandle.
				return lhs.Data.PlayerHandle.CompareTo(rhs.Data.PlayerHandle);

			return rhs.Data.PlayerData.EarnedGuildPoints.CompareTo(lhs.Data.PlayerData.EarnedGuildPoints);
		}
	}

	/// <summary>
	/// Culling node for one member: it borrows a pooled GuildLeaderboardEntry only while the pool
	/// gives it an instance, and Entry is null while the node is released.
	/// </summary>
	public class LeaderboardCullNodeData : PoolCullNodeData
	{
		protected EverGuildMemberInfo m_data;

		public LeaderboardCullNodeData(EverGuildMemberInfo a_data, CullGameObjectPool a_pool)
			: base(a_pool)
		{
			m_data = a_data;
		}

		public EverGuildMemberInfo Data { get { return m_data; } }

		public GuildLeaderboardEntry Entry { get; protected set; }

		/// <summary>
		/// Matches by reference, so only the exact member object held by this node counts, not an
		/// equal copy.
		/// </summary>
		public override bool Contains(object a_data)
		{
			return ReferenceEquals(m_data, a_data);
		}

		/// <summary>
		/// Swaps the member this node shows and redraws the current pooled instance, including its
		/// rank.
		/// </summary>
		public void SetData(EverGuildMemberInfo a_data)
		{
			m_data = a_data;

			Entry = m_instance.GetComponent<GuildLeaderboardEntry>();
			if (Entry != null)
			{
				// Update the display.
				Entry.RefreshView(m_data);
	            RefreshRank();
			}
		}

		/// <summary>
		/// Rank comes from the transform's sibling index plus one (index 0 is rank 1), so it is
		/// only right once the nodes' transforms are in sorted order.
		/// </summary>
		public void RefreshRank()
		{
			if (Entry != null)
			{
				Entry.SetRankPosition(RectTransform.GetSiblingIndex() + 1);
			}
		}

		/// <summary>
		/// A pooled instance may last have shown another member, so each time the pool hands one
		/// out it is redrawn with this node's data and rank.
		/// </summary>
		protected override void GetPoolInstance()
		{
			base.GetPoolInstance();

			if (m_instance != null)
			{
				Entry = m_instance.GetComponent<GuildLeaderboardEntry>();
				if (Entry != null)
				{
					// Update the display.
					Entry.RefreshView(m_data);
					RefreshRank();
				}
			}
		}

		/// <summary>
		/// Entry is cleared before the base method returns the instance to the pool, so this node
		/// keeps no reference to a component that another node may reuse.
		/// </summary>
		protected override void ReleasePoolInstance()
		{
			if (Entry != null)
			{
				Entry = null;
			}

			base.ReleasePoolInstance();
		}
	}

//Top Section Data
	[SerializeField]
	[Header("Top Section Settings")]
	private RawImage m_guildIcon;

	[SerializeField]
	private RawImage m_bannerImage;

	[SerializeField]
	private LocalizedText m_timerText;

	[SerializeField]
	private GameObject m_calculatingRewardsObject;

	[SerializeField]
	private Text m_scoreText;

	[SerializeField]
	private GameObject m_helpButtonAlert;
//Data Entry information
	[SerializeField]
	[Header("Entry Settings")]
	private GuildLeaderboardEntry m_leaderboardEntryPrefab;

	[SerializeField]
	private GuildPointRewardEntry m_rewardEntryPrefab;

	[SerializeField]
	private Transform m_rewardEntryParent;

	[SerializeField]
	private CullToRect m_entryList;

	/// <summary>
	/// Pool of leaderboard entry objects, created in Awake under this transform and cleared in
	/// OnDestroy.
	/// </summary>
	private CullGameObjectPool	m_entryPool;
	/// <summary>
	/// Maps each member object to its node, and it is rebuilt from scratch on every member reply.
	/// It is used to skip a member object that appears twice in the same reply.
	/// </summary>
	private Dictionary<EverGuildMemberInfo, LeaderboardCullNodeData> m_entries = new Dictionary<EverGuildMemberInfo, LeaderboardCullNodeData>();
	private LeaderboardComparer m_comparer = new LeaderboardComparer();
	private List<GuildPointRewardEntry> m_rewardEntryList = new List<GuildPointRewardEntry>();

	[SerializeField]
	protected ScrollRect m_scrollRect;

	/// <summary>
	/// Seconds between countdown updates, reset by UpdateTime to 60 or 1.
	/// </summary>
	private float m_updateTime = 60f;
	/// <summary>
	/// Counts up toward m_updateTime and is reset only in UpdateTime.
	/// </summary>
	private float m_timer = 0f;
	/// <summary>
	/// Counts up toward the client constant RefreshGuildLeaderboardTime for the periodic full
	/// refresh.
	/// </summary>
	private float m_refreshTimer = 0f;
	/// <summary>
	/// Seconds left until the next reward time, as computed by the last UpdateTime call.
	/// </summary>
	private double m_eventSecondsRemaining = 0;

	private void Awake()
	{
		// The pool must exist before any Refresh, because the nodes built in OnRefreshMembers take
		// it. A missing prefab gives the pool a null object.
		m_entryPool = new CullGameObjectPool((m_leaderboardEntryPrefab != null) ? m_leaderboardEntryPrefab.gameObject : null, transform);
		// Both subscriptions are removed in OnDestroy.
		GuildManager.OnLocalGuildUpdated += OnLocalGuildUpdated;

		EverMailFactory.OnGuildEventRewardAdded += OnGuildReward;
	}

	private void OnDestroy()
	{
		GuildManager.OnLocalGuildUpdated -= OnLocalGuildUpdated;
		EverMailFactory.OnGuildEventRewardAdded -= OnGuildReward;

		if (m_entryPool != null)
		{
			m_entryPool.Clear();
		}
	}

	private void Update()
	{
		m_timer += Time.deltaTime;
		m_refreshTimer += Time.deltaTime;

		if (m_timer >= m_updateTime)
		{
			UpdateTime();

			// One second or less left means the reward time has been reached. The calculating
			// state is shown, and a refresh follows three seconds later to pick up the new data.
			if (m_eventSecondsRemaining <= 1)
			{
				ShowCalculatingRewards(true);
				StartCoroutine(ForceUpdateGuildEventCR());
			}
		}

		// This timer is separate from the countdown, so the member list is reloaded on its own
		// interval whatever the time left.
		if (m_refreshTimer >= MonoSingleton<GameClient>.Instance.ClientConstants.RefreshGuildLeaderboardTime)
		{
			m_refreshTimer = 0;
			Refresh();
		}
	}

	private void OnEnable()
	{
		if (m_initialized)
		{
			if (OnLeaderboardTabOpened != null)
			{
				OnLeaderboardTabOpened(); //Notify listeners that Leaderboard tab has been opened.
			}
		}
	}

	/// <summary>
	/// The order is reward tiers first, then Refresh, then OnGuildReward, so reward messages
	/// already in the mailbox at this point are shown at once.
	/// </summary>
	public override void Initialize(GuildMenuUI a_menuUI)
	{
		base.Initialize(a_menuUI);
		CreateEntries(MonoSingleton<GameClient>.Instance.ClientConstants.GuildPointTemplate.RewardTiers);
		Refresh();

		OnGuildReward();
	}

	public override void Refresh()
	{
		base.Refresh();

		UpdateTime();

		// The icon stays hidden until OnImageLoaded gets a texture.
		UIUtils.SetActive(m_guildIcon, false);
		UpdateBanner(EverGuildManager.Instance().LocalGuildInfo.BannerImageUrl);
		UpdateScore();
		UIUtils.SetActive(m_helpButtonAlert, !GuildPersistManager.Instance.GuildData.SeenGuildLeaderboardHelp);

		if (EverGuildManager.Instance().LocalPlayerIsGuildMember)
		{
			// Asks for a fresh copy of the local guild with no callback. The member list is
			// requested only when the local player belongs to a guild.
			EverGuildManager.Instance().GetPlayerGuild(null);
			EverGuildManager.Instance().GetMembers(EverGuildManager.Instance().LocalGuildInfo.GuildID, OnRefreshMembers);
        }
	}

	/// <summary>
	/// On an error it logs and returns, which leaves the list on screen as it was.
	/// </summary>
	private void OnRefreshMembers(GuildErrorCode a_errorCode, List<GuildMemberInfo> a_members)
	{
		if (a_errorCode != GuildErrorCode.None)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "Could not retrieve members. Error code: " + a_errorCode);
			return;
		}

		// Both collections are emptied so the list is rebuilt entirely from this reply.
		m_entries.Clear();
		m_entryList.Clear();
		LeaderboardCullNodeData nodeData = null;

        for (int i = 0; i < a_members.Count; ++i)
		{
			EverGuildMemberInfo cast_info = a_members[i] as EverGuildMemberInfo;
			if (m_entries.TryGetValue(cast_info, out nodeData) && nodeData != null)
			{
                continue;
			}

            // Construct a new tracking db.
            nodeData = new LeaderboardCullNodeData(cast_info, m_entryPool);

            m_entries.Add(cast_info, nodeData);
            m_entryList.AddCullNode(nodeData);
        }
		//Order leaderboard data
		m_entryList.SortNodes(m_comparer);

		// Ranks are read from sibling indices, which are set one frame later.
		StartCoroutine(DetermineRanksCR());
	}

	/// <summary>
	/// The calculating notice and the timer text are never shown together.
	/// </summary>
	private void ShowCalculatingRewards(bool a_show)
	{
		UIUtils.SetActive(m_calculatingRewardsObject, a_show);
		UIUtils.SetActive(m_timerText, !a_show);
	}

	private void UpdateScore()
	{
		if (m_scoreText != null)
			m_scoreText.text = EverGuildManager.Instance().LocalGuildInfo.Score.ToString();
	}

	/// <summary>
	/// Called once from Initialize. Each reward tier gets one entry parented under
	/// m_rewardEntryParent, in the same order as the tiers.
	/// </summary>
	private void CreateEntries(IList<GuildPointTemplate.RewardTier> a_rewardDatas)
	{
		if (m_rewardEntryPrefab != null)
		{
			//Iterate through list to create each reward entry.
			for (int i = 0; i < a_rewardDatas.Count; ++i)
			{
				GuildPointTemplate.RewardTier data = a_rewardDatas[i];
				GuildPointRewardEntry rewardEntry = UnityEngine.Object.Instantiate(m_rewardEntryPrefab);
				if (rewardEntry != null)
				{
					m_rewardEntryList.Add(rewardEntry); // Add to our reward list
					rewardEntry.RefreshView(data); //Refresh view of reward entry
					// Entries in the first half get true. With 5 tiers, 5 / 2 is 2, so indices 0
					// and 1 get true and indices 2 to 4 get false.
					rewardEntry.SetTooltipInfo(i < a_rewardDatas.Count / 2); // We want to display the tooltip on either the left or the right half pending on the index of data.
					rewardEntry.transform.SetParent(m_rewardEntryParent, false); //Parent the reward entry to Hlayout group for alignment.
				}
			}
		}
	}

	/// <summary>
	/// Waiting one frame lets the sorted nodes settle into their sibling order before RefreshRank
	/// reads it.
	/// </summary>
	protected IEnumerator DetermineRanksCR()
    {
        // wait for a frame for the UI to adjust to the new data
        yield return null;

        // scroll to the top
        if (m_scrollRect != null)
		{
			m_scrollRect.verticalNormalizedPosition = 1f;
		}

        // refresh the ranks
        foreach (LeaderboardCullNodeData data in m_entryList.CullNodes)
		{
			data.RefreshRank();
		}
	}

	private void UpdateBanner(string a_bannerURL)
	{
		// The icon texture arrives later through OnImageLoaded, while the banner material is
		// looked up from the same URL straight away.
		EverGuildManager.Instance().LoadBannerImage(a_bannerURL, OnImageLoaded);
		if (m_bannerImage != null)
		{
			m_bannerImage.material = MonoSingleton<GameClient>.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(a_bannerURL);
		}
	}

	private void OnImageLoaded(Texture2D a_texture)
	{
		if (m_guildIcon != null)
		{
			m_guildIcon.texture = a_texture;
			UIUtils.SetActive(m_guildIcon, true);
		}
	}

	private IEnumerator ForceUpdateGuildEventCR()
	{
		yield return new WaitForSeconds(3f);//Wait for Data Change to go through.
		Refresh(); //Force Guild Refresh data.
	}

	/// <summary>
	/// Computes the seconds left as the next reward time minus server time, with the same CSR hour
	/// and minute offset that GetNextRewardTime adds. For example, 5400 seconds left keeps the
	/// 60-second interval, and 1800 seconds left switches it to 1 second.
	/// </summary>
	private void UpdateTime()
	{
		string eventTime = string.Empty;

        DateTime dt = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();
		DateTime newUpateTime = GetNextRewardTime();

		EverGuildInfo guildInfo = EverGuildManager.Instance().LocalGuildInfo as EverGuildInfo;
		if (guildInfo != null && guildInfo.GuildData != null)
		{
			if (guildInfo.GuildData.CsrWeeklyRewardAddedTimeHours != 0)
			{
				dt = dt.AddHours(guildInfo.GuildData.CsrWeeklyRewardAddedTimeHours);
			}

			if (guildInfo.GuildData.CsrWeeklyRewardAddedTimeMinutes != 0)
			{
				dt = dt.AddMinutes(guildInfo.GuildData.CsrWeeklyRewardAddedTimeMinutes);
			}
		}

		m_eventSecondsRemaining = (newUpateTime - dt).TotalSeconds;
		eventTime = EverUIUtils.FormatTime((float)m_eventSecondsRemaining);

		if (m_timerText != null)
		{
			m_timerText.MadLibs.AddArg("Timer", eventTime);
			m_timerText.RefreshText();
		}

		m_updateTime = (m_eventSecondsRemaining > SECONDS_PER_HOUR) ? 60 : 1; // 1 minute cycle if m_eventSecondsRemaining is higher than 1 hour, 1 second if lower
		m_timer = 0f;
	}

	/// <summary>
	/// Creates the RandomItemPackPopUpUI when player achieves a reward for the Guild Leaderboard.
	/// </summary>
	/// <param name="a_playerScore"></param>
	private void CreateRewardScreen(int a_playerScore)
	{
		// Every tier with PointsNeeded at or below the score adds its reward, so tiers build on
		// each other. For example, tiers of 100, 250 and 500 with a score of 300 give the first
		// two rewards.
		List<CommonDisplayData> commonDisplayList = new List<CommonDisplayData>();
		List<ItemAsset> itemAssetList = new List<ItemAsset>();
		for (int i = 0; i < MonoSingleton<GameClient>.Instance.ClientConstants.GuildPointTemplate.RewardTiers.Count; i++)
		{
			if (a_playerScore >= MonoSingleton<GameClient>.Instance.ClientConstants.GuildPointTemplate.RewardTiers[i].PointsNeeded)
			{
				CreateReward(MonoSingleton<GameClient>.Instance.ClientConstants.GuildPointTemplate.RewardTiers[i].Reward, commonDisplayList, itemAssetList);
			}
		}

		if (commonDisplayList.CountOrZero() > 0 || itemAssetList.CountOrZero() > 0)
		{
			// Display data and item assets can both go to the same popup through two Init calls.
			RandomItemPackPopUp popupUI = RandomItemPackPopUp.Create(RandomItemPackPopUp.PopupType.GUILD);

			if (popupUI != null)
			{
				if (commonDisplayList.CountOrZero() > 0)
				{
					popupUI.Init(commonDisplayList);
				}

				if (itemAssetList.CountOrZero() > 0)
				{
					popupUI.Init(itemAssetList);
				}
			}            
		}
		else
		{
			//Show player notice on missed out rewards.
			GenericPopupControl.DisplayWindow(null, MonoSingleton<TimeGateManager>.Instance.CollectNoAwardsText.Text, GenericPopupControl.ButtonType.OK);
		}
	}

	/// <summary>
	/// Chooses a path by creator type. An ItemPackCreator gives a list of IDs, which are turned
	/// into item assets; an ItemCreator gives one ItemAsset; any other creator's display data gets
	/// the reward quantity written into it. It returns false only when no creator is found, and it
	/// returns true even after logging an unexpected object type.
	/// </summary>
	private bool CreateReward(Platform.LootTables.LootEntrySKU a_reward, List<CommonDisplayData> a_displayList, List<ItemAsset> a_itemList)
	{
		EverStoreCreator creator = EverStoreManager.GetCreator(a_reward.Key);
		if (creator == null)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "CreateReward - Failed to GetCreator for - " + a_reward.Key);
			return false;
		}

		Store.Creator.StoreCreateParams createParams = new Store.Creator.StoreCreateParams(a_reward.Quantity);
		object createObject = creator.Create(createParams);
		if (creator is ItemPackCreator)
		{
			ItemPackCreator itemCreator = creator as ItemPackCreator;
			List<int> ids = createObject as List<int>;
			if (ids == null)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, "CreateReward - Expected ItemPackCreator object type of List<int> - " + createObject);
			}
			else
			{
				List<ItemAsset> itemAssets = itemCreator.ConvertTIDListToItemAssetList(ids);
				a_itemList.AddRange(itemAssets);
			}
			return true;
		}

		if (creator is ItemCreator)
		{
			ItemAsset item = createObject as ItemAsset;
			if (item == null)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, "CreateReward - Expected ItemCreator object type of ItemAsset - " + createObject);
			}
			else
			{
				a_itemList.Add(item);
			}
			return true;
		}

		List<CommonDisplayData> commonList = creator.GetDisplayData(createObject);
		foreach (CommonDisplayData data in commonList)
		{
			data.m_quantity = a_reward.Quantity;
		}

		a_displayList.AddRange(commonList);
		return true;
	}

	private void OnGuildReward()
	{
		if (EverMailboxManager.Instance.GuildEventRewardMessages.Count <= 0)
		{
			return;
		}

		// Reads the score from the first message whose value is not null, and only that one
		// message's score sets the rewards shown.
		EverMailFactory.EverGuildEventRewardMessage gErm = EverMailboxManager.Instance.GuildEventRewardMessages.Find(r => r.Value != null).Value;

		// Refresh the local guild
		EverGuildManager.Instance().GetPlayerGuild(null);

        //hide calculating screen
        ShowCalculatingRewards(false);
        // refresh the guild window
        Refresh();
        
        CreateRewardScreen(gErm.Score); // Generate Reward Screen

		// The messages are copied into a separate list before deletion, so DeleteMessage is never
		// called while the mailbox collection is being enumerated.
		List<EverMailFactory.EverGuildEventRewardMessage> messagesToDelete = new List<EverMailFactory.EverGuildEventRewardMessage>();
		
		//Currently we are deleting all existing messages for guild reward.
		foreach (var message in EverMailboxManager.Instance.GuildEventRewardMessages.Values)
		{
			messagesToDelete.Add(message);
		}

		foreach (var mail in messagesToDelete)
		{
			EverMailboxManager.Instance.DeleteMessage(mail, null);
		}
	}

	public void OnHelpButton()
	{
		// The alert is hidden at once, and the seen flag is written to persistence only the first
		// time.
		UIUtils.SetActive(m_helpButtonAlert, false);

		if (!GuildPersistManager.Instance.GuildData.SeenGuildLeaderboardHelp)
		{
			GuildPersistManager.Instance.GuildData.SeenGuildLeaderboardHelp = true;
			GuildPersistManager.Instance.WriteToPersistence();
		}

		GuildRulesPopupUI.Create(MonoSingleton<GameClient>.Instance.ClientConstants.GuildRulesData.LeaderboardRules, GuildMenuUI.Instance.transform);
	}

	/// <summary>
	/// A lighter update than Refresh: it redraws the reward tiers, score and banner, but leaves the
	/// member list and timer alone.
	/// </summary>
	private void OnLocalGuildUpdated()
	{
		if (EverGuildManager.Instance().LocalPlayerIsGuildMember)
		{
			GuildInfo guildInfo = EverGuildManager.Instance().LocalGuildInfo;

			foreach (GuildPointRewardEntry entry in m_rewardEntryList)
			{
				entry.RefreshView();
			}

			UpdateScore();
			UpdateBanner(guildInfo.BannerImageUrl);

		}
	}

	/// <summary>
	/// Shows the reward popup for any number of points without reading or deleting mail.
	/// </summary>
	public void CSRCreateRewardScreen(int a_points)
	{
		CreateRewardScreen(a_points);
	}


	/// <summary>
	/// Returns the next time the rewards get awarded, used for the timer to be correct in the Leaderboard
	/// </summary>
	/// <returns></returns>
	private static DateTime GetNextRewardTime()
    {
		// Shifts server time by the CSR offset and then steps forward one day at a time until
		// GuildEventEndDay, which takes 0 to 6 steps. GuildEventEndTime is used as an hour, so it
		// must be 0 to 23 for the DateTime constructor.
		DateTime dt  = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();

		EverGuildInfo guildInfo = EverGuildManager.Instance().LocalGuildInfo as EverGuildInfo;
		if (guildInfo != null && guildInfo.GuildData != null)
		{
			if (guildInfo.GuildData.CsrWeeklyRewardAddedTimeHours != 0)
			{
				dt = dt.AddHours(guildInfo.GuildData.CsrWeeklyRewardAddedTimeHours);
			}

			if (guildInfo.GuildData.CsrWeeklyRewardAddedTimeMinutes != 0)
			{
				dt = dt.AddMinutes(guildInfo.GuildData.CsrWeeklyRewardAddedTimeMinutes);
			}
		}

		DateTime newDate = dt;
		DayOfWeek dayToCheck = MonoSingleton<GameClient>.Instance.ClientConstants.GuildEventEndDay;
		int timeToCheck = MonoSingleton<GameClient>.Instance.ClientConstants.GuildEventEndTime;

		//Invariant calendar is used so the day of week does not depend on the local region
		DayOfWeek dayOfWeek = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(newDate);

		//Get next day of week
		while (dayOfWeek != dayToCheck)
		{
			newDate = newDate.AddDays(1);
			dayOfWeek = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(newDate);
		}

		//If new date is in the future
		if ((newDate - dt).TotalDays > 0)
		{
			newDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, timeToCheck, 0, 0);

			return newDate;
		}

		//Checks for near future rewards.
		DateTime startOfWeek = new DateTime(newDate.Year, newDate.Month, newDate.Day, 0, 0, 0);

		//if times is earlier in the day then return today
		if ((newDate - startOfWeek).TotalHours < timeToCheck)
		{
			newDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, timeToCheck, 0, 0);

			return newDate;
		}

		//Add a week
		newDate = newDate.AddDays(7);
		newDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, timeToCheck, 0, 0);

		return newDate;
	}
}
