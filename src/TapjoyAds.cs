/*
 * Wraps the Tapjoy SDK for ad placements, the offer wall and server-granted rewards. Initialize
 * builds the hidden SDK host object, Awake subscribes to the SDK's static callbacks, and Connect
 * starts a coroutine that connects once ClientConfig is ready. On success, FinalizeTapjoyConnect
 * fetches an offer id from the tracking server, sets it as the Tapjoy user id, and pre-requests
 * the standard placements. Placements are wrapped in KIAdvertEvent objects cached in m_events by a
 * composed key, and SDK callbacks find their wrapper by placement name. m_currentOffer holds the
 * one offer on screen, and events posted before the connection are queued and replayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TapjoyUnity;
using TapjoyUnity.Internal;
using Platform.Mailbox;
using Platform.Logging;
using Accounting;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Works as both a marketing object and the Tapjoy manager. Its Awake and OnDisable must be called
/// explicitly because the class is not a component.
/// </summary>
public class TapjoyAds : IMarketingObject, ITapjoyManager
{
    /// <summary>
    /// The member names, not their numbers, are sent as "offerStatus" in the completeOffer form, so
    /// renaming a member changes what the server receives.
    /// </summary>
    public enum CompleteStatus
    {
        AD_DISPLAYED = 0,
        OFFER_UNAVAILABLE,
        DO_NOT_REWARD,
    }

    /// <summary>
    /// Sent by name as "offerType" in the completeOffer form.
    /// </summary>
    public enum OfferType
    {
        NONE = 0,

        OFFERWALL,

        AD
    }

    /// <summary>
    /// The offer currently on screen. Open reports whether content was shown, and Close finishes
    /// asynchronously, invoking its callback when done; TapjoyAds clears m_currentOffer from that
    /// callback.
    /// </summary>
    public interface IVisibleOffer
    {
        bool Open();

        void Close(Action a_callback);
    }

    public delegate void OnVideoAdCompleted();
    /// <summary>
    /// Raised on every SDK video-complete callback, whichever placement played.
    /// </summary>
    public event OnVideoAdCompleted VideoAdCompleted;
    /// <summary>
    /// Raised by ShowOfferWall before the wall opens, even if opening then fails, and by
    /// PlacementContentShow.
    /// </summary>
    public event Action OnViewStartEvent;
    /// <summary>
    /// Raised on a matching dismiss, before the asynchronous Close has cleared m_currentOffer.
    /// </summary>
    public event Action OnViewFinishedEvent;
    public delegate void EventSentCallback(string a_eventName, bool a_contentAvailable);
    /// <summary>
    /// Carries the full placement key and whether content was available after the request.
    /// </summary>
    public event EventSentCallback EventSent;
    /// <summary>
    /// These are base placement names; GetEvent extends them with an optional "_param" and
    /// TapJoySuffix.
    /// </summary>
    private static string DIRECT_PLAY_EVENT = "DirectPlayVideo";
    private static string CLIENT_REWARDED_VIDEO_EVENT = "ClientRewarded";
    private static string OFFERWALL_EVENT = "OfferWall";
    public static string AD_COMPLETE_EVENT = "VideoAdCompleted";

    /// <summary>
    /// Set only in HandleTapjoyConnectSuccess and not reset anywhere here. It gates showing,
    /// opening and posting.
    /// </summary>
    private bool m_connected = false;
    private string m_contactId = string.Empty;
    /// <summary>
    /// Doubles on each reconnect, so 5 gives waits of 5, 10, 20 seconds. Zero or less disables
    /// retries.
    /// </summary>
    private float m_retryTimeSecs = 0.0f;
    /// <summary>
    /// Filled by SendStartOffer, then passed to Tapjoy.SetUserID.
    /// </summary>
    private string m_tapjoyUserId = string.Empty;
    /// <summary>
    /// Non-null means an ad or the offer wall is showing, which blocks other opens and posts.
    /// </summary>
    private IVisibleOffer m_currentOffer = null;
    /// <summary>
    /// Parameters for ClientRewarded placements requested after each connect. It survives
    /// reconnects because Reconnect passes null.
    /// </summary>
    private List<string> m_precacheClientRewardedEvents = new List<string>();

    /// <summary>
    /// Holds PostEvent calls made before m_connected became true.
    /// </summary>
    private Queue<QueuedEvent> m_queuedEvents = new Queue<QueuedEvent>();
    /// <summary>
    /// Maps placement key to wrapper. Lookups by placement name only read it, so SDK callbacks for
    /// placements not created here are ignored.
    /// </summary>
    private Dictionary<string,KIAdvertEvent> m_events = new Dictionary<string, KIAdvertEvent>();

    /// <summary>
    /// Read from ClientConfig on every access. It both suffixes placement keys and chooses the DEV
    /// or PROD SDK key.
    /// </summary>
    private static string TapJoySuffix
    {
        get
        {
            return ClientConfig.Instance().Get<string>("TapJoySuffix");
        }
    }

#region unity_functions
    /// <summary>
    /// The object is created inactive so the component and its settings are in place before the SDK
    /// components' Unity startup runs on activation.
    /// </summary>
    public void Initialize()
    {
        var GO = new GameObject("TapjoyUnity");
        GO.SetActive(false);

        // Initialize TapjoyUnity prefab and set the correct SDK key
        var tapjoyComponent = GO.AddComponent<TapjoyComponent>();
        tapjoyComponent.settings = CreateSettings();
        GO.AddComponent<TapjoyUnityInit>();

        GO.DontDestroyOnLoad();
        GO.SetActive(true);

        // Server rewards arrive as the automatic action "tapJoyReward" and are credited by
        // HandleTapjoyReward.
        Client.Instance().AddAutomaticActionHandler("tapJoyReward", HandleTapjoyReward);
    }

    /// <summary>
    /// Auto-connect is off, so the SDK connects only through Connect and InternalConnect.
    /// </summary>
    TapjoySettings CreateSettings()
    {
        TapjoySettings settings = ScriptableObject.CreateInstance<TapjoySettings>();
        settings.AutoConnectEnabled = false;
        settings.DebugEnabled = false;
        settings.Dirty = false;
        return settings;
    }

    /// <summary>
    /// Finds the host object by the name Initialize gave it.
    /// </summary>
    public void OnDestroy()
    {
        var adsGO = GameObject.Find("TapjoyUnity");
        if (adsGO != null)
        {
            UnityEngine.Object.Destroy(adsGO);
        }
    }

    /// <summary>
    /// Must run before Connect, or the connect result is never seen. Running it twice subscribes
    /// each handler twice.
    /// </summary>
    public void Awake()
    {
        Tapjoy.OnConnectSuccess += HandleTapjoyConnectSuccess;
        Tapjoy.OnConnectFailure += HandleTapjoyConnectFailed;
        
        TJPlacement.OnRequestSuccess += PlacementRequestSucceeded;
        TJPlacement.OnRequestFailure += PlacementRequestFailed;
        TJPlacement.OnContentReady += ContentIsReady;
        TJPlacement.OnContentShow += PlacementContentShow;
        TJPlacement.OnContentDismiss += PlacementContentDismiss;
        Tapjoy.OnVideoError += HandleVideoAdFailed;
        Tapjoy.OnVideoStart += HandleVideoAdStarted;
        Tapjoy.OnVideoComplete += HandleVideoAdCompleted;
    }

    /// <summary>
    /// Removes exactly the handlers Awake added.
    /// </summary>
    public void OnDisable()
    {
        Tapjoy.OnConnectSuccess -= HandleTapjoyConnectSuccess;
        Tapjoy.OnConnectFailure -= HandleTapjoyConnectFailed;

        TJPlacement.OnRequestSuccess -= PlacementRequestSucceeded;
        TJPlacement.OnRequestFailure -= PlacementRequestFailed;
        TJPlacement.OnContentReady -= ContentIsReady;
        TJPlacement.OnContentShow -= PlacementContentShow;
        TJPlacement.OnContentDismiss -= PlacementContentDismiss;
        Tapjoy.OnVideoError -= HandleVideoAdFailed;
        Tapjoy.OnVideoStart -= HandleVideoAdStarted;
        Tapjoy.OnVideoComplete -= HandleVideoAdCompleted;
    }
#endregion

    /// <summary>
    /// Any non-empty suffix selects "proj.TapjoyAds.DEV_SDKKey", while a null or empty one selects
    /// "proj.TapjoyAds.PROD_SDKKey", both read from ApplicationSettings.
    /// </summary>
    private string TapJoySDKKey
    {
        get
        {
            string euSuffix = !string.IsNullOrEmpty(TapJoySuffix) ? "DEV" : "PROD";
            string key = string.Format("{0}.{1}_SDKKey", TapjoyAdsSettings.Prefix, euSuffix);
            return ApplicationSettings.Instance()[key];
        }
    }

    /// <summary>
    /// A null precache list keeps the previous list. The contact id must be non-empty, or the
    /// connect success is ignored.
    /// </summary>
    public void Connect(string a_contactId, float a_retrySeconds, List<string> a_precacheClientRewardedEvents)
    {
        m_contactId = a_contactId;
        m_retryTimeSecs = a_retrySeconds;
        if (a_precacheClientRewardedEvents != null)
        {
            m_precacheClientRewardedEvents = a_precacheClientRewardedEvents;
        }

        Runnable.Run(InternalConnect(), "TapjoyAds_Connect");
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so the delay still runs while the game is
    /// paused.
    /// </summary>
    IEnumerator Reconnect()
    {
        yield return new WaitForSecondsRealtime(m_retryTimeSecs);
        m_retryTimeSecs *= 2;
        Connect(m_contactId, m_retryTimeSecs, null);
    }

    /// <summary>
    /// Waits frame by frame for ClientConfig, because the SDK key depends on TapJoySuffix.
    /// </summary>
    IEnumerator InternalConnect()
    {
        while (!ClientConfig.Instance().IsInitialized) { yield return null; }

        if (!Tapjoy.IsConnected)
        {
            Tapjoy.Connect(TapJoySDKKey);
        }
        //Don't reconnect to Tapjoy if we're still connected.
        //This can occur if BatchServer is re-initialized (i.e. in Unity Editor)
        //and we'll get caught in a loop of Tapjoy connection messages
        else
        {
            HandleTapjoyConnectSuccess();
        }
    }

    public bool IsConnected()
    {
        return m_connected;
    }

    /// <summary>
    /// Returns false when disconnected or something is showing. m_currentOffer is set only if the
    /// wall actually opened.
    /// </summary>
    public bool ShowOfferWall()
    { 
        if (!m_connected)
        {
            return false;
        }

        if (!IsAdShowing)
        {
            if (OnViewStartEvent != null)
            {
                OnViewStartEvent();
            }

            KIAdvertOfferWall kiOfferWall = new KIAdvertOfferWall(this);
            bool result = kiOfferWall.Open();
            if (result)
            {
                m_currentOffer = kiOfferWall;
            }

            return result;
        }

        return false;
    }

    public bool IsAdShowing
    {
        get
        {
            return m_currentOffer != null;
        }
    }

#region event_functions
    /// <summary>
    /// Ready means connected, nothing showing, and the placement both has content available and has
    /// it ready.
    /// </summary>
    public bool CanShowVideoAd()
    {
        return CanOpenEvent(TapjoyAds.DIRECT_PLAY_EVENT);
    }

    /// <summary>
    /// With parameter "X" and an empty suffix, the key checked is "ClientRewarded_X".
    /// </summary>
    public bool CanShowClientRewardedVideoAd(string a_eventType)
    {
        return CanOpenEvent(TapjoyAds.CLIENT_REWARDED_VIDEO_EVENT, a_eventType);
    }

    public bool ShowVideoAd()
    {
        return OpenEvent(TapjoyAds.DIRECT_PLAY_EVENT);
    }

    public bool ShowClientRewardedVideoAd(string a_eventType)
    {
        return OpenEvent(TapjoyAds.CLIENT_REWARDED_VIDEO_EVENT, a_eventType);
    }

    /// <summary>
    /// GetEvent creates a wrapper and placement on a miss, so the first query registers a placement
    /// that has not been requested yet, and it reports false until content arrives.
    /// </summary>
    bool CanOpenEvent(string a_eventName, string a_eventType = null)
    {
        if (!m_connected || IsAdShowing)
        {
            return false;
        }

        KIAdvertEvent kiEvent = GetEvent(a_eventName, a_eventType);
        if (kiEvent == null)
        {
            return false;
        }

        TJPlacement placement = kiEvent.GetPlacement();
        return placement != null && placement.IsContentAvailable() && placement.IsContentReady();
    }

    /// <summary>
    /// Content checks happen in KIAdvertEvent.Open. m_currentOffer is set later, by
    /// PlacementContentShow.
    /// </summary>
    bool OpenEvent(string a_eventName, string a_eventType = null)
    {
        if (!m_connected)
        {
            return false;
        }

        if (!IsAdShowing)
        {
            KIAdvertEvent kiEvent = GetEvent(a_eventName, a_eventType);
            if (kiEvent != null)
            {
                return kiEvent.Open();
            }
        }

        return false;
    }

    /// <summary>
    /// Wrappers name their placement with their key, so the SDK placement name finds the same map
    /// entry.
    /// </summary>
    KIAdvertEvent GetEvent(TJPlacement a_placement)
    {
        string placementName = a_placement.GetName();
        return GetMapEvent(placementName);
    }

    /// <summary>
    /// The suffix is appended with no separator: ("ClientRewarded", "Gold") with suffix "S" gives
    /// "ClientRewarded_GoldS", and a null parameter with an empty suffix gives just the name.
    /// </summary>
    KIAdvertEvent GetEvent(string a_eventName, string a_eventParam)
    {
        string eventKey = a_eventName
                        + ((a_eventParam != null) ? "_" + a_eventParam : string.Empty)
                        + TapjoyAds.TapJoySuffix;

        KIAdvertEvent kiEvent = GetMapEvent(eventKey);
        if (kiEvent == null)
        {
            kiEvent = new KIAdvertEvent(eventKey, this);
            m_events[eventKey] = kiEvent;
        }

        return kiEvent;
    }

    KIAdvertEvent GetMapEvent(string a_eventKey)
    {
        KIAdvertEvent kiEvent = null;
        m_events.TryGetValue(a_eventKey, out kiEvent);
        return kiEvent;
    }
#endregion

    /// <summary>
    /// While disconnected, the event is queued and true is returned. Only the first enqueue starts
    /// the drain coroutine, because that coroutine empties the whole queue.
    /// </summary>
    public bool PostEvent(string a_eventName, params object[] a_params)
    {
        if (!m_connected)
        {
            m_queuedEvents.Enqueue(new QueuedEvent(a_eventName, a_params));
            if (m_queuedEvents.Count == 1)
            {
                Runnable.Run(WaitAndRunQueue(), "AdvertsEventQueue");
            }
            return true;
        }
        else if (!IsAdShowing)
        {
            string param = null;

            // Only a primitive or string first parameter joins the key. Anything else, or no
            // parameters, uses the bare event name.
            if (a_params != null && a_params.Length > 0)
            {
                if (a_params[0].GetType().IsPrimitive || a_params[0] is string)
                {
                    param = a_params[0].ToString();
                }
            }

            KIAdvertEvent kiEvent = GetEvent(a_eventName, param);
            if (kiEvent != null)
            {
                // A pending offer is not re-requested, but the call still counts as handled.
                if (!kiEvent.IsOfferPending)
                {
                    kiEvent.Send();
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        // Reached when an ad is showing, so the event is dropped.
        return false;
    }

    /// <summary>
    /// Replays go through PostEvent's connected path, so any event replayed while an ad is showing
    /// is dropped.
    /// </summary>
    IEnumerator WaitAndRunQueue()
    {
        while (!m_connected) { yield return null; }

        while (m_queuedEvents.Count > 0)
        {
            QueuedEvent queuedEvent = m_queuedEvents.Dequeue();
            PostEvent(queuedEvent.EventName, queuedEvent.Params);
        }
    }

    /// <summary>
    /// Posts the contact id to TapjoyAdsURL plus "startOfferV2" and polls the handle each frame. A
    /// zero status gives the server's offerId, while a nonzero status or an unset URL uses
    /// LoginIDs.SupportID.
    /// </summary>
    IEnumerator SendStartOffer()
    {
        string advertTrackingUrl = ClientConfig.Instance().Get<string>("TapjoyAdsURL");
        string offerId = string.Empty;

        if (!string.IsNullOrEmpty(advertTrackingUrl))
        {
            // Plain concatenation, so the configured URL must end with its separator, e.g.
            // ".../ads/" becomes ".../ads/startOfferV2".
            advertTrackingUrl += "startOfferV2";

            WWWForm form = new WWWForm();
            form.AddField("cid", m_contactId);

            var requestHandle = OBMELIO.RequestContentsWithTransaction(advertTrackingUrl, m_contactId, form);

            while (!requestHandle.isDone)
            {
                yield return null;
            }

            if (requestHandle.Status == OBMELIO.Status.Success)
            {
                JObject response = requestHandle.json;
                if (response != null)
                {
                    int status = response.Value<int>("status");
                    if (status == 0)
                    {
                        offerId = response.Value<string>("offerId");
                    }
                    else
                    {
                        string error = response.Value<string>("statusMessage");
                        offerId = LoginIDs.SupportID;
                    }
                }
                else
                {
                    Logger.LogError("TapjoyAds", "Start Offer failed to receive a response");
                }
            }
            else
            {
                Logger.LogError("TapjoyAds", "Start Offer failed to send request: " + requestHandle.Status);
            }
        }
        else
        {
            offerId = LoginIDs.SupportID;
        }

        // On a transport failure or missing JSON, offerId stays empty and that empty id is still
        // stored.
        m_tapjoyUserId = offerId;
    }

    /// <summary>
    /// Reports an offer outcome to "completeOfferV2" with the contact id and the enum names. Only
    /// failures to send or to get a response are logged.
    /// </summary>
    IEnumerator SendCompleteOffer(OfferType a_offerType, CompleteStatus a_status)
    {
        string advertTrackingUrl = ClientConfig.Instance().Get<string>("TapjoyAdsURL");

        if (!string.IsNullOrEmpty(advertTrackingUrl))
        {
            advertTrackingUrl += "completeOfferV2";
            
            WWWForm form = new WWWForm();
            form.AddField("cid", m_contactId);
            form.AddField("offerType", a_offerType.ToString());
            form.AddField("offerStatus", a_status.ToString());

            var requestHandle = OBMELIO.RequestContentsWithTransaction(advertTrackingUrl, m_contactId, form);

            while (!requestHandle.isDone)
            {
                yield return null;
            }

            if (requestHandle.Status == OBMELIO.Status.Success)
            {
                JObject response = requestHandle.json;
                if (response != null)
                {
                    int status = response.Value<int>("status");
                    if (status == 0)
                    {
                        string result = response.Value<string>("result");
                        if (string.Compare(result, "success", true) == 0)
                        {
                        }
                    }
                    else
                    {
                        string error = response.Value<string>("statusMessage");
                    }
                }
                else
                {
                    Logger.LogError("TapjoyAds", "Complete Offer failed to receive a response");
                }
            }
            else
            {
                Logger.LogError("TapjoyAds", "Complete Offer failed to send request: " + requestHandle.Status);
            }
        }
    }

    /// <summary>
    /// Each property of each attached JSON object is read as currency name and amount, e.g.
    /// {"Gold": 50} adds 50 Gold with reason Reward. Unknown currency names are skipped, and the
    /// attachment is always reported handled.
    /// </summary>
    public bool HandleTapjoyReward(Attachment a_attachment)
    {
        List<JObject> jsonObjs = a_attachment.JSON;
        for (int i = 0; i < jsonObjs.Count; ++i)
        {
            foreach (var jobj in jsonObjs[i].Properties())
            {
                string currencyName = jobj.Name;
                decimal currencyAmount = jobj.Value.Convert<JToken, decimal>();
                
                Currency currency = Exchange.GetCurrency(currencyName);
                if (currency != null)
                {
                    PurchaseInfo purchaseInfo = new PurchaseInfo(Ledger.Reason.Reward);
                    currency.Add(currencyAmount, purchaseInfo);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A success arriving before Connect supplied a contact id leaves the manager disconnected.
    /// </summary>
    void HandleTapjoyConnectSuccess()
    {
        if (string.IsNullOrEmpty(m_contactId))
        {
            return;
        }

        m_connected = true;
        Runnable.Run(FinalizeTapjoyConnect(), "FinalizeTapjoyConnect");
    }

    /// <summary>
    /// The start-offer request finishes before SetUserID, so placements are requested after the
    /// user id is set.
    /// </summary>
    IEnumerator FinalizeTapjoyConnect()
    {
        yield return Runnable.Run(SendStartOffer(), "TapjoySendStartOffer");

        Tapjoy.SetUserID(m_tapjoyUserId);

        CacheEvent(DIRECT_PLAY_EVENT, null);
        CacheEvent(OFFERWALL_EVENT, null);
        foreach (var eventName in m_precacheClientRewardedEvents)
        {
            CacheEvent(CLIENT_REWARDED_VIDEO_EVENT, eventName);
        }
    }

    /// <summary>
    /// Retries only when a positive retry time was given to Connect.
    /// </summary>
    void HandleTapjoyConnectFailed()
    {
        if (m_retryTimeSecs > 0.0f)
        {
            Runnable.Run(Reconnect(), "TapjoyAds_Reconnect");
        }
    }

    void HandleVideoAdFailed(string a_error)
    {
    }

    void HandleVideoAdStarted()
    {
    }

    void HandleVideoAdCompleted()
    {
        //If the direct play video was completed then fire the event
        if (VideoAdCompleted != null)
        {
            VideoAdCompleted();
        }
    }

    ///Caches a TapJoy event so that is already available when it's desired to display.
    void CacheEvent(string a_eventName, string a_param)
    {
        KIAdvertEvent kiEvent = GetEvent(a_eventName, a_param);
        if (kiEvent != null && !kiEvent.IsOfferPending)
        {
            kiEvent.Type = OfferType.AD;
            kiEvent.Repeatable = true;
            kiEvent.AutoPresent = false;
            kiEvent.Send();
        }
    }

    /// <summary>
    /// Routes the SDK request result to the wrapper for that placement.
    /// </summary>
    protected void PlacementRequestSucceeded(TJPlacement a_placement)
    {
        KIAdvertEvent kiEvent = GetEvent(a_placement);
        if (kiEvent != null)
        {
            kiEvent.SendSucceeded();
        }
    }

    protected void PlacementRequestFailed(TJPlacement a_placement, string a_error)
    {
        KIAdvertEvent kiEvent = GetEvent(a_placement);
        if (kiEvent != null)
        {
            kiEvent.SendFailed(a_error);
        }
    }

    public void SendEventSucceeded(KIAdvertEvent a_advertEvent)
    {
        if (EventSent != null)
        {
            EventSent(a_advertEvent.GetName(), true);
        }
    }

    /// <summary>
    /// The error text is not forwarded; listeners get only the name and false.
    /// </summary>
    public void SendEventFailed(KIAdvertEvent a_advertEvent, string a_error)
    {
        if (EventSent != null)
        {
            EventSent(a_advertEvent.GetName(), false);
        }
    }

    /// <summary>
    /// Content is shown on arrival only for wrappers with AutoPresent set, which cached placements
    /// never have.
    /// </summary>
    public void ContentIsReady(TJPlacement a_placement)
    {
        KIAdvertEvent kiEvent = GetEvent(a_placement);
        if (kiEvent != null)
        {
            kiEvent.ContentIsReady();
        }
    }

    /// <summary>
    /// Records whichever wrapper the SDK reports shown. A placement not in the map yields null,
    /// leaving no offer tracked.
    /// </summary>
    protected void PlacementContentShow(TJPlacement a_placement)
    {
        m_currentOffer = GetEvent(a_placement);

        if (OnViewStartEvent != null)
        {
            OnViewStartEvent();
        }
    }

    /// <summary>
    /// With the offer wall current, any dismiss closes it. Otherwise only the dismiss of the
    /// current wrapper's placement does.
    /// </summary>
    protected void PlacementContentDismiss(TJPlacement a_placement)
    {
        bool retVal = m_currentOffer is KIAdvertOfferWall;
        if (!retVal)
        {
            KIAdvertEvent kiEvent = GetEvent(a_placement);
            retVal = kiEvent == m_currentOffer;
        }

        if (retVal)
        {
            //We need to only send the complete offer after the close call is returned so that
            //the ads are correctly cached before moving on.
            m_currentOffer.Close(() => { m_currentOffer = null; });

            if (OnViewFinishedEvent != null)
            {
                OnViewFinishedEvent();
            }
        }
    }

    /// <summary>
    /// Keeps a PostEvent call until the connection completes.
    /// </summary>
    private class QueuedEvent
    {
        public string EventName;
        public object[] Params;

        public QueuedEvent(string a_eventName, object[] a_params)
        {
            EventName = a_eventName;
            Params = a_params;
        }
    }

    #region Putting_Logic_Onto_Client

    /// <summary>
    /// One per placement key, owning a TJPlacement named by that key. AutoPresent starts false.
    /// </summary>
    public class KIAdvertEvent : IVisibleOffer
    {
        public OfferType Type { get; set; }
        public bool Repeatable { get; set; }
        public bool AutoPresent { get; set; }
        public bool IsOfferPending { get; private set; }

        TJPlacement m_placement;
        TapjoyAds m_adInterface;
        string m_eventName = string.Empty;
        /// <summary>
        /// Set by Send and cleared when a completion report goes out, so each request is reported
        /// at most once.
        /// </summary>
        bool m_shouldSendComplete = false;
        delegate void AdvertIDCallback();

        public KIAdvertEvent(string eventName, TapjoyAds a_interface)
        {
            m_adInterface = a_interface;
            m_eventName = eventName;
            m_placement = TJPlacement.CreatePlacement(eventName);
            Repeatable = false;
            IsOfferPending = false;
            Type = TapjoyAds.OfferType.AD;
        }

        public TJPlacement GetPlacement()
        {
            return m_placement;
        }

        public string GetName()
        {
            return m_eventName;
        }

        /// <summary>
        /// Arms the completion report, then asks the SDK to load content.
        /// </summary>
        public void Send()
        {
            m_shouldSendComplete = true;
            m_placement.RequestContent();
        }

        /// <summary>
        /// Shows only content that is both available and ready. It never requests content itself.
        /// </summary>
        public bool Open()
        {
            if (m_placement.IsContentAvailable())
            {
                if (m_placement.IsContentReady())
                {
                    m_placement.ShowContent();
                    return true;
                }
            }

            return false;
        }

        public void Close(Action a_closeCallback)
        {
            Runnable.Run(CloseInternal(a_closeCallback), "TapjoyCloseInternal");
        }

        /// <summary>
        /// The completion report is awaited before the callback clears m_currentOffer, and the
        /// re-request comes after that, while nothing is tracked as showing.
        /// </summary>
        IEnumerator CloseInternal(Action a_closeCallback)
        {
            if (m_shouldSendComplete)
            {
                m_shouldSendComplete = false;
                yield return Runnable.Run(m_adInterface.SendCompleteOffer(Type, CompleteStatus.AD_DISPLAYED), "TapjoySendCompleteOfferClose");
            }

            if (a_closeCallback != null)
            {
                a_closeCallback();
            }

            if (Repeatable)
            {
                Send();
            }
        }

        /// <summary>
        /// Also clears the pending flag, so PostEvent and CacheEvent may request the placement
        /// again.
        /// </summary>
        public void CompleteOffer(CompleteStatus a_status)
        {
            if (m_shouldSendComplete)
            {
                m_shouldSendComplete = false;
                Runnable.Run(m_adInterface.SendCompleteOffer(Type, a_status), "TapjoySendCompleteOfferComplete");
            }

            IsOfferPending = false;
        }

        /// <summary>
        /// The failure path sends OFFER_UNAVAILABLE and clears the report flag, so a later Close
        /// sends no AD_DISPLAYED for this request.
        /// </summary>
        public void SendSucceeded()
        {
            //We might think we have it ready for now but it's been
            //canceled from the server.  So we should check again if there
            //is no content available.
            if (!m_placement.IsContentAvailable())
            {
                CompleteOffer(CompleteStatus.OFFER_UNAVAILABLE);
                m_adInterface.SendEventFailed(this, "Content Not Available");
            }
            else
            {
                m_adInterface.SendEventSucceeded(this);
            }
        }

        public void ContentIsReady()
        {
            if (AutoPresent)
            {
                Open();
            }
        }

        /// <summary>
        /// A failed request is reported as unavailable before listeners are told.
        /// </summary>
        public void SendFailed(string a_error)
        {
            CompleteOffer(CompleteStatus.OFFER_UNAVAILABLE);
            m_adInterface.SendEventFailed(this, a_error);
        }
    }

    /// <summary>
    /// A new instance is made for each ShowOfferWall call. It drives the shared OfferWall wrapper
    /// cached at connect.
    /// </summary>
    public class KIAdvertOfferWall : IVisibleOffer
    {
        TapjoyAds m_adInterface;
        TapjoyAds.KIAdvertEvent m_offerWallPlacement = null;
        public KIAdvertOfferWall(TapjoyAds a_interface)
        {
            m_adInterface = a_interface;
        }

        /// <summary>
        /// Works once per instance. The shared wrapper is looked up, or created, on the first call
        /// and opened.
        /// </summary>
        public bool Open()
        {
            if (m_offerWallPlacement == null)
            {
                m_offerWallPlacement = m_adInterface.GetEvent(TapjoyAds.OFFERWALL_EVENT, null);
                return m_offerWallPlacement.Open();
            }

            return false;
        }

        public void Close(Action a_closeCallback)
        {
            Runnable.Run(CloseInternal(a_closeCallback), "TapjoyCloseInternalWall");
        }

        /// <summary>
        /// Always reports OFFERWALL with AD_DISPLAYED and waits for it before invoking the
        /// callback.
        /// </summary>
        IEnumerator CloseInternal(Action a_closeCallback)
        {
            yield return Runnable.Run(m_adInterface.SendCompleteOffer(OfferType.OFFERWALL, CompleteStatus.AD_DISPLAYED), "TapjoySendCompleteOfferCloseWall");
            if (a_closeCallback != null)
            {
                a_closeCallback();
            }
        }
    }

    #endregion
}
