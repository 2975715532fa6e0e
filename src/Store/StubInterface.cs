/*
 * Offline store interface that hands out stub tasks for start, resume, catalog, pending purchases,
 * purchase and fulfilment, none of which contact a real store.
 */
using System.Collections.Generic;

namespace Store
{

internal class StubInterface : NativeStore.Interface
{
    public StubInterface()
    {
        // Stays inactive until a start or resume task's Callback sets Active from its response;
        // Stop clears it again.
        Active = false;
    }

    public bool Active { get; set; }

    public IStoreTask Start(NativeStore.OnStarted a_callback)
    {
        return new StubStartListener(this, a_callback);
    }

    public void Stop()
    {
        Active = false;
    }

    public IStoreTask OnResume(NativeStore.OnStarted a_callback)
    {
        // Resume uses the same start task as Start.
        return new StubStartListener(this, a_callback, true);
    }

    public void OnPause()
    {
    }

    public IStoreTask GetCatalog(string[] a_skuList, List<StoreData> a_cachedData, CatalogCallback a_callback)
    {
        return new StubCatalog(a_skuList, a_cachedData, a_callback);
    }

    public IStoreTask GetPendingPurchases(PurchaseCallback a_callback)
    {
        return new StubPendingPurchases(a_callback);
    }

    public IStoreTask InitiatePurchase(string a_sku, string a_type, PurchaseCallback a_callback)
    {
        return new StubPurchase(a_sku, a_type, a_callback);
    }

    public IStoreTask FulfillPurchase(string a_token, FulfillmentCallback a_callback)
    {
        return new StubFulfillment(a_token, a_callback);
    }
}

}
