/*
 * Adapts the Facebook SDK to Unity's ISocialPlatform: it owns one FBLocalUser, drives SDK
 * initialization and login, and keeps a cache of FBUser objects keyed by a hash of their ids.
 * Authenticate initializes the SDK if needed, logs in, and sends its outcomes to OnFBLogin, which
 * fills the local user, starts its initialization and calls the stored callback. LoadUsers fetches
 * uncached profiles through a queued request that fills the same cache that AddFriends and the
 * localUser getter use. Achievement, leaderboard and score members throw NotSupportedException,
 * while feed posting and invitations open SDK dialogs with a single callback each.
 */
using Facebook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Facebook implementation of ISocialPlatform.
/// </summary>
public class FacebookSocial : ISocialPlatform, ISocialPlatformExt
{
    #region Facebook permissions

    /// <summary>
    /// Facebook permission definitions.
    /// </summary>
    /// <see cref="https://developers.facebook.com/docs/android/graph#permissions"/>
    public enum PermissionType
    {
        /// <summary>
        /// Unknown permission type.
        /// </summary>
        unknown,

        /// <summary>
        /// Gain permission to access user's email address.
        /// </summary>
        email,

        /// <summary>
        /// Gain permission to access user's friend list.
        /// </summary>
        user_friends,

        /// <summary>
        /// Gain permission to access and modify the user's public profile.
        /// </summary>
        public_profile,

        /// <summary>
        /// Gain permission to publish on the user's timeline.
        /// </summary>
        publish_actions,

        /// <summary>
        /// Gain permission to determine if the game is installed on the user's device.
        /// </summary>
        installed
    }

    /// <summary>
    /// Facebook permission status definitions.
    /// </summary>
    public enum PermissionStatus
    {
        /// <summary>
        /// Unknown permission status.
        /// </summary>
        unknown,

        /// <summary>
        /// Facebook permission request was denied.
        /// </summary>
        denied,

        /// <summary>
        /// Facebook permission request was granted.
        /// </summary>
        granted
    }

    /// <summary>
    /// Facebook permission definition.
    /// Defines the requested permission and the granted status.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Permission
    {
        /// <summary>
        /// The opt-in attributes let Json.NET fill these private setters from the permission and
        /// status fields, matching enum values by member name.
        /// </summary>
        [JsonProperty("permission")]
        public PermissionType Type
        {
            get;
            private set;
        }

        [JsonProperty("status")]
        public PermissionStatus Status
        {
            get;
            private set;
        }
    }

    #endregion

    #region ISocialPlatform members

    IAchievement ISocialPlatform.CreateAchievement()
    {
        // Every achievement, leaderboard and score member throws, so those features must not be
        // routed to this platform.
        throw new NotSupportedException();
    }

    ILeaderboard ISocialPlatform.CreateLeaderboard()
    {
        throw new NotSupportedException();
    }

    bool ISocialPlatform.GetLoading(ILeaderboard board)
    {
        throw new NotSupportedException();
    }

    void ISocialPlatform.LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
    {
        throw new NotSupportedException();
    }

    void ISocialPlatform.LoadAchievements(Action<IAchievement[]> callback)
    {
        throw new NotSupportedException();
    }

    void ISocialPlatform.LoadFriends(ILocalUser user, Action<bool> callback)
    {
        // Forwards to the given user's own LoadFriends.
        user.LoadFriends(callback);
    }

    void ISocialPlatform.LoadScores(ILeaderboard board, Action<bool> callback)
    {
        throw new NotSupportedException();
    }

    void ISocialPlatform.LoadScores(string leaderboardID, Action<IScore[]> callback)
    {
        throw new NotSupportedException();
    }

    void ISocialPlatform.LoadUsers(string[] userIDs, Action<UnityEngine.SocialPlatforms.IUserProfile[]> callback)
    {
        // The request checks the cache, fetches the missing ids, then calls back with the cached
        // profiles in the order of userIDs.
        LoadUsersRequest request = new LoadUsersRequest(this, userIDs, callback);
        request.Enqueue();
    }

    void ISocialPlatform.ReportProgress(string achievementID, double progress, Action<bool> callback)
    {
        throw new NotSupportedException();
    }

