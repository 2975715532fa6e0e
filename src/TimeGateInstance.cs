/*
 * Client-side model of a single time gate event. It holds the server reference, the template, the
 * latest instance data from the server and the local invite and collect flags, and it derives
 * ownership, participation, progress, expiry and spawn eligibility from them. Seven instance
 * requests (get, join, start session, send session, reset, invite, CSR) share one pattern: a
 * per-request busy flag, a stored one-shot callback and a KIServiceClient.Request call. Each
 * matching handler clears the flag, decodes the reply, applies any returned data through
 * UpdateInstanceData, turns some statuses into remove, join or session events, and then calls the
 * callback. CollectRewards turns the reward data into store-created items and display entries and
 * shows them in a popup.
 */
using UnityEngine;
using Platform;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Logging;
using Platform.Utility;
using System;
using System.Collections.Generic;
using Logger = Platform.Logging.Logger;

public class TimeGateInstance
{
    /// <summary>
    /// Server time of the most recent UpdateInstanceData, exposed as LastPollTime. Until the first
    /// update it keeps this initial value, so callers comparing against it will see a very old poll
    /// time for instances that were never refreshed.
    /// </summary>
    private DateTime                                    m_lastPollTime = new DateTime(1970, 1, 1);
    /// <summary>
    /// Subsystem tag passed to every Logger call in this class, so all time gate log lines can be
    /// filtered together.
    /// </summary>
    public const string                                 SUBSYSTEM = "TimeGateInstance";
    /// <summary>
    /// Reference sent in every instance request. It is set only by the constructors;
    /// UpdateInstanceData does not replace it. The data-based constructor leaves it null when given
    /// null data, and then GetTimeGateServerData refuses to send.
    /// </summary>
    private ZenvaTor.TimeGateRef                        m_timeGateRef;
    /// <summary>
    /// Replaced on every UpdateInstanceData by a TimeGateManager lookup on the template id in the
    /// new data, so it can become null again if that lookup fails.
    /// </summary>
    private TimeGateTemplate                            m_templateData;
    /// <summary>
    /// Latest server snapshot; most state properties return false, zero or null while this is null.
    /// </summary>
    private ZenvaTor.TimeGateDataClient                 m_instanceData;
    /// <summary>
    /// Lazily filled by EnemyMobData and reset to null by UpdateInstanceData, so the boss choice
    /// follows the current world id and mini-boss flag.
    /// </summary>
    private EncounterAsset.Mob                          m_enemyMobData;
    /// <summary>
    /// Lazily filled by LocalParticipant and reset by UpdateInstanceData. A failed search leaves it
    /// null, so the participant list is scanned again on the next access.
    /// </summary>
    private ZenvaTor.TimeGateParticipantData            m_localParticipantData;

	// Server Request
    private bool                                        m_requestingGetTimeGate;
    /// <summary>
    /// Each flag is set just before its request is handed to KIServiceClient and cleared either
    /// when that hand-off fails or at the start of the matching handler. While a flag is set, a
    /// second call of the same request returns false without sending. Different request kinds do
    /// not block each other.
    /// </summary>
    private bool                                        m_requestingJoinTimeGate;
    private bool                                        m_requestingStartSession;
    private bool                                        m_requestingSendSession;
    private bool                                        m_requestingResetSession;
    private bool                                        m_requestingInviteUsers;
    private bool                                        m_requestingCSRTimeGate;

    // Callback
    private Action<ZenvaTor.GetTimeGateResponse.Status> m_getTimeGateCallback;
    /// <summary>
    /// Each callback field is stored when its request is sent and replaced by the next send of that
    /// kind. The Send/Start/Reset/CSR callback helpers invoke it at most once and then set it back
    /// to null.
    /// </summary>
    private Action<ZenvaTor.JoinTimeGateResponse.Status> m_joinTimeGateCallback;
    private Action<ZenvaTor.StartTimeGateSessionResponse.Status> m_startSessionTimeGateCallback;
    /// <summary>
    /// Unlike the others, this callback also receives the instance itself, so one handler can serve
    /// several time gates.
    /// </summary>
    private Action<ZenvaTor.SendTimeGateSessionResponse.Status, TimeGateInstance> m_sendSessionTimeGateCallback;
    private Action<ZenvaTor.ResetTimeGateSessionResponse.Status> m_resetSessionTimeGateCallback;
    private Action<ZenvaTor.InviteTimeGateResponse.Status> m_inviteTimeGateCallback;
    private Action<ZenvaTor.CSRTimeGateResponse.Status> m_csrTimeGateCallback;

    /// <summary>
    /// Static, so one subscription hears data changes from every instance. It fires from
    /// UpdateInstanceData, SetInviteStatus and SetCollectStatus, after the new state has been
    /// stored.
    /// </summary>
    public static Action<TimeGateInstance>  OnInstanceDataUpdated;
    /// <summary>
    /// Per-instance notifications. Remove is raised for invalid, missing, denied or finished-invite
    /// gates. Join is raised on a successful join, Session on a sent session with status NONE, and
    /// Collect after rewards are collected with removal requested.
    /// </summary>
    public Action<TimeGateInstance>         OnTimeGateRemove;
    public Action<TimeGateInstance>         OnTimeGateJoin;
    public Action<TimeGateInstance>         OnTimeGateSession;
    public Action<TimeGateInstance>         OnTimeGateCollect;

	#region Properties

    public ZenvaTor.TimeGateRef Reference { get { return m_timeGateRef; } }
    public TimeGateTemplate Template { get { return m_templateData; } }
    public ZenvaTor.TimeGateDataClient InstanceData { get { return m_instanceData; } }
    public bool HasInstanceData { get { return (InstanceData != null); } }
    public bool RequestingSendSession { get { return m_requestingSendSession; } }
    public DateTime LastPollTime { get { return m_lastPollTime; } }

