using System;
using UnityEngine;

namespace Store
{

/// <summary>
/// Receipt built from simulated purchase data: the purchase data serves as the receipt token, it is
/// never canceled, and form population adds nothing.
/// </summary>
internal class StubReceipt : IReceipt
{
    public StubReceipt(string a_sku, string a_purchaseData, string a_signature)
    {
        m_sku = a_sku;
        m_receiptId = a_purchaseData;
        m_signature = a_signature;
    }

    public void PopulateFormData(WWWForm a_form)
    {

    }

    public decimal Price { get; set; }

    public string Sku { get { return m_sku; } }

    public string CurrencyCode { get; set; }

    public string ReceiptToken { get { return m_receiptId; } }

    public bool IsCanceled { get { return false; } }

    public bool PromptToAcceptPending()
    {
        // Only the signature "showPending" asks to accept a pending purchase; StubPurchase passes
        // an empty signature, so it returns false there.
        return m_signature == "showPending";
    }

    private string m_receiptId = String.Empty;
    private string m_sku = String.Empty;
    private string m_signature = String.Empty;
}

}
