/*
 * Runs the player login flow as a state machine whose states are Keys and whose inputs are Events.
 * LoginAuto, LoginFB and Logoff post events. Each state's entry callback then asks LoginClient to
 * log in or off. LoginClient answers through OnLogin, and OnLoginCompleteCR maps that LoginResult
 * to the next event, so control circles between the machine and the client until a logged-in,
 * banned or quit state is reached. Start must run before any event is posted, because it wires the
 * client and OBMELIO events and builds the machine; OnDestroy unwires them. Fatal notices go to a
 * static delegate when one is set, otherwise to a built-in popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Only one instance may exist: CreateSingleton refuses a second one, and the static notice
/// delegates below are shared by whichever instance is live.
/// </summary>
public class LoginManager : MonoSingleton<LoginManager>, ILoginManager
{
  public delegate void OnReadyHandler();

  public delegate void OnNoConnectionDelegate();

  public delegate void OnConnectionRestoredDelegate();

  /// <summary>
  /// These delegates receive the serialized title and body texts, so a listener can show its own
  /// UI; when a delegate is null, the matching handler falls back to a GenericPopupControl window.
  /// </summary>
  public delegate void OnInvalidTokenDelegate(LocalizationText a_title, LocalizationText a_body);

  public delegate void OnDeviceBannedDelegate(LocalizationText a_title, LocalizationText a_body);

  public delegate void OnClientOutOfDateDelegate(LocalizationText a_title, LocalizationText a_body);

  public delegate void OnDataOutOfDateDelegate(LocalizationText a_title, LocalizationText a_body);

  public delegate void OnInvalidCIDDelegate(LocalizationText a_title, LocalizationText a_body);

  /// <summary>
  /// OnLoginCompleteCR passes OnAcceptGameState as a_action1 and OnRejectGameState as a_action2,
  /// and it waits until one of them runs.
  /// </summary>
  public delegate void OnNewGameStateDelegate(LocalizationText a_title, LocalizationText a_body, Action a_action1, Action a_action2);

  public delegate void ServerConnectionCallback(PingService a_ping, ReachabilityStatus a_status);

  /// <summary>
  /// Payload posted with LOGOFF_ANON and LOGOFF_UNSUB and read back through GetEventData by
  /// OnLoginUnsub and OnLoginAnon; within this class, m_loggingIn, m_newUser and m_auto are only
  /// read by ToString.
  /// </summary>
  public class LoginData
  {
    public bool m_useUnsubscribed;

    public bool m_resetId;

    public bool m_usePreviousIDs;

    public bool m_loggingIn;

    public bool m_newUser;

    public bool m_auto;

    public override string ToString()
    {
      return string.Format("LoginData - UseUnsubscribed[{0}] ResetId[{1}] UsePreviousIDs[{2}] LoggingIn[{3}] NewUser[{4}] Auto[{5}]", m_useUnsubscribed, m_resetId, m_usePreviousIDs, m_loggingIn, m_newUser, m_auto);
    }
  }

  public class SM : StateMachine<Events, Keys>
  {
  }

  /// <summary>
  /// Inputs to the state machine; each state in ConfigureStateMachine maps only some of them to a
  /// next state.
  /// </summary>
  public enum Events
  {
    LOGIN_AUTO,
    LOGIN_FB,
    LOGIN_ANON,
    NO_CONNECTION,
    CONNECTION_RESTORED,
    SUCCESS,
    FAILURE,
    BANNED,
    START_UNSUB,
    LOGOFF_ANON,
    LOGOFF_UNSUB
  }

  public enum Keys
  {
    LOGGED_OUT,
    LOGIN_AUTO,
    LOGIN_FB,
    LOGIN_ANON,
    NO_CONNECTION_FB,
    NO_CONNECTION_ANON,
    NO_CONNECTION_UNSUB,
    LOGGED_IN_FB,
    LOGGED_IN_FB_UNSUB,
    LOGGED_IN_ANON,
    BANNED,
    FB_UNSUB,
    QUIT_APP
  }

  /// <summary>
  /// Coarse status set by the state callbacks: OnLoggedOut, OnStartLogIn and OnLoggedIn.
  /// </summary>
  public enum LoginStatus
  {
    LOGGED_OUT,
    LOGGING_IN,
    LOGGED_IN
  }

  public const string AUTHEN_KEY = "EverClicker";

  public const string SUBSYSTEM = "LOGIN";

  [Tooltip("Text displayed when the player attempts to login on multiple devices with the same account at the same time.")]
  [Header("Error Messages")]
  [SerializeField]
  private LocalizationText m_invalidUserAccountBody;

  [SerializeField]
  [Tooltip("Title displayed when the player attempts to login on multiple devices with the same account at the same time.")]
  private LocalizationText m_invalidUserAccountTitle;

  [SerializeField]
  [Tooltip("Text displayed when the client is out of date.")]
  private LocalizationText m_clientOutOfDateBody;

  [SerializeField]
  [Tooltip("Title displayed when the client is out of date.")]
  private LocalizationText m_clientOutOfDateTitle;

  [SerializeField]
  [Tooltip("Text displayed when the game data is out of date.")]
  private LocalizationText m_dataOutOfDateBody;

  [SerializeField]
  [Tooltip("Title displayed when the game data is out of date.")]
  private LocalizationText m_dataOutOfDateTitle;

  [SerializeField]
  [Tooltip("Text displayed when the device has been banned.")]
  private LocalizationText m_bannedBody;

  [SerializeField]
  [Tooltip("Title displayed when the device has been banned.")]
  private LocalizationText m_bannedTitle;

  [SerializeField]
  [Tooltip("Title displayed when the user has pending data.")]
  private LocalizationText m_pendingTitle;

  [Tooltip("Message displayed when the user has pending data.")]
  [SerializeField]
  private LocalizationText m_pendingBody;

  /// <summary>
  /// Set true just before OnNewGameState is raised and cleared by ChoseGameState; OnLoginCompleteCR
  /// yields every frame while it is true.
  /// </summary>
  private bool m_waitingForPendingData;

  /// <summary>
  /// When one of these static hooks is null, its handler shows the default popup instead.
  /// </summary>
  public static OnNoConnectionDelegate OnNoConnection;

  public static OnConnectionRestoredDelegate OnConnectionRestored;

  public static OnInvalidTokenDelegate OnInvalidToken;

  public static OnDeviceBannedDelegate OnDeviceBanned;

  public static OnClientOutOfDateDelegate OnClientOutOfDate;

  public static OnDataOutOfDateDelegate OnDataOutOfDate;

  public static OnInvalidCIDDelegate OnInvalidCID;

  public static OnNewGameStateDelegate OnNewGameState;

  /// <summary>
  /// Makes Start idempotent, so the event subscriptions and the state table are set up once.
  /// </summary>
  private bool m_started;

  private OnReadyHandler m_onReady;

  private SM m_sm = new SM();

  public LoginStatus Status { get; private set; }

  public bool LoggedIn
  {
    get
    {
      return Status == LoginStatus.LOGGED_IN;
    }
  }

  public string CurrentPID { get; private set; }

  public string CurrentCID
  {
    get
    {
      return LoginIDs.CID;
    }
  }

  public AuthenProvider Provider
  {
    get
    {
      return LoginClient.Instance().GetAuthenProvider();
    }
  }

  public bool InvalidTokenState { get; protected set; }

  public bool ClientOutOfDate { get; protected set; }

  public bool DataOutOfDate { get; protected set; }

  /// <summary>
  /// InvalidTokenState, ClientOutOfDate and DataOutOfDate are only ever set to true in this class,
  /// so once this is true it stays true for the life of the instance.
  /// </summary>
  public bool ClientMustShutDown
  {
    get
    {
      return InvalidTokenState || ClientOutOfDate || DataOutOfDate;
    }
  }

  /// <summary>
  /// True when Start found no stored CID; cleared by the first LR_OK result, so the first-run reset
  /// check in OnLoginCompleteCR can fire at most once.
  /// </summary>
  protected bool FirstLoginAfterInstall { get; private set; }

  /// <summary>
  /// Chooses the fallback for LR_FAIL, LR_CANCELED and the error results: START_UNSUB when true,
  /// LOGIN_ANON when false.
  /// </summary>
  public bool WasUnsubscribed { get; private set; }

  protected override bool DestroyGameObjectOnQuit
  {
    get
    {
      return true;
    }
  }

  /// <summary>
  /// Cleared at the start of each login-complete pass and set together with DataWasReset when the
  /// first-run reset is triggered; DataWasReset is never cleared here.
  /// </summary>
  public static bool NeedToSetCurrencyToDefault { get; private set; }

  public static bool DataWasReset { get; private set; }

  /// <summary>
  /// Raised from OnLoggedIn, which is the entry callback of all three logged-in states, so handlers
  /// can fire again after every re-login.
  /// </summary>
  public event OnReadyHandler OnReady
  {
    add
    {
      m_onReady = (OnReadyHandler)Delegate.Combine(m_onReady, value);
    }
    remove
    {
      m_onReady = (OnReadyHandler)Delegate.Remove(m_onReady, value);
    }
  }

  /// <summary>
  /// Returns null and logs an error if an instance already exists; otherwise it instantiates the
  /// component from the CORE_MANAGERS_TID asset.
  /// </summary>
  private static LoginManager CreateSingleton()
  {
    if (HasInstance)
    {
      Logger.LogError("LOGIN", "Attempt to create LoginManager that already exists");
      return null;
    }
    LoginManager loginManager = AssetFactory.Instance().InstantiateComponent<LoginManager>(CoreGameData.CORE_MANAGERS_TID);
    return loginManager;
  }

  /// <summary>
  /// The state table is built last, after the subscriptions and the client Open call, so LoginAuto,
  /// LoginFB and Logoff must only be called once Start has run.
  /// </summary>
  public void Start()
  {
    if (m_started)
    {
      return;
    }
    m_started = true;
    Logger.LogStatus("LOGIN", "Starting Login Manager");
    OBMELIO.InvalidTokenEvent += OnInvalidTokenFcn;
    OBMELIO.DeviceBannedEvent += OnDeviceBannedFcn;
    OBMELIO.ClientOutOfDateEvent += OnClientOutOfDateFcn;
    OBMELIO.DataOutOfDateEvent += OnDataOutOfDateFcn;
    LoginClient.Instance().OnLogin += OnLoginComplete;
    LoginClient.Instance().Open(false);
    // A null or empty CID means no client ID is stored yet, which is treated as the first launch
    // after install.
    FirstLoginAfterInstall = string.IsNullOrEmpty(LoginIDs.CID);
    ConfigureStateMachine();
  }

  /// <summary>
  /// The machine is stopped before unsubscribing; LoginClient is checked with HasInstance so
  /// Instance() is not called when no client exists.
  /// </summary>
  protected override void OnDestroy()
  {
    m_sm.SetDone();
    if (MonoSingleton<LoginClient>.HasInstance)
    {
      LoginClient.Instance().OnLogin -= OnLoginComplete;
    }
    OBMELIO.InvalidTokenEvent -= OnInvalidTokenFcn;
    OBMELIO.DeviceBannedEvent -= OnDeviceBannedFcn;
    OBMELIO.ClientOutOfDateEvent -= OnClientOutOfDateFcn;
    OBMELIO.DataOutOfDateEvent -= OnDataOutOfDateFcn;
    base.OnDestroy();
  }

  /// <summary>
  /// The stored "Social" preference defaults to the AP_ANON name. Both AP_UNSUBSCRIBED and
  /// AP_FACEBOOK set WasUnsubscribed. Example: with "AP_FACEBOOK" stored, a later LR_FAIL posts
  /// START_UNSUB, moving LOGIN_FB to FB_UNSUB instead of LOGIN_ANON.
  /// </summary>
  public bool LoginAuto()
  {
    string social = PlayerPrefs.GetString("Social", AuthenProvider.AP_ANON.ToString());
    WasUnsubscribed = social == AuthenProvider.AP_UNSUBSCRIBED.ToString() || social == AuthenProvider.AP_FACEBOOK.ToString();
    return m_sm.Post(Events.LOGIN_AUTO, null, true);
  }

  public bool LoginFB()
  {
    WasUnsubscribed = Provider == AuthenProvider.AP_UNSUBSCRIBED;
    return m_sm.Post(Events.LOGIN_FB, null, true);
  }

  /// <summary>
  /// a_data is dereferenced, so it must not be null; its m_useUnsubscribed flag picks LOGOFF_UNSUB
  /// over LOGOFF_ANON, and the whole object travels as the event payload.
  /// </summary>
  public bool Logoff(LoginData a_data)
  {
    WasUnsubscribed = false;
    if (a_data.m_useUnsubscribed)
    {
      return m_sm.Post(Events.LOGOFF_UNSUB, a_data, true);
    }
    return m_sm.Post(Events.LOGOFF_ANON, a_data, true);
  }

  /// <summary>
  /// Does nothing when there is no local player handle; the cutoff comes from the game client's
  /// constants.
  /// </summary>
  public void AuditRecommendedFriends()
  {
    LocalPlayerHandle localPlayerHandle = MonoSingleton<EverUserManager>.Instance.LocalPlayerHandle;
    if (localPlayerHandle != null)
    {
      localPlayerHandle.CullRecommendedFriends(MonoSingleton<GameClient>.Instance.ClientConstants.RecommendedFriendOfflineCutoff);
    }
  }

  public SM StateMachine
  {
    get
    {
      return m_sm;
    }
  }

  /// <summary>
  /// Trace for an auto login with a stored Facebook preference: LOGGED_OUT takes LOGIN_AUTO to the
  /// LOGIN_AUTO state; OnLoginAuto posts LOGIN_FB; OnLoginFB calls LoginClient.Login; an LR_OK
  /// result posts SUCCESS, which enters LOGGED_IN_FB and runs OnLoggedIn.
  /// </summary>
  private void ConfigureStateMachine()
  {
    m_sm.LoggingKey = "LOGIN";
    m_sm.LogStateTiming = true;
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.LOGGED_OUT, OnLoggedOut, null, OnStartLogIn)
    {
      {
        Events.LOGIN_AUTO,
        Keys.LOGIN_AUTO
      },
      {
        Events.LOGIN_FB,
        Keys.LOGIN_FB
      },
      {
        Events.LOGIN_ANON,
        Keys.LOGIN_ANON
      }
    });
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.LOGIN_AUTO, OnLoginAuto, null, null)
    {
      {
        Events.LOGIN_FB,
        Keys.LOGIN_FB
      },
      {
        Events.LOGIN_ANON,
        Keys.LOGIN_ANON
      },
      {
        Events.START_UNSUB,
        Keys.FB_UNSUB
      }
    });
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.LOGIN_FB, OnLoginFB, null, null)
    {
      {
        Events.LOGIN_ANON,
        Keys.LOGIN_ANON
      },
      {
        Events.START_UNSUB,
        Keys.FB_UNSUB
      },
      {
        Events.NO_CONNECTION,
        Keys.NO_CONNECTION_FB
      },
      {
        Events.SUCCESS,
        Keys.LOGGED_IN_FB
      },
      {
        Events.FAILURE,
        Keys.LOGIN_ANON
      },
      {
        Events.BANNED,
        Keys.BANNED
      }
    });
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.FB_UNSUB, OnLoginUnsub, null, null)
    {
      {
        Events.LOGIN_ANON,
        Keys.LOGIN_ANON
      },
      {
        Events.LOGIN_FB,
        Keys.LOGIN_FB
      },
      {
        Events.NO_CONNECTION,
        Keys.NO_CONNECTION_UNSUB
      },
      {
        Events.SUCCESS,
        Keys.LOGGED_IN_FB_UNSUB
      },
      {
        Events.FAILURE,
        Keys.LOGIN_ANON
      },
      {
        Events.BANNED,
        Keys.BANNED
      }
    });
    // Anonymous is the last fallback: a FAILURE here goes to QUIT_APP, whose entry callback is
    // GameClient.Quit.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.LOGIN_ANON, OnLoginAnon, null, null)
    {
      {
        Events.NO_CONNECTION,
        Keys.NO_CONNECTION_ANON
      },
      {
        Events.SUCCESS,
        Keys.LOGGED_IN_ANON
      },
      {
        Events.FAILURE,
        Keys.QUIT_APP
      },
      {
        Events.BANNED,
        Keys.BANNED
      }
    });
    // The three no-connection states share OnNoConnectionFcn, but CONNECTION_RESTORED returns each
    // one to the login state it came from.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.NO_CONNECTION_ANON, OnNoConnectionFcn, null, null)
    {
      {
        Events.CONNECTION_RESTORED,
        Keys.LOGIN_ANON
      }
    });
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.NO_CONNECTION_FB, OnNoConnectionFcn, null, null)
    {
      {
        Events.CONNECTION_RESTORED,
        Keys.LOGIN_FB
      }
    });
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.NO_CONNECTION_UNSUB, OnNoConnectionFcn, null, null)
    {
      {
        Events.CONNECTION_RESTORED,
        Keys.FB_UNSUB
      }
    });
    // BANNED has no callbacks; BANNED and SUCCESS map back to BANNED, and no other event is mapped
    // out of it.
    m_sm.Add(new StateMachine<Events, Keys>.State(Keys.BANNED)
    {
      {
        Events.BANNED,
        Keys.BANNED
      },
      {
        Events.SUCCESS,
        Keys.BANNED
      }
    });
    // Unlike LOGGED_IN_FB_UNSUB and LOGGED_IN_ANON, this state has no LOGIN_FB transition.
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.LOGGED_IN_FB, OnLoggedIn, null, OnStartLogIn)
    {
      {
        Events.LOGOFF_UNSUB,
        Keys.FB_UNSUB
      },
      {
        Events.LOGOFF_ANON,
        Keys.LOGIN_ANON
      },
      {
        Events.BANNED,
        Keys.BANNED
      }
    });
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.LOGGED_IN_FB_UNSUB, OnLoggedIn, null, OnStartLogIn)
    {
      {
        Events.LOGIN_FB,
        Keys.LOGIN_FB
      },
      {
        Events.LOGOFF_UNSUB,
        Keys.FB_UNSUB
      },
      {
        Events.LOGOFF_ANON,
        Keys.LOGIN_ANON
      },
      {
        Events.BANNED,
        Keys.BANNED
      }
    });
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.LOGGED_IN_ANON, OnLoggedIn, null, OnStartLogIn)
    {
      {
        Events.LOGIN_FB,
        Keys.LOGIN_FB
      },
      {
        Events.LOGOFF_UNSUB,
        Keys.FB_UNSUB
      },
      {
        Events.LOGOFF_ANON,
        Keys.LOGIN_ANON
      },
      {
        Events.BANNED,
        Keys.BANNED
      }
    });
    m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.QUIT_APP, GameClient.Quit, null, null));
    // The machine starts in LOGGED_OUT, which runs OnLoggedOut and sets Status to LOGGED_OUT.
    m_sm.SetState(Keys.LOGGED_OUT, null);
  }

  private void OnLoggedOut()
  {
    Status = LoginStatus.LOGGED_OUT;
  }

  private void OnStartLogIn()
  {
    Status = LoginStatus.LOGGING_IN;
  }

  /// <summary>
  /// A missing CID forces an anonymous login whatever the stored preference says; otherwise the
  /// preference string picks the event, and an unrecognized value is logged and also treated as
  /// anonymous.
  /// </summary>
  private void OnLoginAuto()
  {
    if (string.IsNullOrEmpty(LoginIDs.CID))
    {
      m_sm.Post(Events.LOGIN_ANON, null, true);
      return;
    }
    string social = PlayerPrefs.GetString("Social", AuthenProvider.AP_ANON.ToString());
    if (social == AuthenProvider.AP_ANON.ToString())
    {
      m_sm.Post(Events.LOGIN_ANON, null, true);
      return;
    }
    if (social == AuthenProvider.AP_FACEBOOK.ToString())
    {
      m_sm.Post(Events.LOGIN_FB, null, true);
      return;
    }
    if (social == AuthenProvider.AP_UNSUBSCRIBED.ToString())
    {
      m_sm.Post(Events.START_UNSUB, null, true);
      return;
    }
    Logger.LogError("LOGIN", "Unknown provider " + social + ". Defaulting to anonymous.");
    m_sm.Post(Events.LOGIN_ANON, null, true);
  }

  /// <summary>
  /// newUser is true when no CID is stored; the result arrives later through OnLoginComplete.
  /// </summary>
  private void OnLoginFB()
  {
    bool newUser = string.IsNullOrEmpty(LoginIDs.CID);
    Logger.LogStatus("LOGIN", "OnLoginFB() - logging in with a newUser = " + newUser);
    LoginClient.Instance().Login(AuthenProvider.AP_FACEBOOK, false, newUser);
  }

  /// <summary>
  /// When this state is entered through START_UNSUB, no payload is posted, so a default LoginData
  /// is built; m_useUnsubscribed is forced true, so the logoff call always asks for the
  /// unsubscribed mode.
  /// </summary>
  private void OnLoginUnsub()
  {
    LoginData loginData = m_sm.GetEventData() as LoginData;
    if (loginData == null)
    {
      loginData = new LoginData();
    }
    if (!loginData.m_useUnsubscribed)
    {
      loginData.m_useUnsubscribed = true;
    }
    LoginClient.Instance().Logoff(loginData.m_useUnsubscribed, loginData.m_resetId, loginData.m_usePreviousIDs);
  }

  /// <summary>
  /// When the client is not logged in, this logs in anonymously, with m_resetId passed as the last
  /// argument; otherwise it logs off with the payload's three flags.
  /// </summary>
  private void OnLoginAnon()
  {
    LoginData loginData = m_sm.GetEventData() as LoginData;
    if (loginData == null)
    {
      loginData = new LoginData();
    }
    if (!LoginClient.Instance().IsLoggedIn())
    {
      Logger.LogStatus("LOGIN", "OnLoginAnon() - Logging in anonymous with resetId = " + loginData.m_resetId);
      LoginClient.Instance().Login(AuthenProvider.AP_ANON, true, loginData.m_resetId);
    }
    else
    {
      LoginClient.Instance().Logoff(loginData.m_useUnsubscribed, loginData.m_resetId, loginData.m_usePreviousIDs);
    }
  }

  /// <summary>
  /// Subscribes to reachability changes each time a no-connection state is entered;
  /// OnConnectionRestoredFcn is where that subscription is removed.
  /// </summary>
  private void OnNoConnectionFcn()
  {
    Logger.LogStatus("LOGIN", "OnNoConnectionFcn");
    Reachability.StatusChanged += StatusCallback;
    if (OnNoConnection != null)
    {
      Logger.LogStatus("LOGIN", "callback registered - calling");
      OnNoConnection();
    }
    else
    {
      ConnectivityPopup.Show(null);
    }
  }

  /// <summary>
  /// Only full WiFi or full mobile counts as restored; any other status is ignored and the wait
  /// goes on.
  /// </summary>
  private void StatusCallback(ReachabilityStatus a_status)
  {
    ReachabilityStatus reachabilityStatus = a_status;
    if (reachabilityStatus == ReachabilityStatus.WiFi_Full || reachabilityStatus == ReachabilityStatus.Mobile_Full)
    {
      OnConnectionRestoredFcn();
    }
  }

  /// <summary>
  /// Unsubscribing first keeps further status changes from posting CONNECTION_RESTORED again; the
  /// post comes after the UI is updated.
  /// </summary>
  private void OnConnectionRestoredFcn()
  {
    Logger.LogStatus("LOGIN", "OnConnectionRestoredFcn");
    Reachability.StatusChanged -= StatusCallback;
    if (OnConnectionRestored != null)
    {
      Logger.LogStatus("LOGIN", "callback registered calling");
      OnConnectionRestored();
    }
    else
    {
      ConnectivityPopup.Hide();
    }
    m_sm.Post(Events.CONNECTION_RESTORED, null, true);
  }

  /// <summary>
  /// Only the first provider key is used, and First() throws if Providers is empty; the work runs
  /// through Runnable rather than this component's StartCoroutine.
  /// </summary>
  private void OnLoginComplete(LoginDetails a_loginDetails)
  {
    Runnable.Run(OnLoginCompleteCR(a_loginDetails.Providers.Keys.First(), a_loginDetails.Result, a_loginDetails.CID, a_loginDetails.PID, a_loginDetails.PendingData), "OnLoginCompleteCR");
  }

  private IEnumerator OnLoginCompleteCR(AuthenProvider a_provider, LoginResult a_result, string a_cid, string a_pid, bool a_pendingData)
  {
    // Waiting one frame moves the handling out of LoginClient's callback.
    yield return null;
    NeedToSetCurrencyToDefault = false;
    // The pending-data prompt is shown only when a listener is set; without one, the pending data
    // is neither accepted nor rejected here.
    if (a_pendingData && OnNewGameState != null)
    {
      Logger.LogStatus("LOGIN", "Player has pending data...");
      m_waitingForPendingData = true;
      OnNewGameState(m_pendingTitle, m_pendingBody, OnAcceptGameState, OnRejectGameState);
      while (m_waitingForPendingData)
      {
        yield return null;
      }
    }
    // First-run reset, for example: a fresh install logs in anonymously with LR_OK,
    // localUser.FirstLogin is false, and the CID's monetization data says not paid. The client
    // then logs in again with a reset, both static flags are set, and no event is posted, so the
    // machine stays in its login state until the next OnLogin.
    if (FirstLoginAfterInstall && a_result == LoginResult.LR_OK)
    {
      FirstLoginAfterInstall = false;
      if (a_provider == AuthenProvider.AP_ANON)
      {
        // localUser is dereferenced, so Social.localUser must be a KIWrapLocalUser on this path.
        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        if (!localUser.FirstLogin)
        {
          MonetizationData monetizationData = MonetizationData.GetFromCID(a_cid);
          if (monetizationData != null && !monetizationData.PaidUser)
          {
            Logger.LogStatus("LOGIN", "OnLoginComplete() - logging in RESETING DATA due to first run of non paid user");
            LoginClient.Instance().Login(a_provider, true, true);
            NeedToSetCurrencyToDefault = true;
            DataWasReset = true;
            yield break;
          }
        }
      }
    }
    Logger.LogStatus("LOGIN", $"LoginComplete: Result={a_result} AuthProvider={a_provider} CID={a_cid} PID={a_pid}");
    // LR_CONNECTING posts nothing and leaves the state unchanged.
    if (a_result == LoginResult.LR_CONNECTING)
    {
      yield break;
    }
    // Results that are not listed fall to default and are treated as a lost connection. A ban is
    // handled by OnDeviceBannedFcn, which posts BANNED itself, and a disabled or invalid CID posts
    // no event at all.
    switch (a_result)
    {
      case LoginResult.LR_OK:
        CurrentPID = a_pid;
        m_sm.Post(Events.SUCCESS, null, true);
        // The ledger upload is queued only after SUCCESS is posted.
        Runnable.Run(StartUploadLedger(), "StartUploadLedger");
        break;
      case LoginResult.LR_BANNED:
        Logger.LogError("LOGIN", "Login Failed. The user has been " + a_result);
        OnDeviceBannedFcn();
        break;
      case LoginResult.LR_QUARANTINED:
        Logger.LogError("LOGIN", "Login Failed. The user has been " + a_result);
        m_sm.Post(Events.START_UNSUB, null, true);
        yield break;
      case LoginResult.LR_DISABLED_CID:
      case LoginResult.LR_INVALID_CID:
        OnInvalidCIDFcn();
        break;
      default:
        m_sm.Post(Events.NO_CONNECTION, null, true);
        break;
      case LoginResult.LR_INTERNAL_ERROR:
      case LoginResult.LR_UNKNOWN_ERROR:
        m_sm.Post(WasUnsubscribed ? Events.START_UNSUB : Events.LOGIN_ANON, null, true);
        break;
      case LoginResult.LR_FAIL:
        m_sm.Post(WasUnsubscribed ? Events.START_UNSUB : Events.LOGIN_ANON, null, true);
        break;
      case LoginResult.LR_CANCELED:
        m_sm.Post(WasUnsubscribed ? Events.START_UNSUB : Events.LOGIN_ANON, null, true);
        yield break;
      case LoginResult.LR_CLIENT_OUT_OF_DATE:
        OnClientOutOfDateFcn();
        yield break;
      case LoginResult.LR_DATA_OUT_OF_DATE:
        OnDataOutOfDateFcn();
        yield break;
    }
  }

  /// <summary>
  /// After one frame, uploads only if the store manager exists and reports ready; otherwise nothing
  /// is uploaded and no retry is scheduled here.
  /// </summary>
  private IEnumerator StartUploadLedger()
  {
    yield return null;
    if (Singleton<EverStoreManager>.HasInstance && Singleton<EverStoreManager>.Instance().IsReady())
    {
      Accounting.Ledger.UploadLedger();
    }
  }

  /// <summary>
  /// The friend audit needs an initialized GameClient and is skipped otherwise; OnReady still
  /// fires.
  /// </summary>
  private void OnLoggedIn()
  {
    Status = LoginStatus.LOGGED_IN;
    if (GameClient.IsInitialized)
    {
      AuditRecommendedFriends();
    }
    if (m_onReady != null)
    {
      m_onReady();
    }
  }

  /// <summary>
  /// Each of the three latched handlers flips its flag before showing anything, so
  /// MessageBoxForShutDown already sees the new flag when it picks a popup style.
  /// </summary>
  private void OnInvalidTokenFcn()
  {
    // The latch makes repeated invalid-token events from OBMELIO show the prompt only once. The same
    // holds for the two out-of-date handlers.
    if (!InvalidTokenState)
    {
      InvalidTokenState = true;
      if (OnInvalidToken != null)
      {
        OnInvalidToken(m_invalidUserAccountTitle, m_invalidUserAccountBody);
      }
      else
      {
        MessageBoxForShutDown(m_invalidUserAccountTitle, m_invalidUserAccountBody);
      }
    }
  }

  /// <summary>
  /// Not latched: every ban notice shows the message and posts BANNED, which the login states and
  /// BANNED itself map to the BANNED state.
  /// </summary>
  private void OnDeviceBannedFcn()
  {
    Logger.LogError("LOGIN", "Device has been banned. Dispalying notice.");
    if (OnDeviceBanned != null)
    {
      OnDeviceBanned(m_bannedTitle, m_bannedBody);
    }
    else
    {
      MessageBoxForShutDown(m_bannedTitle, m_bannedBody);
    }
    m_sm.Post(Events.BANNED, null, true);
  }

  private void OnClientOutOfDateFcn()
  {
    if (!ClientOutOfDate)
    {
      ClientOutOfDate = true;
      if (OnClientOutOfDate != null)
      {
        OnClientOutOfDate(m_clientOutOfDateTitle, m_clientOutOfDateBody);
      }
      else
      {
        MessageBoxForShutDown(m_clientOutOfDateTitle, m_clientOutOfDateBody);
      }
    }
  }

  private void OnDataOutOfDateFcn()
  {
    if (!DataOutOfDate)
    {
      DataOutOfDate = true;
      if (OnDataOutOfDate != null)
      {
        OnDataOutOfDate(m_dataOutOfDateTitle, m_dataOutOfDateBody);
      }
      else
      {
        MessageBoxForShutDown(m_dataOutOfDateTitle, m_dataOutOfDateBody);
      }
    }
  }

  /// <summary>
  /// Reuses the invalid-account texts, but its default popup logs the client off instead of
  /// shutting the game down.
  /// </summary>
  private void OnInvalidCIDFcn()
  {
    if (OnInvalidCID != null)
    {
      OnInvalidCID(m_invalidUserAccountTitle, m_invalidUserAccountBody);
    }
    else
    {
      MessageBoxForLogoff(m_invalidUserAccountTitle, m_invalidUserAccountBody);
    }
  }

  private void MessageBoxForLogoff(LocalizationText a_title, LocalizationText a_body)
  {
    GenericPopupControl.DisplayWindow(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.OK, LogoffInternal, null, true);
  }

  private void LogoffInternal()
  {
    LoginClient.Instance().Logoff(false, false, false);
  }

  /// <summary>
  /// An invalid token pauses and shows an OK popup at once. Otherwise, a running end-of-game
  /// animation defers the whole call through BypassCallbackForShutdownPause and returns before the
  /// map effects are touched. An outdated client or data gets an OK popup; any other case, such as
  /// a ban, gets CLOSE_HELP with OpenCSR as the help action.
  /// </summary>
  private void MessageBoxForShutDown(LocalizationText a_title, LocalizationText a_body)
  {
    Logger.LogStatus("LOGIN", "MessageBoxForShutDown");
    if (InvalidTokenState)
    {
      Game.instance.ShutdownPause();
      GenericPopupControl.DisplayWindow(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.OK, ProcessShutDownEvent, null, false);
    }
    else
    {
      if (MonoSingleton<EndOfGameManager>.HasInstance && MonoSingleton<EndOfGameManager>.Instance.EndOfGameAnimationRunning)
      {
        MonoSingleton<EndOfGameManager>.Instance.BypassCallbackForShutdownPause(delegate
        {
          MessageBoxForShutDown(a_title, a_body);
        });
        return;
      }
      Game.instance.ShutdownPause();
      if (ClientOutOfDate || DataOutOfDate)
      {
        GenericPopupControl.DisplayWindow(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.OK, ProcessShutDownEvent, null, false);
      }
      else
      {
        GenericPopupControl.DisplayWindow(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.CLOSE_HELP, ProcessShutDownEvent, OpenCSR, false);
      }
    }
    if (HomeworldMapUI.Instance != null)
    {
      HomeworldMapUI.Instance.EnableFX(false);
    }
  }

  /// <summary>
  /// If creating the support ticket reports failure, a connectivity-lost message from the string
  /// table is shown instead.
  /// </summary>
  private void OpenCSR()
  {
    if (!MonoSingleton<KICustomerSupport>.Instance.CreateSupportTicket())
    {
      GenericPopupControl.DisplayWindow(string.Empty, Singleton<StringTable>.Instance().GetString(new STKey("Global", "ConnectivityLost_Description")), GenericPopupControl.ButtonType.OK);
    }
  }

  /// <summary>
  /// For an outdated client, the configured ClientUpdateURL is opened, or the native store page
  /// when that setting is missing or empty; the game then quits in every case.
  /// </summary>
  public void ProcessShutDownEvent()
  {
    Logger.LogStatus("LOGIN", "ProcessShutDownEvent");
    if (ClientOutOfDate)
    {
      string url;
      if (string.IsNullOrEmpty(url = ClientConfig.Instance().Get<string>("ClientUpdateURL", null)))
      {
        NativeStore.Open("com.SelnoDex.Ever", null);
      }
      else
      {
        Application.OpenURL(url);
      }
    }
    GameClient.Quit();
  }

  private void OnAcceptGameState()
  {
    ChoseGameState(true);
  }

  private void OnRejectGameState()
  {
    ChoseGameState(false);
  }

  /// <summary>
  /// The pending-data choice is sent to PersistClient for the current CID before the wait flag is
  /// cleared, which releases OnLoginCompleteCR.
  /// </summary>
  private void ChoseGameState(bool a_accept)
  {
    Logger.LogStatus("LOGIN", "Player chose to " + ((!a_accept) ? "reject" : "accept") + " the pending data");
    if (a_accept)
    {
      PersistClient.Instance().AcceptPendingData(CurrentCID);
    }
    else
    {
      PersistClient.Instance().RejectPendingData(CurrentCID);
    }
    m_waitingForPendingData = false;
  }

  /// <summary>
  /// Runs on this component's coroutine, so the ping wait ends if this object is disabled or
  /// destroyed; the callback may be null.
  /// </summary>
  public void PingServer(ServerConnectionCallback a_callback)
  {
    StartCoroutine(PingServerCR(a_callback));
  }

  private IEnumerator PingServerCR(ServerConnectionCallback OnPing)
  {
    PingService ping = new PingService();
    ping.Ping();
    while (!ping.IsDone)
    {
      yield return null;
    }
    Logger.LogStatus("LOGIN", $"PingServer - Ping[{ping}]");
    if (OnPing != null)
    {
      OnPing(ping, Reachability.CurrentStatus);
    }
  }

  public static bool IsLoggedInToFacebook()
  {
    // True only when the instance exists, Status is LOGGED_IN and LoginClient reports AP_FACEBOOK
    // as the provider.
    return MonoSingleton<LoginManager>.Instance != null && MonoSingleton<LoginManager>.Instance.Status == LoginStatus.LOGGED_IN && MonoSingleton<LoginManager>.Instance.Provider == AuthenProvider.AP_FACEBOOK;
  }
}
