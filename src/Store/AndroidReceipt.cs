/*
 * Builds one receipt from a store purchase callback. It reads the JSON purchase data differently
 * for the GOOGLE and AMAZON store ids and leaves the fields null for any other store. The parsed
 * fields are exposed through IReceipt properties and copied into a WWWForm by PopulateFormData,
 * which sends the store-specific fields only for the matching store.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Store
{
    /// <summary>
    /// This is a wrapper to standardize access to receipt information from the both the Google and Amazon
    /// stores, neither of which man we have conrol over, so we have no reason to modify them
    /// </summary>
    internal class AndroidReceipt : IReceipt
    {
        private string m_storeId;
        private string m_receiptId;
        private string m_packageName;
        private string m_sku;
        private string m_orderId;
        private string m_googleSupportId;
        private string m_amazonUserId;
        private bool m_canceled;

        public AndroidReceipt(string a_sku, string a_purchaseData, string a_security)
        {
            // Uppercased once here, so every later comparison uses the exact strings GOOGLE and
            // AMAZON.
            m_storeId = OS.GetStoreName().ToUpper();
            m_sku = a_sku;

            if (m_storeId == "GOOGLE")
            {
                var receiptJson = JObject.Parse(a_purchaseData);
                if (!receiptJson.Value<string>("productId").Equals(m_sku))
                {
                }
                m_receiptId = receiptJson.Value<string>("purchaseToken");
                if (m_receiptId == null) {
                    // A missing purchaseToken or packageName becomes an empty string, with a log
                    // line, so those GOOGLE form fields are never null.
                    m_receiptId = string.Empty;
                    Catalog.LogStatus("AndroidReceipt found null data for m_receiptId");
                }

                m_packageName = receiptJson.Value<string>("packageName");
                if (m_packageName == null) {
                    m_packageName = string.Empty;
                    Catalog.LogStatus("AndroidReceipt found null data for m_packageName");
                }

                m_orderId = receiptJson.Value<string>("orderId");
                if (m_orderId == null) {
                    // A missing orderId is replaced with a fixed marker value instead of an empty
                    // string.
                    m_orderId = "AndroidSandbox";
                    Catalog.LogStatus( "AndroidReceipt found null data for m_orderId" );
                }

                m_googleSupportId = receiptJson.Value<string>("developerPayload");
                int purchaseState = receiptJson.Value<int>("purchaseState");
                // Purchase states 1 and 2 both count as canceled; any other value does not.
                m_canceled = purchaseState == 1 || purchaseState == 2;
            }
            else if (m_storeId == "AMAZON")
            {
                var receiptJson = JObject.Parse(a_purchaseData);
                if (!receiptJson.Value<string>("sku").Equals(m_sku))
                {
                }
                m_receiptId = receiptJson.Value<string>("receiptId");
                // For AMAZON, the a_security argument is kept as the user id sent in the form.
                m_amazonUserId = a_security;
                m_canceled = receiptJson.Value<bool>("isCanceled");
            }
        }

        public void PopulateFormData(WWWForm a_formData)
        {
            // storeId and receiptId are always sent; the remaining fields depend on the store.
            a_formData.AddField("storeId", m_storeId);
            a_formData.AddField("receiptId", m_receiptId);
            if (m_storeId == "GOOGLE")
            {
                a_formData.AddField("packageName", m_packageName);
                a_formData.AddField("productId", m_sku);
                a_formData.AddField("orderId", m_orderId);
            }
            else if(m_storeId == "AMAZON")
            {
                a_formData.AddField("userId", m_amazonUserId);
            }
        }

        public string Sku
        {
            get
            {
                return m_sku;
            }
        }

        /// <summary>
        /// Not set by the constructor; Price and CurrencyCode stay at their defaults until
        /// assigned.
        /// </summary>
        public decimal Price { get; set; }

        public string CurrencyCode { get; set; }

        public string ReceiptToken
        {
            get
            {
                return m_receiptId;
            }
        }

        public bool IsCanceled
        {
            get
            {
                return m_canceled;
            }
        }

        /// <summary>
        /// For GOOGLE, returns true when the current support id differs from the developerPayload
        /// recorded at purchase; returns false for every other store.
        /// </summary>
        public bool PromptToAcceptPending()
        {
            if (m_storeId == "GOOGLE")
            {
                string csrSupportId = LoginIDs.SupportID;
                return csrSupportId != m_googleSupportId;
            }
            return false;
        }
    }
}
