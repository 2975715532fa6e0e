/*
 * Shows the cauldron screen: a list of inventory items that can be fed to the cauldron, the
 * cauldron's DPS text and an experience bar. Item panels are given AddItemWithCount as their
 * callback, which removes the items from the inventory, adds their experience, applies any
 * level-ups at once, and queues an entry for presentation. AddItemWithCountCR then drains that
 * queue by launching a toss icon, refreshing the DPS and experience display, and triggering the
 * cauldron's feed animation. AnimateFill plays one full bar per level gained before easing to the
 * current experience, with NumLevelsChanges as the counter shared between the feed logic, which
 * raises it, and AnimateFill, which consumes it. RefreshAsyc rebuilds the panel list whenever the
 * view opens, items are added, the inventory changes or the locale changes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Platform;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// View that handles the cauldron screen.
/// </summary>
public class CauldronView : MonoBehaviour
{
    //--------------------------------------------------------------------------
    // Constants
    //--------------------------------------------------------------------------
    /// <summary>
    /// String displayed for logging.
    /// </summary>
    private const string SUBSYSTEM = "CauldronView";

    private const string CAULDRON_LEVEL_STAT = "CauldronLevel";
    /// <summary>
    /// Keys into GlobalStats.Table read by the ExperienceNeeded, DPS and CurrentEXP properties
    /// below.
    /// </summary>
    private const string CAULDRON_NEEDED_EXP_STAT = "CauldronLevelXPFormula";
    private const string CAULDRON_DPS_STAT = "DPTCauldronBonus";
    private const string CAULDRON_CURRENT_EXP_STAT = "CurrentCauldronEXP";

    private const string LEVEL_MADLIB_ARG = "AMOUNT";
    /// <summary>
    /// Argument names filled into the localized texts: the DPS text gets the DPS value, and the
    /// experience bar gets the current and needed experience.
    /// </summary>
    private const string DPS_MADLIB_ARG = "DPSAMOUNT";
    private const string EXP_MADLIB_ARG = "EXP_AMOUNT";
    private const string CUR_EXP_ARG = "CurEXP";
    private const string NEEDED_EXP_ARG = "NeededEXP";

    public delegate void CauldronVisualUpdatedDelegate();

    /// <summary>
    /// Levels gained that the fill bar has not yet animated; AddItemWithCount adds one per level
    /// gained and AnimateFill subtracts one per full-bar segment it plays.
    /// </summary>
    private int NumLevelsChanges { get; set; }
    /// <summary>
    /// Invoked by AddItemWithCountCR after the feast hall cauldron visual is updated for a feed
    /// that gained at least one level; a null value means no listener.
    /// </summary>
    public CauldronVisualUpdatedDelegate CauldronVisualUpdated { get; set; }

    //--------------------------------------------------------------------------
    // Properties & Members
    //--------------------------------------------------------------------------
    [TemplateIDField(typeof(GameObject), "Cauldron Item Prefab", "Prefab for cauldron items", new Type[] { })]
    [SerializeField] private int m_cauldronItemViewPrefabTID;
    [SerializeField] private GameObject m_noItemPanel;
    /// <summary>
    /// Culling container for the item panels; each panel receives it in Initialize and is removed
    /// from it before its GameObject is destroyed.
    /// </summary>
    [SerializeField] private CullToRect m_panelTransform;
    [SerializeField] private LocalizedText m_dpsText;
    [SerializeField] private GameObject m_dpsFXObject;
    [SerializeField] private LocalizedText m_experienceBar;
    [SerializeField] private UnityEngine.UI.Image m_fillBar;

    /// <summary>
    /// Seconds AnimateFill takes to ease to the current experience, and to play each full-bar
    /// level-up segment.
    /// </summary>
    [SerializeField] private float m_barAnimationDuration = 1.0f;
    [SerializeField] private float m_levelUpAnimationDuration = 0.25f;

    /// <summary>
    /// Only one of these two is active at a time: m_addAllToggle when ToggleAddAll is true,
    /// m_addOneToggle otherwise.
    /// </summary>
    [SerializeField] private GameObject m_addAllToggle;
    [SerializeField] private GameObject m_addOneToggle;
    [SerializeField] private bool m_defaultToggleAll;

    [TemplateIDField(typeof(GameObject), "Item Toss Prefab", "Prefab for items added to the cauldron", new Type[] { })]
    [SerializeField] private int m_itemTossPrefabTID;
    /// <summary>
    /// Toss icons are parented under m_itemTossAnchorPoint and fly from the item's position to
    /// m_itemTossEndAnchorPoint's world position.
    /// </summary>
    [SerializeField] private Transform m_itemTossAnchorPoint;
    [SerializeField] private Transform m_itemTossEndAnchorPoint;

    /// <summary>
    /// Item panels keyed by item TID; an entry exists only while the item has a positive quantity
    /// and a panel was created for it, and an empty mapping shows the no-items panel.
    /// </summary>
    Dictionary<int, CauldronItemView> m_cauldronPanelMapping = new Dictionary<int, CauldronItemView>();

    private ExpandingPopup m_popup;
    /// <summary>
    /// Restored when the view closes; m_CauldronFOV is applied when it opens.
    /// </summary>
    private float m_standardFOV = 45f;
    public float m_CauldronFOV = 35f;
    /// <summary>
    /// One feed recorded by AddItemWithCount for later presentation; the inventory, experience and
    /// level changes are already applied by the time it is queued.
    /// </summary>
    private class AddItemToCauldrenInfo
    {
        public ItemAsset m_itemAsset;
        public int m_count;
        public Vector3 m_startPos;
        public Sprite m_sprite;
        public bool m_queueCauldrenVisual;
        public bool m_runDPSChangedAnimation;
    }
    /// <summary>
    /// Feeds waiting for AddItemWithCountCR, played in order; it is not cleared when the view is
    /// disabled, so leftover entries are played by the next run.
    /// </summary>
    private Queue<AddItemToCauldrenInfo> m_addItemToCauldrenList = new Queue<AddItemToCauldrenInfo>();
    private Animator m_dpsAnimator;
    private bool levelchange;

    /// <summary>
    /// A non-null handle keeps a second copy of that coroutine from starting, and each coroutine
    /// clears its own handle when it finishes.
    /// </summary>
    private Coroutine m_addItemsCR = null;
    private Coroutine m_refreshCR = null;
    private Coroutine m_animateFillCR = null;
    private Coroutine m_showDPSFXCR = null;
    /// <summary>
    /// Set while the first feed of a batch waits for its toss icon to land; later feeds in the
    /// batch skip their own feed animation while it is set.
    /// </summary>
    private bool m_waitingForFeedDelay = false;

    public GameObject FeastHallCauldron { get { return FeastHall.m_instance.Cauldron; } }

    /// <summary>
    /// Each property looks its stat up again on every access, so it reflects level changes made
    /// earlier in the same call.
    /// </summary>
    public Stat<BigInteger> ExperienceNeeded { get { return GlobalStats.Table.GetStat<BigInteger>(CAULDRON_NEEDED_EXP_STAT); } }
    public Stat<long> DPS { get { return GlobalStats.Table.GetStat<long>(CAULDRON_DPS_STAT); } }
    public Stat<BigInteger> CurrentEXP { get { return GlobalStats.Table.GetStat<BigInteger>(CAULDRON_CURRENT_EXP_STAT); } }

    /// <summary>
    /// True when a feed uses the whole stack of an item, false when it uses one.
    /// </summary>
    public bool ToggleAddAll { get; private set; }

    //--------------------------------------------------------------------------
    // Methods
    //--------------------------------------------------------------------------
    /// <summary>
    /// Called by Unity during startup.
    /// </summary>
    private void Start()
    {
        if (m_dpsText != null)
        {
            // SetInfoUpdate sends the Bounce trigger to this animator; without one, it only logs.
            m_dpsAnimator = m_dpsText.gameObject.GetComponent<Animator>();
        }

        // Applies the default mode to both toggle objects and to any panels already created.
        ToggleAddAll = m_defaultToggleAll;
        UpdateToggleDisplay(ToggleAddAll);

        if (KILocale.HasInstance)
        {
            // OnDestroy removes this handler with an equal delegate, since delegates to the same
            // method and target compare equal.
            KILocale.Instance().OnLocaleChanged += new KILocale.LocaleChangedDelegate(OnLocaleChanged);
        }
    }

    /// <summary>
    /// Deactivation stops the coroutines, so their handles are cleared and later feeds start them
    /// again.
    /// </summary>
    private void OnDisable()
    {
        m_addItemsCR = null;
        m_animateFillCR = null;
        m_showDPSFXCR = null;
    }

    /// <summary>
    /// Makes sure to free the received data delegate during OnDestroy.
    /// </summary>
    void OnDestroy()
    {
        if (KILocale.HasInstance)
        {
            KILocale.Instance().OnLocaleChanged -= new KILocale.LocaleChangedDelegate(OnLocaleChanged);
        }

        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
        }
    }

    /// <summary>
    /// Called to open up the cauldron view
    /// </summary>
    public void ShowView()
    {
        // The camera zooms first, then the object is activated so the coroutines started by
        // Refresh run on an active object.
        OpenView();
        gameObject.SetActive(true);
        // The bar is reset here, then SetInfoInitial sets it straight from the stats without
        // animation.
        m_fillBar.fillAmount = 0.0f;
        SetInfoInitial();
        Refresh();

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_SHOW_CAULDRON_MENU);

        // While the view is shown, inventory add and remove events trigger a Refresh; HideView and
        // OnDestroy remove these handlers.
        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
        }
    }

    /// <summary>
    /// Called to close the cauldron view
    /// </summary>
    public void HideView()
    {
        CloseView();

        // Deactivating stops any running coroutines, and OnDisable clears their handles.
        this.gameObject.SetActive(false);
        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
        }
    }

    /// <summary>
    /// Removes an item from the cauldron view
    /// </summary>
    private void RemoveComponentPanel(int a_itemID)
    {
        CauldronItemView item = null;
        // Does nothing when no panel exists for the TID; the panel leaves the cull container
        // before it is destroyed.
        if (m_cauldronPanelMapping.TryGetValue(a_itemID, out item))
        {
            m_cauldronPanelMapping.Remove(a_itemID);
            m_panelTransform.RemoveCullNode(item.gameObject);
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Toggle on and off the input block to the FeastHall interface
    /// </summary>
    /// <param name="a_enabled">If false the input block is turned off</param>
    private void SetInputBlocker(bool a_enabled)
    {
        Logger.LogStatus(SUBSYSTEM, "SetInputBlocker" + a_enabled);

        // The half screen and the tabs are always blocked or unblocked together; the call does
        // nothing when no FeastHallScreen exists.
        if (FeastHallScreen.Instance != null)
        {
            FeastHallScreen.Instance.SetHalfScreenBlocker(a_enabled);
            FeastHallScreen.Instance.SetTabBlocker(a_enabled);
        }
    }

    //--------------------------------------------------------------------------
    // Methods
    //--------------------------------------------------------------------------
    /// <summary>
    /// Updates the items with you have and can add.
    /// Creates the view if it doesn't exist.
    /// </summary>
    private void Refresh()
    {
        // Any refresh in progress is stopped and a new pass starts from the first item, so the
        // latest call always walks the full inventory.
        if (m_refreshCR != null)
        {
            StopCoroutine(m_refreshCR);
            m_refreshCR = null;
        }

        if (m_refreshCR == null)
        {
            m_refreshCR = StartCoroutine(RefreshAsyc());
        }
    }

    /// <summary>
    /// Walks every inventory item in the order returned: panels for zero-quantity items are
    /// destroyed, existing panels are refreshed, and new panels are created for items that are not
    /// boosts, spells or pets. It yields one frame after every a_pagesize newly created panels;
    /// with the default 5, creating 12 panels spreads over three frames, yielding after the 5th and
    /// 10th.
    /// </summary>
    private IEnumerator RefreshAsyc(int a_pagesize = 5)
    {
        int itemcount = 0;

        // Position among the panels still present, used to order them as GetAllItems returns them;
        // skipped items do not take an index.
        int itemIndex = 0;
        foreach (ItemAsset a in InventoryManager.GetAllItems())
        {
            if (InventoryManager.GetQuantity(a.TID) <= 0)
            {
                RemoveComponentPanel(a.TID);
            }
            else
            {
                CauldronItemView cauldronItem = null;
                if (m_cauldronPanelMapping.TryGetValue(a.TID, out cauldronItem))
                {
                    // A panel whose Item is null is dropped; because its TID is no longer mapped,
                    // a later pass creates a new panel for the item.
                    if (cauldronItem.Item != null)
                    {
                        cauldronItem.Refresh();
                    }
                    else
                    {
                        RemoveComponentPanel(a.TID);
                    }
                }
                else
                {
                    BoostAsset boost = a as BoostAsset;
                    SpellAsset spell = a as SpellAsset;
                    PetAsset pet = a as PetAsset;

                    // Don't add spells, boosts or pets to the cauldron.
                    if (boost == null && spell == null && pet == null)
                    {
                        GameObject cauldronItemViewPrefab = MonoSingleton<AssetCacher>.Instance.CacheAsset(m_cauldronItemViewPrefabTID, 1, AssetCacher.FlushMethod.Remove);

                        //Instantiate the prefab and get a reference to the CauldronItemView
                        GameObject go = Instantiate(cauldronItemViewPrefab);
                        // If the prefab lacks a CauldronItemView, the instance is neither counted
                        // nor added to the mapping.
                        cauldronItem = go.GetComponent<CauldronItemView>();
                        if (cauldronItem != null)
                        {
                            itemcount++;

                            // Adds the item to the mapping
                            m_cauldronPanelMapping.Add(a.TID, cauldronItem);

                            // Initializes the item
                            cauldronItem.Initialize(AddItemWithCount, m_panelTransform, a);
                            // New panels take the current add-all or add-one mode.
                            cauldronItem.SetToggleDisplay(ToggleAddAll);

                            if (itemcount % a_pagesize == 0)
                                yield return null;
                        }
                    }
                }

                //Set siblings based off order returned
                if (cauldronItem != null && cauldronItem.Item != null)
                {
                    // The sibling index is set on the panel's parent transform, so the ordering
                    // applies at that level of the hierarchy.
                    cauldronItem.transform.parent.SetSiblingIndex(itemIndex);
                    itemIndex++;
                }
            }
        }

        //Update the no items panel
        UpdateNoItemsPanel();
        // Cleared only when the pass completes; Refresh stops and replaces an unfinished pass.
        m_refreshCR = null;
    }

    //Update info shared between InitialSetInfo and SetInfoUpdate
    private void SetInfoShared()
    {
        //Ensure that UI displays correct/disabled
        if (FeastHall.m_instance.CauldronLevel >= FeastHall.m_instance.MaxCauldronLevel)
        {
            // At max level the bar is full and the experience text is replaced by the max-level
            // text, so the experience arguments are not updated.
            m_fillBar.fillAmount = 1.0f;
            m_experienceBar.m_text = FeastHallScreen.Instance.MaxCauldronLevelText;

            // Refresh the DPS value
            m_dpsText.m_madLibs.AddArg(DPS_MADLIB_ARG, DPS.Value.ToString());
            m_dpsText.RefreshText();
            m_experienceBar.RefreshText();
            Logger.LogStatus(SUBSYSTEM, "SetInfoShared - Cauldron is max level");
        }
        else
        {
            // Refresh the DPS value
            m_dpsText.m_madLibs.AddArg(DPS_MADLIB_ARG, DPS.Value.ToString());
            m_dpsText.RefreshText();
            // Experience values pass through the numeric abbreviator before they go into the text.
            m_experienceBar.m_madLibs.AddArg(CUR_EXP_ARG, Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(CurrentEXP.Value));
            m_experienceBar.m_madLibs.AddArg(NEEDED_EXP_ARG, Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(ExperienceNeeded.Value));
            m_experienceBar.RefreshText();

            Logger.LogStatus(SUBSYSTEM, "SetInfoShared - updated UI");
        }
    }

    //If the view was just openned, set the fillbar without animating it
    private void SetInfoInitial()
    {
        SetInfoShared();

        if (FeastHall.m_instance.CauldronLevel >= FeastHall.m_instance.MaxCauldronLevel)
        {
            m_fillBar.fillAmount = 1.0f;
        }
        else
        {
            // Determine the percentage of the level without animation
            float currentPercentage = CurrentEXP.Value.IntValue() / (float)ExperienceNeeded.Value.IntValue();
            // Both values are converted with IntValue and divided as floats; for example, 250 of
            // 1000 gives a 0.25 fill.
            m_fillBar.fillAmount = currentPercentage;
        }
    }

    //If the view was already open, refresh the values with updated ones
    private void SetInfoUpdate(bool a_runDpsChangesAnimation)
    {
        Logger.LogStatus(SUBSYSTEM, "SetInfoUpdate " + a_runDpsChangesAnimation);

        SetInfoShared();
        
        // The bounce plays only when this feed raised DPS.
        if (m_dpsAnimator != null && a_runDpsChangesAnimation == true)
        {
            m_dpsAnimator.SetTrigger("Bounce");
        }
        else
        {
            Logger.LogStatus(SUBSYSTEM, "SetInfoUpdate - not triggering DPS update animation");
        }

        if (FeastHall.m_instance.CauldronLevel >= FeastHall.m_instance.MaxCauldronLevel)
        {
            Logger.LogStatus(SUBSYSTEM, "SetInfoUpdate - cauldron at max level");
            m_fillBar.fillAmount = 1.0f;
        }
        else
        {
            // The three-second DPS effect starts only if one is not already showing.
            if (m_showDPSFXCR == null)
            {
                if (a_runDpsChangesAnimation)
                {
                    m_showDPSFXCR = StartCoroutine(ShowDPSFX());
                }
            }

            // Animate the fill
            if (m_animateFillCR == null)
            {
                Logger.LogStatus(SUBSYSTEM, "SetInfoUpdate - starting AnimateFill CR");
                m_animateFillCR = StartCoroutine(AnimateFill());
            }
            else
            {
                Logger.LogStatus(SUBSYSTEM, "SetInfoUpdate - AnimateFill CR already running");
            }
        }
    }

    IEnumerator ShowDPSFX()
    {
        UIUtils.SetActive(m_dpsFXObject, true);
        // The handle is cleared at the end so a later DPS gain can show the effect again.
        yield return new WaitForSeconds(3.0f);
        UIUtils.SetActive(m_dpsFXObject, false);
        m_showDPSFXCR = null;
    }

    /// <summary>
    /// Opens generic view
    /// </summary>
    private void OpenView()
    {
        FeastHall.m_instance.SetCameraZoomFOV(m_CauldronFOV);
    }

    /// <summary>
    /// Closes generic view
    /// </summary>
    private void CloseView()
    {
        FeastHall.m_instance.SetCameraZoomStandard(m_standardFOV);
    }

    /// <summary>
    /// Sets one-at-a-time feeding (ToggleAddAll false); OnAddOneToggle below sets whole-stack
    /// feeding.
    /// </summary>
    public void OnAddAllToggle()
    {
        UpdateToggleDisplay(false);
    }

    public void OnAddOneToggle()
    {
        UpdateToggleDisplay(true);
    }

    /// <summary>
    /// Shows the toggle object that matches the mode and passes the mode to every mapped panel,
    /// skipping null entries.
    /// </summary>
    private void UpdateToggleDisplay(bool a_all)
    {
        ToggleAddAll = a_all;

        m_addAllToggle.SetActive(ToggleAddAll);
        m_addOneToggle.SetActive(!ToggleAddAll);

        foreach (CauldronItemView item in m_cauldronPanelMapping.Values)
        {
            if (item != null)
            {
                item.SetToggleDisplay(ToggleAddAll);
            }
        }
    }

    /// <summary>
    /// Update for the display of the no items panel
    /// </summary>
    private void UpdateNoItemsPanel()
    {
        // Visible when there are no panels, whether the inventory is empty or holds only boosts,
        // spells and pets; SetActive is called only when the state changes.
        bool visible = m_cauldronPanelMapping == null || m_cauldronPanelMapping.Count <= 0;
        if (m_noItemPanel != null)
        {
            if (m_noItemPanel.activeSelf != visible)
            {
                m_noItemPanel.SetActive(visible);
            }
        }
    }

    /// <summary>
    /// Applies a feed to game state at once and queues its presentation. The inventory is debited
    /// before experience is granted, and prevDPS is read before the level loop so that a DPS gain
    /// can be detected.
    /// </summary>
    public void AddItemWithCount(ItemAsset a_itemAsset, Sprite a_itemImage, Vector3 a_startPos)
    {
        // Feeding is ignored while a spell is being cast.
        if (FeastHall.m_instance == null || FeastHall.m_instance.IsCastingSpell)
        {
            Logger.LogStatus(SUBSYSTEM, "Feasthall is null or is casting a spell. skipping");
            return;
        }

        //Determine how many of the item to add
        int count = ToggleAddAll ? InventoryManager.GetQuantity(a_itemAsset.TID) : 1;

        // Nothing happens when the item has none left.
        if (count <= 0)
        {
            return;
        }

        // At max level an error popup is shown and nothing is consumed.
        if (FeastHall.m_instance.CauldronLevel >= FeastHall.m_instance.MaxCauldronLevel)
        {
            GenericPopupControl.DisplayWindow(null, FeastHallScreen.Instance.MaxCauldronLevelErrorText.Text, GenericPopupControl.ButtonType.OK);
            return;
        }

        // This actually removes the item from the inventory. Otherwise the user could add the same item 
        // as many times as they wanted with out it being decremented from the inventory.
        InventoryManager.SubtractItem(a_itemAsset.TID, count, true, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Consume));
        GlobalStats.LifetimeAddedItemToCauldron.Add(count);

        //Set Info Displayed
        bool hasQueuedCauldrenVisual = false;
        long prevDPS = DPS.Value;

        // Do the exp update
        int exp = a_itemAsset.Experience * count;
        CurrentEXP.Add(exp);

        // Same with the leveling
        while ((CurrentEXP.Value >= ExperienceNeeded.Value && ExperienceNeeded.Value != 0))
        {
            CurrentEXP.Subtract(ExperienceNeeded.Value);
            FeastHall.m_instance.CauldronLevel += 1;
            ++NumLevelsChanges;
            // Marks that this feed crossed at least one level, so the cauldron visual is updated
            // when the feed is presented.
            if (!hasQueuedCauldrenVisual)
            {
                hasQueuedCauldrenVisual = true;
            }
        }

        //Did the DPS change?
        long currentDPS = DPS.Value;

        AddItemToCauldrenInfo itemInCauldronInfo = new AddItemToCauldrenInfo();
        itemInCauldronInfo.m_itemAsset = a_itemAsset;
        itemInCauldronInfo.m_count = count;
        itemInCauldronInfo.m_startPos = a_startPos;
        itemInCauldronInfo.m_sprite = a_itemImage;
        // True only when the DPS stat reads higher after this feed's level changes than before
        // them.
        itemInCauldronInfo.m_runDPSChangedAnimation = currentDPS > prevDPS;
        itemInCauldronInfo.m_queueCauldrenVisual = hasQueuedCauldrenVisual;

        m_addItemToCauldrenList.Enqueue(itemInCauldronInfo);

        // If the presentation coroutine is already running, it will reach this entry; otherwise
        // one is started.
        if (m_addItemsCR == null)
        {
            m_addItemsCR = StartCoroutine(AddItemWithCountCR());
        }
        else
        {
            Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR allready running");
        }

        // Refresh the view
        Refresh();
    }

    /// <summary>
    /// Plays queued feeds in order while FeastHall input is blocked. The loop itself never yields,
    /// so every entry queued by the time it runs is handled in one frame. Each entry gets its own
    /// toss icon and display update, but only the first schedules the delayed feed animation; later
    /// entries trigger it directly only if that delay has already finished.
    /// </summary>
    private IEnumerator AddItemWithCountCR()
    {
        Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - start");

        // Delay for 1 frame to allow the item to fade out in the catalog panel.
        yield return null;

        // Input stays blocked until the queue is empty.
        SetInputBlocker(true);

        bool isFirst = true;
        m_waitingForFeedDelay = false;
        while (m_addItemToCauldrenList.Count > 0)
        {
            AddItemToCauldrenInfo currentItemAdding = m_addItemToCauldrenList.Dequeue();
            Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - Dequeing item");

            float moveTime = 0.0f;
            if (currentItemAdding != null)
            {
                GameObject itemTossPrefab = MonoSingleton<AssetCacher>.Instance.CacheAsset(m_itemTossPrefabTID, 1, AssetCacher.FlushMethod.Remove);
                if (itemTossPrefab != null)
                {
                    GameObject itemToss = Instantiate(itemTossPrefab);
                    CauldronItemTossIcon itemTossIcon = null;
                    if (itemToss != null)
                    {
                        itemTossIcon = itemToss.GetComponent<CauldronItemTossIcon>();
                    }
                    else
                    {
                        Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - m_itemTossPrefab count no be instanced");
                    }

                    if (itemTossIcon != null)
                    {
                        // The icon is parented without keeping its world position, then flown from
                        // the item's position to the end anchor; its MoveTime decides when the
                        // feed animation fires.
                        itemToss.transform.SetParent(m_itemTossAnchorPoint, false);
                        itemTossIcon.Initialize(currentItemAdding.m_sprite, currentItemAdding.m_startPos, m_itemTossEndAnchorPoint.position);
                        moveTime = itemTossIcon.MoveTime;
                    }
                    else
                    {
                        Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - m_itemTossPrefab does not contain a CauldronItemTossIcon script");
                    }
                }
                else
                {
                    Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - m_itemTossPrefab is null");
                }

                //Update UI. This make the cauldron grow and updates player DPS
                SetInfoUpdate(currentItemAdding.m_runDPSChangedAnimation);

                // The cauldron model and the CauldronVisualUpdated listeners are updated only for
                // feeds that gained a level.
                if (currentItemAdding.m_queueCauldrenVisual)
                {
                    FeastHall.m_instance.UpdateCauldronVisual();
                    if (CauldronVisualUpdated != null)
                    {
                        CauldronVisualUpdated.Invoke();
                    }
                }
                else
                {
                    Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - item marked to not queue a visual update to cauldron");
                }

                //Feed the cauldron delayed to when the toss icon hits the cauldron;
                CauldronBehaviour cauldronBehavior = FeastHallCauldron.GetComponent<CauldronBehaviour>();
                if (cauldronBehavior)
                {
                    if (isFirst)
                    {
                        m_waitingForFeedDelay = true;
                        // The feed animation is timed 0.25 s before the icon lands, so a 0.8 s
                        // move waits 0.55 s; without an icon, moveTime stays 0 and the delay is
                        // negative.
                        Runnable.Run(DelayTriggerAddFoodAnimation(moveTime - 0.25f, cauldronBehavior), "DelayTriggerAddFoodAnimation");
                    }
                    else if (!m_waitingForFeedDelay)
                    {
                        cauldronBehavior.TriggerAddFoodAnimation();
                    }
                }
                else
                {
                    Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - CauldronBehavior not found");
                }

                isFirst = false;
            }
            else
            {
                Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - item is null");
            }
        }
        SetInputBlocker(false);
        Logger.LogStatus(SUBSYSTEM, "AddItemWithCountCR - complete");
        m_addItemsCR = null;
    }

    IEnumerator DelayTriggerAddFoodAnimation(float a_delayTime, CauldronBehaviour a_cauldronBehavior)
    {
        // A zero or negative delay triggers the animation without waiting.
        if (a_delayTime > 0)
        {
            yield return new WaitForSeconds(a_delayTime);
        }
        a_cauldronBehavior.TriggerAddFoodAnimation();
        // Clearing the flag lets later feeds in the same run trigger the animation directly.
        m_waitingForFeedDelay = false;
    }

    protected void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
    {
        // Re-runs Refresh so existing panels are refreshed after a locale change.
        Refresh();
    }

    protected void OnInventoryUpdated(EventParticipant a_participant, ClickerEvents a_event)
    {
        Refresh();
    }

    /// <summary>
    /// Initialize reads the start and target values, LevelingUp fills to full once per gained
    /// level, FillToCurrXp eases to the target, and Complete ends the loop.
    /// </summary>
    enum AnimateFillState { Initialize, LevelingUp, FillToCurrXp, Complete };
    /// <summary>
    /// For example, with NumLevelsChanges 2 and a target of 0.6: LevelingUp fills from the current
    /// amount to 1 and lowers the count to 1; Initialize then restarts from 0 because the bar is
    /// full, and a second level-up brings the count to 0; finally FillToCurrXp eases from 0 to 0.6
    /// over m_barAnimationDuration.
    /// </summary>
    private IEnumerator AnimateFill()
    {
        AnimateFillState currState = AnimateFillState.Initialize;

        float startFillPercentage = 0.0f;
        float targetFillPercentage = 0.0f;
        float animationTime = 0.0f;
        bool waitNextFrame = false;

        while (currState != AnimateFillState.Complete)
        {
            waitNextFrame = false;
            switch (currState)
            {
                case AnimateFillState.Initialize:
                    // Get the starting fill amount
                    startFillPercentage = m_fillBar.fillAmount;

                    // Refresh the target if we find out that we have leveled up
                    targetFillPercentage = CurrentEXP.Value.IntValue() / (float)ExperienceNeeded.Value.IntValue();

                    // Ensure the bar is totally empty before we start for smooth anim
                    if (startFillPercentage >= 1.0f)
                    {
                        // A bar left full by the previous level-up restarts at empty, so the next
                        // segment animates from 0.
                        startFillPercentage = 0.0f;
                    }

                    animationTime = 0.0f;

                    //Chance fill state
                    if (NumLevelsChanges == 0)
                        currState = AnimateFillState.FillToCurrXp;
                    else
                        currState = AnimateFillState.LevelingUp;

                    break;
                case AnimateFillState.LevelingUp:

                    animationTime += Time.deltaTime;
                    // Lerp clamps its fraction, so running past the duration stops at 1.
                    m_fillBar.fillAmount = Mathf.Lerp(startFillPercentage, 1.0f, animationTime / m_levelUpAnimationDuration);

                    // Check transitition 
                    if (animationTime >= m_levelUpAnimationDuration)
                    {
                        m_fillBar.fillAmount = 1.0f;
                        currState = AnimateFillState.Initialize;
                        --NumLevelsChanges;
                    }

                    waitNextFrame = true;

                    break;
                case AnimateFillState.FillToCurrXp:
                    animationTime += Time.deltaTime;
                    m_fillBar.fillAmount = Mathf.Lerp(startFillPercentage, targetFillPercentage, animationTime / m_barAnimationDuration);

                    // Check transition
                    if (NumLevelsChanges > 0)
                    {
                        // A level gained while easing interrupts the ease and goes back through
                        // Initialize to play the level-up.
                        currState = AnimateFillState.Initialize;
                        waitNextFrame = true;
                    }
                    else if (animationTime >= m_barAnimationDuration)
                    {
                        currState = AnimateFillState.Complete;
                    }
                    else
                    {
                        waitNextFrame = true;
                    }

                    break;
                case AnimateFillState.Complete:
                    break;
                default:
                    break;
            }

            // Only steps that set waitNextFrame yield, so Initialize and the final FillToCurrXp
            // step carry on within the same frame.
            if (waitNextFrame)
            {
                yield return null;
            }
        }

        // Set the target fill percentage
        if (FeastHall.m_instance.CauldronLevel >= FeastHall.m_instance.MaxCauldronLevel)
        {
            m_fillBar.fillAmount = 1.0f;
        }
        else
        {
            // The bar ends exactly on full at max level, and otherwise on the last target read in
            // Initialize.
            m_fillBar.fillAmount = targetFillPercentage;
        }

        // Cleared last, so SetInfoUpdate can start a new run once this one ends.
        m_animateFillCR = null;
    }
}
