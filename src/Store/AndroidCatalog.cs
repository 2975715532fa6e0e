/*
 * Fetches store pricing for a list of SKUs through a Java listener proxy and returns it as one
 * merged list. Execute starts the native call. The Java side then calls onCatalogList, which
 * records the response code, parses the JSON into StoreData and sets the wait handle given to
 * Start. Callback caches the parsed data and passes it, followed by any cached entries, to the
 * delegate. Start must run before the listener fires, since onCatalogList sets that handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Newtonsoft.Json;
using UnityEngine;

using Logger = Platform.Logging.Logger;

namespace Store
{
    internal class AndroidCatalog : AndroidJavaProxy, ICatalogListener, IStoreTask
    {
        private CatalogCallback m_callback;
        private EventWaitHandle m_finished;
        private string[] m_skuList;

        private List<StoreData> m_storeData;
        private List<StoreData> m_cachedData;
        private int m_response;

        internal AndroidCatalog(string[] a_skuList, List<StoreData> a_cachedData, CatalogCallback a_callback)
            : base("com.SelnoDex.iap.CatalogListener")
        {
            m_skuList = a_skuList;
            m_callback = a_callback;
            m_cachedData = a_cachedData;
        }

        public void Start(EventWaitHandle a_finished)
        {
            m_finished = a_finished;
        }

        public void Execute()
        {
            AndroidInterface.CallFunction("GetCatalog", m_skuList, this);
        }

        /// <summary>
        /// Parsed entries come first and cached entries after. The delegate gets a new list even
        /// when both sources are null, so it receives an empty list rather than null.
        /// </summary>
        public void Callback()
        {
            NativeStore.CacheStoreData(m_storeData);
            if (m_callback != null)
            {
                List<StoreData> catalog = new List<StoreData>();
                if (m_storeData != null)
                {
                    catalog.AddRange(m_storeData);
                }
                if (m_cachedData != null)
                {
                    catalog.AddRange(m_cachedData);
                }
                m_callback(m_response, catalog);
            }
        }

        /// <summary>
        /// Only a zero response is parsed. For any other code m_storeData stays as it was, but the
        /// handle is still set, so waiters are released on failure too.
        /// </summary>
        public void onCatalogList(int a_response, string a_jsonList)
        {
            m_response = a_response;
            if (m_response == 0)
            {
                if (!String.IsNullOrEmpty(a_jsonList))
                {
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                    jsonSerializerSettings.Converters.Add(new WebToPurchaseType());
                    m_storeData = JsonConvert.DeserializeObject<List<StoreData>>(a_jsonList, jsonSerializerSettings);
                }
                else
                {
                    Logger.LogError(GetType().Name, "onCatalogList - a_jsonList is invalid");
                }
            }

            m_finished.Set();
        }
    }
}
