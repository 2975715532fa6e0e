using System.Linq;

namespace Platform.Login
{
	public partial class LocalPlayerHandle : PlayerHandle, UnityEngine.SocialPlatforms.ILocalUser
	{
		/// <summary>
		/// Seconds between relationship polls. Construct multiplies it by 1000 for the recurring
		/// request, so 30 becomes 30000 milliseconds.
		/// </summary>
		private const float RELATIONSHIP_POLLING_INTERVAL = 30f; //30 seconds
		
		/// <summary>
		/// Matches any whitespace, '[', ']', '_', '"', '\'' or '`' that appears twice in a row, as
		/// in "a  b" or "x__y". A trimmed name that matches is rejected locally with
		/// PlayerHandleInvalid, and no request is sent.
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex sm_doubleCharacters = new System.Text.RegularExpressions.Regex(@"([\s\[\]_""'`])\1");
		/// <summary>
		/// Read once in the static constructor. Endpoint names such as "acceptInvitation" are
		/// appended with no separator, so the configured value must carry its own trailing one.
		/// </summary>
		protected static readonly string FRIENDS_SERVICE_URL;
		
		/// <summary>
		/// An event triggered when this user's block list is updated.
		/// </summary>
		public static System.Action OnBlockListUpdated;
		
		/// <summary>
		/// An event triggered when this user's friend list is updated.
		/// </summary>
		public static System.Action OnFriendListUpdated;
		
		/// <summary>
		/// An event triggered when this user's friend request list is updated.
		/// </summary>
		public static System.Action OnFriendRequestsUpdated;
		
		/// <summary>
		/// An event triggered when this user's friend stats are updated.
		/// </summary>
		public static System.Action OnFriendStatsUpdated;
		
		/// <summary>
		/// An event triggered when this user's gift stats are updated.
		/// </summary>
		public static System.Action OnGiftStatsUpdated;
		
		/// <summary>
		/// An event triggered when this user's pending friend list is updated.
		/// </summary>
		public static System.Action OnPendingFriendsUpdated;
		
		/// <summary>
		/// An event triggered when new friend recommendation have been retrieved.
		/// </summary>
		public static System.Action OnRecommendedFriendsUpdated;
		
		/// <summary>
		/// An event triggered when this user's friend list is updated with account IDs.
		/// </summary>
		public static System.Action<AuthenProvider> OnAccountFriendsUpdated;
		
		[System.Obsolete("Jan. 20, 2017: Use OnAccountFriendsUpdated instead.", true)]
		public static System.Action OnFacebookFriendsUpdated;
		
		/// <summary>
		/// Replaced, not edited, whenever a poll reports a different subject or body.
		/// SendEmailInvitation always uses the latest instance.
		/// </summary>
		private static Platform.Networking.EmailMessage sm_emailInvitation = new Platform.Networking.EmailMessage(null, null);
		/// <summary>
		/// Static, so recommendations are shared by every LocalPlayerHandle and are not cleared
		/// when a new instance is constructed. Holds player handle IDs.
		/// </summary>
		private static System.Collections.Generic.HashSet<string> sm_recommendedFriends = new System.Collections.Generic.HashSet<string>();
		
		/// <summary>
		/// One poller is shared by all instances. The first Construct creates it, and later
		/// constructions only restart it.
		/// </summary>
		private static Platform.Networking.RecurringWebRequest sm_relationshipPolling = null;
		/// <summary>
		/// Keyed by friend handle ID, mapping to a sorted list of gift names. ParseFriends swaps in
		/// a new dictionary only when something changed.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> m_receivedGifts = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
		/// <summary>
		/// Same shape and replacement rule as m_receivedGifts. SentGiftToAll reads it.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> m_sentGifts = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
		/// <summary>
		/// Keyed by gift name. ParseGiftStats replaces it wholesale; ModifyGiftStats edits it in
		/// place.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, SocialGiftStats> m_giftStats = new System.Collections.Generic.Dictionary<string, SocialGiftStats>();
		
		/// <summary>
		/// Num moves locally with every tracked friend or pending friend change, and the next poll
		/// overwrites it with server values.
		/// </summary>
		private LocalPlayerHandle.FriendStats m_friendStats = new LocalPlayerHandle.FriendStats();
		private System.Collections.Generic.HashSet<string> m_blockedUsers = new System.Collections.Generic.HashSet<string>();
		private System.Collections.Generic.HashSet<string> m_friendRequests = new System.Collections.Generic.HashSet<string>();
		private System.Collections.Generic.HashSet<string> m_friends = new System.Collections.Generic.HashSet<string>();
		private System.Collections.Generic.HashSet<string> m_pendingFriends = new System.Collections.Generic.HashSet<string>();
		/// <summary>
		/// One set per authenticator, indexed by (int)AuthenProvider. Every index from 0 to
		/// NUM_AUTHENTICATORS-1 must therefore exist, and a negative or larger index throws.
		/// </summary>
		private System.Collections.Generic.HashSet<string>[] m_accountFriends = Array_Extension.Populate(new System.Collections.Generic.HashSet<string>[AuthenProviderFactory.NUM_AUTHENTICATORS]);
		
		/// <summary>
		/// Identifies whether or not the local player is underage.
		/// <para>"Underage" players cannot load friends without special handling.</para>
		/// </summary>
		/// <remarks>
		/// Unity Social.localUser only.
		/// </remarks>
		bool UnityEngine.SocialPlatforms.ILocalUser.underage
		{
			// Not implemented for this class; reading any of these ILocalUser members throws
			// NotSupportedException.
			get { throw new System.NotSupportedException(); }
		}
		
		/// <summary>
		/// The local player's friends.
		/// </summary>
		/// <returns>The player's close friends, by account ID, sorted by name.</returns>
		/// <remarks>Unity Social.localUser only.</remarks>
		UnityEngine.SocialPlatforms.IUserProfile[] UnityEngine.SocialPlatforms.ILocalUser.friends
		{
			get { throw new System.NotSupportedException(); }
		}
		
		/// <summary>
		/// Identifies whether or not the local player has already been authenticated and has 
		/// received valid user information.
		/// </summary>
		/// <remarks>
		/// Deprecated in 5.6: all implementations are expected to return true if the platform defines
		/// a local user; otherwise, false.
		/// <para>Unity Social.localUser only.</para>
		/// </remarks>
		bool UnityEngine.SocialPlatforms.ILocalUser.authenticated
		{
			get { throw new System.NotSupportedException(); }
		}
		
		/// <summary>
		/// Authenticates the local user on the current platform.
		/// </summary>
		/// <param name="callback">Called upon sign-in process completion, identifying success or failure.</param>
		/// <remarks>Unity Social.localUser only.</remarks>
		void UnityEngine.SocialPlatforms.ILocalUser.Authenticate(System.Action<bool> callback)
		{
			throw new System.NotSupportedException();
		}
		
		/// <summary>
		/// Loads the current platform's list of close friends.
		/// </summary>
		/// <param name="callback">Called upon friend list retrieval completion, identifiying success or failure.</param>
		/// <remarks>
		/// If successful, the friend list will be populated with information about the local
		/// user's closest friends (e.g.: Facebook friends who already play the game). The list
		/// can be retrieved through the <code>ILocalUser.friends</code> property.
		/// <para>Unity Social.localUser only.</para>
		/// </remarks>
		void UnityEngine.SocialPlatforms.ILocalUser.LoadFriends(System.Action<bool> callback)
		{
			throw new System.NotSupportedException();
		}
		
		/// <summary>
		/// Identifies whether or not PlayerHandle information is being shared with friends.
		/// </summary>
		public override bool isFriend
		{
			// The local player always counts as sharing with friends, whatever the base class
			// reports.
			get { return true; }
		}
		
		/// <summary>
		/// The number of friends currently in the local player's friend list.
		/// </summary>
		public int CurrentFriendCount
		{
			get { return m_friends.Count; }
		}
		
		/// <summary>
		/// The number of friend requests the local player has received. 
		/// </summary>
		public int FriendRequestCount
		{
			get { return m_friendRequests.Count; }
		}
		
		/// <summary>
		/// The maximum number of friends the local player can have. 
		/// </summary>
		public int MaximumFriendCount
		{
			get { return m_friendStats.Max; }
		}
		
		/// <summary>
		/// The number of friends stored in the server database for the local player. 
		/// </summary>
		public int OverallFriendCount
		{
			get { return m_friendStats.Num; }
		}
		
		/// <summary>
		/// The number of pending friends who are not yet in the local player's friend list.
		/// </summary>
		public int PendingFriendCount
		{
			// Server total minus locally tracked friends. With a server count of 12 and 10 tracked
			// friends this gives 2. Because pending friends also move Num, the value reflects
			// local changes before the next poll.
			get { return this.OverallFriendCount - this.CurrentFriendCount; }
		}
		
		/// <summary>
		/// The received gifts, keyed by from-user handle ID, with mapped lists of gift types.
		/// </summary>
		/// <value>The social gifts.</value>
		public ReadOnlyDictionary<string, System.Collections.Generic.List<string>> SocialGifts
		{
			// Keys are sender handle IDs. A friend whose received-gift array was empty has no
			// entry, which HasGift relies on.
			get { return m_receivedGifts.AsReadOnly(); }
		}
		
		/// <summary>
		/// Gets the total number of friends gifts sent / allowed, keyed by gift type.
		/// </summary>
		/// <value>The gift stats.</value>
		public ReadOnlyDictionary<string, SocialGiftStats> GiftStats
		{
			get { return m_giftStats.AsReadOnly(); }
		}
		
		/// <summary>
		/// Identifies whether or not the account friends have been submitted to the server.
		/// </summary>
		protected bool SubmittedAccountFriends
		{ get; private set; }
		
		/// <summary>
		/// Identifies whether or not the relationship poller is allowed to poll.
		/// </summary>
		private bool CanPollNow
		{ get; set; }
		
		/// <summary>
		/// Identifies how many friend recommendations should be fetched. Set to 0 or negative for unlimited.
		/// </summary>
		public static int RecommendedFriendLimit
		{ get; set; }
		
		/// <summary>
		/// Identifies whether or not the local user is waiting for the server to return friend relationship information.
		/// </summary>
		/// <value>The waiting for friends.</value>
		protected static string WaitingForFriends
		{ get; set; }
		
		public LocalPlayerHandle()
		{}
		
		/// <summary>
		/// Runs once per app domain, so changing the FriendsURL config later has no effect on this
		/// class.
		/// </summary>
		static LocalPlayerHandle()
		{
			FRIENDS_SERVICE_URL = ClientConfig.Instance().Get<string>("FriendsURL", null);
		}
		
		/// <summary>
		/// Authenticates the active local player.
		/// </summary>
		/// <param name="callback">Called upon sign-in process completion, identifying success or failure.</param>
		/// <remarks>Active local player only.</remarks>
		public void Authenticate(System.Action<bool, string> callback)
		{
			throw new System.NotSupportedException();
		}
		
		/// <summary>
		/// Only defers to the base class; none of the relationship sets are copied.
		/// </summary>
		public override void CopyFrom(PlayerHandle a_source)
		{
			base.CopyFrom(a_source);
		}
		
		/// <summary>
		/// Accepts a friend request the player has received from another player. 
		/// </summary>
		/// <param name="a_friendRequest">The friend request.</param>
		/// <param name="OnComplete">Called upon accept process completion, identifying success or failure.</param>
		public void AcceptFriendRequest(IAuthUser a_friendRequest, RequestCallback OnComplete = null)
		{
			// Each public relationship method only starts a coroutine. The outcome, including
			// validation failures, arrives solely through OnComplete.
			Runnable.Run(this.AcceptInvitation(a_friendRequest, OnComplete), "AcceptInvitation");
		}
		
		/// <summary>
		/// Blocks a user. Prevents any pending relationship being established and removes any
		/// existing relationship between the local player and the specified user.
		/// </summary>
		/// <param name="a_blockUser">The user to block.</param>
		/// <param name="OnComplete">Called upon block process completion, identifying success or failure.</param>
		public void BlockUser(IAuthUser a_blockUser, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.BlockRelationship(a_blockUser, OnComplete), "BlockRelationship");
		}
		
