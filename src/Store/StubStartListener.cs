using System.Threading;

namespace Store
{
/// <summary>
/// Simulates store start-up: Execute reports response 0 and releases the wait handle; Callback then
/// marks the owning StubInterface active exactly when the response is 0 and notifies the caller.
/// </summary>
internal class StubStartListener : IStartListener, IStoreTask
{
    internal StubStartListener(StubInterface a_interface, NativeStore.OnStarted a_callback, bool a_resume = false)
    {
        m_storeInterface = a_interface;
        m_callback = a_callback;
    }

    public void Start(EventWaitHandle a_finished)
    {
        m_finished = a_finished;
    }

    public void Execute()
    {
        onStartFinished(0);
    }

    public void Callback()
    {
        m_storeInterface.Active = m_response == 0;

        if (m_callback != null)
        {
            m_callback();
        }
    }

    public void onStartFinished(int a_response)
    {
        m_response = a_response;
        m_finished.Set();
    }

    private StubInterface m_storeInterface = null;
    private EventWaitHandle m_finished = null;
    private NativeStore.OnStarted m_callback = null;
    /// <summary>
    /// Starts at -1 so that a Callback run before onStartFinished leaves the interface inactive.
    /// </summary>
    private int m_response = -1;
}

}
