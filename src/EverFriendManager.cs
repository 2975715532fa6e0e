/*
 * Keeps per-friend progress data for the social layer and drives the local player's friend, gift
 * and recommendation actions. Friend records are made on demand by GetEverFriendData and cached in
 * a list. UpdateFriends gathers the stale records, and a coroutine fetches their data from the
 * FriendsAPI service in batches, matching each reply to a cached record by handle ID.
 * PostFriendData sends the local player's stars and highest level the other way. Initialize
 * registers CreateGift as the collector that turns received gifts into store items; the gift and
 * friend-request methods pass their work to the local player handle.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platform;
using Platform.Login;
using Platform.Utility;
using Platform.Logging;
using Platform.Leaderboards;
using Logger = Platform.Logging.Logger;

public class EverFriendManager : MonoSingleton<EverFriendManager>
{
	public const string SUBSYSTEM = "EverFriendManager";
	
	/// <summary>
	/// Maximum number of handle IDs in one GetFriendData request; with 23 stale friends,
	/// UpdateFriendsCoroutine sends batches of 10, 10 and 3.
	/// </summary>
	public const int UPDATE_BATCHING_LIMIT = 10;
	
	[SerializeField, Tooltip("Number of friends we recommend at the beginning of the game")]
	private int m_defaultRecFriendsToAdd = 5;
	[SerializeField, Tooltip("Number of friends we recommend each TimeGate the user creates")]
	private int m_timeGateRecFriendsToAdd = 5;
	[SerializeField, Header("Recommended Friends"), Tooltip("Maximum number of recommended friends allowed at a given time")]
	private int m_maxRecommendFriends;
	/// <summary>
	/// Added to the player's total stars in AddRecommendedFriends; with 7 stars and the defaults -1
	/// and 2, the search range is 6 to 9 stars before it is converted to scores.
	/// </summary>
	[SerializeField, Tooltip("Min Value - Value to add to the player's CurrentStars to determine friends to give")]
	private int m_minValueStarsAdj = -1;
	[SerializeField, Tooltip("Max Value - Value to add to the player's CurrentStars to determine friends to give")]
	private int m_maxValueStarsAdj = 2;
	
	/// <summary>
	/// Compared against GlobalStats.EarlyPlayerTimeGateHelpCount, which
	/// AddEarlyPlayerRecommendedFriends increments, so with 2 the early help stays available while
	/// the count is 0 or 1.
	/// </summary>
	[SerializeField, Tooltip("Number of times we offer early players help")]
	private int m_earlyPlayerRecFriendsHelpCount = 2;
	[SerializeField, Tooltip("Number of friends the time gate tutorial adds")]
	private int m_earlyPlayerRecFriendsToAdd = 5;
	[SerializeField, Tooltip("Min Value - Stars value used o determine friends to give")]
	private int m_earlyPlayerMinValueStars = 4;
	/// <summary>
	/// Serves both as the top of the early-player search range and as the star total at which
	/// CanAddEarlyPlayerRecommendedFriends stops allowing early help.
	/// </summary>
	[SerializeField, Tooltip("Max Value - Stars value used o determine friends to give")]
	private int m_earlyPlayerMaxValueStars = 50;
	
	[SerializeField, Tooltip("Display Message when the local user has a full friend's list")]
	protected LocalizationText m_messageLocalMaxFriendSlotsReached;
	[SerializeField, Tooltip("Display Message when the target user has reach Maximum Friends")]
	protected LocalizationText m_messageFriendMaxFriendSlotsReached;
	[SerializeField, Tooltip("Display Message when a non-specified error occurs when adding friends")]
	protected LocalizationText m_messageServerError;
	[SerializeField, Tooltip("Display Message when user loses connection to the internet")]
	protected LocalizationText m_noConnection;
	public LocalizationText NoConnection { get { return m_noConnection; } }
	
	/// <summary>
	/// Holds remote friends only, found by linear search on HandleID; the local player's record is
	/// kept apart in m_localPlayerFriendData.
	/// </summary>
	private List<EverFriendData> m_friendDataList = new List<EverFriendData>();
	private EverFriendData m_localPlayerFriendData;
	
	public LocalPlayerHandle LocalHandle { get { return ((KIWrapLocalUser)UnityEngine.Social.localUser).playerHandle; } }
	public bool HasLocalPlayerHandle { get { return LocalHandle != null; } }
	
	public bool CanSendFriendGifts
	{
		get
		{
			KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;
			if(localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
			{
				return false;
			}
			
			if(localUser.playerHandle.CurrentFriendCount == 0)
			{
				return false;
			}
			
			//Calculate Daily Totals
			int totalSendAmount = 0;
			int totalActualAmount = 0;
			// Sums the daily send caps and sends over all gift SKUs; caps of 3 and 2 with 5 sent
			// gives 5 >= 5, so sending is blocked. A total cap of 0 skips this check.
			foreach(SocialGiftStats giftStats in localUser.playerHandle.GiftStats.Values)
			{
				totalSendAmount += giftStats.MaxQuantitySent;
				totalActualAmount += giftStats.QuantitySent;
			}
			
			//Check if Over Daily Total
			if(totalSendAmount != 0 && totalActualAmount >= totalSendAmount)
			{
				return false;
			}
			
			//Check if any gifts can be sent
			foreach(string skuHash in localUser.playerHandle.GiftStats.Keys)
			{
				// True as soon as one SKU has not yet been sent to every friend; false when every
				// SKU has, or when there are no SKUs.
				if(!localUser.playerHandle.SentGiftToAll(skuHash))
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
			KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;
			if(localUser == null || localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
			{
				return false;
			}
			
			// With nothing pending the result is false before any daily totals are read.
			if(localUser.playerHandle.SocialGifts.IsNullOrEmpty())
			{
				return false;
			}
			
			//Calculate Daily Totals
			int totalSendAmount = 0;
			int totalActualAmount = 0;
			// Same daily-cap rule as sending, but over received quantities; with pending gifts and
			// a total cap of 0 the result is true.
			foreach(SocialGiftStats giftStats in localUser.playerHandle.GiftStats.Values)
			{
				totalSendAmount += giftStats.MaxQuantityReceived;
				totalActualAmount += giftStats.QuantityReceived;
			}
			
			//Check if Over Daily Total
			if(totalSendAmount != 0 && totalActualAmount >= totalSendAmount)
			{
				return false;
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// Lets only one update coroutine run at a time. StartCoroutine runs the coroutine up to its
	/// first yield at once, so the flag is already set when UpdateFriends returns.
	/// </summary>
	private bool m_updatingFriends = false;
	/// <summary>
	/// Non-null while a post is pending; PostFriendData ignores calls until the coroutine clears
	/// it.
	/// </summary>
	private Coroutine m_postFriendDataCR;
	/// <summary>
	/// Invoked by CollectAllFriendGifts before the collect request is made.
	/// </summary>
	public System.Action OnAllGiftsCollected;
	
	protected override bool DestroyGameObjectOnQuit { get { return true; } }

	/// <summary>
	/// Logs and returns null when an instance already exists; otherwise instantiates the component
	/// through the asset factory with a fixed asset ID.
	/// </summary>
	static EverFriendManager CreateSingleton()
	{
		// This really shouldn't happen
		if (MonoSingleton<EverFriendManager>.HasInstance)
		{
			Logger.LogError(SUBSYSTEM, "Attempt to create EverUserManager that already exists");
			return null;
		}
		return AssetFactory.Instance().InstantiateComponent<EverFriendManager>(588165808);
	}
	
	public void Initialize()
	{
		ClearData();
		
		//Set Collector
		SocialGift.SetCollector(new SocialGift.Collector(CreateGift));
		
		//Set Firend List Size
		LocalPlayerHandle.RecommendedFriendLimit = m_maxRecommendFriends;
	}
	
	private void ClearData()
	{
		m_friendDataList.Clear();
	}
	
	public void PostFriendData()
	{
		if(m_postFriendDataCR == null)
		{
			m_postFriendDataCR = StartCoroutine(PostFriendDataCR());
		}
	}
	
	private IEnumerator PostFriendDataCR()
	{
		// Puts the upload off to the next frame; calls made in the meantime are ignored because
		// m_postFriendDataCR is already set.
		yield return null;
		
		//This can occur if we are loading into the game
		if(GlobalStats.Container == null)
		{
			m_postFriendDataCR = null;
			yield break;
		}
		
		if(!HasLocalPlayerHandle)
		{
			Logger.LogError(SUBSYSTEM, "Unable to PostFriendData because the user does not have a player handle");
			m_postFriendDataCR = null;
			yield break;
		}
		
		// Sends the local handle ID, total stars and highest level. The handle is cleared on every
		// exit path, so later calls can post again.
		ZenvaTor.SetFriendDataRequest data = new ZenvaTor.SetFriendDataRequest();
		data.m_handleID = LocalHandle.handleID;
		data.m_totalStars = GlobalStats.TotalStars.Value;
		data.m_highestLevel = GlobalStats.HighestLevelPlaythrough.Value;
		
		Dictionary<string, object> form = new Dictionary<string, object>
		{
			{ "a_data", data },
		};
		
		if(!KIServiceClient.Request("FriendsAPI/SetFriendData", form, ClientAPI.HandleResponseValidation))
		{
			m_postFriendDataCR = null;
			yield break;
		}
		
		m_postFriendDataCR = null;
	}
	
	/// <summary>
	/// Returns null for users without a valid handle. The local player gets one reused record,
	/// refreshed from GlobalStats on every call. Other users are looked up by handle ID and added
	/// on first request, so repeated calls for one friend return the same record.
	/// </summary>
	public EverFriendData GetEverFriendData(KIWrapUser a_user)
	{
		if(a_user == null || a_user.playerHandle == null || !a_user.playerHandle.isValidHandle)
		{
			return null;
		}
		
		EverFriendData friendData;
		//Get Local Player Data
		if(a_user is KIWrapLocalUser)
		{
			if(m_localPlayerFriendData == null)
			{
				m_localPlayerFriendData = new EverFriendData(a_user);
			}
			
			ZenvaTor.FriendDataClient data = new ZenvaTor.FriendDataClient();
			data.m_totalStars = GlobalStats.TotalStars;
			data.m_highestLevel = GlobalStats.HighestLevelPlaythrough;
			m_localPlayerFriendData.SetFriendData(data);
			
			friendData = m_localPlayerFriendData;
		}
		//Find Friend Data
		else
		{
			friendData = m_friendDataList.Find(matchFriend => matchFriend.HandleID == a_user.playerHandle.handleID);
		}
		
		//Add New Friend Data
		if(friendData == null)
		{
			friendData = new EverFriendData(a_user);
			m_friendDataList.Add(friendData);
		}
		
		return friendData;
	}
	
	public void RemoveEverFriendData(EverFriendData a_friendData)
	{
		if(a_friendData == null)
		{
			return;
		}
		
		m_friendDataList.Remove(a_friendData);
	}
	
	/// <summary>
	/// Returns false when an update is already running or no cached record needs refreshing;
	/// otherwise starts the batched fetch and returns true. OnFriendsUpdated runs only on the true
	/// path, after all batches finish.
	/// </summary>
	public bool UpdateFriends(Action OnFriendsUpdated = null)
	{
		Logger.LogStatus(SUBSYSTEM, "UpdateFriends - AlreadyProcessing = " + m_updatingFriends);
		
		if(m_updatingFriends)
		{
			return false;
		}
		
		List<EverFriendData> friendsToUpdate = new List<EverFriendData>();
		for(int i=0; i<m_friendDataList.Count; i++)
		{
			EverFriendData friendData = m_friendDataList[i];
			// Picks records that have no data yet or whose data is older than
			// EverFriendData.UPDATE_TIME.
			if(friendData == null || !friendData.UpdateNeeded)
			{
				continue;
			}
			
			friendsToUpdate.Add(friendData);
		}
		
		if(friendsToUpdate.IsNullOrEmpty())
		{
			return false;
		}
		
		StartCoroutine(UpdateFriendsCoroutine(friendsToUpdate, OnFriendsUpdated));
		
		return true;
	}
	
	private IEnumerator UpdateFriendsCoroutine(List<EverFriendData> friendsToUpdate, Action OnFriendsUpdated)
	{
		Logger.LogStatus(SUBSYSTEM, "Updating Friends - " + friendsToUpdate.Count);
		m_updatingFriends = true;
		
		ZenvaTor.GetFriendDataRequest friendRequest = new ZenvaTor.GetFriendDataRequest();
		for(int i=0; i<friendsToUpdate.Count; i++)
		{
			EverFriendData friend = friendsToUpdate[i];
			// Entries without a valid handle are logged and skipped, and they add no ID to the
			// batch.
			if(friend == null || friend.User == null || friend.User.playerHandle == null || !friend.User.playerHandle.isValidHandle)
			{
				Logger.LogError(SUBSYSTEM, "UpdateFriends - Friend does not have a valid player handle to be updated - " + friend);
				continue;
			}
			
			friendRequest.m_playerHandleIDs.Add(friend.User.playerHandle.handleID);
			
			bool requesting = false;
			// A batch goes out when it reaches UPDATE_BATCHING_LIMIT IDs or at the last list
			// entry.
			bool atBatchingLimit = true && friendRequest.m_playerHandleIDs.Count >= UPDATE_BATCHING_LIMIT;
			if(atBatchingLimit || i == friendsToUpdate.Count - 1)
			{
				// requesting is true only if the request was handed off; the callback resets it,
				// and the loop below yields a frame at a time until then. A failed send leaves it
				// false, so the loop moves straight on.
				requesting = SendGetFriendDataRequest(friendRequest, delegate()
				{
					requesting = false;
				});
				
				while (requesting)
				{
					yield return null;
				}
				
				Logger.LogStatus(SUBSYSTEM, string.Format("Finished UpdatingFriends[{0}] FriendsLeft[{1}] Batching[{2}]", friendRequest.m_playerHandleIDs.CountOrZero(), friendsToUpdate.Count - 1 - i, UPDATE_BATCHING_LIMIT));
				// The same request object is reused for the next batch.
				friendRequest.m_playerHandleIDs.Clear();
			}
		}
		
		// One more frame passes before the flag is cleared and the callback runs.
		yield return null;
		
		Logger.LogStatus(SUBSYSTEM, "Friend Update Complete");
		m_updatingFriends = false;
		
		if(OnFriendsUpdated != null)
		{
			OnFriendsUpdated();
		}
	}
	
	/// <summary>
	/// Returns whether KIServiceClient accepted the request. The response callback fills the
	/// matching cached records and calls OnRequestFinished on every path, including a null or
	/// undecodable response.
	/// </summary>
	private bool SendGetFriendDataRequest(ZenvaTor.GetFriendDataRequest a_request, Action OnRequestFinished)
	{
		if(a_request == null)
		{
			return false;
		}
		
		Dictionary<string, object> form = new Dictionary<string, object>
		{
			{ "a_data", a_request },
		};
		
		bool success = KIServiceClient.Request("FriendsAPI/GetFriendData", form, delegate(KIServiceClient.ServiceResponse a_response)
		{
			if(a_response == null)
			{
				if(OnRequestFinished != null)
				{
					OnRequestFinished();
				}
				return;
			}
			
			ZenvaTor.GetFriendDataResponse response = ClientAPI.ValidateResponse<ZenvaTor.GetFriendDataResponse>(a_response);
			if(response == null)
			{
				Logger.LogError(SUBSYSTEM, "Failed to decode the GetFriendDataResponse response - " + a_response);
				
				if(OnRequestFinished != null)
				{
					OnRequestFinished();
				}
				return;
			}
			
			for(int i=0; i<response.m_friendDataList.CountOrZero(); i++)
			{
				ZenvaTor.FriendDataClient friendDataClient = response.m_friendDataList[i];
				if(friendDataClient == null)
				{
					continue;
				}
				
				// IDs with no cached record are logged and ignored.
				EverFriendData friendData = m_friendDataList.Find(matchingFriend => matchingFriend.HandleID == friendDataClient.m_handleID);
				if(friendData == null)
				{
					Logger.LogError(SUBSYSTEM, "Updating Friend - Unable to find friend with HandleID - " + friendDataClient.m_handleID);
					continue;
				}
				
				friendData.SetFriendData(friendDataClient);
			}
			
			if(OnRequestFinished != null)
			{
				OnRequestFinished();
			}
		});
		
		if(!success)
		{
			Logger.LogError(SUBSYSTEM, "UpdateFriends - Failed to send request");
			return false;
		}
		
		return true;
	}
	
	
	/// <summary>
	/// Returns false only when there is no local handle; true means the send was started, and the
	/// outcome arrives through OnRequestComplete.
	/// </summary>
	public bool SendFriendGifts(LocalPlayerHandle.RequestCallback OnRequestComplete = null)
	{
		if(!HasLocalPlayerHandle)
		{
			return false;
		}
		
		LocalHandle.SendGifts(OnRequestComplete);
		
		return true;
	}
	
	public bool CollectAllFriendGifts(LocalPlayerHandle.RequestCallback OnRequestComplete = null)
	{
		if(!HasLocalPlayerHandle)
		{
			return false;
		}
		
		//Post delegate for immediate full autosaves
		if(OnAllGiftsCollected != null)
		{
			// Listeners run before the collect request is made, whatever its outcome.
			OnAllGiftsCollected();
		}
		
		//Ever Tutorial Triggers
		EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_GIFT);
		
		LocalHandle.CollectGifts(OnRequestComplete);
		
		return true;
	}
	
	/// <summary>
	/// Like CollectAllFriendGifts but limited to one user's gifts, and it does not raise
	/// OnAllGiftsCollected.
	/// </summary>
	public bool CollectFriendGifts(KIWrapUser a_user, LocalPlayerHandle.RequestCallback OnRequestComplete = null)
	{
		if(!HasLocalPlayerHandle)
		{
			return false;
		}
		
		//Ever Tutorial Triggers
		EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_GIFT);
		
		LocalHandle.CollectGifts(a_user, OnRequestComplete);
		
		return true;
	}
	
	/// <summary>
	/// Collector callback: looks up the ItemCreator for the gift's SKU and creates its quantity.
	/// Null gifts and quantities of zero or less are ignored; a missing creator or failed creation
	/// is only logged.
	/// </summary>
	public void CreateGift(SocialGift a_gift)
	{
		if(a_gift == null || a_gift.Quantity <= 0)
		{
			return;
		}
		
		ItemCreator creator = Store.Manager.ItemFactory.GetCreator<ItemCreator>(a_gift.SKU);
		if(creator == null)
		{
			Logger.LogError(SUBSYSTEM, "CreateGift - Unable to get ItemCreator for SocialGift SKU - " + a_gift.SKU);
			return;
		}
		
		object data = creator.Create(new Store.Creator.StoreCreateParams(a_gift.Quantity));
		if(data == null)
		{
			Logger.LogError(SUBSYSTEM, string.Format("CreateGift - Unable to create ItemAmount[{0}] using ItemCreator[{1}]", a_gift.Quantity, creator));
			return;
		}
		
		Logger.LogStatus(SUBSYSTEM, string.Format("CreateGift - Added Gift - SKU[{0}] Quantity[{1}]", a_gift.SKU, a_gift.Quantity));
	}
	
	/// <summary>
	/// False once help has been offered m_earlyPlayerRecFriendsHelpCount times or the player has
	/// reached m_earlyPlayerMaxValueStars; with the defaults, 1 earlier use and 30 stars gives
	/// true.
	/// </summary>
	public bool CanAddEarlyPlayerRecommendedFriends()
	{
		//Perform Count Check
		if(GlobalStats.EarlyPlayerTimeGateHelpCount >= m_earlyPlayerRecFriendsHelpCount)
		{
			return false;
		}
		
		//Perform TotalStars Check
		if(GlobalStats.TotalStars >= m_earlyPlayerMaxValueStars)
		{
			return false;
		}
		
		return true;
	}
	
	public bool AddEarlyPlayerRecommendedFriends()
	{
		// The help count rises before the search, whatever its result, and the search uses the
		// fixed early-player star range instead of one based on the player's stars.
		GlobalStats.EarlyPlayerTimeGateHelpCount.Add(1);
		return AddRecommendedFriends(m_earlyPlayerRecFriendsToAdd, EverLeaderboardScore.ConvertToScore(m_earlyPlayerMinValueStars), EverLeaderboardScore.ConvertToScore(m_earlyPlayerMaxValueStars));
	}
	
	public bool AddDefaultRecommendedFriends()
	{
		return AddRecommendedFriends(m_defaultRecFriendsToAdd);
	}
	
	public bool AddTimeGateRecommendedFriends()
	{
		return AddRecommendedFriends(m_timeGateRecFriendsToAdd);
	}
	
	private bool AddRecommendedFriends(int a_usersToAdd)
	{
		long currentStars = GlobalStats.TotalStars;
		// The lower bound is clamped at 0 and the upper at 1; with 0 stars and offsets of -1 and 2
		// the range is 0 to 2 stars, and both bounds are then converted to leaderboard scores.
		long minStars = Math.Max(currentStars + m_minValueStarsAdj, 0);
		long maxStars = Math.Max(currentStars + m_maxValueStarsAdj, 1);
		
		long minScoreValue = EverLeaderboardScore.ConvertToScore(minStars);
		long maxScoreValue = EverLeaderboardScore.ConvertToScore(maxStars);
		
		return AddRecommendedFriends(a_usersToAdd, minScoreValue, maxScoreValue);
	}
	
	/// <summary>
	/// Rejects counts of zero or less; otherwise starts a score-range search on the named
	/// leaderboard and returns true at once. The callback only logs the users it receives.
	/// </summary>
	private bool AddRecommendedFriends(int a_usersToAdd, long a_minScoreValue, long a_maxScoreValue)
	{
		if(a_usersToAdd <= 0)
		{
			Logger.LogError(SUBSYSTEM, "AddRecommendedFriends called with invalid users to add - " + a_usersToAdd);
			return false;
		}
		
		LocalPlayerHandle.RecommendCriteria recommendCriteria = new LocalPlayerHandle.RecommendCriteria();
		recommendCriteria.MinValue = a_minScoreValue;
		recommendCriteria.MaxValue = a_maxScoreValue;
		recommendCriteria.ValueType = Leaderboard.RequestType.Score;
		recommendCriteria.LeaderboardType = LocalPlayerHandle.RecommendCriteria.LeaderboardNameType.ID;
		recommendCriteria.LeaderboardName = "NewGameCount";
		
		LocalPlayerHandle.FindRecommendedFriends(false, a_usersToAdd, delegate(UnityEngine.SocialPlatforms.IUserProfile[] a_users)
		{
			Logger.LogStatus(SUBSYSTEM, string.Format("Added {0} recommended friends", a_users.CountOrZero()));
			
			if(!a_users.IsNullOrEmpty())
			{
				foreach(UnityEngine.SocialPlatforms.IUserProfile u in a_users)
				{
					// Direct cast: every returned profile is expected to be a KIWrapUser.
					KIWrapUser user = (KIWrapUser)u;
					if(user.playerHandle == null || !user.playerHandle.isValidHandle)
					{
						Logger.LogWarning(SUBSYSTEM, "   Received invalid recommended friend");
						continue;
					}
					
					Logger.LogStatus(SUBSYSTEM, string.Format("   Added new recommended friend: {0}", user.playerHandle.userName));
				}
			}
		}, recommendCriteria);
		
		return true;
	}
	
	/// <summary>
	/// Shows the local-limit popup when the friend list is full, and a maximum of 0 turns that
	/// check off. Otherwise it accepts a pending request from the user if there is one, or sends a
	/// new request. Both paths report through FriendRequestCompleteHandler.
	/// </summary>
	public void SendFriendRequest(KIWrapUser a_user)
	{
		KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;
		if(localUser.playerHandle == null)
		{
			return;
		}
		
		LocalPlayerHandle localHandle = localUser.playerHandle;
		if(localHandle == null)
		{
			return;
		}
		
		//Prevent sending friend request for if already reached Max Friend Capacity
		if(localHandle.MaximumFriendCount > 0 && localHandle.OverallFriendCount >= localHandle.MaximumFriendCount)
		{
			//Display Max Friend Message
			GenericPopupControl.DisplayWindow(null, m_messageLocalMaxFriendSlotsReached.Text, GenericPopupControl.ButtonType.OK);
			return;
		}
		
		//Accept Friend Request
		if(localHandle.HasFriendRequest(a_user))
		{
			localHandle.AcceptFriendRequest(a_user, FriendRequestCompleteHandler);
		}
		//Send Friend Request
		else
		{
			localHandle.SendFriendRequest(a_user, FriendRequestCompleteHandler);
		}
	}
	
	/// <summary>
	/// Shows nothing on success. A full list on the other user gets its own popup, and any other
	/// result shows the generic server error.
	/// </summary>
	protected void FriendRequestCompleteHandler(PlayerHandle.PlayerHandleResult a_result)
	{
		if(a_result == PlayerHandle.PlayerHandleResult.Success)
		{
			return;
		}
		
		//Max Friend Request Reached On Other User
		if(a_result == PlayerHandle.PlayerHandleResult.MaxFriendSlotsReached)
		{
			//Display Max Friend Message
			GenericPopupControl.DisplayWindow(null, m_messageFriendMaxFriendSlotsReached.Text, GenericPopupControl.ButtonType.OK);
		}
		//General Error Message
		else
		{
			//Display General Error Message
			GenericPopupControl.DisplayWindow(null, m_messageServerError.Text, GenericPopupControl.ButtonType.OK);
		}
	}
	
	/// <summary>
	/// Friend progress cached for one user, stale after UPDATE_TIME seconds. Sorting puts records
	/// with no data first, then orders by total stars and highest level, and finally by name in
	/// descending order.
	/// </summary>
	public class EverFriendData : IComparable<EverFriendData>
	{
		
		public const float UPDATE_TIME = 300f; 	//5 Minutes
		
		//VARS
		private KIWrapUser m_user;
		private ZenvaTor.FriendDataClient m_friendData;
		/// <summary>
		/// Time.time of the last SetFriendData; it only matters once HasFriendData is true.
		/// </summary>
		private float m_lastUpdateTime;
		
		/// <summary>
		/// Raised after each SetFriendData, whether from a server reply or from the local refresh
		/// in GetEverFriendData.
		/// </summary>
		public System.Action OnFriendLoaded;
		
		//PROPERTIES
		public KIWrapUser User { get { return m_user; } }
		/// <summary>
		/// Empty string when the user has no valid handle, so such records never match a server
		/// handle ID.
		/// </summary>
		public string HandleID { get { return m_user != null && m_user.playerHandle != null && m_user.playerHandle.isValidHandle ? m_user.playerHandle.handleID : string.Empty; } }
		public string HandleName { get { return m_user != null && m_user.playerHandle != null && m_user.playerHandle.isValidHandle ? m_user.playerHandle.userName : string.Empty; } }
		
		public bool HasFriendData { get { return m_friendData != null; } }
		public bool UpdateNeeded
		{
			get
			{
				if(!HasFriendData)
				{
					return true;
				}
				
				// Time.time is scaled game time; data set at 100 s becomes stale at 400 s.
				if(Time.time - m_lastUpdateTime >= UPDATE_TIME)
				{
					return true;
				}
				
				return false;
			}
		}
		
		/// <summary>
		/// 0 until data arrives, and the same applies to HighestLevel.
		/// </summary>
		public long TotalStars { get { return m_friendData != null ? m_friendData.m_totalStars : 0; } }
		public long HighestLevel { get { return m_friendData != null ? m_friendData.m_highestLevel : 0; } }
		
		//Constructors
		public EverFriendData(KIWrapUser a_user)
		{
			m_user = a_user;
		}
		
		//METHODS
		public void SetFriendData(ZenvaTor.FriendDataClient a_data)
		{
			m_friendData = a_data;
			m_lastUpdateTime = Time.time;
			
			//Update Post Set
			if(OnFriendLoaded != null)
			{
				OnFriendLoaded();
			}
		}
		
		public int CompareTo(EverFriendData a_friendData)
		{
			// A null argument gives -1, which puts this record before null.
			int compVal = a_friendData != null ? 0 : -1;
			if(compVal != 0) return compVal;
			
			//HasData
			compVal = HasFriendData.CompareTo(a_friendData.HasFriendData);
			if(compVal != 0) return compVal;
			
			//TotalStars
			compVal = TotalStars.CompareTo(a_friendData.TotalStars);
			if(compVal != 0) return compVal;
			
			//HighestLevel
			compVal = HighestLevel.CompareTo(a_friendData.HighestLevel);
			if(compVal != 0) return compVal;
			
			// The operands are swapped, so names sort in descending order when all else is equal.
			return a_friendData.HandleName.CompareTo(HandleName);
		}
		
		public override string ToString()
		{
			return string.Format("EverFriendData - User[{0}] HandleName[{1}] HandleID[{2}] FriendData[{3}] TotalStars[{4}] HighestLevel[{5}]", User, HandleName, HandleID, m_friendData, TotalStars, HighestLevel);
		}
	}
}
