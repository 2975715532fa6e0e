/*
 * Keeps the in-memory store catalog: categories by name, items by SKU, and the SKUs that cost real
 * money. StartInternal loads the last saved copy from Catalog.json through a background task
 * processor. GetCatalogFromServer posts to the store URL, rebuilds the lists, asks the native
 * store for prices and pending purchases, applies them to matching items and saves the result.
 * m_itemsLoaded works as a coroutine lock between loading and server updates, and m_itemsSaving
 * puts saves in order. The static members forward to a singleton instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Accounting;

using Newtonsoft.Json;

using Platform.Analytics;
using Platform.Logging;

using UnityEngine;

using Logger = Platform.Logging.Logger;

// Parses catalog.json to build a dictionary with simple grouping by category

namespace Store
{
    public class Catalog : ICatalogManager
    {
        /// <summary>
        /// Receives true once a server catalog has been applied. It receives false when the request
        /// fails, the body can't be parsed or the status is nonzero.
        /// </summary>
        public delegate void ServerCatalogCallback(bool a_success);

        /// <summary>
        /// This dictionary is only replaced as a whole by UpdateLists.
        /// </summary>
        private Dictionary<string, ItemCategory> m_categories = new Dictionary<string, ItemCategory>();
        private Dictionary<string, Item> m_itemsBySku = new Dictionary<string, Item>();
        /// <summary>
        /// SKUs of items priced in real currency. Only these are sent to the native store for
        /// pricing and checked for missing vendor entries.
        /// </summary>
        private List<string> m_storeSkuList = new List<string>();
        /// <summary>
        /// Works as a lock. It is false while the first local load or a server update runs, and
        /// true when the catalog can be read and a new update can take over.
        /// </summary>
        private bool m_itemsLoaded = false;
        /// <summary>
        /// Set while a save runs, so a second SaveCurrentCatalog waits for the first to finish.
        /// </summary>
        private bool m_itemsSaving = false;
        private TaskProcessor m_processTasks = new TaskProcessor();
        /// <summary>
        /// Status last reported by the native catalog fetch. Zero is the only value
        /// GetCatalogFromServer treats as success.
        /// </summary>
        private int m_nativeStatus;

        static Catalog Instance {
			get { return Singleton<Catalog>.Instance (); }
		}

        /// <summary>
        /// Runs under the "Catalog" runnable name, so Stop halts it together with saves and list
        /// rebuilds.
        /// </summary>
        public static void UpdateFromServer(string a_cid, ServerCatalogCallback a_statusCallback = null)
        {
            Runnable.Run(Instance.GetCatalogFromServer(a_cid, a_statusCallback), "Catalog");
        }

        /// <summary>
        /// Does nothing while a load or server update holds the lock (m_itemsLoaded false), so the
        /// snapshot is never taken from a catalog that is still being rebuilt.
        /// </summary>
        public static void RequestSave()
        {
            if (IsCatalogLoaded == true)
            {
                Runnable.Run(Instance.SaveCurrentCatalog(), "Catalog");
            }
        }

        public static bool IsCatalogLoaded
        {
            get { return Instance.m_itemsLoaded; }
        }

        public static bool DelayLoadingImages
        {
            get;
            set;
        }

        /// <summary>
        ///  The return status from the native fetch of store items.
        /// </summary>
        public static int NativeStatus
        {
            get { return Instance.m_nativeStatus; }
        }

        // Any dlc is available or not available
        // if category is != null, item's category must match
        public static List<Item> GetAllItems(string category = null, string sku=null)
        {
            return Instance.GetAllItemsInternal(category);
        }

        public static Item GetItem(string a_sku)
        {
            return Instance.GetItemInternal(a_sku);
        }

        public static List<ItemCategory> GetCategories()
        {
            return Instance.GetCategoriesInternal();
        }

        public static void ClearImages()
        {
            Instance.ClearImagesInternal();
        }

        /// <summary>
        /// Drains the inner enumerator and yields each of its values again, so the caller's
        /// coroutine finishes only after the local catalog has loaded and the lock is released.
        /// </summary>
        public static IEnumerator Start()
        {
            IEnumerator e = Instance.StartInternal();
            while(e.MoveNext())
            {
                yield return e.Current;
            }
        }

        /// <summary>
        /// Stops the task processor and every runnable named "Catalog" before the singleton is
        /// destroyed.
        /// </summary>
        public static void Stop()
        {
            Instance.Destroy();
        }

        /// <summary>
        /// With no arguments the text is logged as it is, so braces in plain messages never reach
        /// string.Format.
        /// </summary>
        public static void LogStatus(string a_format, params object[] a_args)
        {
            if (a_args == null || a_args.Length == 0)
            {
                Logger.LogStatus(LogMessageSystem.Catalog, a_format);
            }
            else
            {
                Logger.LogStatus(LogMessageSystem.Catalog, string.Format(a_format, a_args));
            }
        }

        /// <summary>
        /// Logs only when the assertion is false.
        /// </summary>
        public static void LogStatus(bool a_assert, string a_format, params object[] a_args) {
            if (!a_assert) {
                LogStatus(a_format, a_args);
            }
        }

        /// <summary>
        /// The message is logged later, whenever Reachability reports the status.
        /// </summary>
        public static void LogNetwork()
        {
            Reachability.Check(delegate(ReachabilityStatus a_status)
            {
                LogStatus("Network status is " + a_status);
            });
        }

        /// <summary>
        /// The processor is started before the load task is queued. The loop then polls once per
        /// frame until the task reports completion, and only then releases the lock for readers and
        /// server updates.
        /// </summary>
        private IEnumerator StartInternal()
        {
            m_processTasks.Start();

            LoadLocalCatalog loadTask = new LoadLocalCatalog(this);
            m_processTasks.AddTask(loadTask);
            while (loadTask.IsComplete == false)
            {
                yield return null;
            }
            m_itemsLoaded = true;
        }

        private void Destroy()
        {
            m_processTasks.Stop();
            Runnable.Stop("Catalog");
            Singleton<Catalog>.DestroyInstance(this);
        }

        /// <summary>
        /// Returns an empty list while Manager.IsOpen is false or when the category is unknown.
        /// SKUs listed in a category with no matching item are skipped. Every result is sorted by
        /// position.
        /// </summary>
        private List<Item> GetAllItemsInternal(string a_category)
        {
            List<Item> items = new List<Item>();

            if (Manager.IsOpen)
            {
                if (string.IsNullOrEmpty(a_category))
                {
                    items.AddRange(m_itemsBySku.Values);
                }
                else
                {
                    ItemCategory category = null;
                    m_categories.TryGetValue(a_category, out category);
                    if (category != null)
                    {
                        for (int i = 0; i < category.skus.Count; ++i)
                        {
                            Item item = null;
                            m_itemsBySku.TryGetValue(category.skus[i], out item);
                            if (item != null)
                            {
                                items.Add(item);
                            }
                        }
                    }
                }
            }

            return items.OrderBy((Item item) => { return item.position; }).ToList();
        }

        /// <summary>
        /// Returns null while Manager.IsOpen is false or when no item has that SKU.
        /// </summary>
        private Item GetItemInternal(string a_sku)
        {
            Item item = null;
            if (Manager.IsOpen)
            {
                m_itemsBySku.TryGetValue(a_sku, out item);
            }
            return item;
        }

        private List<ItemCategory> GetCategoriesInternal()
        {
            return m_categories.Values.OrderBy((ItemCategory category) => { return category.position; }).ToList();
        }

        /// <summary>
        /// Clears the image on each category and item first, then the shared ImageCache.
        /// </summary>
        private void ClearImagesInternal()
        {
            foreach (ItemCategory category in m_categories.Values)
            {
                category.ClearImage();
            }
            foreach (Item item in m_itemsBySku.Values)
            {
                item.ClearImage();
            }
            ImageCache.Clear();
        }

        private IEnumerator GetCatalogFromServer(string a_cid, ServerCatalogCallback a_statusCallback)
        {
            // Logs true when another load still holds the lock and this call will have to wait.
            LogStatus("Catalog::GetCatalogFromServer itemsAlreadyLoading-" + !m_itemsLoaded);

            // There is no yield between this check and the clear below, so no other coroutine can
            // take the lock in between.
            while(m_itemsLoaded == false)
            {
                yield return null;
            }
            LogStatus("Setting items loaded flag.");
            // we now control the lock
            m_itemsLoaded = false;

            // StoreURL is used as a plain prefix, so it must end with whatever separator the
            // "getCatalog" path needs.
            string url = ClientConfig.Instance().Get<string>("StoreURL") + "getCatalog";

            WWWForm postData = new WWWForm ();
            // cid is optional. When it is present it is also posted, and it selects the
            // transaction variant of the OBMELIO request below.
            if (!string.IsNullOrEmpty(a_cid))
            {
                postData.AddField("cid", a_cid);
            }
            postData.AddField("appId", ClientConfig.Instance().Get<string>("AppID"));
            postData.AddField("version", ClientConfig.Instance().Get<string>("AppVersion"));
            postData.AddField("locale", Singleton<KILocale>.Instance().IsoCode);

		    OBMELIO.Request request = string.IsNullOrEmpty(a_cid) ? OBMELIO.RequestContents(url, postData) : OBMELIO.RequestContentsWithTransaction(url, a_cid, postData);
            while (request.isDone == false)
            {
                yield return null;
            }

            // The success path releases the lock early, before the vendor scan and the save. The
            // check at the end releases it on every failure path.
            bool hasMarkedLoaded = false;
            if ( request.Status == OBMELIO.Status.Success )
            {
			    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
			    jsonSerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;  // attribute  ignore alone is not effective ?!
			    jsonSerializerSettings.Converters.Add (new WebToTenderType ());
			    jsonSerializerSettings.Converters.Add (new WebToPurchaseType ());

                Response response = null;
                try
                {
                    // An empty body gives null, and a body that isn't valid JSON is caught and
                    // logged. Both cases end in the false callback below.
                    response = string.IsNullOrEmpty(request.text) ? null : JsonConvert.DeserializeObject<Response>(request.text, jsonSerializerSettings);
                }
                catch (JsonException e)
                {
                    Logger.LogWarning(LogMessageSystem.Catalog, string.Format("getCatalog response could not be parsed: {0}", e.Message));
                }
                if (response != null)
                {
                    LogStatus("Catalog::GetCatalogFromServer response-"+response.status+" "+response.statusMessage);
                }
                if ( response != null && response.status == 0 )
                {
                    // Missing lists become empty so UpdateLists can loop over them, which means a
                    // reply without bundles clears every item.
                    List<ItemCategory> categories = response.categories != null ? response.categories: new List<ItemCategory>();
                    List<Item> items = response.bundles != null ? response.bundles : new List<Item>();

                    // Updates the catalog while it's processing android getCatalog request - Updated store items are available after this point
                    yield return Runnable.Run(UpdateLists(categories, items, false), "Catalog");
                    LogStatus("Catalog::GetCatalogFromServer UpdateLists complete.");

                    List<StoreData> storeData = null;
                    // The native callback clears this flag, and the loop below polls once per
                    // frame until it does.
                    bool retrievingStorePricing = true;
                    LogStatus("Starting Native Catalog Retrieval");
                    NativeStore.GetCatalog(
                        m_storeSkuList.ToArray(),
                        (a_status, a_storeData) =>
                        {
                            // Pricing is kept only on status zero. Any other status leaves
                            // storeData null, so no item is priced or made available below, but
                            // NativeStatus still exposes the code.
                            if (a_status == 0)
                            {
                                storeData = a_storeData;
                            }
                            m_nativeStatus = a_status;
                            retrievingStorePricing = false;
                        });
                    while (retrievingStorePricing)
                    {
                        yield return null;
                    }
                    LogStatus("Completed Native Catalog Retrieval");

                    // Holds at most one receipt per SKU. The first receipt that isn't canceled
                    // wins, and later receipts for the same SKU are ignored.
                    Dictionary<string, IReceipt> pendingSkus = new Dictionary<string, IReceipt>();
                    bool retrievingPendingPurchases = true;
                    NativeStore.GetPendingPurchases(
                        (a_response, a_receipt) =>
                        {
                            // A null receipt is the end marker that follows all pending purchases,
                            // and it ends the wait.
                            if (a_receipt != null)
                            {
                                if (a_receipt.IsCanceled == false && pendingSkus.ContainsKey(a_receipt.Sku) == false)
                                {
                                    pendingSkus.Add(a_receipt.Sku, a_receipt);
                                }    
                            }
                            else
                            {
                                retrievingPendingPurchases = false;
                            }
                        });
                    while (retrievingPendingPurchases)
                    {
                        yield return null;
                    }

                    // Counts the vendor entries that match a catalog SKU. The count is sent to
                    // analytics below.
                    int storeCount = 0;
                    if (storeData != null)
                    {
                        for (int dataIndex=0; dataIndex < storeData.Count; dataIndex++)
                        {
                            Item bundle = null;
                            // Vendor SKUs unknown to the catalog are skipped. Each match becomes
                            // Available, or Pending with its receipt, and takes the vendor price
                            // as both cost and sale price. For example, with vendor data for A and
                            // B and a pending receipt for B, A ends up Available with no receipt,
                            // B ends up Pending with B's receipt, and storeCount is 2.
                            if (m_itemsBySku.TryGetValue(storeData[dataIndex].sku, out bundle) == true)
                            {
                                storeCount++;
                                bool pending = pendingSkus.ContainsKey(bundle.sku);
                                bundle.availability = pending == false ? Item.Availability.Available : Item.Availability.Pending;
                                bundle.pendingReceipt = pending ? pendingSkus[bundle.sku] : null;
                                bundle.SetCost(storeData[dataIndex].price);
                                bundle.SetSale(storeData[dataIndex].price);
                                bundle.currencyType = storeData[dataIndex].currencyCode;

                                Exchange.AddRealCurrency(storeData[dataIndex].currencyCode);
                            }
                        }
                    }
                    // The lock is released before the unavailable-SKU scan and the save, so
                    // readers and a waiting update can go ahead while those run.
                    m_itemsLoaded = true;
                    hasMarkedLoaded = true;
                    if (a_statusCallback != null)
                    {
                        a_statusCallback(true);
                    }

                    // Real-money items that the vendor loop did not update may still be
                    // NotAvailable. Each such SKU is flagged missingFromVendor and sent as an
                    // analytics event.
                    foreach (string sku in m_storeSkuList)
                    {
                        Item bundle = null;
                        if (m_itemsBySku.TryGetValue(sku, out bundle) == true && bundle.availability == Item.Availability.NotAvailable)
                        {
                            bundle.missingFromVendor = true;
                            Singleton<Analytics>.Instance().LogEvent("NATIVESTORESKUUNAVAILABLE", sku);
                        }
                    }
                    // The count event is skipped when the catalog has no real-money SKUs.
                    if (m_storeSkuList.Count > 0)
                    {
                        Singleton<Analytics>.Instance().LogEvent("NATIVESTORESKUCOUNT", storeCount);
                    }

                    LogStatus("Starting catalog save.");
                    // Saving runs after the status callback, so callers hear of success before the
                    // file is written.
                    yield return Runnable.Run(SaveCurrentCatalog(), "Catalog");
                    LogStatus("Finishing catalog save.");
                }
                else
                {
                    if (a_statusCallback != null)
                    {
                        a_statusCallback(false);
                    }
                }
            }
            else
            {
                Logger.LogWarning(LogMessageSystem.Catalog, string.Format("OBMELIO request for getCatalog returned invalid status: {0}", request.Status.ToString()));
                if (a_statusCallback != null)
                {
                    a_statusCallback(false);
                }
            }

            // Releases the lock after an HTTP failure, an unparsable body or a nonzero status.
            if (hasMarkedLoaded == false)
            {
                m_itemsLoaded = true;
            }
        }

        /// <summary>
        /// Waits for any earlier save, then queues a new one. The task copies the dictionaries'
        /// contents into its own lists when it is constructed, so a later UpdateLists that swaps
        /// the dictionaries does not change what this save writes.
        /// </summary>
        private IEnumerator SaveCurrentCatalog()
        {
            while(m_itemsSaving == true)
            {
                yield return null;
            }

            m_itemsSaving = true;

            SaveLocalCatalog saveTask = new SaveLocalCatalog(this);
            m_processTasks.AddTask(saveTask);
            while (saveTask.IsComplete == false)
            {
                yield return null;
            }

            m_itemsSaving = false;
        }

        /// <summary>
        /// Builds new collections on the side and swaps all three in at the end with no yield
        /// between the assignments. Readers therefore see either the old catalog or the complete
        /// new one.
        /// </summary>
        private IEnumerator UpdateLists(List<ItemCategory> a_categories, List<Item> a_items, bool a_deleteImageCache = false)
        {
            LogStatus("Catalog::UpdateLists");

            Dictionary<string, ItemCategory> workingCategories = new Dictionary<string, ItemCategory>();
            Dictionary<string, Item> workingItemsBySku = new Dictionary<string, Item>();
            List<string> workingStoreSkuList = new List<string>();
            if (a_deleteImageCache == true)
            {
                ImageCache.DeleteCache();
            }

            DateTime startTime = DateTime.Now;

            if (a_items != null)
            {
                for (int i = 0; i < a_items.Count; ++i)
                {
                    // Only the first item with a given SKU is kept. Later duplicates are logged
                    // and skipped before image loading or store-list entry.
                    if (workingItemsBySku.ContainsKey(a_items[i].sku) == true)
                    {
                        Logger.LogError(LogMessageSystem.Catalog, string.Format("Processing a duplicated SKU: {0}", a_items[i].sku));
                        continue;
                    }
                    if (DelayLoadingImages == false)
                    {
                        a_items[i].LoadImage(null);
                    }
                    workingItemsBySku.Add(a_items[i].sku, a_items[i]);
                    // Real-currency items join the native store list and keep their availability
                    // for the vendor step. All other items are marked Available at once.
                    if (a_items[i].currency == Currency.TenderType.Real)
                    {
                        workingStoreSkuList.Add(a_items[i].sku);
                    }
                    else
                    {
                        a_items[i].availability = Item.Availability.Available;
                    }

                    // Yields one frame whenever more than three seconds have passed since the last
                    // yield, then restarts the clock. For example, a loop that reaches 3.2 s
                    // yields once and then times the next three seconds afresh.
                    TimeSpan elapsed = (DateTime.Now - startTime);
                    if (elapsed.TotalSeconds > 3d)
                    {
                        yield return null;
                        startTime = DateTime.Now;
                    }
                }
            }

            for (int i = 0; i < a_categories.Count; ++i)
            {
                ItemCategory category = a_categories[i];
                if (DelayLoadingImages == false)
                {
                    category.LoadImage(null);
                }

                // containsBanner is set when any listed item has a non-empty banner and is
                // Available as things stand now, before any vendor update. The first such SKU ends
                // the search.
                foreach (string sku in category.skus)
                {
                    Item item = null;
                    if (workingItemsBySku.TryGetValue(sku, out item) == true)
                    {
                        if (string.IsNullOrEmpty(item.banner) == false && item.availability == Item.Availability.Available)
                        {
                            category.containsBanner = true;
                            break;
                        }
                    }
                }

                // Category names are not checked for duplicates the way SKUs are, so a repeated
                // name makes Add throw.
                workingCategories.Add(category.name, category);

                TimeSpan elapsed = (DateTime.Now - startTime);
                if (elapsed.TotalSeconds > 3d)
                {
                    yield return null;
                    startTime = DateTime.Now;
                }
            }

            m_categories = workingCategories;
            m_itemsBySku = workingItemsBySku;
            m_storeSkuList = workingStoreSkuList;
        }

        /// <summary>
        /// Shape of the getCatalog reply. Status zero means success, and bundles holds the items.
        /// </summary>
        [JsonObject]
        private class Response
        {
            public Response() {}

            public int status
            {
                get;
                set;
            }
            public string statusMessage
            {
                get;
                set;
            }
            public List<ItemCategory> categories
            {
                get;
                set;
            }
            public List<Item> bundles
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Shape of the saved Catalog.json. SaveLocalCatalog writes it and LoadLocalCatalog reads
        /// it back.
        /// </summary>
        [JsonObject]
        private class Data
        {
            public Data() {}
            public List<ItemCategory> categories = new List<ItemCategory>();
            public List<Item> items = new List<Item>();
        }

        /// <summary>
        /// Process reads and parses the saved file and leaves m_catalogData null when the file is
        /// missing or empty. Complete then rebuilds the lists from the data, or does nothing and
        /// leaves the catalog empty.
        /// </summary>
        private class LoadLocalCatalog : BackgroundTask
        {
            private Data m_catalogData;
            private string m_persistentDataPath;
            private Catalog m_catalog;

            public LoadLocalCatalog(Catalog a_catalog)
            {
                m_catalog = a_catalog;
                m_persistentDataPath = OS.GetStableFilesDirectory();
            }

            public override void Process()
            {
                string path = Path.Combine(m_persistentDataPath, "Catalog.json");
                if (File.Exists(path) == true)
                {
                    string contents = File.ReadAllText(path);
                    if (string.IsNullOrEmpty(contents) == false)
                    {
                        m_catalogData = JsonConvert.DeserializeObject<Data>(contents);
                    }
                }
            }

            public override IEnumerator Complete()
            {
                if (m_catalogData != null)
                {
                    // Passes false, so a local load keeps the image cache.
                    yield return Runnable.Run(m_catalog.UpdateLists(m_catalogData.categories, m_catalogData.items, false), "Catalog");
                }
            }
        }

        /// <summary>
        /// The constructor snapshots the current categories and items. Process serializes the
        /// snapshot to Catalog.json, and Complete has no further work.
        /// </summary>
        private class SaveLocalCatalog : BackgroundTask
        {
            private string m_persistentDataPath;
            private Data m_catalogData = new Data();

            public SaveLocalCatalog(Catalog a_catalog)
            {
                m_catalogData.categories.AddRange(a_catalog.m_categories.Values);
                m_catalogData.items.AddRange(a_catalog.m_itemsBySku.Values);
                m_persistentDataPath = OS.GetStableFilesDirectory();
            }

            public override void Process()
            {
                string path = Path.Combine(m_persistentDataPath, "Catalog.json");
                string contents = JsonConvert.SerializeObject(m_catalogData);
                // WriteAllText replaces any earlier file in full.
                File.WriteAllText(path, contents);
            }

            public override IEnumerator Complete()
            {
                yield break;
            }
        }
    }
}
