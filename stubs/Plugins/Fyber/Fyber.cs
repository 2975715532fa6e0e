// Stands in for the Fyber ads SDK (FyberPlugin): there is no ad network here, so every ad request answers
// that no ad is available and a currency query answers with an error; settings and user data are kept.
using System;

namespace FyberPlugin
{
	public enum AdFormat
	{
		OFFER_WALL,
		VIDEO,
		INTERSTITIAL
	}

	public enum AdStatus
	{
		FINISHED,
		ERROR
	}

	public class Ad
	{
		internal Ad(AdFormat a_format)
		{
			AdFormat = a_format;
		}

		public AdFormat AdFormat { get; private set; }

		// An ad that cannot be shown finishes at once with an error.
		public void Start()
		{
			FyberCallback.RaiseAdFinished(new AdResult(AdStatus.ERROR, AdFormat, "No ad network available"));
		}
	}

	public class AdResult
	{
		public AdResult(AdStatus a_status, AdFormat a_format, string a_message)
		{
			Status = a_status;
			AdFormat = a_format;
			Message = a_message;
		}

		public AdStatus Status { get; private set; }
		public AdFormat AdFormat { get; private set; }
		public string Message { get; private set; }
	}

	public class RequestError
	{
		public RequestError(string a_description)
		{
			Description = a_description;
		}

		public string Description { get; private set; }
	}

	public class VirtualCurrencyResponse
	{
		public double DeltaOfCoins { get; set; }
		public string CurrencyId { get; set; }
		public string CurrencyName { get; set; }
		public string LatestTransactionId { get; set; }
	}

	public class VirtualCurrencyErrorResponse
	{
		public VirtualCurrencyErrorResponse(string a_type, string a_code, string a_message)
		{
			Type = a_type;
			Code = a_code;
			Message = a_message;
		}

		public string Type { get; private set; }
		public string Code { get; private set; }
		public string Message { get; private set; }
	}

	public interface Callback
	{
		void OnRequestError(RequestError a_error);
	}

	public interface RequestCallback : Callback
	{
		void OnAdAvailable(Ad a_ad);
		void OnAdNotAvailable(AdFormat a_format);
	}

	public static class FyberCallback
	{
		public static event Action<AdResult> AdFinished;
		public static event Action<Ad> AdStarted;
		public static event Action<string> NativeError;
		public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;
		public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;

		internal static void RaiseAdFinished(AdResult a_result)
		{
			if (AdFinished != null)
				AdFinished(a_result);
		}

		internal static void RaiseVirtualCurrencyError(VirtualCurrencyErrorResponse a_error)
		{
			if (VirtualCurrencyError != null)
				VirtualCurrencyError(a_error);
		}
	}

	public static class FyberLogger
	{
		private static bool sm_enabled;

		public static void EnableLogging(bool a_enabled)
		{
			sm_enabled = a_enabled;
		}

		internal static void Log(string a_message)
		{
			if (sm_enabled)
				UnityEngine.Debug.Log("[Fyber] " + a_message);
		}
	}

	public class Fyber
	{
		private string m_appId;
		private bool m_manualPrecaching;

		private Fyber(string a_appId)
		{
			m_appId = a_appId;
		}

		public static Fyber With(string a_appId)
		{
			return new Fyber(a_appId);
		}

		// The token would sign server calls; there is no server here.
		public Fyber WithSecurityToken(string a_token)
		{
			return this;
		}

		public Fyber WithManualPrecaching()
		{
			m_manualPrecaching = true;
			return this;
		}

		/// <summary>
		/// The real Start begins the native SDK session; this stub only logs, and only after
		/// EnableLogging(true).
		/// </summary>
		public Settings Start()
		{
			FyberLogger.Log("Started for app " + m_appId + (m_manualPrecaching ? " with manual precaching" : string.Empty));
			return new Settings();
		}
	}

	public class Settings
	{
		// No offer wall is ever shown, so there is nothing to close.
		public void CloseOfferWallOnRedirect(bool a_close) {}
	}

	// Nothing is ever downloaded: there are no ads to cache.
	public static class CacheManager
	{
		public static void StartPrecaching() { FyberLogger.Log("Precaching started"); }
		public static void PauseDownloads() { FyberLogger.Log("Downloads paused"); }
		public static void ResumeDownloads() { FyberLogger.Log("Downloads resumed"); }
	}

	// User segmentation values are logged; there is no server to send them to.
	public static class User
	{
		public static void SetAppVersion(string a_version) { FyberLogger.Log("User app version: " + a_version); }
		public static void SetIap(bool a_iap) { FyberLogger.Log("User IAP: " + a_iap); }
		public static void PutCustomValue(string a_key, string a_value) { FyberLogger.Log("User " + a_key + ": " + a_value); }
	}

	public class AdRequester
	{
		private readonly AdFormat m_format;
		private RequestCallback m_callback;

		protected AdRequester(AdFormat a_format)
		{
			m_format = a_format;
		}

		public AdRequester WithCallback(RequestCallback a_callback)
		{
			m_callback = a_callback;
			return this;
		}

		/// <summary>
		/// Unlike the real SDK, which asks the ad network and may answer through OnAdAvailable or
		/// OnRequestError, this stub never calls either; it calls only OnAdNotAvailable, and only
		/// if WithCallback set a callback.
		/// </summary>
		public void Request()
		{
			FyberLogger.Log("No " + m_format + " ad available");
			if (m_callback != null)
				m_callback.OnAdNotAvailable(m_format);
		}
	}

	public class InterstitialRequester : AdRequester
	{
		private InterstitialRequester() : base(AdFormat.INTERSTITIAL) {}

		public static InterstitialRequester Create()
		{
			return new InterstitialRequester();
		}
	}

	public class OfferWallRequester : AdRequester
	{
		private OfferWallRequester() : base(AdFormat.OFFER_WALL) {}

		public static OfferWallRequester Create()
		{
			return new OfferWallRequester();
		}
	}

	public class RewardedVideoRequester : AdRequester
	{
		private RewardedVideoRequester() : base(AdFormat.VIDEO) {}

		public static RewardedVideoRequester Create()
		{
			return new RewardedVideoRequester();
		}
	}

	public class VirtualCurrencyRequester
	{
		public static VirtualCurrencyRequester Create()
		{
			return new VirtualCurrencyRequester();
		}

		/// <summary>
		/// The real requester asks the currency server and may raise VirtualCurrencySuccess; this
		/// stub never does and raises VirtualCurrencyError at once, on the calling thread.
		/// </summary>
		public void Request()
		{
			FyberCallback.RaiseVirtualCurrencyError(new VirtualCurrencyErrorResponse("ERROR", "NO_SERVER", "No virtual currency server available"));
		}
	}

	// The Android ad plug-in's pause hooks; there is no Android plug-in here.
	public static class FyberAdColonyFix
	{
		public static bool was_paused;

		public static void AndroidInitializePlugin() {}
		public static void AndroidPause() {}
		public static void AndroidResume() {}
	}
}
