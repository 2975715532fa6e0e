/*
 * Drives the Fyber SDK for three ad formats, each with one cached Ad slot that a RequestAdCallback
 * fills and a show call empties. Connect starts the SDK with manual precaching, and five seconds
 * later WaitForOffers requests an offer wall, a video ad and an interstitial. When an ad finishes,
 * its format is requested again at once; when none is available or the request fails, it is
 * retried after ten seconds. IsAdShowing blocks a second show while one is up. After an offer wall
 * or video ad finishes, rewards are fetched three seconds later and credited through Exchange.
 * Awake creates the callbacks, so it has to run before any request.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Platform;
using Platform.Logging;
using Platform.Analytics;
using Platform.Utility;

using Accounting;

using FyberPlugin;

using Logger = Platform.Logging.Logger;

public class FyberAds : IMarketingObject
{
    protected enum Precaching
    {
        Stopped,
        Running,
        Paused,
    }

    #region Fields

    public const string SUBSYSTEM = "Fyber";
    /// <summary>
    /// Seconds to wait before the first offer requests, before retrying a format that had no ad,
    /// and before asking for rewards.
    /// </summary>
    const float FYBER_OFFER_DELAY = 5.0f;
    const float FYBER_REQUEST_DELAY = 10.0f;
    const float FYBER_REWARD_DELAY = 3f;

    /// <summary>
    /// Null until a request reports an ad; each show call sets it back to null, so a cached ad is
    /// started only once.
    /// </summary>
    private Ad m_interstitialAd;
    private Ad m_offerWall;
    private Ad m_videoAd;

    /// <summary>
    /// One callback per format, so a request error can retry the format it belongs to.
    /// </summary>
    private RequestAdCallback m_requestInterstitialAdCallback;
    private RequestAdCallback m_requestOfferWallCallback;
    private RequestAdCallback m_requestVideoAdCallback;

    public event Action OnAdViewStarted;
    public event Action OnAdViewFinished;

    #endregion

    #region Properties

    public bool InterstitialAdAvailable { get { return m_interstitialAd != null; } }
    /// <summary>
    /// A missing or empty setting counts as enabled; any other value goes through bool.Parse, which
    /// throws unless the text is true or false.
    /// </summary>
    public bool InterstitialAdsEnabled
    {
        get
        {
            string value = ApplicationSettings.Instance()[FyberAdsSettings.Prefix + ".UseInterstitials"];
            return string.IsNullOrEmpty(value) || bool.Parse(value);
        }
    }

    public bool IsAdShowing { get; private set; }
    public bool IsConnected { get; private set; }

    public bool OfferWallAvailable { get { return m_offerWall != null; } }
    public bool OfferWallsEnabled
    {
        get
        {
            string value = ApplicationSettings.Instance()[FyberAdsSettings.Prefix + ".UseOfferWall"];
            return string.IsNullOrEmpty(value) || bool.Parse(value);
        }
    }

    public bool VideoAdAvailable { get { return m_videoAd != null; } }
    public bool VideoAdsEnabled
    {
        get
        {
            string value = ApplicationSettings.Instance()[FyberAdsSettings.Prefix + ".UseVideoAds"];
            return string.IsNullOrEmpty(value) || bool.Parse(value);
        }
    }

    /// <summary>
    /// Changed only in Connect and PrecacheAds, and read by PrecacheAds to pick which CacheManager
    /// call to make.
    /// </summary>
    protected Precaching PrecacheState { get; private set; }

    #endregion

    #region Methods

    public void Awake()
    {
        FyberCallback.AdFinished += OnAdFinished;
        FyberCallback.AdStarted += OnAdStarted;
        FyberCallback.NativeError += OnNativeError;
        FyberCallback.VirtualCurrencyError += OnVirtualCurrencyError;
        FyberCallback.VirtualCurrencySuccess += OnVirtualCurrencySuccess;

        m_requestInterstitialAdCallback = new RequestAdCallback(this, AdFormat.INTERSTITIAL);
        m_requestOfferWallCallback = new RequestAdCallback(this, AdFormat.OFFER_WALL);
        m_requestVideoAdCallback = new RequestAdCallback(this, AdFormat.VIDEO);
    }

    public void OnDisable()
    {
        FyberCallback.AdFinished -= OnAdFinished;
        FyberCallback.AdStarted -= OnAdStarted;
        FyberCallback.NativeError -= OnNativeError;
        FyberCallback.VirtualCurrencyError -= OnVirtualCurrencyError;
        FyberCallback.VirtualCurrencySuccess -= OnVirtualCurrencySuccess;
    }

    public void OnDestroy()
    {
        IsConnected = false;
    }

    /// <summary>
    /// The plugin is paused only when the state changes from running to paused and resumed only on
    /// the opposite change, because was_paused keeps the last value seen.
    /// </summary>
    public void OnApplicationPause(bool a_pause)
    {
        if (a_pause)
        {
            if (!FyberAdColonyFix.was_paused)
            {
                FyberAdColonyFix.AndroidPause();
            }
        }
        else
        {
            if (FyberAdColonyFix.was_paused)
            {
                FyberAdColonyFix.AndroidResume();
            }
        }
        FyberAdColonyFix.was_paused = a_pause;
    }

    public void Initialize()
    {
        FyberAdColonyFix.AndroidInitializePlugin();
    }

    /// <summary>
    /// AppID is empty when the settings for this build's platform failed their check, so an
    /// unconfigured platform never starts the SDK.
    /// </summary>
    public void Connect(string a_userID)
    {
        if (string.IsNullOrEmpty(AppID))
        {
            Logger.LogError(SUBSYSTEM, "Cannot Connect Fyber because AppID is null for this platform");
            return;
        }

        if (string.IsNullOrEmpty(a_userID))
        {
            Logger.LogError(SUBSYSTEM, "Invalid User ID");
            return;
        }

        // UserID is stored before the connected check, so a second Connect with a new id updates
        // segmentation without restarting the SDK.
        UserID = a_userID;
        if (IsConnected)
        {
            Debug.Log("Fyber already connected, skipping");
            UpdateUser();
            return;
        }

        FyberLogger.EnableLogging(true);

        Debug.Log(string.Format("Starting Fyber SDK [AppID={0}]", AppID));
        Settings settings = Fyber.With(AppID)
                                 .WithSecurityToken(SecurityToken)
                                 .WithManualPrecaching()
                                 .Start();
        settings.CloseOfferWallOnRedirect(true);

        // Precaching starts only after a later PrecacheAds(true) call.
        PrecacheState = Precaching.Stopped;

        // The requests happen five seconds later, while IsConnected becomes true at once. Shows
        // fail until the requests return.
        CheckAdAvailability();

        IsConnected = true;

        UpdateUser();
    }

    /// <summary>
    /// The event name and parameters are ignored; any call shows the cached interstitial. The next
    /// one is requested only when this one reports finished.
    /// </summary>
    public bool PostEvent(string a_event, params object[] a_params)
    {
        if (!IsConnected)
        {
            Debug.Log("Cannot PostEvent because Fyber is not connected");
            return false;
        }
        if (IsAdShowing)
        {
            Debug.Log("Cannot PostEvent because Fyber is currently showing an ad");
            return false;
        }
        if (!InterstitialAdAvailable)
        {
            Debug.Log("Cannot PostEvent because no Fyber offers are available");
            return false;
        }

        Debug.Log("Showing Fyber Interstitial");
        m_interstitialAd.Start();
        m_interstitialAd = null;

        return true;
    }

    /// <summary>
    /// Stopped moves to Running through StartPrecaching, Running to Paused through PauseDownloads,
    /// Paused back to Running through ResumeDownloads. A request for the current state does
    /// nothing.
    /// </summary>
    public void PrecacheAds(bool a_enabled)
    {
        if (!IsConnected)
        {
            Debug.Log("Cannot PrecacheAds because Fyber is not connected");
            return;
        }

        Debug.Log(string.Format("Fyber Download Paused: {0}", !a_enabled));
        switch (PrecacheState)
        {
        case Precaching.Paused:
            if (a_enabled)
            {
                PrecacheState = Precaching.Running;
                CacheManager.ResumeDownloads();
            }
            break;

        case Precaching.Running:
            if (!a_enabled)
            {
                PrecacheState = Precaching.Paused;
                CacheManager.PauseDownloads();
            }
            break;

        case Precaching.Stopped:
            if (a_enabled)
            {
                PrecacheState = Precaching.Running;
                CacheManager.StartPrecaching();
            }
            break;
        }
    }

	/// <summary>
	/// Same checks as PostEvent, for the offer wall; its rewards are requested after it finishes.
	/// </summary>
	public bool ShowOfferWall()
	{
        if (!IsConnected)
        {
            Debug.Log("Cannot ShowOfferWall because Fyber is not connected");
            return false;
        }
        if (IsAdShowing)
        {
            Debug.Log("Cannot ShowOfferWall because Fyber is currently showing an ad");
            return false;
        }
        if (!OfferWallAvailable)
        {
            Debug.Log("Cannot ShowOfferWall because no Fyber offers are available");
            return false;
        }

        Debug.Log("Showing Fyber Offer Wall");
        m_offerWall.Start();
        m_offerWall = null;

		return true;
	}

	/// <summary>
	/// Same checks as ShowOfferWall, for the rewarded video slot.
	/// </summary>
	public bool ShowVideoAd()
	{
        if (!IsConnected)
        {
            Debug.Log("Cannot ShowVideoAd because Fyber is not connected");
            return false;
        }
        if (IsAdShowing)
        {
            Debug.Log("Cannot ShowVideoAd because Fyber is currently showing an ad");
            return false;
        }
        if (!VideoAdAvailable)
        {
            Debug.Log("Cannot ShowVideoAd because no Fyber offers are available");
            return false;
        }

        Debug.Log("Showing Fyber Video Ad");
        m_videoAd.Start();
        m_videoAd = null;

		return true;
	}

    public void UpdateUser()
    {
        if (!IsConnected)
        {
            Debug.Log("Cannot UpdateUser because Fyber is not connected");
            return;
        }

        Debug.Log("Updating Fyber User Segmentation");
        User.SetAppVersion(ClientConfig.Instance().Get<string>("AppVersion"));

        // The paid flag is false when no monetization data exists for this id.
        MonetizationData monetizationData = MonetizationData.GetFromCID(UserID);
        User.SetIap((monetizationData != null && monetizationData.PaidUser));

        User.PutCustomValue("CID", UserID);
    }

    /// <summary>
    /// Handlers run before the flag is set, so they still see IsAdShowing false. A second start
    /// while showing fires nothing.
    /// </summary>
    protected void BeginAdView()
    {
        if (!IsAdShowing)
        {
            if (OnAdViewStarted != null)
            {
                OnAdViewStarted();
            }
            IsAdShowing = true;
        }
    }

    protected void CheckAdAvailability()
    {
        Runnable.Run(WaitForOffers(), "FyberWaitForOffers");
    }

    /// <summary>
    /// The flag is cleared before handlers run, so a handler can show the next ad straight away.
    /// </summary>
    protected void EndAdView()
    {
        if (IsAdShowing)
        {
            IsAdShowing = false;
            if (OnAdViewFinished != null)
            {
                OnAdViewFinished();
            }
        }
    }

    /// <summary>
    /// Skipped when an ad is already cached or the format is disabled in settings. The request runs
    /// as a coroutine after the delay.
    /// </summary>
    protected void RequestInterstitialAd(float a_delaySeconds = 0)
    {
        if (InterstitialAdAvailable) return;
        if (!InterstitialAdsEnabled) return;
        Runnable.Run(DelayRequest(a_delaySeconds, delegate
        {
            Logger.LogStatus(SUBSYSTEM, "Requesting interstitial ad");
            InterstitialRequester.Create()
                                 .WithCallback(m_requestInterstitialAdCallback)
                                 .Request();
        }), "FyberDelayRequestInterstitial");
    }

    protected void RequestOfferWall(float a_delaySeconds = 0)
    {
        if (OfferWallAvailable) return;
        if (!OfferWallsEnabled) return;
        Runnable.Run(DelayRequest(a_delaySeconds, delegate
        {
            Logger.LogStatus(SUBSYSTEM, "Requesting offer wall");
            OfferWallRequester.Create()
                              .WithCallback(m_requestOfferWallCallback)
                              .Request();
        }), "FyberDelayRequestOfferWall");
    }

    protected void RequestRewards()
    {
        Runnable.Run(WaitForRewards(), "FyberWaitForRewards");
    }

    protected void RequestVideoAd(float a_delaySeconds = 0)
    {
        if (VideoAdAvailable) return;
        if (!VideoAdsEnabled) return;
        Runnable.Run(DelayRequest(a_delaySeconds, delegate
        {
            Logger.LogStatus(SUBSYSTEM, "Requesting video ad");
            RewardedVideoRequester.Create()
                                  .WithCallback(m_requestVideoAdCallback)
                                  .Request();
        }), "FyberDelayRequestVideo");
    }

    /// <summary>
    /// A delay of zero or less sends the request in the same step without waiting a frame.
    /// </summary>
    private IEnumerator DelayRequest(float a_delaySeconds, System.Action SendRequest)
    {
        if (a_delaySeconds > 0)
        {
            yield return new WaitForSeconds(a_delaySeconds);
        }

        if (SendRequest != null)
        {
            SendRequest();
        }
    }

    /// <summary>
    /// One frame passes between the three requests rather than sending them together.
    /// </summary>
    private IEnumerator WaitForOffers()
    {
        yield return new WaitForSeconds(FYBER_OFFER_DELAY);

        RequestOfferWall(0);
        yield return null;

        RequestVideoAd(0);
        yield return null;

        RequestInterstitialAd(0);
        yield return null;
    }

    private IEnumerator WaitForRewards()
    {
        yield return new WaitForSeconds(FYBER_REWARD_DELAY);

        VirtualCurrencyRequester.Create()
                                .Request();
    }

    /// <summary>
    /// The ad goes into its format's slot, which the matching Available property and show call
    /// read.
    /// </summary>
    private void OnAdAvailable(Ad a_ad)
    {
        switch (a_ad.AdFormat)
        {
        case AdFormat.OFFER_WALL:
            m_offerWall = a_ad;
            Logger.LogStatus(SUBSYSTEM, "Offer Wall is available");
            break;

        case AdFormat.VIDEO:
            m_videoAd = a_ad;
            Logger.LogStatus(SUBSYSTEM, "Video Ad is available");
            break;

        case AdFormat.INTERSTITIAL:
            m_interstitialAd = a_ad;
            Logger.LogStatus(SUBSYSTEM, "Interstitial Ad is available");
            break;
        }
    }

    /// <summary>
    /// Every finish, error or not, ends the view and requests the same format again. Offer wall and
    /// video also trigger a reward fetch. An interstitial logs INTERSTITIALCOMPLETE with success
    /// true only for FINISHED.
    /// </summary>
    private void OnAdFinished(AdResult a_result)
    {
        if (a_result.Status == AdStatus.ERROR)
        {
            Logger.LogError(SUBSYSTEM, string.Format("{0} Error: {1}", a_result.AdFormat, a_result.Message));
        }
        else
        {
            Logger.LogStatus(SUBSYSTEM, string.Format("{0} finished: {1}", a_result.AdFormat, a_result.Message));
        }

        EndAdView();

        switch (a_result.AdFormat)
        {
        case AdFormat.OFFER_WALL:
            RequestOfferWall(0);
            RequestRewards();
            break;

        case AdFormat.VIDEO:
            RequestVideoAd(0);
            RequestRewards();
            break;

        case AdFormat.INTERSTITIAL:
            RequestInterstitialAd(0);
            break;
        }

        if (a_result.AdFormat == AdFormat.INTERSTITIAL)
        {
            bool success = a_result.Status == AdStatus.FINISHED;
            Analytics.Instance().LogEvent("INTERSTITIALCOMPLETE", success, FyberAds.SUBSYSTEM.ToUpper());
        }
    }

    /// <summary>
    /// The slot is cleared first, so the delayed request is not skipped by the already-cached
    /// check.
    /// </summary>
    private void OnAdNotAvailable(AdFormat a_format)
    {
        switch (a_format)
        {
        case AdFormat.OFFER_WALL:
            m_offerWall = null;
            RequestOfferWall(FYBER_REQUEST_DELAY);
            Logger.LogStatus(SUBSYSTEM, "Offer Wall is NOT available");
            break;

        case AdFormat.VIDEO:
            m_videoAd = null;
            RequestVideoAd(FYBER_REQUEST_DELAY);
            Logger.LogStatus(SUBSYSTEM, "Video Ad is NOT available");
            break;

        case AdFormat.INTERSTITIAL:
            m_interstitialAd = null;
            RequestInterstitialAd(FYBER_REQUEST_DELAY);
            Logger.LogStatus(SUBSYSTEM, "Interstitial Ad is NOT available");
            break;
        }

    }

    private void OnAdStarted(Ad a_ad)
    {
        BeginAdView();
    }

    /// <summary>
    /// Ending the view here keeps IsAdShowing from staying true after a native failure, which would
    /// block every later show.
    /// </summary>
    private void OnNativeError(string a_message)
    {
        Logger.LogError(SUBSYSTEM, string.Format("Native Error: {0}", a_message));
        EndAdView();
    }

    private void OnRequestError(RequestError a_error)
    {
        Logger.LogError(SUBSYSTEM, string.Format("Request Failed: {0}", a_error.Description));
    }

    private void OnVirtualCurrencyError(VirtualCurrencyErrorResponse a_error)
    {
        Logger.LogError(SUBSYSTEM, string.Format("{0}: ({1}) {2}", a_error.Type, a_error.Code, a_error.Message));
    }

    /// <summary>
    /// A zero delta means the check found nothing new, so nothing is credited or logged.
    /// </summary>
    private void OnVirtualCurrencySuccess(VirtualCurrencyResponse a_response)
    {
        if (a_response.DeltaOfCoins == 0)
        {
            //we just requested currencies, but we got no change
            return;
        }

        Currency currency = Exchange.GetCurrency(a_response.CurrencyId);
        // An unknown currency id credits nothing, yet the reward is still logged below.
        if (currency != null)
        {
            PurchaseInfo purchase = new PurchaseInfo(Ledger.Reason.Reward);
            currency.Add((decimal)a_response.DeltaOfCoins, purchase);
        }

        Logger.LogStatus(SUBSYSTEM, string.Format("Rewarded: {0} {1}({2}) [TransactionID:{3}]", a_response.DeltaOfCoins, a_response.CurrencyName, a_response.CurrencyId, a_response.LatestTransactionId));
    }

    #endregion

    #region Platform Tokens

    /// <summary>
    /// Empty unless the settings for this build's platform passed their check.
    /// </summary>
    public string AppID
    {
        get { return ApplicationSettings.Instance()[FyberAdsSettings.Prefix + ".AppID"]; }
    }

    public string SecurityToken
    {
        get { return ApplicationSettings.Instance()[FyberAdsSettings.Prefix + ".SecurityToken"]; }
    }

    #endregion

    #region User Data

    /// <summary>
    /// Set only by Connect, and sent to Fyber as the CID custom value and used to look up
    /// monetization data.
    /// </summary>
    public string UserID { get; private set; }

    #endregion

    #region RequestAdCallback

    /// <summary>
    /// Forwards request results to the owning FyberAds. An error counts as not available for this
    /// callback's own format, so that format is retried after ten seconds.
    /// </summary>
    private class RequestAdCallback : RequestCallback, Callback
    {
        private AdFormat m_format;
        private FyberAds m_fyber;

        public RequestAdCallback(FyberAds a_fyber, AdFormat a_format)
        {
            m_fyber = a_fyber;
            m_format = a_format;
        }

        public void OnAdAvailable(Ad a_ad)
        {
            m_fyber.OnAdAvailable(a_ad);
        }

        public void OnAdNotAvailable(AdFormat a_format)
        {
            m_fyber.OnAdNotAvailable(a_format);
        }

        public void OnRequestError(RequestError a_error)
        {
            m_fyber.OnRequestError(a_error);
            m_fyber.OnAdNotAvailable(m_format);
        }
    }

    #endregion

}
