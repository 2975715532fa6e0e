/*
 * Caches per-friend server data, posts the local player's stats, batches friend-data refreshes,
 * and routes friend requests, gift sending and collecting, and recommended-friend searches to the
 * local player handle. The single FriendManager instance owns a list of EverFriendData objects.
 * GetEverFriendData adds entries to it, UpdateFriends walks it to fetch stale entries in batches,
 * and the response handler matches results back by handle ID before firing OnFriendDataUpdated.
 * Initialize should run first: it empties the cache, registers CreateGift as the social-gift
 * collector and pushes the recommended-friend limit onto LocalPlayerHandle. Two coroutine guards,
 * m_postFriendDataCR and m_updatingFriends, keep only one post and one refresh in flight at a
 * time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using Platform;
using Platform.Login;
using Store;
using Platform.Login.AuthV1;
using Platform.Logging;
using Platform.Utility;
using Core.Common;
using UnityEngine.SocialPlatforms;
using Logger = Platform.Logging.Logger;

public class FriendManager : MonoSingleton<FriendManager>, IFriendManager
{
    // Constants
    public const string SUBSYSTEM = "FriendManager";
    /// <summary>
    /// Largest number of handle IDs sent in one GetFriendData request. A value of zero or less
    /// turns batching off, so every stale friend goes out in a single request.
    /// </summary>
    public const int UPDATE_BATCHING_LIMIT = 10;
    
    // Recommeneded Friend Properties
    [SerializeField] [Header("Recommended Friends")]
    [Tooltip("Maximum number of recommended friends allowed at a given time")]
    private int m_maxRecommendFriends = 0;
    
    [SerializeField] [Tooltip("Number of friends we recommend at the beginning of the game")]
    private int m_defaultRecFriendsToAdd = 5;
    
    [SerializeField] [Tooltip("Number of friends we recommend each TimeGate the user creates")]
    private int m_timeGateRecFriendsToAdd = 5;
    
    [SerializeField] [Tooltip("Min Value - Value to add to the player's CurrentStars to determine friends to give")]
    private int m_minValueStarsAdj = -1;
    
    [SerializeField] [Tooltip("Max Value - Value to add to the player's CurrentStars to determine friends to give")]
    private int m_maxValueStarsAdj = 2;

    [SerializeField] [Tooltip("Number of times we offer early players help")]
    private int m_earlyPlayerRecFriendsHelpCount = 2;

    [SerializeField] [Tooltip("Number of friends the time gate tutorial adds")]
    private int m_earlyPlayerRecFriendsToAdd = 5;
    
    /// <summary>
    /// These two early-player values are star counts. CanAddEarlyPlayerRecommendedFriends compares
    /// the max against TotalStars directly, and AddEarlyPlayerRecommendedFriends converts both to
    /// leaderboard scores before searching.
    /// </summary>
    [SerializeField] [Tooltip("Min Value - Stars value used o determine friends to give")]
    private int m_earlyPlayerMinValueStars = 4;
    
    [SerializeField] [Tooltip("Max Value - Stars value used o determine friends to give")]
    private int m_earlyPlayerMaxValueStars = 50;

    // Text Properties
    [SerializeField] [Tooltip("Display Message when the local user has a full friend's list")]
    protected LocalizationText m_messageLocalMaxFriendSlotsReached;

    [SerializeField] [Tooltip("Display Message when the target user has reach Maximum Friends")]
    protected LocalizationText m_messageFriendMaxFriendSlotsReached;

    [SerializeField] [Tooltip("Display Message when the target user has reach Maximum invites")]
    protected LocalizationText m_messageMaxInviteSlotsReached;

    [SerializeField] [Tooltip("Display Message when a non-specified error occurs when adding friends")]
    protected LocalizationText m_messageServerError;

    [SerializeField] [Tooltip("Display Message when user loses connection to the internet")]
    protected LocalizationText m_noConnection;
    
    // Global Properties
    public static Action OnFriendDataUpdated { get; set; }
    
    /// <summary>
    /// Exposes the no-connection message so other code can show the same localized text.
    /// </summary>
    public LocalizationText NoConnection { get { return m_noConnection; } }
    
    // Properties
    public LocalPlayerHandle LocalHandle
    {
        get
        {
            // The handle comes from Unity's Social.localUser, which must be a KIWrapLocalUser for
            // these friend features to have a handle.
            KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
            return localKIUser.playerHandle;
        }
    }
    
    public bool HasLocalPlayerHandle
    {
        get { return (LocalHandle != null); }
    }

    public bool CanSendFriendGifts
    {
        // The result is true only when the handle is valid, the player has at least one friend,
        // the summed gift caps are not used up, and at least one gift group still has friends who
        // have not been sent a gift.
        get
        {
            KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
            if(localKIUser.playerHandle == null || !localKIUser.playerHandle.isValidHandle)
            {
                return false;
            }
            
            // No friends pending to receive gifts: cannot send gifts
            if(localKIUser.playerHandle.CurrentFriendCount == 0)
            {
                return false;
            }
            
            // See if any group has some gifts that can be sent
            int totalSentQuantity = 0;
            // Sums the caps and sent counts across all gift groups. For example, caps of 3 and 2
            // with 3 and 2 sent give 5 >= 5, so no gifts can be sent.
            int maxQuantityAllowed = 0;
            foreach(SocialGiftStats stats in localKIUser.playerHandle.GiftStats.Values)
            {
                maxQuantityAllowed += stats.MaxQuantitySent;
                totalSentQuantity += stats.QuantitySent;
            }
            
            // A summed cap of zero means no group set a cap, so the totals check is skipped and
            // the per-group check below decides.
            if(maxQuantityAllowed != 0 && totalSentQuantity >= maxQuantityAllowed)
            {
                return false;
            }

            // Determine if any Gift Group can be sent still
            foreach(string giftGroup in localKIUser.playerHandle.GiftStats.Keys)
            {
                // Returns on the first group not yet sent to every friend. If GiftStats is empty,
                // the loop never runs and the result is false.
                if(!localKIUser.playerHandle.SentGiftToAll(giftGroup))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public bool CanCollectFriendGifts
    {
        get
        {
            // Unlike CanSendFriendGifts, this getter also checks for a null user or handle before
            // reading the pending SocialGifts list.
            KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
            if (localKIUser == null || 
                localKIUser.playerHandle == null || 
                !localKIUser.playerHandle.isValidHandle)
            {
                return false;
            }
            
            // No gifts to collect: cannot collect gifts
             if(localKIUser.playerHandle.SocialGifts.IsNullOrEmpty())
             {
                return false;
             }
            
            // See if any group has received all possible gifts
            int totalReceivedQuantity = 0;
            int maxQuantityReceived = 0;
            foreach(SocialGiftStats stats in localKIUser.playerHandle.GiftStats.Values)
            {
                maxQuantityReceived += stats.MaxQuantityReceived; 
                totalReceivedQuantity += stats.QuantityReceived;
            }
            
            // Any Quantity was set and we have received it all: User cannot collect any more gifts
            if(maxQuantityReceived != 0 && totalReceivedQuantity >= maxQuantityReceived)
            {
                // Pending gifts are collectable unless the groups set caps and the summed received
                // count has reached them. For example, caps of 4 and 4 with 4 and 3 received give
                // 7 < 8, so collection is still allowed.
                return false;
            }
            
            return true;
        }
    }

    protected override bool DestroyGameObjectOnQuit
    {
        get { return true; }
    }
    
    // Membership Data
    private List<EverFriendData> m_friendDataList = new List<EverFriendData>();

    /// <summary>
    /// Refuses to build a second instance, logging and returning null. Otherwise it instantiates
    /// the manager component through AssetFactory under the core managers ID.
    /// </summary>
    private static FriendManager CreateSingleton()
    {
        // Disallow calling Singleton.Instance from within the constructor on Singleton<T>, or the instance will be recursively created
        if(MonoSingleton<FriendManager>.HasInstance)
        {
            Logger.LogError(SUBSYSTEM, "Attempt to create EverUserManager that already exists");
            return null;
        }

        return AssetFactory.Instance().InstantiateComponent<FriendManager>(CoreGameData.CORE_MANAGERS_TID);
    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public void Initialize()
    {
        // Empties the friend cache, so EverFriendData objects handed out earlier are no longer
        // found or refreshed.
        ClearData();
        
        // From here on, each collected SocialGift is passed to CreateGift, which turns it into
        // store items.
        SocialGift.SetCollector(CreateGift);

        // Update Global mechanics
        LocalPlayerHandle.RecommendedFriendLimit = m_maxRecommendFriends;
    }

    private void ClearData()
    {
        m_friendDataList.Clear();
    }

    /// <summary>
    /// Posts the friend data.
    /// </summary>
    public void PostFriendData()
    {
        // Start the post coroutine
        if(m_postFriendDataCR == null)
        {
           // Only one post coroutine runs at a time. Calls made while one is pending are absorbed,
           // because it reads the stats when it runs, not when it was queued.
           m_postFriendDataCR = StartCoroutine(PostFriendDataCR());     
        }
    }
    
    private Coroutine m_postFriendDataCR;
    /// <summary>
    /// Every exit path resets m_postFriendDataCR to null, so a later PostFriendData can start a new
    /// post even after an early abort.
    /// </summary>
    private IEnumerator PostFriendDataCR()
    {
        // One frame delay to allow a single friend update to batch with this request
        yield return null;
        
        // Container was destroyed: Nothing else to process
        if(GlobalStats.Container == null)
        {
            m_postFriendDataCR = null;
            yield break;
        }
        
        // Verify the user has a player handle. If they do not, abort this process
        if(!HasLocalPlayerHandle)
        {
            Logger.LogError(SUBSYSTEM, "Unable to PostFriendData because the user does not have a player handle");
            m_postFriendDataCR = null;
            yield break;
        }
        
        // Set the Friend Data
        ZenvaTor.SetFriendDataRequest data = new ZenvaTor.SetFriendDataRequest();
        // Sends the local handle ID with the current total stars and highest level reached, read
        // one frame after PostFriendData was called.
        data.m_handleID = LocalHandle.id;
        data.m_totalStars = GlobalStats.TotalStars.Value;
        data.m_highestLevel = GlobalStats.HighestLevelPlaythrough.Value;
        // The guild ID is sent only when guild persistence holds guild data; otherwise null is
        // sent.
        data.m_guildID = (GuildPersistManager.Instance.GuildData != null ? EverGuildManager.Instance().LocalGuildID : null);
        
        Dictionary<string, object> form = new Dictionary<string, object>() {{"a_data", data}};
        // The request is started here and its response goes to ClientAPI.HandleResponseValidation.
        // The coroutine does not wait for the reply.
        if(!KIServiceClient.Request("FriendsAPI/SetFriendData", form, ClientAPI.HandleResponseValidation))
        {
            m_postFriendDataCR = null;
            yield break;
        }
        
        // Finish the coroutine processing
        m_postFriendDataCR = null;
    }

    /// <summary>
    /// Gets the data for the given user. If we do not have data for the user, this will create it and register it
    /// </summary>
    /// <returns>The ever friend data.</returns>
    /// <param name="a_user">Source User.</param>
    public EverFriendData GetEverFriendData(KIWrapUser a_user)
    {
        // Friends without a valid handle get no entry, so callers must handle a null result.
        if(a_user == null || a_user.playerHandle == null || !a_user.playerHandle.isValidHandle)
        {
            return null;
        }
        
        // Entries are matched by handle ID, so repeated calls for the same player return the same
        // instance, along with its loaded data and OnFriendLoaded subscribers.
        EverFriendData outputData = m_friendDataList.Find(matchFriend => (matchFriend.HandleID == a_user.playerHandle.id));
        if(outputData == null)
        {
            // New entries start without friend data. UpdateNeeded is therefore true for them, and
            // the next UpdateFriends run fetches them.
            outputData = new EverFriendData(a_user);
            m_friendDataList.Add(outputData);
        }
        
        return outputData;
    }

    /// <summary>
    /// Removes the ever friend data for the given user name
    /// </summary>
    /// <param name="a_friendData">Source Data to remove.</param>
    public void RemoveEverFriendData(EverFriendData a_friendData)
    {
       if(a_friendData == null)
       {
            return;
       }
       
       // Removal is by reference. An entry dropped here is no longer refreshed, and a later
       // GetEverFriendData for the same player creates a fresh one.
       m_friendDataList.Remove(a_friendData);
    }

    // Friend Meta Data Retrieval 
    ////////////////////////////////
    
    private bool m_updatingFriends;
    
    /// <summary>
    /// Retrieves the most recent data from the server for all friends
    /// </summary>
    public bool UpdateFriends()
    {
        // Returns false without starting anything while a refresh is already running. Callers
        // cannot use the return value to know when the data arrives; they need OnFriendDataUpdated
        // for that.
        Logger.LogStatus(SUBSYSTEM, "UpdateFriends - AlreadyProcessing = " + m_updatingFriends);
        if (m_updatingFriends)
        {
            return false;
        }

        // The completion callback passed here forwards to the static OnFriendDataUpdated event.
        StartCoroutine(UpdateFriendsCoroutine(OnFriendsUpdated));
        return true;
    }

    private void OnFriendsUpdated()
    {
        if (OnFriendDataUpdated != null)
        {
            OnFriendDataUpdated();
        }
    }

    /// <summary>
    /// Runs refresh rounds. Each round collects the friends whose data is missing or stale, then
    /// fetches them in sequential batches and waits for each batch's callback before sending the
    /// next.
    /// </summary>
    private IEnumerator UpdateFriendsCoroutine(Action OnFriendsUpdated)
    {
        // Cleared only at the end of the coroutine, after the loop and a one-frame wait, so
        // UpdateFriends refuses new runs until then.
        m_updatingFriends = true;
        // The outer loop ends only when a scan finds no friend needing an update or when a batch
        // fails. Successful responses stamp each friend's update time, which removes them from the
        // next scan.
        while(true)
        {
            // The scan runs again each round, so entries added during a round are picked up by the
            // next one.
            List<EverFriendData> friendsToUpdate = new List<EverFriendData>();
            for(int i = 0; i < m_friendDataList.Count; i++)
            {
                EverFriendData friendData = m_friendDataList[i];
                if(friendData != null && friendData.UpdateNeeded)
                {
                    friendsToUpdate.Add(friendData);
                }
            }

            if(friendsToUpdate.IsNullOrEmpty())
            {
                break;
            }

            Logger.LogStatus(SUBSYSTEM, "Updating Friends - " + friendsToUpdate.Count);

            bool requesting;
            bool requestSucceeded;

            // One request object is reused: its ID list is filled up to the batch size, sent, and
            // then cleared for the next batch.
            ZenvaTor.GetFriendDataRequest friendRequest = new ZenvaTor.GetFriendDataRequest();
            requestSucceeded = true;
            for(int i = 0; i < friendsToUpdate.Count; i++)
            {
                EverFriendData friend = friendsToUpdate[i];
                
                if(friend == null || friend.User == null || friend.User.playerHandle == null || !friend.User.playerHandle.isValidHandle)
                {
                    Logger.LogError(SUBSYSTEM, "UpdateFriends - Friend does not have a valid player handle to be updated - " + friend);
                    continue;
                }
                // IDs are added only for friends whose handle is valid; invalid ones are logged
                // and skipped.
                friendRequest.m_playerHandleIDs.Add(friend.User.playerHandle.id);
                
                // A batch is sent when it is full or when the last listed friend is reached. With
                // a limit of 10 and 23 valid friends, the requests carry 10, 10 and 3 IDs.
                bool atBatchingLimit = UPDATE_BATCHING_LIMIT > 0 && friendRequest.m_playerHandleIDs.Count >= UPDATE_BATCHING_LIMIT;
                bool lastFriend = (i == friendsToUpdate.Count - 1);
                if(atBatchingLimit || lastFriend)
                {
                    // The returned flag is true when the request was sent. The callback clears it
                    // and records success, and the following loop yields frames until that
                    // happens.
                    requesting = SendGetFriendDataRequest(friendRequest, delegate(bool succeeded)
                    {
                        requesting = false;
                        requestSucceeded = succeeded;
                    });
                    while(requesting) yield return null;    
                    Logger.LogStatus(SUBSYSTEM, string.Format("Finished UpdatingFriends[{0}] FriendsLeft[{1}] Batching[{2}]", friendRequest.m_playerHandleIDs.CountOrZero(), friendsToUpdate.Count - 1 - i, UPDATE_BATCHING_LIMIT));
                    
                    // Clearing after each send keeps IDs from one batch out of the next.
                    friendRequest.m_playerHandleIDs.Clear();
                    
                    // A failed batch stops the remaining batches in this round, and the check
                    // after the inner loop then ends the whole refresh.
                    if(!requestSucceeded)
                    {
                        break;   
                    }
                }
            }

            if(!requestSucceeded)
            {
                break;
            } 
        }
        // Waits one more frame before clearing the busy flag and notifying listeners.
        yield return null;
        
        Logger.LogStatus(SUBSYSTEM, "Friend Update Complete");
        m_updatingFriends = false;
        
        // Listeners are notified whether the refresh finished normally or stopped on a failed
        // batch.
        if(OnFriendsUpdated != null)
        {
            OnFriendsUpdated();
        }
    }
    
    /// <summary>
    /// Posts one GetFriendData request and returns whether it was sent. The callback receives true
    /// once every returned friend has been applied, or false if the response is missing or cannot
    /// be decoded.
    /// </summary>
    private bool SendGetFriendDataRequest(ZenvaTor.GetFriendDataRequest a_request, Action<bool> OnRequestFinished)
    {
        if(a_request == null)
        {
            return false;
        }
        
        Dictionary<string, object> form = new Dictionary<string, object>() {{"a_data", a_request}}; 
        // Inside the response handler, each entry counts toward friendsComplete when it is null,
        // unknown, or applied without a guild. Entries with a guild count only when their guild
        // lookup calls back.
        bool sent = KIServiceClient.Request("FriendsAPI/GetFriendData", form, delegate(KIServiceClient.ServiceResponse a_response) 
        {
            if(a_response == null)
            {
                Logger.LogError(SUBSYSTEM, "GetFriendDataResponse response is null");
                if(OnRequestFinished != null)
                {
                    OnRequestFinished(false);   
                }
                return;
            }
            
            // Parse the response
            ZenvaTor.GetFriendDataResponse response = ClientAPI.ValidateResponse <ZenvaTor.GetFriendDataResponse> (a_response);
            if(response == null)
            {
                Logger.LogError(SUBSYSTEM, "Failed to decode the GetFriendDataResponse response - " + a_response);
                if(OnRequestFinished != null)
                {
                    OnRequestFinished(false);   
                }
                return;   
            }

            // Update the Friend Data
            int friendsComplete = 0;
            // An empty or missing result list gives a count of zero, so the completion check after
            // the loop reports success right away.
            int friendCount = response.m_friendDataList.CountOrZero();
            for(int i = 0; i < friendCount; i++)
            {
                ZenvaTor.FriendDataClient friendDataClient = response.m_friendDataList[i];
                if(friendDataClient == null)
                {
                    friendsComplete++;
                    continue;
                }
                
                // Results are matched to cached entries by handle ID. An ID removed from the cache
                // while the request was in flight is logged and counted as done.
                EverFriendData friendData = m_friendDataList.Find(matchingFriend => (matchingFriend.HandleID == friendDataClient.m_handleID));
                if(friendData == null)
                {
                    Logger.LogError(SUBSYSTEM, "Updating Friend - Unable to find friend with HandleID - " + friendDataClient.m_handleID);
                    friendsComplete++;
                    continue;
                }
                                
                // With no guild ID, the data is applied at once with no guild info, which sets the
                // friend's update time and fires OnFriendLoaded.
                if(string.IsNullOrEmpty(friendDataClient.m_guildID))
                {
                    friendData.SetFriendData(friendDataClient, null);
                    friendsComplete++;
                    continue;
                }

                // The guild lookup may finish later. Whichever completion brings the counter up to
                // friendCount reports success.
                EverGuildManager.Instance().GetGuildByID(friendDataClient.m_guildID, delegate (GuildErrorCode error, GuildInfo guildInfo)
                {
                    friendData.SetFriendData(friendDataClient, guildInfo);
                    friendsComplete++;
                    // The guild info is applied whatever error code the lookup returns, and the
                    // entry still counts toward completion.
                    if((friendsComplete == friendCount) && OnRequestFinished != null)
                    {
                        OnRequestFinished(true);   
                    }
                });
            }
            
            // Notify the request has completed
            if((friendsComplete == friendCount) && OnRequestFinished != null)
            {
                OnRequestFinished(true);   
            }
        });
        
        // Abort the Update if we couldn't request friend updates
        if(!sent)
        {
            Logger.LogError(SUBSYSTEM, "UpdateFriends - Failed to send request");
            return false;
        }
        
        return true;
    }
    
    // Friend Gift Methods
    //////////////////////////
    public bool SendFriendGifts(LocalPlayerHandle.RequestCallback OnRequestComplete = null)
    {
        // Returns false only when there is no local handle. The send result itself arrives through
        // OnRequestComplete.
        if(!HasLocalPlayerHandle)
        {
            return false;   
        }  
        
        LocalHandle.SendGifts(OnRequestComplete);
        return true;
    }
    public Action OnAllGiftsCollected;
    /// <summary>
    /// Fires OnAllGiftsCollected and the collect-gift tutorial trigger before the collect request
    /// is made, so listeners run without knowing whether collection will succeed.
    /// </summary>
    public bool CollectAllFriendGifts(LocalPlayerHandle.RequestCallback OnRequestComplete = null)
    {
        if(!HasLocalPlayerHandle)
        {
            return false;   
        }
        
        if(OnAllGiftsCollected != null)
        {
            OnAllGiftsCollected();
        }

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_GIFT); // tutorial rule to force collect a gift       
        // Collection is done by the handle. Each collected gift reaches CreateGift through the
        // collector registered in Initialize.
        LocalHandle.CollectGifts(OnRequestComplete);
        return true;
    }
    /// <summary>
    /// Collects only the gifts from one user, and posts the same tutorial trigger as the
    /// collect-all path.
    /// </summary>
    public bool CollectFriendGifts(KIWrapUser a_user, LocalPlayerHandle.RequestCallback OnRequestComplete = null)
    {
        if(!HasLocalPlayerHandle)
        {
            return false;   
        }

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_GIFT); // tutorial rule to force collect a gift       
        LocalHandle.CollectGifts(a_user, OnRequestComplete);
        return true;
    }
    
    /// <summary>
    /// Gifts that are null or have a quantity of zero or less are ignored. Otherwise the creator
    /// registered for the gift's SKU builds the items, and the result is only checked for null and
    /// logged.
    /// </summary>
    public void CreateGift(SocialGift a_gift)
    {
        // Verify the Gift
        if(a_gift == null || a_gift.Quantity <= 0)
        {
            return;   
        }
        
        // Retrieve the Creator
        Factory.ICreator creator = Store.Manager.ItemFactory.GetCreator<Factory.ICreator>(a_gift.SKU);
        if(creator == null)
        {
            Logger.LogError(SUBSYSTEM, "CreateGift - Unable to get ItemCreator for SocialGift SKU - " + a_gift.SKU);
            return;   
        }
        
        // Create the Gift
        object createdItem = creator.Create(new Store.Creator.StoreCreateParams(a_gift.Quantity));
        if(createdItem == null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("CreateGift - Unable to create ItemAmount[{0}] using ItemCreator[{1}]", a_gift.Quantity, creator));
            return;
        }
        
        Logger.LogStatus(SUBSYSTEM, string.Format("CreateGift - Added Gift - SKU[{0}] Quantity[{1}]", a_gift.SKU, a_gift.Quantity));
    }

    // Friend Request Methods
    //////////////////////////////
    /// <summary>
    /// Determines whether this instance will allow add early player recommended friends.
    /// </summary>
    /// <returns><c>true</c> if this instance can add early player recommended friends; otherwise, <c>false</c>.</returns>
    public bool CanAddEarlyPlayerRecommendedFriends()
    {
        // With the field defaults, help is offered while fewer than 2 early-player searches have
        // been made and the player has fewer than 50 stars.
        return GlobalStats.EarlyPlayerTimeGateHelpCount < m_earlyPlayerRecFriendsHelpCount && GlobalStats.TotalStars < m_earlyPlayerMaxValueStars;
    }

    /// <summary>
    /// Adds the early player recommended friends.
    /// </summary>
    /// <returns><c>true</c>, if early player recommended friends was added, <c>false</c> otherwise.</returns>
    public bool AddEarlyPlayerRecommendedFriends()
    {
        // The help count goes up before the search, so a search that returns nobody still uses up
        // one of the allowed offers.
        GlobalStats.EarlyPlayerTimeGateHelpCount.Add(1);
        // Uses the fixed early-player star range, here 4 to 50 stars, instead of a range built
        // from the player's own stars.
        return AddRecommendedFriends(m_earlyPlayerRecFriendsToAdd, EverLeaderboardScore.ConvertToScore(m_earlyPlayerMinValueStars, 1), EverLeaderboardScore.ConvertToScore(m_earlyPlayerMaxValueStars, 1));
    }

    /// <summary>
    /// Tries to add recommended Friends if possible
    /// </summary>
    public bool AddDefaultRecommendedFriends()
    {
        // Asks for the default recommendation count in a star window around the player's current
        // stars.
        return AddRecommendedFriends(m_defaultRecFriendsToAdd);
    }
    
    public bool AddTimeGateRecommendedFriends()
    {
        return AddRecommendedFriends(m_timeGateRecFriendsToAdd);
    }
    
    /// <summary>
    /// Add Recommended friends from the server; will add based on the setup criteria
    /// The range of stars is derived from the player's current star count
    /// </summary>
    private bool AddRecommendedFriends(int a_usersToAdd)
    {
        // Builds the star window from the player's total stars plus the two configured offsets.
        // With the defaults and 10 stars, the window is 9 to 12.
        long currentScore = GlobalStats.TotalStars;
        
        // The lower bound is clamped to 0 and the upper bound to 1, so a player with 0 stars
        // searches 0 to 2 rather than -1 to 2.
        long minValueStars = System.Math.Max(currentScore + m_minValueStarsAdj, 0);
        long maxValueStars = System.Math.Max(currentScore + m_maxValueStarsAdj, 1);

        // Both star bounds are turned into leaderboard score values with the same converter,
        // because the search criteria filter on scores.
        long minScore = EverLeaderboardScore.ConvertToScore(minValueStars, 1);
        long maxScore = EverLeaderboardScore.ConvertToScore(maxValueStars, 1);
                
        return AddRecommendedFriends(a_usersToAdd, minScore, maxScore);
    }

    private bool AddRecommendedFriends(int a_usersToAdd, long a_minScoreValue, long a_maxScoreValue)
    {
        // A count of zero or less is logged and returns false without starting a search.
        if(a_usersToAdd <= 0)
        {
            Logger.LogError(SUBSYSTEM, "AddRecommendedFriends called with invalid users to add - " + a_usersToAdd);
            return false;
        }
        
        // Searches the "NewGameCount" leaderboard, looked up by ID, for players whose score lies
        // within the given bounds.
        LocalPlayerHandle.RecommendCriteria criteria = new LocalPlayerHandle.RecommendCriteria();
        criteria.MinValue = a_minScoreValue;
        criteria.MaxValue = a_maxScoreValue;
        criteria.ValueType = LocalPlayerHandle.RecommendCriteria.LeaderboardValueType.Score;
        criteria.LeaderboardType = LocalPlayerHandle.RecommendCriteria.LeaderboardNameType.ID;          
        criteria.LeaderboardName = "NewGameCount";
        
        // The callback only logs each returned user and skips users with an invalid handle. The
        // true result means the search was started, not that any friends were found.
        LocalPlayerHandle.FindRecommendedFriends(false, a_usersToAdd, delegate(IUserProfile[] a_users) 
        {
           Logger.LogStatus(SUBSYSTEM, string.Format("Added {0} recommended friends", a_users.CountOrZero())); 
           if(!a_users.IsNullOrEmpty())
           {
               foreach(IUserProfile user in a_users)
               {
                    KIWrapUser kiUser = (KIWrapUser)user;
                    if(kiUser.playerHandle == null || !kiUser.playerHandle.isValidHandle)
                    {
                        Logger.LogWarning(SUBSYSTEM, "   Received invalid recommended friend");
                        continue;   
                    }   
                    Logger.LogStatus(SUBSYSTEM, string.Format("   Added new recommended friend: {0}", kiUser.playerHandle.userName));
               }       
           }
            
        }, criteria);
        return true;
    }

    public void SendFriendRequest(KIWrapUser a_user)
    {
        // If the target player has already sent the local player a request, it is accepted instead
        // of sending a new one. A full local friend list blocks both actions with a popup.
        KIWrapLocalUser localKIUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if(localKIUser.playerHandle == null || !localKIUser.playerHandle.isValidHandle)
        {
            return;
        }
        
        LocalPlayerHandle localHandle = localKIUser.playerHandle;
        if(localHandle == null)
        {
            return;
        }
        
        // Display error if local user has Maximum friends reached
        if(localHandle.MaximumFriendCount > 0 && localHandle.OverallFriendCount >= localHandle.MaximumFriendCount)
        {
            // The local cap check runs only when MaximumFriendCount is above zero, so zero means
            // no local cap is applied here.
            GenericPopupControl.DisplayWindow(null, m_messageLocalMaxFriendSlotsReached.Text, GenericPopupControl.ButtonType.OK);
            return;   
        }
        
        // Accept the other users friend request
        if(localHandle.HasFriendRequest(a_user))
        {
            localHandle.AcceptFriendRequest(a_user, FriendRequestCompleteHandler);
        }
        // Send the other user a friends request
        else
        {
            localHandle.SendFriendRequest(a_user, FriendRequestCompleteHandler);
        }
    }

    /// <summary>
    /// Success shows nothing. The two slot-limit results get their own localized messages, and
    /// every other result shows the generic server-error text.
    /// </summary>
    protected void FriendRequestCompleteHandler(PlayerHandle.PlayerHandleResult a_result)
    {
        if(a_result == PlayerHandle.PlayerHandleResult.Success)
        {
            return;
        }
        
        string message = string.Empty;
        switch(a_result)
        {
            case PlayerHandle.PlayerHandleResult.MaxFriendSlotsReached:
            {
                message = m_messageFriendMaxFriendSlotsReached.Text;
                break;
            }
            case PlayerHandle.PlayerHandleResult.MaxInviteSlotsOnTarget:
            {
                message = m_messageMaxInviteSlotsReached.Text;
                break;
            }
            default:
            {
                message = m_messageServerError.Text;   
                break;
            }
        }
        
        GenericPopupControl.DisplayWindow(null, message, GenericPopupControl.ButtonType.OK);
    }
    
    public void CSRSetPlayerHalo(bool a_val)
    {
        // Sets or clears the halo flag for the local player's own friend data on the server.
        StartCoroutine(CSRSetPlayerHaloCR(a_val));
    }

    private IEnumerator CSRSetPlayerHaloCR(bool a_val)
    {
        ZenvaTor.SetFriendHaloRequest request = new ZenvaTor.SetFriendHaloRequest();
        request.m_handleID = LocalHandle.id;
        request.m_addHalo = a_val;
        
        Dictionary<string, object> form = new Dictionary<string, object>() {{"a_data", request}};
        // If the request is not sent, the coroutine just ends; no refresh follows.
        if(!KIServiceClient.Request("FriendsAPI/SetFriendHalo", form, CSRSetPlayerHaloCallback))
        {
            yield break;
        }
    }
    
    private void CSRSetPlayerHaloCallback(KIServiceClient.ServiceResponse a_response)
    {
        // Every response, whatever its content, triggers a friend refresh. If a refresh is already
        // running, this call is ignored.
        UpdateFriends();
    }
    
    // ISocialController
    ////////////////////////////////
    public bool CanCollectSocialGifts
    {
        get { return CanCollectFriendGifts; }
    }
    
    public bool IsGiftValid(SocialGift a_gift)
    {
        if(a_gift == null)
        {
            return false;   
        }
        
        // Determine if we allow the gift
        Factory.ICreator creator = Store.Manager.ItemFactory.AllCreators.Find(a_creator => (a_creator.Name == a_gift.SKU));
        if(creator == null)
        {
            return false;
        }

        return true;
    }

    public void NotifyGiftsReceived(string a_title, string a_body, IEnumerable<SocialGift> a_gifts)
    {
    }
    
    /// Data Object that is used to contain the EverFriendData for a user
    public class EverFriendData : IComparable<EverFriendData>
    {
        /// <summary>
        /// Friend data older than 300 seconds (5 minutes) counts as stale.
        /// </summary>
        public const float UPDATE_TIME = 5.0f * 60.0f; // Minutes * seconds
        
        private KIWrapUser m_user;
        private ZenvaTor.FriendDataClient m_friendData;
        private GuildInfo m_guildInfo;
        /// <summary>
        /// Holds Time.time, in seconds, from the last SetFriendData call. UpdateNeeded measures
        /// staleness against it.
        /// </summary>
        private float m_lastUpdateTime;
        
        /// <summary>
        /// Raised each time SetFriendData applies server data, including on later refreshes.
        /// </summary>
        public Action OnFriendLoaded;
        
        public EverFriendData(KIWrapUser a_user)
        {
            m_user = a_user;
        }
        
        public KIWrapUser User
        {
            get { return m_user; }
        }
        
        public string HandleID
        {
            // Falls back to an empty string when the handle is missing or invalid. Manager lookups
            // that match on handle ID therefore compare against the empty string for such users.
            get { return m_user != null && m_user.playerHandle != null && m_user.playerHandle.isValidHandle ? m_user.playerHandle.id : string.Empty; }
        }

        public string HandleName
        {
            get { return m_user != null && m_user.playerHandle != null && m_user.playerHandle.isValidHandle ? m_user.playerHandle.userName : string.Empty; }   
        }
        
        public bool HasFriendData
        {
            get { return m_friendData != null; }   
        }

        public bool HasGuild
        {
            get { return m_guildInfo != null; }   
        }
        
        /// <summary>
        /// Stays true until data has been set at least once. After that it becomes true again once
        /// UPDATE_TIME seconds have passed since the last set.
        /// </summary>
        public bool UpdateNeeded
        {
            get
            {
                if(!HasFriendData)
                {
                    return true;
                }
                
                // For example, data set at 100 s is stale again from 400 s.
                float deltaTime = Time.time - m_lastUpdateTime;
                if(deltaTime >= UPDATE_TIME)
                {
                    return true;   
                }
                
                return false;
            }   
        }
        
        public long TotalStars
        {
            get { return m_friendData == null ? 0 : m_friendData.m_totalStars; }
        }
        
        public long HighestLevel
        {
            get { return m_friendData == null ? 0 : m_friendData.m_highestLevel; }
        }
        
        public string GuildName
        {
           get { return m_guildInfo == null ? string.Empty : m_guildInfo.Name; }
        }
        
        public string GuildBannerURL
        {
            get { return m_guildInfo == null ? string.Empty : m_guildInfo.BannerImageUrl; }   
        }

        public bool HasHalo
        {
            get
            {
                return m_friendData != null && m_friendData.m_addGuildHalo;
            }
        }
        
        /// <summary>
        /// Sets the friend data for this user
        /// </summary>
        /// <param name="a_data">Source Data.</param>
        /// <param name="a_guildInfo">Source guild info.</param>
        public void SetFriendData(ZenvaTor.FriendDataClient a_data, GuildInfo a_guildInfo)
        {
            // The object passed in is stored as it is, and a null guild info clears any guild
            // shown before.
            m_friendData = a_data;
            m_guildInfo = a_guildInfo;
            
            // Stamping the time here is what removes this friend from the next refresh scan.
            m_lastUpdateTime = Time.time;
            
            // Notify the data has been loaded
            if(OnFriendLoaded != null)
            {
                OnFriendLoaded();   
            }
        }
        
        // IComparable
        ////////////////////////////
        public int CompareTo(EverFriendData a_friendData)
        {
            // Sorts ascending: entries without data first, then by total stars, then by highest
            // level. Ties are broken by handle name in reverse order.
            int result;
            
            // A null argument returns -1, so this entry sorts before the null.
            result = (a_friendData != null ? 0 : -1);
            if(result != 0)
            {
                return result;
            }
            
            // Bool ordering puts false before true, so friends still waiting for data come first.
            result = HasFriendData.CompareTo(a_friendData.HasFriendData);
            if(result != 0)
            {
                return result;
            }

            result = TotalStars.CompareTo(a_friendData.TotalStars);
            if(result != 0)
            {
                return result;
            }
            
            result = HighestLevel.CompareTo(a_friendData.HighestLevel);
            if(result != 0)
            {
                return result;
            }
            
            // The argument's name is compared to this entry's name, which reverses the usual name
            // order.
            return a_friendData.HandleName.CompareTo(HandleName);
        }
        
        public override string ToString()
        {
            return string.Format("EverFriendData - User[{0}] HandleName[{1}] HandleID[{2}] FriendData[{3}] TotalStars[{4}] HighestLevel[{5}]",
                                    User, HandleName, HandleID, m_friendData, TotalStars, HighestLevel);   
        }
    }
}
