/*
 * Declares the listener interfaces and delegates through which store operations report back, each
 * carrying an int response code; purchase listeners also receive the sku, purchase data and
 * signature as strings.
 */
using System.Collections.Generic;

namespace Store
{
  internal interface ICatalogListener
  {
    void onCatalogList(int a_response, string a_jsonList);
  }
	
  internal delegate void CatalogCallback(int a_status, List<StoreData> a_storeData);
    
  internal interface IFulfillmentListener
  {
    void onOrderFilled(int a_response);
  }
    
  internal delegate void FulfillmentCallback(int a_response);
    
  internal interface IPendingPurchasesListener
  {
    void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature);
    void onFinished();
  }
    
  internal interface IPurchaseListener
  {
    void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature);
  }
    
  /// <summary>
  /// Unlike the purchase listeners, this callback receives an IReceipt in place of the raw sku,
  /// data and signature strings.
  /// </summary>
  internal delegate void PurchaseCallback(int a_response, IReceipt a_receipt);
    
  internal interface IStartListener
  {
    void onStartFinished(int a_response);
  }
}
