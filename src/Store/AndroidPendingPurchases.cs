/*
 * Gathers the purchases that the Java store side reports as pending and replays them to a
 * delegate. Each onPurchased with a zero response adds a receipt, and onFinished sets the handle
 * passed to Start. Callback then invokes the delegate once per receipt and ends with a call that
 * has a null receipt.
 */
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

namespace Store
{
    internal class AndroidPendingPurchases : AndroidJavaProxy, IPendingPurchasesListener, IStoreTask
    {
        private EventWaitHandle m_finished;

        private PurchaseCallback m_callback;
        private List<AndroidReceipt> m_receipt = new List<AndroidReceipt>();
        private int m_response;

        internal AndroidPendingPurchases(PurchaseCallback a_callback)
            : base("com.SelnoDex.iap.PendingPurchasesListener")
        {
            m_callback = a_callback;
        }

        public void Start(EventWaitHandle a_finished)
        {
            m_finished = a_finished;
        }

        public void Execute()
        {
            AndroidInterface.CallFunction("GetPendingPurchases", this);
        }

        public void Callback()
        {
            if (m_callback != null)
            {
                for (int i = 0; i < m_receipt.Count; i++)
                {
                    m_callback.Invoke(0, m_receipt[i]);
                }
                // The trailing null receipt marks the end of the list, and Catalog stops waiting
                // for pending purchases when it arrives. Every call passes status zero, whatever
                // the native codes were.
                m_callback.Invoke(0, null);
            }
        }

        public void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature)
        {
            if (a_response == 0)
            {
                m_receipt.Add(new AndroidReceipt(a_sku, a_purchaseData, a_signature));
            }
        }

        public void onFinished()
        {
            m_finished.Set();
        }
    }
}