    void ISocialPlatform.ReportScore(long score, string board, Action<bool> callback)
    {
        throw new NotSupportedException();
    }

    void ISocialPlatform.ShowAchievementsUI()
    {
        throw new NotSupportedException();
    }

    void ISocialPlatform.ShowLeaderboardUI()
    {
        throw new NotSupportedException();
    }

    #endregion

	//This function checks whether the message retrieved from FB reports a cancelled login.
    private static bool CheckForCancelResponse(string a_response)
    {
        if (string.IsNullOrEmpty(a_response))
        {
            return false;
        }

        // Only text that starts with '{' is parsed as JSON, so plain-text errors count as not
        // cancelled.
        if (a_response.First<char>() != '{')
        {
            return false;
        }

        JObject jsonResponse = JObject.Parse(a_response);
        if (jsonResponse == null)
        {
            return false;
        }

        string cancelResponse = jsonResponse.Value<string>("cancelled");

        // The result depends only on how TryParseJavaBool reads the cancelled field.
        return cancelResponse.TryParseJavaBool();
    }

    #region Local user

    /// <summary>
    /// Created on first use by the localUser getter; OnFBLogin and PostFeed read the field
    /// directly.
    /// </summary>
    private FBLocalUser m_LocalUser;
    /// <summary>
    /// Holds only the callback from the most recent Authenticate call; OnFBLogin invokes it for
    /// each login outcome.
    /// </summary>
    private Action<bool> m_AuthenticateCallback;

	/// <summary>
	/// Static, so the SDK's initialization is recorded across all instances.
	/// </summary>
	private static bool m_bFBInit = false;

    /// <summary>
    /// Set just before FB.Login and cleared by OnFBLogin; CheckLogin uses it to finish a login
    /// whose callback never arrived.
    /// </summary>
    private bool m_loginInProgress;

	//This function is invoked after login.
    private void OnFBLogin(FBResult result)
    {
        bool complete = true;
        if (FB.IsLoggedIn)
        {
            Debug.Log(string.Format("OnFBLogin(), FB.UserId = {0}", FB.UserId));

            // populate account info to FB local user.
            if (m_LocalUser.initialized && m_LocalUser.id != FB.UserId)
            {
                // An initialized user with a different id means the account changed, so the old
                // name, friends and permissions are cleared first.
                m_LocalUser.Clear();
            }

            m_LocalUser.SetAuthToken(FB.AccessToken);
            m_LocalUser.SetUserID(FB.UserId);
            m_LocalUser.SetAuthenticated(true);
            m_LocalUser.SetState(UserState.Online);
            // Initialize does nothing if the user is already initialized, so logging in again with
            // the same account keeps the loaded data.
            m_LocalUser.Initialize();
        }
        else
        {
            // May have canceled authorization
            string failureReason = null;
            // In this branch a null result comes from a failed SDK init or from CheckLogin.
            if (result == null)
            {
                failureReason = "No Result";
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                // A cancelled-login error leaves failureReason null, which is reported below as a
                // cancel rather than a failure.
                if (!CheckForCancelResponse(result.Error))
                {
                    failureReason = result.Error;
                }
            }
            else if (!string.IsNullOrEmpty(result.Text))
            {
                failureReason = result.Text;
            }
            else
            {
                failureReason = "Unknown Error";
            }

            // A null reason means the user cancelled; the callback still gets true, with the user
            // cleared.
            if (string.IsNullOrEmpty(failureReason))
            {
                Debug.Log("User canceled FB login");
                complete = true;
            }
            else
            {
                Debug.LogError(string.Format("Failed to login to FB: {0}", failureReason));
                complete = false;
            }

            m_LocalUser.Clear();
        }

        m_loginInProgress = false;
        // Authenticate stores this callback before any of its paths can reach here.
        m_AuthenticateCallback(complete);
    }

    /// <summary>
    /// Callback for hide unity of FB.
    /// </summary>
    private void OnHideUnity(bool a_bGameVisible)
    {
        Debug.Log(string.Format("OnHideUnity(), GameVisible = {0}", a_bGameVisible ? "Yes" : "No"));
        // Game time stops while the Facebook UI covers the game and returns to normal speed, 1,
        // when it is visible again.
        if (a_bGameVisible)
        {
            Time.timeScale = 1;
        }
        else
        {
            Time.timeScale = 0;
        }
    }

