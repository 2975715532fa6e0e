/*
 * Stands in for order fulfilment without a store: Execute reports success (0) at once and signals
 * the wait handle, then Callback hands that code to the caller. Start must run before Execute, as
 * the handle is set there.
 */
using System.Threading;

namespace Store
{
internal class StubFulfillment : IFulfillmentListener, IStoreTask
{
    internal StubFulfillment(string a_token, FulfillmentCallback a_callback)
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
        onOrderFilled(0);
    }

    public void Callback()
    {
        if (m_callback != null)
        {
            m_callback(m_response);
        }
    }

    public void onOrderFilled(int a_response)
    {
        m_response = a_response;
        m_finished.Set();
    }

    private EventWaitHandle m_finished = null;
    private FulfillmentCallback m_callback = null;
    private int m_response = 0;
}

}
