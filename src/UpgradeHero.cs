/*
 * Drives a hero's buy button: before awakening it shows and charges the awaken cost, and afterward
 * it works out how many levels, up to the requested m_numberOfLevels, the player's gold can buy
 * and at what discounted price. Init must run first. It subscribes to locale and discount changes
 * and, for awakened heroes, to a static timer shared by every instance that polls
 * UpdateUpgradeCosts. ShouldUpdateCost filters those polls by how gold moved, and ComputeCost
 * writes target levels into hero stats and reads the totals back. SetLevelUpAmount, SetCostAmount
 * and ToggleButtonObjects then refresh the labels and the active/inactive visuals.
 */
using System;
using System.Globalization;
using Platform.Analytics;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeHero : MonoBehaviour
{
  [SerializeField]
  protected Text cost;
  [SerializeField]
  protected Text amount;
  [SerializeField]
  protected GameObject m_activeButtonImage;
  [SerializeField]
  protected GameObject m_inactiveButtonImage;
  [SerializeField]
  protected Image m_activeCurrency;
  [SerializeField]
  protected Image m_inactiveCurrency;
  [SerializeField]
  protected Text m_inactiveText;
  [SerializeField]
  protected float m_levelCostUpdateInterval = 0.3f;
  [SerializeField]
  protected LocalizationText m_awakenText;
  [SerializeField]
  protected LocalizationText m_levelUpAmountText;
  /// <summary>
  /// Hero level that m_price pays up to (current level plus m_currentlevelUp). PurchaseLevelUpgrade
  /// zeroes it so an old target never counts as reached in ShouldUpdateCost.
  /// </summary>
  private long m_priceLevel;
  private HeroInstance m_hero;
  private HeroPanel m_heroScreen;
  /// <summary>
  /// Levels the next purchase grants; ComputeCost may cut it below m_numberOfLevels to what gold
  /// covers, but never below 1.
  /// </summary>
  private long m_currentlevelUp = 1;
  /// <summary>
  /// m_levelUpDisplay and m_costDisplay hold the values currently rendered, compared in
  /// SetLevelUpAmount and SetCostAmount to skip rebuilding unchanged text.
  /// </summary>
  private long m_levelUpDisplay;
  private BigInteger m_costDisplay;
  /// <summary>
  /// Price of the next purchase after discount; ComputeCost replaces a zero total with the maximum
  /// value.
  /// </summary>
  private BigInteger m_price = 0;
  /// <summary>
  /// Gold seen at the previous ShouldUpdateCost call, used to tell whether gold rose or fell since
  /// then.
  /// </summary>
  private BigInteger m_curGold = 0;
  /// <summary>
  /// Levels the player asked to buy per press, set by UpdateNumberOfLevels.
  /// </summary>
  private long m_numberOfLevels = 1;
  /// <summary>
  /// Static, so one timer serves every UpgradeHero; it is built once with the interval of whichever
  /// instance enables it first.
  /// </summary>
  private static GameUtils.SharedTimer m_updateCostsTimer;

  public long CurrentlevelUp
  {
    get
    {
      return this.m_currentlevelUp;
    }
  }

  public void Init(HeroInstance a_heroInstance, HeroPanel a_heroScreen)
  {
    if (Singleton<KILocale>.HasInstance)
      Singleton<KILocale>.Instance().OnLocaleChanged += new KILocale.LocaleChangedDelegate(this.OnLocaleChanged);
    this.m_hero = a_heroInstance;
    this.m_heroScreen = a_heroScreen;
    // Both labels start in the awaken state; the awakened branch below replaces them with the
    // level count and price.
    this.amount.text = this.m_awakenText.Text;
    this.m_inactiveText.text = this.cost.text;
    if (a_heroInstance.IsAwakened)
    {
      // Forced update (a_update true) so the price is computed even though ShouldUpdateCost would
      // see no gold change.
      this.UpdateNumberOfLevels(1L, true);
      this.EnableUpdateCostsTimedUpdate();
    }
    else
      this.SetCostAmount(this.m_hero.AwakenCost);
    // Any change to the hero cost discount stat forces a recompute through
    // DiscountValueChangedHandler.
    GlobalStats.HeroRelatedCostDiscount.Stat.OnStatValueChangedEvent += new Action<double, double>(this.DiscountValueChangedHandler);
  }

  private void DisableUpdateCostsTimedUpdate()
  {
    if (m_updateCostsTimer == null)
      return;
    // Removing a delegate that was never added does nothing, so this can also run from OnDestroy
    // for unawakened heroes.
    m_updateCostsTimer.m_timedEvent -= new Action(this.UpdateUpgradeCosts);
  }

  private void EnableUpdateCostsTimedUpdate()
  {
    if (m_updateCostsTimer == null)
      m_updateCostsTimer = new GameUtils.SharedTimer("UpgradeHero:UpdateCosts", 1f, true, this.m_levelCostUpdateInterval);
    // Removing before adding keeps this instance subscribed at most once, however often it is
    // enabled.
    m_updateCostsTimer.m_timedEvent -= new Action(this.UpdateUpgradeCosts);
    m_updateCostsTimer.m_timedEvent += new Action(this.UpdateUpgradeCosts);
  }

  private void OnDestroy()
  {
    if (Singleton<KILocale>.HasInstance)
      Singleton<KILocale>.Instance().OnLocaleChanged -= new KILocale.LocaleChangedDelegate(this.OnLocaleChanged);
    GlobalStats.HeroRelatedCostDiscount.Stat.OnStatValueChangedEvent -= new Action<double, double>(this.DiscountValueChangedHandler);
    this.DisableUpdateCostsTimedUpdate();
  }

  private void OnLocaleChanged(CultureInfo a_cultureInfo, string a_isoCode)
  {
    // Rebuilt directly from m_levelUpDisplay because SetLevelUpAmount skips its work when the
    // count has not changed.
    if (this.m_hero.IsAwakened)
    {
      L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
      madlibBlock.AddArg<long>("Amount", this.m_levelUpDisplay);
      this.amount.text = this.m_levelUpAmountText.GetStringWithFormat(madlibBlock);
    }
    else
      this.amount.text = this.m_awakenText.Text;
  }

  private void OnHeroLevelUp(EventParticipant a_participant, ClickerEvents a_event)
  {
    // Lets a hero that just awakened start receiving timed cost updates.
    if (this.m_hero.IsAwakened)
      this.EnableUpdateCostsTimedUpdate();
    this.m_heroScreen.UpdateHeroUpgradeButtons();
  }

  /// <summary>
  /// Decides whether a timer tick needs a full ComputeCost, based on how gold moved since the last
  /// check. Example with m_price 150: gold going from 100 to 120 returns false because it is still
  /// unaffordable, going from 120 to 160 returns true, and a drop while already unaffordable
  /// returns false.
  /// </summary>
  private bool ShouldUpdateCost()
  {
    BigInteger currentGold = MonoSingleton<GameClient>.Instance.CurrentGold;
    bool goldDecreased = currentGold < this.m_curGold;
    bool goldIncreased = currentGold > this.m_curGold;
    if (!goldIncreased && !goldDecreased)
      return false;
    // True when the last computation already reached the full requested level count, so more gold
    // cannot buy more.
    bool reachedPriceLevel = this.m_hero.HeroLevel + this.m_numberOfLevels == this.m_priceLevel;
    bool couldAfford = this.m_curGold >= this.m_price;
    // Stored after couldAfford is taken, so that check uses the old gold.
    this.m_curGold = currentGold;
    if (goldIncreased && reachedPriceLevel && couldAfford)
      return false;
    if (goldDecreased && !couldAfford)
      return false;
    bool canAfford = currentGold >= this.m_price;
    if (goldIncreased && !couldAfford && !canAfford)
      return false;
    return true;
  }

  private void ComputeCost()
  {
    // CalculatePercentDiscount returns a price multiplier. Dividing gold by it lets undiscounted
    // totals be compared with gold; for example, a multiplier of 0.8 and 800 gold give a budget of
    // 1000.
    double discount = Game.instance.CalculatePercentDiscount();
    BigInteger remainingGold = MonoSingleton<GameClient>.Instance.CurrentGold;
    if (discount != 1.0)
      remainingGold = BigInteger.Multiply(remainingGold, 1.0 / discount, BigInteger.RoundingModeType.RoundDown);
    // First tries the full requested count: the final level is written into the stats, then
    // HeroLevelCostTotal is read for it.
    this.m_priceLevel = this.m_hero.HeroLevel + this.m_numberOfLevels;
    this.m_currentlevelUp = this.m_numberOfLevels;
    this.m_hero.HeroStats.HeroLevelCostFinalLevel.Set(this.m_priceLevel);
    this.m_price = this.m_hero.HeroStats.HeroLevelCostTotal;
    if (this.m_price > remainingGold)
    {
      // When that is unaffordable, the stats are fed the budget and logs to estimate the most
      // levels purchasable, floored and clamped to at least 1.
      this.m_hero.HeroStats.PlayerCurrentGold.Set(remainingGold);
      this.m_hero.HeroStats.HeroMaxLevelsPurchasableLogOne.Set(this.m_hero.HeroStats.HeroMaxLevelsPurchasableOne.Value.Log());
      this.m_hero.HeroStats.HeroMaxLevelsPurchasableLogTwo.Set(Math.Log(this.m_hero.HeroStats.HeroMaxLevelsPurchasableTwo));
      this.m_currentlevelUp = Math.Max(this.m_hero.HeroStats.HeroMaxLevelsPurchasable.Value.ToBigInteger(BigInteger.RoundingModeType.RoundDown, 0L).LongValue(), 1L);
      this.m_priceLevel = this.m_hero.HeroLevel + this.m_currentlevelUp;
      this.m_hero.HeroStats.HeroLevelCostFinalLevel.Set(this.m_priceLevel);
      this.m_price = this.m_hero.HeroStats.HeroLevelCostTotal;
    }
    // The estimate may still overshoot, so this steps down one level at a time until the price is
    // affordable or only one level remains; a single level can stay unaffordable.
    while (this.m_price > remainingGold && this.m_currentlevelUp > 1L)
    {
      --this.m_currentlevelUp;
      this.m_priceLevel = this.m_hero.HeroLevel + this.m_currentlevelUp;
      this.m_hero.HeroStats.HeroLevelCostFinalLevel.Set(this.m_priceLevel);
      this.m_price = this.m_hero.HeroStats.HeroLevelCostTotal;
    }
    // The discount is applied to the final price only when it is noticeably below 1.
    if (discount < 0.9999)
      this.m_price = BigInteger.Multiply(this.m_price, discount, BigInteger.RoundingModeType.RoundDown);
    if (!this.m_price.IsZero())
      return;
    // A zero total becomes the maximum value, so every gold >= m_price check fails instead of
    // offering a free purchase.
    this.m_price.SetMaxValue();
  }

  /// <summary>
  /// Sets the requested level count and refreshes the button. With a_update false, awakened heroes
  /// recompute only when ShouldUpdateCost agrees, and the hero panel's next-level DPS is refreshed
  /// only if the price changed.
  /// </summary>
  public void UpdateNumberOfLevels(long a_numberOfLevels, bool a_update = false)
  {
    this.m_numberOfLevels = a_numberOfLevels;
    if (this.m_hero.IsAwakened)
    {
      if (!this.ShouldUpdateCost() && !a_update)
        return;
      BigInteger previousPrice = this.m_price;
      this.ComputeCost();
      this.SetLevelUpAmount(this.m_currentlevelUp);
      this.SetCostAmount(this.m_price);
      this.OnGoldChanged();
      if (this.m_price == previousPrice && !a_update)
        return;
      this.m_heroScreen.SetNextLevelDPS(a_update);
    }
    else
    {
      // Unawakened heroes always show the awaken cost and toggle visuals on whether gold covers
      // it.
      this.SetCostAmount(this.m_hero.AwakenCost);
      if (MonoSingleton<GameClient>.Instance.CurrentGold >= this.m_hero.AwakenCost)
        this.ToggleButtonObjects(true, false);
      else
        this.ToggleButtonObjects(false, true);
    }
  }

  /// <summary>
  /// Timer callback; passes the stored count unforced so ShouldUpdateCost can skip unchanged cases.
  /// </summary>
  public void UpdateUpgradeCosts()
  {
    if (!this.m_hero.IsAwakened)
      return;
    this.UpdateNumberOfLevels(this.m_numberOfLevels, false);
  }

  private void OnEnable()
  {
    if (!MonoSingleton<GameClient>.HasInstance)
      return;
    // Both level-ups and awakenings go through OnHeroLevelUp; registration follows the component's
    // enabled state.
    MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HERO_LEVELUP, new EventManager.EventHandler(this.OnHeroLevelUp));
    MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, new EventManager.EventHandler(this.OnHeroLevelUp));
  }

  private void OnDisable()
  {
    if (!MonoSingleton<GameClient>.HasInstance)
      return;
    MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_HERO_LEVELUP, new EventManager.EventHandler(this.OnHeroLevelUp));
    MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, new EventManager.EventHandler(this.OnHeroLevelUp));
  }

  /// <summary>
  /// Handles a press. An awakened hero buys m_currentlevelUp levels for m_price, an unlocked
  /// unawakened hero is awakened if gold covers AwakenCost, and anything else plays the error
  /// sound. Every path ends with a forced refresh.
  /// </summary>
  private void PurchaseLevelUpgrade()
  {
    if (MonoSingleton<GameClient>.Instance.CurrentGold >= this.m_price && this.m_hero.IsAwakened)
    {
      // Clears the reached-target marker before the level changes.
      this.m_priceLevel = 0L;
      MonoSingleton<GameClient>.Instance.SpendGold(this.m_price);
      this.m_hero.LevelUp(this.m_currentlevelUp);
      GlobalStats.LifetimeHeroLevels.Add(this.m_currentlevelUp);
      this.m_heroScreen.UpdateHeroUpgradeButtons();
      this.m_heroScreen.PlayLevelUpFX();
      Game.PlaySoundByName("HeroDisplay_LevelUp");
      EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_HERO_LEVEL);
      Singleton<Analytics>.Instance().LogEvent("HERO_LEVEL_UP", this.m_hero.HeroTemplate.TID, this.m_hero.HeroLevel, (int) GlobalStats.CurrentLevel.Get(), (int) GlobalStats.CurrentDefeatedCount.Get() + 1);
    }
    else if (this.m_hero.IsUnlocked && !this.m_hero.IsAwakened && MonoSingleton<GameClient>.Instance.CurrentGold >= this.m_hero.AwakenCost)
    {
      // On a new game with no hero awakened yet, starting resources are spawned before this
      // awakening.
      if (GlobalStats.NewGameCount.Value > 0L && Game.instance.GetNumberAwakenedHeroes() == 0)
        Game.instance.SpawnStartingResources();
      this.m_hero.Awaken();
      MonoSingleton<GameClient>.Instance.UpdateTotalAwakenedHeroes();
      bool isRepeatAwaken = !this.m_hero.IsFirstLifetimeAwaken;
      this.m_heroScreen.Awaken();
      // The avatar is swapped when this is not the hero's first awakening in its lifetime, and a
      // spawn event is sent if Game accepts the avatar.
      if (isRepeatAwaken)
      {
        this.m_heroScreen.SwapAvatar();
        if (Game.instance.SetHeroAvatar(this.m_hero))
          EventManager.NotifyEvent(this.m_hero.VisualInstance.gameObject, ClickerEvents.EVENT_ON_SPAWN);
      }
      this.SetLevelUpAmount(this.m_numberOfLevels);
      Singleton<Analytics>.Instance().LogEvent("HERO_AWAKEN", this.m_hero.HeroTemplate.TID, (int) GlobalStats.CurrentLevel.Get(), (int) GlobalStats.CurrentDefeatedCount.Get() + 1);
      // On a new game, hero index 0 is preloaded with any pre-purchased fighter levels.
      if (GlobalStats.NewGameCount.Value > 0L && this.m_hero.HeroIndex == 0L)
      {
        long purchasedFighterLevels = GlobalStats.PrePurchasedFighterLevels;
        if (purchasedFighterLevels > 0L)
          this.m_hero.PreloadLevels(purchasedFighterLevels);
      }
      Game.PlaySoundByName("HeroDisplay_Awaken");
    }
    else
      Game.PlayGenericErrorSound();
    // Runs even after the error sound, so labels match the current gold.
    this.UpdateNumberOfLevels(this.m_numberOfLevels, true);
  }

  /// <summary>
  /// Switches between active and inactive visuals from current gold; awakened heroes also keep
  /// their count and price labels in sync. Returns early before Init has set the hero.
  /// </summary>
  public void OnGoldChanged()
  {
    if (this.m_hero == null)
      return;
    if (this.m_hero.IsAwakened && MonoSingleton<GameClient>.Instance.CurrentGold >= this.m_price || !this.m_hero.IsAwakened && MonoSingleton<GameClient>.Instance.CurrentGold >= this.m_hero.AwakenCost)
    {
      this.ToggleButtonObjects(true, false);
    }
    else
    {
      if (this.m_hero.IsAwakened && this.m_currentlevelUp != 0L && this.m_price <= MonoSingleton<GameClient>.Instance.CurrentGold)
      {
        this.ToggleButtonObjects(true, false);
        this.SetLevelUpAmount(this.m_currentlevelUp);
        this.SetCostAmount(this.m_price);
      }
      else
      {
        this.ToggleButtonObjects(false, true);
        if (!this.m_hero.IsAwakened)
          return;
        this.SetLevelUpAmount(this.m_currentlevelUp);
        this.SetCostAmount(this.m_price);
      }
    }
  }

  private void DiscountValueChangedHandler(double a_previousValue, double a_newValue)
  {
    this.UpdateNumberOfLevels(this.m_numberOfLevels, true);
  }

  /// <summary>
  /// Tolerates unassigned references, and calls SetActive only when the state actually differs.
  /// </summary>
  private void ToggleButtonObjects(bool a_active, bool a_inactive)
  {
    if (this.m_inactiveCurrency != null && this.m_inactiveCurrency.gameObject.activeSelf != a_inactive)
      this.m_inactiveCurrency.gameObject.SetActive(a_inactive);
    if (this.m_inactiveText != null && this.m_inactiveText.gameObject.activeSelf != a_inactive)
      this.m_inactiveText.gameObject.SetActive(a_inactive);
    if (this.m_inactiveButtonImage != null && this.m_inactiveButtonImage.gameObject.activeSelf != a_inactive)
      this.m_inactiveButtonImage.SetActive(a_inactive);
    if (this.cost != null && this.cost.gameObject.activeSelf != a_active)
      this.cost.gameObject.SetActive(a_active);
    if (this.m_activeCurrency != null && this.m_activeCurrency.gameObject.activeSelf != a_active)
      this.m_activeCurrency.gameObject.SetActive(a_active);
    if (this.m_activeButtonImage == null || this.m_activeButtonImage.gameObject.activeSelf == a_active)
      return;
    this.m_activeButtonImage.SetActive(a_active);
  }

  private void SetLevelUpAmount(long a_amount)
  {
    if (this.m_levelUpDisplay == a_amount || this.amount == null)
      return;
    this.m_levelUpDisplay = a_amount;
    L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
    madlibBlock.AddArg<long>("Amount", this.m_levelUpDisplay);
    this.amount.text = this.m_levelUpAmountText.GetStringWithFormat(madlibBlock);
  }

  private void SetCostAmount(BigInteger a_cost)
  {
    if (this.m_costDisplay == a_cost || this.cost == null)
      return;
    this.m_costDisplay = a_cost;
    this.cost.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(this.m_costDisplay);
    // The inactive label mirrors the formatted cost, so both button states show the same price.
    this.m_inactiveText.text = this.cost.text;
  }
}
