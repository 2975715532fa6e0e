// Stands in for the Tapjoy ads SDK (TapjoyUnity): it connects locally and takes placement requests, which it
// logs and answers with no content, since there is no ad network here.
using System;
using UnityEngine;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static event Action OnConnectSuccess;
		public static event Action OnConnectFailure;
		public static event Action<string> OnVideoError;
		public static event Action OnVideoStart;
		public static event Action OnVideoComplete;

		private static string sm_userId;

		public static bool IsConnected { get; private set; }

		/// <summary>
		/// Connects at once for any non-empty key, with no network, where the Tapjoy SDK connects
		/// asynchronously.
		/// </summary>
		public static void Connect(string a_sdkKey)
		{
			if (string.IsNullOrEmpty(a_sdkKey))
			{
				Debug.LogWarning("[Tapjoy] Connect failed: no SDK key");
				if (OnConnectFailure != null)
					OnConnectFailure();
				return;
			}

			IsConnected = true;
			Debug.Log("[Tapjoy] Connected");
			if (OnConnectSuccess != null)
				OnConnectSuccess();
		}

		public static void SetUserID(string a_userId)
		{
			sm_userId = a_userId;
			Debug.Log("[Tapjoy] User id set: " + sm_userId);
		}
	}

	public class TJPlacement
	{
		public static event Action<TJPlacement> OnRequestSuccess;
		public static event Action<TJPlacement, string> OnRequestFailure;
		public static event Action<TJPlacement> OnContentReady;
		public static event Action<TJPlacement> OnContentShow;
		public static event Action<TJPlacement> OnContentDismiss;

		private readonly string m_name;

		private TJPlacement(string a_name)
		{
			m_name = a_name;
		}

		public static TJPlacement CreatePlacement(string a_name)
		{
			return new TJPlacement(a_name);
		}

		public string GetName()
		{
			return m_name;
		}

		/// <summary>
		/// Always false, even after a successful request.
		/// </summary>
		public bool IsContentAvailable()
		{
			return false;
		}

		public bool IsContentReady()
		{
			return false;
		}

		// The request is taken and logged; it comes back with no content.
		public void RequestContent()
		{
			if (!Tapjoy.IsConnected)
			{
				if (OnRequestFailure != null)
					OnRequestFailure(this, "Not connected");
				return;
			}

			Debug.Log("[Tapjoy] Placement requested: " + m_name + " (no content available)");
			if (OnRequestSuccess != null)
				OnRequestSuccess(this);
		}

		/// <summary>
		/// Only logs: nothing is shown and OnContentShow and OnContentDismiss never fire, unlike
		/// the SDK.
		/// </summary>
		public void ShowContent()
		{
			Debug.Log("[Tapjoy] No content to show for " + m_name);
		}
	}
}

namespace TapjoyUnity.Internal
{
	public class TapjoySettings : ScriptableObject
	{
		public bool AutoConnectEnabled;
		public bool DebugEnabled;
		public bool Dirty;
	}

	public class TapjoyComponent : MonoBehaviour
	{
		public TapjoySettings settings;
	}

	public class TapjoyUnityInit : MonoBehaviour
	{
	}
}
