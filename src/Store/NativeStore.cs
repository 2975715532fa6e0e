using System;
using System.Collections;
using System.Collections.Generic;

namespace Store
{
    /// <summary>
    /// Native Store Interface
    /// </summary>	
    internal class NativeStore
    {
        //--------------------------------------------------------------
        #region Inner Classes For Platform Interface Methods
        //--------------------------------------------------------------
        //Callback notification handle
        public delegate void OnStarted();

        //Base interface for platform functionality
        public interface Interface
        {
            bool Active
            {
                get;
                set;
            }
            IStoreTask Start(OnStarted a_callback);
            void Stop();
            IStoreTask OnResume(OnStarted a_callback);
            void OnPause();
            IStoreTask GetCatalog(string[] a_skuList, List<StoreData> a_cachedData, CatalogCallback a_callback);
            IStoreTask GetPendingPurchases(PurchaseCallback a_callback);
            IStoreTask InitiatePurchase(string a_sku, string a_type, PurchaseCallback a_callback);
            IStoreTask FulfillPurchase(string a_token, FulfillmentCallback a_callback);
        };

        #endregion

        //caches valid skus and products
        const double SKU_CACHE_TIME_SECS = 3600; 

        /// <summary>
        /// Maps each sku to the UTC time it was cached and its store data. It is shared across
        /// instances because it is static, so it outlives a Stop and DestroyInstance of the
        /// singleton.
        /// </summary>
        private static Dictionary<string, KeyValuePair<DateTime, StoreData>> sm_validSkuCache = new Dictionary<string, KeyValuePair<DateTime, StoreData>>();

        //Returns the singleton instance
        private static NativeStore Instance
        {
            get { return Singleton<NativeStore>.Instance(); }
        }

         //State
        private Interface m_interface;
        /// <summary>
        /// Set while a start or resume is in flight, so a second Start or OnResume call is ignored
        /// until the Started or Resumed callback clears it.
        /// </summary>
        private bool m_starting;

        //Container class to start and hold task queue
        private TaskProcessor m_TaskProcessor = new TaskProcessor();

        //--------------------------------------------------------------
        #region Event Subscription Callback
        //--------------------------------------------------------------
          //start function called when connection has been established or resumed
        private static void Started()
        {
            // Clearing this ends the wait loop in Start, so a start that never calls back leaves
            // the coroutine yielding forever.
            Instance.m_starting = false;
        }

        //function called when the store has resumed
        private static void Resumed()
        {
            Instance.m_starting = false;
        }
        #endregion

        //--------------------------------------------------------------
        #region Constructor
        //--------------------------------------------------------------
        public NativeStore()
        {
                //create the store object
            {
                    m_interface = new AndroidInterface();
            }
        }
        #endregion
        //--------------------------------------------------------------
        #region Properties
        //--------------------------------------------------------------
        public static bool Active
        {
            //returns whether the store is active
            get { return Instance != null && Instance.m_interface.Active; }
        }
        
        #endregion
        //--------------------------------------------------------------
        #region Coroutines
        //--------------------------------------------------------------
        //Call to start the native store
        public static IEnumerator Start()
        {
                //Only call start if we are not active
            if (Instance != null && !Instance.m_interface.Active && !Instance.m_starting)
            {
                // Set before the interface call so the Started callback, even if it fires right
                // away, clears the flag rather than having it set afterwards.
                Instance.m_starting = true;

                    //start the store
                var task = Instance.m_interface.Start(Started);

                    //start the task processor if not active
                if (Instance.m_TaskProcessor.IsActive == false)
                {
                    Instance.m_TaskProcessor.Start();
                }

                // The task processor is started before the task is queued, the same order every
                // store call here keeps.
                Instance.m_TaskProcessor.AddTask(new StoreTask(task));

                    //wait until the native store is started
                while (Instance.m_starting)
                {
                    // Yields one frame at a time until the Started callback clears m_starting.
                    yield return null;
                }
            }
        }
        #endregion
        //------------------------------------------------------------------------------
        #region Methods
        //--------------------------------------------------------------
        public static void Stop()
        {
            if (Instance != null)
            {
                    //only stop if active
                if (Instance.m_interface.Active == true)
                {
                    Instance.m_interface.Stop();
                }
                OnStop();
            }
        }

        //--------------------------------------------------------------
        //Called when the application has resumed from a pause state
        public static void OnResume()
        {
                //Only call start if we are not active
            if (Instance != null && !Instance.m_interface.Active && !Instance.m_starting)
            {
                // OnResume shares m_starting with Start, so a resume while a start is pending is
                // skipped, and the reverse.
                Instance.m_starting = true;

                var task = Instance.m_interface.OnResume(Resumed);

                    //start the task processor if not active
                if (Instance.m_TaskProcessor.IsActive == false)
                {
                    Instance.m_TaskProcessor.Start();
                }

                // Unlike Start, this returns at once without waiting for the Resumed callback.
                Instance.m_TaskProcessor.AddTask(new StoreTask(task));
            }
        }
        