    /// <summary>
    /// Ownership is a string comparison between the reference's owner handle id and the local
    /// user's player handle id. It returns false when the reference is null, the owner id is empty,
    /// or there is no local user with a valid handle.
    /// </summary>
    public static bool IsLocalUserOwner(ZenvaTor.TimeGateRef a_timeGate)
    {
        if (a_timeGate == null)
        {
            return false;
        }
        if (String.IsNullOrEmpty(a_timeGate.m_ownerHandleID))
        {
            return false;
        }
        // The as cast yields null when the social local user is not a KIWrapLocalUser, and that
        // case is treated like a missing handle.
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            return false;
        }
        return (a_timeGate.m_ownerHandleID == localKIUser.playerHandle.id);
    }

    /// <summary>
    /// Recomputed on each access from the reference, so it follows changes of the signed-in player
    /// handle.
    /// </summary>
    public bool IsOwner { get { return IsLocalUserOwner(Reference); } }
    /// <summary>
    /// True once the local player's handle appears in the participant list of the current instance
    /// data.
    /// </summary>
    public bool IsJoined { get { return (LocalParticipant != null); } }

    /// <summary>
    /// Changed only through SetInviteStatus; HandleTimeGateJoin sets it to false, and
    /// JoinTimeGateEvent refuses to send unless it is true.
    /// </summary>
    public bool IsInvite { get; private set; }
    /// <summary>
    /// Changed only through SetCollectStatus; CollectRewards sets it to false after showing the
    /// rewards.
    /// </summary>
    public bool IsReward { get; private set; }

    /// <summary>
    /// Maps the CLOSED event state to "full". Like the other state flags below, it reports false
    /// rather than failing when no instance data has arrived.
    /// </summary>
    public bool IsFull
    {
        get
        {
            if (!HasInstanceData)
            {
                return false;
            }
            return (InstanceData.m_state == ZenvaTor.TimeGateDataClient.EventState.CLOSED);
        }
    }
    public bool IsFinished
    {
        get
        {
            if (!HasInstanceData)
            {
                return false;
            }
            return (InstanceData.m_state == ZenvaTor.TimeGateDataClient.EventState.FINISHED);
        }
    }
    public bool IsWaitingToComplete
    {
        get
        {
            if (!HasInstanceData)
            {
                return false;
            }
            return (InstanceData.m_state == ZenvaTor.TimeGateDataClient.EventState.WAITING_TO_COMPLETE);
        }
    }
    /// <summary>
    /// Compares the UTC expiry with the current server time; a gate whose expiry equals the server
    /// time already counts as expired.
    /// </summary>
    public bool IsExpired
    {
        get
        {
            if (!HasInstanceData)
            {
                return false;
            }
            return (EventExpireTime <= MonoSingleton<PelletixServerTime>.Instance.GetServerTime());
        }
    }
    /// <summary>
    /// Progress counters read straight from the server snapshot; both are 0 until instance data
    /// exists.
    /// </summary>
    public int TotalKillsAcquired
    {
        get
        {
            if (InstanceData == null)
            {
                return 0;
            }
            return InstanceData.m_totalKillsAcquired;
        }
    }
    public int TotalKillsNeeded
    {
        get
        {
            if (InstanceData == null)
            {
                return 0;
            }
            return InstanceData.m_totalKillsNeeded;
        }
    }

    /// <summary>
    /// Set by callers. KillsInLastSession is the kill count that SendTimeGateSession reports to the
    /// server, so it must be filled in before that call.
    /// </summary>
    public bool IsInSession { get; set; }
    public int KillsInLastSession { get; set; }

    /// <summary>
    /// Returns a default DateTime when there is no data. Otherwise the server value is converted to
    /// UTC, which makes comparisons against server time independent of the device time zone.
    /// </summary>
    public DateTime EventExpireTime
    {
        get
        {
            if (InstanceData == null)
            {
                return new DateTime();
            }
            return InstanceData.m_eventExpireDateTime.ToUniversalTime();
        }
    }

    /// <summary>
    /// Finds the local player in the participant list by handle id and caches the first match.
    /// Without data, with an empty list or without a valid local handle it returns null and caches
    /// nothing.
    /// </summary>
    public ZenvaTor.TimeGateParticipantData LocalParticipant
    {
        get
        {
            if (m_localParticipantData != null)
            {
                return m_localParticipantData;
            }
            if (InstanceData == null || InstanceData.m_participants.IsNullOrEmpty())
            {
                return null;
            }
            KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
            if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
            {
                return null;
            }
            for (int i = 0; i < InstanceData.m_participants.Count; ++i)
            {
                ZenvaTor.TimeGateParticipantData participant = InstanceData.m_participants[i];
                if (participant != null && participant.m_userHandleID == localKIUser.playerHandle.id)
                {
                    m_localParticipantData = participant;
                    break;
                }
            }
            return m_localParticipantData;
        }
    }
    /// <summary>
    /// Loads the World whose id is in the instance data through AssetCacher, falling back to the
    /// first world of the current combat planet when loading fails. It then picks the mini boss or
    /// main boss by the instance's mini-boss flag. Failures are logged on every access because
    /// nothing is cached until a mob is found.
    /// </summary>
    public EncounterAsset.Mob EnemyMobData
    {
        get
        {
            if (m_enemyMobData != null)
            {
                return m_enemyMobData;
            }
            if (InstanceData == null)
            {
                Logger.LogError(SUBSYSTEM, "GetTimeGateEnemyData - TimeGateClientData is null!");
                return null;
            }
            World world = MonoSingleton<AssetCacher>.Instance.CacheAsset<World>(InstanceData.m_worldTID, 1, AssetCacher.FlushMethod.Remove);
            if (world == null)
            {
                Logger.LogError(SUBSYSTEM, "GetTimeGateEnemyData - Unable to load World given worldTID - " + InstanceData.m_worldTID);
                // Fallback source when the cached world cannot be loaded; each link of the Game,
                // Combat and Planet chain is checked before GetFirstWorld is called.
                if (Game.instance != null && Game.instance.Combat != null && Game.instance.Combat.Planet != null)
                {
                    world = Game.instance.Combat.Planet.GetFirstWorld();
                }
            }
            if (world == null)
            {
                return null;
            }
            if (InstanceData.m_miniBoss)
            {
                m_enemyMobData = world.WorldBossData.MiniBoss;
            }
            else
            {
                m_enemyMobData = world.WorldBossData.MainBoss;
            }
            return m_enemyMobData;
        }
    }
    /// <summary>
    /// Empty string when no mob could be resolved, so UI code can bind it without a null check.
    /// </summary>
    public string EnemyMobName
    {
        get
        {
            if (EnemyMobData == null)
            {
                return String.Empty;
            }
            return EnemyMobData.m_nameOverride.Text;
        }
    }

    /// <summary>
    /// Null until a template is known; the ref-only constructor leaves it null until
    /// UpdateInstanceData finds one.
    /// </summary>
    public LocalizationText TitleText
    {
        get
        {
            if (Template == null)
            {
                return null;
            }
            return Template.TimeGateTitle;
        }
    }

	#endregion

    /// <summary>
    /// Creates an instance that knows only its reference; HasInstanceData stays false until a
    /// response passes data to UpdateInstanceData.
    /// </summary>
    public TimeGateInstance(ZenvaTor.TimeGateRef a_timeGateRef)
    {
        m_timeGateRef = a_timeGateRef;
    }
    /// <summary>
    /// Builds a fully populated instance without raising OnInstanceDataUpdated and without setting
    /// LastPollTime, and it takes the reference from the data.
    /// </summary>
    public TimeGateInstance(TimeGateTemplate a_timeGateTemplate, ZenvaTor.TimeGateDataClient a_instanceData)
    {
        m_timeGateRef = a_instanceData == null ? null : a_instanceData.m_timeGateRef;
        m_templateData = a_timeGateTemplate;
        m_instanceData = a_instanceData;
    }

    /// <summary>
    /// Returns the instance data's own list object, so any change a caller makes to it is seen by
    /// LocalParticipant and SendFriendInvites.
    /// </summary>
    public List<ZenvaTor.TimeGateParticipantData> GetParticipants()
    {
        if (InstanceData == null)
        {
            return null;
        }
        return InstanceData.m_participants;
    }

    /// <summary>
    /// Handle ids of the MVP winners; null until the server has sent reward data.
    /// </summary>
    public string GetMostKillsHandleID()
    {
        if (InstanceData == null || InstanceData.m_rewardData == null)
        {
            return null;
        }
        return InstanceData.m_rewardData.m_handleIDMostTotalKills;
    }
    public string GetLongestStreakHandleID()
    {
        if (InstanceData == null || InstanceData.m_rewardData == null)
        {
            return null;
        }
        return InstanceData.m_rewardData.m_handleIDLongestKillStreak;
    }

    /// <summary>
    /// The checks run in a fixed order. There must be data and a local participant, and the gate
    /// must not be finished or waiting to complete. A next-session time of DateTime.MinValue allows
    /// spawning at once, even before server time has ever synced. Any other value needs synced
    /// server time. For example, a next-session time ten minutes ahead returns false, and once
    /// server time reaches it exactly the method returns true.
    /// </summary>
    public bool CanSpawnTimeGate()
    {
        if (InstanceData == null)
        {
            return false;
        }
        if (LocalParticipant == null)
        {
            return false;
        }
        if (IsFinished || IsWaitingToComplete)
        {
            // Never spawns again once finished
            return false;
        }
        if (LocalParticipant.NextSessionTime == DateTime.MinValue)
        {
            // Can spawn immediately once invited
            return true;
        }
        if (!MonoSingleton<PelletixServerTime>.Instance.TimeUpdatedAtLeastOnce)
        {
            return false;
        }
        DateTime serverTime = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();
        if (LocalParticipant.NextSessionTime > serverTime)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Expects non-null data, because the template id is read from it. The caches are cleared here
    /// so that LocalParticipant and EnemyMobData recompute against the new snapshot, and the static
    /// event fires last so listeners see the new data, template and poll time.
    /// </summary>
    public void UpdateInstanceData(ZenvaTor.TimeGateDataClient a_instanceData)
    {
        m_instanceData = a_instanceData;
        m_lastPollTime = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();
        m_enemyMobData = null;
        m_localParticipantData = null;
        m_templateData = MonoSingleton<TimeGateManager>.Instance.GetTimeGateTemplate(a_instanceData.m_timeGateTID);
        // A missing template is only logged; the instance keeps the new data with a null Template,
        // and TitleText then returns null.
        if (m_templateData == null)
        {
            Logger.LogError(SUBSYSTEM, "UpdateInstanceData - Unable to get TimeGateTemplate with ID - " + a_instanceData.m_timeGateTID);
        }
        Logger.LogStatus(SUBSYSTEM, "UpdateInstance - " + this);
        if (OnInstanceDataUpdated != null)
        {
            OnInstanceDataUpdated(this);
        }
    }

    /// <summary>
    /// Raises OnInstanceDataUpdated even when the value does not change.
    /// </summary>
    public void SetInviteStatus(bool a_allow)
    {
        IsInvite = a_allow;
        if (OnInstanceDataUpdated != null)
        {
            OnInstanceDataUpdated(this);
        }
    }
    public void SetCollectStatus(bool a_allow)
    {
        IsReward = a_allow;
        if (OnInstanceDataUpdated != null)
        {
            OnInstanceDataUpdated(this);
        }
    }
    /// <summary>
    /// Purely local: it sends no server request and only raises OnTimeGateRemove, and only for a
    /// gate that has data and is currently an invite.
    /// </summary>
    public bool DenyTimeGateInvite()
    {
        if (!HasInstanceData || !IsInvite)
        {
            Logger.LogError(SUBSYSTEM, "DenyTimeGateInvite - TimeGate invite cannot be denied - " + ToString());
            return false;
        }
        HandleTimeGateRemove();
        return true;
    }
    /// <summary>
    /// Expects instance data to exist. It returns false without changing IsReward when there is no
    /// reward data or no valid local handle. Otherwise it grants each matching reward, shows them,
    /// clears IsReward and returns true, even when nothing was earned.
    /// </summary>
    public bool CollectRewards(bool a_removeOnCollect = true, bool a_csrOverrideCollectAll = false)
    {
        if (InstanceData.m_rewardData == null)
        {
            return false;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            Logger.LogError(SUBSYSTEM, "CollectRewards - Failed because localUser does not have a playerHandle");
            return false;
        }
        List<CommonDisplayData> commonDisplayDataList = new List<CommonDisplayData>();
        List<ItemAsset> itemAssetList = new List<ItemAsset>();
        // Each of the three MVP awards is checked on its own, so one player can receive several.
        // The CSR override grants all three regardless of who won them.
        if (InstanceData.m_rewardData.m_handleIDMostTotalKills == localKIUser.playerHandle.id || a_csrOverrideCollectAll)
        {
            CreateReward(InstanceData.m_rewardData.m_rewardMostTotalKills, commonDisplayDataList, itemAssetList);
        }
        if (InstanceData.m_rewardData.m_handleIDLongestKillStreak == localKIUser.playerHandle.id || a_csrOverrideCollectAll)
        {
            CreateReward(InstanceData.m_rewardData.m_rewardLongestKillStreak, commonDisplayDataList, itemAssetList);
        }
        if (InstanceData.m_rewardData.m_handleIDLastKill == localKIUser.playerHandle.id || a_csrOverrideCollectAll)
        {
            CreateReward(InstanceData.m_rewardData.m_rewardLastKill, commonDisplayDataList, itemAssetList);
            // The promo check runs only for the last-kill award, after its reward has been
            // created.
            CheckLastKillMVPPromo();
        }

        // Every progress tier whose kill requirement is met is granted, not only the highest. For
        // example, tiers at 50, 100 and 200 kills with 120 total kills grant the first two.
        foreach (ZenvaTor.TimeGateRewardData.RewardProgress rewardProgress in InstanceData.m_rewardData.m_rewardProgress)
        {
            if (InstanceData.m_totalKillsAcquired >= rewardProgress.m_killsRequired || a_csrOverrideCollectAll)
            {
                CreateReward(rewardProgress.m_reward, commonDisplayDataList, itemAssetList);
            }
        }

        // Guild points are shown only when the local participant earned more than zero and the
        // player currently has local guild info.
        if (LocalParticipant != null && LocalParticipant.m_earnedGuildPoints > 0 && EverGuildManager.Instance().LocalGuildInfo != null)
        {
            commonDisplayDataList.Add(MonoSingleton<GameClient>.Instance.ClientConstants.GuildPointTemplate.GetGuildPointDisplayData(LocalParticipant.m_earnedGuildPoints));
        }
        // Display entries and item assets go to the same popup through two Init overloads, so a
        // mixed reward calls Init twice. When both lists are empty, a single OK dialog shows the
        // manager's no-awards text instead.
        if (commonDisplayDataList.CountOrZero() > 0 || itemAssetList.CountOrZero() > 0)
        {
            RandomItemPackPopUp randomItemPackPopUp = RandomItemPackPopUp.Create(RandomItemPackPopUp.PopupType.TIME_GATE);
            if (randomItemPackPopUp != null)
            {
                if (commonDisplayDataList.CountOrZero() > 0)
                {
                    randomItemPackPopUp.Init(commonDisplayDataList);
                }
                if (itemAssetList.CountOrZero() > 0)
                {
                    randomItemPackPopUp.Init(itemAssetList);
                }
            }
        }
        else
        {
            GenericPopupControl.DisplayWindow(null, MonoSingleton<TimeGateManager>.Instance.CollectNoAwardsText.Text, GenericPopupControl.ButtonType.OK);
        }
        // Clearing the collect flag raises OnInstanceDataUpdated before any collect or removal
        // handling happens.
        SetCollectStatus(false);
        // Callers that want to keep the gate listed after collecting pass false; then neither the
        // owner's friend invites nor OnTimeGateCollect happen.
        if (a_removeOnCollect)
        {
            HandleTimeGateCollect();
        }
        return true;
    }
    /// <summary>
    /// Sends the reward through the store creator for its id and sorts the result by creator type.
    /// An item pack's List&lt;int&gt; of template ids becomes ItemAssets, a single item becomes one
    /// ItemAsset, and anything else becomes display data with the quantity overwritten by the
    /// reward quantity. It returns false only when no creator exists; a result of the wrong type is
    /// logged but still returns true.
    /// </summary>
    private bool CreateReward(ZenvaTor.TimeGateRewardData.Reward a_reward, List<CommonDisplayData> a_displayList, List<ItemAsset> a_itemList)
    {
        EverStoreCreator creator = EverStoreManager.GetCreator(a_reward.m_rewardID);
        if (creator == null)
        {
            Logger.LogError(SUBSYSTEM, "CreateReward - Failed to GetCreator for - " + a_reward.m_rewardID);
            return false;
        }
        // The reward quantity is passed to the creator here and, on the display-data branch, also
        // written into each display entry.
        Store.Creator.StoreCreateParams createParams = new Store.Creator.StoreCreateParams(a_reward.m_quantity);
        object rewardObject = creator.Create(createParams);
        if (creator is ItemPackCreator)
        {
            ItemPackCreator itemPackCreator = creator as ItemPackCreator;
            List<int> itemTIDList = rewardObject as List<int>;
            if (itemTIDList == null)
            {
                Logger.LogError(SUBSYSTEM, "CreateReward - Expected ItemPackCreator object type of List<int> - " + rewardObject);
            }
            else
            {
                List<ItemAsset> itemAssetList = itemPackCreator.ConvertTIDListToItemAssetList(itemTIDList);
                a_itemList.AddRange(itemAssetList);
            }
        }
        else if (creator is ItemCreator)
        {
            ItemAsset item = rewardObject as ItemAsset;
            if (item == null)
            {
                Logger.LogError(SUBSYSTEM, "CreateReward - Expected ItemCreator object type of ItemAsset - " + rewardObject);
            }
            else
            {
                a_itemList.Add(item);
            }
        }
        else
        {
            List<CommonDisplayData> commonDisplayDataList = creator.GetDisplayData(rewardObject);
            foreach (CommonDisplayData commonDisplayData in commonDisplayDataList)
            {
                commonDisplayData.m_quantity = a_reward.m_quantity;
            }
            a_displayList.AddRange(commonDisplayDataList);
        }
        return true;
    }
    /// <summary>
    /// Builds preview display data without creating anything, by passing null to the creator. It
    /// returns an empty list rather than null when the creator is missing, so callers can iterate
    /// directly.
    /// </summary>
    public List<CommonDisplayData> GetRewardDisplayData(ZenvaTor.TimeGateRewardData.Reward a_reward)
    {
        List<CommonDisplayData> commonDisplayDataList = new List<CommonDisplayData>();
        EverStoreCreator creator = EverStoreManager.GetCreator(a_reward.m_rewardID);
        if (creator == null)
        {
            Logger.LogError(SUBSYSTEM, "GetRewardDisplayData - Failed to GetCreator for - " + a_reward.m_rewardID);
            return commonDisplayDataList;
        }
        commonDisplayDataList = creator.GetDisplayData(null);
        foreach (CommonDisplayData commonDisplayData in commonDisplayDataList)
        {
            commonDisplayData.m_quantity = a_reward.m_quantity;
        }
        return commonDisplayDataList;
    }

    /// <summary>
    /// Runs only when crown codes are enabled in the client constants. For each last-hit trigger,
    /// any earlier "received" mark is cleared first, including for triggers with an empty Event
    /// name, which are then skipped. A trigger whose window contains the current server time (both
    /// ends inclusive) is marked pending and posted to the marketing manager.
    /// </summary>
    private void CheckLastKillMVPPromo()
    {
        if(!MonoSingleton<GameClient>.Instance.ClientConstants.CrownCodesEnabled) 
        {
            return;
        }
        
        DateTime serverTime = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();
        foreach(ClientConstants.LastHitCrownCodeTrigger trigger in MonoSingleton<GameClient>.Instance.ClientConstants.LastHitCrownCodeTriggers)
        {
            if(PersistedSingleton<UserSettings>.Instance().CrownCodeReceived(trigger)) 
            {
                PersistedSingleton<UserSettings>.Instance().RemoveCrownCodeFromReceived(trigger);
            }

            if(string.IsNullOrEmpty(trigger.Event))
            {
                continue;
            }

            if(serverTime >= trigger.StartDateTime && serverTime <= trigger.EndDateTime)
            {
                PersistedSingleton<UserSettings>.Instance().MarkCrownCodePending(trigger);
                MonoSingleton<MarketingManager>.Instance.PostPromoEvent(trigger);
            }
        }
    }

    /*
     * GetTimeGateServerData
     *  Retrieves the current TimeGateInstance data from the server
     * @return [bool] true if the server request succeeds
     */
    public bool GetTimeGateServerData(Action<ZenvaTor.GetTimeGateResponse.Status> OnGetTimeGateCallback = null)
    {
        // A true result means only that the request was handed to KIServiceClient; the server's
        // answer arrives later in HandleGetTimeGateResponse, and a second call before then returns
        // false.
        if (m_requestingGetTimeGate)
        {
            return false;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            return false;
        }
        if (Reference == null)
        {
            Logger.LogError(SUBSYSTEM, "GetTimeGateServerData - TimeGateReference is null - " + this);
            return false;
        }

        ZenvaTor.GetTimeGateRequest request = new ZenvaTor.GetTimeGateRequest();
        request.m_timeGateRef = Reference;
        // The request carries the local handle and guild id as well as the reference.
        request.m_userHandleID = localKIUser.playerHandle.id;
        request.m_userGuildID = EverGuildManager.Instance().LocalGuildID;
        var dictArgs = new Dictionary<string, object>();
        dictArgs.Add("a_data", request);
        Logger.LogStatus(SUBSYSTEM, String.Format("GetTimeGateServerData - Request[{0}]", request));

        // The callback and busy flag are set before sending so that a response handled straight
        // away still finds them. If the hand-off fails, the flag is reset and the stored callback
        // is not invoked; the caller learns of it only from the false return.
        m_getTimeGateCallback = OnGetTimeGateCallback;
        m_requestingGetTimeGate = true;

        if (!KIServiceClient.Request("TimeGatesAPI/GetTimeGate", dictArgs, HandleGetTimeGateResponse))
        {
            m_requestingGetTimeGate = false;
            return false;
        }

        return true;
    }
    /*
     * JoinTimeGateEvent
     *  Requests to join this specific TimeGateInstance
     * @return [bool] true if the server request succeeds
     */
    public bool JoinTimeGateEvent(Action<ZenvaTor.JoinTimeGateResponse.Status> OnJoinTimeGateCallback = null)
    {
        // The refusals are logged at status level rather than as errors, since repeated taps and
        // full slots are expected.
        if (m_requestingJoinTimeGate)
        {
            Logger.LogStatus(SUBSYSTEM, "JoinTimeGateEvent already requesting a join");
            return false;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            Logger.LogStatus(SUBSYSTEM, "JoinTimeGateEvent local user is null");
            return false;
        }
        // Owners cannot join their own gate, and joining requires a pending invite; both are
        // checked locally before any server traffic.
        if (IsOwner || !IsInvite)
        {
            Logger.LogStatus(SUBSYSTEM, "JoinTimeGateEvent IsOwner or !IsInvite is true");
            return false;
        }
        // The TimeGateManager cap is checked on the client, so a player at the limit never sends
        // the join.
        if (MonoSingleton<TimeGateManager>.Instance.IsAtMaxActiveTimeGates())
        {
            Logger.LogStatus(SUBSYSTEM, "JoinTimeGateEvent - Cannot join because we are at our max active TimeGates - " + MonoSingleton<TimeGateManager>.Instance.MaxActiveTimeGatesAllowed);
            return false;
        }

        ZenvaTor.JoinTimeGateRequest request = new ZenvaTor.JoinTimeGateRequest();
        request.m_joinHandleID = localKIUser.playerHandle.id;
        request.m_joinGuildID = EverGuildManager.Instance().LocalGuildID;
        request.m_timeGateRef = Reference;
        var dictArgs = new Dictionary<string, object>();
        dictArgs.Add("a_data", request);
        Logger.LogStatus(SUBSYSTEM, String.Format("JoinTimeGateEvent - Request[{0}]", request));

        m_joinTimeGateCallback = OnJoinTimeGateCallback;
        m_requestingJoinTimeGate = true;

        if (!KIServiceClient.Request("TimeGatesAPI/JoinTimeGate", dictArgs, HandleJoinTimeGateResponse))
        {
            m_requestingJoinTimeGate = false;
            Logger.LogStatus(SUBSYSTEM, "Unable to send request to Server");
            return false;
        }

        Logger.LogStatus(SUBSYSTEM, "JoinTimeGateEvent request successfully sent to server");
        return true;
    }

    /*
     * StartTimeGateSession
     *  Begins a Session for this joined TimeGateInstance. Must be called prior
     *  to spawning any creatures that should count as kills for this TimeGate
     * @return [bool] true if the server request succeeds
     */
    public bool StartTimeGateSession(Action<ZenvaTor.StartTimeGateSessionResponse.Status> OnStartSessionTimeGateCallback = null)
    {
        Logger.LogStatus(SUBSYSTEM, "StartTimeGateSession - started");
        // On success the server answer goes to HandleStartTimeGateSessionResponse, which removes
        // the gate only on FAIL_INVALID_TIMEGATE.
        if (m_requestingStartSession)
        {
            Logger.LogStatus(SUBSYSTEM, "StartTimeGateSession already requesting a join");
            return false;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            Logger.LogStatus(SUBSYSTEM, "StartTimeGateSession local user is null");
            return false;
        }

        ZenvaTor.StartTimeGateSessionRequest request = new ZenvaTor.StartTimeGateSessionRequest();
        request.m_timeGateRef = m_timeGateRef;
        request.m_userHandleID = localKIUser.playerHandle.id;
        request.m_userGuildID = EverGuildManager.Instance().LocalGuildID;
        Logger.LogStatus(SUBSYSTEM, String.Format("StartTimeGateSession - Request[{0}]", request));
        var dictArgs = new Dictionary<string, object>();
        dictArgs.Add("a_data", request);

        m_startSessionTimeGateCallback = OnStartSessionTimeGateCallback;
        m_requestingStartSession = true;

        if (!KIServiceClient.Request("TimeGatesAPI/StartTimeGateSession", dictArgs, HandleStartTimeGateSessionResponse))
        {
            m_requestingStartSession = false;
            Logger.LogStatus(SUBSYSTEM, "StartTimeGateSession unable to send request to server");
            return false;
        }
        Logger.LogStatus(SUBSYSTEM, "StartTimeGateSession - completed normally");
        return true;
    }
    /*
     * SendTimeGateSession
     *  Ends the Session for this TimeGateInstance. Sends all the kills that occured 
     *  during the Session to the server.
     * @return [bool] true if the server request succeeds
     */
    public bool SendTimeGateSession(Action<ZenvaTor.SendTimeGateSessionResponse.Status, TimeGateInstance> OnSessionTimeGateCallback = null)
    {
        // The response handler clears RequestingSendSession, which is public so callers can wait
        // for an in-flight send before starting another session.
        if (m_requestingSendSession)
        {
            return false;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            return false;
        }

        ZenvaTor.SendTimeGateSessionRequest request = new ZenvaTor.SendTimeGateSessionRequest();
        request.m_timeGateRef = m_timeGateRef;
        request.m_userHandleID = localKIUser.playerHandle.id;
        request.m_userGuildID = EverGuildManager.Instance().LocalGuildID;
        // The kill count comes from KillsInLastSession, so the caller must set it before calling.
        request.m_killsInSession = KillsInLastSession;
        Logger.LogStatus(SUBSYSTEM, String.Format("SendTimeGateSession - Request[{0}]", request));

        var dictArgs = new Dictionary<string, object>();
        dictArgs.Add("a_data", request);

        m_sendSessionTimeGateCallback = OnSessionTimeGateCallback;
        m_requestingSendSession = true;

        if (!KIServiceClient.Request("TimeGatesAPI/SendTimeGateSession", dictArgs, HandleSendTimeGateSessionResponse))
        {
            m_requestingSendSession = false;
            return false;
        }
        return true;
    }
    /*
     * ResetTimeGateSession
     *  Requests to reset the Time Gate cool down/session count.
     * @return [bool] true if the server request succeeds
     */
    public bool ResetTimeGateSession(bool a_resetCooldown, bool a_resetSessions, Action<ZenvaTor.ResetTimeGateSessionResponse.Status> OnResetSessionCallback = null)
    {
        // Both flags are passed through as given; the server decides what each reset does.
        if (m_requestingResetSession)
        {
            return false;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            return false;
        }

        ZenvaTor.ResetTimeGateSessionRequest request = new ZenvaTor.ResetTimeGateSessionRequest();
        request.m_timeGateRef = m_timeGateRef;
        request.m_userHandleID = localKIUser.playerHandle.id;
        request.m_resetCooldown = a_resetCooldown;
        request.m_resetSessions = a_resetSessions;
        Logger.LogStatus(SUBSYSTEM, String.Format("ResetTimeGateSession - Request[{0}]", request));

        var dictArgs = new Dictionary<string, object>();
        dictArgs.Add("a_data", request);

        m_resetSessionTimeGateCallback = OnResetSessionCallback;
        m_requestingResetSession = true;

        if (!KIServiceClient.Request("TimeGatesAPI/ResetTimeGateSession", dictArgs, HandleResetTimeGateSessionResponse))
        {
            m_requestingResetSession = false;
            return false;
        }
        return true;
    }
    /*
     * InviteTimeGateUsers
     *  Requests that users be invited to join this TimeGateInstance.
     * @param a_users [List<KIWrapUser>] List of user handles to invite
     * @return [bool] true if the server request succeeds
     */
    public bool InviteTimeGateUsers(List<KIWrapUser> a_users, Action<ZenvaTor.InviteTimeGateResponse.Status> OnInviteTimeGateCallback = null)
    {
        if (m_requestingInviteUsers)
        {
            return false;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            return false;
        }

        ZenvaTor.InviteTimeGateRequest request = new ZenvaTor.InviteTimeGateRequest();
        request.m_timeGateRef = m_timeGateRef;
        request.m_userHandleID = localKIUser.playerHandle.id;
        // Analytics are recorded for every list entry before the null checks. Each valid user then
        // goes into exactly one list: AP_FACEBOOK account friends first, then recommended friends,
        // and otherwise the KI friends list.
        for (int i = 0; i < a_users.CountOrZero(); ++i)
        {
            KIWrapUser user = a_users[i];
            // NextGenMarketing: Track TimeGate Invites
            EverAnalytics.TimeGateInviteSent(m_timeGateRef, user);

            if (user != null && user.playerHandle != null)
            {
                // Determine which list to put the player in
                if (localKIUser.playerHandle.HasAccountFriend(user, AuthenProvider.AP_FACEBOOK))
                {
                    request.m_facebookFriendsToInvite.Add(user.playerHandle.id);
                }
                else if (LocalPlayerHandle.HasRecommendedFriend(user))
                {
                    request.m_recFriendsToInvite.Add(user.playerHandle.id);
                }
                else
                {
                    request.m_kiFriendsToInvite.Add(user.playerHandle.id);
                }
            }
        }
        // When no entry produced an id, for example all entries were null or had no player handle,
        // the method logs and returns false before touching the busy flag or the callback.
        if (request.m_kiFriendsToInvite.Count == 0 && request.m_facebookFriendsToInvite.Count == 0 && request.m_recFriendsToInvite.Count == 0)
        {
            Logger.LogError(SUBSYSTEM, "InviteTimeGateUsers - No valid requested users out of - " + a_users.CountOrZero());
            return false;
        }
        Logger.LogStatus(SUBSYSTEM, String.Format("InviteTimeGateUsers - Request[{0}]", request));

        var dictArgs = new Dictionary<string, object>();
        dictArgs.Add("a_data", request);

        m_inviteTimeGateCallback = OnInviteTimeGateCallback;
        m_requestingInviteUsers = true;

        if (!KIServiceClient.Request("TimeGatesAPI/InviteTimeGate", dictArgs, HandleInviteTimeGateResponse))
        {
            m_requestingInviteUsers = false;
            return false;
        }

        return true;
    }
    /*
     * CSRTimeGateCleanUp
     *  Generic CSR request that updates when the cleanup happens. Intended to
     *  clean up any stale TimeGates that are stuck.
     * @return [bool] returns true if server request succeeds
     */
    public static bool CSRTimeGateCleanUpTime(int a_days, int a_hours, int a_minutes, Action<ZenvaTor.CSRTimeGateResponse.Status> OnCSRTimeGateCallback = null)
    {
        // Static and unguarded: there is no busy flag and no local-user check. Null is passed as
        // the response handler, so nothing here processes the reply and the result only says
        // whether the request was handed off.
        ZenvaTor.CSRTimeGateCleanUpRequest request = new ZenvaTor.CSRTimeGateCleanUpRequest();
        request.m_days = a_days;
        request.m_hours = a_hours;
        request.m_minutes = a_minutes; 
        Logger.LogStatus(SUBSYSTEM, String.Format("CSRTimeGateCleanUp - Request[{0}]", request));

        var dictArgs = new Dictionary<string, object>();
        dictArgs.Add("a_data", request);

        return KIServiceClient.Request("TimeGatesAPI/CSRSetTimeGateCleanUpTime", dictArgs, null);
    }
    /*
     * CSRTimeGate
     *  Generic CSR request that can update the CurrentKills, ExpireDateTime, etc.
     *  Update our local data then update the local TimeGateInstance
     * @return [bool] true if the server request succeeds, false otherwise
     */
    public bool CSRTimeGate(bool a_forceComplete, Action<ZenvaTor.CSRTimeGateResponse.Status> OnCSRTimeGateCallback = null)
    {
        if (m_requestingCSRTimeGate)
        {
            return false;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            return false;
        }

        ZenvaTor.CSRTimeGateRequest request = new ZenvaTor.CSRTimeGateRequest();
        request.m_timeGateRef = m_timeGateRef;
        request.m_userHandleID = localKIUser.playerHandle.id;
        // The force-complete flag is passed to the server as given; any state change returns
        // through HandleCSRTimeGateResponse and UpdateInstanceData.
        request.m_forceComplete = a_forceComplete;
        Logger.LogStatus(SUBSYSTEM, String.Format("CSRTimeGate - Request[{0}]", request));

        var dictArgs = new Dictionary<string, object>();
        dictArgs.Add("a_data", request);

        m_csrTimeGateCallback = OnCSRTimeGateCallback;
        m_requestingCSRTimeGate = true;

        if (!KIServiceClient.Request("TimeGatesAPI/CSRTimeGate", dictArgs, HandleCSRTimeGateResponse))
        {
            m_requestingCSRTimeGate = false;
            return false;
        }

        return true;
    }

	#region Response Handlers

    /// <summary>
    /// Every handler follows the same order. It clears its busy flag, maps a null or undecodable
    /// reply to an error status, applies any returned data, reacts to a few statuses and finally
    /// calls the stored callback. Applying data before the status switch lets the removal listeners
    /// and the callback see the refreshed state.
    /// </summary>
    private void HandleGetTimeGateResponse(KIServiceClient.ServiceResponse a_response)
    {
        m_requestingGetTimeGate = false;
        if (a_response == null)
        {
            SendGetTimeGateCallback(ZenvaTor.GetTimeGateResponse.Status.SERVER_RESPONSE_NULL);
            return;
        }
        ZenvaTor.GetTimeGateResponse response = ClientAPI.ValidateResponse<ZenvaTor.GetTimeGateResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the GetTimeGateResponse from response - " + a_response);
            SendGetTimeGateCallback(ZenvaTor.GetTimeGateResponse.Status.SERVER_RESPONSE_DATA_NULL);
            return;
        }
        Logger.LogStatus(SUBSYSTEM, String.Format("HandleGetTimeGateResponse - Response[{0}]", response));

        if (response.m_timeGateData != null)
        {
            UpdateInstanceData(response.m_timeGateData);
        }

        switch (response.m_status)
        {
            // With no data returned, a ping decides what happens: the gate is removed only if the
            // server turns out to be reachable, so a network outage does not drop gates.
            case ZenvaTor.GetTimeGateResponse.Status.NO_DATA_TO_LOAD:
            {
                MonoSingleton<LoginManager>.Instance.PingServer(ServerConnectionPing);
                break;
            }
            case ZenvaTor.GetTimeGateResponse.Status.TIMEGATE_DOES_NOT_EXIST:
            {
                HandleTimeGateRemove();
                break;
            }
            // On success, an invite whose gate is already finished or waiting to complete is
            // removed from display. Joined or owned gates are kept whatever their state.
            case ZenvaTor.GetTimeGateResponse.Status.OP_SUCCESS:
            {
                bool shouldDeleteInvite = false;
                if (IsInvite)
                {
                    shouldDeleteInvite = (IsFinished || IsWaitingToComplete);
                }
                if (shouldDeleteInvite)
                {
                    Logger.LogStatus(SUBSYSTEM, "Removing TimeGate from display list\n" + response.m_timeGateData.ToString());
                    HandleTimeGateRemove();
                }
                break;
            }
        }
        // The callback runs after any removal event, so callers receive the status after listeners
        // have already reacted.
        SendGetTimeGateCallback(response.m_status);
    }
    /// <summary>
    /// A successful ping is overridden to failure for the no-connection and limited WiFi or mobile
    /// reachability states; only a real, unrestricted connection leads to removal.
    /// </summary>
    private void ServerConnectionPing(PingService a_ping, ReachabilityStatus a_status)
    {
        bool pingSuccess = a_ping.IsSuccessful;
        switch (a_status)
        {
            case ReachabilityStatus.No_Connection:
            case ReachabilityStatus.WiFi_Limited:
            case ReachabilityStatus.Mobile_Limited:
            {
                pingSuccess = false;
                break;
            }
        }
        if (pingSuccess)
        {
            // If we are connected to the server, then the TimeGate was invalid and should be removed 
            HandleTimeGateRemove();
        }
    }
    private void HandleJoinTimeGateResponse(KIServiceClient.ServiceResponse a_response)
    {
        Logger.LogStatus(SUBSYSTEM, "HandleJoinTimeGateResponse - started");
        // Both a null reply and a decode failure report ERROR to the callback.
        m_requestingJoinTimeGate = false;
        if (a_response == null)
        {
            Logger.LogStatus(SUBSYSTEM, "HandleJoinTimeGateResponse - response is null");
            SendJoinTimeGateCallback(ZenvaTor.JoinTimeGateResponse.Status.ERROR);
            return;
        }
        ZenvaTor.JoinTimeGateResponse response = ClientAPI.ValidateResponse<ZenvaTor.JoinTimeGateResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the JoinTimeGateResponse from response - " + a_response);
            SendJoinTimeGateCallback(ZenvaTor.JoinTimeGateResponse.Status.ERROR);
            return;
        }
        Logger.LogStatus(SUBSYSTEM, String.Format("HandleJoinTimeGateResponse - Response[{0}]", response));

        if (response.m_timeGateData != null)
        {
            UpdateInstanceData(response.m_timeGateData);
        }

        // SUCCESS clears the invite and raises OnTimeGateJoin. The invalid, complete and full
        // failures remove the gate. Any other status only reaches the callback.
        switch (response.m_status)
        {
            case ZenvaTor.JoinTimeGateResponse.Status.SUCCESS:
            {
                HandleTimeGateJoin();
                break;
            }
            case ZenvaTor.JoinTimeGateResponse.Status.FAIL_INVALID:
            case ZenvaTor.JoinTimeGateResponse.Status.FAIL_COMPLETE:
            case ZenvaTor.JoinTimeGateResponse.Status.FAIL_FULL:
            {
                HandleTimeGateRemove();
                break;
            }
        }
        Logger.LogStatus(SUBSYSTEM, "HandleJoinTimeGateResponse - response processed calling callback");
        SendJoinTimeGateCallback(response.m_status);
        Logger.LogStatus(SUBSYSTEM, "HandleJoinTimeGateResponse - completed");
    }
    private void HandleStartTimeGateSessionResponse(KIServiceClient.ServiceResponse a_response)
    {
        // Start-session replies refresh the data; only an invalid-time-gate status triggers
        // removal.
        m_requestingStartSession = false;
        if (a_response == null)
        {
            StartTimeGateSessionCallback(ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_SERVER_RESPONSE_NULL);
            return;
        }
        ZenvaTor.StartTimeGateSessionResponse response = ClientAPI.ValidateResponse<ZenvaTor.StartTimeGateSessionResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the StartTimeGateSessionResponse from response - " + a_response);
            StartTimeGateSessionCallback(ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_SERVER_RESPONSE_DATA_NULL);
            return;
        }
        Logger.LogStatus(SUBSYSTEM, String.Format("HandleStartTimeGateSessionResponse - Response[{0}]", response));

        if (response.m_timeGateData != null)
        {
            UpdateInstanceData(response.m_timeGateData);
        }

        switch (response.m_status)
        {
            case ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_INVALID_TIMEGATE:
            {
                HandleTimeGateRemove();
                break;
            }
        }

        StartTimeGateSessionCallback(response.m_status);
    }
    private void HandleSendTimeGateSessionResponse(KIServiceClient.ServiceResponse a_response)
    {
        // Clearing this flag first makes RequestingSendSession false before any listener or
        // callback runs.
        m_requestingSendSession = false;
        if (a_response == null)
        {
            Logger.LogError(SUBSYSTEM, "Null response");
            SendTimeGateSessionCallback(ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_SERVER_RESPONSE_NULL);
            return;
        }
        ZenvaTor.SendTimeGateSessionResponse response = ClientAPI.ValidateResponse<ZenvaTor.SendTimeGateSessionResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the SendTimeGateSessionResponse from response - " + a_response);
            SendTimeGateSessionCallback(ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_SERVER_RESPONSE_DATA_NULL);
            return;
        }
        Logger.LogStatus(SUBSYSTEM, String.Format("HandleSendTimeGateSessionResponse - Response[{0}]", response));

        if (response.m_timeGateData != null)
        {
            UpdateInstanceData(response.m_timeGateData);
        }

        // Status NONE raises OnTimeGateSession, while a missing gate raises OnTimeGateRemove.
        // Other statuses only reach the callback together with this instance.
        switch (response.m_status)
        {
            case ZenvaTor.SendTimeGateSessionResponse.Status.NONE:
            {
                HandleTimeGateSession();
                break;
            }
            case ZenvaTor.SendTimeGateSessionResponse.Status.ERROR_TIME_GATE_DOES_NOT_EXIST:
            {
                HandleTimeGateRemove();
                break;
            }
        }
        SendTimeGateSessionCallback(response.m_status);
    }
    private void HandleResetTimeGateSessionResponse(KIServiceClient.ServiceResponse a_response)
    {
        // Null and undecodable replies both report ERROR; only FAIL_INVALID removes the gate.
        m_requestingResetSession = false;
        if (a_response == null)
        {
            ResetTimeGateSessionCallback(ZenvaTor.ResetTimeGateSessionResponse.Status.ERROR);
            return;
        }
        ZenvaTor.ResetTimeGateSessionResponse response = ClientAPI.ValidateResponse<ZenvaTor.ResetTimeGateSessionResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the ResetTimeGateSessionResponse from response - " + a_response);
            ResetTimeGateSessionCallback(ZenvaTor.ResetTimeGateSessionResponse.Status.ERROR);
            return;
        }
        Logger.LogStatus(SUBSYSTEM, String.Format("HandleSendTimeGateSessionResponse - Response[{0}]", response));

        if (response.m_timeGateData != null)
        {
            UpdateInstanceData(response.m_timeGateData);
        }

        switch (response.m_status)
        {
            case ZenvaTor.ResetTimeGateSessionResponse.Status.FAIL_INVALID:
            {
                HandleTimeGateRemove();
                break;
            }
        }

        ResetTimeGateSessionCallback(response.m_status);
    }
    private void HandleInviteTimeGateResponse(KIServiceClient.ServiceResponse a_response)
    {
        // Invite replies may carry refreshed data, for example an updated participant list, which
        // UpdateInstanceData applies before the status is handled.
        m_requestingInviteUsers = false;
        if (a_response == null)
        {
            SendInviteTimeGateCallback(ZenvaTor.InviteTimeGateResponse.Status.ERROR);
            return;
        }
        ZenvaTor.InviteTimeGateResponse response = ClientAPI.ValidateResponse<ZenvaTor.InviteTimeGateResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the HandleInviteTimeGateResponse from response - " + a_response);
            SendInviteTimeGateCallback(ZenvaTor.InviteTimeGateResponse.Status.ERROR);
            return;
        }
        Logger.LogStatus(SUBSYSTEM, String.Format("HandleInviteTimeGateResponse - Response[{0}]", response));

        if (response.m_timeGateData != null)
        {
            UpdateInstanceData(response.m_timeGateData);
        }

        switch (response.m_status)
        {
            case ZenvaTor.InviteTimeGateResponse.Status.FAIL_INVALID:
            {
                HandleTimeGateRemove();
                break;
            }
        }

        SendInviteTimeGateCallback(response.m_status);
    }
    private void HandleCSRTimeGateResponse(KIServiceClient.ServiceResponse a_response)
    {
        // A CSR reply carrying data goes through UpdateInstanceData like any other, so forced
        // completion shows up in IsFinished and the related state flags.
        m_requestingCSRTimeGate = false;
        if (a_response == null)
        {
            CSRTimeGateCallback(ZenvaTor.CSRTimeGateResponse.Status.ERROR);
            return;
        }
        ZenvaTor.CSRTimeGateResponse response = ClientAPI.ValidateResponse<ZenvaTor.CSRTimeGateResponse>(a_response);
        if (response == null)
        {
            Logger.LogError(SUBSYSTEM, "Failed to decode the CSRTimeGateResponse from response - " + a_response);
            CSRTimeGateCallback(ZenvaTor.CSRTimeGateResponse.Status.ERROR);
            return;
        }
        Logger.LogStatus(SUBSYSTEM, String.Format("HandleCSRTimeGateResponse - Response[{0}]", response));

        if (response.m_timeGateData != null)
        {
            UpdateInstanceData(response.m_timeGateData);
        }

        switch (response.m_status)
        {
            case ZenvaTor.CSRTimeGateResponse.Status.FAIL_INVALID:
            {
                HandleTimeGateRemove();
                break;
            }
        }

        CSRTimeGateCallback(response.m_status);
    }

    #endregion

    #region Response Callback

    /// <summary>
    /// Each helper invokes its callback at most once and then clears the field, so a late or
    /// repeated response with no stored callback is silently ignored.
    /// </summary>
    private void SendGetTimeGateCallback(ZenvaTor.GetTimeGateResponse.Status a_status)
    {
        if (m_getTimeGateCallback != null)
        {
            m_getTimeGateCallback(a_status);
            m_getTimeGateCallback = null;
        }
    }
    private void SendJoinTimeGateCallback(ZenvaTor.JoinTimeGateResponse.Status a_status)
    {
        if (m_joinTimeGateCallback != null)
        {
            m_joinTimeGateCallback(a_status);
            m_joinTimeGateCallback = null;
        }
    }
    private void StartTimeGateSessionCallback(ZenvaTor.StartTimeGateSessionResponse.Status a_status)
    {
        if (m_startSessionTimeGateCallback != null)
        {
            m_startSessionTimeGateCallback(a_status);
            m_startSessionTimeGateCallback = null;
        }
    }
    private void SendTimeGateSessionCallback(ZenvaTor.SendTimeGateSessionResponse.Status a_status)
    {
        if (m_sendSessionTimeGateCallback != null)
        {
            // The instance is passed along so a shared handler can tell which gate finished its
            // session.
            m_sendSessionTimeGateCallback(a_status, this);
            m_sendSessionTimeGateCallback = null;
        }
    }
    private void ResetTimeGateSessionCallback(ZenvaTor.ResetTimeGateSessionResponse.Status a_status)
    {
        if (m_resetSessionTimeGateCallback != null)
        {
            m_resetSessionTimeGateCallback(a_status);
            m_resetSessionTimeGateCallback = null;
        }
    }
    private void SendInviteTimeGateCallback(ZenvaTor.InviteTimeGateResponse.Status a_status)
    {
        if (m_inviteTimeGateCallback != null)
        {
            m_inviteTimeGateCallback(a_status);
            m_inviteTimeGateCallback = null;
        }
    }
    private void CSRTimeGateCallback(ZenvaTor.CSRTimeGateResponse.Status a_status)
    {
        if (m_csrTimeGateCallback != null)
        {
            m_csrTimeGateCallback(a_status);
            m_csrTimeGateCallback = null;
        }
    }

    #endregion

	#region Handlers
	/// <summary>
	/// Public way to raise OnTimeGateRemove without any server request.
	/// </summary>
	public void DeleteTimeGate()
	{
		HandleTimeGateRemove();
	}

    /// <summary>
    /// This class keeps no list of gates itself; it only notifies OnTimeGateRemove subscribers.
    /// </summary>
    private void HandleTimeGateRemove()
    {
        if (OnTimeGateRemove != null)
        {
            OnTimeGateRemove(this);
        }
    }
    /// <summary>
    /// The invite is cleared first, so OnInstanceDataUpdated fires before OnTimeGateJoin and join
    /// listeners already see IsInvite as false.
    /// </summary>
    private void HandleTimeGateJoin()
    {
        SetInviteStatus(false);

        if (OnTimeGateJoin != null)
        {
            OnTimeGateJoin(this);
        }
    }
    private void HandleTimeGateSession()
    {
        if (OnTimeGateSession != null)
        {
            OnTimeGateSession(this);
        }
    }
    private void HandleTimeGateCollect()
    {
        // Friend invites go out before OnTimeGateCollect, while the instance data and participant
        // list are still in place.
        if (IsOwner)
        {
            SendFriendInvites();
        }

        if (OnTimeGateCollect != null)
        {
            OnTimeGateCollect(this);
        }
    }

    /*
     * SendFriendInvites
     *  When the owner of the TimeGateInstance collects, send friend invites to all the 
     *  other participants to connect on Player Handle
     */
    private void SendFriendInvites()
    {
        // Guards against non-owners and missing data. It collects the handle ids of all other
        // participants, loads those users asynchronously, and in the completion sends a friend
        // request only to loaded users who are not already friends of the local handle.
        if (!IsOwner)
        {
            Logger.LogError(SUBSYSTEM, "SendFriendInvites - Called on a TimeGate that is not owned by the user - " + this);
            return;
        }
        if (!HasInstanceData)
        {
            Logger.LogError(SUBSYSTEM, "SendFriendInvites - Cannot send because InstanceData is null - " + this);
            return;
        }
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localKIUser == null || localKIUser.playerHandle == null || localKIUser.playerHandle.isValidHandle == false)
        {
            return;
        }
        List<string> ids = new List<string>();
        for (int i = 0; i < InstanceData.m_participants.CountOrZero(); ++i)
        {
            ZenvaTor.TimeGateParticipantData participant = InstanceData.m_participants[i];
            if (participant != null && participant.m_userHandleID != localKIUser.playerHandle.id)
            {
                ids.Add(participant.m_userHandleID);
            }
        }
        if (ids.IsNullOrEmpty())
        {
            return;
        }
        // The local user found above is used again inside the asynchronous completion, so requests
        // go from the handle that was signed in when collection happened.
        MonoSingleton<EverUserManager>.Instance.LoadUsers(ids.ToArray(), delegate(KIWrapUser[] a_users) 
        {
            for (int i = 0; i < a_users.CountOrZero(); ++i)
            {
                KIWrapUser user = a_users[i];
                if (user != null)
                {
                    if (!localKIUser.playerHandle.HasFriend(user))
                    {
                        localKIUser.playerHandle.SendFriendRequest(user, null);
                    }
                }
            }
        });
    }
	#endregion

    /// <summary>
    /// Used in the log messages throughout, so it prints the reference, template and instance data
    /// together.
    /// </summary>
    public override string ToString()
    {
        return String.Format("TimeGateInstance - Ref[{0}] Template[{1}] Instance[{2}]", m_timeGateRef, m_templateData, InstanceData);
    }
}
