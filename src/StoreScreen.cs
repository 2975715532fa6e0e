/*
 * Runs the in-game store as one shared screen. Create instantiates or reuses Instance, stores the
 * requested category, SKU and pause flags, and posts the modal-popup event. Start subscribes to
 * game, pet and store-manager events, then either shows a loading animation or calls OnStoreReady.
 * RefreshStore runs RefreshStoreCR, which builds or reuses one tab per catalog category, drops an
 * empty Featured tab and picks the tab to open; turning a tab's toggle on fills a pooled list of
 * item panels in CategoryTabSelectedHandler. OnExit, the back button or the static Destroy tear
 * the screen down and clear Instance. The LOG_STORE_TIMING symbol defined here keeps this file's
 * calls to the two Conditional timing methods compiled in.
 */
#define LOG_STORE_TIMING

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MonoBehaviour on the store prefab, reached through the static Instance; Create only instantiates
/// a new one when Instance is null, and Destroy clears it.
/// </summary>
public class StoreScreen : MonoBehaviour
{
    /// <summary>
    /// Template id that Create hands to AssetFactory when no instance exists.
    /// </summary>
    private const int STORE_SCREEN_PREFAB_TID = 144022683;
    /// <summary>
    /// Subsystem name for this class's status and error logs; the timing logs use a separate name.
    /// </summary>
    private const string SUBSYSTEM = "StoreScreen";

    /// <summary>
    /// Tag prefixes that GetTag matches with StartsWith against an item's tags, returning the
    /// matched tag whole, prefix included. The warn- prefixes do not begin with their plain
    /// counterparts, so a warnpet- tag never matches PET_TAG.
    /// </summary>
    public const string PET_TAG="pet-";
    public const string STARS_TAG = "stars-";
    public const string LEVEL_TAG = "level-";
    public const string AUTOCLICKER_TAG = "autoclicker-";
    public const string VAULT_TAG = "vault-";
    public const string POT_OF_GOLD_TAG = "piggybank-";
    public const string BOOTS_OF_SPEED_TAG = "bootsofspeed-";
    public const string TID_TAG = "tid-";
    /// <summary>
    /// Has no trailing dash, so it matches the bare tag and any longer tag that begins with this
    /// text.
    /// </summary>
    public const string APPSFLYER_UPGRADE_TAG = "appsflyer_permupgrade";
    public const string WARN_AUTOCLICKER_TAG = "warnautoclicker-";
    public const string WARN_VAULT_TAG = "warnvault-";
    public const string WARN_POT_OF_GOLD_TAG = "warnpiggybank-";
    public const string WARN_BOOTS_OF_SPEED_TAG = "warnbootsofspeed-";
    public const string WARN_PET_TAG = "warnpet-";
    
    // Catalog Category Names
    public const string BOOSTS = "Boosts";
    public const string CURRENCY = "Currency";
    public const string ITEM_PACKS = "Items";
    /// <summary>
    /// Upgrades and Pets are the tabs that RefreshUpgradeTab and RefreshPetTab redraw when their
    /// events fire while that tab is selected.
    /// </summary>
    public const string UPGRADES = "Upgrades";
    /// <summary>
    /// RefreshStoreCR removes the Featured tab when none of its items is both unexpired and
    /// purchasable.
    /// </summary>
    public const string FEATURED = "Featured";
    /// <summary>
    /// RefreshStoreCR creates no tab for this category while GlobalStats.TotalStars is zero.
    /// </summary>
    public const string HERO_UPGRADES = "Hero Upgrades";
    public const string PETS = "Pets";

    /// <summary>
    /// One colour and material pair per background slot; tabs and item panels pick a slot from the
    /// category's position.
    /// </summary>
    [Serializable]
    public class CategoryBackgroundInfo
    {
        [SerializeField]
        public UnityEngine.Color m_backgroundColor;
        [SerializeField]
        public Material m_material;
    }

    /// <summary>
    /// Indexed by category.position modulo its count, so it must hold at least one entry or the
    /// modulo throws. With 3 entries, a category at position 5 uses entry 2.
    /// </summary>
    [SerializeField]
    private List<CategoryBackgroundInfo> m_backgroundInfo;

    [Tooltip("Category to default to if no other overrides are provided when opened")]
    [SerializeField]
    protected string m_defaultCategory;
    /// <summary>
    /// Read only when neither a target SKU nor a target category was passed to Create; falls back
    /// to m_defaultCategory if CanSelectCategory rejects it.
    /// </summary>
    [Tooltip("Category to prefer when the screen is opened, if it's empty then Default Category will be used")]
    [SerializeField]
    protected string m_preferredCategory;

    [SerializeField]
    protected Text m_premCurrenceyText;
    [SerializeField]
    protected Text m_CategoryNameText;

    /// <summary>
    /// Template ids resolved through AssetCacher in Start; the cached prefabs are cloned for each
    /// new tab and each new item panel.
    /// </summary>
    [TemplateIDField(typeof(GameObject), "Category Tab Prefab", "Category Tab Prefab", new System.Type[] { })]
    [SerializeField]
    protected int m_storeCategoryPrefabID;

