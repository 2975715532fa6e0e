using UnityEngine;

namespace Store
{
  /// <summary>
  /// Interface to pull out fields the Store API needs from a receipt implementation.
  /// </summary>
  public interface IReceipt
  {
    string Sku { get; }

    /// <summary>
    /// Stored as decimal, so a price like 0.99 is held exactly. Price and CurrencyCode are
    /// settable, while Sku and ReceiptToken are read-only.
    /// </summary>
    decimal Price { get; set; }

    string CurrencyCode { get; set; }

    void PopulateFormData(WWWForm a_form);

    string ReceiptToken { get; }

    bool IsCanceled { get; }

    bool PromptToAcceptPending();
  }
}
