/*
 * Builds a scrolling list of hero panels and reveals more of them as gold grows. Display walks the
 * client's hero instances in enumeration order. For each hero it stores a gold threshold taken
 * from the hero before it, and creates a panel only for heroes that are awakened, the index-zero
 * hero, or unlocked and affordable. Each gold change records the new value and starts at most one
 * coroutine, which creates panels for heroes that have since become affordable. A cycling level-up
 * amount is pushed to the banner text and to every existing panel, and game unload drops all
 * panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class HeroInventoryView : MonoBehaviour
{
  [TemplateIDField(typeof(GameObject), "Hero Display View Prefab", "Prefab to create for each unlocked Hero")]
  [SerializeField]
  protected int m_heroPanelPrefabID;

  [SerializeField]
  protected Button m_levelUpBanner;

  [SerializeField]
  protected LocalizedText m_levelBannerText;

  [SerializeField]
  protected CullToRect m_heroContainer;

  [SerializeField]
  private GameScreenTab m_heroTab;

  [SerializeField]
  protected ScrollRect m_scrollRect;

  [SerializeField]
  protected float m_focusScrollOffset;

  /// <summary>
  /// Amounts cycled by LevelUpAmountClickedHandler; Display always shows entry 0 on the banner.
  /// </summary>
  [SerializeField]
  protected int[] m_LevelUpValues = new int[4];

  private int m_LevelUpValueIndex;
  /// <summary>
  /// Keyed like HeroDataInstances. Display fills it with Add, so it expects none of those keys to
  /// be present yet.
  /// </summary>
  private Dictionary<int, HeroInventoryView.HeroDisplayData> m_heroDisplays = new Dictionary<int, HeroInventoryView.HeroDisplayData>();
  private GameObject m_heroPanelPrefabCache;
  /// <summary>
  /// Non-null while a gold pass is pending, which keeps a second pass from starting.
  /// </summary>
  private Coroutine m_goldUpdateCR;
  /// <summary>
  /// Only the latest value is kept, so several gold changes before the pass runs collapse into one
  /// check.
  /// </summary>
  private BigInteger m_newGoldValue;

  public bool isOn
  {
    get
    {
      return this.m_heroTab.isOn;
    }
    set
    {
      this.m_heroTab.isOn = value;
    }
  }

  public int LevelUpValue
  {
    get
    {
      return this.m_LevelUpValues[this.m_LevelUpValueIndex];
    }
  }

  private void Start()
  {
    // Panels are instantiated from this cached prefab in CreateHeroInfoView.
    this.m_heroPanelPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(this.m_heroPanelPrefabID, 1, AssetCacher.FlushMethod.Remove);
    MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_UNLOAD, new EventManager.EventHandler(this.OnGameUnload));
    GlobalStats.CurrentGold.Stat.OnStatValueChangedEvent += new Action<BigInteger, BigInteger>(this.GoldValueChangedHandler);
  }

  private void OnDestroy()
  {
    // The client may already be gone during teardown, but the gold handler is removed either way.
    if (MonoSingleton<GameClient>.Instance != null)
      MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_UNLOAD, new EventManager.EventHandler(this.OnGameUnload));
    GlobalStats.CurrentGold.Stat.OnStatValueChangedEvent -= new Action<BigInteger, BigInteger>(this.GoldValueChangedHandler);
  }

  public void Display()
  {
    this.UpdateLvlUpText(this.m_LevelUpValues[0]);
    BigInteger revealGold = BigInteger.CreateWithValueZero;
    using (Dictionary<int, HeroInstance>.Enumerator enumerator = MonoSingleton<GameClient>.Instance.HeroDataInstances.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        KeyValuePair<int, HeroInstance> current = enumerator.Current;
        HeroInventoryView.HeroDisplayData heroDisplayData = new HeroInventoryView.HeroDisplayData();
        heroDisplayData.Hero = current.Value;
        heroDisplayData.RevealGold = revealGold;
        this.m_heroDisplays.Add(current.Key, heroDisplayData);
        // Example: hero index 0 is shown and sets the next threshold to 1. A following hero with
        // AwakenCost 50 makes the third hero need gold of at least 50 once unlocked.
        if (current.Value.IsAwakened || current.Value.HeroIndex == 0L || current.Value.IsUnlocked && (BigInteger) GlobalStats.CurrentGold >= revealGold)
          this.CreateHeroInfoView(heroDisplayData);
        revealGold = current.Value.HeroIndex != 0L ? current.Value.AwakenCost : 1L;
      }
    }
  }

  public void ScrollToTop()
  {
    if (this.m_scrollRect == null)
      return;
    this.m_scrollRect.verticalNormalizedPosition = 1f;
  }

  public void LevelUpAmountClickedHandler()
  {
    // Wraps around, e.g. with four values index 3 becomes (3+1)%4 = 0.
    this.m_LevelUpValueIndex = (this.m_LevelUpValueIndex + 1) % this.m_LevelUpValues.Length;
    // An amount of 1 is treated as the multiplier being off.
    if (this.LevelUpValue == 1)
      Game.PlaySoundByName("LevelUpMultiplier_Deactivate", Game.GenericSoundBankID);
    else
      Game.PlaySoundByName("LevelUpMultiplier_Activate", Game.GenericSoundBankID);
    this.UpdateLvlUpText(this.LevelUpValue);
    using (Dictionary<int, HeroInventoryView.HeroDisplayData>.Enumerator enumerator = this.m_heroDisplays.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        KeyValuePair<int, HeroInventoryView.HeroDisplayData> current = enumerator.Current;
        // Unrevealed heroes have no panel yet; CreateHeroInfoView gives them the current amount
        // when they appear.
        if (current.Value.HeroInfoView != null)
          current.Value.HeroInfoView.UpdateLevelUpButton(this.LevelUpValue);
      }
    }
  }

  public void ResetScrollRectPosition()
  {
    HeroPanel heroPanel = null;
    if (Game.instance.CurrentHero != null)
    {
      // A null Value means no panel is known for the current hero, and the method returns without
      // scrolling.
      HeroInventoryView.HeroDisplayData currentDisplayData = this.m_heroDisplays.Find(new Predicate<KeyValuePair<int, HeroInventoryView.HeroDisplayData>>(displayPair => displayPair.Value.Hero == Game.instance.CurrentHero)).Value;
      if (currentDisplayData != null)
        heroPanel = currentDisplayData.HeroInfoView;
    }
    if (heroPanel == null)
      return;
    // Halts scroll inertia so it does not move the content away from the position set below.
    this.m_scrollRect.StopMovement();
    RectTransform panelTransform = heroPanel.GetComponent<RectTransform>();
    float halfHeight = panelTransform.rect.height / 2f;
    // Example: panel y = -400, height 100, offset 20 gives targetY = 400 - 50 - 20 = 330.
    float targetY = panelTransform.localPosition.y * -1f - halfHeight - this.m_focusScrollOffset;
    Vector3 anchoredPosition3D = this.m_scrollRect.content.anchoredPosition3D;
    Vector3 focusedPosition = new Vector3(anchoredPosition3D.x, targetY, this.m_scrollRect.content.anchoredPosition3D.z);
    this.m_scrollRect.content.anchoredPosition3D = focusedPosition;
  }

  public void HeroTabValueChangedHandler(bool a_on)
  {
    // The banner is shown and hidden together with the tab's view.
    this.gameObject.SetActive(a_on);
    this.m_levelUpBanner.gameObject.SetActive(a_on);
  }

  private void GoldValueChangedHandler(BigInteger a_previousValue, BigInteger a_newValue)
  {
    this.m_newGoldValue = a_newValue;
    this.StartGoldUpdateCR();
  }

  private void StartGoldUpdateCR()
  {
    if (this.m_goldUpdateCR != null)
      return;
    this.m_goldUpdateCR = Runnable.Run(this.GoldUpdateCR(), "GoldUpdateCR");
  }

  private IEnumerator GoldUpdateCR()
  {
    // Waits one frame so that gold changes arriving in the same frame share a single pass.
    yield return null;
    using (Dictionary<int, HeroInventoryView.HeroDisplayData>.Enumerator enumerator = this.m_heroDisplays.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        HeroInventoryView.HeroDisplayData heroDisplayData = enumerator.Current.Value;
        // Awakened and index-zero heroes were handled in Display; here only unlocked heroes still
        // without a panel are checked against the latest gold.
        if (heroDisplayData.HeroInfoView == null && heroDisplayData.Hero.IsUnlocked && heroDisplayData.RevealGold <= this.m_newGoldValue)
          this.CreateHeroInfoView(heroDisplayData);
      }
    }
    // Clearing the handle lets the next gold change start a new pass.
    this.m_goldUpdateCR = null;
  }

  private void OnGameUnload(EventParticipant a_participant, ClickerEvents a_event)
  {
    using (Dictionary<int, HeroInventoryView.HeroDisplayData>.Enumerator enumerator = this.m_heroDisplays.GetEnumerator())
    {
      while (enumerator.MoveNext())
        enumerator.Current.Value.HeroInfoView = null;
    }
    if (this.m_heroContainer != null)
      this.m_heroContainer.Clear();
  }

  private void UpdateLvlUpText(int a_value)
  {
    // Sets the "lvl" argument before refreshing the banner text.
    this.m_levelBannerText.m_madLibs.AddArg<int>("lvl", a_value);
    this.m_levelBannerText.RefreshText();
  }

  private void CreateHeroInfoView(HeroInventoryView.HeroDisplayData a_heroDisplayData)
  {
    GameObject cullableObject = UnityEngine.Object.Instantiate<GameObject>(this.m_heroPanelPrefabCache);
    HeroPanel heroPanel = cullableObject.GetComponent<HeroPanel>();
    // The display data keeps a null panel, so a later gold pass may try to instantiate it again.
    if (heroPanel == null)
    {
      Platform.Logging.Logger.LogError("HEROINVENTORY", "HeroInventoryView::Display() - Failed to instantiate Hero Panel Prefab (" + this.m_heroPanelPrefabID + ")");
    }
    else
    {
      a_heroDisplayData.HeroInfoView = heroPanel;
      heroPanel.Init(a_heroDisplayData.Hero);
      heroPanel.UpdateLevelUpButton(this.LevelUpValue);
      ObjectCullNodeData cullNode = new ObjectCullNodeData(cullableObject);
      // The node enters the container with its cull state already set to true.
      cullNode.SetCullState(true);
      this.m_heroContainer.AddCullNode(cullNode);
    }
  }

  /// <summary>
  /// Links a hero to its reveal threshold and to its panel, which stays null until one is created.
  /// </summary>
  private class HeroDisplayData
  {
    public HeroInstance Hero { get; set; }

    public BigInteger RevealGold { get; set; }

    public HeroPanel HeroInfoView { get; set; }
  }
}
