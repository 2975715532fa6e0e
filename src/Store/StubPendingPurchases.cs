using System.Threading;

namespace Store
{
/// <summary>
/// Simulates a query for pending purchases: Execute signals completion without producing any
/// purchase, so no receipt exists unless onPurchased is called with response 0.
/// </summary>
internal class StubPendingPurchases : IPendingPurchasesListener, IStoreTask
{
    internal StubPendingPurchases(PurchaseCallback a_callback)
    {
        m_callback = a_callback;
    }

    //IStoreTask
    public void Start(EventWaitHandle a_finished)
    {
        m_finished = a_finished;
    }

    public void Execute()
    {
        onFinished();
    }

    public void Callback()
    {
        if (m_callback != null)
        {
            m_callback(m_response, m_receipt);
            // After the stored response and receipt, the callback is invoked again with 0 and
            // null; on a run with no onPurchased call, both calls pass 0 and null.
            m_callback(0, null);
        }
    }

    public void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature)
    {
        m_response = a_response;
        if (a_response == 0)
        {
            m_receipt = new StubReceipt(a_sku, a_purchaseData, a_signature);
        }
    }

    public void onFinished()
    {
        m_finished.Set();
    }

    private EventWaitHandle m_finished = null;
    private PurchaseCallback m_callback = null;
    private StubReceipt m_receipt = null;
    private int m_response = 0;
}

}
