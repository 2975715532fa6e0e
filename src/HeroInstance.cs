/*
 * Holds one hero's runtime state: a per-hero stats table cloned from a template asset, an
 * instantiated ability, a list of talent instances, a skill bitmask, a quest timer and a relic
 * level. The constructor checks its arguments and then Initialize builds stats, ability and
 * talents in that order; Reset runs the same build again after tearing down objects, and
 * LoadFromPersistence restores saved progress on top of it. Actions such as Awaken, LevelUp,
 * quests, relics and talent purchases change the hero's stats and push contributions into the
 * shared GlobalStats, such as DPT lists, click damage base, click buffs and level totals. They
 * also raise client events. Quest timing is kept as whole seconds since the Unix epoch, measured
 * against server time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Platform.Analytics;
using Platform.Logging;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class HeroInstance
{
	private const string SUBSYSTEM = "HeroInstance";
	public System.Action<HeroInstance> OnAwakenHeroEvent;
	public System.Action OnQuestCompleted = null;
	public System.Action OnRelicApplied = null;
	/// <summary>
	/// Unix epoch in UTC; SecondsSinceEpoch subtracts it from server time so quest start times are
	/// stored as plain second counts.
	/// </summary>
	static private readonly System.DateTime UTC_EPOCH_START = new System.DateTime(1970,1,1,0,0,0,System.DateTimeKind.Utc);
	
	// Template of the Hero
	public HeroTemplateAsset HeroTemplate
	{
		get { return m_heroTemplate; }
	}
	private HeroTemplateAsset m_heroTemplate;

	public HeroStatsTable HeroStats
	{
		get { return m_heroStats; }
	}
	private HeroStatsTable m_heroStats;
	
	private HeroVisual m_heroVisual;
	public HeroAbilityTemplate HeroAbility
	{
		get { return m_ability; }
	}
	private HeroAbilityTemplate m_ability;
	
	// Reference to the HeroIndex from HeroManager GameData.
	// Most of the time, this will match the index in instances list.
	// However, when there are locked heroes, instances will not contain them,
	// but the HeroData list still will.
	// Use this index to access the HeroData
	private int m_heroIndex;
	
	// hold a list of the Hero's talents
	public List<HeroTalentInstance> HeroTalents
	{
		get { return m_talents; }
	}
	private List<HeroTalentInstance> m_talents;
	private List<HeroTalentInstance> m_hiddenTalents;
	/// <summary>
	/// Index of the next talent to buy, which also equals the number of talents bought; it reaches
	/// m_talents.Count once all are bought, and CurrentTalent then returns null.
	/// </summary>
	private int m_currentTalentIndex;
	// When upgrading dps levels, we store the last
	// one we went through so we only apply upgrades to
	// levels that hero did not pass through.
	private long m_lastLevelDPCPerLevelApplied = 1;

	// lets us know if we already counted the hero's
	// contribution to total DPT, so we don't re-apply it
	// more than once per playthrough
	private bool m_heroDPTApplied = false;

	// This is the Transform of the instantiated ability
	// Which was created as a child of the Hero's VisualPrefab
	// and is referenced as a 'target' by the
	// HeroVisual component.  So we end up with dual references
	// back and forth, which is why the reference to
	// the visual prefab is not stored directly in the HeroTemplateAsset
	// and looked up as a child of the visual prefab
	GameObject m_heroInstanceTransformAbility;

	#region Public Properties
	public string DebugName
	{
		get { return (m_heroTemplate != null) ? m_heroTemplate.DebugName : "<NO_TEMPLATE>"; }
	}
	
	public long HeroIndex
	{
		get
		{
			return(m_heroStats.HeroIndex.Value);
		}
	}

	public long HeroLevel
	{
		get
		{
			return(m_heroStats.HeroLevel.Value);
		}
	}

	public long HeroNextLevel
	{
		get
		{
			return(m_heroStats.HeroNextLevel.Value);
		}
	}

	public BigInteger HeroDPT
	{
		get
		{
			BigInteger retVal = m_heroStats.HeroDPT;
			return(retVal);
		}
	}

	public BigInteger HeroDisplayDPT
	{
		get
		{
			BigInteger retVal = m_heroStats.HeroDisplayDPT;
			return(retVal);
		}
	}
	
	public BigInteger HeroDPTNextLevel
	{
		get
		{
			BigInteger retVal = m_heroStats.HeroDPTNextLevel;
			return(retVal);
		}
	}
	
	public BigInteger HeroDisplayDPTNextLevel
	{
		get
		{
			BigInteger retVal = m_heroStats.HeroDisplayDPTNextLevel;
			return(retVal);
		}
	}

	public long HeroQuestEarlyCompletionCost
	{
		get
		{
			// Read from a shared global stat, so every hero reports the same rush cost;
			// UpdateEarlyCompletionCost writes this hero's remaining time into GlobalStats before
			// the cost is read.
			return(GlobalStats.HeroQuestRushCost);
		}
	}
	
	
	public long CompletedQuests
	{
		get
		{
			return(m_heroStats.HeroQuestsCompleted);
		}
	}
	
	public BigInteger QuestEssenceToReward
	{
		get
		{
			return((BigInteger)m_heroStats.HeroQuestEssenceToReward);
		}
		set
		{
			m_heroStats.HeroQuestEssenceToReward.Set(value);
		}
	}

	public int CurrentTalentIndex
	{
		get	{return m_currentTalentIndex;}
	}
	
	/// <summary>
	/// True only when the lifetime awaken count is exactly 1; Awaken increments the count before
	/// reading this, so the first awaken reports true.
	/// </summary>
	public bool IsFirstLifetimeAwaken
	{
		get	{return m_heroStats.HeroLifetimeAwakens == 1;}
	}
	
	public bool IsLockableHero
	{
		get	{return m_heroTemplate.Unlockable;}
	}
	
	public bool IsLegendaryUnlocked
	{
		get	{return HasCompletedQuest;}
	}
	
	public bool IsRelicUpgraded
	{
		get {return HeroStats.HeroRelicLevel > 0;}
	}
	
	public bool QuestUnlocked
	{
		get { return IsUnlocked; }
	}

	public bool CanCastQuest { get { return QuestUnlocked; } }
	
	public bool HasActiveQuest
	{
		get
		{
			return((m_heroStats.HeroQuestActive != 0));
		}
		set 
		{
			m_heroStats.HeroQuestActive.Set ( value ? 1 : 0 );
		}
	}
	
	public bool HasCompletedQuest
	{
		get
		{
			return(CompletedQuests > 0);
		}
	}
	
	public bool UseHeroDPT
	{
		get { return m_heroTemplate.UseHeroDPT; }
	}

	public bool HeroVisualActive
	{
		get { return m_heroVisual != null; }
	}

	public HeroVisual VisualInstance
	{
		get {return m_heroVisual;}
	}

	/// <summary>
	/// Creates the visual only once; later calls keep the existing one, including after Reset,
	/// which hides the visual but keeps the reference.
	/// </summary>
	public void CreateVisualInstance()
	{
		if (m_heroVisual == null)
		{
			m_heroVisual = CreateHeroVisual();
		}
	}

	#endregion

	public HeroInstance(HeroTemplateAsset a_template, int a_index)
	{
		// On a null template or negative index it logs and returns without calling Initialize, so
		// the stats table, ability and talents are left null.
		if (a_template == null || a_index < 0)
		{
			Logger.LogError(SUBSYSTEM, 
				string.Format("HeroInstance() - Invalid HeroTemplate[{0}] with Index[{1}]",a_template,a_index));
			return;
		}

		m_heroTemplate = a_template;
		m_heroIndex = a_index;

		Initialize();
	}
	
	/// <summary>
	/// Writes a_level into the hero's stored next level and only then reads the next-level DPT, so
	/// the value matches a_level; the stored next level stays changed after the call returns.
	/// </summary>
	public BigInteger HeroDPTAtLevel(long a_level)
	{	
		if (a_level != HeroNextLevel)
		{
			m_heroStats.HeroNextLevel.Set(a_level);
		}
		BigInteger dpt = m_heroStats.HeroDPTNextLevel;
		return dpt;
	}
	
	public BigInteger HeroDisplayDPTAtLevel(long a_level)
	{
		if (a_level != HeroNextLevel)
		{
			m_heroStats.HeroNextLevel.Set(a_level);
		}
		BigInteger displayDpt = m_heroStats.HeroDisplayDPTNextLevel;
		return displayDpt;
	}

	public BigInteger HeroAttackLevel(long a_level)
	{	
		if (a_level != HeroNextLevel)
		{
			m_heroStats.HeroNextLevel.Set(a_level);
		}

		// The global fighter next level holds the gap between the requested level and the current
		// one: asking for level 15 at level 10 sets it to 5. The attack formula is then read and
		// rounded to the nearest whole value.
		GlobalStats.FighterNextLevel.Set((a_level - HeroLevel));

		StatFormula<BigInteger> attackFormula = GlobalStats.FighterDPAttack.Stat as StatFormula<BigInteger>;
		BigInteger dps = (BigInteger)StatMath.StatOperation.ConvertTo<BigInteger>(attackFormula.Formula.Value, BigInteger.RoundingModeType.RoundNearest, 0);
		
		// Set back to 0 so the shared global stat is not left holding this hero's level gap after
		// the preview.
		GlobalStats.FighterNextLevel.Set(0);
		return dps;
	}

	public bool IsAwakened
	{
		get
		{
			return(m_heroStats.HeroAwake == 1);
		}
		private set
		{
			m_heroStats.HeroAwake.Set ( value ? 1 : 0 );
		}
	}
	
	public bool IsUnlocked
	{
		get
		{
			// A hero that is not lockable counts as unlocked no matter what the stored unlock flag
			// says.
			return(!IsLockableHero || m_heroStats.HeroUnlocked == 1);
		}
		private set
		{
			m_heroStats.HeroUnlocked.Set ( value ? 1 : 0 );
		}
	}
	
	public BigInteger AwakenCost
	{
		get
		{
			return BigInteger.GetPercent(m_heroStats.HeroUnlockCost, Game.instance.CalculatePercentDiscount());
		}
	}

	public GameObject HeroInstanceTransAbility
	{
		get { return m_heroInstanceTransformAbility; }
		set { m_heroInstanceTransformAbility = value; }
	}
	
	public long HeroQuestDuration
	{
		get
		{
			// The base duration grows with completed quests. A boots-of-speed reduction then
			// scales it down and the cast truncates: a 3600 second base with a 0.25 reduction
			// gives 2700.
			long retVal = MonoSingleton<GameClient>.Instance.ClientConstants.GetQuestDurationAt(CompletedQuests);
			PremiumUpgradesSettings.BootsOfSpeedLevel heroQuestReductionData = Singleton<PremiumUpgrades>.Instance().GetBootsOfSpeedLevel(GlobalStats.PremiumBootsOfSpeedLevel);
			if (heroQuestReductionData != null && heroQuestReductionData.HeroQuestReductionPercent > 0.0)
			{
				retVal = (long)(retVal * (1.0 - heroQuestReductionData.HeroQuestReductionPercent));
			}
			return retVal;
		}
	}

	/// <summary>
	/// Needs the hero to be both unlocked and awakened; an active quest does not stop this from
	/// returning true.
	/// </summary>
	public bool CanEnterQuest()
	{
		if (!QuestUnlocked)
		{
			return false;
		}
		if (!IsAwakened)
		{
			return false;
		}
		return true;
	}

	public Stat<T> GetStat<T>(string a_statName)
	{
		return m_heroStats.Table.GetStat<T>(a_statName);
	}

	public string GetFlavorText()
	{
		return m_heroTemplate.FlavorText.Text;
	}
	
	public void DestroyGameObjects()
	{
		if (m_ability != null)
		{
			GameObject.Destroy(m_ability.gameObject);
		}
		DestroyHeroVisual();
	}

	public void DestroyHeroVisual()
	{
		if (m_heroVisual != null)
		{
			Logger.LogStatus(SUBSYSTEM, "Destroying hero model " + DebugName);
			GameObject.Destroy(m_heroVisual.gameObject);
		}
	}
	
	private void Initialize()
	{
		InitHeroStats();
		InitHeroAbility();
		InitHeroTalents();
	}

	/// <summary>
	/// Builds a fresh stats table from the template and gives it a persist id made from the hero
	/// id. On a rebuild from Reset, the old container's persist id is cleared first.
	/// </summary>
	private void InitHeroStats()
	{
		if (m_heroStats != null && m_heroStats.Container != null)
		{
			// we no longer need to write off the persistent id so it doesn't logger an error when deleted
			m_heroStats.Container.PersistID = string.Empty;
		}

		// create our stat container for the hero.
		m_heroStats = new HeroStatsTable();
		if (m_heroTemplate.StatsContainer == null)
		{
			Logger.LogError(SUBSYSTEM, "Hero has no StatsContainer - " + this);
			return;
		}
		
		// Works on a clone, so changes to this hero's stats do not write into the template asset's
		// own container.
		StatsContainer stats = m_heroTemplate.StatsContainer.Clone();
		m_heroStats.SetStatsContainer(stats);
		m_heroStats.Container.PersistID = "Stats_" + m_heroTemplate.HeroID;
		// Writes the hero index into the stats only after the container exists, since the setter
		// goes through it.
		SetHeroStatConstants();

		// If we were on a quest when we saved, start the quest
		// else reset our quest timer so it is there next time we save.
		if (m_heroStats.HeroQuestLevel > 0)
		{
			// StartQuest only runs if the quest is unlocked and not already active, because of its
			// own guards. The quest level is cleared either way.
			StartQuest();
			m_heroStats.HeroQuestLevel.Set(0);
		}
	}

	private void SetHeroStatConstants()
	{
		m_heroStats.HeroIndex.Set(m_heroIndex);
	}
	
	private void InitHeroAbility()
	{
		m_ability = AssetFactory.Instance().InstantiateComponent<HeroAbilityTemplate>(m_heroTemplate.AbilityPrefabID);
		if (m_ability == null)
		{
			Logger.LogError(SUBSYSTEM, string.Format("HeroInstance() - [{0}] Unable to create ability instance",m_heroTemplate));
		}
		else
		{
			m_ability.Init(this,m_heroTemplate.TID);
		}
	}

	/// <summary>
	/// Event handlers of any previous talent instances are unregistered before the list is
	/// replaced, so old instances stop reacting once Reset rebuilds the talents.
	/// </summary>
	private void InitHeroTalents()
	{
		if (m_talents != null && m_talents.Count > 0)
		{
			foreach(HeroTalentInstance talentInstance in m_talents)
			{
				talentInstance.UnregisterEvents();
			}
		}
		m_talents = new List<HeroTalentInstance>();
		for ( int i = 0; i < m_heroTemplate.Talent.TalentList.Count; ++i )
		{
			HeroTalentInstance talent = new HeroTalentInstance();
			if (talent == null)
			{
				Logger.LogError(SUBSYSTEM, 
					string.Format("Initializing HeroTalents has null talent at index - {0} for hero - {1}", i, m_heroTemplate));
			}
			else
			{
				talent.Initialize(m_heroTemplate.Talent.TalentList[i],this);
				m_talents.Add(talent);
			}
		}
	}
	
	public HeroVisual CreateHeroVisual()
	{		
		// The visual comes from the pool manager and is parented under the game transform; on any
		// failure null is returned and m_heroVisual stays null.
		GameObject heroObject = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject((uint)m_heroTemplate.VisualPrefabID, Game.instance.Trans);
		if (heroObject == null)
		{
			Logger.LogError(SUBSYSTEM, "CreateHeroVisual - Unable to get HeroVisual object from PoolManager. " + m_heroTemplate);
			return null;
		}
		
		HeroVisual visual = heroObject.GetComponent<HeroVisual>();
		if (visual == null)
		{
			Logger.LogError(SUBSYSTEM, string.Format("CreateHeroVisual - HeroVisual component does not exist on [{0}] [{1}]", heroObject, m_heroTemplate));
			return null;
		}
		
		Logger.LogStatus(SUBSYSTEM, "Creating hero model " + DebugName);
		visual.Init(this);
		// The visual starts switched off; whoever shows the hero must turn it on.
		visual.TurnOffGameObject();
		return visual;
	}

	public void Reset()
	{
		// clear cached references
		m_heroDPTApplied = false;
		m_heroInstanceTransformAbility = null;
		m_lastLevelDPCPerLevelApplied = 1;

		// remove and clean up the old GameObjects
		if (m_ability != null)
		{
			m_ability.StopAbility();
			GameObject.Destroy(m_ability.gameObject);
			m_ability = null;
		}
		// The visual is hidden and its action behaviour stopped, but it is not destroyed and the
		// reference is kept for reuse.
		if (m_heroVisual != null)
		{
			m_heroVisual.TurnOffGameObject();
			m_heroVisual.UpdateHeroVisual( false, true );
			
			GameActionBehavior gameActionBehavior = m_heroVisual.GetComponent<GameActionBehavior>();
			if (gameActionBehavior != null)
			{
				gameActionBehavior.Stop();
			}
		}

		// Rebuilds stats, ability and talents from the template. The talent index is not touched
		// here.
		Initialize();
	}

	private void HeroUnlockSafetyCheck()
	{
		// The check for which heroes are unlocked based on zodiac is only in ClickerActions.GotoNextZodiac
		// This method checks that the current hero is unlocked and unlocks it if it should be
		// fixes world 2 case where outspender heroes were not unlocked when going to next zodiac
		
		if (IsUnlocked)
		{
			return;
		}
		
		if (Game.instance == null)
		{
			Logger.LogError(SUBSYSTEM, "HeroUnlockSafetyCheck - Unable to check because Game.instance is null");
			return;
		}
		
		int heroZodiac;	
		Game.instance.GetZodiacForHero(this.HeroTemplate.TID, out heroZodiac);
		
		// A negative zodiac means the lookup did not find this hero in any zodiac.
		if (heroZodiac < 0)
		{
			Logger.LogError(SUBSYSTEM, "Locked Hero is not found in Zodiacs! " + this);
			return;
		}
	
		int currentZodiac;	
		Game.instance.GetCurrentZodiac(out currentZodiac);

		// Unlocks only when the current zodiac is strictly past the hero's. In its own zodiac the
		// hero stays locked until the normal unlock path runs.
		if (heroZodiac < currentZodiac)
		{
			Logger.LogError(SUBSYSTEM, string.Format("Unlocking Locked Hero since we are past its Zodiac. HeroZodiac[{0}] CurrentZodiac[{1}] Hero[{2}]",heroZodiac,currentZodiac,this));
			Unlock();
		}
	}

	/// <summary>
	/// Does nothing if the hero is locked or already awake. Otherwise it marks the hero awake and
	/// bumps the global level total and the lifetime awaken count. It then notifies listeners,
	/// charges the discounted cost, sets flavor text, and adds DPT and per-level click damage
	/// before firing OnAwakenHeroEvent.
	/// </summary>
	public void Awaken()
	{		
		if (!IsUnlocked)
		{
			return;
		}
		
		if (IsAwakened)
		{
			return;
		}
		
		IsAwakened = true;

		// Update Total Level stat (swords)
		GlobalStats.TotalHeroLevelsPurchased.Add(BigInteger.CreateWithValueOne);
		m_heroStats.HeroLifetimeAwakens.Add(1);
		
		EventParticipant evParticipant = new EventParticipant();
		HeroAwakenEventData heroAwakenEvData = new HeroAwakenEventData();
		heroAwakenEvData.HeroData = this;
		heroAwakenEvData.FirstLifetimeAwaken = IsFirstLifetimeAwaken;
		evParticipant.AddData(heroAwakenEvData);
		
		MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, evParticipant);

		// Gold is spent only when the discounted cost is above 1, so a cost of 0 or 1 awakens the
		// hero for free.
		if (AwakenCost > 1)
		{
			MonoSingleton<GameClient>.Instance.SpendGold(AwakenCost);
		}

		// Flavor text 1 marks the first lifetime awaken and 2 marks any later one; the count was
		// already incremented above.
		m_heroStats.HeroLastFlavorText.Set(m_heroStats.HeroLifetimeAwakens <= 1 ? 1 : 2);
		
		MonoSingleton<MarketingManager>.Instance.PostEvent("HeroAwakened", m_heroTemplate.DebugName);
		
		ApplyHeroDPT();
		ApplyDPCPerLevel();
		OnAwakenHero();
	}
	
	public void LevelUp(long a_levels)
	{
		if (a_levels <= 0)
		{
			return;
		}
	
		Logger.LogStatus(SUBSYSTEM, "LevelUp Hero - " + DebugName + " , numLevels - " +a_levels);
		
		// The levels are added to both the hero and the global total. The highest level ever
		// reached is then raised if it was passed; it is never lowered.
		m_heroStats.HeroLevel.Add(a_levels);
		GlobalStats.TotalHeroLevelsPurchased.Add(new BigInteger(a_levels));

		if (m_heroStats.HeroLevel > m_heroStats.HerosHighestObtainedLevel)
		{
			m_heroStats.HerosHighestObtainedLevel.Set(m_heroStats.HeroLevel);
		}

		MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_HERO_LEVELUP, new EventParticipant());
		// Adds click damage for the newly passed levels only, and only if the hero is awake.
		ApplyDPCPerLevel();
	}
	
	/// <summary>
	/// Returns true only when this call changed a lockable, locked hero to unlocked. A hero that is
	/// not lockable is logged and returns false.
	/// </summary>
	public bool Unlock()
	{
		if (IsLockableHero == false)
		{
			Logger.LogError(SUBSYSTEM, "Unlock called on a hero that is not lockable - " + this);
			return false;
		}
		if (IsUnlocked == true)
		{
			return false;
		}
	
		IsUnlocked = true;
		
		return true;
	}
	
	public void ApplyHeroDPT()
	{
		if (m_heroDPTApplied == true)
		{
			return;
		}
		// The flag is set before the UseHeroDPT check, so a hero that does not use hero DPT is
		// also marked as applied and is never checked again until Reset.
		m_heroDPTApplied = true;
		
		if  (UseHeroDPT == true)
		{
			// Adds this hero's DPT stat objects into the global DPT lists as members rather than
			// adding a snapshot value.
			StatList<BigInteger> totalDPTStat = GlobalStats.DPT.Stat as StatList<BigInteger>;
			totalDPTStat.AddStat(m_heroStats.HeroDPT.Stat);
			
			StatList<BigInteger> totalBaseDPTStat = GlobalStats.DPTBase.Stat as StatList<BigInteger>;
			totalBaseDPTStat.AddStat(m_heroStats.HeroBaseDPT.Stat);
		}
	}
	
	/// <summary>
	/// Same as LevelUp except that the non-positive guard is missing, so zero or negative counts
	/// are also added.
	/// </summary>
	public void PreloadLevels(long a_levels)
	{
		Logger.LogStatus(SUBSYSTEM, string.Format("Preloading HeroLevels[{0}] for [{1}]", a_levels, ToString()));
		m_heroStats.HeroLevel.Add(a_levels);
		GlobalStats.TotalHeroLevelsPurchased.Add(new BigInteger(a_levels));

		if (m_heroStats.HeroLevel > m_heroStats.HerosHighestObtainedLevel)
		{
			m_heroStats.HerosHighestObtainedLevel.Set(m_heroStats.HeroLevel);
		}

		MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_HERO_LEVELUP, new EventParticipant());
		ApplyDPCPerLevel();
	}
	
	public void ApplyStatUpgrades()
	{
		ApplyQuestStatUpgrade();
		ApplyRelicStatUpgrade();
	}
	
	/// <summary>
	/// Resets any earlier rush reduction and marks the quest active. The essence reward is taken
	/// from the global stat at start time, and the start is stamped with server seconds. Returns
	/// false if the quest is locked or already running.
	/// </summary>
	public bool StartQuest()
	{
		// check for data error conditions
		if (QuestUnlocked == false)
		{
			Logger.LogError(SUBSYSTEM, "StartQuest called but the Quest is still locked - " + this);
			return false;
		}
		if (HasActiveQuest == true)
		{
			Logger.LogError(SUBSYSTEM, "StartQuest called but the Quest is already active - " + this);
			return false;
		}
		
		// Set active quest state, update quest StartTime
		m_heroStats.HeroQuestReducedTime.Set(0);
		HasActiveQuest = true;
		QuestEssenceToReward = GlobalStats.HeroQuestEssenceGained;
		m_heroStats.HeroQuestStartTime.Set(SecondsSinceEpoch());
		MonoSingleton<GameClient>.Instance.UpdateTotalQuestsStarted();
		
		return true;
	}
	
	/// <summary>
	/// Clears the active flag and counts the completion. Any non-zero essence is granted and shown
	/// when those singletons exist. It then reapplies the quest upgrade, sets flavor text 4 and
	/// fires OnQuestCompleted. The timer is not checked here, so callers use CanCollectQuest first.
	/// </summary>
	public void CollectQuest()
	{
		// Clear active quest state, increment number of quests completed, update everclickers total quests
		HasActiveQuest = false;
		m_heroStats.HeroQuestsCompleted.Add(1);
		MonoSingleton<GameClient>.Instance.UpdateTotalQuestsStarted();
		
		// offer of the essence
		if (!QuestEssenceToReward.IsZero())
		{
			if (MonoSingleton<GameClient>.HasInstance)
			{
				MonoSingleton<GameClient>.Instance.AddEssence(QuestEssenceToReward, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Reward));
			}
			
			if (MonoSingleton<ItemBannerManager>.HasInstance)
			{
				MonoSingleton<ItemBannerManager>.Instance.ShowEssence(QuestEssenceToReward);
			}
		}

		ApplyQuestStatUpgrade();
		m_heroStats.HeroLastFlavorText.Set(4);

		if (OnQuestCompleted != null)
		{
			OnQuestCompleted();
		}
	}
	
	public void ApplyQuestStatUpgrade()
	{
		// For both upgrade types the template multiplier goes into the hero's quest multiplier.
		// Click damage heroes also copy the resulting quest DPT bonus into the shared click damage
		// buff. Any other type is only logged.
		long multiplier = m_heroTemplate.Quest.CompleteStatUpgrade.UpgradeMultiplier;
		
		switch (m_heroTemplate.Quest.CompleteStatUpgrade.UpgradeType)
		{

		case HeroTemplateAsset.StatUpgradeType.DPS:
		{
			m_heroStats.HeroQuestMultiplier.Set(multiplier);
			break;
		}
		case HeroTemplateAsset.StatUpgradeType.ClickDamage:
		{
			m_heroStats.HeroQuestMultiplier.Set(multiplier);
			GlobalStats.DPAttackQuestBuff.Set(m_heroStats.HeroQuestDPTBonus);
			break;
		}
		default:
			Logger.LogError(SUBSYSTEM, "ApplyQuestStatUpgrade - Unable to apply StatUpgrade with type - " + m_heroTemplate.Quest.CompleteStatUpgrade.UpgradeType);
			break;
		}
	}

	/// <summary>
	/// The spirit bonus is stored on the hero; for click damage heroes the combined quest DPT bonus
	/// is then pushed into the global click buff, as in ApplyQuestStatUpgrade.
	/// </summary>
	public void ApplyQuestSpiritBuff(long a_bonus)
	{
		switch (m_heroTemplate.Quest.CompleteStatUpgrade.UpgradeType)
		{
		case HeroTemplateAsset.StatUpgradeType.DPS:
		{
			m_heroStats.HeroQuestDPTBonusSpirit.Set(a_bonus);
			break;
		}
		case HeroTemplateAsset.StatUpgradeType.ClickDamage:
		{
			m_heroStats.HeroQuestDPTBonusSpirit.Set(a_bonus);
			GlobalStats.DPAttackQuestBuff.Set(m_heroStats.HeroQuestDPTBonus);
			break;
		}
		default:
			Logger.LogError(SUBSYSTEM, "ApplyQuestSpiritBuff - Unable to apply StatUpgrade with type - " + m_heroTemplate.Quest.CompleteStatUpgrade.UpgradeType);
			break;
		}
	}
	
	/// <summary>
	/// Same routing as ApplyQuestSpiritBuff, but the bonus goes into the skill slot of the quest
	/// DPT bonus.
	/// </summary>
	public void ApplyQuestSkillBuff(long a_bonus)
	{
		switch (m_heroTemplate.Quest.CompleteStatUpgrade.UpgradeType)
		{
		case HeroTemplateAsset.StatUpgradeType.DPS:
		{
			m_heroStats.HeroQuestDPTBonusSkill.Set(a_bonus);
			break;
		}
		case HeroTemplateAsset.StatUpgradeType.ClickDamage:
		{
			m_heroStats.HeroQuestDPTBonusSkill.Set(a_bonus);
			GlobalStats.DPAttackQuestBuff.Set(m_heroStats.HeroQuestDPTBonus);
			break;
		}
		default:
			Logger.LogError(SUBSYSTEM, "ApplyQuestSkillBuff - Unable to apply StatUpgrade with type - " + m_heroTemplate.Quest.CompleteStatUpgrade.UpgradeType);
			break;
		}
	}
	
	private long SecondsSinceEpoch()
	{
		// Server time minus the epoch, rounded to the nearest whole second by Convert.ToInt64.
		return Convert.ToInt64((MonoSingleton<PelletixServerTime>.Instance.GetServerTime()-UTC_EPOCH_START).TotalSeconds);
	}
	
	public long TimeUntilQuestCompletion()
	{
		if (!HasActiveQuest)
		{
			// -1 means no active quest; CanCollectQuest checks HasActiveQuest separately because
			// -1 alone would also pass its zero-or-less test.
			return -1; 
		}
		
		// Remaining seconds are the start time plus the duration, minus the stored reduced time
		// and minus now. A start of 1000, a duration of 3600, a reduced time of 0 and a now of 4000
		// give 600. Zero or less means the quest can be collected.
		return HeroQuestDuration + (long)m_heroStats.HeroQuestStartTime - (long)m_heroStats.HeroQuestReducedTime - SecondsSinceEpoch();
	}
	
	public bool CanCollectQuest()
	{
		return HasActiveQuest && TimeUntilQuestCompletion() <= 0;
	}
	
	public void UpdateEarlyCompletionCost()
	{
		// With no active quest this stores -1 in the global remaining-time stat.
		GlobalStats.HeroQuestTimeRemaining.Set(TimeUntilQuestCompletion());
	}
	
	public void OnRushQuest()
	{
		// Adds the time still left to the reduced time, which brings the remaining time to zero.
		// With 600 seconds left and no earlier reduction, the reduced time becomes 600 and
		// TimeUntilQuestCompletion returns 0 in the same second.
		m_heroStats.HeroQuestReducedTime.Add(TimeUntilQuestCompletion());
	}
	
	public BigInteger GetNextQuestEssenceGained()
	{
		// The client's quest count update runs before the global essence stat is read and
		// returned.
		MonoSingleton<GameClient>.Instance.UpdateTotalQuestsStarted();
		StatWrapper<BigInteger> essenceToReward = GlobalStats.HeroQuestEssenceGained;
		
		return essenceToReward;
	}
	
	public void ApplyRelic()
	{
		if (m_heroStats == null) return;
		
		// Each relic adds one level. The relic upgrade is then reapplied, flavor text becomes 6 at
		// or above the client threshold and 5 below it, and OnRelicApplied is raised.
		m_heroStats.HeroRelicLevel.Add(1);

		ApplyRelicStatUpgrade();

		if (m_heroStats.HeroRelicLevel >= MonoSingleton<GameClient>.Instance.ClientConstants.FlavorTextRelicThreshold)
		{
			m_heroStats.HeroLastFlavorText.Set(6);
		}
		else
		{
			m_heroStats.HeroLastFlavorText.Set(5);
		}
		
		if (OnRelicApplied != null)
		{
			OnRelicApplied();
		}
	}
	
	public void ApplyRelicStatUpgrade()
	{
		// Mirrors ApplyQuestStatUpgrade for relics: the multiplier always goes into the hero's
		// relic multiplier, and click damage heroes also push the relic DPT bonus into the global
		// relic click buff.
		long multiplier = m_heroTemplate.Relic.StatUpgrade.UpgradeMultiplier;
		
		switch (m_heroTemplate.Relic.StatUpgrade.UpgradeType)
		{
		case HeroTemplateAsset.StatUpgradeType.DPS:
		{
			m_heroStats.HeroRelicMultiplier.Set(multiplier);
			break;
		}
		case HeroTemplateAsset.StatUpgradeType.ClickDamage:
		{
			m_heroStats.HeroRelicMultiplier.Set(multiplier);
			GlobalStats.DPAttackRelicBuff.Set(m_heroStats.HeroRelicDPTBonus);
			break;
		}
		default:
			Logger.LogError(SUBSYSTEM, "ApplyRelicStatUpgrade - Unable to apply StatUpgrade with type - " + m_heroTemplate.Relic.StatUpgrade.UpgradeType);
			break;
		}
	}
	
	/// <summary>
	/// Stores the spirit bonus on the hero's relic stats and, for click damage heroes, copies the
	/// combined relic DPT bonus into the global relic click buff.
	/// </summary>
	public void ApplyRelicSpiritBuff(long a_bonus)
	{
		switch (m_heroTemplate.Relic.StatUpgrade.UpgradeType)
		{
		case HeroTemplateAsset.StatUpgradeType.DPS:
		{
			m_heroStats.HeroRelicDPTBonusSpirit.Set(a_bonus);
			break;
		}
		case HeroTemplateAsset.StatUpgradeType.ClickDamage:
		{
			m_heroStats.HeroRelicDPTBonusSpirit.Set(a_bonus);
			GlobalStats.DPAttackRelicBuff.Set(m_heroStats.HeroRelicDPTBonus);
			break;
		}
		default:
			Logger.LogError(SUBSYSTEM, "ApplyRelicSpiritBuff - Unable to apply StatUpgrade with type - " + m_heroTemplate.Relic.StatUpgrade.UpgradeType);
			break;
		}
	}
	
	/// <summary>
	/// Same routing as ApplyRelicSpiritBuff, writing the skill slot of the relic DPT bonus.
	/// </summary>
	public void ApplyRelicSkillBuff(long a_bonus)
	{
		switch (m_heroTemplate.Relic.StatUpgrade.UpgradeType)
		{
		case HeroTemplateAsset.StatUpgradeType.DPS:
		{
			m_heroStats.HeroRelicDPTBonusSkill.Set(a_bonus);
			break;
		}
		case HeroTemplateAsset.StatUpgradeType.ClickDamage:
		{
			m_heroStats.HeroRelicDPTBonusSkill.Set(a_bonus);
			GlobalStats.DPAttackRelicBuff.Set(m_heroStats.HeroRelicDPTBonus);
			break;
		}
		default:
			Logger.LogError(SUBSYSTEM, "ApplyRelicSkillBuff - Unable to apply StatUpgrade with type - " + m_heroTemplate.Relic.StatUpgrade.UpgradeType);
			break;
		}
	}
	
	public HeroTalentInstance CurrentTalent()
	{
		// Null when the talent list is missing or every talent has been bought.
		if (m_talents != null && m_currentTalentIndex < m_talents.Count)
		{
			return m_talents[m_currentTalentIndex];
		}
		return null;
	}
	
	private void PurchaseTalentAtIndex( int a_talentIndex )
	{
		// Calls PurchaseTalent on the instance directly and charges no gold; PurchaseCurrentTalent
		// charges gold before calling this, while LoadFromPersistence replays saved purchases
		// through it.
		HeroTalentInstance talent = m_talents[a_talentIndex];
		
		talent.PurchaseTalent(1);
	}

	public bool PurchaseCurrentTalent()
	{
		HeroTalentInstance currentTalent = CurrentTalent();

		// A talent cannot be bought before the hero reaches the talent's required level, or after
		// all talents are bought.
		if (currentTalent == null || currentTalent.TalentAsset.Level > m_heroStats.HeroLevel)
		{
			return false;
		}

		BigInteger nextTalentCost = currentTalent.Cost();
		if (MonoSingleton<GameClient>.Instance.CurrentGold < nextTalentCost)
		{
			return false;
		}

		MonoSingleton<GameClient>.Instance.SpendGold(nextTalentCost);
		PurchaseTalentAtIndex(m_currentTalentIndex);
		
		EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_PURCHASE_TALENT);
		
		Singleton<Analytics>.Instance().LogEvent("HERO_TALENT", 
		                                          HeroTemplate.TID,
		                                          currentTalent.TalentAsset.TID,
		                                          HeroLevel,
		                                          (int)GlobalStats.CurrentLevel.Get(),
		                                          (int)GlobalStats.CurrentDefeatedCount.Get()+1);

		// The new index is saved as the unlocked-talent count, which LoadFromPersistence later
		// uses to replay purchases. For example, buying talent 0 stores 1.
		++m_currentTalentIndex;
		m_heroStats.HeroUnlockedTalents.Set(m_currentTalentIndex);

		if (CurrentTalent() == null)
		{
			EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_PURCHASE_ALL_TALENTS);
		}
		
		return true;
	}

	/// <summary>
	/// Adds template click damage per level into the global attack base, but only for awakened
	/// heroes with a positive per-level value. m_lastLevelDPCPerLevelApplied marks where the last
	/// addition stopped.
	/// </summary>
	public void ApplyDPCPerLevel(bool a_loadFromPersist = false)
	{
		if (m_heroTemplate.DPCPerLevel <= 0)
		{
			return;
		}

		if (!IsAwakened)
		{
			return;
		}
		
		long numLevels = 0;
		if (HeroLevel > 1)
		{
			// Levelling from 1 to 5 gives 5 - 1 = 4 levels. A load with a saved level 5 and a
			// fresh marker of 1 gives 4 + 1 = 5, the same total as applying level 1 and then 4
			// more.
			numLevels = HeroLevel - m_lastLevelDPCPerLevelApplied;
			// When loading from persistence,
			// We need to increment by one so we start the upgrade
			// At the correct level.
			if (a_loadFromPersist)
			{
				++numLevels;
			}

			if (numLevels <= 0)
			{
				return;
			}
		}
		else
		{
			// At level 1 or below the marker is not compared, so each call adds one level's worth.
			numLevels = 1;
		}
		
		BigInteger dpcPerLevel = new BigInteger(m_heroTemplate.DPCPerLevel);
		dpcPerLevel *= (BigInteger)numLevels;
		
		GlobalStats.DPAttackBase.Add(dpcPerLevel);
		
		m_lastLevelDPCPerLevelApplied = HeroLevel;
	}

	public bool IsSkillActive(int a_index)
	{
		// Skills are bits in the unlocked-skills stat: index 2 tests mask 4, so a stored value of
		// 5 (binary 101) has skills 0 and 2 active.
		return (m_heroStats.HeroUnlockedSkills & (1 << a_index)) != 0;
	}

	public void ActivateSkill(int a_index)
	{
		// Already active skills and indices past the template's skill list are skipped, so the bit
		// is only set after the skill's Activate has run.
		if (IsSkillActive(a_index) || a_index >= HeroTemplate.Skill.SkillList.Count) {return;}

		HeroTemplate.Skill.SkillList[a_index].Activate(this);
		m_heroStats.HeroUnlockedSkills.Set(m_heroStats.HeroUnlockedSkills | 1 << a_index);
	}

	public void DeactivateSkill(int a_index)
	{
		if (!IsSkillActive(a_index) || a_index >= HeroTemplate.Skill.SkillList.Count) {return;}
		
		HeroTemplate.Skill.SkillList[a_index].Deactivate();
		// Clears just this skill's bit: with value 5, deactivating index 2 leaves 1.
		m_heroStats.HeroUnlockedSkills.Set(m_heroStats.HeroUnlockedSkills & ~(1 << a_index));
	}
	
	public void LoadFromPersistence()
	{
		// HACK ALERT
		// If the hero has an override load the asset, clone it and merge it with the persistence
		// this allows us to replace assets in the future but still retain the player's progress
		// on their hero through merged data.  This will allow us to avoid having to reset player
		// accounts if we ever make changes to hero stat numbers.
		if (m_heroTemplate.StatsOverride != null)
		{
			StatsContainer overrideStats = m_heroTemplate.StatsOverride.Clone();
			// The override is merged into the table before the saved values load, so saved
			// progress lands on top of the replaced numbers.
			m_heroStats.Container.Table.MergeWith(overrideStats.Table);
		}
		m_heroStats.Container.LoadFromPersistence(true);

		if (m_heroStats.Container == null)
		{
			return;
		}

		// Passing true adds the extra level that the fresh marker of 1 would otherwise miss.
		ApplyDPCPerLevel(true);

		long talentLevel = m_heroStats.HeroUnlockedTalents;
		// Saved talent counts above the number of template talents are clamped, so a shorter
		// talent list after an asset change cannot index past the end.
		if (talentLevel > m_talents.Count)
		{
			talentLevel = m_talents.Count;
		}

		// activate our talents up to our current level
		for (var i =0; i < talentLevel && i < m_talents.Count; ++i)
		{
			// Replays each saved purchase without charging gold.
			PurchaseTalentAtIndex(i);
		}

		// we don't care about current talent, so don't pay any attention to the
		// Talent names (if they exist) in the persistence
		m_currentTalentIndex = (int)MathUtility.Min(talentLevel, m_talents.Count);
		
		// Now load up the specialized skills
		for( var i =0; i<m_heroTemplate.Skill.SkillList.Count; ++i)
		{
			PlanetSkillAsset skill = m_heroTemplate.Skill.SkillList[i];
			
			// Re-activates only the skills whose bit was saved; the bitmask is not rewritten here.
			if ( skill != null && IsSkillActive(i))
			{
				skill.Activate(this);
			}
		}

		if (m_ability != null)
		{
			m_ability.LoadFromPersistence();
		}

		// Quest and relic upgrades are reapplied so the global click buffs reflect the loaded
		// multipliers. The unlock check runs last, once the unlock flag has loaded.
		ApplyStatUpgrades();
		
		HeroUnlockSafetyCheck();
	}
	
	public void WriteToPersistence()
	{
		if (m_heroStats.Container != null)
		{
			m_heroStats.Container.WriteToPersistence();
		}
	}
	
	public void ResetPersistence()
	{
		if (m_heroStats.Container != null)
		{
			m_heroStats.Container.ResetPersistence();
		}
		// The ability's saved data is reset together with the stats, and the visual is told about
		// the data reset if one exists.
		m_ability.ResetPersistence();
		
		if (m_heroVisual != null)
		{
			m_heroVisual.OnDataReset();
		}
	}
	
	public void OnStartNewGame()
	{
		// do base version of resetting persistence first
		if (m_heroStats.Container != null)
		{
			m_heroStats.Container.LoadFromPersistence(false, true);
			m_heroStats.Container.WriteToPersistence();	// Quit before saving on New Game causes crash on next run, so we need to save NOW
			// The hero index is written back after the container reload, so the freshly reset
			// stats still identify this hero.
			SetHeroStatConstants();
		}
		
		// then reset our specific non-persistent vars
		// NOTE:  skip previous talents because they modify persistence and then you get screwed
		// in a future load
		if (m_ability != null)
		{
			// The ability's runtime data is reset after the stats are saved. Talents are left as
			// they are.
			m_ability.ResetData();
		}
	}
	
	private void OnAwakenHero()
	{
		if (OnAwakenHeroEvent != null)
		{
			OnAwakenHeroEvent(this);
		}
	}

	public void LookAtCamera()
	{
		// Needs an existing visual and a main camera; the visual is turned to face the camera's
		// position.
		this.m_heroVisual.transform.LookAt(Camera.main.transform);
	}
	
	public override string ToString()
	{
		// Used in log messages; it reads the stats table, so it expects the constructor to have
		// completed Initialize.
		return string.Format("HeroInstance - Template[{0}] Index[{1}] IsAwakened[{2}] IsUnlocked[{3}] HeroLevel[{4}] TalentLevel[{5}]",
			m_heroTemplate,
			m_heroStats.HeroIndex,
			IsAwakened,
			IsUnlocked,
			HeroLevel,
			m_heroStats.HeroTalentLevel);
	}
}