    [TemplateIDField(typeof(GameObject), "Store Item Prefab", "Store Item Prefab", new System.Type[] { })]
    [SerializeField]
    protected int m_storeItemPrefabID;

    [SerializeField]
    protected RectTransform m_categoryTabContainer;
    [SerializeField]
    protected ToggleGroup m_tabToggleGroup;
    [SerializeField]
    protected ScrollRect m_itemScrollRect;
    [SerializeField]
    protected RectTransform m_itemContainer;

    [SerializeField]
    protected LocalizationText m_loadingDisplayText;

    /// <summary>
    /// Empty object created on the first ShowLoadingAnimation under the scroll rect and reused
    /// afterwards.
    /// </summary>
    private GameObject LoadingAnimationParent { get; set; }

    /// <summary>
    /// Lets HideLoadingAnimation close the animation only when this screen opened it, so repeated
    /// hides do nothing.
    /// </summary>
    private bool ShowingLoadingAnimation { get; set; }

    /// <summary>
    /// Set by Create; when true, Create posts no MODAL_POPUP event and neither Destroy nor OnExit
    /// calls ModalPopupClosed.
    /// </summary>
    private bool m_suppressGameEvents;

    /// <summary>
    /// When true, closing the screen skips Game.ModalPopupClosed.
    /// </summary>
    private bool m_wasPaused;
    

    /// <summary>
    /// Tabs in the order they were created; Featured tabs removed by a refresh are hidden and
    /// dropped from this list but not destroyed.
    /// </summary>
    private List<StoreScreenCategory> m_categoryTabs = new List<StoreScreenCategory>();
    /// <summary>
    /// Pool of item panels reused across tab switches; only the first N are active, where N is the
    /// number of items shown in the selected tab.
    /// </summary>
    private List<ShopItemPanel> m_items = new List<ShopItemPanel>();

    /// <summary>
    /// Snapshot of Store.Catalog.GetCategories taken at the start of each refresh; the Find helpers
    /// and SelectCategoryForSKU search it.
    /// </summary>
    private List<Store.ItemCategory> m_storeCategories;

    /// <summary>
    /// Category and SKU from the last Create call; RefreshStoreCR reads them to pick the tab to
    /// open, and the SKU's panel is moved to the top of the list.
    /// </summary>
    private string m_targetCategory 
    {
        get;
        set;
    }

    private string m_targetSku
    {
        get;
        set;
    }
    /// <summary>
    /// Tab whose item list is currently shown; only CategoryTabSelectedHandler sets it.
    /// </summary>
    private StoreScreenCategory m_selectedCategory;

    /// <summary>
    /// Set by LogCreateCall; LogTimeSinceCreateCall measures from it.
    /// </summary>
    private System.DateTime m_createTime;

    /// <summary>
    /// Blocks a second RefreshStoreCR while one is running; the coroutine clears it at its end.
    /// </summary>
    private bool m_refreshingStore = false;

    private GameObject m_storeCategoryPrefabCache;
    private GameObject m_storeItemPrefabCache;

    /// <summary>
    /// Static, so the list is shared by all instances and kept after the screen is destroyed. SKUs
    /// in it are hidden from item lists and do not keep the Featured tab alive.
    /// </summary>
    private static List<string> m_expiredSaleItems = new List<string>();

    /// <summary>
    /// The singleton Instance of the StoreScreen object.
    /// </summary>
    /// <value>The Instance.</value>
    public static StoreScreen Instance
    {
        get;
        private set;
    }

    public static List<string> ExpiredSaleItems 
    {
        get
        {
            return m_expiredSaleItems;
        }
        set
        {
            m_expiredSaleItems = value;
        }
    }