		/// <summary>
		/// Cancels a friend request sent from the player to another user. 
		/// </summary>
		/// <param name="a_pendingFriend">The user that should no longer be a pending friend.</param>
		/// <param name="OnComplete">Called upon cancel process completion, identifying success or failure.</param>
		public void CancelFriendRequest(IAuthUser a_pendingFriend, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.RemoveRelationship(a_pendingFriend, LocalPlayerHandle.Relationship.PendingFriend, OnComplete), "RemoveRelationshipCancel");
		}
		
		/// <summary>
		/// Collects all pending gifts from any number of friends. 
		/// </summary>
		/// <param name="OnComplete">Called upon collection process completion, identifying success or failure.</param>
		public void CollectGifts(RequestCallback OnComplete = null)
		{
			this.CollectGifts(null, null, OnComplete);
		}
		
		/// <summary>
		/// Collects all pending gifts from a specified friend.
		/// </summary>
		/// <param name="a_fromFriend">The user that sent the gift.</param>
		/// <param name="OnComplete">Called upon collection process completion, identifying success or failure.</param>
		public void CollectGifts(IAuthUser a_fromFriend, RequestCallback OnComplete = null)
		{
			this.CollectGifts(a_fromFriend, null, OnComplete);
		}
		
		/// <summary>
		/// Collects all pending gifts of a specified type from any number of friends. 
		/// </summary>
		/// <param name="a_giftName">The type of gift to collect on friends.</param>
		/// <param name="OnComplete">Called upon collection process completion, identifying success or failure.</param>
		public void CollectGifts(string a_giftName, RequestCallback OnComplete = null)
		{
			this.CollectGifts(null, a_giftName, OnComplete);
		}
		
		/// <summary>
		/// Collects all pending gifts of a specified type from a given friend. 
		/// </summary>
		/// <param name="a_fromFriend">The user that sent the gifts.</param>
		/// <param name="a_giftName">The type of gift to collect on friends.</param>
		/// <param name="OnComplete">Called upon collection process completion, identifying success or failure.</param>
		public void CollectGifts(IAuthUser a_fromFriend, string a_giftName, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.CollectPendingGifts(a_fromFriend, a_giftName, OnComplete), "CollectPendingGifts");
		}
		
		/// <summary>
		/// Cull recommended friends with last activity time older than OR equal to a_inactivityDuration.
		/// </summary>
		/// <param name="a_inactivityDuration">The amount of hours since last time played.</param>
		public void CullRecommendedFriends(int a_inactivityDuration)
		{
			// Zero or a negative duration disables culling entirely, with no load and no requests.
			if (a_inactivityDuration <= 0)
				return;
			
			this.LoadUsersByRelationship(LocalPlayerHandle.Relationship.RecommendedFriend, 
                         (UnityEngine.SocialPlatforms.IUserProfile[] a_users) => 
                         {
				// One timestamp for the whole pass, so every user is measured against the same
				// moment.
				System.DateTime now = System.DateTime.UtcNow;
				
				foreach (IAuthUser user in a_users.Cast<IAuthUser>())
				{
					PlayerHandle handle = user.playerHandle;
					
					if (handle == null)
						continue;
					
					// Fractional hours. With a limit of 48, a user last active 50.5 hours ago is
					// ignored, and one active 47.9 hours ago is kept.
					var _intervalInHrs = (now - handle.lastActivityTime).TotalHours;
					// Each ignored user starts its own removeRelationship request, so a large cull
					// issues many requests at once.
					if (_intervalInHrs >= a_inactivityDuration)
						this.IgnoreRecommendation(user);
				}
			}, new AuthenProvider[0]);
		}
		
		/// <summary>
		/// Declines a friend request the player has received from another player.
		/// </summary>
		/// <param name="a_friendRequest">The friend request.</param>
		/// <param name="OnComplete">Called upon decline process completion, identifying success or failure.</param>
		public void DeclineFriendRequest(IAuthUser a_friendRequest, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.DeclineInvitation(a_friendRequest, OnComplete), "DeclineInvitation");
		}
		
		/// <summary>
		/// Gets the friends gift stats for a gift type.
		/// </summary>
		/// <returns>The social gift stats for type.</returns>
		/// <param name="a_giftType">The gift type on which to report stats.</param>
		public SocialGiftStats? GetSocialGiftStats(string a_giftType)
		{
			SocialGiftStats value;
			
			// Null is checked first because Dictionary.TryGetValue throws on a null key. An empty
			// or unknown type returns null rather than a default struct.
			if (!string.IsNullOrEmpty(a_giftType) && m_giftStats.TryGetValue(a_giftType, out value))
				return value;
			
			return null;
		}
		
		/// <summary>
		/// Determines if a user is an account friend of the local player (using a given authenticator).
		/// </summary>
		/// <returns><code>true</code> if the specified user has the account friend; otherwise, <code>false</code>.</returns>
		/// <param name="a_user">The user in question.</param>
		/// <param name="a_providerID">The ID of the separate authenticator authority used to provide account friend IDs.</param>
		public bool HasAccountFriend(IAuthUser a_user, AuthenProvider a_providerID)
		{
			int providerID = (int)a_providerID;
			
			// A negative provider value (unsupported) returns false. A value at or above
			// NUM_AUTHENTICATORS throws when indexing m_accountFriends.
			return (providerID >= 0 && LocalPlayerHandle.IsTrackedUser(a_user, m_accountFriends[providerID]));
		}
		
		/// <summary>
		/// Determines if a user is a blocked user of the local player.
		/// </summary>
		/// <returns><code>true</code> if the specified user has been blocked; otherwise, <code>false</code>.</returns>
		/// <param name="a_user">The user in question.</param>
		public bool HasBlockedUser(IAuthUser a_user)
		{
			return LocalPlayerHandle.IsTrackedUser(a_user, m_blockedUsers);
		}
		
		[System.Obsolete("Jan. 20, 2017: Use HasAccountFriend instead.")]
		public bool HasFacebookFriend(IAuthUser a_user)
		{
			// Equivalent to HasAccountFriend with AP_FACEBOOK.
			return this.HasAccountFriend(a_user, AuthenProvider.AP_FACEBOOK);
		}
		
		/// <summary>
		/// Determines if a user is a friend of the local player.
		/// Method may be used to identify if a pending friend has accepted a request.
		/// </summary>
		/// <returns><code>true</code> if the specified user is a friend; otherwise, <code>false</code>.</returns>
		/// <param name="a_friend">The user in question.</param>
		public bool HasFriend(IAuthUser a_friend)
		{
			return LocalPlayerHandle.IsTrackedUser(a_friend, m_friends);
		}
		
		/// <summary>
		/// Determines if a user sent a friend request to the local player.
		/// </summary>
		/// <returns><code>true</code> if the specified user sent a friend request to the local player; otherwise, <code>false</code>.</returns>
		/// <param name="a_fromUser">The user in question.</param>
		public bool HasFriendRequest(IAuthUser a_fromUser)
		{
			return LocalPlayerHandle.IsTrackedUser(a_fromUser, m_friendRequests);
		}
		
		/// <summary>
		/// Determines if one or more gifts from a given user are available to collect.
		/// </summary>
		/// <returns>True if gifts are ready to be collected from the specified user; otherwise, false.</returns>
		/// <param name="a_fromUser">The user from which collectable gifts originate.</param>
		public bool HasGift(IAuthUser a_fromUser)
		{
			// Each level is checked, so a user without a handle or ID simply reports no gifts.
			if (a_fromUser == null)
				return false;
			
			if (a_fromUser.playerHandle == null)
				return false;
			
			if (string.IsNullOrEmpty(a_fromUser.playerHandle.id))
				return false;
			
			return m_receivedGifts.ContainsKey(a_fromUser.playerHandle.id);
		}
		
		/// <summary>
		/// Determines if a user is a pending friend of the local player.
		/// Method may be used to identify if the local player sent a friend request to another user.
		/// </summary>
		/// <returns>
		/// <code>true</code> if the local player sent a friend request to the specified user; otherwise, <code>false</code>.</returns>
		/// <param name="a_pendingFriend">The user in question.</param>
		public bool HasPendingFriend(IAuthUser a_pendingFriend)
		{
			return LocalPlayerHandle.IsTrackedUser(a_pendingFriend, m_pendingFriends);
		}
		
		/// <summary>
		/// Ignores a recommendation, removing it from the list of recommendations.
		/// Subsequent reports of recommendations may still include a relationship.
		/// </summary>
		/// <param name="a_recommendation">The friend recommendation to remove.</param>
		/// <param name="OnComplete">Called upon recommendation removal process completion, identifying success or failure.</param>
		public void IgnoreRecommendation(IAuthUser a_recommendation, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.RemoveRelationship(a_recommendation, LocalPlayerHandle.Relationship.RecommendedFriend, OnComplete), "RemoveRelationshipIgnore");
		}
		
		/// <summary>
		/// Loads information on a set of users by relationship type.
		/// <para>NOTE: On the account friend relationship type, if the authenticator isn't specified (e.g. 
		/// <code>AP_UNSUPPORTED</code>), an ArgumentException is thrown. Pass an array of valid authenticators
		/// for this relationship; otherwise, omit additional arguments.</para>
		/// </summary>
		/// <param name="a_relationship">The types of relationship(s) for loading user information.</param>
		/// <param name="OnUsersLoaded">Called upon completion of the request, containing the loaded users.</param>
		public void LoadUsersByRelationship(LocalPlayerHandle.Relationship a_relationship, System.Action<UnityEngine.SocialPlatforms.IUserProfile[]> OnUsersLoaded = null, params AuthenProvider[] a_providerIDs)
		{
			// Until the first poll for the current CID completes, the request is re-issued from a
			// waiting coroutine, so callers get data from after that first poll rather than empty
			// sets.
			if (!string.IsNullOrEmpty(WaitingForFriends))
			{
				Runnable.Run(this.WaitForFriends(() => { this.LoadUsersByRelationship(a_relationship, OnUsersLoaded, a_providerIDs); }), "WaitForFriends");
				
				return;
			}
			
			Runnable.Run(this.WaitForUsers(a_relationship, a_providerIDs, OnUsersLoaded), "WaitForUsers");
		}
		
		/// <summary>
		/// Requests urgent poll of relationship information from the server. 
		/// </summary>
		public void PollNow()
		{
			// Ignored until CanPollNow is set; see Construct.
			if (this.CanPollNow)
			{
				// to improve responsiveness, update all relationship data.
				LocalPlayerHandle.NotifyAll();
				
				// then directly start a new poll request irrespective of polling state
				Runnable.Run(LocalPlayerHandle.PollRelationshipStatus(), "PollRelationshipStatus");
			}
		}
		
		/// <summary>
		/// Sends a friend request from the player to another user.
		/// <para>NOTE: If another user has already submitted a friend request to the player and
		/// you then attempt to <code>SendFriendRequest</code> to that user instead of using
		/// <code>AcceptFriendRequest</code>, the effort will simply be redirected to the status
		/// quo of accepting the friend request (silent failover). To test if that has occurred, 
		/// call <code>success = this.HasFriend(a_pendingFriend)</code> within a yield-returned
		/// coroutine.</para>
		/// </summary>
		/// <param name="a_pendingFriend">The user who would be the pending friend and receive a friend request.</param>
		/// <param name="OnComplete">Called upon request process completion, identifying success or failure.</param>
		public void SendFriendRequest(IAuthUser a_pendingFriend, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.InviteFriend(a_pendingFriend, OnComplete), "InviteFriend");
		}
		

		/// <summary>
		/// Sends all available friends gifts to any number of friends. 
		/// </summary>
		/// <param name="OnComplete">Called upon sending process completion, identifying success or failure.</param>
		public void SendGifts(RequestCallback OnComplete = null)
		{
			this.SendGifts(null, OnComplete);
		}
		
		/// <summary>
		/// Sends all available friend gifts of a given type to any number of friends.
		/// </summary>
		/// <param name="a_giftName">The type of gift to send to friends, or null for all available gifts.</param>
		/// <param name="OnComplete">Called upon sending process completion, identifying success or failure.</param>
		public void SendGifts(string a_giftName, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.SendSocialGift(a_giftName, OnComplete), "SendSocialGift");
		}
		
		/// <summary>
		/// Determines whether or not friend gifts of a type have been sent to all of the local
		/// player's friends.
		/// </summary>
		/// <returns><c>true</c> if the specified gift type has been sent to all; otherwise, <c>false</c>.</returns>
		/// <param name="a_giftName">The type of gift to identify.</param>
		public bool SentGiftToAll(string a_giftName)
		{
			// Vacuously true when there are no friends. A friend with no m_sentGifts entry or
			// without the named gift makes it false.
			foreach (string friendID in m_friends)
			{
				System.Collections.Generic.List<string> friend = null;
				
				if (!m_sentGifts.TryGetValue(friendID, out friend))
					return false; // friend not in list
				
				if (!friend.Contains(a_giftName))
					return false; // friend is in list but didn't receive this type
			}
			
			return true;
		}
		
		/// <summary>
		/// Unblocks a user. Grants the user permission to specify a pending relationship with the
		/// local player.
		/// </summary>
		/// <param name="a_blockUser">The user to unblock.</param>
		/// <param name="OnComplete">Called upon unblock process completion, identifying success or failure.</param>
		public void Unblock(IAuthUser a_blockUser, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.RemoveRelationship(a_blockUser, LocalPlayerHandle.Relationship.BlockedUser, OnComplete), "RemoveRelationshipUnblock");
		}
		
		/// <summary>
		/// Unfriends a user, removing any relationships between that user and the local player.
		/// </summary>
		/// <param name="a_friend">The user to unfriend.</param>
		/// <param name="OnComplete">Called upon unfriend process completion, identifying success or failure.</param>
		public void Unfriend(IAuthUser a_friend, RequestCallback OnComplete = null)
		{
			Runnable.Run(this.RemoveRelationship(a_friend, LocalPlayerHandle.Relationship.Friend, OnComplete), "RemoveRelationshipUnfriend");
		}
		
		/// <summary>
		/// Local state is updated before the request so listeners see the change immediately. Each
		/// removal's result is kept so a failed request restores only what was actually changed.
		/// </summary>
		private System.Collections.IEnumerator AcceptInvitation(IAuthUser a_friendRequest, RequestCallback OnComplete = null)
		{
			if (a_friendRequest == null)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			else if (a_friendRequest.playerHandle == null)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Invalid player handle for accepting friend request {0}:{1}", a_friendRequest.id, a_friendRequest.userName));
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			
			// pre-update results by assuming success
			if (this.HasFriendRequest(a_friendRequest) == false)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.Success);
				yield break;
			}
			
			this.RemoveTrackedFriendRequest(a_friendRequest);
			bool friend = this.AddTrackedFriend(a_friendRequest);
			bool[] accounts = this.RemoveTrackedAccountFriend(a_friendRequest);
			bool recommended = LocalPlayerHandle.RemoveTrackedRecommendedFriend(a_friendRequest);
			
			// While this scope is open, a poll that finishes discards its response and restarts,
			// so a snapshot taken before this change cannot overwrite the local update.
			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				formData.AddField("playerId", a_friendRequest.playerHandle.id);
				
				string url = FRIENDS_SERVICE_URL + "acceptInvitation";
				// Not the first yield: the coroutine polls isDone every frame until the
				// transaction completes.
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "acceptInvitation", out response);
				
				// post-restore failed results
				if (status != PlayerHandle.PlayerHandleResult.Success)
				{
					// On MaxFriendSlotsReached or SenderNonExistent the friend request is not put
					// back. Every other failure restores it.
					if (status != PlayerHandleResult.MaxFriendSlotsReached && status != PlayerHandleResult.SenderNonExistent)
						this.AddTrackedFriendRequest(a_friendRequest);
					
					if (friend) this.RemoveTrackedFriend(a_friendRequest);
					// The bool[] from the earlier removal says which provider sets held the user,
					// and only those are re-added.
					this.AddTrackedAccountFriend(a_friendRequest, accounts);
					if (recommended) LocalPlayerHandle.AddTrackedRecommendedFriend(a_friendRequest);
				}
				
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, status);
			}
		}
		
		/// <summary>
		/// Adds a given user to the tracked collection of account friends with authentication behavior.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be added and was successfully added to the 
		/// collection of account friends, otherwise <c>false</c>.</returns>
		/// <param name="a_friend">The user to add.</param>
		/// <param name="a_accounts">Identifies (by index) which account friends to add.</param>
		protected bool AddTrackedAccountFriend(IAuthUser a_friend, bool[] a_accounts)
		{
			// Index i of a_accounts maps to provider i. A null or empty array adds nothing and
			// returns false.
			bool added = false;
			
			if (!Enumerable_Extension.IsNullOrEmpty(a_accounts))
			{
				for (int providerID = 0; providerID < a_accounts.Length;providerID++)
				{
					// The delegate captures the shared loop variable. This is correct only because
					// AddTrackedUser invokes it synchronously, while providerID still holds the
					// current index.
					if (a_accounts[providerID])
						added |= LocalPlayerHandle.AddTrackedUser(a_friend, m_accountFriends[providerID], delegate { if(LocalPlayerHandle.OnAccountFriendsUpdated != null) { LocalPlayerHandle.OnAccountFriendsUpdated((AuthenProvider)providerID); } });
				}
			}
			
			return added;
		}
		
		/// <summary>
		/// Adds a given user to the tracked block user list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be added and was successfully added to the 
		/// tracked block user list, otherwise <c>false</c>.</returns>
		/// <param name="a_blockUser">The user to add.</param>
		protected bool AddTrackedBlockedUser(IAuthUser a_blockUser)
		{
			return LocalPlayerHandle.AddTrackedUser(a_blockUser, m_blockedUsers, LocalPlayerHandle.OnBlockListUpdated);
		}
		
		/// <summary>
		/// Adds a given user to the tracked friends list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be added and was successfully added to the 
		/// tracked friends list, otherwise <c>false</c>.</returns>
		/// <param name="a_friend">The user to add.</param>
		protected bool AddTrackedFriend(IAuthUser a_friend)
		{
			// The isFriend flag is set even when the ID is already tracked or missing, so the
			// handle reflects the relationship regardless of the return value.
			if (a_friend != null && a_friend.playerHandle != null)
				a_friend.playerHandle.isFriend = true;
			
			// The friend counter and the event move only when the set actually changed, so
			// repeated adds do not inflate Num.
			if (LocalPlayerHandle.AddTrackedUser(a_friend, m_friends, LocalPlayerHandle.OnFriendListUpdated))
			{
				this.IncrementFriendCounter();
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Adds a given user to the tracked friend request list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be added and was successfully added to the 
		/// friend request list, otherwise <c>false</c>.</returns>
		/// <param name="a_fromUser">The user to add.</param>
		protected bool AddTrackedFriendRequest(IAuthUser a_fromUser)
		{
			return LocalPlayerHandle.AddTrackedUser(a_fromUser, m_friendRequests, LocalPlayerHandle.OnFriendRequestsUpdated);
		}
		
		/// <summary>
		/// Adds a given user to the tracked pending friends list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be added and was successfully added to the 
		/// tracked pending friends list, otherwise <c>false</c>.</returns>
		/// <param name="a_pendingFriend">The user to add.</param>
		protected bool AddTrackedPendingFriend(IAuthUser a_pendingFriend)
		{
			// Pending friends also increment Num, matching how the server counts toward
			// OverallFriendCount.
			if (LocalPlayerHandle.AddTrackedUser(a_pendingFriend, m_pendingFriends, LocalPlayerHandle.OnPendingFriendsUpdated))
			{
				this.IncrementFriendCounter();
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Besides the null and missing-handle checks, blocking oneself is rejected with
		/// MissingRequired and no request.
		/// </summary>
		private System.Collections.IEnumerator BlockRelationship(IAuthUser a_blockUser, RequestCallback OnComplete = null)
		{
			if (a_blockUser == null)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			else if (a_blockUser.playerHandle == null)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Invalid player handle for blocking user {0}:{1}", a_blockUser.id, a_blockUser.userName));
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			else if (a_blockUser.playerHandle.id == this.id)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, "Attempt to block self");
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			
			// pre-update results by assuming success
			if (this.HasBlockedUser(a_blockUser))
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.Success);
				yield break;
			}
			
			// Blocking clears every other relationship locally. Each flag records whether that set
			// held the user so a failure restores exactly those.
			this.AddTrackedBlockedUser(a_blockUser);
			bool friend = this.RemoveTrackedFriend(a_blockUser);
			bool[] accounts = this.RemoveTrackedAccountFriend(a_blockUser);
			bool pending = this.RemoveTrackedPendingFriend(a_blockUser);
			bool invitation = this.RemoveTrackedFriendRequest(a_blockUser);
			bool recommended = LocalPlayerHandle.RemoveTrackedRecommendedFriend(a_blockUser);
			
			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				formData.AddField("playerId", a_blockUser.playerHandle.id);
				
				string url = FRIENDS_SERVICE_URL + "blockRelationship";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "blockRelationship", out response);
				
				// post-restore failed results
				if (status == PlayerHandle.PlayerHandleResult.Success)
				{
					// After a successful block, if the user was in any account-friend set, the
					// submitted account friends are rebuilt so the server list no longer includes
					// them.
					if (System.Linq.Enumerable.Any(accounts, a_tracked => a_tracked)) this.ResubmitAccountFriends();
				}
				else
				{
					this.RemoveTrackedBlockedUser(a_blockUser);
					if (friend) this.AddTrackedFriend(a_blockUser);
					this.AddTrackedAccountFriend(a_blockUser, accounts);
					if (pending) this.AddTrackedPendingFriend(a_blockUser);
					if (invitation) this.AddTrackedFriendRequest(a_blockUser);
					if (recommended) LocalPlayerHandle.AddTrackedRecommendedFriend(a_blockUser);
				}
				
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, status);
			}
		}
		
		/// <summary>
		/// The base class is constructed before polling starts, so the poller can find this handle.
		/// </summary>
		protected override void Construct(ConstructionArgs a_constructionArgs)
		{
			base.Construct(a_constructionArgs);
			
			if (sm_relationshipPolling == null)
				sm_relationshipPolling = new Platform.Networking.RecurringWebRequest(RELATIONSHIP_POLLING_INTERVAL*1000, LocalPlayerHandle.PollRelationshipStatus(), "PollRelationships");
			else
				this.CanPollNow = true;
			
			sm_relationshipPolling.Start();
			// Assigned after polling starts. Loads issued from now on wait until a poll under this
			// CID finishes.
			WaitingForFriends = LoginIDs.CID;
		}
		
		private System.Collections.IEnumerator DeclineInvitation(IAuthUser a_friendRequest, RequestCallback OnComplete = null)
		{
			if (a_friendRequest == null)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			else if (a_friendRequest.playerHandle == null)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Invalid player handle for declining friend request {0}:{1}", a_friendRequest.id, a_friendRequest.userName));
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			
			// pre-update results by assuming success
			if (this.HasFriendRequest(a_friendRequest) == false)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.Success);
				yield break;
			}
			
			// Declining only touches the friend request set; friends, account friends and
			// recommendations are left alone.
			this.RemoveTrackedFriendRequest(a_friendRequest);
			
			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				formData.AddField("playerId", a_friendRequest.playerHandle.id);
				
				string url = FRIENDS_SERVICE_URL + "declineInvitation";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "declineInvitation", out response);
				
				// post-restore failed results
				if (status != PlayerHandleResult.Success)
					this.AddTrackedFriendRequest(a_friendRequest);
				
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, status);
			}
		}
		
		protected void DecrementFriendCounter()
		{
			// FriendStats is an immutable struct; the operator returns a copy with Num minus one
			// and Max unchanged. Nothing stops Num from going below zero.
			m_friendStats--;
			
			if (LocalPlayerHandle.OnFriendStatsUpdated != null)
				LocalPlayerHandle.OnFriendStatsUpdated();
		}
		
		protected void IncrementFriendCounter()
		{
			m_friendStats++;
			
			if (LocalPlayerHandle.OnFriendStatsUpdated != null)
				LocalPlayerHandle.OnFriendStatsUpdated();
		}
		
		private System.Collections.IEnumerator InviteFriend(IAuthUser a_pendingFriend, RequestCallback OnComplete = null)
		{
			if (a_pendingFriend == null)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			else if (a_pendingFriend.playerHandle == null)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Invalid player handle for inviting friend {0}:{1}", a_pendingFriend.id, a_pendingFriend.userName));
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			else if (a_pendingFriend.playerHandle.id == this.id)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, "Attempt to send friend request to self");
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			
			// self-correction for becoming friends
			if (this.HasFriendRequest(a_pendingFriend))
			{
				this.AcceptFriendRequest(a_pendingFriend, OnComplete);
				yield break;
			}
			
			// pre-update results by assuming success
			if (this.HasPendingFriend(a_pendingFriend))
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.Success);
				yield break;
			}
			
			// Adding a pending friend also drops the user from account-friend and recommendation
			// sets; failure reverses all three.
			this.AddTrackedPendingFriend(a_pendingFriend);
			bool[] accounts = this.RemoveTrackedAccountFriend(a_pendingFriend);
			bool recommended = LocalPlayerHandle.RemoveTrackedRecommendedFriend(a_pendingFriend);
			
			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				formData.AddField("playerId", a_pendingFriend.playerHandle.id);
				
				string url = FRIENDS_SERVICE_URL + "inviteFriend";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "inviteFriend", out response);
				
				// post-restore failed results
				if (status == PlayerHandle.PlayerHandleResult.Success)
				{
					if (System.Linq.Enumerable.Any(accounts, a_tracked => a_tracked)) this.ResubmitAccountFriends();
				}
				else
				{
					this.RemoveTrackedPendingFriend(a_pendingFriend);
					this.AddTrackedAccountFriend(a_pendingFriend, accounts);
					if (recommended) LocalPlayerHandle.AddTrackedRecommendedFriend(a_pendingFriend);
				}
				
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, status);
			}
		}
		
		/// <summary>
		/// ApplyModification receives the current stats (or default for a new type) and the amount,
		/// and its result replaces the entry.
		/// </summary>
		protected void ModifyGiftStats(string a_giftType, int a_byAmount, System.Func<SocialGiftStats, int, SocialGiftStats> ApplyModification)
		{
			// A zero amount changes nothing but still raises OnGiftStatsUpdated.
			if (a_byAmount == 0)
			{
				if (LocalPlayerHandle.OnGiftStatsUpdated != null)
					LocalPlayerHandle.OnGiftStatsUpdated();
				
				return;
			}
			
			if (string.IsNullOrEmpty(a_giftType))
			{ // if no gift is specified, apply the modification to everything
				// Keys are copied first because assigning into the dictionary while enumerating
				// its live key collection throws.
				foreach (var type in m_giftStats.Keys.ToArray())
					m_giftStats[type] = ApplyModification(m_giftStats[type], a_byAmount);
			}
			else
			{
				SocialGiftStats? stats = this.GetSocialGiftStats(a_giftType);
				
				// A negative change to an unknown type throws ArgumentException. A positive one
				// starts the type from default(SocialGiftStats).
				if (stats != null)
					m_giftStats[a_giftType] = ApplyModification(stats.Value, a_byAmount);
				else if (a_byAmount < 0)
					throw new System.ArgumentException(string.Format("Unknown gift type '{0}'", a_giftType));
				else
					m_giftStats[a_giftType] = ApplyModification(default(SocialGiftStats), a_byAmount);
			}
			
			if (LocalPlayerHandle.OnGiftStatsUpdated != null)
				LocalPlayerHandle.OnGiftStatsUpdated();
		}
		
		/// <summary>
		/// Parses the account friends as a client.
		/// </summary>
		/// <param name="a_response">The JSON data containing account friend information.</param>
		protected void ParseAccountFriends(Newtonsoft.Json.Linq.JObject a_response)
		{
			#pragma warning disable 0612,0618
			// Legacy response shape: only "recommendedFacebook" is present, so parsing is handed
			// to the AP_FACEBOOK-only path. When both arrays exist, the newer one wins.
			if (a_response != null && a_response.Value<Newtonsoft.Json.Linq.JArray>("recommendedFacebook") != null && a_response.Value<Newtonsoft.Json.Linq.JArray>("recommendedSocialFriends") == null)
			{
				this.ParseFacebookFriends(a_response);
				return;
			}
			#pragma warning restore 0612,0618
			
			// Read once per parse; decides both the skipping of AP_FACEBOOK entries and the count
			// check for that provider.
			bool notLoggedInToFacebook = !LoginClientFactory.LoginClient.IsLoggedIn(AuthenProvider.AP_FACEBOOK);
			
			// build collection of user-related playerHandles	
			// NOTE: at this time, we just know how many users match, but don't have a full report of any users,
			// until we load the user based on playerHandle's identifier (AccountPlayer.playerHandleID or PlayerHandle.id)
			System.Collections.Generic.List<PlayerHandle>[] returnedFriends = Array_Extension.Populate(new System.Collections.Generic.List<PlayerHandle>[AuthenProviderFactory.NUM_AUTHENTICATORS]);
			// Index i corresponds to provider i, and a set is replaced only when its flag ends up
			// true.
			bool[] accountChanged = new bool[AuthenProviderFactory.NUM_AUTHENTICATORS];
			
			var friends = a_response == null ? null : a_response.Value<Newtonsoft.Json.Linq.JArray>("recommendedSocialFriends");
			
			if (Enumerable_Extension.IsNullOrEmpty(friends) == false)
			{
				foreach (Newtonsoft.Json.Linq.JObject friend in friends)
				{
					PlayerHandle returnedFriend = PlayerHandle.CreateFromJSON(friend, null);
					
					if (returnedFriend == null)
						continue;
					
					// A comma-separated provider list. An entry without one is dropped even if the
					// handle parsed.
					var authenticators = friend.Value<string>("recommendedByAuthenticators");
					
					if (string.IsNullOrEmpty(authenticators))
						continue;
					
					// One friend listed under several providers is added to each provider's list,
					// so per-provider counts can add up to more than the number of entries.
					string[] providers = authenticators.Split(new []{','});
					
					foreach (var provider in providers)
					{
						AuthenProvider providerID = AuthenProvider.AP_UNSUPPORTED;
						providerID.TryParse(provider, out providerID);
						
						// ignore recommended friends listed with authentication not supported on this device
						int providerIndex = (int)providerID;
						// A name that does not map to a supported provider yields a negative value
						// and is skipped, which also keeps the array index in range.
						if (providerIndex < 0)
							continue;
						
						// ignore recommended friends listed with Facebook account handles,
						// because the local player is not logged in
						if (providerID == AuthenProvider.AP_FACEBOOK && notLoggedInToFacebook)
							continue;
						
						// store only this user as a separate collection of player handles, which will
						// be used to load existing instances of users
						returnedFriends[providerIndex].Add(returnedFriend);
						
						// notify of change
						if (!accountChanged[providerIndex] && !m_accountFriends[providerIndex].Contains(returnedFriend.id))
							accountChanged[providerIndex] = true;
					}
				}
			}
			
			// notify of change (with same count)
			for (int i = 0; i < AuthenProviderFactory.NUM_AUTHENTICATORS; i++)
			{
				// For AP_FACEBOOK while not logged in, the count is not compared, so an empty
				// result does not wipe the existing set.
				if (!accountChanged[i] && (i != (int)AuthenProvider.AP_FACEBOOK || notLoggedInToFacebook == false))
				{
					// Catches removals that the membership test cannot see. With an old set of
					// {a,b} and a returned list of [a], every member is known but 1 differs from
					// 2.
					if (m_accountFriends[i].Count != returnedFriends[i].Count)
						accountChanged[i] = true;
				}
			}
			
			// load existing users based on identifier in playerhandle, but don't track until it has a full set of favorable requirements
			var users = UnityEngine.Social.Active as IActiveSocial;
			
			// use data to populate the tracking sets
			for (int i = 0; i < AuthenProviderFactory.NUM_AUTHENTICATORS; i++)
				users.LoadUsersByPlayerHandle(returnedFriends[i].ToArray(), null);
			
			// Runs after the load requests are issued, so the new ID sets are in place before any
			// load callback can read them.
			for (int i = 0; i < AuthenProviderFactory.NUM_AUTHENTICATORS; i++)
			{
				if (accountChanged[i])
				{
					// A new set replaces the old one, and references taken earlier keep the
					// previous contents.
					m_accountFriends[i] = new System.Collections.Generic.HashSet<string>(returnedFriends[i].Select((a_accountFriend) => a_accountFriend.id));
					if (LocalPlayerHandle.OnAccountFriendsUpdated != null) LocalPlayerHandle.OnAccountFriendsUpdated((AuthenProvider)i);
				}
			}
		}
		
		/// <summary>
		/// Parses the blocked users as a server.
		/// </summary>
		/// <param name="a_response">The JSON data containing blocked user information.</param>
		protected void ParseBlockedUsers(Newtonsoft.Json.Linq.JObject a_response)
		{
			// build collection of user-related playerHandles
			// NOTE: at this time, we just know how many users match, but don't have a full report of any users,
			// until we load the user based on playerHandle's identifier (AccountPlayer.playerHandleID or PlayerHandle.id)
			System.Collections.Generic.List<PlayerHandle> returnedHandles = new System.Collections.Generic.List<PlayerHandle>();
			bool friendsChanged = false;
			
			// A missing "blocked" array counts as empty. If anything was previously blocked, the
			// count check then clears the set.
			var handles = a_response == null ? null : a_response.Value<Newtonsoft.Json.Linq.JArray>("blocked");
			
			if (Enumerable_Extension.IsNullOrEmpty(handles) == false)
			{
				foreach (Newtonsoft.Json.Linq.JObject handle in handles)
				{
					var playerHandle = PlayerHandle.CreateFromJSON(handle, null);
					
					if (playerHandle == null)
						continue;
					
					returnedHandles.Add(playerHandle);
					
					// notify of change
					if (!friendsChanged && m_blockedUsers.Contains(playerHandle.id) == false)
						friendsChanged = true;
				}
			}
			
			// notify of change (with same count)
			if (!friendsChanged && m_blockedUsers.Count != returnedHandles.Count)
				friendsChanged = true;
			
			// load existing users based on identifier in playerhandle, but don't track until it has a full set of favorable requirements
			var users = UnityEngine.Social.Active as IActiveSocial;
			// The handles are loaded even when nothing changed, keeping cached user data current
			// on every poll.
			users.LoadUsersByPlayerHandle(returnedHandles.ToArray(), null);
			
			// use data to populate the tracking sets
			if (friendsChanged == true)
			{
				// Rebuilt from IDs only; handles that failed to parse were skipped above and are
				// dropped.
				m_blockedUsers = new System.Collections.Generic.HashSet<string>(returnedHandles.Select((a_blockedUser) => a_blockedUser.id));
				if (LocalPlayerHandle.OnBlockListUpdated != null) LocalPlayerHandle.OnBlockListUpdated();
			}
		}
		
		[System.Obsolete("Jan. 24, 2017: ParseFacebookFriends has been superseded by ParseAccountFriends.", false)]
		protected void ParseFacebookFriends(Newtonsoft.Json.Linq.JObject a_response)
		{
			// build collection of user-related playerHandles
			// NOTE: at this time, we just know how many users match, but don't have a full report of any users,
			// until we load the user based on playerHandle's identifier (AccountPlayer.playerHandleID or PlayerHandle.id)
			System.Collections.Generic.List<PlayerHandle> returnedFriends = new System.Collections.Generic.List<PlayerHandle>();
			bool friendsChanged = false;
			
			// Reached only through ParseAccountFriends' legacy branch, or by direct calls.
			var friends = a_response == null ? null : a_response.Value<Newtonsoft.Json.Linq.JArray>("recommendedFacebook");
			
			if (Enumerable_Extension.IsNullOrEmpty(friends) == false)
			{
				foreach (Newtonsoft.Json.Linq.JObject friend in friends)
				{
					PlayerHandle returnedFriend = PlayerHandle.CreateFromJSON(friend, null);
					
					if (returnedFriend == null)
						continue;
					
					returnedFriends.Add(returnedFriend);
					
					// notify of change
					if (!friendsChanged && m_accountFriends[(int)AuthenProvider.AP_FACEBOOK].Contains(returnedFriend.id) == false)
						friendsChanged = true;
				}
			}
			
			// notify of change (with same count)
			if (!friendsChanged && m_accountFriends[(int)AuthenProvider.AP_FACEBOOK].Count != returnedFriends.Count)
				friendsChanged = true;
			
			// load existing users based on identifier in playerhandle, but don't track until it has a full set of favorable requirements
			var users = UnityEngine.Social.Active as IActiveSocial;
			users.LoadUsersByPlayerHandle(returnedFriends.ToArray(), null);
			
			// use data to populate the tracking sets
			if (friendsChanged == true)
			{
				m_accountFriends[(int)AuthenProvider.AP_FACEBOOK] = new System.Collections.Generic.HashSet<string>(returnedFriends.Select((a_facebookFriend) => a_facebookFriend.id));
				if (LocalPlayerHandle.OnAccountFriendsUpdated != null) LocalPlayerHandle.OnAccountFriendsUpdated(AuthenProvider.AP_FACEBOOK);
			}
		}
		
		/// <summary>
		/// Parses the friend requests as a server.
		/// </summary>
		/// <param name="a_response">The JSON data containing friend request information.</param>
		protected void ParseFriendRequests(Newtonsoft.Json.Linq.JObject a_response)
		{
			// build collection of user-related playerHandles
			// NOTE: at this time, we just know how many users match, but don't have a full report of any users,
			// until we load the user based on playerHandle's identifier (AccountPlayer.playerHandleID or PlayerHandle.id)
			System.Collections.Generic.List<PlayerHandle> returnedRequests = new System.Collections.Generic.List<PlayerHandle>();
			bool friendsChanged = false;
			
			// Incoming invitations from other players become m_friendRequests; outgoing ones go to
			// m_pendingFriends.
			var invitations = a_response == null ? null : a_response.Value<Newtonsoft.Json.Linq.JArray>("incomingInvitations");
			
			if (Enumerable_Extension.IsNullOrEmpty(invitations) == false)
			{
				foreach (Newtonsoft.Json.Linq.JObject invitation in invitations)
				{
					PlayerHandle returnedRequest = PlayerHandle.CreateFromJSON(invitation, null);
					
					if (returnedRequest == null)
					{
						Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Unable to parse friend request from JSON: '{0}'", invitation));
						continue;
					}
					
					returnedRequests.Add(returnedRequest);
					
					// notify of change
					if (!friendsChanged && m_friendRequests.Contains(returnedRequest.id) == false)
						friendsChanged = true;
				}
			}
			
			// notify of change (with same count)
			if (!friendsChanged && m_friendRequests.Count != returnedRequests.Count)
				friendsChanged = true;
			
			// load existing users based on identifier in playerhandle, but don't track until it has a full set of favorable requirements
			var users = UnityEngine.Social.Active as IActiveSocial;
			users.LoadUsersByPlayerHandle(returnedRequests.ToArray(), null);
			
			// use data to populate the tracking sets
			if (friendsChanged == true)
			{
				m_friendRequests = new System.Collections.Generic.HashSet<string>(returnedRequests.Select((a_friendRequest) => a_friendRequest.id));
				if (LocalPlayerHandle.OnFriendRequestsUpdated != null) LocalPlayerHandle.OnFriendRequestsUpdated();
			}
		}
		
		/// <summary>
		/// Parses the friend stats as a server.
		/// </summary>
		/// <param name="a_response">The JSON data containing friend stat information.</param>
		protected void ParseFriendStats(Newtonsoft.Json.Linq.JObject a_response)
		{
			// A missing response keeps the current stats. Missing fields read as 0 and would
			// overwrite them.
			if (a_response == null)
				return;
			
			int friends = a_response.Value<int>("friendCount");
			int maxFriends = a_response.Value<int>("maxFriendCount");
			
			if (friends != this.OverallFriendCount || maxFriends != this.MaximumFriendCount)
			{
				// The server's values replace any local increments or decrements made since the
				// last poll.
				m_friendStats = new FriendStats(friends, maxFriends);
				
				if (LocalPlayerHandle.OnFriendStatsUpdated != null)
					LocalPlayerHandle.OnFriendStatsUpdated();
			}
		}
		
		/// <summary>
		/// Parses the friends as a server.
		/// </summary>
		/// <param name="a_response">The JSON data containing friend information.</param>
		protected void ParseFriends(Newtonsoft.Json.Linq.JObject a_response)
		{
			// build collection of user-related playerHandles
			// NOTE: at this time, we just know how many users match, but don't have a full report of any users,
			// until we load the user based on playerHandle's identifier (AccountPlayer.playerHandleID or PlayerHandle.id)
			System.Collections.Generic.List<PlayerHandle> updatedFriends = new System.Collections.Generic.List<PlayerHandle>();
			bool friendsChanged = false;
			
			// collect new social gift stats for users
			System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> updatedMail = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
			bool updatedMailbox = false;
			
			System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> updatedPostcards = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
			bool updatedPostcard = false;
			
			// The friend list lives under "kifriends" in the nested friends object passed by the
			// poller.
			var friends = a_response == null ? null : a_response.Value<Newtonsoft.Json.Linq.JArray>("kifriends");
			
			if (Enumerable_Extension.IsNullOrEmpty(friends) == false)
			{
				foreach (Newtonsoft.Json.Linq.JObject friend in friends)
				{
					PlayerHandle updatedFriend = PlayerHandle.CreateFromJSON(friend, null);
					
					if (updatedFriend == null)
					{
						Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Unable to parse friend from JSON: '{0}'", friend));
						continue;
					}
					
					updatedFriends.Add(updatedFriend);
					// The flag is set on the freshly parsed handle; existing user objects are
					// updated once LoadUsersByPlayerHandle merges it.
					updatedFriend.isFriend = true;
					
					// notify of change
					if (!friendsChanged && m_friends.Contains(updatedFriend.id) == false)
						friendsChanged = true;
					
					var postcards = friend.Value<Newtonsoft.Json.Linq.JArray>("sentSocialGifts");
					
					// Gift maps are rebuilt from scratch each pass into the ref dictionaries, and
					// the change flags are set at most once.
					this.ParseSocialGifts(postcards, m_sentGifts, updatedFriend.id, ref updatedPostcards, ref updatedPostcard);
					
					var mail = friend.Value<Newtonsoft.Json.Linq.JArray>("receivedSocialGifts");
					
					this.ParseSocialGifts(mail, m_receivedGifts, updatedFriend.id, ref updatedMail, ref updatedMailbox);
				}
			}
			
			// notify of change (with same count)
			if (!friendsChanged && m_friends.Count != updatedFriends.Count)
				friendsChanged = true;
			
			// load existing users based on identifier in playerhandle, but don't track until it has a full set of favorable requirements
			var users = UnityEngine.Social.Active as IActiveSocial;
			
			// remove self from old friends
			var oldFriends = m_friends.Where((a_friend) => !updatedFriends.Any((a_updated) => a_updated.id == a_friend)).ToArray();
			
			// Runs asynchronously; it only touches handles of users no longer returned as friends.
			users.LoadUsersByHandleID(oldFriends, (UnityEngine.SocialPlatforms.IUserProfile[] a_users) => { foreach (IAuthUser u in a_users) { if (u.playerHandle != null) u.playerHandle.isFriend = false; } });
			
			// use data to populate the tracking sets
			if (friendsChanged == true)
				m_friends = new System.Collections.Generic.HashSet<string>(updatedFriends.Select((a_friend) => a_friend.id));
			
			// After friends load, account friends are submitted once, unless a submission is
			// already marked done.
			users.LoadUsersByPlayerHandle(updatedFriends.ToArray(), (UnityEngine.SocialPlatforms.IUserProfile[] a_loaded) => { if (this.SubmittedAccountFriends == false) this.ResubmitAccountFriends(); });
			
			// check for changes in stats
			if (!updatedMailbox && m_receivedGifts.Count != updatedMail.Count)
				updatedMailbox = true;
			if (updatedMailbox == true)
				m_receivedGifts = updatedMail;
			
			if (!updatedPostcard && m_sentGifts.Count != updatedPostcards.Count)
				updatedPostcard = true;
			if (updatedPostcard == true)
				m_sentGifts = updatedPostcards;
			
			// notify of changes
			if ((friendsChanged || updatedMailbox || updatedPostcard) == true)
				if (LocalPlayerHandle.OnFriendListUpdated != null) LocalPlayerHandle.OnFriendListUpdated();
		}
		
		/// <summary>
		/// Parses the friend gift stats as a server.
		/// </summary>
		/// <param name="a_response">The JSON data containing friend gift stat information.</param>
		protected void ParseGiftStats(Newtonsoft.Json.Linq.JObject a_response)
		{
			System.Collections.Generic.Dictionary<string, SocialGiftStats> updatedGiftStats = new System.Collections.Generic.Dictionary<string, SocialGiftStats>();
			bool changedGiftStats = false;
			
			var stats = a_response == null ? null : a_response.Value<Newtonsoft.Json.Linq.JArray>("socialGiftCount");
			
			if (Enumerable_Extension.IsNullOrEmpty(stats) == false)
			{
				foreach (Newtonsoft.Json.Linq.JObject stat in stats)
				{
					// A repeated gift name overwrites the earlier entry, so the last one in the
					// array wins.
					string key = stat.Value<string>("giftName");
					SocialGiftStats value = SocialGiftStats.CreateFromJSON(stat);
					
					updatedGiftStats[key] = value;
					
					if (!changedGiftStats)
					{
						SocialGiftStats? stats2 = this.GetSocialGiftStats(key);
						
						// A type that exists with identical stats is no change; a new type or
						// different values marks the set changed.
						if (stats2 != null && stats2.Value == value)
							continue;
						
						changedGiftStats = true;
					}
				}
			}
			
			// notify of change (with same count)
			if (!changedGiftStats && m_giftStats.Count != updatedGiftStats.Count)
				changedGiftStats = true;
			
			// use data to populate the tracking sets
			if (changedGiftStats == true)
			{
				m_giftStats = updatedGiftStats;
				
				if (LocalPlayerHandle.OnGiftStatsUpdated != null)
					LocalPlayerHandle.OnGiftStatsUpdated();
			}
		}
		
		/// <summary>
		/// Parses the pending friends as a server.
		/// </summary>
		/// <param name="a_response">The JSON data containing pending friend information.</param>
		protected void ParsePendingFriends(Newtonsoft.Json.Linq.JObject a_response)
		{
			// build collection of user-related playerHandles
			// NOTE: at this time, we just know how many users match, but don't have a full report of any users,
			// until we load the user based on playerHandle's identifier (AccountPlayer.playerHandleID or PlayerHandle.id)
			System.Collections.Generic.List<PlayerHandle> returnedPending = new System.Collections.Generic.List<PlayerHandle>();
			bool friendsChanged = false;
			
			var invitations = a_response == null ? null : a_response.Value<Newtonsoft.Json.Linq.JArray>("outgoingInvitations");
			
			if (Enumerable_Extension.IsNullOrEmpty(invitations) == false)
			{
				foreach (Newtonsoft.Json.Linq.JObject invitation in invitations)
				{
					PlayerHandle returnedFriend = PlayerHandle.CreateFromJSON(invitation, null);
					
					if (returnedFriend == null)
						continue;
					
					returnedPending.Add(returnedFriend);
					
					// notify of change
					if (!friendsChanged && m_pendingFriends.Contains(returnedFriend.id) == false)
						friendsChanged = true;
				}
			}
			
			// notify of change (with same count)
			if (!friendsChanged && m_pendingFriends.Count != returnedPending.Count)
				friendsChanged = true;
			
			// load existing users based on identifier in playerhandle, but don't track until it has a full set of favorable requirements
			var users = UnityEngine.Social.Active as IActiveSocial;
			users.LoadUsersByPlayerHandle(returnedPending.ToArray(), null);
			
			// use data to populate the tracking sets
			if (friendsChanged == true)
			{
				m_pendingFriends = new System.Collections.Generic.HashSet<string>(returnedPending.Select((a_pendingFriend) => a_pendingFriend.id));
				if (LocalPlayerHandle.OnPendingFriendsUpdated != null) LocalPlayerHandle.OnPendingFriendsUpdated();
			}
		}
		
		/// <summary>
		/// Appends the names from a_serverGifts under a_handleID in a_updatedGifts, and sets
		/// a_changedGifts if they differ from a_currentGifts for that handle.
		/// </summary>
		protected void ParseSocialGifts(Newtonsoft.Json.Linq.JArray a_serverGifts, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> a_currentGifts, string a_handleID, ref System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> a_updatedGifts, ref bool a_changedGifts)
		{
			// An empty or missing array adds no entry and skips the comparison. Removal of a
			// friend's last gift is detected by the caller's count check.
			if (Enumerable_Extension.IsNullOrEmpty(a_serverGifts))
				return; // okay to skip parsing empty lists, because there is no need update collection of empty relationships
			
			System.Collections.Generic.List<string> gifts = null;
			
			foreach (var token in a_serverGifts)
			{
				// Accepts either objects carrying "giftName" or bare values. Empty names are
				// ignored.
				string name = token is Newtonsoft.Json.Linq.JObject ? token.Value<string>("giftName") : token.ToString();
				
				if (string.IsNullOrEmpty(name))
					continue;
				
				// store a new record for this relationship, so long as one doesn't exist
				if (gifts == null && a_updatedGifts.TryGetValue(a_handleID, out gifts) == false)
				{
					gifts = new System.Collections.Generic.List<string>();
					a_updatedGifts[a_handleID] = gifts;
				}
				
				gifts.Add(name);
			}
			
			if (gifts != null)
			{
				// keep the list sorted for shallow comparison
				gifts.Sort();
			}
			
			// once, determine if any differences exist (unless already identified as changed)
			if (a_changedGifts == false)
			{
				System.Collections.Generic.List<string> originalGifts = null;
				a_currentGifts.TryGetValue(a_handleID, out originalGifts);
				
				// With no names at all, gifts stays null. If the friend previously had gifts, that
				// alone counts as a change.
				if (Enumerable_Extension.IsNullOrEmpty(originalGifts) != Enumerable_Extension.IsNullOrEmpty(gifts))
					a_changedGifts = true; // one is empty, but not the other
				else if (Enumerable_Extension.IsNullOrEmpty(gifts) == false)
				{ // both are not empty, conduct a sorted shallow compare
					if (originalGifts.Count != gifts.Count)
						a_changedGifts = true;
					else
					{
						for (int i = 0; a_changedGifts == false && i < gifts.Count; i++)
						{
							if (originalGifts[i] != gifts[i])
								a_changedGifts = true;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Shared by unfriend, unblock, cancel and ignore. Account friends and friend requests are
		/// refused with MissingRequired and must go through their own methods.
		/// </summary>
		private System.Collections.IEnumerator RemoveRelationship(IAuthUser a_user, LocalPlayerHandle.Relationship a_relationship, RequestCallback OnComplete = null)
		{
			if (a_user == null)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			else if (a_user.playerHandle == null)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Invalid player handle for removing {2} relationship {0}:{1}", a_user.id, a_user.userName, a_relationship.ToString()));
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			
			System.Func<IAuthUser, bool> AddToTracking = null;
			System.Func<IAuthUser, bool> RemoveFromTracking = null;
			System.Func<IAuthUser, bool> IsTracked = null;
			
			switch (a_relationship)
			{
			case LocalPlayerHandle.Relationship.AccountFriend:
				Platform.Logging.Logger.LogError(SUBSYSTEM, "Use SubmitAccountFriends to remove an account friend");
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
				
			case LocalPlayerHandle.Relationship.BlockedUser:
				AddToTracking = this.AddTrackedBlockedUser;
				RemoveFromTracking = this.RemoveTrackedBlockedUser;
				IsTracked = this.HasBlockedUser;
				break;
				
			case LocalPlayerHandle.Relationship.Friend:
				AddToTracking = this.AddTrackedFriend;
				RemoveFromTracking = this.RemoveTrackedFriend;
				IsTracked = this.HasFriend;
				break;
				
			case LocalPlayerHandle.Relationship.FriendRequest:
				Platform.Logging.Logger.LogError(SUBSYSTEM, "Use DeclineFriendRequest to remove a friend request");
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
				
			case LocalPlayerHandle.Relationship.PendingFriend:
				AddToTracking = this.AddTrackedPendingFriend;
				RemoveFromTracking = this.RemoveTrackedPendingFriend;
				IsTracked = this.HasPendingFriend;
				break;
				
			case LocalPlayerHandle.Relationship.RecommendedFriend:
				AddToTracking = LocalPlayerHandle.AddTrackedRecommendedFriend;
				RemoveFromTracking = LocalPlayerHandle.RemoveTrackedRecommendedFriend;
				IsTracked = LocalPlayerHandle.HasRecommendedFriend;
				break;
				
			// Relationship is a flags enum. A combined value, or None, lands here and throws from
			// inside the coroutine.
			default:
				throw new System.NotSupportedException();
			}
			
			// pre-update results by assuming success
			if (IsTracked(a_user) == false)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.Success);
				yield break;
			}
			
			RemoveFromTracking(a_user);
			
			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				formData.AddField("playerId", a_user.playerHandle.id);
				
				// All relationship kinds use the same endpoint with only the player ID, so the
				// server decides what to remove.
				string url = FRIENDS_SERVICE_URL + "removeRelationship";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "removeRelationship", out response);
				
				// post-restore failed results
				if (status == PlayerHandle.PlayerHandleResult.Success)
				{
					// Checks the user's own account-friend state, not m_accountFriends, and
					// resubmits at most once.
					for (int providerID = 0; providerID < AuthenProviderFactory.NUM_AUTHENTICATORS; providerID++)
					{
						if (a_user.IsAccountFriend((AuthenProvider)providerID))
						{
							this.ResubmitAccountFriends();
							break;
						}
					}
				}
				else
				{
					// On failure the user is re-added to the same set it was removed from, which
					// also restores counters and events for friends and pending friends.
					AddToTracking(a_user);
				}
				
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, status);
			}
		}
		
		/// <summary>
		/// Removes a given user from the tracked account friend list.
		/// </summary>
		/// <returns>Identifies (by index) from which account friend lists the user was removed.</returns>
		/// <param name="a_friend">The user to remove.</param>
		protected bool[] RemoveTrackedAccountFriend(IAuthUser a_friend)
		{
			// Index i reports whether the user was removed from provider i's set.
			// AddTrackedAccountFriend consumes this array to undo the removal.
			bool[] removed = new bool[AuthenProviderFactory.NUM_AUTHENTICATORS];
			
			// The captured loop variable is safe only because RemoveTrackedUser calls the delegate
			// before the loop advances.
			for (int providerID = 0; providerID < removed.Length ;providerID++)
				removed[providerID] |= LocalPlayerHandle.RemoveTrackedUser(a_friend, m_accountFriends[providerID], delegate { if(LocalPlayerHandle.OnAccountFriendsUpdated != null) { LocalPlayerHandle.OnAccountFriendsUpdated((AuthenProvider)providerID); } });
			
			return removed;
		}
		
		/// <summary>
		/// Removes a given user from the tracked block user list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be removed and was successfully removed from the 
		/// tracked block user list, otherwise <c>false</c>.</returns>
		/// <param name="a_blockUser">The user to remove.</param>
		protected bool RemoveTrackedBlockedUser(IAuthUser a_blockUser)
		{
			return LocalPlayerHandle.RemoveTrackedUser(a_blockUser, m_blockedUsers, LocalPlayerHandle.OnBlockListUpdated);
		}
		
		/// <summary>
		/// Removes a given user from the tracked friend list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be removed and was successfully removed from the 
		/// tracked friend list, otherwise <c>false</c>.</returns>
		/// <param name="a_friend">The user to remove.</param>
		protected bool RemoveTrackedFriend(IAuthUser a_friend)
		{
			if (a_friend != null && a_friend.playerHandle != null)
				a_friend.playerHandle.isFriend = false;
			
			if (LocalPlayerHandle.RemoveTrackedUser(a_friend, m_friends, LocalPlayerHandle.OnFriendListUpdated))
			{
				// Only an actual removal decrements Num; isFriend is cleared regardless.
				this.DecrementFriendCounter();
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Removes a given user from the tracked friend request list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be removed and was successfully removed from the 
		/// friend request list, otherwise <c>false</c>.</returns>
		/// <param name="a_fromUser">The user to remove.</param>
		protected bool RemoveTrackedFriendRequest(IAuthUser a_fromUser)
		{
			return LocalPlayerHandle.RemoveTrackedUser(a_fromUser, m_friendRequests, LocalPlayerHandle.OnFriendRequestsUpdated);
		}
		
		/// <summary>
		/// Removes a given user from the tracked pending friends list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be removed and was successfully removed from the 
		/// tracked pending friends list, otherwise <c>false</c>.</returns>
		/// <param name="a_pendingFriend">The user to remove.</param>
		protected bool RemoveTrackedPendingFriend(IAuthUser a_pendingFriend)
		{
			if (LocalPlayerHandle.RemoveTrackedUser(a_pendingFriend, m_pendingFriends, LocalPlayerHandle.OnPendingFriendsUpdated))
			{
				this.DecrementFriendCounter();
				return true;
			}
			
			return false;
		}
		
		protected void ResubmitAccountFriends()
		{
			// Clearing the flag first lets the coroutine pass its once-only guard.
			this.SubmittedAccountFriends = false;
			Runnable.Run(this.SubmitAccountFriends(), "SubmitAccountFriends");
		}
		
		/// <summary>
		/// Submits account friends to the server.
		/// <para>Requires an existing authentication service (most likely a device authenticator).</para>
		/// </summary>
		/// <remarks>Active local player only.</remarks>
		private System.Collections.IEnumerator SubmitAccountFriends()
		{
			// Under AuthV1 only the AP_FACEBOOK path runs, and it keeps its own once-only guard.
			if (AuthenProviderFactory.AuthVersion == "AuthV1")
			{
				yield return Runnable.Run(this.SubmitFacebookFriends(), "SubmitFacebookFriends");
				yield break;
			}
			
			if (this.SubmittedAccountFriends == true)
				yield break;
			// Set before any yield, so a second call while this one runs exits immediately instead
			// of submitting twice.
			this.SubmittedAccountFriends = true;
			
			for (int i = 0; i < AuthenProviderFactory.NUM_AUTHENTICATORS; i++)
			{
				AuthenProvider providerID = (AuthenProvider)i;
				
				// populate local friends
				bool loading = true;
				IAuthLocalUser localUser = UnityEngine.Social.localUser as IAuthLocalUser;
				
				// Providers are handled one after another, each waiting for its own friend load.
				// The success value is ignored, and a failed load just yields fewer friends.
				localUser.LoadAccountFriends(providerID, delegate(bool a_success) { loading = false; });
				
				while (loading == true)
					yield return null;
				
				// track only certain friends
				var friendsToSubmit = new System.Collections.Generic.List<IAuthUser>();
				var accountFriends = localUser.GetAccountFriends(providerID);
				
				if (Enumerable_Extension.IsNullOrEmpty(accountFriends) == false)
				{
					foreach (UnityEngine.SocialPlatforms.IUserProfile accountFriend in accountFriends)
					{
						var friend = accountFriend as IAuthUser;
						
						// never include friends already played with
						if (friend.playerHandle == null || this.HasFriend(friend) || this.HasPendingFriend(friend) || this.HasBlockedUser(friend))
							continue;
						
						friendsToSubmit.Add(friend);
					}
				}
				
				if (Enumerable_Extension.IsNullOrEmpty(friendsToSubmit) == true)
				{
					// Nothing left to submit clears that provider's set and notifies, but only if
					// it was non-empty.
					if(!Enumerable_Extension.IsNullOrEmpty(m_accountFriends[i])) 
					{
						m_accountFriends[i].Clear();
						if (LocalPlayerHandle.OnAccountFriendsUpdated != null) LocalPlayerHandle.OnAccountFriendsUpdated(providerID);
					}
				}
				else
				{
					using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
					{
						UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
						string cid = LoginIDs.CID;
						
						formData.AddField("cid", cid);
						// Each provider is sent in its own request, tagged with the provider's
						// description.
						formData.AddField("authenticatorType", providerID.GetDescription());
						// The server receives account IDs (a_friend.id), while the local set below
						// is keyed by playerHandle.id.
						formData.AddField("accountIds", string.Join(",", friendsToSubmit.Select((IAuthUser a_friend) => a_friend.id).ToArray()));
						
						string url = FRIENDS_SERVICE_URL + "setRecommendedSocialFriends";
						var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
						
						while (t.isDone == false)
							yield return null;
						
						Newtonsoft.Json.Linq.JObject response = null;
						PlayerHandleResult status = PlayerHandle.ParseResponse(t, "setRecommendedSocialFriends", out response);
						
						if (status == PlayerHandle.PlayerHandleResult.Success)
						{
							// A count below the number sent only logs a warning. The local set
							// still lists everyone submitted.
							int count = response.Value<int>("numRecommendedSocialRelationships");
							
							if (count != friendsToSubmit.Count)
								Platform.Logging.Logger.LogWarning(SUBSYSTEM, string.Format("Submitted {0} friends instead of {1} as requested", count, friendsToSubmit.Count));
							
							// A reported count of 0 leaves the previous set untouched.
							if (count != 0)
							{
								m_accountFriends[i] = new System.Collections.Generic.HashSet<string>(friendsToSubmit.Select((IAuthUser a_friend) => a_friend.playerHandle.id));
								if (LocalPlayerHandle.OnAccountFriendsUpdated != null) LocalPlayerHandle.OnAccountFriendsUpdated(providerID);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Submits Facebook friends to the server.
		/// <para>Requires an existing FacebookAuthenticator, to correctly identify Facebook.Friends.User information.</para>
		/// </summary>
		/// <remarks>Active local player only.</remarks>
		[System.Obsolete("Jan. 24, 2017: SubmitFacebookFriends has been superseded by SubmitAccountFriends.", false)]
		private System.Collections.IEnumerator SubmitFacebookFriends()
		{
			// Same once-only guard as SubmitAccountFriends; the two share one flag.
			if (this.SubmittedAccountFriends == true)
				yield break;
			this.SubmittedAccountFriends = true;
			
			// populate local friends
			bool loading = true;
			// The success value is ignored; the loop just waits until the callback runs.
			UnityEngine.Social.localUser.LoadFriends(delegate(bool a_success) { loading = false; });
			
			while (loading == true)
				yield return null;
			
			// track only certain friends
			System.Collections.Generic.List<IAuthUser> friendsToSubmit = new System.Collections.Generic.List<IAuthUser>();
			
			if (Enumerable_Extension.IsNullOrEmpty(UnityEngine.Social.localUser.friends) == false)
			{
				foreach (UnityEngine.SocialPlatforms.IUserProfile accountFriend in UnityEngine.Social.localUser.friends)
				{
					var friend = accountFriend as IAuthUser;
					
					// never include friends already played with
					if (friend.playerHandle == null || this.HasFriend(friend) || this.HasPendingFriend(friend) || this.HasBlockedUser(friend))
						continue;
					
					friendsToSubmit.Add(friend);
				}
			}
			
			if (Enumerable_Extension.IsNullOrEmpty(friendsToSubmit) == true)
			{
				#pragma warning disable 0612,0618
				if(!Enumerable_Extension.IsNullOrEmpty(m_accountFriends[(int)AuthenProvider.AP_FACEBOOK])) { 
					m_accountFriends[(int)AuthenProvider.AP_FACEBOOK].Clear();
					if (LocalPlayerHandle.OnAccountFriendsUpdated != null) LocalPlayerHandle.OnAccountFriendsUpdated(AuthenProvider.AP_FACEBOOK);	
				}
				#pragma warning restore 0612,0618
				yield break;
			}
			
			// redundant check
			if (!LoginClientFactory.LoginClient.IsLoggedIn(AuthenProvider.AP_FACEBOOK))
				throw new System.NotSupportedException();
			
			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				formData.AddField("accountIds", string.Join(",", friendsToSubmit.Select((IAuthUser a_friend) => a_friend.id).ToArray()));
				
				string url = FRIENDS_SERVICE_URL + "setRecommendedFacebook";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "setRecommendedFacebook", out response);
				
				if (status == PlayerHandle.PlayerHandleResult.Success)
				{
					int count = response.Value<int>("numRecommendedFacebookRelationships");
					
					if (count != friendsToSubmit.Count)
						Platform.Logging.Logger.LogWarning(SUBSYSTEM, string.Format("Submitted {0} friends instead of {1} as requested", count, friendsToSubmit.Count));
					
					if (count != 0)
					{
						#pragma warning disable 0612,0618
						m_accountFriends[(int)AuthenProvider.AP_FACEBOOK] = new System.Collections.Generic.HashSet<string>(friendsToSubmit.Select((IAuthUser a_friend) => a_friend.playerHandle.id));
						if (LocalPlayerHandle.OnAccountFriendsUpdated != null) LocalPlayerHandle.OnAccountFriendsUpdated(AuthenProvider.AP_FACEBOOK);
						#pragma warning restore 0612,0618
					}
				}
			}
		}
		
		/// <summary>
		/// Polls every frame until the first poll for the current CID clears WaitingForFriends,
		/// then runs the callback once.
		/// </summary>
		private System.Collections.IEnumerator WaitForFriends(System.Action OnFriendsRetrieved)
		{
			while (!string.IsNullOrEmpty(WaitingForFriends))
				yield return null;
			
			if (OnFriendsRetrieved != null)
				OnFriendsRetrieved();
		}
		
		private System.Collections.IEnumerator WaitForUsers(LocalPlayerHandle.Relationship a_relationship, AuthenProvider[] a_providerIDs, System.Action<UnityEngine.SocialPlatforms.IUserProfile[]> OnUsersLoaded)
		{
			// AccountFriend needs at least one provider, and any other combination must pass none;
			// both violations throw.
			if ((a_relationship & LocalPlayerHandle.Relationship.AccountFriend) != 0)
			{
				if (Enumerable_Extension.IsNullOrEmpty(a_providerIDs))
					throw new System.ArgumentException("Loading friends for Relationship.AccountFriend requires a valid AuthenProvider");
			}
			else if (!Enumerable_Extension.IsNullOrEmpty(a_providerIDs))
			{
				throw new System.ArgumentException("AuthenProviders are only valid when loading friends for Relationship.AccountFriend");
			}
			
			// get all user information preflight with the onset of async responses from loads
			var users = UnityEngine.Social.Active as IActiveSocial;
			// Counts outstanding loads. Each callback decrements it, and the wait below ends only
			// when every issued load has called back.
			int requests = 0;
			System.Collections.Generic.List<UnityEngine.SocialPlatforms.IUserProfile> userCollection = new System.Collections.Generic.List<UnityEngine.SocialPlatforms.IUserProfile>();
			
			// Each load appends its users, so one user in several sets appears once per set until
			// the Distinct at the end.
			System.Action<UnityEngine.SocialPlatforms.IUserProfile[]> StoreUsers = (UnityEngine.SocialPlatforms.IUserProfile[] a_users) =>
			{
				userCollection.AddRange(a_users);
				--requests;
			};
			
			if ((a_relationship & LocalPlayerHandle.Relationship.FriendRequest) != 0)
			{
				++requests;
				users.LoadUsersByHandleID(m_friendRequests.ToArray(), StoreUsers);
			}
			
			if ((a_relationship & LocalPlayerHandle.Relationship.PendingFriend) != 0)
			{
				++requests;
				users.LoadUsersByHandleID(m_pendingFriends.ToArray(), StoreUsers);
			}
			
			if ((a_relationship & LocalPlayerHandle.Relationship.BlockedUser) != 0)
			{
				++requests;
				users.LoadUsersByHandleID(m_blockedUsers.ToArray(), StoreUsers);
			}
			
			if ((a_relationship & LocalPlayerHandle.Relationship.Friend) != 0)
			{
				++requests;
				users.LoadUsersByHandleID(m_friends.ToArray(), StoreUsers);
			}
			
			if ((a_relationship & LocalPlayerHandle.Relationship.AccountFriend) != 0)
			{
				// Duplicate providers would issue duplicate loads, so each provider is loaded only
				// once.
				var uniqueProviders = a_providerIDs.Distinct();
				
				foreach (AuthenProvider providerID in uniqueProviders)
				{
					// AP_UNSUPPORTED in the list throws, even after earlier providers have already
					// been requested.
					if (providerID == AuthenProvider.AP_UNSUPPORTED)
						throw new System.ArgumentException("Loading friends for Relationship.AccountFriend requires a valid AuthenProvider");
					
					++requests;
					users.LoadUsersByHandleID(m_accountFriends[(int)providerID].ToArray(), StoreUsers);
				}
			}
			
			if ((a_relationship & LocalPlayerHandle.Relationship.RecommendedFriend) != 0)
			{
				++requests;
				users.LoadUsersByHandleID(LocalPlayerHandle.sm_recommendedFriends.ToArray(), StoreUsers);
			}
			
			// wait for all asynch communications to complete!
			while (requests > 0)
				yield return null;
			
			if (OnUsersLoaded != null)
			{
				// Removes profiles returned by more than one relationship. With no callback, the
				// loads still run but the results are dropped.
				UnityEngine.SocialPlatforms.IUserProfile[] users2 = userCollection.Distinct().ToArray();
				OnUsersLoaded(users2);
			}
		}
		
		/// <summary>
		/// Adds a given user to the tracked recommended friend list.
		/// </summary>
		/// <param name="a_recommendation">The user to add.</param>
		/// <param name="OnComplete">Called upon completion, identifying success or failure.</param>
		public static void AddRecommendation(IAuthUser a_recommendation, RequestCallback OnComplete = null)
		{
			Runnable.Run(LocalPlayerHandle.AddRecommendedFriend(a_recommendation, OnComplete), "AddRecommendedFriend");
		}
		
		public static LocalPlayerHandle CreateFromJSON(Newtonsoft.Json.Linq.JToken a_playerHandleRoot, System.Collections.Generic.Dictionary<AuthenProvider, string> a_accountIDs = null)
		{
			return PlayerHandle.Construct<LocalPlayerHandle>(a_playerHandleRoot, a_accountIDs);
		}

		/// <summary>
		/// Connects to the server to get the current player. 
		/// </summary>
		/// <param name="OnComplete">Called upon completion of player handle request, identifying success or failure.</param>
		public static void DownloadPlayerHandle(RequestCallback OnComplete = null)
		{
			// The Action wrapper adapts RetrievePlayerHandle's callback to RequestCallback and
			// tolerates a null OnComplete.
			Runnable.Run(LocalPlayerHandle.RetrievePlayerHandle(new System.Action<PlayerHandleResult>(delegate(PlayerHandleResult a_status) { NotifyRequestComplete(OnComplete, a_status); })), "RetrievePlayerHandleDownload");
		}
		
		/// <summary>
		/// Gets a set of users deemed to be likely friends, by criteria provided. 
		/// </summary>
		/// <param name="a_includeAlreadyRecommendedFriends">Identifies whether or not users already identified as friend recommendations are allowed to be included in the results.</param>
		/// <param name="a_maxExpectedResultCount">The number of results to return, 1 or higher or 0 for all found.</param>
		/// <param name="OnFindFriends">Called once criteria have successfully been retrieved.</param>
		/// <param name="a_criteria">A set of criteria used to identify the correct users as recommendations.</param>
		public static void FindRecommendedFriends(bool a_includeAlreadyRecommendedFriends, int a_maxExpectedResultCount, System.Action<UnityEngine.SocialPlatforms.IUserProfile[]> OnFindFriends, params RecommendCriteria[] a_criteria)
		{
			Runnable.Run(GetRecommendedFriends(a_criteria, a_includeAlreadyRecommendedFriends, a_maxExpectedResultCount, OnFindFriends), "GetRecommendedFriends");
		}
		
		/// <summary>
		/// Determines if a user is a recommended friend by the local player.
		/// 
		/// NOTE: Before using the recommendations, declare the maximum limit expected with the static 'RecommendedFriendLimit' property.
		/// </summary>
		/// <returns><c>true</c> if the specified user appears in the collection of recommendations; otherwise, <c>false</c>.</returns>
		/// <param name="a_recommendation">The user in question.</param>
		public static bool HasRecommendedFriend(IAuthUser a_recommendation)
		{
			return IsTrackedUser(a_recommendation, sm_recommendedFriends);
		}
		
		/// <summary>
		/// Sends an email invitation to be sent to a collection of recipients.
		/// </summary>
		/// <param name="a_recipients">The email recipient collection.</param>
		public static void SendEmailInvitation(params string[] a_recipients)
		{ sm_emailInvitation.Send(a_recipients); }
		
		/// <summary>
		/// Updates the username and/or avatar image to be used in service calls.
		/// </summary>
		/// <param name="a_name">The new user name, or null for no change.</param>
		/// <param name="a_avatarKey">The new avatar image handle, or null for no change.</param>
		/// <param name="OnComplete">Called when the update completes, identifying success or failure.</param>
		/// <param name="OnFiltered">Called if the update fails due to filtering restrictions.</param>
		/// <remarks>Active local player only.</remarks>
		public static void SetPlayerHandle(string a_name = null, string a_avatarKey = null, System.Action<PlayerHandleResult> OnComplete = null, System.Action<FilterDetail> OnFiltered = null)
		{
			Runnable.Run(LocalPlayerHandle.UpdatePlayerHandle(a_name, a_avatarKey, OnComplete, OnFiltered), "UpdatePlayerHandle");
		}
		
		/// <summary>
		/// Adds the stored recommendation for this handle and stores the information for use.
		/// </summary>
		/// <returns>The recommended friend.</returns>
		/// <param name="a_recommendation">The recommendation.</param>
		private static System.Collections.IEnumerator AddRecommendedFriend(IAuthUser a_recommendation, RequestCallback OnComplete = null)
		{
			if (a_recommendation == null)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			else if (a_recommendation.playerHandle == null)
			{
				Platform.Logging.Logger.LogError(LocalPlayerHandle.SUBSYSTEM, string.Format("Invalid player handle for adding recommended friend {0}:{1}", a_recommendation.id, a_recommendation.userName));
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
				yield break;
			}
			
			var local = UnityEngine.Social.localUser as IAuthLocalUser;
			LocalPlayerHandle playerHandle = local.playerHandle;
			
			// Without a local handle, none of these exclusions apply and only the duplicate check
			// remains.
			if (playerHandle != null)
			{
				// do not allow recommendations to include local player
				if (a_recommendation.playerHandle.id == playerHandle.id)
				{
					Platform.Logging.Logger.LogError(LocalPlayerHandle.SUBSYSTEM, "Attempt to add self to recommended friends");
					LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
					yield break;
				}
				
				// do not allow recommendations to include any account friends
				for (int i = 0; i < AuthenProviderFactory.NUM_AUTHENTICATORS; i++)
				{
					if (playerHandle.HasAccountFriend(a_recommendation, (AuthenProvider)i))
					{
						LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
						yield break;
					}
				}
				
				// do not allow recommendations to include any other relationships
				if (playerHandle.HasBlockedUser(a_recommendation)
				    || playerHandle.HasFriend(a_recommendation)
				    || playerHandle.HasFriendRequest(a_recommendation)
				    || playerHandle.HasPendingFriend(a_recommendation))
				{
					LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
					yield break;
				}
			}
			
			// pre-update results by assuming success
			if(LocalPlayerHandle.HasRecommendedFriend(a_recommendation))
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.Success);
				yield break;
			}
			
			LocalPlayerHandle.AddTrackedRecommendedFriend(a_recommendation);
			
			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				formData.AddField("playerId", a_recommendation.playerHandle.id);
				
				string url = LocalPlayerHandle.FRIENDS_SERVICE_URL + "addRecommendedStranger";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "addRecommendedStranger", out response);
				
				// post-restore failed results
				if (status != PlayerHandle.PlayerHandleResult.Success)
					LocalPlayerHandle.RemoveTrackedRecommendedFriend(a_recommendation);
				
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, status);
			}
		}
		
		/// <summary>
		/// Adds a given user to the tracked recommended friend list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be added and was successfully added to the 
		/// tracked recommended friend list, otherwise <c>false</c>.</returns>
		/// <param name="a_recommendation">The user to add.</param>
		protected static bool AddTrackedRecommendedFriend(IAuthUser a_recommendation)
		{
			// Static set and events, so additions affect every instance.
			return LocalPlayerHandle.AddTrackedUser(a_recommendation, LocalPlayerHandle.sm_recommendedFriends, LocalPlayerHandle.OnRecommendedFriendsUpdated);
		}
		
		/// <summary>
		/// Adds a given user to a designated tracking list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be added and was successfully added to the 
		/// tracking list, otherwise <c>false</c>.</returns>
		/// <param name="a_trackedUser">The user to add.</param>
		/// <param name="a_trackingByHandle">The set of user handles by which to identify the user.</param>
		/// <param name="OnUpdated">A handle that is called if a user is added (during a successful add attempt).</param>
		protected static bool AddTrackedUser(IAuthUser a_trackedUser, System.Collections.Generic.HashSet<string> a_trackingByHandle, System.Action OnUpdated)
		{
			bool added = false;
			
			// A null user, null set, missing handle or empty ID adds nothing, returns false and
			// raises no event.
			if (a_trackedUser != null && a_trackingByHandle != null && a_trackedUser.playerHandle != null && !string.IsNullOrEmpty(a_trackedUser.playerHandle.id))
			{
				if (a_trackingByHandle.Add(a_trackedUser.playerHandle.id))
					added = true;
			}
			
			if (added == true && OnUpdated != null)
				OnUpdated();
			
			return added;
		}
		
		/// <summary>
		/// Requests the users the server recommends as friends.
		/// </summary>
		/// <param name="a_includeAlreadyRecommendedFriends">Identifies whether or not handles already identified as friend recommendations are allowed to be included in the results.</param>
		/// <param name="a_maxExpectedResultCount">The number of results to return, 1 or higher or 0 for all found.</param>
		/// <param name="OnFindFriends">Called once criteria have successfully been retrieved.</param>
		/// <param name="a_criteria">A set of criteria used to identify the correct users as recommendations.</param>
		private static System.Collections.IEnumerator GetRecommendedFriends(RecommendCriteria[] a_criteria, bool a_includeAlreadyRecommendedFriends, int a_maxExpectedResultCount, System.Action<UnityEngine.SocialPlatforms.IUserProfile[]> OnFindFriends)
		{
			// Runs under a polling pause, so a concurrent poll restarts instead of replacing
			// recommendations mid-request.
			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				// Passed through unchanged; the doc above treats 0 as all found.
				formData.AddField("requiredNumberOfFriends", a_maxExpectedResultCount);
				// Sent as a boolean in the ToJavaBool format.
				formData.AddField("currentFriendsAcceptable", a_includeAlreadyRecommendedFriends.ToJavaBool());
				
				// track preferred social network
				string prefer = string.Empty;
				
				// Builds a leading-comma list such as ",a,b", trimmed to "a,b" below. With no
				// logged-in providers the field is omitted.
				for (int index = 0; index < AuthenProviderFactory.NUM_AUTHENTICATORS; ++index)
				{
					AuthenProvider providerID = (AuthenProvider)index;
					
					// authentication is not specified
					if (providerID == AuthenProvider.AP_ANON || providerID == AuthenProvider.AP_UNSUBSCRIBED)
						continue;
					
					// skip authentications we haven't logged into
					if (LoginClientFactory.LoginClient.IsLoggedIn(providerID) == false)
						continue;
					
					prefer += "," + providerID.GetDescription();
				}
				
				if (string.IsNullOrEmpty(prefer) == false)
					formData.AddField("authenticators", prefer.Trim(new[] { ',' }));
				
				// apply a 30-day "usage" filter to criteria
				formData.AddField("cutoffAgeInDays", 30);
				
				if (a_criteria.IsNullOrEmpty() == false)
				{
					Newtonsoft.Json.Linq.JArray list = new Newtonsoft.Json.Linq.JArray();
					
					foreach (var criteria in a_criteria)
					{
						Newtonsoft.Json.Linq.JObject entry = new Newtonsoft.Json.Linq.JObject();
						
						// Only ID and Category are mapped, and any other value throws for the
						// whole request.
						switch (criteria.LeaderboardType)
						{
						case LocalPlayerHandle.RecommendCriteria.LeaderboardNameType.ID:
							entry.Add(new Newtonsoft.Json.Linq.JProperty("leaderboardName", criteria.LeaderboardName));
							break;
							
						case LocalPlayerHandle.RecommendCriteria.LeaderboardNameType.Category:
							entry.Add(new Newtonsoft.Json.Linq.JProperty("leaderboardCategory", criteria.LeaderboardName));
							break;
							
						default:
							throw new System.ArgumentException("Invalid LocalPlayerHandle.RecommendCriteria.LeaderboardNameType " + criteria.LeaderboardType);
						}
						
						// Sent as strings, with the value type upper-cased, so Score becomes
						// "SCORE".
						entry.Add(new Newtonsoft.Json.Linq.JProperty("minValue", criteria.MinValue.ToString()));
						entry.Add(new Newtonsoft.Json.Linq.JProperty("maxValue", criteria.MaxValue.ToString()));
						entry.Add(new Newtonsoft.Json.Linq.JProperty("valueType", criteria.ValueType.ToString().ToUpper()));
						
						list.Add(entry);
					}
					
					Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
					data.Add(new Newtonsoft.Json.Linq.JProperty("criteria", list));
					
					formData.AddField("data", data.ToString());
				}
				
				string url = FRIENDS_SERVICE_URL + "getRecommendedEveryoneV2";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "getRecommendedEveryoneV2", out response);
				
				// post-restore failed results
				if (status == PlayerHandle.PlayerHandleResult.Success)
					ParseRecommendedFriends(response, false, OnFindFriends);
			}
		}
		
		/// <summary>
		/// Determines if a user appears in a given tracking list.
		/// </summary>
		/// <returns><c>true</c> if the specified user appears within the tracking list; otherwise, <c>false</c>.</returns>
		/// <param name="a_trackedUser">The user in question.</param>
		/// <param name="a_trackingByHandle">The set of user handles by which to identify the user.</param>
		protected static bool IsTrackedUser(IAuthUser a_trackedUser, System.Collections.Generic.HashSet<string> a_trackingByHandle)
		{
			// Same guards as AddTrackedUser; any missing piece reads as not tracked.
			if (a_trackedUser != null && a_trackingByHandle != null && a_trackedUser.playerHandle != null && !string.IsNullOrEmpty(a_trackedUser.playerHandle.id))
			{
				if (a_trackingByHandle.Contains(a_trackedUser.playerHandle.id))
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Raises every event regardless of whether anything changed; OnAccountFriendsUpdated fires
		/// once per provider index.
		/// </summary>
		protected static void NotifyAll()
		{
			if (LocalPlayerHandle.OnBlockListUpdated != null)
				LocalPlayerHandle.OnBlockListUpdated();
			if (LocalPlayerHandle.OnAccountFriendsUpdated != null)
			{
				for (int i = 0; i < AuthenProviderFactory.NUM_AUTHENTICATORS; i++)
					LocalPlayerHandle.OnAccountFriendsUpdated((AuthenProvider)i);
			}
			
			if (LocalPlayerHandle.OnFriendListUpdated != null)
				LocalPlayerHandle.OnFriendListUpdated();
			if (LocalPlayerHandle.OnFriendRequestsUpdated != null)
				LocalPlayerHandle.OnFriendRequestsUpdated();
			if (LocalPlayerHandle.OnFriendStatsUpdated != null)
				LocalPlayerHandle.OnFriendStatsUpdated();
			if (LocalPlayerHandle.OnGiftStatsUpdated != null)
				LocalPlayerHandle.OnGiftStatsUpdated();
			if (LocalPlayerHandle.OnPendingFriendsUpdated != null)
				LocalPlayerHandle.OnPendingFriendsUpdated();
			if (LocalPlayerHandle.OnRecommendedFriendsUpdated != null)
				LocalPlayerHandle.OnRecommendedFriendsUpdated();
		}
		
		protected static void NotifyRequestComplete(RequestCallback ReportStatus, PlayerHandle.PlayerHandleResult a_status)
		{
			if (ReportStatus != null)
				ReportStatus(a_status);
		}
		
		/// <summary>
		/// Parses the email settings with for invitation format.
		/// </summary>
		/// <param name="a_response">The JSON data containing friend information.</param>
		protected static void ParseEmailSettings(Newtonsoft.Json.Linq.JObject a_response)
		{
			// track email settings
			if (a_response != null)
			{
				// Missing fields read as null. If either differs from the current message, the
				// message is replaced with both values, nulls included.
				string subject = a_response.Value<string>("invitationSubject");
				string body = a_response.Value<string>("invitationBody");
				
				if (subject != sm_emailInvitation.Subject || body != sm_emailInvitation.Body)
					sm_emailInvitation = new Platform.Networking.EmailMessage(subject, body);
			}
		}
		
		/// <summary>
		/// Parses the recommended friends as a server.
		/// </summary>
		/// <param name="a_response">The JSON data containing recommended friend information.</param>
		/// <param name="a_replaceExisting">Identifies whether or not parsed results should replace the existing list. Defaults to <c>true</c> (replace).</param>
		protected static void ParseRecommendedFriends(Newtonsoft.Json.Linq.JObject a_response, bool a_replaceExisting = true, System.Action<UnityEngine.SocialPlatforms.IUserProfile[]> OnNewRecommendations = null)
		{
			// build collection of user-related playerHandles
			// NOTE: at this time, we just know how many users match, but don't have a full report of any users,
			// until we load the user based on playerHandle's identifier (AccountPlayer.playerHandleID or PlayerHandle.id)
			System.Collections.Generic.List<PlayerHandle> returnedRecommendations = new System.Collections.Generic.List<PlayerHandle>();
			// Only set to true when at least one returned ID is new; see the size check below for
			// removals.
			bool recommendationChanged = false;
			
			var recommendations = a_response == null ? null : a_response.Value<Newtonsoft.Json.Linq.JArray>("recommendedStrangers");
			
			if (Enumerable_Extension.IsNullOrEmpty(recommendations) == false)
			{
				var local = UnityEngine.Social.localUser as IAuthLocalUser;
				// Without a local handle, account friends are not filtered out.
				LocalPlayerHandle handle = local.playerHandle;
				
				foreach (Newtonsoft.Json.Linq.JObject recommendation in recommendations)
				{
					PlayerHandle returnedRecommendation = PlayerHandle.CreateFromJSON(recommendation, null);
					
					if (returnedRecommendation == null)
					{
						Platform.Logging.Logger.LogError(LocalPlayerHandle.SUBSYSTEM, string.Format("Unable to parse recommended friend from JSON: '{0}'", recommendation));
						continue;
					}
					
					if (handle != null)
					{
						// do not allow recommendations to include any account friends
						bool account = false;
						
						// Stops at the first provider whose set contains the ID; such users are
						// never recommended.
						for (int i = 0; !account && i < AuthenProviderFactory.NUM_AUTHENTICATORS; i++)
							account = handle.m_accountFriends[i].Contains(returnedRecommendation.id);
						
						if (account)
							continue;
					}
					
					returnedRecommendations.Add(returnedRecommendation);
					
					// notify of change
					if (!recommendationChanged && LocalPlayerHandle.sm_recommendedFriends.Contains(returnedRecommendation.id) == false)
						recommendationChanged = true;
				}
			}
			
			if (recommendationChanged == false)
			{
				// if results will replace the existing set of user handles, check for a change in size
				if (a_replaceExisting && LocalPlayerHandle.sm_recommendedFriends.Count != returnedRecommendations.Count)
					recommendationChanged = true; // notify of change (with different count)
			}
			
			// load existing users based on identifier in playerhandle, but don't track until it has a full set of favorable requirements
			var users = UnityEngine.Social.Active as IActiveSocial;
			// The callback receives the loaded profiles even when the ID set did not change.
			users.LoadUsersByPlayerHandle(returnedRecommendations.ToArray(), (UnityEngine.SocialPlatforms.IUserProfile[] a_users) =>
			                              {
				if (OnNewRecommendations != null)
					OnNewRecommendations(a_users);
			});
			
			// use data to populate the tracking sets
			if (recommendationChanged == true)
			{
				System.Collections.Generic.IEnumerable<string> newRecommendations = returnedRecommendations.Select((a_recommendation) => a_recommendation.id);
				
				if (a_replaceExisting)
					LocalPlayerHandle.sm_recommendedFriends = new System.Collections.Generic.HashSet<string>(newRecommendations);
				else
					LocalPlayerHandle.sm_recommendedFriends.UnionWith(newRecommendations);
				
				if (LocalPlayerHandle.OnRecommendedFriendsUpdated != null) LocalPlayerHandle.OnRecommendedFriendsUpdated();
			}
		}
		
		/// <summary>
		/// One pass only. It restarts from the top whenever the result must be discarded, and ends
		/// after a delivered response, successful or not.
		/// </summary>
		private static System.Collections.IEnumerator PollRelationshipStatus()
		{
			bool completedPass = false;
			
			while (!completedPass)
			{
				// wait for the local player to have a valid PlayerHandle
				IAuthLocalUser user = UnityEngine.Social.localUser as IAuthLocalUser;
				
				// local player handle may be unattached momentarily due to authenticator state (deleted account), so first wait for pause to end after the handle becomes available
				while (true)
				{
					user = UnityEngine.Social.localUser as IAuthLocalUser;
					
					if (!LocalPlayerHandle.PauseRelationshipPolling.IsPaused && user.playerHandle != null)
						break;
					
					yield return null;
				}
				// Captured before the request, so the result can be checked against the handle
				// that asked for it.
				LocalPlayerHandle playerHandle = user.playerHandle;
				
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;
				
				formData.AddField("cid", cid);
				
				formData.AddField("includeIncomingInvitations", "true");
				formData.AddField("includeOutgoingInvitations", "true");
				
				formData.AddField("includeBlocked", "true");
				
				// Omitted when the limit is 0 or negative, which leaves the count to the server.
				if (LocalPlayerHandle.RecommendedFriendLimit > 0)
					formData.AddField("maxRecommendedEveryone", LocalPlayerHandle.RecommendedFriendLimit);
				
				string url = LocalPlayerHandle.FRIENDS_SERVICE_URL + "getRelationships";
				OBMELIO.Request t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
				
				while (t.isDone == false)
					yield return null;
				
				// check whether polling was paused or another user logged in while the request was running,
				// so the collected data is not delivered to the wrong user
				user = UnityEngine.Social.localUser as IAuthLocalUser;
				// A pause that started mid-request, or a different local handle, discards the
				// response and repeats the whole request.
				if (LocalPlayerHandle.PauseRelationshipPolling.IsPaused == true || playerHandle != user.playerHandle)
					continue; // locked down or new player status; restart polling
				
				// Set only after the discard check, so a discarded response always leads to a
				// fresh request.
				completedPass = true;
				
				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "getRelationships", out response);
				
				// post-restore failed results
				if (status == PlayerHandle.PlayerHandleResult.Success)
				{
					// Stats, requests, pending and blocked users come from the top-level object.
					// Friends, account friends and recommendations come from the nested "friends"
					// object.
					ParseEmailSettings(response);
					playerHandle.ParseFriendStats(response);
					playerHandle.ParseGiftStats(response);
					
					playerHandle.ParseFriendRequests(response);
					playerHandle.ParsePendingFriends(response);
					playerHandle.ParseBlockedUsers(response);
					
					var friends = response.Value<Newtonsoft.Json.Linq.JObject>("friends");
					playerHandle.ParseFriends(friends);
					// Runs after ParseFriends so the friend set is current when account friends
					// are compared.
					playerHandle.ParseAccountFriends(friends);
					// Replaces recommendations outright, unlike the merge used by
					// GetRecommendedFriends.
					ParseRecommendedFriends(friends, true);
				}
				
				// Cleared only if it still holds this pass's CID, even after a failed response. A
				// wait started under a different CID is left pending.
				if (!string.IsNullOrEmpty(WaitingForFriends) && WaitingForFriends == cid)
					WaitingForFriends = null;
			}
		}
		
		/// <summary>
		/// Removes a given user from the tracked recommended friend list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be removed and was successfully removed from the 
		/// tracked recommended friend list, otherwise <c>false</c>.</returns>
		/// <param name="a_recommendation">The user to remove.</param>
		protected static bool RemoveTrackedRecommendedFriend(IAuthUser a_recommendation)
		{
			return LocalPlayerHandle.RemoveTrackedUser(a_recommendation, LocalPlayerHandle.sm_recommendedFriends, LocalPlayerHandle.OnRecommendedFriendsUpdated);
		}
		
		/// <summary>
		/// Removes a given user from a designated tracking list.
		/// </summary>
		/// <returns><c>true</c>, if a user needed to be removed and was successfully removed from the 
		/// tracking list, otherwise <c>false</c>.</returns>
		/// <param name="a_trackedUser">The user to remove.</param>
		/// <param name="a_trackingByHandle">The set of user handles by which to identify the user.</param>
		/// <param name="OnUpdated">A handle that is called if a user is removed (during a successful removal attempt).</param>
		protected static bool RemoveTrackedUser(IAuthUser a_trackedUser, System.Collections.Generic.HashSet<string> a_trackingByHandle, System.Action OnUpdated)
		{
			bool removed = false;
			
			if (a_trackedUser != null && a_trackingByHandle != null && a_trackedUser.playerHandle != null && !string.IsNullOrEmpty(a_trackedUser.playerHandle.id))
			{
				if (a_trackingByHandle.Remove(a_trackedUser.playerHandle.id))
					removed = true;
			}
			
			if (removed == true && OnUpdated != null)
				OnUpdated();
			
			return removed;
		}
		
		private static System.Collections.IEnumerator RetrievePlayerHandle(System.Action<PlayerHandleResult> OnComplete)
		{
			UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
			string cid = LoginIDs.CID;
			
			formData.AddField("cid", cid);
			
			string url = PlayerHandle.PLAYER_HANDLE_SERVICE_URL + "getMyAvatarInfo";
			var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
			
			while (t.isDone == false)
				yield return null;
			
			Newtonsoft.Json.Linq.JObject response = null;
			PlayerHandleResult status = PlayerHandle.ParseResponse(t, "getMyAvatarInfo", out response);
			
			// post-restore failed results
			if (status == PlayerHandle.PlayerHandleResult.Success)
			{
				System.Collections.Generic.Dictionary<AuthenProvider, string> accountIDs = new System.Collections.Generic.Dictionary<AuthenProvider, string>();
				var local = UnityEngine.Social.localUser as IAuthLocalUser;
				LocalPlayerHandle playerHandle = local.playerHandle;
				
				// Existing valid account IDs are carried over, because the response is not used as
				// a source for them.
				if (playerHandle != null)
				{
					for (int i = 0; i < AuthenProviderFactory.NUM_AUTHENTICATORS; i++)
					{
						AuthenProvider providerID = (AuthenProvider)i;
						string accountID = playerHandle.GetAccountID(providerID);
						
						// Invalid or missing IDs are left out of the map rather than stored empty.
						if (AccountUtility.IsValidAccountID(accountID))
							accountIDs[providerID] = accountID;
					}
				}
				
				local.UpdatePlayerHandle(LocalPlayerHandle.CreateFromJSON(response, accountIDs));
				local.ClearImage();
			}
			
			if (OnComplete != null)
				OnComplete(status);
		}
		
		/// <summary>
		/// Updates the server with the user name and/or avatar image to be used in service calls.
		/// </summary>
		/// <param name="a_name">The new user name, or null for no change.</param>
		/// <param name="a_avatarKey">The new avatar image handle, or null for no change.</param>
		/// <param name="OnComplete">Called when the update completes, identifying success or failure.</param>
		/// <param name="OnFiltered">Called if the update fails due to filtering restrictions.</param>
		private static System.Collections.IEnumerator UpdatePlayerHandle(string a_name, string a_avatarKey, System.Action<PlayerHandleResult> OnComplete, System.Action<FilterDetail> OnFiltered)
		{
			// Under AuthV1 the legacy update runs in full and its result is the only one reported.
			if (AuthenProviderFactory.AuthVersion == "AuthV1")
			{
				yield return Runnable.Run(LocalPlayerHandle.UpdatePlayerHandleV1(a_name, a_avatarKey, OnComplete, OnFiltered), "UpdatePlayerHandleV1");
				yield break;
			}
			
			// A null name means no change. An empty or all-whitespace name is an error rather than
			// "no change".
			if (a_name != null)
			{
				//remove the leading and trailing whitespace from the initial player handle
				a_name = a_name.Trim();
				
				// if empty, signal a validation error because user doesn't want to leave their name blank
				if (a_name.Length == 0 ||
				    LocalPlayerHandle.sm_doubleCharacters.IsMatch(a_name))
				{
					if (OnComplete != null)
						OnComplete(PlayerHandle.PlayerHandleResult.PlayerHandleInvalid);
					
					yield break;
				}
			}
			
			UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
			string cid = LoginIDs.CID;
			
			formData.AddField("cid", cid);
			
			// Empty names are never sent; with neither name nor key, the request carries only the
			// CID.
			if (!string.IsNullOrEmpty(a_name))
				formData.AddField("playerHandle", a_name);
			
			if (!string.IsNullOrEmpty(a_avatarKey))
			{
				AuthenProvider providerID = AuthenProvider.AP_UNSUPPORTED;
				
				// A key that parses as an authenticator name switches the avatar to that
				// provider's image; anything else is treated as an image key.
				if (providerID.TryParse(a_avatarKey, out providerID))
					formData.AddField("authenticatorAvatarToEnable", a_avatarKey);
				else
					formData.AddField("avatarImageKey", a_avatarKey);
			}
			
			string url = PlayerHandle.PLAYER_HANDLE_SERVICE_URL + "setAvatarInfoV2";
			var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
			
			while (t.isDone == false)
				yield return null;
			
			Newtonsoft.Json.Linq.JObject response = null;
			// The extra statuses passed here are ones the caller expects ParseResponse to report
			// as results.
			PlayerHandleResult status = PlayerHandle.ParseResponse(t, "setAvatarInfoV2", out response, PlayerHandleResult.PlayerHandleTaken, PlayerHandle.PlayerHandleResult.AccountAvatarBanned, PlayerHandle.PlayerHandleResult.PlayerHandleInvalid);
			
			// post-restore informed results
			switch (status)
			{
			case PlayerHandle.PlayerHandleResult.Success:
				// refresh the local player handle from the server
				yield return Runnable.Run(LocalPlayerHandle.RetrievePlayerHandle((PlayerHandleResult a_result) => { status = a_result; }), "RetrievePlayerHandleUpdate");
				break;
				
			case PlayerHandle.PlayerHandleResult.PlayerHandleInvalid:
			case PlayerHandle.PlayerHandleResult.PlayerHandleTaken:
			case PlayerHandle.PlayerHandleResult.InvalidUTF8:
			case PlayerHandle.PlayerHandleResult.AccountAvatarBanned:
			case PlayerHandle.PlayerHandleResult.RequiresNonSpecialCharacter:
			case PlayerHandle.PlayerHandleResult.MaxRenamesReached:
				string reason = response.Value<string>("reason");
				
				// OnFiltered runs only when the server gave a reason. FailedText is the trimmed
				// name, or null if only the avatar changed.
				if ((string.IsNullOrEmpty(reason) == false) && (OnFiltered != null))
				{
					LocalPlayerHandle.FilterDetail detail = new LocalPlayerHandle.FilterDetail();
					detail.FailedText = a_name;
					detail.ServiceErrorReason = reason;
					detail.BadIndexes = response.Value<string>("badIndexes").TryParseJavaIndexes();
					
					OnFiltered(detail);
				}
				
				string statusMsg = response.Value<string>("statusMessage");
				Platform.Logging.Logger.LogStatus(SUBSYSTEM, string.Format("setAvatarInfo request could not be completed: ({0}) {1}", status, statusMsg));
				
				// update the collection of status detail states
				if (status == PlayerHandle.PlayerHandleResult.AccountAvatarBanned)
				{
					var local = UnityEngine.Social.localUser as IAuthLocalUser;
					
					if (local.playerHandle != null)
					{
						AuthenProvider providerID = AuthenProvider.AP_UNSUPPORTED;
						
						// Only a key naming an authenticator marks that provider's avatar banned;
						// an image key changes no account state.
						if (providerID.TryParse(a_avatarKey, out providerID))
							local.playerHandle.accountInfo[(int)providerID].avatarStatus = AvatarStatus.Banned;
					}
				}
				break;
			}
			
			if (OnComplete != null)
				OnComplete(status);
		}
		
		/// <summary>
		/// Updates the server with the user name and/or avatar image to be used in service calls.
		/// </summary>
		/// <param name="a_name">The new user name, or null for no change.</param>
		/// <param name="a_avatarKey">The new avatar image handle, or null for no change.</param>
		/// <param name="OnComplete">Called when the update completes, identifying success or failure.</param>
		/// <param name="OnFiltered">Called if the update fails due to filtering restrictions.</param>
		/// <remarks>NOTE: changing the avatar image to a local key will
		/// also disable the use of a Facebook avatar image.</remarks>
		[System.Obsolete("Jan. 25, 2017: UpdatePlayerHandleV1 has been superseded by UpdatePlayerHandle.")]
		private static System.Collections.IEnumerator UpdatePlayerHandleV1(string a_name, string a_avatarKey, System.Action<PlayerHandleResult> OnComplete, System.Action<FilterDetail> OnFiltered)
		{
			if (a_name != null)
			{
				//remove the leading and trailing whitespace from the initial player handle
				a_name = a_name.Trim();
				
				// if empty, signal a validation error because user doesn't want to leave their name blank
				if (a_name.Length == 0 ||
				    LocalPlayerHandle.sm_doubleCharacters.IsMatch(a_name))
				{
					if (OnComplete != null)
						OnComplete(PlayerHandle.PlayerHandleResult.PlayerHandleInvalid);
					
					yield break;
				}
			}
			
			UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
			string cid = LoginIDs.CID;
			
			formData.AddField("cid", cid);
			
			if (!string.IsNullOrEmpty(a_name))
				formData.AddField("playerHandle", a_name);
			
			if (!string.IsNullOrEmpty(a_avatarKey))
			{
				// Under V1 the AP_FACEBOOK description re-enables that provider's avatar. Any
				// other key sets the image and disables it.
				if (a_avatarKey == AuthenProvider.AP_FACEBOOK.GetDescription()) // deprecated
					formData.AddField("disableFacebookAvatarImage", false.ToJavaBool());
				else
				{
					formData.AddField("avatarImageKey", a_avatarKey);
					formData.AddField("disableFacebookAvatarImage", true.ToJavaBool());
				}
			}
			
			string url = PlayerHandle.PLAYER_HANDLE_SERVICE_URL + "setAvatarInfo";
			var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);
			
			while (t.isDone == false)
				yield return null;
			
			Newtonsoft.Json.Linq.JObject response = null;
			PlayerHandleResult status = PlayerHandle.ParseResponse(t, "setAvatarInfo", out response, PlayerHandleResult.PlayerHandleTaken, PlayerHandle.PlayerHandleResult.AccountAvatarBanned, PlayerHandle.PlayerHandleResult.PlayerHandleInvalid);
			
			// post-restore informed results
			switch (status)
			{
			case PlayerHandle.PlayerHandleResult.Success:
				// refresh the local player handle from the server
				yield return Runnable.Run(LocalPlayerHandle.RetrievePlayerHandle((PlayerHandleResult a_result) => { status = a_result; }), "RetrievePlayerHandleUpdate");
				break;
				
			case PlayerHandle.PlayerHandleResult.PlayerHandleInvalid:
			case PlayerHandle.PlayerHandleResult.PlayerHandleTaken:
			case PlayerHandle.PlayerHandleResult.InvalidUTF8:
			case PlayerHandle.PlayerHandleResult.AccountAvatarBanned:
			case PlayerHandle.PlayerHandleResult.RequiresNonSpecialCharacter:
			case PlayerHandle.PlayerHandleResult.MaxRenamesReached:
				string reason = response.Value<string>("reason");
				
				if ((string.IsNullOrEmpty(reason) == false) && (OnFiltered != null))
				{
					LocalPlayerHandle.FilterDetail detail = new LocalPlayerHandle.FilterDetail();
					detail.FailedText = a_name;
					detail.ServiceErrorReason = reason;
					detail.BadIndexes = response.Value<string>("badIndexes").TryParseJavaIndexes();
					
					OnFiltered(detail);
				}
				
				string statusMsg = response.Value<string>("statusMessage");
				Platform.Logging.Logger.LogStatus(SUBSYSTEM, string.Format("setAvatarInfo request could not be completed: ({0}) {1}", status, statusMsg));
				
				// update the collection of status detail states
				if (status == PlayerHandle.PlayerHandleResult.AccountAvatarBanned)
				{
					var local = UnityEngine.Social.localUser as IAuthLocalUser;
					
					if (local.playerHandle != null)
						local.playerHandle.accountInfo[(int)AuthenProvider.AP_FACEBOOK].avatarStatus = AvatarStatus.Banned; // deprecated
				}
				break;
			}
			
			if (OnComplete != null)
				OnComplete(status);
		}
		
		/// <summary>
		/// Criteria used to help identify user accounts that should be recommended to a user.
		/// </summary>
		public struct RecommendCriteria
		{
			/// <summary>
			/// Identifies whether the criteria leaderboard key is a category grouping or a literal ID.
			/// </summary>
			public enum LeaderboardNameType { Category, ID }
			
			/// <summary>
			/// Identifies the type of leaderboard value expected to be stored in the criteria.
			/// </summary>
			public enum LeaderboardValueType { Score, XP }
			
			/// <summary>
			/// Gets or sets the type of leaderboard value expected to be stored in the criteria.
			/// </summary>
			/// <value>The type of the leaderboard value.</value>
			public LocalPlayerHandle.RecommendCriteria.LeaderboardValueType ValueType
			{ get; set; }
			
			/// <summary>
			/// Gets or sets the maximum constraint on the leaderboard criteria value.
			/// </summary>
			/// <value>The maximum value.</value>
			public long MaxValue
			{ get; set; }
			
			/// <summary>
			/// Gets or sets the minimum constraint on the leaderboard criteria value.
			/// </summary>
			/// <value>The minimum value.</value>
			public long MinValue
			{ get; set; }
			
			/// <summary>
			/// Gets or sets the leaderboard name to be validated.
			/// </summary>
			/// <value>The leaderboard category or ID depending upon <c>LeaderboardType</c> specification.</value>
			public string LeaderboardName
			{ get; set; }
			
			/// <summary>
			/// Gets or sets the type of the leaderboard name string.
			/// </summary>
			/// <value>The type of the leaderboard name.</value>
			public LocalPlayerHandle.RecommendCriteria.LeaderboardNameType LeaderboardType
			{ get; set; }
		}
		
		/// <summary>
		/// Player name detail populate when a player handle update fails due to string filtering.
		/// </summary>
		public struct FilterDetail
		{
			/// <summary>
			/// Gets or sets the service error reason, if defined by the server.
			/// </summary>
			/// <value>The service error reason.</value>
			public string ServiceErrorReason
			{ get; set; }
			
			/// <summary>
			/// Gets or sets the text that failed to filter.
			/// </summary>
			/// <value>The text that failed to filter.</value>
			public string FailedText
			{ get; set; }
			
			/// <summary>
			/// Gets or sets the set of start-end pairs identifying each blocked character range in the failed text.
			/// </summary>
			/// <value>The key and value, as two halves of a pair, which identify a set of start and end positions for blocked text.</value>
			public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<long, long>> BadIndexes
			{ get; set; }
		}
		
		/// <summary>
		/// Represents a set of relationships to be obtained, as specified by loading methods. Multiple
		/// relationships may be providing by composing multiple values with a binary OR.
		/// </summary>
		[BitEnumAttribute]
		[System.Flags]
		public enum Relationship
		{
			/// <summary>
			/// Flag values, combined with '|'; WaitForUsers tests each bit separately.
			/// </summary>
			None = 0,
			AccountFriend = 1,
			BlockedUser = 2,
			[System.Obsolete("Jan. 20, 2017: Use AccountFriend instead.", true)]
			FacebookFriend = 1,
			Friend = 4,
			FriendRequest = 8,
			RecommendedFriend = 0x10,
			PendingFriend = 0x20,
		}
		
		/// <summary>
		/// Identifies friend numbers for this user, as reported by the server.
		/// </summary>
		protected struct FriendStats
		{
			public int Max
			{ get; private set; }
			
			public int Num
			{ get; private set; }
			
			/// <summary>
			/// Num is the server-side count of friends plus pending friends; Max is the slot limit.
			/// </summary>
			public FriendStats(int a_num, int a_max)
			{ this.Num = a_num; this.Max = a_max; }
			
			/// <summary>
			/// Returns a new struct, so the caller's variable is reassigned rather than mutated.
			/// </summary>
			public static LocalPlayerHandle.FriendStats operator ++(LocalPlayerHandle.FriendStats a_stats)
			{ return new LocalPlayerHandle.FriendStats(a_stats.Num + 1, a_stats.Max); }
			
			public static LocalPlayerHandle.FriendStats operator --(LocalPlayerHandle.FriendStats a_stats)
			{ return new LocalPlayerHandle.FriendStats(a_stats.Num - 1, a_stats.Max); }
		}
		
		public delegate void RequestCallback(PlayerHandle.PlayerHandleResult a_status);
		/// <summary>
		/// A static counter, so pauses from different requests stack; polling resumes only when
		/// every scope has been disposed. Each pause must be used in a using block, or the count
		/// never returns to zero.
		/// </summary>
		protected class PauseRelationshipPolling : System.IDisposable
		{
			public PauseRelationshipPolling()
			{ RelationshipPollingPauseCounter += 1; }
			
			public static bool IsPaused
			{ get { return RelationshipPollingPauseCounter > 0; } }
			
			private static int RelationshipPollingPauseCounter
			{ get; set; }
			
			public void Dispose()
			{ RelationshipPollingPauseCounter -= 1; }
		}
	}
}
