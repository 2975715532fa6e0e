using System;
using System.Collections.Generic;
using System.Threading;
using Accounting;
using Newtonsoft.Json;
using Platform.Logging;

namespace Store
{

/// Very basic catalog implementation that doesn't use the network.
/// This allows us to have a default catalog that is always there,
///  and not needing to wait for a catalog response from Google/Amazon/Apple to do things
internal class StubCatalog : ICatalogListener, IStoreTask
{
	internal StubCatalog(string[] a_skuList, List<StoreData> a_cachedData, CatalogCallback a_callback)
    {
    	m_skuList = a_skuList;
        m_callback = a_callback;
        m_cachedData = a_cachedData;
        // Throws if the SKU list is null.
        Logger.LogStatus("Catalog", "Processing " + m_skuList.Length + " Items");
    }

    //IStoreTask
    public void Start(EventWaitHandle a_finished)
    {
        m_finished = a_finished;
    }

    /// <summary>
    /// Builds one fixed entry per SKU, priced at 0.99 USD and typed Consumable, without any network
    /// lookup.
    /// </summary>
    public void Execute()
    {
    	List<StoreData> data = new List<StoreData>();
    	//Create dummy data matching what a server would have returned
    	for(int i = 0; i < m_skuList.Length; ++i)
    	{
    		StoreData storeData = new StoreData();
	        storeData.price = "$0.99";
	        storeData.currencyCode = "USD";
	        storeData.sku = m_skuList[i];
	        storeData.type = PurchaseType.Consumable; //We are going to assume it's consumable, as it probably is for most apps
	        data.Add(storeData);
    	}
		
		//serialize on a seperate thread because we want to mimic the same procedure as the legit product hook
        JsonSerializerSettings serializeSettings = new JsonSerializerSettings();
        serializeSettings.Converters.Add(new WebToPurchaseType());
        // The list is serialized to JSON and parsed back through the same converter so the data
        // takes the same path as a real store response.
        string json = JsonConvert.SerializeObject(data, Formatting.None, serializeSettings);
		
        //mimic what the native platform store hook would do, just without talking to iTunes/Amazon/Google
        onCatalogList(0, json);
    }

    public void onCatalogList(int a_response, string a_jsonList)
    {
        m_response = a_response;
        // A non-zero response or empty JSON leaves the store data null, which is still passed on
        // to the cache.
        if (a_response == 0 && !String.IsNullOrEmpty(a_jsonList))
        {
	        JsonSerializerSettings deserializeSettings = new JsonSerializerSettings();
	        deserializeSettings.Converters.Add(new WebToPurchaseType());
            m_storeData = JsonConvert.DeserializeObject<List<StoreData>>(a_jsonList, deserializeSettings);
        }
        m_finished.Set();
    }

    public void Callback()
    {
        //update our cached data to the newest informations
        NativeStore.CacheStoreData(m_storeData);

        if (m_callback != null)
        {
            // Fresh entries come first and cached ones follow; duplicates of the same SKU are not
            // removed, so the callback may see both.
            List<StoreData> combinedArray = new List<StoreData>();
            if (m_storeData != null)
            {
                combinedArray.AddRange(m_storeData);
            }
            if (m_cachedData != null)
            {
                combinedArray.AddRange(m_cachedData);
            }

            m_callback(m_response, combinedArray);
        }
    }

    private EventWaitHandle m_finished = null;
    private CatalogCallback m_callback = null;
    private string[] m_skuList = null;
    private List<StoreData> m_storeData = null;
    private List<StoreData> m_cachedData = null;
    private int m_response = 0;
}
}