    /// <summary>
    /// Static method for creating the store screen.
    /// </summary>
    /// <param name="a_parent">The Transform to use as the StoreScreen's parent.</param>
    public static void Create(Transform a_parent, string a_toCategory = default(string), string a_toSku = default(string), bool a_suppressGameEvents = false, bool a_wasPaused = false)
    {
        // A time gate in combat blocks the store: a popup is shown, nothing is created and
        // Instance stays as it was.
        if (Game.instance.Combat != null && Game.instance.Combat.TimeGateActive)
        {
            GenericPopupControl.DisplayWindow(null, Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_cannotOpenInTimegateText.Text, GenericPopupControl.ButtonType.OK);
            return;
        }

        // An existing screen is reused; the assignments below overwrite its previous targets and
        // flags.
        if (Instance == null)
        {
            Instance = AssetFactory.Instance().InstantiateComponent<StoreScreen>(STORE_SCREEN_PREFAB_TID);
        }

        // These fields are set before Unity calls Start on a new instance, and RefreshStoreCR
        // reads the targets later, so the latest Create call decides which tab opens.
        Instance.LogCreateCall();
        Instance.m_suppressGameEvents = a_suppressGameEvents;
        Instance.m_targetCategory = a_toCategory;
        Instance.m_targetSku = a_toSku;
        Instance.m_wasPaused = a_wasPaused;

        Store.Purchasing.GetPendingPurchases();

        Instance.transform.SetParent(a_parent, false);

        // Posted only when events are not suppressed and the game is outside the feast hall,
        // mirroring the checks Destroy and OnExit make before reporting the popup closed.
        if (!a_suppressGameEvents && Game.instance != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
        }
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_STORE_OPENED, new EventParticipant());
    }

    /// <summary>
    /// Static method for destroying the store screen.
    /// </summary>
    /// <param name="a_postEvent">If set to <c>true</c>, calls post Game.MODAL_POPUP_CLOSED event.</param>
    public static void Destroy(bool a_postEvent = true)
    {
        // With a live screen the close is reported only when requested, not suppressed, outside
        // the feast hall and not paused; with no screen only a_postEvent and the feast-hall check
        // apply.
        if (Instance != null)
        {
            Instance.HideLoadingAnimation();

            //UpdateSeenFeatures is moved to OnExit as I don't think we should mark a feature as "Seen" until they've either visited the store or closed the popup.
            if (!Instance.m_suppressGameEvents)
            {
                if (a_postEvent && Game.instance != null
                    && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL) 
                    && !Instance.m_wasPaused)
                {
                    Game.instance.ModalPopupClosed(false);
                }
            }

            // Unity destroys the object at the end of the frame, so OnDestroy unsubscribes the
            // handlers then, while Instance is cleared below right away.
            GameObject.Destroy(Instance.gameObject);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_STORE_CLOSED, new EventParticipant());
        }
        else if (a_postEvent && Game.instance != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
        {
            Game.instance.ModalPopupClosed(false);
        }

        // Runs whether or not a screen existed, so Destroy also cleans up when no store is open.
        FreeGemsControl.ClosePopUp();

        if (Singleton<EverStoreManager>.HasInstance)
        {
            //When we close the store clear our the existing store images that have been downloaded from the server.
            Singleton<EverStoreManager>.Instance().ClearStoreImages();
        }

        Instance = null;
    }

    private void Start()
    {
        // Handlers registered here are removed in OnDestroy; the pet handler is attached only if a
        // PetManager exists at this point.
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED, RefreshUpgradeTab);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ADD_GEM, UpdateGemCount);
        }

        if (PetManager.HasInstance)
        {
            PetManager.OnPetUnlocked += RefreshPetTab;
        }

        // Prefabs are cached once per instance; RefreshStoreCR and CategoryTabSelectedHandler
        // clone these instead of loading by id.
        m_storeCategoryPrefabCache = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_storeCategoryPrefabID);
        m_storeItemPrefabCache = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_storeItemPrefabID);

        // The header shows the loading text until CategoryTabSelectedHandler writes the selected
        // category's name.
        m_CategoryNameText.text = m_loadingDisplayText.Text;

        UpdateCurrency();

        if (Singleton<EverStoreManager>.HasInstance)
        {
            // CatalogUpdatedEvent re-runs RefreshStore after later catalog updates, and OnReady
            // finishes opening if the manager was not ready at this point.
            Singleton<EverStoreManager>.Instance().CatalogUpdatedEvent += RefreshStore;
            Singleton<EverStoreManager>.Instance().OnReady += OnStoreReady;
        }

        Store.Purchasing.PendingPrompt += PendingPrompt;

        // Three outcomes when the manager is ready: wait for an update in progress, request the
        // catalog again if the last update failed or nothing is loaded, or show the store at once.
        // In the first two cases the loading animation stays up until OnStoreReady runs.
        if (Singleton<EverStoreManager>.Instance().IsReady())
        {
            LogTimeSinceCreateCall("OpenStoreCatalog");

            if (Singleton<EverStoreManager>.Instance().IsUpdatingCatalog())
            {
                Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Waiting for catalog to be loaded: {!Store.Catalog.IsCatalogLoaded}. Current store manager state: {Singleton<EverStoreManager>.Instance().GetCurrentState()}");
                ShowLoadingAnimation();
            }
            else if(Singleton<EverStoreManager>.Instance().CatalogUpdateFailed || !Store.Catalog.IsCatalogLoaded)
            {
                Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Catalog update failed: {Singleton<EverStoreManager>.Instance().CatalogUpdateFailed}Is catalog loaded: {Store.Catalog.IsCatalogLoaded}");
                Singleton<EverStoreManager>.Instance().OpenStoreCatalog();
                ShowLoadingAnimation();
            }
            else
            {
                Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Showing store");
                OnStoreReady();
            }
        }
        else
        {
            Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Store manager not ready yet");
            ShowLoadingAnimation();
        }
    }

    private void OnDestroy()
    {
        // Mirrors the subscriptions made in Start.
        Store.Purchasing.PendingPrompt -= PendingPrompt;

        if(Singleton<EverStoreManager>.HasInstance)
        {
            Singleton<EverStoreManager>.Instance().OnReady -= OnStoreReady;
        }

        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED, RefreshUpgradeTab);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ADD_GEM, UpdateGemCount);
        }

        if(PetManager.HasInstance)
        {
            PetManager.OnPetUnlocked -= RefreshPetTab;
        }

        if(Singleton<EverStoreManager>.HasInstance)
        {
            Singleton<EverStoreManager>.Instance().CatalogUpdatedEvent -= RefreshStore;
        }
    }

    /// <summary>
    /// Hides any loading animation and starts a refresh; Start calls it directly, or the manager's
    /// OnReady event does.
    /// </summary>
    public void OnStoreReady()
    {
        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "OnStoreReady");
        HideLoadingAnimation();
        RefreshStore();
    }


    /// <summary>
    /// Called when the purchase request finishes.
    /// </summary>
    /// <param name="a_response">A_response.</param>
    public static void OnPurchaseFinished(Store.Purchasing.Response a_response)
    {
        // Forces a catalog update, then refreshes an open screen at once; if a refresh is already
        // running, RefreshStore ignores this call.
        Singleton<EverStoreManager>.Instance().ForceUpdateCatalog();
        if (Instance != null)
        {
            Instance.RefreshStore();
        }
    }

    /// <summary>
    /// Handler for Store.Purchasing.PendingPrompt; it always returns true, and opens the restore
    /// popup only when a callback is supplied.
    /// </summary>
    private bool PendingPrompt(Store.Item purchasedItem, System.Action<bool> callback)
    {
        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "PendingPrompt - " + purchasedItem.ToString());

        if (callback != null)
        {
            OpenPendingPurchase(purchasedItem, callback);
        }

        return true;
    }

    /// <summary>
    /// Looks up the SKU in the catalog and opens the restore popup with no completion callback.
    /// </summary>
    public void OpenPendingPurchaseCSR(string a_sku)
    {
        Store.Item purchasedItem = Store.Catalog.GetItem(a_sku);
        OpenPendingPurchase(purchasedItem, null);
    }

    public void OpenPendingPurchase(Store.Item a_purchasedItem, System.Action<bool> a_callback)
    {
        // A null popup is only logged; this method never invokes a_callback itself.
        ItemRestorePopup itemRestorePopup = ItemRestorePopup.Create(transform, a_purchasedItem, a_callback);
        if (itemRestorePopup == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "ItemRestorePopup could not be found or created");
            return;
        }

    }

    /// <summary>
    /// Parents the tab, joins it to the shared ToggleGroup so at most one tab is on, and routes its
    /// toggle changes to CategoryTabSelectedHandler. The lambda captures this tab so the handler
    /// knows which one changed.
    /// </summary>
    private void InitializeTab(StoreScreenCategory a_categoryTab)
    {
        a_categoryTab.transform.SetParent(m_categoryTabContainer, false);

        a_categoryTab.Toggle.group = m_tabToggleGroup;

        a_categoryTab.Toggle.onValueChanged.AddListener((bool a_on) =>
        {
            CategoryTabSelectedHandler(a_categoryTab, a_on);
        });



        m_categoryTabs.Add(a_categoryTab);
    }

    private void RefreshStore()
    {
        // A call during a refresh is dropped, not queued, so a catalog update arriving mid-refresh
        // starts no second pass.
        if (m_refreshingStore)
        {
            return;
        }

        m_refreshingStore = true;
        LogTimeSinceCreateCall("RefreshStore called");
        StartCoroutine(RefreshStoreCR());
    }

    /// <summary>
    /// Reused buffer of tabs removed by the current refresh; cleared at the start of each run and
    /// read again after the yield.
    /// </summary>
    private List<StoreScreenCategory> tempCategoryRemoveList = new List<StoreScreenCategory>();

    private IEnumerator RefreshStoreCR()
    {
        tempCategoryRemoveList.Clear();
        m_storeCategories = Store.Catalog.GetCategories();

        // Counts the tabs kept or created in this pass, with skipped categories excluded; used to
        // pick the tab after a removed Featured tab.
        int categoryIndex = 0;

        foreach (var category in m_storeCategories)
        {
            // Categories that are null or have no SKUs get no tab and are not counted.
            if (category == null
                || category.skus.IsNullOrEmpty())
            {
                continue;
            }
            else
            {
                //hide hero upgrades if they don't have any stars
                if(category.name == HERO_UPGRADES && GlobalStats.TotalStars == 0)
                {
                    continue;
                }
            }

            {
                Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Refreshing tab. Category: {category.name}");
                StoreScreenCategory categoryTab = null;
                // Tabs are matched to categories by name, so a refresh reuses the tab created for
                // the same category on an earlier pass.
                foreach (var tab in m_categoryTabs)
                {
                    if (tab != null && tab.CategoryInfo != null && tab.CategoryInfo.name == category.name)
                    {
                        categoryTab = tab;
                        break;
                    }
                }

                if (categoryTab == null)
                {
                    // A new tab is cloned from the cached prefab; if the prefab has no
                    // StoreScreenCategory, the coroutine stops here.
                    GameObject go = GameObject.Instantiate(m_storeCategoryPrefabCache);
                    categoryTab = go.GetComponent<StoreScreenCategory>();
                    if (categoryTab == null)
                    {
                        yield break;
                    }
                    Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Initializing tab. Category: {category.name}");
                    InitializeTab(categoryTab);

                }

                if (category.name == FEATURED)
                {
                    bool removeTab = true;
                    // The tab survives if at least one SKU resolves to a catalog item that is not
                    // in ExpiredSaleItems and has purchasable above zero; the first such item ends
                    // the scan.
                    foreach (string sku in category.skus)
                    {
                        Store.Item item = Store.Catalog.GetItem(sku);
                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Checking for Expired Sale Items.");
                        //Some Items are expired sales, or purchasable == 0, and these should be hidden.
                        if (item != null && !ExpiredSaleItems.Contains(item.sku) && item.purchasable > 0)
                        {
                            //If an item is NOT hidden, then we have to keep the tab and bail out of removing.
                            removeTab = false;
                            break;
                        }
                    }

                    Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Remove Tab = {removeTab.ToString()}");
                    if (removeTab)
                    {
                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Removing Tab...");
                        //We have to hide it first because otherwise it will be active and "on" so then we can't switch tabs.
                        UIUtils.SetActive(categoryTab, false);
                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"CategoryIndex + 1 = {categoryIndex + 1} < {m_categoryTabs.Count}");
                        // Turns on the tab at the next index so another tab takes the selection;
                        // with Featured at index 0 and three tabs, tab 1 is switched on.
                        if (categoryIndex + 1 < m_categoryTabs.Count)
                        {
                            m_categoryTabs[categoryIndex + 1].Toggle.isOn = true;
                        }
                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Adding the category Tab to the remove list.");
                        tempCategoryRemoveList.Add(categoryTab);
                    }
                    else
                    {

                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Initializing Tab(1).  IDX: {category.position % m_backgroundInfo.Count} of {m_backgroundInfo.Count}");
                        // The material comes from the background slot for the category's position.
                        categoryTab.Initialize(category, m_backgroundInfo[category.position % m_backgroundInfo.Count].m_material);
                    }
                }
                else
                {

                    Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Initializing Tab(2).  IDX: {category.position % m_backgroundInfo.Count} of {m_backgroundInfo.Count}");
                    categoryTab.Initialize(category, m_backgroundInfo[category.position % m_backgroundInfo.Count].m_material);
                }

                categoryIndex++;   
            }
        }

        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Removing tabs from m_categoryTabs that are indicated by the tempCategoryRemoveList.");
        // Removed tabs leave m_categoryTabs only after the loop, so the indexes used during the
        // loop stay stable.
        m_categoryTabs.RemoveAll(x => tempCategoryRemoveList.Contains(x));

        // Waits one frame before choosing the selection.
        yield return null;
        
        //If the category is destroyed but we are preselecting it, then we should select a Tab that is null.
        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Choosing the default selected category...");
        // When a new selection is needed, the order is: a target SKU, then a target category if
        // selectable, then the preferred category if selectable, then the default category.
        if (tempCategoryRemoveList.Contains(m_selectedCategory) || m_selectedCategory == null)
        {

            if (string.IsNullOrEmpty(m_targetSku))
            {
                if (string.IsNullOrEmpty(m_targetCategory))
                {
                    Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Checking if the preferred category CAN be selected");
                    if (!CanSelectCategory(m_preferredCategory))
                    {
                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"It can't, selecting the default category: {m_defaultCategory}");
                        SelectCategory(m_defaultCategory);
                    }
                    else
                    {

                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"It can, selecting the preferred category: {m_preferredCategory}");
                        SelectCategory(m_preferredCategory);
                    }

                }
                else
                {

                    Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Checking if the target category CAN be selected");
                    if (CanSelectCategory(m_targetCategory))
                    {
                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"It can, selecting the target category: {m_targetCategory}");
                        SelectCategory(m_targetCategory);
                    }
                    else
                    {

                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"It can't, selecting the default category: {m_defaultCategory}");
                        SelectCategory(m_defaultCategory);
                    }
                }
            }
            else
            {

                Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Selecting the Category for SKU.");
                SelectCategoryForSKU();
            }
        }
        else
        {

            Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Selecting the Category for SKU m_selectedCategory.CategoryInfo.");
            // The current tab stays selected; SelectCategory returns early when that tab already
            // holds this category.
            SelectCategory(m_selectedCategory.CategoryInfo);
        }

        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Store Refresh complete");
        m_refreshingStore = false;
        yield break;
    }

    /// <summary>
    /// A category is selectable only if its name is non-empty, it is in the catalog snapshot with
    /// at least one SKU, and it has a tab whose toggle is interactable.
    /// </summary>
    private bool CanSelectCategory(string a_categoryName)
    {
        if (string.IsNullOrEmpty(a_categoryName))
        {
            return false;
        }

        Store.ItemCategory categoryInfo = FindStoreCategory(a_categoryName);
        if (categoryInfo == null)
        {
            return false;
        }

        StoreScreenCategory tabCategory = FindTabCategory(a_categoryName);
        return
            !categoryInfo.skus.IsNullOrEmpty() && tabCategory != null && tabCategory.Toggle != null && tabCategory.Toggle.interactable;
    }

    /// <summary>
    /// Selects the first category, in catalog order, whose SKU list contains m_targetSku; if none
    /// does, nothing is selected.
    /// </summary>
    private void SelectCategoryForSKU()
    {
        if (string.IsNullOrEmpty(m_targetSku))
        {
            return;
        }

        if (m_storeCategories.IsNullOrEmpty())
        {
            return;
        }


        foreach (Store.ItemCategory category in m_storeCategories)
        {
            if(category.skus.IsNullOrEmpty())
            {
                continue;
            }

            // Find returns null when no SKU matches, which the check below treats as not found.
            string foundSku = category.skus.Find(sku => { return sku.CompareTo(m_targetSku) == 0; });
            if(!foundSku.IsNullOrEmpty())
            {
                SelectCategory(category);
                break;     
            }
        }
    }

    /// <summary>
    /// Public entry by name; empty names are ignored, and unknown names stop at the null check of
    /// the overload below.
    /// </summary>
    public void SelectCategory(string a_categoryName)
    {
        if (string.IsNullOrEmpty(a_categoryName))
        {
            return;
        }

        SelectCategory(FindStoreCategory(a_categoryName));
    }

    /// <summary>
    /// Hands the selection to the matching tab via SetActiveCategory; the item list is filled by
    /// CategoryTabSelectedHandler, which the tab's toggle calls when it turns on.
    /// </summary>
    private void SelectCategory(Store.ItemCategory a_storeCategory)
    {
        if (a_storeCategory == null)
        {
            return;
        }

        // Selecting the category that is already shown does nothing.
        if (m_selectedCategory != null && m_selectedCategory.CategoryInfo == a_storeCategory)
        {
            return;
        }

        // FindTabCategory returns null when there is no tab for this name, for example a removed
        // Featured tab or hero upgrades while no stars are earned. In that case nothing is
        // selected.
        StoreScreenCategory newCategory = FindTabCategory(a_storeCategory.name);
        if (newCategory == null)
        {
            return;
        }

        newCategory.SetActiveCategory();
    }

    /// <summary>
    /// Handles only a toggle turning on. Returns before touching the selection when the category
    /// has no items, so the previous list stays on screen.
    /// </summary>
    protected void CategoryTabSelectedHandler(StoreScreenCategory a_tabCategory, bool a_on)
    {
        if (!a_on)
        {
            return;
        }

        Platform.Logging.Logger.LogStatus(SUBSYSTEM, $"Selected tab: {a_tabCategory.CategoryName}");

        List<Store.Item> itemsInCategory = Store.Catalog.GetAllItems(a_tabCategory.CategoryName);
        if (itemsInCategory.IsNullOrEmpty())
        {
            return;
        }

        // A normalized position of 1 is the top of the scroll view, so each newly shown tab starts
        // scrolled up.
        m_itemScrollRect.verticalNormalizedPosition = 1f;


        m_selectedCategory = a_tabCategory;
        m_CategoryNameText.text = m_selectedCategory.DisplayName;

        // Same slot rule as the tab material: position modulo the slot count.
        Color backgroundColor = m_backgroundInfo[m_selectedCategory.CategoryInfo.position % m_backgroundInfo.Count].m_backgroundColor;

        int itemIndex = 0;
        foreach (Store.Item item in itemsInCategory)
        {

            // Expired sales and items with purchasable 0 take no panel and do not advance
            // itemIndex, so the visible panels stay contiguous.
            if (ExpiredSaleItems.Contains(item.sku) || item.purchasable == 0)
            {
                continue;
            }

            ShopItemPanel shopItemPanel;

            // Panels beyond the pool size are created once and kept. With 6 pooled panels and 4
            // shown items, panels 0 to 3 are reused and panels 4 and 5 are hidden below.
            if (itemIndex >= m_items.Count)
            {
                GameObject go = GameObject.Instantiate(m_storeItemPrefabCache);
                shopItemPanel = go.GetComponent<ShopItemPanel>();

                if (shopItemPanel == null)
                {
                    break;
                }


                m_items.Add(shopItemPanel);
                shopItemPanel.transform.SetParent(m_itemContainer, false);
            }
            else
            {
                shopItemPanel = m_items[itemIndex];
                shopItemPanel.gameObject.SetActive(true);
            }

            shopItemPanel.Init(item, backgroundColor);

            // The panel for the SKU passed to Create is moved to the top of the container.
            if (item.sku.CompareTo(m_targetSku) == 0)
            {
                shopItemPanel.transform.SetAsFirstSibling();
            }

            ++itemIndex;
        }

        for (int i = itemIndex; i < m_items.Count; ++i)
        {
            m_items[i].gameObject.SetActive(false);
        }
    }

    private Store.ItemCategory FindStoreCategory(string a_categoryName)
    {
        // Returns the first category with exactly this name, or null if none.
        return m_storeCategories.Find((category) => { return category.name.CompareTo(a_categoryName) == 0; });
    }

    private StoreScreenCategory FindTabCategory(string a_categoryName)
    {
        // Skips null tabs; returns null when no tab has this category name.
        return m_categoryTabs.Find((tab) => { return tab != null && tab.CategoryInfo.name.CompareTo(a_categoryName) == 0; });
    }

    public void UpdateCurrency()
    {
        // Reads the premium currency by the id given here and shows its abbreviated amount; the
        // label is left unchanged if the label, the game or the abbreviator is missing.
        EverCurrencyType premierCurrency = Singleton<EverCurrencyManager>.Instance().GetCurrency("KI-EVER-PREMIUM-1");

        if (m_premCurrenceyText != null && Game.instance != null && Game.instance.m_numericAbbreviator != null)
        {
            m_premCurrenceyText.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(premierCurrency.Get());
        }

    }

    /// <summary>
    /// Marks new features seen. When events are not suppressed and the game is outside the feast
    /// hall, it reports the popup closed itself and passes false, so Destroy does not report the
    /// close a second time.
    /// </summary>
    public void OnExit()
    {
        // Any "NEW" Features should be marked as Seen when we leave the store.
        Singleton<EverStoreManager>.Instance().UpdateSeenFeatures();

        bool shouldPostEvent = true;
        if (!m_suppressGameEvents)
        {
            if (Game.instance != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
            {
                shouldPostEvent = false;
                if (!Instance.m_wasPaused)
                {
                    Game.instance.ModalPopupClosed(false);
                }
            }
        }

        // The bool argument selects the static Destroy above rather than Object.Destroy.
        Destroy(shouldPostEvent);
    }

    public void ShowFreeTab()
    {
        FreeGemsControl.OpenFreeGemsPopup();
    }

    private void UpdateGemCount(EventParticipant a_participant, ClickerEvents a_event)
    {
        UpdateCurrency();
    }

    /// <summary>
    /// Redraws the Upgrades list after an upgrade purchase, but only while that tab is the one
    /// shown.
    /// </summary>
    private void RefreshUpgradeTab(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (m_selectedCategory.CategoryInfo.name == UPGRADES)
        {
            CategoryTabSelectedHandler(FindTabCategory(UPGRADES), true);
        }
    }

    /// <summary>
    /// Redraws the Pets list when a pet is unlocked, but only while that tab is the one shown.
    /// </summary>
    private void RefreshPetTab(int a_petTID)
    {
        if (m_selectedCategory.CategoryInfo.name == PETS)
        {
            CategoryTabSelectedHandler(FindTabCategory(PETS), true);
        }
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Flags the back-button event as handled, then closes the store through OnExit.
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }

        OnExit();
    }

    /// <summary>
    /// Returns the first tag on the item that starts with a_tag, as the full tag text, or null for
    /// a null item or empty tags. For example, tags level-3 and stars-5 with STARS_TAG give
    /// stars-5.
    /// </summary>
    public static string GetTag(Store.Item a_item, string a_tag)
    {
        if (a_item == null || a_item.tags.IsNullOrEmpty())
        {
            return null;
        }

        return Enumerable_Extension.Find<string>(a_item.tags, (string tag) => { return tag.StartsWith(a_tag); });
    }


    public static string GetPetTag(Store.Item a_item)
    {
        return GetTag(a_item, PET_TAG);
    }

    public static string GetStarTag(Store.Item a_item)
    {
        return GetTag(a_item, STARS_TAG);
    }

    public static string GetLevelTag(Store.Item a_item)
    {
        return GetTag(a_item, LEVEL_TAG);
    }

    public static string GetAutoclickerTag(Store.Item a_item)
    {
        return GetTag(a_item, AUTOCLICKER_TAG);
    }

    public static string GetWarnAutoclickerTag(Store.Item a_item)
    {
        return GetTag(a_item, WARN_AUTOCLICKER_TAG);
    }

    public static string GetVaultTag(Store.Item a_item)
    {
        return GetTag(a_item, VAULT_TAG);
    }

    public static string GetWarnVaultTag(Store.Item a_item)
    {
        return GetTag(a_item, WARN_VAULT_TAG);
    }

    public static string GetPotOfGoldTag(Store.Item a_item)
    {
        return GetTag(a_item, POT_OF_GOLD_TAG);
    }

    public static string GetWarnPotOfGoldTag(Store.Item a_item)
    {
        return GetTag(a_item, WARN_POT_OF_GOLD_TAG);
    }

    public static string GetBootsOfSpeedTag(Store.Item a_item)
    {
        return GetTag(a_item, BOOTS_OF_SPEED_TAG);
    }

    public static string GetWarnBootsOfSpeedTag(Store.Item a_item)
    {
        return GetTag(a_item, WARN_BOOTS_OF_SPEED_TAG);
    }

    public static string GetWarnPetTag(Store.Item a_item)
    {
        return GetTag(a_item, WARN_PET_TAG);
    }

    public static string GetTidTag(Store.Item a_item)
    {
        return GetTag(a_item, TID_TAG);
    }

    public static string GetAppsFlyerUpgradeTag(Store.Item a_item)
    {
        return GetTag(a_item, APPSFLYER_UPGRADE_TAG);
    }

    /// <summary>
    /// Orders hero-upgrade items by the number after stars-. Items without a star tag come first,
    /// then items within GlobalStats.TotalStars from highest to lowest, then those needing more
    /// stars. With TotalStars 10, counts 5, 8 and 12 sort as 8, 5, 12.
    /// </summary>
    private static int CompareHeroUpgradeStoreItems(Store.Item a_lhs, Store.Item a_rhs)
    {
        string lhsStarTag = GetStarTag(a_lhs);
        string rhsStarTag = GetStarTag(a_rhs);

        if (string.IsNullOrEmpty(lhsStarTag) || string.IsNullOrEmpty(rhsStarTag))
        {
            if (string.IsNullOrEmpty(lhsStarTag) && string.IsNullOrEmpty(rhsStarTag))
            {
                return 0;
            }

            if (string.IsNullOrEmpty(rhsStarTag))
            {
                return 1;
            }

            return -1;
        }
        int lhsStarCount = -1;
        int rhsStarCount = -1;

        // The prefix is stripped and the rest is parsed as the star count, so stars-12 gives 12.
        string lhsString = lhsStarTag.Replace(STARS_TAG, string.Empty);
        int.TryParse(lhsString, out lhsStarCount);

        string rhsString = rhsStarTag.Replace(STARS_TAG, string.Empty);
        int.TryParse(rhsString, out rhsStarCount);

        if (lhsStarCount == -1 || rhsStarCount == -1)
        {
            if (lhsStarCount == -1 && rhsStarCount == -1)
            {
                return 0;
            }

            if (rhsStarCount == -1)
            {
                return 1;
            }

            return -1;
        }

        // Items needing more stars than earned sort after reachable ones and compare equal among
        // themselves.
        if (lhsStarCount > GlobalStats.TotalStars || rhsStarCount > GlobalStats.TotalStars)
        {
            if (lhsStarCount > GlobalStats.TotalStars && rhsStarCount > GlobalStats.TotalStars)
            {
                return 0;
            }
            if (rhsStarCount > GlobalStats.TotalStars)
            {
                return -1;
            }
            return 1;
        }

        // Higher star counts sort earlier.
        if (lhsStarCount > rhsStarCount)
        {
            return -1;
        }

        if (lhsStarCount < rhsStarCount)
        {
            return 1;
        }

        return 0;
    }


    /// <summary>
    /// Attaches the animation under the scroll view; later calls reuse the same parent object.
    /// </summary>
    private void ShowLoadingAnimation()
    {
        if (LoadingAnimationParent == null)
        {
            LoadingAnimationParent = new GameObject();
            LoadingAnimationParent.transform.SetParent(m_itemScrollRect.transform);
        }

        ShowingLoadingAnimation = true;
        LoadingAnimation.Display(LoadingAnimationParent.transform);
        LogTimeSinceCreateCall("ShowLoadingAnimation");
    }

    private void HideLoadingAnimation()
    {
        if (ShowingLoadingAnimation)
        {
            LoadingAnimation.Close();
            ShowingLoadingAnimation = false;
            LogTimeSinceCreateCall("HideLoadingAnimation");
        }
    }

    #region Logging
    /// <summary>
    /// Should be called only once when opening a store screen. Intended to be used with profiling methods to track
    /// opening the store screen between our code and EverStore.
    /// </summary>
    [Conditional("LOG_STORE_TIMING")]
    private void LogCreateCall()
    {
        // Records the reference time for LogTimeSinceCreateCall; Create calls this on every open,
        // including reuse of an existing screen.
        m_createTime = System.DateTime.Now;
        Platform.Logging.Logger.LogStatus("StoreTiming", "<color=orange>StoreScreen.Create</color> called at " + m_createTime);
    }

    /// <summary>
    /// Intended to be used by other methods to track time since create call was logged compared a local to a sever.
    /// </summary>
    [Conditional("LOG_STORE_TIMING")]
    public static void LogTimeSinceCreateCall(string a_caller)
    {
        // Static, so it needs the live Instance for its create time and does nothing without one.
        if (Instance == null)
        {
            return;
        }
        System.DateTime nowTime = System.DateTime.Now;
        System.TimeSpan timeSinceCreate = nowTime - Instance.m_createTime;
        // Milliseconds are divided by 1000 to print seconds, so 2500 ms prints 2.5.
        Platform.Logging.Logger.LogStatus("StoreTiming", "<color=orange>[" + (string.IsNullOrEmpty(a_caller) ? "NULL" : a_caller) + "]</color> Seconds since StoreScreen.Create called: " + (timeSinceCreate.TotalMilliseconds / 1000.0));
    }
    #endregion
}
