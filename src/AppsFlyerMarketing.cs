using System.Collections.Generic;
using UnityEngine;
using Mailbox = Platform.Mailbox;
using Newtonsoft.Json.Linq;
using Accounting;

//http://support.appsflyer.com/hc/en-us/articles/201357643-AppsFlyer-SDK-Unity-Integration-2017
public class AppsFlyerMarketing : IMarketingObject, IAppsFlyerManager
{
	public void Initialize()
	{
		string sandboxSetting = ApplicationSettings.Instance()[AppsFlyerSettings.Prefix + "." + "Sandbox"];
		// A missing setting defaults to sandbox and debug mode. A non-boolean value makes
		// bool.Parse throw.
		bool sandbox = !string.IsNullOrEmpty(sandboxSetting) ? bool.Parse(sandboxSetting) : true;

		AppsFlyer.setIsDebug(sandbox);
		AppsFlyer.setIsSandbox(sandbox);

		string appSDKKey = ApplicationSettings.Instance()[AppsFlyerSettings.Prefix + "." + "SDKKey"];

		string appid = System.String.Format("{0}", "N/A non-mobile build");
		appid = ApplicationSettings.Instance()["proj.PackageName"];
		AppsFlyer.setAppID (appid);

		AppsFlyer.init(appSDKKey);

		// An existing callback object is destroyed first so only one receiver exists for the
		// conversion-data callbacks addressed to it by name.
		var tracker = GameObject.Find("AppsFlyerTrackerCallbacks");
		if (tracker != null)
		{
			Object.DestroyImmediate(tracker);
		}

		tracker = new GameObject("AppsFlyerTrackerCallbacks");
		tracker.AddComponent<AppsFlyerTrackerCallbacks>();
		// HideAndDontSave keeps the object out of the hierarchy and out of saved scenes.
		tracker.hideFlags = HideFlags.HideAndDontSave;
		tracker.DontDestroyOnLoad();
		tracker.SetActive(true);
	}

	public void Register(string a_cid)
	{
		AppsFlyer.setCustomerUserID(a_cid);
		//send login event after setting cid, since the login event can't be sent from the ServerPersistence system
		PostLoginEvent();

		//This call is needed for attribution.
		AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
	}

	//New function to post Purchase Event. Add Purchase Event to Unity.
	public void PostPurchaseEvent(string a_currency, decimal a_cost, long a_quantity = 1, string a_sku = "Undefined", string a_type = "Unknown")
	{
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add("af_currency", a_currency);
		// The revenue is formatted with the invariant culture, so the decimal separator
		// does not depend on the device locale.
		eventValue.Add("af_revenue", a_cost.ToString(System.Globalization.CultureInfo.InvariantCulture));
		eventValue.Add("af_quantity", a_quantity.ToString());
		eventValue.Add("af_content_id", a_sku);
		eventValue.Add("af_content_type", a_type);
		PostRichEvent("af_purchase", eventValue);
	}

	/// <summary>
	/// Always throws; callers must use PostRichEvent with named parameters.
	/// </summary>
	public bool PostEvent(string a_event, params object[] a_params)
	{
		throw new System.NotSupportedException("AppsFlyer requires named tags for parameters, please use PostRichEvent.");
	}

	public void PostRichEvent(string a_eventName, Dictionary<string, string> a_eventValues = null)
	{
		if(a_eventValues == null)
		{
			a_eventValues = new Dictionary<string, string>();
		}

		AppsFlyer.trackRichEvent(a_eventName, a_eventValues);
	}

	private void PostLoginEvent()
	{
		PostRichEvent("af_login");
	}
}
