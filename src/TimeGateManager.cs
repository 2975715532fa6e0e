/*
 * Tracks the player's time gates on the client: the gate the player owns, gates they were invited
 * to or joined, gates waiting for reward collection, and keys that let the player create a new
 * gate. LoadFromPersistence restores keys, invited refs and pending rewards from
 * PersistenceManager, builds a TimeGateInstance for each, subscribes to mailbox invite events,
 * asks the server for the player's own gate, and starts a loop that polls each instance's server
 * data. Each instance raises remove, join, collect and session events that this manager handles by
 * updating its ref lists, deleting related invite mail, saving, and raising its own public
 * callbacks. Server calls go through KIServiceClient with an "a_data" payload and finish in
 * response handlers, and a one-shot callback reports create results to the caller.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Platform;
using Platform.Login.AuthV1;
using Platform.Mailbox;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = Platform.Logging.Logger;

public class TimeGateManager : MonoSingleton<TimeGateManager>
{
    /// <summary>
    /// Wrapper that lets a gate reference be stored by the persistence system; like every saved
    /// field in these classes, its one field is tagged PF_SAVE.
    /// </summary>
    [Serializable]
    public class PersistedTimeGateRef
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public ZenvaTor.TimeGateRef m_timeGateRef;
    }

    /// <summary>
    /// A key earned from a boss in a world; CreateTimeGateEvent sends its world ID and mini-boss
    /// flag as the new gate's location, while the gate template itself is picked at random.
    /// </summary>
    [Serializable]
    public class PersistedTimeGateKey
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public int m_worldTID;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool m_miniBoss;
    }

    /// <summary>
    /// Holds the full client data of a gate whose reward mail arrived, so the reward state can be
    /// rebuilt after a restart and applied again on each poll cycle.
    /// </summary>
    [Serializable]
    public class PersistedTimeGateRewards
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public ZenvaTor.TimeGateDataClient m_timeGate;
    }

    /// <summary>
    /// The single object read with PersistenceManager.GetObject and written with SaveObject; its
    /// three lists mirror the manager's invited refs, keys and pending rewards.
    /// </summary>
    [Serializable]
    class PersistedData
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<PersistedTimeGateRef> m_invitedTimeGateRefs = new List<PersistedTimeGateRef>();

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<PersistedTimeGateKey> m_timeGateKeys = new List<PersistedTimeGateKey>();

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<PersistedTimeGateRewards>
            m_timeGateRewards = new List<PersistedTimeGateRewards>();
    }

    /// <summary>
    /// Tutorial ID checked in IsAtMaxActiveTimeGates; while that tutorial runs, the active-gate cap
    /// is ignored so the first key can be used.
    /// </summary>
    private const int FIRST_KEY_TUTORIAL_ID = 76;
    /// <summary>
    /// Hard cap on tracked instances, separate from the configurable active cap:
    /// LoadFromPersistence trims down to it and HandleTimeGateMailInvite refuses invites once it is
    /// reached.
    /// </summary>
    private const int MAX_TIMEGATES = 24;

    /// <summary>
    /// Logging subsystem name passed to every Logger call in this class.
    /// </summary>
    public const string SUBSYSTEM = "TimeGateManager";

    /// <summary>
    /// Template ID that CreateSingleton passes to AssetFactory to instantiate this component.
    /// </summary>
    private const int TGM_TID = 1296421021;

    /// <summary>
    /// The Progression being used to determine what Time Gates to create and when
    /// </summary>
    public TimeGateProgression TimeGateProgression
    {
        get
        {
            // Fetched from AssetCacher on first access and cached in m_progressionAsset; later
            // reads reuse it, and if the cacher returns null the lookup is tried again on the next
            // read.
            if (m_progressionAsset == null)
            {
                m_progressionAsset = MonoSingleton<AssetCacher>.Instance.CacheAsset<TimeGateProgression>(m_progressionTID);
            }

            return m_progressionAsset;
        }
    }

    /// <summary>
    /// Template ID of the progression asset, resolved lazily by the TimeGateProgression getter.
    /// </summary>
    [SerializeField]
    [TemplateIDField(
        typeof(TimeGateProgression),
        "TimeGateProgression Asset",
        "TimeGateProgression Asset")]
    private int m_progressionTID;

    /// <summary>
    /// How often we update our TimeGate Instances
    /// </summary>
    [SerializeField]
    [Tooltip("How often we update our TimeGate Instances")]
    private float m_pollingWaitTime = 300.0f;

    /// <summary>
    /// Cap on how many TimeGates we allow to be active at once
    /// </summary>
    [SerializeField]
    [Tooltip("Cap on how many TimeGates we allow to be active at once")]
    private int m_totalActiveTimeGatesAllowed;

    /// <summary>
    /// Of the key drop settings, only m_keyDropChance is applied inside this class, in
    /// RollTimeGateKeyDrop; the force stage and minimum level are exposed through ForceKeyDropStage
    /// and KeyDropDontAllowBeforeLevel for callers to apply.
    /// </summary>
    [Header("Time Gate Key")]

    /// <summary>
    /// Chance that the Boss will drop the needed TimeGate Key
    /// </summary>
    [SerializeField]
    [Tooltip("Chance that the Boss will drop the needed TimeGate Key")]
    private float m_keyDropChance;

    /// <summary>
    /// Stage to force drop a TimeGate Key if one can be dropped
    /// </summary>
    [SerializeField]
    [Tooltip("Stage to force drop a TimeGate Key if one can be dropped")]
    private int m_keyDropForceStage;

    /// <summary>
    /// Stage to not allow TimeGate Keys to be instanced before.
    /// </summary>
    [SerializeField]
    [Tooltip("Stage to not allow TimeGate Keys to be instanced before.")]
    private int m_keyDropDontAllowBeforeLevel = 15;

    /// <summary>
    /// RollEnemyGemDrop compares m_enemyGemDropChance with a roll between 0 and 1, so the chance is
    /// a fraction, not a percentage.
    /// </summary>
    [Header("Time Gate Enemy")]

    /// <summary>
    /// Chance that a Time Gate enemy will drop gems on being killed
    /// </summary>
    [SerializeField]
    [Tooltip("Chance that a Time Gate enemy will drop gems on being killed")]
    private float m_enemyGemDropChance;
    /// <summary>
    /// Returned unchanged by GetEnemyGemDropAmount; the roll and the amount are separate calls, so
    /// callers decide whether to ask for the amount.
    /// </summary>
    [Tooltip("Amount of Gems to drop if Time Gate enemy rolls to drop gems")]
    [SerializeField]
    private int m_enemyGemDropAmount;

    /// <summary>
    /// Minimum scale that enemies can be set in Time Gates
    /// </summary>
    [SerializeField]
    [Tooltip("Minimum scale that enemies can be set in Time Gates")]
    private float m_minimumEnemyScale = 0.2f;

    /// <summary>
    /// Every localized text from here on is only stored and exposed through a matching read-only
    /// property; no method in this class shows any of them, so callers pick the text that fits the
    /// status they received.
    /// </summary>
    [Header("Messages")]

    /// <summary>
    /// Message to display when a Time Gate is collected yet no awards given
    /// </summary>
    [Tooltip("Message to display when a Time Gate is collected yet no awards given")]
    [SerializeField]
    private LocalizationText m_collectNoAwardsText;

    [Header("Messages - Create TimeGate")]

    /// <summary>
    /// Create TimeGate failed due to default/unknown reason
    /// </summary>
    [Tooltip("Create TimeGate failed due to default/unknown reason")]
    [SerializeField]
    private LocalizationText m_createFailedDefaultText;
    /// <summary>
    /// Create TimeGate failed because user already has an owned Time Gate
    /// </summary>
    [SerializeField]
    [Tooltip("Create TimeGate failed because user already has an owned Time Gate")]
    private LocalizationText m_createFailedHasOwnedText;
    /// <summary>
    /// Create TimeGate failed because at maximum active
    /// </summary>
    [Tooltip("Create TimeGate failed because at maximum active")]
    [SerializeField]
    private LocalizationText m_createFailedMaxActiveText;
    /// <summary>
    /// Create TimeGate failed due to inability to communicate with server
    /// </summary>
    [Tooltip("Create TimeGate failed due to inability to communicate with server")]
    [SerializeField]
    private LocalizationText m_createFailedCantSendToServer;
    /// <summary>
    /// Create TimeGate failed due to server not being able to add owner
    /// </summary>
    [SerializeField]
    [Tooltip("Create TimeGate failed due to server not being able to add owner")]
    private LocalizationText m_createFailedCouldNotAddOwner;
    /// <summary>
    /// Create TimeGate failed due to server not being able to save TimeGate due to id being null
    /// </summary>
    [Tooltip("Create TimeGate failed due to server not being able to save TimeGate due to id being null")]
    [SerializeField]
    private LocalizationText m_createFailedCouldNotSaveIdNull;
    /// <summary>
    /// Create TimeGate failed due to server not being able to save TimeGate due to response being null
    /// </summary>
    [Tooltip("Create TimeGate failed due to server not being able to save TimeGate due to response being null")]
    [SerializeField]
    private LocalizationText m_createFailedCouldNotSaveResponseNull;
    /// <summary>
    /// Create TimeGate failed due to server not being able to save TimeGate due to status invalid
    /// </summary>
    [SerializeField]
    [Tooltip("Create TimeGate failed due to server not being able to save TimeGate due to status invalid")]
    private LocalizationText m_createFailedCouldNotSaveStatusInvalid;
    /// <summary>
    /// Create TimeGate failed due to server returning no response data
    /// </summary>
    [Tooltip("Create TimeGate failed due to server returning no response data")]
    [SerializeField]
    private LocalizationText m_createFailedNoResponseData;
    /// <summary>
    /// Create TimeGate failed due to server returning response data that is empty
    /// </summary>
    [Tooltip("Create TimeGate failed due to server returning response data that is empty")]
    [SerializeField]
    private LocalizationText m_createFailedResponseDataEmpty;
    /// <summary>
    /// Create TimeGate failed during the TimeGate tutorial
    /// </summary>
    [SerializeField]
    [Tooltip("Create TimeGate failed during the TimeGate tutorial")]
    private LocalizationText m_createFailedDuringTutorial;

    [Header("Messages - Get TimeGate")]

    /// <summary>
    /// Get TimeGate failed due to default/unknown reason
    /// </summary>
    [Tooltip("Get TimeGate failed due to default/unknown reason")]
    [SerializeField]
    private LocalizationText m_getFailedDefaultText;
    /// <summary>
    /// Get TimeGate failed to send to server
    /// </summary>
    [SerializeField]
    [Tooltip("Get TimeGate failed to send to server")]
    private LocalizationText m_getTimeGateSendFailed;
    /// <summary>
    /// These get texts carry no tooltip and are reached only through their matching Get properties.
    /// </summary>
    [SerializeField]
    private LocalizationText m_getTimeGateLoadFailed;
    [SerializeField]
    private LocalizationText m_getTimeGateNoDataToLoad;
    [SerializeField]
    private LocalizationText m_getTimeGateCouldNotCompleteTimegate;
    [SerializeField]
    private LocalizationText m_getTimeGateSaveErrorIdNull;
    [SerializeField]
    private LocalizationText m_getTimeGateSaveErrorResponseNull;
    [SerializeField]
    private LocalizationText m_getTimeGateSaveErrorStatusInvalid;
    [SerializeField]
    private LocalizationText m_getTimeGateSaveFailed;
    [SerializeField]
    private LocalizationText m_getTimeGateServerResponseNull;
    [SerializeField]
    private LocalizationText m_getTimeGateResponseDataNull;
    /// <summary>
    /// Get TimeGate failed due to TimeGate no longer existing
    /// </summary>
    [Tooltip("Get TimeGate failed due to TimeGate no longer existing")]
    [SerializeField]
    private LocalizationText m_getFailedInvalidText;

    [Header("Messages - Join TimeGate")]

    /// <summary>
    /// Join TimeGate failed due to default/unknown reason
    /// </summary>
    [Tooltip("Join TimeGate failed due to default/unknown reason")]
    [SerializeField]
    private LocalizationText m_joinFailedDefaultText;
    /// <summary>
    /// Join TimeGate failed due to TimeGate no longer existing
    /// </summary>
    [Tooltip("Join TimeGate failed due to TimeGate no longer existing")]
    [SerializeField]
    private LocalizationText m_joinFailedInvalidText;
    /// <summary>
    /// Join TimeGate failed due to TimeGate is already complete
    /// </summary>
    [SerializeField]
    [Tooltip("Join TimeGate failed due to TimeGate is already complete")]
    private LocalizationText m_joinFailedCompleteText;
    /// <summary>
    /// Join TimeGate failed due to TimeGate being full
    /// </summary>
    [Tooltip("Join TimeGate failed due to TimeGate being full")]
    [SerializeField]
    private LocalizationText m_joinFailedFullText;
    /// <summary>
    /// Join TimeGate failed because at maximum active
    /// </summary>
    [SerializeField]
    [Tooltip("Join TimeGate failed because at maximum active")]
    private LocalizationText m_joinFailedMaxActiveText;

    [Header("Messages - Start Session")]

    /// <summary>
    /// Start Session failed because at maximum active
    /// </summary>
    [Tooltip("Start Session failed because at maximum active")]
    [SerializeField]
    private LocalizationText m_startSessionFailedDefaultText;
    /// <summary>
    /// Start Session failed due to TimeGate is complete
    /// </summary>
    [SerializeField]
    [Tooltip("Start Session failed due to TimeGate is complete")]
    private LocalizationText m_startSessionFailedCompleteText;
    /// <summary>
    /// Start Session failed due to the Cooldown of the user
    /// </summary>
    [Tooltip("Start Session failed due to the Cooldown of the user")]
    [SerializeField]
    private LocalizationText m_startSessionFailedCooldownText;
    /// <summary>
    /// Start Session failed due to server returning invalid timegate
    /// </summary>
    [SerializeField]
    [Tooltip("Start Session failed due to server returning invalid timegate")]
    private LocalizationText m_startSessionFailedInvalidTimeGate;
    /// <summary>
    /// Start Session failed due to server returning not a participant
    /// </summary>
    [Tooltip("Start Session failed due to server returning not a participant")]
    [SerializeField]
    private LocalizationText m_startSessionFailedNotParticipant;
    /// <summary>
    /// Start Session failed due to server returning no server data
    /// </summary>
    [SerializeField]
    [Tooltip("Start Session failed due to server returning no server data")]
    private LocalizationText m_startSessionFailedNoServerData;
    /// <summary>
    /// Start Session failed due to server returning save error id null
    /// </summary>
    [Tooltip("Start Session failed due to server returning save error id null")]
    [SerializeField]
    private LocalizationText m_startSessionFailedSaveIdNull;
    /// <summary>
    /// Start Session failed due to server returning save response null
    /// </summary>
    [Tooltip("Start Session failed due to server returning save response null")]
    [SerializeField]
    private LocalizationText m_startSessionFailedSaveResponseNull;
    /// <summary>
    /// Start Session failed due to server returning save status invalid
    /// </summary>
    [Tooltip("Start Session failed due to server returning save status invalid")]
    [SerializeField]
    private LocalizationText m_startSessionFailedSaveStatusInvalid;
    /// <summary>
    /// Start Session failed due to server response being null
    /// </summary>
    [SerializeField]
    [Tooltip("Start Session failed due to server response being null")]
    private LocalizationText m_startSessionFailedServerResponseNull;
    /// <summary>
    /// Start Session failed due to data in the server response being null
    /// </summary>
    [Tooltip("Start Session failed due to data in the server response being null")]
    [SerializeField]
    private LocalizationText m_startSessionFailedServerResponseDataNull;
    /// <summary>
    /// Start Session failed due to not being able to communicate to the server
    /// </summary>
    [Tooltip("Start Session failed due to not being able to communicate to the server")]
    [SerializeField]
    private LocalizationText m_startSessionFailedUnableToSendDataToServer;
    /// <summary>
    /// Start Session failed due to not being able to communicate to the server
    /// </summary>
    [Tooltip("Start Session failed due to not being able to communicate to the server")]
    [SerializeField]
    private LocalizationText m_unableToCollectRewards_Retry;

    /// <summary>
    /// Generic error
    /// </summary>
    [Tooltip("Generic error")]
    [SerializeField]
    private LocalizationText m_genericError;

    /// <summary>
    /// Exposed as DeleteTimegateMessage; no method in this class reads it.
    /// </summary>
    [SerializeField]
    private LocalizationText m_deleteTimegateMessage;

    [Header("Messages - Send Session")]

    /// <summary>
    /// Message to display when we failed to send a Session but can retry
    /// </summary>
    [SerializeField]
    [Tooltip("Message to display when we failed to send a Session but can retry")]
    private LocalizationText m_sendSessionFailedRetryText;
    /// <summary>
    /// Message to display when we failed to send a Session and cannot retry
    /// </summary>
    [SerializeField]
    [Tooltip("Message to display when we failed to send a Session and cannot retry")]
    private LocalizationText m_sendSessionFailedInvalidText;
    /// <summary>
    /// Message to display when we failed to send a Session because the TimeGate is complete
    /// </summary>
    [Tooltip("Message to display when we failed to send a Session because the TimeGate is complete")]
    [SerializeField]
    private LocalizationText m_sendSessionFailedCompleteText;

    [Header("Messages - Invite")]

    /// <summary>
    /// Invite TimeGate successfully sent
    /// </summary>
    [Tooltip("Invite TimeGate successfully sent")]
    [SerializeField]
    private LocalizationText m_inviteSentText;
    /// <summary>
    /// Invite TimeGate failed due to default/unknown reason
    /// </summary>
    [SerializeField]
    [Tooltip("Invite TimeGate failed due to default/unknown reason")]
    private LocalizationText m_inviteFailedDefaultText;
    /// <summary>
    /// Invite TimeGate failed due to TimeGate no longer existing
    /// </summary>
    [Tooltip("Invite TimeGate failed due to TimeGate no longer existing")]
    [SerializeField]
    private LocalizationText m_inviteFailedInvalidText;
    /// <summary>
    /// Invite TimeGate failed due to TimeGate is already complete
    /// </summary>
    [SerializeField]
    [Tooltip("Invite TimeGate failed due to TimeGate is already complete")]
    private LocalizationText m_inviteFailedCompleteText;
    /// <summary>
    /// Invite TimeGate failed due to TimeGate being full
    /// </summary>
    [SerializeField]
    [Tooltip("Invite TimeGate failed due to TimeGate being full")]
    private LocalizationText m_inviteFailedFullText;
    /// <summary>
    /// Invite TimeGate failed due to all requested users already are invited
    /// </summary>
    [Tooltip("Invite TimeGate failed due to all requested users already are invited")]
    [SerializeField]
    private LocalizationText m_inviteFailedAlreadyInvitedText;

    /// <summary>
    /// TimeGate Ref of the local user's created TimeGate
    /// </summary>
    private ZenvaTor.TimeGateRef m_myTimeGateRef;

    /// <summary>
    /// The list of TimeGates the user has been invited to
    /// </summary>
    private List<PersistedTimeGateRef> m_invitedTimeGateRefs = new List<PersistedTimeGateRef>();

    /// <summary>
    /// The list of TimeGate Keys the user has collected that can be used to create a TimeGate
    /// </summary>
    private List<PersistedTimeGateKey> m_timeGateKeys = new List<PersistedTimeGateKey>();

    /// <summary>
    /// All TimeGates the user can currently view
    /// </summary>
    private List<TimeGateInstance> m_allTimeGateInstances = new List<TimeGateInstance>();

    /// <summary>
    /// Gates with pending rewards; kept in step with persistence because
    /// AddTimeGateRewardPersistData and RemoveTimeGateRewardPersistData save on every change they
    /// make.
    /// </summary>
    private List<PersistedTimeGateRewards> m_timeGateRewards = new List<PersistedTimeGateRewards>();

    /// <summary>
    /// The callback for when we try to create a TimeGate.
    /// </summary>
    private Action<ZenvaTor.CreateTimeGateResponse.Status> m_createTimeGateCallback;
    /// <summary>
    /// Key passed to the last CreateTimeGateEvent; HandleCreateTimeGateResponse removes it from
    /// m_timeGateKeys only when the server reports success, so a failed create leaves the key
    /// usable.
    /// </summary>
    private PersistedTimeGateKey m_keyUsedInCreate;

    /// <summary>
    /// A callback for when TimeGate keys are collected
    /// </summary>
    public Action<PersistedTimeGateKey> OnTimeGateKeyCollected;
    /// <summary>
    /// A callback for when TimeGates are created by the user
    /// </summary>
    public Action<TimeGateInstance> OnTimeGateCreate;
    /// <summary>
    /// A callback for when TimeGates are joined
    /// </summary>
    public Action<TimeGateInstance> OnTimeGateJoined;
    /// <summary>
    /// A callback for when TimeGates are session
    /// </summary>
    public Action<TimeGateInstance> OnTimeGateSession;
    /// <summary>
    /// A callback for when TimeGates are completed
    /// </summary>
    public Action<TimeGateInstance> OnTimeGateCompleted;
    /// <summary>
    /// A callback for when TimeGates are removed from the user
    /// </summary>
    public Action<TimeGateInstance> OnTimeGateRemoved;
    /// <summary>
    /// A callback for when TimeGates are added to the user
    /// </summary>
    public Action<TimeGateInstance> OnTimeGateAdded;
    /// <summary>
    /// A callback for when TimeGates invites are updated
    /// </summary>
    public Action<TimeGateInstance> OnTimeGateInvitesUpdated;
    /// <summary>
    /// A callback for when TimeGates rewards are updated
    /// </summary>
    public Action<TimeGateInstance> OnTimeGateRewardsUpdated;

    /// <summary>
    /// Handle of the running own-gate refresh; while it is non-null, UpdateMyTimeGateFromServer
    /// will not start another.
    /// </summary>
    private UnityEngine.Coroutine m_updateMyTimeGateCR;

    /// <summary>
    /// Cache behind the TimeGateProgression property.
    /// </summary>
    private TimeGateProgression m_progressionAsset;

    /// <summary>
    /// False before the first LoadFromPersistence and while it runs; TimeGateRewardMailReceived
    /// refuses reward mail until it is true.
    /// </summary>
    private bool m_persistenceLoaded;

    public LocalizationText CollectNoAwardsText { get { return m_collectNoAwardsText; } }
    
    public LocalizationText CreateFailedDefaultText { get { return m_createFailedDefaultText; } }
    public LocalizationText CreateFailedHasOwnedText { get { return m_createFailedHasOwnedText; } }
    public LocalizationText CreateFailedMaxActiveText { get { return m_createFailedMaxActiveText; } }
    public LocalizationText CreateFailedCantSendToServer { get { return m_createFailedCantSendToServer; } }
    public LocalizationText CreateFailedCouldNotAddOwner { get { return m_createFailedCouldNotAddOwner; } }
    public LocalizationText CreateFailedCouldNotSaveIdNull { get { return m_createFailedCouldNotSaveIdNull; } }
    public LocalizationText CreateFailedCouldNotSaveResponseNull { get { return m_createFailedCouldNotSaveResponseNull; } }
    public LocalizationText CreateFailedCouldNotSaveStatusInvalid { get { return m_createFailedCouldNotSaveStatusInvalid; } }
    public LocalizationText CreateFailedNoResponseData { get { return m_createFailedNoResponseData; } }
    public LocalizationText CreateFailedResponseDataEmpty { get { return m_createFailedResponseDataEmpty; } }
    public LocalizationText CreateFailedDuringTutorial { get { return m_createFailedDuringTutorial; } }

    public LocalizationText GetFailedDefaultText { get { return m_getFailedDefaultText; } }
    public LocalizationText GetTimeGateSendFailed { get { return m_getTimeGateSendFailed; } }
    public LocalizationText GetTimeGateLoadFailed { get { return m_getTimeGateLoadFailed; } }
    public LocalizationText GetTimeGateNoDataToLoad { get { return m_getTimeGateNoDataToLoad; } }
    public LocalizationText GetTimeGateCouldNotCompleteTimegate { get { return m_getTimeGateCouldNotCompleteTimegate; } }
    public LocalizationText GetTimeGateSaveErrorIdNull { get { return m_getTimeGateSaveErrorIdNull; } }
    public LocalizationText GetTimeGateSaveErrorResponseNull { get { return m_getTimeGateSaveErrorResponseNull; } }
    public LocalizationText GetTimeGateSaveErrorStatusInvalid { get { return m_getTimeGateSaveErrorStatusInvalid; } }
    public LocalizationText GetTimeGateSaveFailed { get { return m_getTimeGateSaveFailed; } }
    public LocalizationText GetTimeGateServerResponseNull { get { return m_getTimeGateServerResponseNull; } }
    public LocalizationText GetTimeGateResponseDataNull { get { return m_getTimeGateResponseDataNull; } }
    public LocalizationText GetFailedInvalidText { get { return m_getFailedInvalidText; } }

    public LocalizationText JoinFailedDefaultText { get { return m_joinFailedDefaultText; } }
    public LocalizationText JoinFailedInvalidText { get { return m_joinFailedInvalidText; } }
    public LocalizationText JoinFailedCompleteText { get { return m_joinFailedCompleteText; } }
    public LocalizationText JoinFailedFullText { get { return m_joinFailedFullText; } }
    public LocalizationText JoinFailedMaxActiveText { get { return m_joinFailedMaxActiveText; } }

    public LocalizationText StartSessionFailedDefaultText { get { return m_startSessionFailedDefaultText; } }
    public LocalizationText StartSessionFailedCompleteText { get { return m_startSessionFailedCompleteText; } }
    public LocalizationText StartSessionFailedCooldownText { get { return m_startSessionFailedCooldownText; } }
    public LocalizationText StartSessionFailedInvalidTimeGate { get { return m_startSessionFailedInvalidTimeGate; } }
    public LocalizationText StartSessionFailedNotParticipant { get { return m_startSessionFailedNotParticipant; } }
    public LocalizationText StartSessionFailedNoServerData { get { return m_startSessionFailedNoServerData; } }
    public LocalizationText StartSessionFailedSaveIdNull { get { return m_startSessionFailedSaveIdNull; } }
    public LocalizationText StartSessionFailedSaveResponseNull { get { return m_startSessionFailedSaveResponseNull; } }
    public LocalizationText StartSessionFailedSaveStatusInvalid { get { return m_startSessionFailedSaveStatusInvalid; } }
    public LocalizationText StartSessionFailedServerResponseNull { get { return m_startSessionFailedServerResponseNull; } }
    public LocalizationText StartSessionFailedServerResponseDataNull { get { return m_startSessionFailedServerResponseDataNull; } }
    public LocalizationText StartSessionFailedUnableToSendDataToServer { get { return m_startSessionFailedUnableToSendDataToServer; } }
    public LocalizationText UnableToCollectRewards_Retry { get { return m_unableToCollectRewards_Retry; } }
    public LocalizationText GenericError { get { return m_genericError; } }

    public LocalizationText DeleteTimegateMessage { get { return m_deleteTimegateMessage; } }

    public LocalizationText SendSessionFailedRetryText { get { return m_sendSessionFailedRetryText; } }
    public LocalizationText SendSessionFailedInvalidText { get { return m_sendSessionFailedInvalidText; } }
    public LocalizationText SendSessionFailedCompleteText { get { return m_sendSessionFailedCompleteText; } }

    public LocalizationText InviteSentText { get { return m_inviteSentText; } }
    public LocalizationText InviteFailedDefaultText { get { return m_inviteFailedDefaultText; } }
    public LocalizationText InviteFailedInvalidText { get { return m_inviteFailedInvalidText; } }
    public LocalizationText InviteFailedCompleteText { get { return m_inviteFailedCompleteText; } }
    public LocalizationText InviteFailedFullText { get { return m_inviteFailedFullText; } }
    public LocalizationText InviteFailedAlreadyInvitedText { get { return m_inviteFailedAlreadyInvitedText; } }

    /// <summary>
    /// Returns the live list itself, so callers see additions and removals as they happen.
    /// </summary>
    public List<TimeGateInstance> TimeGateInstances { get { return m_allTimeGateInstances; } }

    /// <summary>
    /// Zero or less means no limit, as IsAtMaxActiveTimeGates treats it.
    /// </summary>
    public int MaxActiveTimeGatesAllowed { get { return m_totalActiveTimeGatesAllowed; } }
    public float MinEnemyScale { get { return m_minimumEnemyScale; } }

    /// <summary>
    /// True when at least one key is held; CreateTimeGateKey refuses new keys while this is true,
    /// so that path keeps the list at one key or fewer.
    /// </summary>
    public bool HasTimeGateKey { get { return (m_timeGateKeys != null && m_timeGateKeys.Count > 0 ? true : false); } }
    public int ForceKeyDropStage { get { return m_keyDropForceStage; } }
    public int KeyDropDontAllowBeforeLevel { get { return m_keyDropDontAllowBeforeLevel; } }

    /// <summary>
    /// Checks only the stored own-gate ref, which a server refresh can clear;
    /// HasActiveLocalTimeGate instead scans instances for one marked IsOwner, so the two can differ
    /// while an owned instance stays listed after its ref is dropped.
    /// </summary>
    public bool HasMyTimeGate
    {
        get { return (m_myTimeGateRef == null ? false : true); }
    }

    public bool HasActiveLocalTimeGate { get { return (GetLocalUserTimeGate() == null ? false : true); } }

    /// <summary>
    /// Returns true if we can drop a TimeGate key at this time (we don't already have one and we don't own a TimeGate).
    /// </summary>
    public bool CanDropTimeGateKey
    {
        // Keys drop only when the player holds none and has no owned instance, keeping the player
        // to one key or one owned gate at a time.
        get
        {
            if (HasActiveLocalTimeGate || HasTimeGateKey)
            {
                return false;
            }

            return true;
        }
    }

    public bool HasReadyTimeGate
    {
        get
        {
            if (m_allTimeGateInstances.IsNullOrEmpty())
            {
                return false;
            }

            // The cap is computed once before the loop because it only affects invites.
            bool atMaxActiveTimeGates = IsAtMaxActiveTimeGates();
            for (int i = 0; i < m_allTimeGateInstances.CountOrZero(); ++i)
            {
                TimeGateInstance currentTimeGate = m_allTimeGateInstances[i];

                if (currentTimeGate == null)
                {
                    continue;
                }

                // Rewards to collect and gates ready to spawn count as ready whatever the cap; an
                // invite counts only while below the cap, since joining it would take an active
                // slot. Example: with the cap reached and the list holding only an invite, the
                // result is false.
                if (currentTimeGate.IsReward || currentTimeGate.CanSpawnTimeGate())
                {
                    return true;
                }
                else if (currentTimeGate.IsInvite)
                {
                    if (!atMaxActiveTimeGates)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Returns true if we have a TimeGate key and are not at our max active TimeGates.
    /// </summary>
    public bool CanActivateTimeGateKey
    {
        // All three must hold: a key in hand, room under the active cap, and no owned instance
        // already listed.
        get
        {
            if (HasTimeGateKey && 
                !IsAtMaxActiveTimeGates() &&
                GetLocalUserTimeGate() == null)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Delegates to the progression asset, which is loaded on first use.
    /// </summary>
    public TimeGateTemplate GetTimeGateTemplate(int a_templateID)
    {
        return TimeGateProgression.GetTimeGateTemplate(a_templateID);
    }

    public TimeGateTemplate GetRandomTimeGateTemplate()
    {
        return TimeGateProgression.GetRandomTimeGate();
    }

    /// <summary>
    /// Returns the first listed instance whose IsOwner is true, or null; null entries are skipped.
    /// </summary>
    public TimeGateInstance GetLocalUserTimeGate()
    {
        TimeGateInstance localUserTimeGate = null;
        for (int i = 0; i < m_allTimeGateInstances.CountOrZero(); ++i)
        {
            TimeGateInstance timeGate = m_allTimeGateInstances[i];

            if (timeGate == null)
            {
                continue;
            }

            if (timeGate.IsOwner)
            {
                localUserTimeGate = timeGate;
                break;
            }
        }

        return localUserTimeGate;
    }

    public bool IsAtMaxActiveTimeGates()
    {
        if (m_totalActiveTimeGatesAllowed <= 0)
        {
            // No Limit
            return false;
        }

        // While the first-key tutorial runs the cap never blocks, so creating the tutorial gate
        // cannot fail on it.
        if (EverClickerTutorialManager.Instance.IsTutorialRunning(FIRST_KEY_TUTORIAL_ID))
        {
            return false;
        }

        // Counts unfinished gates the player owns or has joined; invites and finished gates take
        // no slot. Example: with a cap of 3 and instances owned-unfinished, joined-unfinished,
        // joined-finished and invite-only, the count is 2 and the result is false.
        int numTimeGatesConsidered = 0;
        for (int i = 0; i < m_allTimeGateInstances.CountOrZero(); ++i)
        {
            TimeGateInstance timeGate = m_allTimeGateInstances[i];

            if (timeGate == null)
            {
                continue;
            }

            if (timeGate.IsFinished)
            {
                continue;
            }

            if (timeGate.IsOwner || timeGate.IsJoined)
            {
                ++numTimeGatesConsidered;
            }
        }

        return (numTimeGatesConsidered >= m_totalActiveTimeGatesAllowed);
    }

    public bool RollEnemyGemDrop()
    {
        // A roll at or below the chance passes: with a chance of 0.25, a roll of 0.4 returns false
        // and 0.2 returns true; a chance of 1 or more always passes.
        if (m_enemyGemDropChance < UnityEngine.Random.Range(0.0f, 1.0f))
        {
            return false;
        }

        return true;
    }

    public int GetEnemyGemDropAmount()
    {
        return m_enemyGemDropAmount;
    }

    protected override void OnDestroy()
    {
        // The static mail subscription is dropped first so the destroyed manager is no longer
        // called back, then instances and coroutines are torn down.
        UnregisterEvents();
        ClearData();

        base.OnDestroy();
    }

    protected HideFlags GetSingletonHideFlags()
    {
        // HideFlags.None keeps the singleton's object visible in the hierarchy.
        return HideFlags.None;
    }

    private static TimeGateManager CreateSingleton()
    {
        // Logs and returns null if an instance already exists, so this path builds at most one
        // manager.
        if (TimeGateManager.HasInstance)
        {
            Logger.LogError(SUBSYSTEM, "Attempt to create TimeGateManager that already exists");
            return null;
        }

        return AssetFactory.Instance().InstantiateComponent<TimeGateManager>(TGM_TID);
    }

    protected override bool DestroyGameObjectOnQuit
    {
        // Tells the singleton base to destroy the game object when the application quits.
        get { return true; }
    }

    private void OnApplicationPause(bool a_paused)
    {
        // Unity passes false when the app resumes; the own gate is refreshed then to pick up any
        // server change made while paused.
        if (a_paused == false)
        {
            UpdateMyTimeGateFromServer();
        }
    }

    /// <summary>
    /// Loads the info needed from persistence
    /// </summary>
    public void LoadFromPersistence()
    {
        // Cleared for the length of the reload so reward mail arriving mid-load is refused.
        m_persistenceLoaded = false;

        // Unsubscribing here and subscribing again later keeps exactly one mail subscription even
        // when this runs repeatedly, since removing an absent handler does nothing.
        UnregisterEvents();

        // ClearData also stops the poll loop and any pending refresh, so the restart below begins
        // with no coroutines running.
        ClearData();

        m_invitedTimeGateRefs = new List<PersistedTimeGateRef>();
        m_timeGateKeys = new List<PersistedTimeGateKey>();
        m_timeGateRewards = new List<PersistedTimeGateRewards>();

        // On a null result the three lists simply stay empty.
        PersistedData persistedData = PersistenceManager.Instance().GetObject<PersistedData>();
        if (persistedData != null)
        {
            m_invitedTimeGateRefs.AddRange(persistedData.m_invitedTimeGateRefs);
            m_timeGateKeys.AddRange(persistedData.m_timeGateKeys);
            m_timeGateRewards.AddRange(persistedData.m_timeGateRewards);
        }

        // Null entries are dropped because later lookups read each entry's m_timeGateRef directly;
        // the key list is filtered the same way when it is next saved.
        if (m_invitedTimeGateRefs != null)
        {
            m_invitedTimeGateRefs.RemoveAll(a_entry =>
            {
                return a_entry == null;
            });
        }

        if (m_timeGateRewards != null)
        {
            m_timeGateRewards.RemoveAll(a_entry =>
            {
                return a_entry == null;
            });
        }

        Logger.LogStatus(SUBSYSTEM, string.Format("LoadFromPersistence - " +
            "ClientTimeGateRefs[{0}] " +
            "TimeGateKeys[{1}]", 
            m_invitedTimeGateRefs.CountOrZero().ToString(), 
            m_timeGateKeys.CountOrZero().ToString()));

        // Instances for persisted invited refs are built first, each starting a server fetch, then
        // every waiting invite mail is collected.
        CreateInvitedTimeGateInstances();

        CreateInvitedTimeGates();

        // The invite-mail subscription starts only after that pass, so HandleTimeGateMailInvite is
        // not subscribed while the mailbox is walked.
        RegisterEvents();

        // The own-gate coroutine yields a frame before doing anything, so the owned gate is not
        // yet in the list when the trim below runs.
        UpdateMyTimeGateFromServer();

        // Beyond MAX_TIMEGATES, unjoined gates are removed newest first, since the reversed list
        // starts from the most recently added. Example: 26 instances with 5 unjoined removes the
        // last two unjoined ones added, leaving 24. Joined gates are not trimmed here, so the
        // count can stay above the cap.
        if (m_allTimeGateInstances.Count > MAX_TIMEGATES)
        {
            var notJoinedGates = m_allTimeGateInstances.FindAll(g => { return !g.IsJoined; });
            notJoinedGates.Reverse();

            // Iterating the FindAll copy lets HandleTimeGateRemove shrink m_allTimeGateInstances
            // without disturbing this loop; each removal also deletes invite mail and saves.
            for (int i = 0; i < notJoinedGates.Count && m_allTimeGateInstances.Count > MAX_TIMEGATES; ++i)
            {
                HandleTimeGateRemove(notJoinedGates[i]);
            }
        }

        // The poll loop starts last, after ClearData stopped any previous one.
        StartCoroutine(TimeGateUpdateRoutine());

        m_persistenceLoaded = true;
    }

    public void WriteToPersistence()
    {
        // Builds a new PersistedData from current state; invited refs and rewards are copied into
        // new lists, but the key list is the live m_timeGateKeys, so the null-stripping below also
        // edits the manager's own key list.
        PersistedData persistedData = new PersistedData();

        persistedData.m_invitedTimeGateRefs = new List<PersistedTimeGateRef>();
        persistedData.m_invitedTimeGateRefs.AddRange(m_invitedTimeGateRefs);

        persistedData.m_timeGateKeys = m_timeGateKeys;

        persistedData.m_timeGateRewards = new List<PersistedTimeGateRewards>();
        persistedData.m_timeGateRewards.AddRange(m_timeGateRewards);

        if (persistedData.m_invitedTimeGateRefs != null)
        {
            persistedData.m_invitedTimeGateRefs.RemoveAll(a_entry =>
            {
                return a_entry == null;
            });
        }

        if (persistedData.m_timeGateKeys != null)
        {
            persistedData.m_timeGateKeys.RemoveAll(a_entry =>
            {
                return a_entry == null;
            });
        }

        if (persistedData.m_timeGateRewards != null)
        {
            persistedData.m_timeGateRewards.RemoveAll(a_entry =>
            {
                return a_entry == null ;
            });
        }

        Logger.LogStatus(SUBSYSTEM, string.Format("WriteToPersistence - " +
            "ClientTimeGateRefs[{0}] " +
            "TimeGateKeys[{1}] " +
            "Rewards[{2}]", 
            persistedData.m_invitedTimeGateRefs.CountOrZero(), 
            persistedData.m_timeGateKeys.CountOrZero(),
            m_timeGateRewards.CountOrZero()));

        PersistenceManager.Instance().SaveObject(persistedData);
    }

    /// <summary>
    /// Cleanup needed on logoff and then clearing all of the data
    /// </summary>
    public void LogoffCleanup()
    {
        // Reuses ClearData, which leaves m_timeGateKeys and m_myTimeGateRef as they are; the next
        // LoadFromPersistence replaces the key list.
        ClearData();
    }

    public GameObject TutorialGetClientTimeGateEntry()
    {
        // Returns the local user's gate panel from the menu popup for the tutorial to point at, or
        // null when no popup instance exists.
        if (TimeGateMenuPopup.Instance != null)
        {
            return TimeGateMenuPopup.Instance.GetLocalUserPanel();
        }

        return null;
    }

    private void AddMyTimeGateRef(ZenvaTor.TimeGateRef a_reference)
    {
        // Overwrites any earlier own ref, so only one own gate ref is held at a time.
        m_myTimeGateRef = a_reference;
    }

    private void AddInvitedTimeGateRef(ZenvaTor.TimeGateRef a_reference)
    {
        if (a_reference == null)
        {
            return;
        }

        if (m_invitedTimeGateRefs == null)
        {
            m_invitedTimeGateRefs = new List<PersistedTimeGateRef>();
        }

        // Duplicates are logged and skipped, so repeated join events for the same gate leave a
        // single entry.
        PersistedTimeGateRef existingInvitedTimeGateRef = m_invitedTimeGateRefs.Find(a_entry =>
        {
            return a_entry.m_timeGateRef.Equals(a_reference);
        });

        if (existingInvitedTimeGateRef != null)
        {
            Logger.LogError(SUBSYSTEM, "AddTimeGateRef - TimeGateRef already exists in persisted time gates - " + a_reference);
            return;
        }

        PersistedTimeGateRef timeGateRef = new PersistedTimeGateRef();
        timeGateRef.m_timeGateRef = a_reference;

        m_invitedTimeGateRefs.Add(timeGateRef);
    }

    private void AddTimeGateKey(PersistedTimeGateKey a_timeGateKey)
    {
        // No duplicate check here; CreateTimeGateKey checks HasTimeGateKey before calling.
        if (a_timeGateKey == null)
        {
            return;
        }

        m_timeGateKeys.Add(a_timeGateKey);
    }

    private void RemoveMyTimeGateRef(ZenvaTor.TimeGateRef a_reference)
    {
        if (a_reference == null)
        {
            return;
        }

        // Clears the own ref only when the given ref matches it, so removing some other gate
        // leaves the own ref intact; callers that pass m_myTimeGateRef itself clear it whenever it
        // is set.
        if (a_reference.Equals(m_myTimeGateRef) == false)
        {
            return;
        }

        m_myTimeGateRef = null;
    }

    private void RemoveInvitedTimeGateRef(ZenvaTor.TimeGateRef a_reference)
    {
        if (a_reference == null)
        {
            return;
        }

        // Only the first match is removed, which is the only one given AddInvitedTimeGateRef's
        // duplicate check.
        PersistedTimeGateRef timeGateRefToRemove = null;

        if (m_invitedTimeGateRefs != null)
        {
            foreach (var timeGateRef in m_invitedTimeGateRefs)
            {
                if (timeGateRef == null)
                {
                    continue;
                }

                if (timeGateRef.m_timeGateRef.Equals(a_reference))
                {
                    timeGateRefToRemove = timeGateRef;
                    break;
                }
            }
        }

        if (timeGateRefToRemove == null)
        {
            return;
        }

        m_invitedTimeGateRefs.Remove(timeGateRefToRemove);
    }

    private void AddTimeGateRewardPersistData(ZenvaTor.TimeGateDataClient a_reference)
    {
        if (a_reference == null)
        {
            return;
        }

        PersistedTimeGateRewards timeGateDataToFind = null;

        if (m_timeGateRewards != null)
        {
            foreach (PersistedTimeGateRewards rewards in m_timeGateRewards)
            {
                if (rewards == null)
                {
                    continue;
                }

                // Matched by gate ref; if an entry already exists nothing changes and nothing is
                // saved, which keeps the per-poll reward replay from rewriting persistence.
                if (rewards.m_timeGate.m_timeGateRef.Equals(a_reference.m_timeGateRef))
                {
                    timeGateDataToFind = rewards;
                    break;
                }
            }
        }

        if (timeGateDataToFind != null)
        {
            return;
        }

        PersistedTimeGateRewards timegateData = new PersistedTimeGateRewards();
        timegateData.m_timeGate = a_reference;

        // Saved at once so a reward received just before the app closes is restored on the next
        // load.
        m_timeGateRewards.Add(timegateData);

        WriteToPersistence();
    }

    private void RemoveTimeGateRewardPersistData(ZenvaTor.TimeGateRef a_reference)
    {
        // Mirror of the add: finds by ref, removes and saves; a ref with no entry changes nothing
        // and saves nothing.
        if (a_reference == null)
        {
            return;
        }

        PersistedTimeGateRewards timeGateDataToRemove = null;
        if (m_timeGateRewards != null)
        {
            foreach (PersistedTimeGateRewards rewards in m_timeGateRewards)
            {
                if (rewards == null)
                {
                    continue;
                }

                if (rewards.m_timeGate.m_timeGateRef.Equals(a_reference))
                {
                    timeGateDataToRemove = rewards;
                    break;
                }
            }
        }

        if (timeGateDataToRemove == null)
        {
            return;
        }

        m_timeGateRewards.Remove(timeGateDataToRemove);

        WriteToPersistence();
    }

    private void RemoveTimeGateKey(PersistedTimeGateKey a_timeGateKey)
    {
        // List.Remove matches by reference here, since the key class has no Equals override, so
        // the caller must pass the same key object that was stored.
        if (a_timeGateKey == null)
        {
            return;
        }

        m_timeGateKeys.Remove(a_timeGateKey);
    }

    public bool CreateTimeGateEvent(
        PersistedTimeGateKey a_timeGateKey, Action<ZenvaTor.CreateTimeGateResponse.Status> OnCreateTimeGateCallback = null)
    {
        // Stored before any check, so an early false return leaves this callback set but uncalled
        // until a later response or create call replaces it.
        m_createTimeGateCallback = OnCreateTimeGateCallback;
        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        // Validates the player handle, the active cap and the key before rolling anything; true at
        // the end means only that the request was sent, with the outcome arriving later in
        // HandleCreateTimeGateResponse.
        if (localUser == null || localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
        {
            return false;
        }

        if (IsAtMaxActiveTimeGates())
        {
            Logger.LogStatus(SUBSYSTEM, "CreateTimeGateEvent - Cannot create because we are at our max active TimeGates - " + MaxActiveTimeGatesAllowed);
            return false;
        }

        // Kept for the response handler, which spends the key on success.
        m_keyUsedInCreate = a_timeGateKey;
        if (m_keyUsedInCreate == null || tid.IsNull(m_keyUsedInCreate.m_worldTID))
        {
            Logger.LogError(SUBSYSTEM, "CreateTimeGateEvent - TimeGateKey is invalid - " + m_keyUsedInCreate);
            return false;
        }

        // The template is random rather than tied to the key; the key contributes only the world
        // ID and mini-boss flag.
        TimeGateTemplate timeGateTemplate = GetRandomTimeGateTemplate();
        ZenvaTor.CreateTimeGateRequest requestData = new ZenvaTor.CreateTimeGateRequest();
        requestData.m_ownerHandleID = localUser.playerHandle.id;
        requestData.m_ownerHandleName = localUser.playerHandle.userName;
        requestData.m_ownerGuildID = EverGuildManager.Instance().LocalGuildID;
        requestData.m_timeGateTID = timeGateTemplate.TID;
        requestData.m_totalTimeLimitHours = timeGateTemplate.TotalTimeLimitHours;
        requestData.m_sessionIntervalHours = timeGateTemplate.SessionIntervalHours;
        requestData.m_participantLimit = timeGateTemplate.ParticipantLimit;
        requestData.m_totalKillsNeeded = timeGateTemplate.TotalKillsNeeded;
        requestData.m_worldTID = m_keyUsedInCreate.m_worldTID;
        requestData.m_miniBoss = m_keyUsedInCreate.m_miniBoss;
        // Rewards are rolled on the client and sent with the request; a null roll aborts before
        // any server call.
        requestData.m_rewardData = timeGateTemplate.RollTimeGateRewards();

        if (requestData.m_rewardData == null)
        {
            Logger.LogError(SUBSYSTEM, "CreateTimeGateEvent - Failed to create valid rewards. Cannot create the TimeGate.");
            return false;
        }

        // The service takes the request under the single key a_data, as GetTimeGateForPlayer also
        // does.
        var postData = new Dictionary<string, object> {
                                {"a_data", requestData}
                            };

        Logger.LogStatus(SUBSYSTEM, string.Format("CreateTimeGateEvent - Request[{0}]", requestData));
        // A failed send returns false without calling m_createTimeGateCallback.
        if (!KIServiceClient.Request("TimeGatesAPI/CreateTimeGate", postData, HandleCreateTimeGateResponse))
        {
            return false;
        }

        return true;
    }

    private void HandleCreateTimeGateResponse(KIServiceClient.ServiceResponse a_response)
    {
        // Two local statuses cover transport problems: no response gives
        // TIMEGATE_NO_RESPONSE_DATA_RECEIVED, and an undecodable one gives
        // TIMEGATE_RESPONSE_DATA_EMPTY. Any decoded status, success or not, reaches the caller's
        // callback at the end.
        if (a_response == null)
        {
            SendCreateTimeGateCallback(ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_NO_RESPONSE_DATA_RECEIVED);

            return;
        }

        ZenvaTor.CreateTimeGateResponse response = ClientAPI.ValidateResponse<ZenvaTor.CreateTimeGateResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the CreateTimeGateResponse from response - " + a_response);
            SendCreateTimeGateCallback(ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_RESPONSE_DATA_EMPTY);

            return;
        }

        Logger.LogStatus(SUBSYSTEM, string.Format("HandleCreateTimeGateResponse - Response[{0}]", response));
        switch (response.m_status)
        {
            // An already-active gate changes no local state; its status is still forwarded below.
            case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_FOR_USER_ALREADY_ACTIVE:
                break;
            case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_CREATE_SUCCESSFUL:
                {
                    // The key is spent first, then the own ref and an instance filled from the
                    // returned data are stored, and everything is saved before friend suggestions
                    // and listeners run.
                    RemoveTimeGateKey(m_keyUsedInCreate);

                    AddMyTimeGateRef(response.m_timeGateData.m_timeGateRef);
                    // Null if an instance with this ref is already listed, in which case
                    // OnTimeGateCreate is skipped.
                    TimeGateInstance createdGate = CreateTimeGateInstance(response.m_timeGateData);

                    WriteToPersistence();

                    if (MonoSingleton<FriendManager>.Instance.CanAddEarlyPlayerRecommendedFriends())
                    {
                        MonoSingleton<FriendManager>.Instance.AddEarlyPlayerRecommendedFriends();
                    }

                    MonoSingleton<FriendManager>.Instance.AddTimeGateRecommendedFriends();

                    if (createdGate != null && OnTimeGateCreate != null)
                    {
                        OnTimeGateCreate(createdGate);
                    }
                }
                break;
        }

        SendCreateTimeGateCallback(response.m_status);
    }

    private void SendCreateTimeGateCallback(ZenvaTor.CreateTimeGateResponse.Status a_status)
    {
        // One-shot: the callback is cleared after firing so a later response cannot reach an
        // earlier caller.
        if (m_createTimeGateCallback != null)
        {
            m_createTimeGateCallback(a_status);
            m_createTimeGateCallback = null;
        }
    }

    public void UpdateMyTimeGateFromServer()
    {
        // Single-flight guard: while the handle is set, further calls do nothing.
        if (m_updateMyTimeGateCR == null)
        {
            m_updateMyTimeGateCR = StartCoroutine(UpdateMyTimeGateFromServerCR());
        }
    }

    /// <summary>
    /// The handle is cleared on every early exit. Otherwise UpdateMyTimeGateFromServer would see a
    /// non-null handle and never start another update. On success the response callback clears it
    /// instead. The first frame is waited so the handle is stored before any exit clears it.
    /// </summary>
    private IEnumerator UpdateMyTimeGateFromServerCR()
    {
        yield return null;

        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        if (localUser == null || localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
        {
            m_updateMyTimeGateCR = null;

            yield break;
        }

        if (!GetTimeGateForPlayer(localUser.playerHandle.id, UpdateMyTimeGateFromServerResponse))
        {
            m_updateMyTimeGateCR = null;
            yield break;
        }
    }

    private bool GetTimeGateForPlayer(
        string a_playerHandle,
        Action<KIServiceClient.ServiceResponse> a_getPlayerTimeGateCallback = null)
    {
        // Sends the owner handle ID to TimeGatesAPI/GetTimeGateForPlayer; returns false only when
        // the request could not be sent, and the callback receives any reply.
        ZenvaTor.GetTimeGateForPlayerRequest requestData = new ZenvaTor.GetTimeGateForPlayerRequest();
        requestData.m_ownerHandleID = a_playerHandle;

        Logger.LogStatus(SUBSYSTEM, string.Format("GetTimeGateForPlayer - Request[{0}]", requestData));
        var postData = new Dictionary<string, object> {
                                {"a_data", requestData}
                            };

        if (!KIServiceClient.Request("TimeGatesAPI/GetTimeGateForPlayer", postData, a_getPlayerTimeGateCallback))
        {
            return false;
        }

        return true;
    }

    private void UpdateMyTimeGateFromServerResponse(KIServiceClient.ServiceResponse a_response)
    {
        // Every path clears m_updateMyTimeGateCR so a later refresh can start. Failures and
        // TIMEGATE_NON_ACTIVE drop the own ref but leave any owned instance in the list; other
        // statuses store the returned ref and create or refresh its instance.
        if (a_response == null)
        {
            Logger.LogError(SUBSYSTEM, "UpdateMyTimeGateFromServerResponse - null response received from server");

            // Remove our current TimeGate Ref because we got a null response.
            RemoveMyTimeGateRef(m_myTimeGateRef);

            m_updateMyTimeGateCR = null;
            return;
        }

        ZenvaTor.GetTimeGateForPlayerResponse response = ClientAPI.ValidateResponse<ZenvaTor.GetTimeGateForPlayerResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the HandleGetTimeGateForPlayerResponse from response - " + a_response);

            // Remove our current TimeGate Ref because we couldn't parse the response
            RemoveMyTimeGateRef(m_myTimeGateRef);

            m_updateMyTimeGateCR = null;
            return;
        }

        Logger.LogStatus(SUBSYSTEM, string.Format("HandleGetTimeGateForPlayerResponse - Response[{0}]", response));
        if (response.m_status == ZenvaTor.GetTimeGateForPlayerResponse.Status.TIMEGATE_NON_ACTIVE)
        {
            RemoveMyTimeGateRef(m_myTimeGateRef);
        }
        else
        {
            // m_timeGateData in this response is a TimeGateRef, unlike the client data in the
            // create response.
            AddMyTimeGateRef(response.m_timeGateData);
            // CreateUpdateTimeGateInstance reuses an existing instance, so repeated refreshes do
            // not duplicate the owned gate, and each one starts a new server fetch.
            CreateMyTimeGateInstance();
        }

        m_updateMyTimeGateCR = null;
    }

    private void HandleTimeGateMailInvite(EverMailFactory.EverTimeGateInviteMessage a_inviteData)
    {
        // Runs for each new invite mail once RegisterEvents has subscribed it.
        if (a_inviteData == null || a_inviteData.TimeGate == null)
        {
            return;
        }

        // At MAX_TIMEGATES the invite is refused and its mail deleted, so the next load's mailbox
        // pass no longer sees it.
        if (m_allTimeGateInstances.Count >= MAX_TIMEGATES)
        {
            RemoveTimeGateInvite(a_inviteData.TimeGate);
            return;
        }

        TimeGateInstance timeGateInstance = CreateTimeGateInstance(a_inviteData.TimeGate);
        Logger.LogStatus(SUBSYSTEM, "HandleTimeGateMailInvite - " + a_inviteData.TimeGate + " ; " + timeGateInstance);
        // Null also results when the ref is already listed, so a repeated invite for a tracked
        // gate has its mail deleted too.
        if (timeGateInstance == null)
        {
            RemoveTimeGateInvite(a_inviteData.TimeGate);
            return;
        }

        timeGateInstance.SetInviteStatus(true);

        if (OnTimeGateInvitesUpdated != null)
        {
            OnTimeGateInvitesUpdated(timeGateInstance);
        }
    }

    private bool HandleTimeGateMailReward(ZenvaTor.TimeGateDataClient a_timeGateClientData)
    {
        // Returns true when an instance exists or was created and is marked collectable; false
        // only on null data or when creation fails.
        if (a_timeGateClientData == null)
        {
            Logger.LogError(
                SUBSYSTEM, "HandleTimeGateMailReward.  Reward data is null, or the data's TimeGateClientData is null. Cannot determine which TimeGate this message is for.");
            return false;
        }

        TimeGateInstance timeGateInstance = m_allTimeGateInstances.Find(
            a_instance =>
        {
            return a_instance.Reference.Equals(a_timeGateClientData.m_timeGateRef);
        });

        if (timeGateInstance == null)
        {
            // Unlikely scenario but it is possible to get the reward mail from throwaway worlds you never join
            timeGateInstance = CreateTimeGateInstance(a_timeGateClientData);
        }
        else
        {
            // Fresh data from the mail overwrites the listed instance's state.
            timeGateInstance.UpdateInstanceData(a_timeGateClientData);
        }

        Logger.LogStatus(SUBSYSTEM, "HandleTimeGateMailReward - " + a_timeGateClientData.m_timeGateRef + " ; " + timeGateInstance);
        if (timeGateInstance == null)
        {
            return false;
        }

        // Persisted before the flag is set; the add does nothing when the poll loop replays a
        // stored reward.
        AddTimeGateRewardPersistData(a_timeGateClientData);
        timeGateInstance.SetCollectStatus(true);

        if (OnTimeGateRewardsUpdated != null)
        {
            OnTimeGateRewardsUpdated(timeGateInstance);
        }

        return true;
    }

    private void RemoveTimeGateInvite(ZenvaTor.TimeGateRef a_timeGateRef)
    {
        if (a_timeGateRef == null)
        {
            return;
        }

        // Matches are gathered first and deleted afterwards, so the Values enumeration finishes
        // before any DeleteMessage call can change the mailbox.
        List<EverMailFactory.EverTimeGateInviteMessage> messagesToDelete = new List<EverMailFactory.EverTimeGateInviteMessage>();

        foreach (EverMailFactory.EverTimeGateInviteMessage inviteMessage in EverMailboxManager.Instance.TimeGateInviteMessages.Values)
        {
            if (inviteMessage.TimeGate.Equals(a_timeGateRef))
            {
                messagesToDelete.Add(inviteMessage);
            }
        }

        foreach (EverMailFactory.EverTimeGateInviteMessage message in messagesToDelete)
        {
            EverMailboxManager.Instance.DeleteMessage(message);
        }
    }
    
    /// <summary>
    /// Create a TimeGateKey from the given World.  This can be passed to CreateTimeGateEvent to instance a TimeGate
    /// </summary>
    /// <param name="a_world"></param>
    /// <returns></returns>
    public bool CreateTimeGateKey(World a_world, bool a_miniBoss)
    {
        // Returns false with no change for a null world, a world without TemplateID, or an
        // existing key; only the world TID and mini-boss flag are stored.
        if (a_world == null)
        {
            return false;
        }

        TemplateID worldTID = a_world.GetComponent<TemplateID>();
        if (worldTID == null)
        {
            Logger.LogError(SUBSYSTEM, "CreateTimeGateKey - Failed because World does not have a TemplateID - " + a_world);
            return false;
        }

        if (HasTimeGateKey)
        {
            Logger.LogError(SUBSYSTEM, "CreateTimeGateKey - Failed because there is already an active Key");
            return false;
        }

        PersistedTimeGateKey timeGateKey = new PersistedTimeGateKey();
        timeGateKey.m_worldTID = worldTID.TID;
        timeGateKey.m_miniBoss = a_miniBoss;

        AddTimeGateKey(timeGateKey);

        // The tutorial trigger fires before saving and before OnTimeGateKeyCollected listeners
        // run.
        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_TIME_GATE_KEY_ACQUIRED);
        WriteToPersistence();

        if (OnTimeGateKeyCollected != null)
        {
            OnTimeGateKeyCollected(timeGateKey);
        }

        return true;
    }
    
    /// <summary>
    /// Get the next TimeGateKey we have active.  May return null if we do not have one.
    /// </summary>
    /// <returns></returns>
    public PersistedTimeGateKey GetNextTimeGateKey()
    {
        // Peeks the oldest key without removing it; the key is spent only on a successful create.
        if (m_timeGateKeys.CountOrZero() <= 0)
        {
            return null;
        }

        return m_timeGateKeys[0];
    }

    /// <summary>
    /// Rolls whether or not the TimeGateKey should be dropped.
    /// </summary>
    /// <returns></returns>
    public bool RollTimeGateKeyDrop()
    {
        // Eligibility first: no key held and no owned instance. Then the same chance test as the
        // gem roll, so a chance of 0.1 passes on a roll of 0.05 and fails on 0.5.
        if (!CanDropTimeGateKey)
        {
            return false;
        }

        if (m_keyDropChance < UnityEngine.Random.Range(0.0f, 1.0f))
        {
            return false;
        }

        return true;
    }

    private void RegisterEvents()
    {
        // The mail factory event is static, so the subscription outlives this object unless
        // UnregisterEvents runs, as OnDestroy and LoadFromPersistence make sure.
        EverMailFactory.OnTimeGateInviteAdded += HandleTimeGateMailInvite;
    }

    private void UnregisterEvents()
    {
        EverMailFactory.OnTimeGateInviteAdded -= HandleTimeGateMailInvite;
    }

    private void ClearData()
    {
        // Unregister events just to be safe
        for (int i = 0; i < m_allTimeGateInstances.Count; ++i)
        {
            UnregisterInstanceEvents(m_allTimeGateInstances[i]);
        }

        // The instance list is cleared without raising OnTimeGateRemoved, and m_timeGateKeys and
        // m_myTimeGateRef are left untouched.
        m_allTimeGateInstances.Clear();
        m_invitedTimeGateRefs.Clear();
        m_timeGateRewards.Clear();

        // This also stops the poll loop and a pending own-gate update, so its handle is dropped.
        StopAllCoroutines();
        m_updateMyTimeGateCR = null;
    }

     /// <summary>
     /// Runs forever once server time exists, deciding per gate whether to refresh and then
     /// replaying stored rewards; StopAllCoroutines in ClearData ends it.
     /// </summary>
     IEnumerator TimeGateUpdateRoutine()
    {
        // wait for server time to be available
        while (!MonoSingleton<PelletixServerTime>.HasInstance ||
            !MonoSingleton<PelletixServerTime>.Instance.TimeUpdatedAtLeastOnce)
        {
            yield return null;
        }

        while (true)
        {
            // Server time, not device time, is compared with each gate's LastPollTime.
            DateTime dateCheckTime = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();

            for (int i = 0; i < m_allTimeGateInstances.CountOrZero(); ++i)
            {
                TimeGateInstance timeGate = m_allTimeGateInstances[i];
                // Finished, reward-waiting and in-session gates are not polled here; reward gates
                // with stored data are refreshed by the reward replay below.
                if (timeGate == null ||
                    timeGate.IsFinished ||
                    timeGate.IsReward ||
                    timeGate.IsInSession)
                {
                    continue;
                }

                DateTime lastPollTime = timeGate.LastPollTime;
                TimeSpan timeSinceLastPoll = dateCheckTime - lastPollTime;

                bool pollServer = false;

                // How often to update is based on the current state. If we have joined, we poll 
                // much more frequently
                if (timeGate.IsJoined)
                {
                    // Example: a joined gate polled 200 s ago is refreshed if
                    // TimeGateQuickPollInSec is 120, while an unjoined one waits until
                    // TimeGateSlowPollInSec has passed.
                    if (timeSinceLastPoll.TotalSeconds >= GlobalStats.TimeGateQuickPollInSec.Value)
                    {
                        pollServer = true;
                    }
                }
                else if (timeSinceLastPoll.TotalSeconds >= GlobalStats.TimeGateSlowPollInSec.Value)
                {
                    pollServer = true;
                }

                if (pollServer)
                {
                    timeGate.GetTimeGateServerData();
                }
            }

            UpdateAllTimeGateRewards();

            // Checks happen only on each wake, every m_pollingWaitTime seconds (300 by default),
            // so a gate is polled at the first wake after its interval passes; with a 120 s quick
            // interval the spacing is still 300 s.
            yield return new WaitForSeconds(m_pollingWaitTime);
        }
    }

    private void UpdateAllTimeGateRewards()
    {
        // Applies every stored reward again through HandleTimeGateMailReward, which recreates
        // missing instances and sets the collect flag again; the list does not grow during the
        // loop because each entry's ref is already stored.
        foreach (PersistedTimeGateRewards rewards in m_timeGateRewards)
        {
            if (rewards == null)
            {
                continue;
            }

            HandleTimeGateMailReward(rewards.m_timeGate);
        }
    }

    private void CreateMyTimeGateInstance()
    {
        // Creates or refreshes the instance for the own ref; nothing happens when no ref is held.
        if (m_myTimeGateRef == null)
        {
            return;
        }

        CreateUpdateTimeGateInstance(m_myTimeGateRef);
    }

    private void CreateInvitedTimeGateInstances()
    {
        // Each persisted invited ref gets an instance and a server fetch; refs already listed are
        // logged and skipped by CreateTimeGateInstance.
        if (m_invitedTimeGateRefs.IsNullOrEmpty())
        {
            return;
        }
        
        foreach (PersistedTimeGateRef invitedTimeGateRef in m_invitedTimeGateRefs)
        {
            if (invitedTimeGateRef == null)
            {
                continue;
            }

            CreateTimeGateInstance(invitedTimeGateRef.m_timeGateRef);
        }
    }

    public void CreateTimeGateInstance(EverMailFactory.EverTimeGateInviteMessage a_invite)
    {
        // Public entry for building an instance from an invite message; when none can be created,
        // including the already-listed case, the mail is deleted, otherwise the instance is
        // flagged as an invite.
        if (a_invite == null)
        {
            return;
        }

        TimeGateInstance instanceCreated = CreateTimeGateInstance(a_invite.TimeGate);
        if (instanceCreated == null)
        {
            EverMailboxManager.Instance.DeleteMessage(a_invite);
            return;
        }

        instanceCreated.SetInviteStatus(true);
    }

    private void CreateInvitedTimeGates()
    {
        // Calls Collect on every invite message currently in the mailbox.
        foreach (EverMailFactory.EverTimeGateInviteMessage inviteMessage in EverMailboxManager.Instance.TimeGateInviteMessages.Values)
        {
            inviteMessage.Collect();
        }
    }

    /// <summary>
    /// Create a TimeGateInstance based on the given TimeGateRef.  Does not need a request to the server
    /// </summary>
    /// <param name="a_ref"></param>
    /// <returns></returns>
    private TimeGateInstance CreateTimeGateInstance(ZenvaTor.TimeGateRef a_ref)
    {
        // Unlike CreateUpdateTimeGateInstance this refuses a ref already listed and returns null.
        // OnTimeGateAdded fires before the server fetch, so listeners see an instance whose data
        // has not arrived yet.
        if (a_ref == null)
        {
            return null;
        }

        TimeGateInstance timeGate = m_allTimeGateInstances.Find(
            a_instance =>
        {
            return a_instance.Reference.Equals(a_ref);
        });

        if (timeGate != null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("CreateTimeGateInstance - Reference[{0}] already has instance[{1}]",
                a_ref, timeGate));
            return null;
        }

        timeGate = new TimeGateInstance(a_ref);

        RegisterInstanceEvents(timeGate);
        m_allTimeGateInstances.Add(timeGate);

        if (OnTimeGateAdded != null)
        {
            OnTimeGateAdded(timeGate);
        }

        timeGate.GetTimeGateServerData();

        Logger.LogStatus(SUBSYSTEM, string.Format("CreateTimeGateInstance - Instance[{0}] TotalInstances[{1}]", 
            timeGate, m_allTimeGateInstances.Count));

        return timeGate;
    }

    /// <summary>
    /// Updates the existing TimeGate instance, and creates a new TimeGateInstance if needed based on the given TimeGateRef
    /// </summary>
    /// <param name="a_ref"></param>
    /// <returns></returns>
    private TimeGateInstance CreateUpdateTimeGateInstance(ZenvaTor.TimeGateRef a_ref)
    {
        // Find-or-create: a missing ref gets a new registered instance and OnTimeGateAdded; found
        // or new, a server fetch is started.
        if (a_ref == null)
        {
            return null;
        }

        TimeGateInstance timeGate = m_allTimeGateInstances.Find(
            a_instance =>
        {
            return a_instance.Reference.Equals(a_ref);
        });
        
        if (timeGate == null)
        {
            timeGate = new TimeGateInstance(a_ref);

            RegisterInstanceEvents(timeGate);
            m_allTimeGateInstances.Add(timeGate);

            if (OnTimeGateAdded != null)
            {
                OnTimeGateAdded(timeGate);
            }
        }

        timeGate.GetTimeGateServerData();

        Logger.LogStatus(SUBSYSTEM, string.Format("CreateUpdateTimeGateInstance - Instance[{0}] TotalInstances[{1}]", 
            timeGate, m_allTimeGateInstances.Count));

        return timeGate;
    }

    /// <summary>
    /// Create a TimeGateInstance based on the given TimeGateClientData.  Does not need a request to the server
    /// </summary>
    /// <param name="a_instanceData"></param>
    /// <returns></returns>
    private TimeGateInstance CreateTimeGateInstance(ZenvaTor.TimeGateDataClient a_instanceData)
    {
        // Filled from the given data with no fetch, and OnTimeGateAdded fires only after
        // UpdateInstanceData, so listeners see populated state. Returns null for null data, a null
        // ref or a ref already listed.
        if (a_instanceData == null || a_instanceData.m_timeGateRef == null)
        {
            return null;
        }

        TimeGateInstance timeGate = m_allTimeGateInstances.Find(
            a_instance =>
        {
            return a_instance.Reference.Equals(a_instanceData.m_timeGateRef);
        });

        if (timeGate != null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("CreateTimeGateInstance - Reference[{0}] already has instance[{1}]",
                a_instanceData.m_timeGateRef, timeGate));
            return null;
        }

        timeGate = new TimeGateInstance(a_instanceData.m_timeGateRef);

        RegisterInstanceEvents(timeGate);
        m_allTimeGateInstances.Add(timeGate);
        
        timeGate.UpdateInstanceData(a_instanceData);

        Logger.LogStatus(SUBSYSTEM, string.Format("CreateTimeGateInstance - Instance[{0}] TotalInstances[{1}]", 
            timeGate, m_allTimeGateInstances.Count));

        if (OnTimeGateAdded != null)
        {
            OnTimeGateAdded(timeGate);
        }

        return timeGate;
    }

    private void RegisterInstanceEvents(TimeGateInstance a_instance)
    {
        // Routes each instance's remove, join, collect and session events to this manager;
        // UnregisterInstanceEvents removes the same four so a dropped instance stops calling back.
        if (a_instance == null)
        {
            return;
        }

        a_instance.OnTimeGateRemove += HandleTimeGateRemove;
        a_instance.OnTimeGateJoin += HandleTimeGateJoin;
        a_instance.OnTimeGateCollect += HandleTimeGateCollect;
        a_instance.OnTimeGateSession += HandleTimeGateSession;
    }

    private void UnregisterInstanceEvents(TimeGateInstance a_instance)
    {
        if (a_instance == null)
        {
            return;
        }

        a_instance.OnTimeGateRemove -= HandleTimeGateRemove;
        a_instance.OnTimeGateJoin -= HandleTimeGateJoin;
        a_instance.OnTimeGateCollect -= HandleTimeGateCollect;
        a_instance.OnTimeGateSession -= HandleTimeGateSession;
    }

    private void HandleTimeGateRemove(TimeGateInstance a_instance)
    {
        // Teardown order: unsubscribe, drop the owner or invited ref, drop pending reward data,
        // delete invite mail, remove from the list, save, then notify, so OnTimeGateRemoved
        // listeners see saved state without this instance.
        Logger.LogStatus(SUBSYSTEM, "HandleTimeGateRemove - " + a_instance);

        if (a_instance == null)
        {
            return;
        }

        UnregisterInstanceEvents(a_instance);

        // IsLocalUserOwner decides which ref store holds this gate.
        if (TimeGateInstance.IsLocalUserOwner(a_instance.Reference))
        {
            RemoveMyTimeGateRef(a_instance.Reference);
        }
        else
        {
            RemoveInvitedTimeGateRef(a_instance.Reference);
        }

        RemoveTimeGateRewardPersistData(a_instance.Reference);

        RemoveTimeGateInvite(a_instance.Reference);

        m_allTimeGateInstances.Remove(a_instance);

        WriteToPersistence();

        if (OnTimeGateRemoved != null)
        {
            OnTimeGateRemoved(a_instance);
        }
    }

    private void HandleTimeGateJoin(TimeGateInstance a_instance)
    {
        Logger.LogStatus(SUBSYSTEM, "HandleTimeGateJoin - " + a_instance);

        if (a_instance == null)
        {
            return;
        }

        // Joining spends the invite mail, and the ref is stored so the gate is rebuilt from
        // persistence on the next load.
        RemoveTimeGateInvite(a_instance.Reference);

        if (TimeGateInstance.IsLocalUserOwner(a_instance.Reference))
        {
            AddMyTimeGateRef(a_instance.Reference);
        }
        else
        {
            // Joined gates owned by others go into m_invitedTimeGateRefs, the list
            // LoadFromPersistence rebuilds from.
            AddInvitedTimeGateRef(a_instance.Reference);
        }

        WriteToPersistence();

        if (OnTimeGateJoined != null)
        {
            OnTimeGateJoined(a_instance);
        }
    }

    private void HandleTimeGateCollect(TimeGateInstance a_instance)
    {
        Logger.LogStatus(SUBSYSTEM, "HandleTimeGateCollect - " + a_instance);

        if (a_instance == null)
        {
            return;
        }

        // OnTimeGateCompleted runs first, while the instance is still listed and subscribed; the
        // rest matches HandleTimeGateRemove, ending with OnTimeGateRemoved.
        if (OnTimeGateCompleted != null)
        {
            OnTimeGateCompleted(a_instance);
        }

        UnregisterInstanceEvents(a_instance);

        if (TimeGateInstance.IsLocalUserOwner(a_instance.Reference))
        {
            RemoveMyTimeGateRef(a_instance.Reference);
        }
        else
        {
            RemoveInvitedTimeGateRef(a_instance.Reference);
        }

        RemoveTimeGateRewardPersistData(a_instance.Reference);

        RemoveTimeGateInvite(a_instance.Reference);

        m_allTimeGateInstances.Remove(a_instance);

        WriteToPersistence();

        if (OnTimeGateRemoved != null)
        {
            OnTimeGateRemoved(a_instance);
        }
    }

    private void HandleTimeGateSession(TimeGateInstance a_instance)
    {
        Logger.LogStatus(SUBSYSTEM, "HandleTimeGateSession - " + a_instance);

        // Only relays the instance to OnTimeGateSession; no state changes here.
        if (a_instance == null)
        {
            return;
        }

        if (OnTimeGateSession != null)
        {
            OnTimeGateSession(a_instance);
        }
    }

    public bool TimeGateRewardMailReceived(Platform.Mailbox.Message a_msg)
    {
        // Returns false before persistence is loaded, for an unparsable mail, when
        // EverAnalytics.TimeGateRewardMailReceived returns false, or when the reward cannot be
        // applied; true means the gate is marked collectable.
        if ( !m_persistenceLoaded )
            return false;

        ZenvaTor.TimeGateDataClient timeGateReward = ProcessingForTimeGateData(a_msg);

        if (timeGateReward == null)
        {
            return false;
        }

        if (!EverAnalytics.TimeGateRewardMailReceived(timeGateReward.m_timeGateRef))
        {
            return false;
        }

        if (!HandleTimeGateMailReward(timeGateReward))
        {
            return false;
        }

        return true;
    }

    private ZenvaTor.TimeGateDataClient ProcessingForTimeGateData(Platform.Mailbox.Message a_msg)
    {
        if (a_msg == null ||
            a_msg.Attachments.IsNullOrEmpty() )
        {
            Logger.LogError(SUBSYSTEM, "CreateTimeGateReward - Fail because there are no attachments");
            return null;
        }

        // Only the first attachment and, below, its first JSON property are read; that property's
        // value is deserialized as TimeGateDataClient.
        Attachment attachment = a_msg.Attachments[0];

        if (attachment.JSON.IsNullOrEmpty() ||
            attachment.JSON.Properties() == null ||
            attachment.JSON.Properties().IsNullOrEmpty() )
        {
            Logger.LogError(SUBSYSTEM, "CreateTimeGateReward - JSON does not have valid properties");
            return null;
        }

        JProperty timegateClientData = attachment.JSON.Properties().ElementAt(0);
            

        ZenvaTor.TimeGateDataClient timeGate = JsonConvert.DeserializeObject<ZenvaTor.TimeGateDataClient>(
                timegateClientData.Value.ToString());

        // A result without a gate ref is rejected because every later lookup matches on that ref.
        if (timeGate == null ||
            timeGate.m_timeGateRef == null)
        {
            Logger.LogError(SUBSYSTEM, "CreateTimeGateReward - Unable to Deserialized a TimeGateDataClient - " + timegateClientData);
            return null;
        }

        return timeGate;
    }
}
