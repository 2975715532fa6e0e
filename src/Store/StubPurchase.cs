using System;
using System.Threading;

namespace Store
{

/// <summary>
/// Simulates buying a SKU: Execute reports success at once with a fresh GUID as purchase data and
/// an empty signature, stores a receipt, and releases the wait handle so Callback can pass response
/// and receipt on.
/// </summary>
internal class StubPurchase : IPurchaseListener, IStoreTask
{
    internal StubPurchase(string a_sku, string a_type, PurchaseCallback a_callback)
    {
        m_sku = a_sku;
        m_callback = a_callback;
    }

    //IStoreTask
    public void Start(EventWaitHandle a_finished)
    {
        m_finished = a_finished;
    }

    public void Execute()
    {
        // The GUID becomes the receipt token, so each simulated purchase gets a distinct one.
        onPurchased(0, m_sku, Guid.NewGuid().ToString(), String.Empty);
    }

    public void Callback()
    {
        if (m_callback != null)
        {
            m_callback(m_response, m_receipt);
        }
    }

    // onPurchased to simulate the purchase(completed, errored, or pending)
    public void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature)
    {
        m_response = a_response;
        m_receipt = new StubReceipt(a_sku, a_purchaseData, a_signature);
        m_finished.Set();
    }

    private EventWaitHandle m_finished = null;
    private PurchaseCallback m_callback = null;
    private string m_sku = String.Empty;
    private int m_response = 0;
    private StubReceipt m_receipt = null;
}

}
