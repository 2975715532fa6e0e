using System;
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
	/// This player has no web view: nothing is shown, none of the events above is raised, and the answer is false,
	/// so the callers carry on as after any failed display.
	/// </summary>
	/// <param name="a_pages">The pages to show in turn.</param>
	/// <param name="a_isOffer">True for marketing offers, false for the daily news.</param>
	/// <returns>True if the pages are shown.</returns>
	public bool DisplayInterstitials(List<WebViewWrapper.WebViewData> a_pages, bool a_isOffer)
	{
		Logger.LogWarning(SUBSYSTEM, string.Format("DisplayInterstitials - no web view on this player, {0} page(s) not shown. Offer[{1}]", a_pages == null ? 0 : a_pages.Count, a_isOffer));
		return false;
	}
}