	//return LocalUser for sns use.
    public ILocalUser localUser
    {
        get
        {
            if (m_LocalUser == null)
            {
                m_LocalUser = new FBLocalUser();
            }

            // Filled from the SDK when it reports a login but the stored id is not a valid account
            // id; the name is set to the user id until LoadName_CB replaces it.
            if (FB.IsLoggedIn && !KIWrapSocial.IsValidAccountID(m_LocalUser.id))
            {
                if (m_LocalUser.initialized)
                {
                    m_LocalUser.Clear();
                }

                // populate account info to FB local user.
                m_LocalUser.SetAuthenticated(FB.IsLoggedIn);
                m_LocalUser.SetAuthToken(FB.AccessToken);
                m_LocalUser.SetUserID(FB.UserId);
                m_LocalUser.SetUserName(FB.UserId);
                m_LocalUser.SetState(UserState.Online);
                m_LocalUser.SetUnderage(false);
                m_LocalUser.Initialize();
                // Also registered in the shared cache, so LoadUsers finds the local user without a
                // request.
                m_users[KIWrapSocial.GetHashFromID(m_LocalUser.id)] = m_LocalUser;
            }

            return m_LocalUser;
        }
    }



    public void Logoff()
    {
        // Logout is only called after the SDK has been initialized.
        if (m_bFBInit)
            FB.Logout();
    }

    public void Authenticate(ILocalUser user, Action<bool> callback)
    {
        // Stored first, because every branch below ends in OnFBLogin, which invokes it.
        m_AuthenticateCallback = callback;

        //FB.Init if not initialized
        if (!m_bFBInit)
        {
            FB.Init(() =>
            {
                if (FB.IsInitialized)
                {
					//FB successfully  initialized, try again here.
                    m_bFBInit = true;
                    // After a successful init the method calls itself, now taking the login or the
                    // already-logged-in branch.
                    this.Authenticate(user, callback);
                }
                else
                {
					//Failed to init FB, return to the original point.
                    this.OnFBLogin(null);
                }
            }, OnHideUnity);
        }
        else if (!FB.IsLoggedIn)
        {
			//LogIn if not logged in.
            m_loginInProgress = true;
            // The requested permissions include user_friends, which LoadFriends needs; the result
            // goes to OnFBLogin.
            FB.Login("user_friends,public_profile,email", OnFBLogin);
        }
        else
        {
			//FB init successfully and already logged in, and no need call log in again.
            this.OnFBLogin(null);
        }
    }

	//This function come together with OnApplicationPause
    public void OnApplicationPause(bool a_paused)
    {
        if (!a_paused)
        {
            // On resume, CheckLogin gives the login callback one second to arrive.
            Runnable.Run(this.CheckLogin(), "CheckLoginFB");
        }
    }

	//wait a second and check the login progress
    private IEnumerator CheckLogin()
    {
        yield return new WaitForSeconds(1f);
        if (m_loginInProgress)
        {
            // With null, OnFBLogin reports success if the SDK now shows a login and failure
            // otherwise.
            this.OnFBLogin(null);
        }
    }


    #endregion

    /// <summary>
    /// Cache of known users keyed by KIWrapSocial.GetHashFromID of their id, filled by the
    /// localUser getter, AddFriends and LoadUsersRequest.
    /// </summary>
    private Dictionary<int, FBUser> m_users = new Dictionary<int, FBUser>();

    #region Load users request sub class

    /// <summary>
    /// Overrides IsComplete, OnProcess and OnComplete of RequestQueue to load profiles for a list
    /// of ids.
    /// </summary>
    private class LoadUsersRequest : RequestQueue
    {
        private FacebookSocial m_social;
        private string[] m_data;
        private Action<IUserProfile[]> m_callback;
        /// <summary>
        /// Counts the replies still outstanding; RequestUser_CB decrements it.
        /// </summary>
        private int m_pendingRequests;

