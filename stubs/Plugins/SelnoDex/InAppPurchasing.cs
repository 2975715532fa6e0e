// Stands in for the game's Android in-app purchasing plug-in (Java class com.SelnoDex.iap.InAppPurchasing) over the
// device's billing service. The service is there and lists the products it is asked about (it has no price list, so
// they come with no price), but no payment is ever made: every purchase answers unpaid, nothing is owned and nothing
// is left to fulfil. The Java side answers its listeners (AndroidJavaProxy) through Invoke.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace com.SelnoDex.iap
{
	public class InAppPurchasing
	{
		/// <summary>The billing service's answers: the call went through, or the payment was not made.</summary>
		public const int RESULT_OK = 0;
		public const int RESULT_NOT_PAID = 1;
		public const int RESULT_ITEM_NOT_OWNED = 8;

		private static readonly InAppPurchasing s_instance = new InAppPurchasing();

		public static InAppPurchasing Instance()
		{
			return s_instance;
		}

		public void Start(AndroidJavaProxy a_listener)
		{
			a_listener.Invoke("onStartFinished", new object[] { RESULT_OK });
		}

		public void OnResume(AndroidJavaProxy a_listener)
		{
			a_listener.Invoke("onStartFinished", new object[] { RESULT_OK });
		}

		public void Stop()
		{
		}

		public void OnPause()
		{
		}

		public void GetCatalog(string[] a_skus, AndroidJavaProxy a_listener)
		{
			List<Dictionary<string, string>> products = new List<Dictionary<string, string>>();
			foreach (string sku in a_skus)
			{
				products.Add(new Dictionary<string, string> { { "sku", sku }, { "price", string.Empty }, { "currencyCode", string.Empty } });
			}
			a_listener.Invoke("onCatalogList", new object[] { RESULT_OK, JsonSerializer.Serialize(products) });
		}

		/// <summary>
		/// No purchase was ever paid, so none is waiting to be fulfilled.
		/// </summary>
		public void GetPendingPurchases(AndroidJavaProxy a_listener)
		{
			a_listener.Invoke("onFinished", new object[0]);
		}

		public void InitiatePurchase(string a_sku, string a_type, string a_supportId, AndroidJavaProxy a_listener)
		{
			a_listener.Invoke("onPurchased", new object[] { RESULT_NOT_PAID, a_sku, null, null });
		}

		public void FulfillPurchase(string a_token, AndroidJavaProxy a_listener)
		{
			a_listener.Invoke("onOrderFilled", new object[] { RESULT_ITEM_NOT_OWNED });
		}
	}
}
