/*
 * Asks the Java store side to fulfill the purchase identified by a token and relays the result
 * code. Execute issues the call, onOrderFilled stores the code and sets the handle passed to
 * Start, and Callback passes that code to the delegate if one was given.
 */
using System.Threading;

using UnityEngine;

namespace Store
{
    internal class AndroidFulfillment : AndroidJavaProxy, IFulfillmentListener, IStoreTask
    {
        private EventWaitHandle m_finished;

        private FulfillmentCallback m_callback;
        private string m_token;
        private int m_response;

        internal AndroidFulfillment(string a_token, FulfillmentCallback a_callback)
            : base("com.SelnoDex.iap.FulfillmentListener")
        {
            m_callback = a_callback;
            m_token = a_token;
        }

        public void Start(EventWaitHandle a_task)
        {
            m_finished = a_task;
        }

        public void Execute()
        {
            AndroidInterface.CallFunction("FulfillPurchase", m_token, this);
        }

        public void Callback()
        {
            if (m_callback != null)
            {
                m_callback(m_response);
            }
        }

        public void onOrderFilled(int a_result)
        {
            m_response = a_result;
            m_finished.Set();
        }
    }
}