        public LoadUsersRequest(FacebookSocial a_social, string[] a_userIDs, Action<IUserProfile[]> a_callback)
        {
            m_social = a_social;
            m_data = a_userIDs;
            m_callback = a_callback;
        }

        protected override bool IsComplete()
        {
            // Check is all requested user names available
            bool cachedResultsFound = true;
            // A null or empty id list counts as complete.
            if (!m_data.IsNullOrEmpty())
            {
                foreach (string accountId in m_data)
                {
                    if (!m_social.m_users.ContainsKey(KIWrapSocial.GetHashFromID(accountId)))
                    {
                        cachedResultsFound = false;
                        break;
                    }
                }
            }

            return cachedResultsFound;
        }

        protected override IEnumerator OnProcess()
        {
            if (!LoginClient.Instance().IsLoggedIn(AuthenProvider.AP_FACEBOOK))
            {
                // Without a Facebook login, a made-up error result goes through RequestUser_CB;
                // with the count at 0 it drops to -1 and OnComplete delivers whatever is already
                // cached.
                RequestUser_CB(new FBResult(string.Empty, "LocalUser is not authenticated with Facebook"));
                yield break;
            }

            while (!FB.IsInitialized || !FB.IsLoggedIn)
            {
                yield return null;
            }

            m_pendingRequests = 0;
            foreach (string id in m_data)
            {
                // Only uncached ids are requested, and an uncached id listed twice is requested
                // twice.
                if (!m_social.m_users.ContainsKey(KIWrapSocial.GetHashFromID(id)))
                {
                    // Request user name from FB
                    ++m_pendingRequests;
                    FB.API(string.Format("{0}?fields=first_name,last_name,id", id), HttpMethod.GET, RequestUser_CB);
                }
            }

            // Waits until RequestUser_CB has counted every reply down to zero.
            while (m_pendingRequests > 0)
            {
                yield return null;
            }
        }

        protected override void OnComplete()
        {
            if (m_callback == null)
            {
                return;
            }

            List<IUserProfile> ret = new List<IUserProfile>();
            // Order follows the requested ids; ids still not cached are left out, so the array can
            // be shorter than the request.
            if (!m_data.IsNullOrEmpty())
            {
                foreach (string accountId in m_data)
                {
                    FBUser user;
                    if (m_social.m_users.TryGetValue(KIWrapSocial.GetHashFromID(accountId), out user))
                    {
                        ret.Add(user);
                    }
                }
            }

            m_callback(ret.ToArray());
            // Cleared after the first delivery, so a later OnComplete call does nothing.
            m_callback = null;
        }

        private void RequestUser_CB(FBResult a_result)
        {
            if (!string.IsNullOrEmpty(a_result.Error))
            {
                Debug.LogError("Error requesting user: " + a_result.Error);
            }
            else
            {
                // Parse user data
                JObject resultObj = JObject.Parse(a_result.Text);
                if (resultObj != null)
                {
                    JsonSerializer serializer = new JsonSerializer();
                    FBUser user = (FBUser)serializer.Deserialize(new JTokenReader(resultObj), typeof(FBUser));
                    int hash = KIWrapSocial.GetHashFromID(user.id);
                    // A user already cached is kept; the new object is stored only when its hash
                    // is free, and then marked as not a friend.
                    if (!m_social.m_users.ContainsKey(hash))
                    {
                        m_social.m_users[hash] = user;
                        user.SetIsFriend(false);
                    }
                }           
            }

            // The last reply, whether an error or not, triggers OnComplete.
            if (--m_pendingRequests <= 0)
            {
                OnComplete();
            }
        }
    }

    #endregion

    #region Post feed

    private Action<bool> m_postFeedCallback;
    private bool m_postFeedInProgress;

