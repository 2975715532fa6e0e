/*
 * Builds and plays the end-of-game rewards window, which lists the rewards earned one row at a
 * time. DisplayRewards reuses or creates a single shared window, attaches it to a canvas and calls
 * Init. Init turns each reward into a RewardDisplayData entry, with text from the matching
 * RewardDef and an icon looked up by template ID. A coroutine then creates one pooled row per
 * entry with a timed delay between rows. The continue button or the back-button event closes the
 * window. The close plays the close animations, waits, destroys the window and then calls the
 * close handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Platform.Logging;
using Platform.Utility;

public class NewGameRewardsControl : MonoBehaviour
{
#region constants

	/// <summary>
	/// Template ID that AssetFactory uses to create the window, both in Preload and in
	/// DisplayRewards.
	/// </summary>
	public const int NEW_GAME_REWARDS_CONTROL_TID = 1958581704;

#endregion
#region inspector fields

	[SerializeField] private ScrollRect m_rewardsScrollRect;
	[SerializeField] private VerticalLayoutGroup m_rewardLayoutGroup;
	[SerializeField] private GameObject m_rewardItemPrefab;

	/// <summary>
	/// GetDef searches this list by reward type and takes the first match. If a type has no entry,
	/// an error is logged and that reward is left out of the window.
	/// </summary>
	[SerializeField] private List<RewardDef> m_rewardDefs;

	[Header("Timings")]
	[SerializeField] private float m_removeAfterCloseTime = 0.5f;
	/// <summary>
	/// Delay between the window opening and the first reward row appearing.
	/// </summary>
	[SerializeField] private float m_rewardDisplayStartWaitTime = 0.5f;
	/// <summary>
	/// Wait after each row before the next one is created.
	/// </summary>
	[SerializeField] private float m_rewardDisplayTimeBetween = 0.5f;
	
	[Header("Animators")]
	[SerializeField] private Animator m_animatorBanner;
	[SerializeField] private Animator m_animatorButton;
	[SerializeField] private Animator m_animatorRewards;
	/// <summary>
	/// The same trigger name is fired on the banner, button and rewards animators when the window
	/// closes.
	/// </summary>
	[SerializeField] private string m_animClose = "Close";

	[Header("Sounds")]
	[SerializeField] private GlobalSoundGroup m_bannerOpenSound;
	[SerializeField] private GlobalSoundGroup m_bannerCloseSound;

#endregion
#region fields

	/// <summary>
	/// Init appends entries to this list and the display coroutine reads them in order, so rows
	/// appear in the order of the Add calls.
	/// </summary>
	List<RewardDisplayData> m_rewardDisplayList = new List<RewardDisplayData>();

	System.Action m_closeHandler;

	/// <summary>
	/// Set by Init. OnBackButton ignores the back button until it is set, so a window that was
	/// preloaded but never shown does not react.
	/// </summary>
	bool m_displayed = false;

	// Set once the close has started, so it only runs once.
	bool m_isClosing = false;

#endregion
#region reward def

	[System.Serializable]
	public class RewardDef
	{
		public enum RewardType
		{
			HeroLevel,
			Spirits,
			Timescar,
			Spell,
			Item,
			World,
			HeroUnlock,
			Star,
			Essence,
			SkillPoint,
			GuildPoint
		}

		public RewardType Type
		{
			get { return m_type; }
		}

		public LocalizationText Text
		{
			get { return m_text; }
		}

		public int IconTID
		{
			get { return m_iconTID; }
		}

		[SerializeField] private RewardType m_type;
		[SerializeField, TemplateIDField(typeof(SpriteDisplayData), "Icon TID", "Icon TID")] private int m_iconTID;
		[SerializeField] private LocalizationText m_text;
	}

#endregion
#region reward data

	/// <summary>
	/// Data for one reward row. m_displayBeh is filled in when the row is created and stays null if
	/// creating the row failed.
	/// </summary>
	public class RewardDisplayData
	{
		public string m_displayText;
		public Sprite m_displayIcon;
		public NewGameRewardItem m_displayBeh = null;
	}

#endregion

	/// <summary>
	/// Shared window. Under Unity's overloaded equality, a destroyed window compares equal to null,
	/// so the next DisplayRewards call creates a fresh one after a close.
	/// </summary>
	public static NewGameRewardsControl sm_instance = null;

	private static string SUBSYSTEM = "NewGameRewardsControl";

	/// <summary>
	/// Creates the shared window ahead of time and asks the texture render requester to prepare the
	/// reward row prefab. If creation fails, it returns quietly and DisplayRewards tries again
	/// later.
	/// </summary>
	public static void Preload()
	{
		sm_instance = AssetFactory.Instance().InstantiateComponent<NewGameRewardsControl>(NEW_GAME_REWARDS_CONTROL_TID);

		if (sm_instance == null)
		{
			return;
		}

		Singleton<TextureRenderRequester>.Instance().IssueTextureRequest(sm_instance.m_rewardItemPrefab);
	}

	/// <summary>
	/// Returns the shared window after filling it, or null if it could not be created. The close
	/// handler runs once the window has been destroyed after a close.
	/// </summary>
	public static NewGameRewardsControl DisplayRewards(bool a_starEarned, BigInteger a_essenceEarned, BigInteger a_skillPointsEarned, int a_guildPointsEarned,
		HeroTemplateAsset a_heroUnlocked, bool a_firstCompletion, List<int> a_itemTIDRewards, System.Action a_closeHandler)
	{
		if (sm_instance == null)
		{
			sm_instance = AssetFactory.Instance().InstantiateComponent<NewGameRewardsControl>(NEW_GAME_REWARDS_CONTROL_TID);

			if (sm_instance == null)
			{
				Logger.LogError(SUBSYSTEM, "DisplayRewards - Unable to create object using TID - " + NEW_GAME_REWARDS_CONTROL_TID);
				return null;
			}
		}

		RectTransform instanceRT = sm_instance.GetComponent<RectTransform>();
		// Uses the UI manager's canvas when the game and its UI manager exist, and otherwise the
		// first Canvas found in the scene.
		Transform parent = (Game.instance != null && Game.instance.uiManager != null) ? Game.instance.uiManager.Canvas.transform : (FindObjectOfType(typeof(Canvas)) as Canvas).transform;

		EverUIUtils.SetParent(instanceRT, parent);

		sm_instance.Init(a_starEarned, a_essenceEarned, a_skillPointsEarned, a_guildPointsEarned, a_heroUnlocked, a_firstCompletion, a_itemTIDRewards, a_closeHandler);

		return sm_instance;
	}

	/// <summary>
	/// The order of the checks below sets the order of the rows: star, essence, skill points, hero,
	/// spirits and timescar, guild points, then items in list order.
	/// </summary>
	private void Init(bool a_starEarned, BigInteger a_essenceEarned, BigInteger a_skillPointsEarned, int a_guildPointsEarned,
		HeroTemplateAsset a_heroUnlocked, bool a_firstCompletion, List<int> a_itemTIDRewards, System.Action a_closeHandler)
	{
		m_closeHandler = a_closeHandler;
		m_displayed = true;

		if (a_starEarned)
		{
			AddStar(1);
		}

		// Essence and skill points get a row whenever their definitions exist, even when the
		// amount earned is zero.
		AddEssence(a_essenceEarned);

		AddSkillPoints(a_skillPointsEarned);

		if (a_heroUnlocked != null)
		{
			AddHeroUnlocked(a_heroUnlocked);
		}

		// A first completion adds two text-only rows, spirits and timescar.
		if (a_firstCompletion)
		{
			AddSpirit();
			AddTimescar();
		}

		// Guild points get a row only when the amount is positive. Zero or a negative amount is
		// left out.
		if (a_guildPointsEarned > 0)
		{
			AddGuildPoints(a_guildPointsEarned);
		}
		
		if (a_itemTIDRewards != null)
		{
			for (int i = 0; i < a_itemTIDRewards.Count; ++i)
			{
				int itemTID = a_itemTIDRewards[i];
				AddItem(itemTID);
			}
		}

		m_bannerOpenSound.Play();
		// The rows are shown by this coroutine, so Init returns before any row exists.
		StartCoroutine(DisplayRewards());
	}

	/// <summary>
	/// With the default 0.5 s timings and three rewards, rows appear at about 0.5 s, 1.0 s and 1.5
	/// s, each plus a frame per earlier row. Scrolling is enabled again at about 2.0 s plus three
	/// frames.
	/// </summary>
	private IEnumerator DisplayRewards()
	{
		yield return new WaitForSeconds(m_rewardDisplayStartWaitTime);

		if (m_rewardsScrollRect == null)
		{
			Logger.LogError(SUBSYSTEM, "Scroll Rect is not referenced!");
		}
		else
		{ 
			// The scroll rect stays disabled while rows are being added, so the user cannot scroll
			// during the reveal.
			m_rewardsScrollRect.enabled = false;
		}

		for (int i = 0; i < m_rewardDisplayList.Count; ++i)
		{
			RewardDisplayData displayData = m_rewardDisplayList[i];

			if (displayData != null)
			{
				displayData.m_displayBeh = CreateReward(displayData);
				// Waiting one frame lets the layout group place the new row before the scroll
				// position is set.
				yield return null;

				if (m_rewardsScrollRect != null)
				{
					// For a vertical list, a normalized position of zero scrolls to the bottom, so
					// the newest row is in view.
					m_rewardsScrollRect.normalizedPosition = Vector2.zero;
				}

				yield return new WaitForSeconds(m_rewardDisplayTimeBetween);
			}
		}

		if (m_rewardsScrollRect != null)
		{
			m_rewardsScrollRect.enabled = true;
		}
	}

	/// <summary>
	/// Destroy is requested before the close handler is called. Unity removes the object at the end
	/// of the frame, so the handler still runs.
	/// </summary>
	private IEnumerator RemoveWindow()
	{
		yield return new WaitForSeconds(m_removeAfterCloseTime);

		Destroy(gameObject);

		if (m_closeHandler != null)
		{
			m_closeHandler();
		}
	}

	public void HandleContinueClick()
	{
		PlayClose();
	}
	
	/// <summary>
	/// Plays the close sound, fires the close trigger on each assigned animator, stops the reward
	/// confetti when an EndOfGameManager exists, then starts the delayed removal.
	/// </summary>
	private void PlayClose()
	{
		if (m_isClosing)
		{
			return;
		}
		m_isClosing = true;

		m_bannerCloseSound.Play();

		if (m_animatorBanner != null)
		{
			m_animatorBanner.SetTrigger(m_animClose);
		}

		if (m_animatorButton != null)
		{
			m_animatorButton.SetTrigger(m_animClose);
		}

		if (m_animatorRewards != null)
		{
			m_animatorRewards.SetTrigger(m_animClose);
		}
		if (EndOfGameManager.HasInstance)
		{
			EndOfGameManager.Instance.StopRewardConfettiFX();
		}

		StartCoroutine(RemoveWindow());
	}

	/// <summary>
	/// Returns the first definition with the given type, or null if none has it.
	/// </summary>
	private RewardDef GetDef(RewardDef.RewardType a_rewardType)
	{
		return m_rewardDefs.Find((RewardDef a_entry) => { return a_entry.Type == a_rewardType; });
	}

	private void AddStar(int a_stars)
	{
		RewardDef def = GetDef(RewardDef.RewardType.Star);
		if (def == null)
		{
			Logger.LogError(SUBSYSTEM, "Failed to find \"Star\" reward definition");
			return;
		}

		// The localized text is formatted with the star count under the key "Amount". Init always
		// passes 1.
		L10N.MadlibBlock blocks = new L10N.MadlibBlock();
		blocks.AddArg<int>("Amount", a_stars);

		AddReward(def.Text.GetStringWithFormat(blocks), def.IconTID);
	}

	private void AddEssence(BigInteger a_essence)
	{
		RewardDef def = GetDef(RewardDef.RewardType.Essence);
		if (def == null)
		{
			Logger.LogError(SUBSYSTEM, "Failed to find \"Essence\" reward definition");
			return;
		}

		L10N.MadlibBlock blocks = new L10N.MadlibBlock();
		blocks.AddArg<string>("Amount", a_essence.ToDisplayString());

		AddReward(def.Text.GetStringWithFormat(blocks), def.IconTID);
	}

	private void AddSkillPoints(BigInteger a_skillPoints)
	{
		RewardDef def = GetDef(RewardDef.RewardType.SkillPoint);
		if(def == null)
		{
			Logger.LogError(SUBSYSTEM, "Failed to find \"SkillPoint\" reward definition");
			return;
		}

		L10N.MadlibBlock blocks = new L10N.MadlibBlock();
		blocks.AddArg<string>("Amount", a_skillPoints.ToDisplayString());
		
		AddReward(def.Text.GetStringWithFormat(blocks), def.IconTID);
	}

	private void AddGuildPoints(int a_guildPoints)
	{
		RewardDef def = GetDef(RewardDef.RewardType.GuildPoint);
		if (def == null)
		{
			Logger.LogError(SUBSYSTEM, "Failed to find \"GuildPoint\" reward definition");
			return;
		}

		L10N.MadlibBlock blocks = new L10N.MadlibBlock();
		blocks.AddArg<int>("Amount", a_guildPoints);

		// The guild point icon comes from the client constants, not from the definition's IconTID.
		AddReward(def.Text.GetStringWithFormat(blocks), GameClient.Instance.ClientConstants.GuildPointTemplate.GuildPointSprite);
	}

	private void AddHeroUnlocked(HeroTemplateAsset a_hero)
	{
		RewardDef def = GetDef(RewardDef.RewardType.HeroUnlock);
		if(def == null)
		{
			Logger.LogError(SUBSYSTEM, "Failed to find \"HeroUnlock\" reward definition");
			return;
		}

		L10N.MadlibBlock blocks = new L10N.MadlibBlock();
		blocks.AddArg<string>("Hero", a_hero.DisplayName);

		// The hero's own display name and portrait icon are used, so the definition supplies only
		// the text.
		AddReward(def.Text.GetStringWithFormat(blocks), a_hero.PortraitIcon);
	}

	private void AddSpirit()
	{
		RewardDef def = GetDef(RewardDef.RewardType.Spirits);
		if(def == null)
		{
			Logger.LogError(SUBSYSTEM, "Failed to find \"Spirits\" reward definition");
			return;
		}

		// Spirit and timescar rows use the definition's text as it is, with no formatting
		// arguments.
		AddReward(def.Text.Text, def.IconTID);
	}

	private void AddTimescar()
	{
		RewardDef def = GetDef(RewardDef.RewardType.Timescar);
		if(def == null)
		{
			Logger.LogError(SUBSYSTEM, "Failed to find \"Timescar\" reward definition");
			return;
		}

		AddReward(def.Text.Text, def.IconTID);
	}

	/// <summary>
	/// A null TID, or an item that InventoryManager cannot find, is skipped without logging.
	/// </summary>
	private void AddItem(int a_itemTID)
	{
		if (a_itemTID == tid.NULL)
		{
			return;
		}

		ItemAsset item = InventoryManager.FindItemByTID(a_itemTID);
		if (item == null)
		{
			return;
		}

		// Spells use the Spell definition and every other item uses the Item definition. Both are
		// formatted with the item's name under the key "Item".
		RewardDef def = (item is SpellAsset) ? GetDef(RewardDef.RewardType.Spell) : GetDef(RewardDef.RewardType.Item);
		if (def == null)
		{
			Logger.LogError(SUBSYSTEM ,"Failed to find reward definition for the item " + item.Name);
			return;
		}

		L10N.MadlibBlock blocks = new L10N.MadlibBlock();
		blocks.AddArg<string>("Item", item.Name);

		AddReward(def.Text.GetStringWithFormat(blocks), item.IconTID);
	}

	/// <summary>
	/// Resolves the icon template ID through the asset cacher. If no sprite data is found, the row
	/// is still added with a null icon.
	/// </summary>
	private void AddReward(string a_text, int a_sdd)
	{
		SpriteDisplayData sdd = AssetCacher.Instance.CacheAsset<SpriteDisplayData>(a_sdd, 1, AssetCacher.FlushMethod.Remove);
		if (sdd != null)
		{
			AddReward(a_text, sdd.UISprite);
		}
		else
		{
			AddReward(a_text, null);
		}
	}

	private void AddReward(string a_text, Sprite a_icon)
	{
		if (m_rewardDisplayList == null)
		{
			return;
		}

		RewardDisplayData display = new RewardDisplayData();
		display.m_displayText = a_text;
		display.m_displayIcon = a_icon;

		m_rewardDisplayList.Add(display);
	}

	/// <summary>
	/// Takes a row from the pool manager, fills in its text and icon, and parents it under the
	/// layout group. Returns null, after logging, if the prefab is unassigned, the pool returns
	/// nothing, or the object lacks NewGameRewardItem.
	/// </summary>
	private NewGameRewardItem CreateReward(RewardDisplayData a_display)
	{
		if (a_display == null)
		{
			return null;
		}

		if (m_rewardItemPrefab == null)
		{
			Logger.LogError(SUBSYSTEM ,"AddReward - Reward Item Prefab is not assigned");
			return null;
		}

		GameObject newObj = GameClient.Instance.PoolManager.RequestObject(m_rewardItemPrefab, null);
		if (newObj == null)
		{
			Logger.LogError(SUBSYSTEM ,"AddReward - Unable to instantiate object - " + m_rewardItemPrefab);
			return null;
		}

		NewGameRewardItem beh = newObj.GetComponent<NewGameRewardItem>();
		if (beh == null)
		{
			Logger.LogError(SUBSYSTEM ,"AddReward - No NewGameRewardItem behavior on object - " + newObj);
			// An object without the row behaviour is destroyed instead of being left in the scene.
			Destroy(newObj.gameObject);
			return null;
		}

		beh.SetDisplay(a_display.m_displayText, a_display.m_displayIcon);

		EverUIUtils.SetParent(newObj.GetComponent<RectTransform>(), m_rewardLayoutGroup.transform);

		return beh;
	}

	/// <summary>
	/// Sets Complete on the event's back-button data, when present, and then closes the window the
	/// same way the continue button does.
	/// </summary>
	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		if (!m_displayed)
		{
			return;
		}

		var data = a_participant.GetDataByType<BackButtonEventData>();

		if (data != null)
		{
			data.Complete = true;
		}

		PlayClose();
	}

	/// <summary>
	/// The back-button listener is registered only when a GameClient exists. OnDestroy removes it
	/// under the same check.
	/// </summary>
	void Start()
	{
		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	void OnDestroy()
	{
		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}
}
