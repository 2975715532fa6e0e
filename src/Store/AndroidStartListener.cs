/*
 * Bridges a native store start or resume call. Execute asks the Java side to run Start or OnResume
 * with this proxy as the listener, the Java side answers through onStartFinished, and Callback
 * then applies the result.
 */
using System.Threading;
using UnityEngine;

namespace Store
{
    internal class AndroidStartListener : AndroidJavaProxy, IStartListener, IStoreTask
    {
        private AndroidInterface m_storeInterface;
        private EventWaitHandle m_finished;
        /// <summary>
        /// Stays -1 until the native side answers, so calling Callback before then marks the store
        /// inactive.
        /// </summary>
        private int m_response = -1;
        private bool m_resume;
        private NativeStore.OnStarted m_callback;

        internal AndroidStartListener(AndroidInterface a_interface, NativeStore.OnStarted a_callback, bool a_resume = false)
            : base("com.SelnoDex.iap.StartListener")
        {
            m_storeInterface = a_interface;
            m_callback = a_callback;
            m_resume = a_resume;
        }

        public void Start(EventWaitHandle a_finished)
        {
            // Must be set before the native side calls onStartFinished, which signals this handle.
            m_finished = a_finished;
        }

        public void Execute()
        {
            if (m_resume)
            {
                AndroidInterface.CallFunction("OnResume",new object[]{this});
            }
            else
            {
                AndroidInterface.CallFunction("Start", new object[]{this});
            }
        }

        public void Callback()
        {
            // Only response 0 marks the store active.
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
    }
}