    /// <summary>
    /// Post a feed to Facebook.
    /// </summary>
    public void PostFeed(string a_toID = "", string a_link = "", string a_linkName = "", string a_linkCaption = "", string a_linkDescription = "", string a_imageURL = "", string a_mediaSource = "", string a_actionName = "", string a_actionLink = "", string a_reference = "", Dictionary<string, string[]> a_properties = null, Action<bool> a_callback = null)
    {
        // Answers false at once when a post is running, no local user exists, or publish_actions
        // is not granted.
        if (m_postFeedInProgress
            || m_LocalUser == null
            || !m_LocalUser.HasPermission(PermissionType.publish_actions))
        {
            if (a_callback != null)
            {
                a_callback(false);
            }
            return;
        }

        m_postFeedInProgress = true;

        if (a_callback != null)
        {
            m_postFeedCallback = a_callback;
        }

        FB.Feed(toId: a_toID,
                link: a_link,
                linkName: a_linkName,
                linkCaption: a_linkCaption,
                linkDescription: a_linkDescription,
                picture: a_imageURL,
                mediaSource: a_mediaSource,
                actionName: a_actionName,
                actionLink: a_actionLink,
                reference: a_reference,
                properties: a_properties,
                callback: PostFeed_CB);
    }

    private void PostFeed_CB(FBResult a_result)
    {
        // The in-progress flag is released before the callback, so the callback can post again;
        // success means the result has no error.
        m_postFeedInProgress = false;

        if (m_postFeedCallback != null)
        {
            m_postFeedCallback(string.IsNullOrEmpty(a_result.Error));
            m_postFeedCallback = null;
        }
    }

    #endregion

    #region Invite friend

    /// <summary>
    /// Invite friends to join this app 
	/// See : https://developers.facebook.com/docs/android/app-requests/v2.4#create-request
    /// </summary>
    public void InviteFriends(string a_message, 
                              string a_title = "",
							  InviteFilter a_types = InviteFilter.All, 
                              string[] a_toIDs = null, 
                              Action<bool> OnInvitationsSent = null)
    {
        // InviteFilter.All leaves filters null, so the dialog gets no filter.
        List<object> filters = null;
        switch (a_types)
        {
            case InviteFilter.Users:
                filters = new List<object> { "app_users" };
                break;

            case InviteFilter.NonUsers:
                filters = new List<object> { "app_non_users" };
                break;
        }

        FB.AppRequest (
			message: a_message,
			to: a_toIDs,
			filters: filters,
			excludeIds: null,
			maxRecipients: null,
			data: string.Empty,
			title: a_title,
			callback: (FBResult a_result) => 
			{
				// The internal handler runs before the caller's callback, which receives true when
				// the result has no error.
				InviteFriends_CB(a_result);
				if (OnInvitationsSent != null)
				{
					OnInvitationsSent(string.IsNullOrEmpty(a_result.Error));
				}
			});
    }

	//This function provides a callback when the invitation process have finished
    private void InviteFriends_CB(FBResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.LogError("Error inviting friends: " + result.Error);
        }
        else
        {
            // Get invited friend IDs from a_result
            JObject resultObj = JObject.Parse(result.Text);
            if (resultObj != null)
            {
                // Recipient ids come back under to and are passed to LoadUsersByAccountID without
                // a callback.
                JArray to = resultObj.Value<JArray>("to");
                if (!to.IsNullOrEmpty())
                {
					//Since a list of id is returned, not a account-id , translate the id by a request
                    KIWrapSocial kiWrapSocial = Social.Active as KIWrapSocial;
                    kiWrapSocial.LoadUsersByAccountID(to.ToObject<string[]>(), null);
                }
            }
        }
    }

    #endregion

    #region Add friend
	
	/// <summary>
	/// This function is called when FB request for friends' profiles is successfully returned.
	/// </summary>
    public void AddFriends(List<FBUser> a_friends)
    {
        // Merges friends into the cache: an already cached user is flagged as a friend and
        // replaces the entry in a_friends, so the caller's list shares instances with the cache; a
        // new user is stored as is.
        if (!a_friends.IsNullOrEmpty())
        {
            for (int i = 0; i < a_friends.Count; ++i)
            {
                a_friends[i].SetIsFriend(true);
                int hash = KIWrapSocial.GetHashFromID(a_friends[i].id);

                FBUser user;
                if (m_users.TryGetValue(hash, out user))
                {
                    user.SetIsFriend(true);
                    a_friends[i] = user;
                }
                else
                {
                    m_users[hash] = a_friends[i];
                }
            }
        }
    }

    #endregion
}
