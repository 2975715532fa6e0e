using System;
using System.Collections;
using System.Collections.Generic;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Shows interstitial pages (the daily news, marketing offers) in the device's web view and reports back what the
/// player did there: a purchase, a shop link, or closing the last page.
/// </summary>
public class InterstitialManager : MonoSingleton<InterstitialManager>
{
	public const string SUBSYSTEM = "InterstitialManager";

	/// <summary>
	/// A purchase made from a page; the action is to be called once the player has seen the result.
	/// </summary>
	public static event Action<Store.Purchasing.Response, Action> OnStorePurchase;

	public event Action OnAllInterstitialsClosed;

	/// <summary>
	/// A shop link on a page, with the sku it names.
	/// </summary>
	public event Action<string> OnOpenShopEvent;

	protected override bool DestroyGameObjectOnQuit
	{
		get { return true; }
	}

	/// <summary>
	/// Shows the pages in turn in the device's web view; OnAllInterstitialsClosed follows the last.
	/// </summary>
	/// <param name="a_pages">The pages to show in turn.</param>
	/// <param name="a_isOffer">True for marketing offers, false for the daily news.</param>
	/// <returns>True if the pages are shown.</returns>
	public bool DisplayInterstitials(List<WebViewWrapper.WebViewData> a_pages, bool a_isOffer)
	{
		Logger.LogStatus(SUBSYSTEM, string.Format("DisplayInterstitials - {0} page(s). Offer[{1}]", a_pages == null ? 0 : a_pages.Count, a_isOffer));
		if (a_pages == null || a_pages.Count == 0)
		{
			return false;
		}
		StartCoroutine(ShowInTurn(a_pages));
		return true;
	}

	private IEnumerator ShowInTurn(List<WebViewWrapper.WebViewData> a_pages)
	{
		foreach (WebViewWrapper.WebViewData page in a_pages)
		{
			string link = null;
			yield return WebViewWrapper.Show(page, a_link => link = a_link);
			if (link != null)
			{
				yield return FollowLink(link);
			}
		}

		if (OnAllInterstitialsClosed != null)
		{
			OnAllInterstitialsClosed();
		}
	}

	/// <summary>
	/// A page's link "shop://SKU" opens the shop at that item; "iap://SKU" buys it, and the next page follows once
	/// the player has seen the purchase's result.
	/// </summary>
	private IEnumerator FollowLink(string a_link)
	{
		int schemeEnd = a_link.IndexOf("://");
		string sku = a_link.Substring(schemeEnd + 3).TrimEnd('/');
		Logger.LogStatus(SUBSYSTEM, "FollowLink - " + a_link);
		if (a_link.Remove(schemeEnd) == "shop")
		{
			if (OnOpenShopEvent != null)
			{
				OnOpenShopEvent(sku);
			}
			yield break;
		}

		Store.Purchasing.Response response = null;
		Store.Purchasing.Purchase(sku, a_response => response = a_response);
		while (response == null)
		{
			yield return null;
		}
		bool seen = OnStorePurchase == null;
		if (!seen)
		{
			OnStorePurchase(response, () => seen = true);
		}
		while (!seen)
		{
			yield return null;
		}
	}
}
