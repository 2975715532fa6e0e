/*
 * Starts a native purchase for one SKU and type and returns the outcome. Start records the wait
 * handle and reads the support ID at that moment. Execute passes the SKU, type and support ID to
 * the Java side. onPurchased stores the code, plus a receipt when the code is zero, and Callback
 * hands both to the delegate.
 */
using System.Threading;

using UnityEngine;

namespace Store
{
    internal class AndroidPurchase : AndroidJavaProxy, IPurchaseListener, IStoreTask
    {
        private EventWaitHandle m_finished;

        private PurchaseCallback m_callback;
        private AndroidReceipt m_receipt;
        private int m_response;
        private string m_sku;
        private string m_type;
        private string m_supportID;

        internal AndroidPurchase(string a_sku, string a_type, PurchaseCallback a_callback)
            : base("com.SelnoDex.iap.PurchaseListener")
        {
            m_sku = a_sku;
            m_type = a_type;
            m_callback = a_callback;
        }

        public void Start(EventWaitHandle a_finished)
        {
            m_finished = a_finished;
            m_supportID = LoginIDs.SupportID;
        }

        public void Execute()
        {
            AndroidInterface.CallFunction("InitiatePurchase", m_sku, m_type, m_supportID, this);
        }

        public void Callback()
        {
            if (m_callback != null)
            {
                m_callback(m_response, m_receipt);
            }
        }

        public void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature)
        {
            // A nonzero response leaves m_receipt null, so the delegate sees the error code with
            // no receipt.
            m_response = a_response;
            if (a_response == 0)
            {
                m_receipt = new AndroidReceipt(a_sku, a_purchaseData, a_signature);
            }
            m_finished.Set();
        }
    }
}
