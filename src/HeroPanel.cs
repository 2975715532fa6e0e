/*
 * Drives one hero's row in the hero list: name, portrait, level, DPS with its share of the total,
 * a preview of damage after the pending level-ups, and the talent button. Init subscribes to
 * global stats, the hero's own stats and client events, and OnDestroy removes the same set. Most
 * stat handlers only start a coroutine that waits one frame and is kept in a field while pending,
 * so a burst of changes in one frame gives one refresh. Talent-button refreshes asked for while
 * the panel is inactive are recorded in m_isDirty and run again in OnEnable.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HeroPanel : MonoBehaviour {
	[SerializeField] private Text m_nameText;
	[SerializeField] private Button m_heroButton;
	[SerializeField] private Image m_heroIcon;
	[SerializeField] private Image m_iconMask;
	[SerializeField] private UpgradeHero m_upgradeHeroPanel;
	[SerializeField] private Text m_talentTitleText;
	[SerializeField] private Text m_talentCost;
	[SerializeField] private Image m_talentCurrency;
	[SerializeField] private LocalizationText m_newTalentText;
	[SerializeField] private LocalizationText m_nextTalentText;
	[SerializeField] private Text m_dpsText;
	[SerializeField] private Text m_levelText;
	[SerializeField] private HeroAvatar m_heroAvatar;
	[SerializeField] private Image m_talentButtonImage;
	[SerializeField] private Material m_activeTalentMaterial;
	[SerializeField] private Material m_inActiveTalentMaterial;
	/// <summary>
	/// Holds the four arguments "lvlAmt", "DT", "DamVal" and "lvl", which InitSetNextLevelText and
	/// SetNextLevelDPS fill before the text is refreshed.
	/// </summary>
	[SerializeField][LocalizedTextArgument("lvlAmt", true, true)][LocalizedTextArgument("DT", true, true)][LocalizedTextArgument("DamVal", true, true)][LocalizedTextArgument("lvl", true, true)] private LocalizedText m_nextLevelDPSText;
	[SerializeField] private Button m_talentButton;

	[SerializeField] private LocalizationText m_dpsTextString;
	[SerializeField] private HeroTalentMultiplierUI m_talentMultiplierUI;

	private bool m_unlocked;
	private bool m_talentUnlockable;

	/// <summary>
	/// Last total and hero DPS that were shown, so UpdateDPSPercentage rebuilds the text only when
	/// one of them changes or a force is asked for.
	/// </summary>
	private BigInteger m_lastTotalDPS;
	private BigInteger m_lastHeroDPS;

	/// <summary>
	/// Starts at -1 so the first UpdateCurrentLevelDisplay always sees a change, even at level 0.
	/// </summary>
	private long m_lastHeroLevel = -1;

	private string m_lastDPSStringValue = string.Empty;

	/// <summary>
	/// Last next-level damage value and its abbreviated string, kept so SetNextLevelDPS reformats
	/// only when the value changes.
	/// </summary>
	private BigInteger m_lastDmgVal;

	private string m_lastDmgValStringValue = string.Empty;
	/// <summary>
	/// Set while SetNextLevelDPS runs, so a call that re-enters it during that work returns at
	/// once.
	/// </summary>
	private bool m_setNextLevelDPSRecursionCheck;

	private bool m_allLevelUpButtonsShown = false;

	private double m_DPSpercent;
	/// <summary>
	/// Set when RefreshTalentButton is called while the panel is inactive in the hierarchy.
	/// </summary>
	private bool m_isDirty = false;
	private HeroInstance m_hero;

	public HeroInstance Hero
	{
		get { return m_hero; }
	}

	/// <summary>
	/// Names given to Runnable.Run, so OnDestroy can cancel these two runnables by name.
	/// </summary>
	private const string REFRESH_TALENT_BUTTON_RUNNABLE_NAME = "RefreshTalentButtonCR";
	private const string UPDATE_DPS_RUNNABLE_NAME = "UpdateDPSDisplayDelay";

	/// <summary>
	/// Must run before the other handlers do useful work: with a null hero only the global
	/// listeners are added, and the handlers return early on a null m_hero.
	/// </summary>
	public void Init(HeroInstance a_hero)
	{
		if (Singleton<KILocale>.HasInstance)
		{
			Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
		}
		GlobalStats.CurrentGold.Stat.OnStatValueChangedEvent += GoldValueChangedHandler;
		GlobalStats.DPT.Stat.OnStatValueChangedEvent += OnGlobalDPTChanged;
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent( ClickerEvents.EVENT_ON_ABILITY_UPDATE, OnAbilityUpdateEvent);
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent (ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnBeginActivePlay);
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent (ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnBeginPassivePlay);
		m_hero = a_hero;

		// The global listeners above are registered even with no hero, so the locale and gold
		// handlers check m_hero first.
		if (m_hero == null) {
			return;
		}

		// Heroes with their own DPT follow that stat; the rest follow the global fighter attack
		// stat. OnDestroy reads UseHeroDPT again to remove the matching one.
		if (m_hero.UseHeroDPT)
		{
			if (m_hero.HeroStats != null && m_hero.HeroStats.HeroDPT != null && m_hero.HeroStats.HeroDPT.Stat != null)
			{
				m_hero.HeroStats.HeroDPT.Stat.OnStatValueChangedEvent += OnHeroDPTChanged;
			}
		}
		else
		{
			GlobalStats.FighterDPAttack.Stat.OnStatValueChangedEvent += OnFighterDPChanged;
		}

		GlobalStats.DPTActiveClickingBonusMultiplier.Stat.OnStatValueChangedEvent += OnDPTActiveClickingBonusMultiplierChanged;

		m_hero.OnAwakenHeroEvent += OnHeroAwaken;
		m_nameText.text = m_hero.HeroTemplate.DisplayName;
		m_heroIcon.sprite = a_hero.HeroTemplate.PortraitIcon;
		m_upgradeHeroPanel.Init(m_hero, this);

		// An awakened hero is unlocked now; otherwise the portrait stays masked and cannot be
		// clicked.
		if(m_hero.IsAwakened){
			Awaken();
		}else{
			m_heroButton.interactable = false;
			m_iconMask.gameObject.SetActive(true);
		}
		InitSetDPSText();
		// With a hero set, both branches end in UpdateCurrentLevelDisplay(true), so the level
		// label is always written here.
		if(m_hero.HeroDPT > 0)
		{
			UpdateCurrentLevelDisplay(true);
		}
		else
		{
			UpdateText(true);
		}
		if(m_heroAvatar){
			m_heroAvatar.SetHero(m_hero);
		}
	}

	/// <summary>
	/// Cancels only the two named runnables; the gold, DPT and fighter coroutines are not cancelled
	/// here.
	/// </summary>
	private void OnDestroy()
	{
		Runnable.Cancel(REFRESH_TALENT_BUTTON_RUNNABLE_NAME);
		Runnable.Cancel(UPDATE_DPS_RUNNABLE_NAME);
		if (Singleton<KILocale>.HasInstance)
		{
			Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
		}


		if (m_hero != null)
		{
			if (m_hero.UseHeroDPT)
			{
				if (m_hero.HeroStats != null && m_hero.HeroStats.HeroDPT != null && m_hero.HeroStats.HeroDPT.Stat != null)
				{
					m_hero.HeroStats.HeroDPT.Stat.OnStatValueChangedEvent -= OnHeroDPTChanged;
				}
			}
			else
			{
				GlobalStats.FighterDPAttack.Stat.OnStatValueChangedEvent -= OnFighterDPChanged;
			}
			m_hero.OnAwakenHeroEvent -= OnHeroAwaken;
		}



		// The event manager is reached only while the GameClient exists and is not shutting down.
		if( Platform.Utility.MonoSingleton<GameClient>.HasInstance && !Platform.Utility.MonoSingleton<GameClient>.ShuttingDown )
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_ABILITY_UPDATE, OnAbilityUpdateEvent );
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent (ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnBeginActivePlay);
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnBeginPassivePlay );

		}

		GlobalStats.DPT.Stat.OnStatValueChangedEvent -= OnGlobalDPTChanged;
		GlobalStats.CurrentGold.Stat.OnStatValueChangedEvent -= GoldValueChangedHandler;
		GlobalStats.DPTActiveClickingBonusMultiplier.Stat.OnStatValueChangedEvent -= OnDPTActiveClickingBonusMultiplierChanged;
		// RefreshTalentButtonCR attaches the cost handler to the hero's current talent, so it is
		// removed from that talent. Clearing m_hero makes later callbacks hit their null checks.
		if(m_hero != null)
		{
			HeroTalentInstance talent = m_hero.CurrentTalent();
			if(talent != null)
			{
				talent.OnHeroTalentCostChangedEvent -= HeroTalentCostChangedHandler;
			}
			m_hero = null;
		}
	}

	private void OnEnable()
	{
		if(m_isDirty)
		{
			RefreshTalentButton();
		}
	}

	/// <summary>
	/// Reloads the localized strings. Fighter heroes also rebuild their click-damage text; that
	/// handler uses only the new value, so GlobalStats.DPAttack is passed for both arguments.
	/// </summary>
	private void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
	{
		if(m_hero == null)
		{
			return;
		}
		m_nameText.text = m_hero.HeroTemplate.DisplayName;
		RefreshTalentButton();
		UpdateText(true);
		if(!m_hero.UseHeroDPT)
		{
			OnFighterDPChanged(GlobalStats.DPAttack, GlobalStats.DPAttack);
		}
	}

	/// <summary>
	/// An unawakened hero shows "0" and gets the level-1 preview. Awakened heroes get their preview
	/// later, through UpdateDPSPercentage or the fighter handler.
	/// </summary>
	private void InitSetDPSText()
	{
		L10N.MadlibBlock madLibs = new L10N.MadlibBlock();
		madLibs.AddArg("Amount", !m_hero.IsAwakened?"0":Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(m_hero.HeroDisplayDPT));
		m_dpsText.text = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_dpsAmountText.GetStringWithFormat(madLibs);
		if(!m_hero.IsAwakened)
		{
			InitSetNextLevelText();
		}
	}

	/// <summary>
	/// Previews the damage at level 1. The DPT modifiers are set to the base formula before any DPT
	/// value is read, as in the other DPT readers. A hero with zero DPT shows click damage instead.
	/// </summary>
	private void InitSetNextLevelText()
	{
		m_nextLevelDPSText.m_madLibs.AddArg("lvlAmt", 1);
		m_nextLevelDPSText.m_madLibs.AddArg("lvl", Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_levelText.Text);
		m_hero.HeroStats.GlobalStatsDPTModifiers.Set(GlobalStats.DPTBaseFormula);
		if(m_hero.HeroDPT != 0){
			m_nextLevelDPSText.m_madLibs.AddArg("DT", Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_dpsText.Text);
			m_nextLevelDPSText.m_madLibs.AddArg("DamVal", Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(m_hero.HeroDisplayDPTAtLevel(1)));
		}else{
			m_nextLevelDPSText.m_madLibs.AddArg("DT", Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_clickDamageShortText.Text);
			m_nextLevelDPSText.m_madLibs.AddArg("DamVal", Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(m_hero.HeroAttackLevel(1)));
		}
		m_nextLevelDPSText.enabled = true;
	}

	/// <summary>
	/// Runs only once per panel, because of m_unlocked. The hero's DPT is applied again before the
	/// upgrade costs and the talent button are refreshed.
	/// </summary>
	public void Awaken()
	{
		if(m_unlocked){
			return;
		}
		m_iconMask.gameObject.SetActive(false);
		m_heroButton.interactable = true;
		m_unlocked = true;
		// need to reset the DPT for the hero now that he's been unlocked
		m_hero.ApplyHeroDPT();
		UpdateHeroUpgradeButtons ();
		RefreshTalentButton ();
	}

	/// <summary>
	/// Returns whether the purchase went through. On success, a pooled particle object is placed at
	/// the icon's x and y with the prefab's own z, and given to TimedReturnObject with the talent
	/// FX lifetime.
	/// </summary>
	public bool PurchaseTalent()
	{
		if(m_hero.PurchaseCurrentTalent())
		{
			GameObject talentParticles = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.TalentBuyIconFXPrefab, null, new Vector3(m_heroIcon.transform.position.x, m_heroIcon.transform.position.y, Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.TalentBuyIconFXPrefab.transform.position.z));
			new TimedReturnObject(talentParticles, Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_talentBuyFXLifetime);
			Game.instance.PlayHeroTalentBuyFX(m_hero);
            Game.PlaySoundByName("NewTalent_Buy");
			RefreshTalentButton();
			return true;
		}
		else
		{
			Game.PlayGenericErrorSound();
			return false;
		}
	}

	//called when current gold is changed
	private void GoldValueChangedHandler(BigInteger a_previousValue, BigInteger a_newValue)
	{
		if(m_hero == null)
		{
			return;
		}
		StartGoldUpdatedCR();
	}

	private Coroutine m_goldUpdatedCR;
	/// <summary>
	/// m_goldUpdatedCR stays non-null until GoldUpdateCR finishes, so every gold change in the same
	/// frame shares one refresh.
	/// </summary>
	private void StartGoldUpdatedCR()
	{
		if(m_goldUpdatedCR == null){
			m_goldUpdatedCR = Runnable.Run(GoldUpdateCR(), "GoldUpdateCR");
		}
	}

	private IEnumerator GoldUpdateCR()
	{
		// Waits one frame so that changes made in the same frame are all in place before the
		// refresh.
		yield return null;
		RefreshTalentButton();
		m_upgradeHeroPanel.OnGoldChanged();
		m_goldUpdatedCR = null;
	}

	private void OnHeroDPTChanged(BigInteger a_previousValue, BigInteger a_newValue)
	{
		StartHeroDPTChangedCR();
	}

	private Coroutine m_heroDPTChangedCR;
	private void StartHeroDPTChangedCR()
	{
		if(m_heroDPTChangedCR == null){
			m_heroDPTChangedCR = Runnable.Run(HeroDPTChangedCR(), "HeroDPTChangedCR");
		}
	}

	private IEnumerator HeroDPTChangedCR()
	{
		yield return null;
		// Unity's overloaded equality makes this true once the panel is destroyed, so a panel
		// destroyed during the wait does nothing.
		if(this == null)
		{
			yield break;
		}

		// The handler is detached while the display updates, so stat changes caused by that work
		// do not reach OnHeroDPTChanged; it is attached again afterwards.
		m_hero.HeroStats.HeroDPT.Stat.OnStatValueChangedEvent -= OnHeroDPTChanged;
		UpdateDPSPercentage(false);
		m_hero.HeroStats.HeroDPT.Stat.OnStatValueChangedEvent += OnHeroDPTChanged;
		m_heroDPTChangedCR = null;
	}


	private void OnFighterDPChanged(BigInteger a_previousValue, BigInteger a_newValue)
	{
		// Only the latest value is kept; the coroutine reads it when it runs, so the last change
		// of a burst wins.
		m_newFighterDPValue = a_newValue;
		StartFighterDPChangedCR();
	}

	private BigInteger m_newFighterDPValue;
	private Coroutine m_fighterDPChangedCR;
	private void StartFighterDPChangedCR()
	{
		if(m_fighterDPChangedCR == null){
			m_fighterDPChangedCR = Runnable.Run(FighterDPChangedCR(), "FighterDPChangedCR");
		}
	}

	private IEnumerator FighterDPChangedCR()
	{
		yield return null;
		// Fighter heroes show click damage in place of the DPS share.
		L10N.MadlibBlock dpsMadLib = new L10N.MadlibBlock();
		dpsMadLib.AddArg("Amount", Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(m_newFighterDPValue));
		m_dpsText.text = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_clickDamageAmountText.GetStringWithFormat(dpsMadLib);

		// Detached during SetNextLevelDPS for the same reason as in HeroDPTChangedCR.
		GlobalStats.FighterDPAttack.Stat.OnStatValueChangedEvent -= OnFighterDPChanged;
		SetNextLevelDPS(true);
		GlobalStats.FighterDPAttack.Stat.OnStatValueChangedEvent += OnFighterDPChanged;
		m_fighterDPChangedCR = null;
	}

	private void OnGlobalDPTChanged(BigInteger a_previousValue, BigInteger a_newValue)
	{
		StartOnGlobalDPTChangedCR();
	}

	private Coroutine m_globalDPTChangedCR;
	private void StartOnGlobalDPTChangedCR()
	{
		if(m_globalDPTChangedCR == null){
			m_globalDPTChangedCR = Runnable.Run(GlobalDPTChangedCR(), "GlobalDPTChangedCR");
		}
	}

	private IEnumerator GlobalDPTChangedCR()
	{
		yield return null;
		GlobalStats.DPT.Stat.OnStatValueChangedEvent -= OnGlobalDPTChanged;
		UpdateDPSPercentage(false);
		GlobalStats.DPT.Stat.OnStatValueChangedEvent += OnGlobalDPTChanged;
		m_globalDPTChangedCR = null;
	}

	private void OnDPTActiveClickingBonusMultiplierChanged(BigInteger a_prevValue, BigInteger a_newValue)
	{
		// No field tracks this runnable; repeated calls start it again under the same name.
		Runnable.Run(UpdateDPSDisplayDelay(), UPDATE_DPS_RUNNABLE_NAME);
	}

	private void OnHeroAwaken(HeroInstance a_hero)
	{
		if(a_hero != m_hero)
		{
			return;
		}

		UpdateDPSPercentage(false);
	}

	/// <summary>
	/// Returns early when a singleton is missing, or when the hero is unawakened or has no DPT. The
	/// abbreviated hero DPS is recomputed only when the hero value changes or a_force is set, and
	/// the next-level preview is refreshed every time the text is rebuilt.
	/// </summary>
	private void UpdateDPSPercentage(bool a_force = false)
	{
		if(m_hero == null || GameScreen.Instance == null || Game.instance == null)
		{
			return;
		}

		if(!m_hero.IsAwakened || m_hero.HeroDPT <= 0)
		{
			return;
		}
		m_hero.HeroStats.GlobalStatsDPTModifiers.Set(GlobalStats.DPTBaseFormula);
		BigInteger heroDPS = m_hero.HeroDisplayDPT;

		if(m_lastTotalDPS != GlobalStats.DPT || m_lastHeroDPS != heroDPS || a_force)
		{
			L10N.MadlibBlock dpsMadLib = new L10N.MadlibBlock();
			m_lastTotalDPS = GlobalStats.DPT;

			if(m_lastHeroDPS != heroDPS || a_force)
			{
				m_lastDPSStringValue = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(heroDPS);
				m_lastHeroDPS = heroDPS;
			}

			// A zero total gives 0 instead of a division. The result is scaled by 100 and printed
			// with F0, so a result of 0.253 shows as "25".
			m_DPSpercent = GlobalStats.DPT.Value > 0 ? BigInteger.ComputePercent(m_hero.HeroDPT, GlobalStats.DPT, 100000) : 0;
			m_DPSpercent = m_DPSpercent * 100;
			dpsMadLib.AddArg("DPS", m_lastDPSStringValue);
			dpsMadLib.AddArg("Percent", m_DPSpercent.ToString("F0"));
			m_dpsText.text = m_dpsTextString.GetStringWithFormat(dpsMadLib);
			SetNextLevelDPS(true);
		}
	}

	private void HeroTalentCostChangedHandler(BigInteger a_newCost)
	{
		RefreshTalentButton();
	}

	private Coroutine m_refreahTalentButtonCRExecuting;
	/// <summary>
	/// Only one refresh can be pending at a time. While the panel is inactive, the request is only
	/// recorded and runs from OnEnable.
	/// </summary>
	private void RefreshTalentButton()
	{
		if(m_refreahTalentButtonCRExecuting != null)
		{
			return;
		}

		if (gameObject.activeInHierarchy) {
			m_refreahTalentButtonCRExecuting = Runnable.Run(RefreshTalentButtonCR(), REFRESH_TALENT_BUTTON_RUNNABLE_NAME);
		}else{
			m_isDirty = true;
		}
	}

	private IEnumerator RefreshTalentButtonCR()
	{
		// The flag is cleared before the wait, so a request made during that frame is merged into
		// this run and does not mark the panel dirty again.
		m_isDirty = false;
		yield return null;
		HeroTalentInstance talent = m_hero.CurrentTalent();

		// The talent button appears only from hero level 5, and only when a current talent exists.
		if(talent != null && m_hero.HeroLevel >= 5){
			// Removed first so the handler added again below is never attached twice to the same
			// talent.
			talent.OnHeroTalentCostChangedEvent -= HeroTalentCostChangedHandler;

			if(m_talentMultiplierUI != null)
			{
				m_talentMultiplierUI.gameObject.SetActive(false);
			}
			m_talentButton.gameObject.SetActive(true);
			// A talent is buyable once the hero reaches its level; below that, the button shows
			// the unlock level and cannot be clicked.
			if(m_hero.HeroLevel >= talent.TalentAsset.Level){
				m_talentTitleText.text = m_newTalentText.Text;
				m_talentCost.text = talent.CostAsString();
				EverClickerTutorialManager.Instance.PostTrigger(null,ClickerTutorialEvents.TUTORIAL_EVENT_ON_TALENTS_AVAILABLE);
                m_talentCurrency.gameObject.SetActive(true);
                m_talentButton.interactable = true;
                // The material only shows whether the player can afford the talent. The button
                // stays interactable, and PurchaseTalent reports a failed purchase.
                if (talent.Cost() <= Platform.Utility.MonoSingleton<GameClient>.Instance.CurrentGold)
                {
                    m_talentButtonImage.material = m_activeTalentMaterial;
                }
                else
                {
                    m_talentButtonImage.material = m_inActiveTalentMaterial;
                }
                talent.OnHeroTalentCostChangedEvent += HeroTalentCostChangedHandler;
			}else{
				m_talentTitleText.text = m_nextTalentText.Text;
				m_talentCost.text = string.Format("{0} {1}", Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_levelText.Text ,talent.TalentAsset.Level);
				m_talentCurrency.gameObject.SetActive(false);
				m_talentButton.interactable = false;
				m_talentButtonImage.material = m_inActiveTalentMaterial;
			}

		}else{
			if(m_talentButton.gameObject.activeSelf)
			{
				m_talentButton.gameObject.SetActive(false);
			}
			// With no talent to show, level 5 or above and zero DPC per level, shows the next
			// level at which the multiplier rises. With an increment of 25, level 37 has remainder
			// 12 and gives 50; level 50 has remainder 0 and gives 75.
			if(m_hero.HeroLevel >= 5 && m_hero.HeroTemplate.DPCPerLevel == 0 && m_talentMultiplierUI != null)
			{
				m_talentMultiplierUI.gameObject.SetActive(true);

				long nextLevel = m_hero.HeroLevel;
				long remainder = nextLevel % ClientConstants.TALENT_DPS_MULTIPLIER_LEVEL_INC;
				nextLevel += ClientConstants.TALENT_DPS_MULTIPLIER_LEVEL_INC - remainder;
				m_hero.HeroStats.HeroTalentDPSMultiplierNextLevel.Set(nextLevel);

				m_talentMultiplierUI.Show(m_hero.HeroStats.HeroTalentDPSMultiplier, nextLevel);
			}
		}
		// Not forced, so the level label is rewritten only if the level changed.
		UpdateText();
		m_refreahTalentButtonCRExecuting = null;
	}

	public void SwapAvatar()
	{
		// Swaps when no hero is current, even an unawakened one, or when this awakened hero
		// differs from the current hero by DebugName.
		if (Game.instance.CurrentHero == null || (Game.instance.CurrentHero.DebugName != m_hero.DebugName && m_hero.IsAwakened))
		{
			Game.instance.SetHeroAvatar(m_hero, true);
		}

	}

	public void UpdateLevelUpButton(int levels)
	{
		m_upgradeHeroPanel.UpdateNumberOfLevels (levels, true);
	}

	public void PlayLevelUpFX(){
		TimedReturnObject levelUpFX = new TimedReturnObject(Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.LevelUpIconFXPrefab, null, new Vector3(m_heroIcon.transform.position.x, m_heroIcon.transform.position.y, Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.LevelUpIconFXPrefab.transform.position.z)), Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_levelUpFXLifetime);
		Game.instance.PlayHeroLevelUpFX(m_hero);
	}

	public void UpdateHeroUpgradeButtons()
	{
		if(m_hero.IsAwakened){
			m_upgradeHeroPanel.UpdateUpgradeCosts();
		}
		UpdateText ();
	}

	private void UpdateText(bool a_forceUpdate = false){
		if(m_hero == null){
			return;
		}
		UpdateCurrentLevelDisplay(a_forceUpdate);
	}

	private void UpdateCurrentLevelDisplay(bool a_force)
	{
		// Also rewrites when the hero is awakened but the cached level is below 1. An unawakened
		// hero shows level 0.
		if (m_hero.HeroLevel != m_lastHeroLevel || (m_hero.IsAwakened && m_lastHeroLevel < 1) || a_force)
		{
			m_lastHeroLevel = m_hero.IsAwakened ? m_hero.HeroLevel : 0;
			L10N.MadlibBlock dpsMadLib = new L10N.MadlibBlock();
			dpsMadLib.AddArg("Amount", m_lastHeroLevel);
			m_levelText.text = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_levelAmountShortText.GetStringWithFormat(dpsMadLib);
		}
	}

	/// <summary>
	/// Previews damage at the current level plus the panel's pending level-ups: at level 10 with
	/// CurrentlevelUp 5, it reads the value at level 15.
	/// </summary>
	public void SetNextLevelDPS(bool a_update){
		if(m_setNextLevelDPSRecursionCheck){
			return;
		}
		m_setNextLevelDPSRecursionCheck = true;
		if(m_hero.IsAwakened){
			m_nextLevelDPSText.enabled = true;
			m_hero.HeroStats.GlobalStatsDPTModifiers.Set(GlobalStats.DPTBaseFormula);
			// Without a_update, the text is rebuilt only when that target level differs from
			// HeroNextLevel.
			if (a_update || m_upgradeHeroPanel.CurrentlevelUp + m_hero.HeroLevel != m_hero.HeroNextLevel) {
				m_nextLevelDPSText.m_madLibs.AddArg("lvlAmt", m_upgradeHeroPanel.CurrentlevelUp);
				m_nextLevelDPSText.m_madLibs.AddArg("lvl", Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_levelText.Text);
				if(m_hero.HeroDPT != 0){
					m_nextLevelDPSText.m_madLibs.AddArg("DT", Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_dpsText.Text);
					BigInteger dt = m_hero.HeroDisplayDPTAtLevel(m_upgradeHeroPanel.CurrentlevelUp + m_hero.HeroLevel);
					if (dt != m_lastDmgVal) {
						m_lastDmgVal = dt;
						m_lastDmgValStringValue = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(m_lastDmgVal);
					}
					m_nextLevelDPSText.m_madLibs.AddArg("DamVal", m_lastDmgValStringValue);
				}else{
					m_nextLevelDPSText.m_madLibs.AddArg("DT", Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_clickDamageShortText.Text);
					BigInteger dt = m_hero.HeroAttackLevel(m_upgradeHeroPanel.CurrentlevelUp + m_hero.HeroLevel);
					if (dt != m_lastDmgVal) {
						m_lastDmgVal = dt;
						m_lastDmgValStringValue = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(m_lastDmgVal);
					}
					m_nextLevelDPSText.m_madLibs.AddArg("DamVal", m_lastDmgValStringValue);
				}
				m_nextLevelDPSText.RefreshText();
			}
		}else{
			m_nextLevelDPSText.enabled = false;
		}
		// Cleared on every path, so the guard never stays set.
		m_setNextLevelDPSRecursionCheck = false;
	}

	private void HeroIconClickedHandler()
	{
		SwapAvatar();
	}

	private void PurchaseTalentClickedHandler()
	{
		HeroTalentInstance talent = m_hero.CurrentTalent();
		// The talent panel opens only when the current talent's level has been reached; otherwise
		// the error sound plays.
		if(talent != null && talent.TalentAsset.Level <= m_hero.HeroLevel){
			GameScreen.Instance.TalentPanel.DisplayTalentPanel(this);
            Game.PlaySoundByName("NewTalent_Open");
        }else{
			Game.PlayGenericErrorSound();
		}
	}

	private void ExpandedHeroClickedHandler()
	{
		HeroInspectionView.DisplayHeroInspection(m_hero);
        Game.PlaySoundByName("Generic_PaperOpen");
    }

	private void OnAbilityUpdateEvent(EventParticipant a_participant, ClickerEvents a_event)
	{
		Runnable.Run(UpdateDPSDisplayDelay(), UPDATE_DPS_RUNNABLE_NAME);
	}

	/// <summary>
	/// Play-mode changes schedule the same delayed refresh as ability updates.
	/// </summary>
	private void OnBeginActivePlay(EventParticipant a_participant, ClickerEvents a_event)
	{
		Runnable.Run (UpdateDPSDisplayDelay (), UPDATE_DPS_RUNNABLE_NAME);
	}

	private void OnBeginPassivePlay(EventParticipant a_participant, ClickerEvents a_event)
	{
		Runnable.Run (UpdateDPSDisplayDelay (), UPDATE_DPS_RUNNABLE_NAME);
	}

	private IEnumerator UpdateDPSDisplayDelay()
	{
		yield return null;
		// Both updates are forced, so they run even if the cached values look unchanged.
		yield return null; // skip another frame because some abilities need to update
		UpdateText(true);
		UpdateDPSPercentage(true);
	}
}