        //--------------------------------------------------------------
        //Called when the application has recieved a pause state
        public static void OnPause()
        {
            if (Instance != null)
            {
                Instance.m_interface.OnPause();
            }
        }

        //-----------------------------------------------------------------
        // Queries the catalog for the skus, using cached data where it is still fresh, and passes the result to the provided callback
        public static void GetCatalog(string[] a_skuList, CatalogCallback a_callback)
        {
            List<StoreData> cachedData = new List<StoreData>();
            List<string> freshSkus = new List<string>();
            
                //first create a list of cached data
            foreach (string sku in a_skuList)
            {
                KeyValuePair<DateTime, StoreData> data;
                if (sm_validSkuCache.TryGetValue(sku, out data))
                {
                    // Age is measured in UTC against the UTC stamp written by CacheStoreData, so
                    // local clock zone changes do not affect expiry.
                    TimeSpan age = DateTime.UtcNow.Subtract(data.Key);

                    // Entries younger than 3600 seconds are served from cache. For example, an
                    // entry cached 3599 seconds ago is reused, while one cached 3600 seconds ago
                    // is dropped and queried again.
                    if (age.TotalSeconds < SKU_CACHE_TIME_SECS)
                    {
                        cachedData.Add(data.Value);
                        continue;
                    }
                    else
                    {
                        // Stale entries are evicted here, so the cache only shrinks when a lookup
                        // touches an expired sku.
                        sm_validSkuCache.Remove(sku);
                    }
                }

                    //add the sku to the list of things to query for catalog info
                freshSkus.Add(sku);
            }

            // When every sku is cached, or the instance is null, the native store is not queried
            // at all.
            if (Instance != null && freshSkus.IsNullOrEmpty() == false)
            {
                // The cached entries are handed to the interface with only the uncached skus, so
                // the callback can receive both together.
                var queryTask = Instance.m_interface.GetCatalog(freshSkus.ToArray(), cachedData, a_callback);

                    //start the task processor if not active
                if (Instance.m_TaskProcessor.IsActive == false)
                {
                    Instance.m_TaskProcessor.Start();
                }

                Instance.m_TaskProcessor.AddTask(new StoreTask(queryTask));
            }
            else
            {
                    //just invoke the callback with all the data
                a_callback(0, cachedData);
            }
        }

        //-----------------------------------------------------------------
        // Caches the provided store data by sku
        public static void CacheStoreData(List<StoreData> a_storeData)
        {
            if (a_storeData != null)
            {
                foreach (var data in a_storeData)
                {
                    if (data != null && String.IsNullOrEmpty(data.sku) == false)
                    {
                        // Overwrites any earlier entry for the same sku and restarts its hour from
                        // now. Null entries and entries without a sku are skipped.
                        sm_validSkuCache[data.sku] = new KeyValuePair<DateTime, StoreData>(DateTime.UtcNow, data);
                    }
                }
            }
        }

        //----------------------------------------------------------------
        //Queries the native store for any pending purchases that have not yet been redeemed. app should reconcile
        public static void GetPendingPurchases(PurchaseCallback a_callback)
        {
            Catalog.LogStatus("NativeStore::GetPendingPurchases");
            if (Instance != null)
            {
                //start the task processor if not active
                var t = Instance.m_interface.GetPendingPurchases(a_callback);
                if (Instance.m_TaskProcessor.IsActive == false)
                {
                    Instance.m_TaskProcessor.Start();
                }

                Instance.m_TaskProcessor.AddTask(new StoreTask(t));
            }
        }

        //------------------------------------------------------------------
        //initiates a purchase with the native store
        public static void InitiatePurchase(string a_sku, string a_type, PurchaseCallback a_callback)
        {
            Catalog.LogStatus("NativeStore::InitiatePurchase");
            if (Instance != null)
            {
                //start the task processor if not active
                var t = Instance.m_interface.InitiatePurchase(a_sku, a_type, a_callback);
                if (Instance.m_TaskProcessor.IsActive == false)
                {
                    Instance.m_TaskProcessor.Start();
                }

                Instance.m_TaskProcessor.AddTask(new StoreTask(t));
            }
        }

        //--------------------------------------------------------------
        //fulfills a purchase with the native store
        public static void FinalizePurchase(string a_token, FulfillmentCallback a_callback)
        {
            Catalog.LogStatus("NativeStore::FinalizePurchase");
            if (Instance != null)
            {
                //start the task processor if not active
                var t = Instance.m_interface.FulfillPurchase(a_token, a_callback);
                if (Instance.m_TaskProcessor.IsActive == false)
                {
                    Instance.m_TaskProcessor.Start();
                }

                Instance.m_TaskProcessor.AddTask(new StoreTask(t));
            }
        }

        //----------------------------------------------------
        //called when the store is shutting down
        private static void OnStop()
        {
            //destroys the singleton instance
            Singleton<NativeStore>.OnApplicationQuit();

                //stop the task processor 
            Instance.m_TaskProcessor.Stop();
            // The task processor is stopped before the instance is destroyed, so any queued store
            // tasks stop being processed.
            Singleton<NativeStore>.DestroyInstance(Instance);
        }
        #endregion
        //------------------------------------------------------------------
    }
}
