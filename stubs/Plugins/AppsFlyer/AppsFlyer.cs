// Stands in for the AppsFlyer attribution SDK: it keeps its settings and logs the events it is given, which
// go nowhere, since there is no attribution service here; no conversion data ever comes back.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
	private static bool sm_debug;
	private static bool sm_sandbox;
	private static string sm_appId;
	private static string sm_devKey;
	private static string sm_customerUserId;

	public static void setIsDebug(bool a_debug)
	{
		sm_debug = a_debug;
	}

	public static void setIsSandbox(bool a_sandbox)
	{
		sm_sandbox = a_sandbox;
	}

	public static void setAppID(string a_appId)
	{
		sm_appId = a_appId;
	}

	public static void init(string a_devKey)
	{
		sm_devKey = a_devKey;
		Debug.Log(string.Format("[AppsFlyer] init app={0} key set={1} sandbox={2} debug={3}", sm_appId, !string.IsNullOrEmpty(sm_devKey), sm_sandbox, sm_debug));
	}

	public static void setCustomerUserID(string a_id)
	{
		sm_customerUserId = a_id;
	}

	public static void loadConversionData(string a_callbackObject)
	{
		Debug.Log("[AppsFlyer] no conversion data for " + a_callbackObject);
	}

	public static void trackRichEvent(string a_eventName, Dictionary<string, string> a_eventValues)
	{
		string values = string.Join(", ", a_eventValues.Select(kv => kv.Key + "=" + kv.Value));
		Debug.Log(string.Format("[AppsFlyer] event {0} user={1} {{{2}}}", a_eventName, sm_customerUserId, values));
	}
}

// Receives the attribution callbacks by its object's name; none come here.
public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
}
