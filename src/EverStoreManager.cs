/*
 * Runs a store lifecycle as a state machine and answers purchase, catalog and sale queries against
 * the shared store catalog. Start walks the machine from IDLE through accounting start, currency
 * setup and store opening to READY, and Stop unwinds the same steps in reverse back to IDLE. Each
 * step's handler posts SUCCESS to move on, so the order is set by the transition tables rather
 * than by direct calls. Sale detection compares catalog items' expire times against a persisted
 * list of seen feature ids, arms a timer for the nearest one, and the timer requests a catalog
 * update that reruns the check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Accounting;
using Platform;
using Platform.Logging;
using Platform.Utility;
using Store;

using UnityEngine;

using Logger = Platform.Logging.Logger;

public class EverStoreManager : Singleton<EverStoreManager>
{
    //The tag prefix used for persistence
    private const string PERSIST_PREFIX = "SeenFeatures";

    /// <summary>
    /// Subscribers added through OnReady; invoked each time Ready runs and also handed to the sale
    /// check after every catalog update.
    /// </summary>
    private System.Action m_onReady;

    public event System.Action OnReady
    {
        add { m_onReady += value; }
        remove { m_onReady -= value; }
    }

    /// <summary>
    /// True when at least one unseen featured item has a positive, parseable expire time;
    /// recomputed from the catalog on every read.
    /// </summary>
    public bool IsSaleActive
    {
        get
        {
            double minSaleTime = CalculateSaleTime();
            if (minSaleTime > 0 && minSaleTime != Double.MaxValue)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Set by OnCatalogUpdated to the inverse of the last server update result; false until the
    /// first update reports.
    /// </summary>
    public bool CatalogUpdateFailed
    {
        get;
        private set;
    }

    public delegate void CatalogUpdatedDelegate();
    /// <summary>
    /// Raised after every catalog update completes, whether it succeeded or failed.
    /// </summary>
    public CatalogUpdatedDelegate CatalogUpdatedEvent;

    public const string SUBSYSTEM = "EverStore";
    private const string INSTANCE_NAME = "EverStoreManager";

    public enum CanPurchaseResults
    {
        OK,
        NOT_INITIALIZED,
        NOT_AVAILABLE,
        CANNOT_AFFORD,
        BAD_PURCHASE_RESPONSE_CODE,
        PENDING,
        NO_SUCH_ITEM,
        CANNOT_CREATE_ITEM_CREATOR,
        ITEM_CREATOR_CANNOT_VALIDATE,
        NO_CURRENCY_TO_SPEND,
        CANCELLED,
        PURCHASE_PENDING,
        NO_INTERNET,
        RECEIPT_VALIDATE_FAILED,
    }

    [Serializable]
    public class SeenFeaturesList
    {
        [SerializeField]
        public List<string> m_seenFeatures = new List<string>();
    }

    private enum Events
    {
        START,
        STOP,
        REQUEST_CATALOG_UPDATE,

        SUCCESS,
    }
    private enum Keys
    {
        IDLE,                   // initial state
        START_ACCOUNTING,
        SETUP_CURRENCIES,
        OPEN_STORE,
        READY,
        CLOSE_STORE,
        CLEANUP_CURRENCIES,
        STOP_ACCOUNTING,
        UPDATE_CATALOG,
    }

    /// <summary>
    /// Concrete closed type over this class's events and state keys, used so the State, Coroutine
    /// and Delegates types can be named as SM members.
    /// </summary>
    private class SM : StateMachine<Events, Keys> { }
    private SM m_sm = new SM();

    /// <summary>
    /// Ids the player has already seen; items whose publicRelId is listed here are ignored by the
    /// sale check.
    /// </summary>
    private SeenFeaturesList m_seenFeaturesList = new SeenFeaturesList();

    /// <summary>
    /// Id of the current sale timer; cancelled before a new one is added so only one timer is kept
    /// at a time.
    /// </summary>
    private string m_timerId;

    /// <summary>
    /// One-shot callback run at the end of the next sale check, then cleared.
    /// </summary>
    private System.Action m_SaleCallBack;

    /// <summary>
    /// Builds the state machine once, leaving it in IDLE, so Start can post events to it.
    /// </summary>
    private void OnCreateInstance()
    {
        Logger.LogStatus(SUBSYSTEM, "OnCreateInstance");
        ConfigureStateMachine();
    }

    public void Start()
    {
        Logger.LogStatus(SUBSYSTEM, "Start");
        // A second Start on a ready store does not rerun startup; it only asks for a fresh
        // catalog.
        if (!IsReady())
        {
            m_sm.Post(Events.START, null, true);
        }
        else
        {
            m_sm.Post(Events.REQUEST_CATALOG_UPDATE, null, true);
        }
    }

    public bool IsReady()
    {
        return m_sm.IsInState(Keys.READY);
    }

    public bool IsUpdatingCatalog()
    {
        return m_sm.IsInState(Keys.UPDATE_CATALOG);
    }

    public void Stop()
    {
        Logger.LogStatus(SUBSYSTEM, "stop");
        m_sm.Post(Events.STOP, null, true);
    }

    public SMState GetCurrentState()
    {
        return m_sm.GetCurrentState();
    }

    /// <summary>
    /// Returns the package icon when set, otherwise null, so callers get null rather than any
    /// default image.
    /// </summary>
    public static Texture2D GetStoreIcon(Item a_package)
    {
        Logger.LogStatus(SUBSYSTEM, "GetStoreIcon");

        if (a_package.icon != null)
        {
            return a_package.icon;
        }

        return null;
    }

    public static EverStoreCreator GetCreator(string a_sku)
    {
        Logger.LogStatus(SUBSYSTEM, "GetCreator");
        return Store.Manager.ItemFactory.GetCreator<EverStoreCreator>(a_sku);
    }

    public static T GetCreator<T>(string a_sku) where T : EverStoreCreator
    {
        Logger.LogStatus(SUBSYSTEM, "GetCreator");
        return Store.Manager.ItemFactory.GetCreator<T>(a_sku);
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is returned: store ready, item exists, not
    /// pending, available, every product has a creator that validates, a currency exists, and it
    /// can be afforded. For example, an unknown sku returns NO_SUCH_ITEM before availability is
    /// looked at.
    /// </summary>
    private static CanPurchaseResults CanPurchase(string a_packageSku)
    {
        Logger.LogStatus(SUBSYSTEM, "CanPurchase");

        if (!Singleton<EverStoreManager>.Instance().IsReady())
        {
            Logger.LogError(SUBSYSTEM, "Store is not ready");
            return CanPurchaseResults.NOT_INITIALIZED;
        }

        Item package = Catalog.GetItem(a_packageSku);
        if (package == null)
        {
            Logger.LogError(SUBSYSTEM, "Package " + a_packageSku + " not defined");
            return CanPurchaseResults.NO_SUCH_ITEM;
        }

        // Pending is tested before the general availability check so it gets its own result
        // instead of NOT_AVAILABLE.
        if (package.availability == Item.Availability.Pending)
        {
            Logger.LogError(SUBSYSTEM, "Package " + a_packageSku + " is pending from appstore " + package.availability);
            return CanPurchaseResults.PENDING;
        }

        if (package.availability != Item.Availability.Available)
        {
            Logger.LogError(SUBSYSTEM, "Package " + a_packageSku + " availability " + package.availability);
            return CanPurchaseResults.NOT_AVAILABLE;
        }

        // A single product with no creator or a creator that fails validation rejects the whole
        // package.
        foreach (Product product in package.products)
        {
            EverStoreCreator creator = GetCreator(product.itemId);
            if (creator == null)
            {
                Logger.LogError(SUBSYSTEM, "No creator defined for the item " + product.itemId);
                return CanPurchaseResults.CANNOT_CREATE_ITEM_CREATOR;
            }

            if (creator.Validate() == Factory.ValidateStatus.Error)
            {
                Logger.LogError(SUBSYSTEM, "Cannot create " + creator);
                return CanPurchaseResults.ITEM_CREATOR_CANNOT_VALIDATE;
            }
        }

        EverCurrencyType currency = Singleton<EverCurrencyManager>.Instance().GetCurrency(package.currencyType);
        if (currency == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to find currency of type " + package.currencyType);
            return CanPurchaseResults.NO_CURRENCY_TO_SPEND;
        }

        // The sale price, which the purchase charges, is rounded up before the affordability check,
        // so a price of 4.2 requires 5 units of currency.
        if (!currency.CanAfford(EverCurrencySource.Convert(decimal.Ceiling(package.sale))))
        {
            Logger.LogError(SUBSYSTEM, a_packageSku + " requires " + package.sale + " " + currency.m_displayData.Name + " but only has " + currency.Get());
            return CanPurchaseResults.CANNOT_AFFORD;
        }

        Logger.LogStatus(SUBSYSTEM, "CanPurchase - OK");
        return CanPurchaseResults.OK;
    }

    /// <summary>
    /// Returns OK as soon as the purchase has been started; the outcome arrives later through
    /// a_callback, which is stored on MarketingManager and called from its OnPurchaseFinished.
    /// </summary>
    public static CanPurchaseResults Purchase(string a_packageSku, System.Action<Store.Purchasing.Response> a_callback = null)
    {
        Logger.LogStatus(SUBSYSTEM, "Purchase");

        CanPurchaseResults purchaseResult = CanPurchase(a_packageSku);
        if (purchaseResult != CanPurchaseResults.OK)
        {
            Logger.LogError(SUBSYSTEM, "Purchase - can't purchase");
            return purchaseResult;
        }

        // The callback is stored before the purchase starts so it is in place when the finish
        // handler runs.
        MarketingManager.Instance.OnPurchaseCallback = a_callback;
        Store.Purchasing.Purchase(a_packageSku, MarketingManager.Instance.OnPurchaseFinished);

        Logger.LogStatus(SUBSYSTEM, "Purchase - starting MOCLI purchase");
        return purchaseResult;
    }

    public static List<string> GetPackageSKUs()
    {
        Logger.LogStatus(SUBSYSTEM, "GetPackageSKUs");

        List<string> packageIds = new List<string>();

        foreach (Item item in Catalog.GetAllItems())
        {
            packageIds.Add(item.sku);
        }

        return packageIds;
    }

    /// <summary>
    /// Logs one line per item in every category, such as "sku: X Package: T Description: D Cost:
    /// C", followed by a line per display item of each product's creator; returns false without
    /// logging items when the store is not ready.
    /// </summary>
    public bool WriteCatalogToLog()
    {
        Logger.LogStatus(SUBSYSTEM, "WriteCatalogToLog");

        if (!IsReady())
        {
            Logger.LogError(SUBSYSTEM, "WriteCatalogToLog - not ready");
            return false;
        }

        foreach (ItemCategory category in Catalog.GetCategories())
        {
            if (category == null)
            {
                continue;
            }

            Logger.LogStatus(SUBSYSTEM, "Category: " + category);

            foreach (Item item in Catalog.GetAllItems(category.name))
            {
                string categoryText = "";

                string sku = item.sku;
                string title = item.title;
                string description = item.description;
                string cost = item.costStr;

                // Starts from an empty string for each item, so every item gets its own log line.
                categoryText +=     "sku: "         +
                                    sku             +
                                    " Package: "    +
                                    title           +
                                    " Description: "+
                                    description     +
                                    " Cost: "       +
                                    cost;

                Texture2D icon = GetStoreIcon(item);
                if (icon != null)
                {
                    categoryText += " Icon: " + icon;
                }

                EverCurrencyType currencyType = Singleton<EverCurrencyManager>.Instance().GetCurrency(item.currencyType);
                if (currencyType != null && currencyType.m_displayData != null)
                {
                    categoryText += " Currency: "   +
                                    currencyType.m_displayData.Name +
                                    " have "        +
                                    currencyType.Get() +
                                    " need "        +
                                    item.cost;
                }

                Logger.LogStatus(SUBSYSTEM, categoryText);

                foreach (Product product in item.products)
                {
                    EverStoreCreator creator = GetCreator(product.itemId);
                    if (creator != null)
                    {
                        foreach (CommonDisplayData itemData in creator.GetDisplayData())
                        {
                            Logger.LogStatus(SUBSYSTEM, "Item: " + itemData);
                        }
                    }
                }
            }
        }

        Logger.LogStatus(SUBSYSTEM, "WriteCatalogToLog - complete");
        return true;
    }

    /// <summary>
    /// Builds the transition tables, each SUCCESS moving one step forward and each STOP jumping to
    /// the teardown step that matches how far startup got. A STOP during accounting start goes
    /// straight to STOP_ACCOUNTING, one during currency setup to CLEANUP_CURRENCIES, and one during
    /// store opening or at READY to CLOSE_STORE, so only completed steps are undone.
    /// </summary>
    private void ConfigureStateMachine()
    {
        Logger.LogStatus(SUBSYSTEM, "ConfigureStateMachine");

        Stopwatch startTime = Stopwatch.StartNew();

        m_sm.LoggingKey = SUBSYSTEM;

        m_sm.Add(new SM.State(Keys.IDLE)
                 {
                     { Events.START, Keys.START_ACCOUNTING },
                 }
        );

        // IDLE is made current before the other states are added, so the machine has a state from
        // which START can be handled.
        m_sm.SetState(Keys.IDLE, null);

        m_sm.Add(new SM.Coroutine(Keys.START_ACCOUNTING, StartAccounting, null, null)
                 {
                    { Events.SUCCESS, Keys.SETUP_CURRENCIES     },
                    { Events.STOP,    Keys.STOP_ACCOUNTING      },
                }
        );

        m_sm.Add(new SM.Delegates(Keys.SETUP_CURRENCIES, SetupCurrencies, null, null)
                 {
                     { Events.SUCCESS, Keys.OPEN_STORE         },
                     { Events.STOP,    Keys.CLEANUP_CURRENCIES },
                 }
        );

        m_sm.Add(new SM.Delegates(Keys.OPEN_STORE, OpenStore, null, null)
                 {
                     { Events.SUCCESS, Keys.READY              },
                     { Events.STOP,    Keys.CLOSE_STORE        },
                 }
        );

        // START while READY maps back to READY, and REQUEST_CATALOG_UPDATE leaves READY for the
        // update coroutine, which returns here on SUCCESS.
        m_sm.Add(new SM.Delegates(Keys.READY, Ready, null, null)
                 {
                     { Events.START, Keys.READY },
                     { Events.STOP,  Keys.CLOSE_STORE },
                     { Events.REQUEST_CATALOG_UPDATE, Keys.UPDATE_CATALOG },
                 }
        );

        m_sm.Add(new SM.Coroutine(Keys.UPDATE_CATALOG, UpdateCatalog, null, null)
                 {
                     { Events.SUCCESS, Keys.READY  },
                 }
        );

        m_sm.Add(new SM.Delegates(Keys.CLOSE_STORE, CloseStore, null, null)
                 {
                     { Events.SUCCESS, Keys.CLEANUP_CURRENCIES },
                 }
        );

        m_sm.Add(new SM.Delegates(Keys.CLEANUP_CURRENCIES, CleanupCurrencies, null, null)
                 {
                     { Events.SUCCESS, Keys.STOP_ACCOUNTING    },
                 }
        );

        m_sm.Add(new SM.Delegates(Keys.STOP_ACCOUNTING, StopAccounting, null, null)
                 {
                     { Events.SUCCESS, Keys.IDLE               },
                 }
        );

        startTime.Stop();
        Logger.LogStatus(SUBSYSTEM, "state machine creation took " + startTime.ElapsedMilliseconds);
        startTime = Stopwatch.StartNew();
    }

    /// <summary>
    /// Yields until the exchange reports initialized, logging on each wait, then posts SUCCESS to
    /// move on to currency setup.
    /// </summary>
    private IEnumerator StartAccounting()
    {
        Logger.LogStatus(SUBSYSTEM, "StartAccounting");

        Exchange.Start();

        while (!Exchange.IsInitialized)
        {
            Logger.LogStatus(SUBSYSTEM, "StartAccouting - wating for Accounting.Exchange.IsInitalized");
            yield return null;
        }

        m_sm.Post(Events.SUCCESS, null, true);

        yield break;
    }

    private void StopAccounting()
    {
        Logger.LogStatus(SUBSYSTEM, "StopAccounting");
        Exchange.Stop();
        m_sm.Post(Events.SUCCESS, null, true);
    }

    private void SetupCurrencies()
    {
        Logger.LogStatus(SUBSYSTEM, "SetupCurrencies");
        Singleton<EverCurrencyManager>.Instance().HookupCoreCurrencies();
        // Paired with the removal in CleanupCurrencies; the handler is added once per startup and
        // removed once per teardown.
        Accounting.Currency.CurrencyLog += GameClient.LogCurrency;
        m_sm.Post(Events.SUCCESS, null, true);
    }

    private void CleanupCurrencies()
    {
        Logger.LogStatus(SUBSYSTEM, "CleanupCurrencies");
        Singleton<EverCurrencyManager>.Instance().CleanupCoreCurrencies();
        Accounting.Currency.CurrencyLog -= GameClient.LogCurrency;
        m_sm.Post(Events.SUCCESS, null, true);
    }

    /// <summary>
    /// Image loading is delayed on low-memory devices and older iOS, seen features are reloaded
    /// before the sale check reads them, and the check is started with a catalog update before
    /// SUCCESS moves to READY.
    /// </summary>
    private void OpenStore()
    {
        Logger.LogStatus(SUBSYSTEM, "OpenStore");

        Catalog.DelayLoadingImages = SystemProfile.LowMemory || SystemProfile.IsIOSVersionBefore10();
        Logger.LogStatus(SUBSYSTEM, "Catalog.DelayLoadingImages = " + Catalog.DelayLoadingImages);
        LoadSeenFeatures();

        Manager.OpenStore();

        // The sale check runs as its own coroutine and waits for the store to report open, so
        // SUCCESS can be posted without waiting for it.
        StartCheckForSaleActive(null, true);

        m_sm.Post(Events.SUCCESS, null, true);
    }

    /// <summary>
    /// Uses the same device test as OpenStore, so images are cleared only on devices where their
    /// loading was delayed.
    /// </summary>
    public void ClearStoreImages()
    {
        Logger.LogStatus(SUBSYSTEM, "ClearStoreImages");

        bool clearStoreImages = false;
        clearStoreImages = SystemProfile.LowMemory || SystemProfile.IsIOSVersionBefore10();
        Logger.LogStatus(SUBSYSTEM, "clearStoreImages = " + clearStoreImages);
        if (clearStoreImages)
        {
            Catalog.ClearImages();
        }
    }

    private void CloseStore()
    {
        Logger.LogStatus(SUBSYSTEM, "CloseStore");
        m_sm.Post(Events.SUCCESS, null, true);
    }

    /// <summary>
    /// Uploads the ledger and notifies OnReady subscribers each time READY is entered, including
    /// after every catalog update.
    /// </summary>
    private void Ready()
    {
        Logger.LogStatus(SUBSYSTEM, "Store Ready");
        Ledger.UploadLedger();

        //Invoke OnReady events
        if (m_onReady != null)
            m_onReady();
    }

    /// <summary>
    /// Ignored unless the store is READY, because only that state has a transition for
    /// REQUEST_CATALOG_UPDATE.
    /// </summary>
    public void OpenStoreCatalog()
    {
        Logger.LogStatus(SUBSYSTEM, "OpenStoreCatalog");

        if (IsReady())
        {
            Logger.LogStatus(SUBSYSTEM, "Requesting a catalog update. Current state: " + m_sm.GetCurrentState().ToString());
            m_sm.Post(Events.REQUEST_CATALOG_UPDATE, null, true);
        }
    }

    /// <summary>
    /// Replaces any callback still pending from an earlier check, so only the most recent caller is
    /// notified.
    /// </summary>
    private void StartCheckForSaleActive(System.Action a_SaleCallBack, bool a_updateCatalog)
    {
        Logger.LogStatus(SUBSYSTEM, "StartCheckForSaleActive");

        m_SaleCallBack = a_SaleCallBack;
        Runnable.Run(CheckForSaleActiveCR(a_updateCatalog), "CheckForSaleActiveCR");
    }

    /// <summary>
    /// Returns the smallest expire time among featured items not yet seen, or Double.MaxValue when
    /// there is none. For example, unseen items with expire times "120" and "45" plus a seen one
    /// with "10" give 45; items with no publicRelId, an empty expire time or an unparseable one are
    /// skipped.
    /// </summary>
    private double CalculateSaleTime()
    {
        double minSaleTime = Double.MaxValue;
        foreach (Store.ItemCategory category in Store.Catalog.GetCategories())
        {
            if (category == null)
            {
                continue;
            }

            foreach (Item item in Catalog.GetAllItems(category.name))
            {
                if (String.IsNullOrEmpty(item.publicRelId))
                {
                    continue;
                }
                bool isNew = true;
                if (m_seenFeaturesList != null
                    && m_seenFeaturesList.m_seenFeatures != null
                    && m_seenFeaturesList.m_seenFeatures.Contains(item.publicRelId))
                {
                    isNew = false;
                }

                if (isNew && item.expireTime != String.Empty)
                {
                    double itemTime = Double.MaxValue;
                    // TryParse is tested first, so a failed parse never replaces the current
                    // minimum.
                    if (Double.TryParse(item.expireTime, out itemTime) && minSaleTime > itemTime)
                    {
                        minSaleTime = itemTime;
                    }
                }
            }
        }

        return minSaleTime;
    }

    /// <summary>
    /// Waits for the store to open, optionally requests a catalog update and waits for it to load,
    /// then computes the nearest sale time and arms a repeating timer for it. The pending sale
    /// callback runs last, whether or not a timer was set.
    /// </summary>
    private IEnumerator CheckForSaleActiveCR(bool a_updateCatalog)
    {
        Logger.LogStatus(SUBSYSTEM, "CheckForSaleActiveCR");

        // Wait until the store opens
        Logger.LogStatus(SUBSYSTEM, "CheckForSaleActiveCR - started waiting for Store.Manager.IsOpen");
        while (!Manager.IsOpen)
        {
            yield return null;
        }
        Logger.LogStatus(SUBSYSTEM, "CheckForSaleActiveCR - finished waiting for Store.Manager.IsOpen!");

        if (a_updateCatalog)
        {
            Catalog.UpdateFromServer(LoginIDs.CID, OnCatalogUpdated);

            // Wait until the catalog loads
            while (!Catalog.IsCatalogLoaded)
            {
                Logger.LogStatus(SUBSYSTEM, "CheckForSaleActiveCR waiting for Store.Catalog.IsCatalogLoaded");
                yield return null;
            }
        }

        // Do sale stuff after catalog has loaded
        double minSaleTime = CalculateSaleTime();

        // Zero, negative and MaxValue results arm no timer; an existing timer is then left as it
        // was.
        if (minSaleTime > 0 && minSaleTime != Double.MaxValue)
        {
            Runnable.Cancel(m_timerId);
            // The sale time is passed as the timer's float interval, so the catalog is
            // re-requested after that interval.
            m_timerId = GameUtils.AddTimer(UpdateTimer, SUBSYSTEM, (float)minSaleTime, true);
        }

        if (m_SaleCallBack != null)
        {
            m_SaleCallBack();
            m_SaleCallBack = null;
        }
    }

    /// <summary>
    /// Timer ticks that arrive while the store is not READY do nothing.
    /// </summary>
    private void UpdateTimer()
    {
        Logger.LogStatus(SUBSYSTEM, "UpdateTimer");

        if (IsReady())
        {
            m_sm.Post(Events.REQUEST_CATALOG_UPDATE, null, true);
        }
    }

    /// <summary>
    /// Requests the catalog, yields until it reports loaded, reloads seen features, then starts a
    /// sale check without a second server request, passing the OnReady subscribers as its callback,
    /// before posting SUCCESS back to READY.
    /// </summary>
    private IEnumerator UpdateCatalog()
    {
        Logger.LogStatus(SUBSYSTEM, "UpdateCatalog - starting to wait for Store.Catalog.IsCatalogLoaded");
        Catalog.UpdateFromServer(LoginIDs.CID, OnCatalogUpdated);

        // Wait until the catalog loads
        while (!Catalog.IsCatalogLoaded)
        {
            yield return null;
        }

        Logger.LogStatus(SUBSYSTEM, "UpdateCatalog - finished waiting for Store.Catalog.IsCatalogLoaded");

        LoadSeenFeatures();

        StartCheckForSaleActive(m_onReady, false);

        m_sm.Post(Events.SUCCESS, null, true);
    }

    /// <summary>
    /// Requests a new catalog only after one has loaded, and goes around the state machine, so no
    /// state change or sale check follows.
    /// </summary>
    public void ForceUpdateCatalog()
    {
        if (Catalog.IsCatalogLoaded)
        {
            Catalog.UpdateFromServer(LoginIDs.CID, OnCatalogUpdated);
        }
    }

    /// <summary>
    /// Replaces the in-memory list with the stored one for the current login, falling back to an
    /// empty list when nothing is stored or the stored list is null.
    /// </summary>
    public void LoadSeenFeatures()
    {
        Logger.LogStatus(SUBSYSTEM, "LoadSeenFeatures");
        m_seenFeaturesList = JsonCache<SeenFeaturesList>.LoadFromStorage(PERSIST_PREFIX,LoginIDs.CID);
        if (m_seenFeaturesList == null)
        {
            m_seenFeaturesList = new SeenFeaturesList();
        }
        if (m_seenFeaturesList.m_seenFeatures == null)
        {
            m_seenFeaturesList.m_seenFeatures = new List<string>();
        }
    }

    /// <summary>
    /// Makes the seen list match the catalog and saves it: ids no longer in the catalog are pruned
    /// and every current publicRelId is added. For example, a stored list {A, B} with catalog ids B
    /// and C becomes {B, C}, after which CalculateSaleTime finds no unseen items.
    /// </summary>
    public void UpdateSeenFeatures()
    {
        Logger.LogStatus(SUBSYSTEM, "UpdateSeenFeatures");

        if (m_seenFeaturesList == null)
        {
            m_seenFeaturesList = new SeenFeaturesList();
        }
        if (m_seenFeaturesList.m_seenFeatures == null)
        {
            m_seenFeaturesList.m_seenFeatures = new List<string>();
        }

        List<Item> allItems = Catalog.GetAllItems();
        //prune list
        for (int i = m_seenFeaturesList.m_seenFeatures.Count - 1; i >= 0 ; i--)
        {
            string seenRelID = m_seenFeaturesList.m_seenFeatures[i];
            bool shouldRemove = true;
            foreach(Item item in allItems)
            {
                // An item with a null publicRelId compares as unequal and never keeps an entry.
                if (seenRelID.CompareTo(item.publicRelId) == 0)
                {
                    shouldRemove = false;
                    break;
                }
            }
            if (shouldRemove)
            {
                m_seenFeaturesList.m_seenFeatures.Remove(seenRelID);
            }
        }

        //add new
        foreach (Item item in allItems)
        {
            if (String.IsNullOrEmpty(item.publicRelId) == false
                && !m_seenFeaturesList.m_seenFeatures.Contains(item.publicRelId))
            {
                m_seenFeaturesList.m_seenFeatures.Add(item.publicRelId);
            }
        }

        JsonCache<SeenFeaturesList>.SaveToStorage(m_seenFeaturesList, PERSIST_PREFIX, LoginIDs.CID);
    }

    /// <summary>
    /// The flag is set before the event fires so handlers read the result of this update.
    /// </summary>
    private void OnCatalogUpdated(bool a_success)
    {
        CatalogUpdateFailed = !a_success;
        if (CatalogUpdatedEvent != null)
            CatalogUpdatedEvent();
    }
}
