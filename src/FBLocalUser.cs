/*
 * Represents the signed-in Facebook account as a Unity local user and fills in its name, granted
 * permissions, friends and pending app requests through Graph API calls. Initialize starts a
 * coroutine that waits until the Facebook SDK is initialized and logged in, requests the first
 * name and the permission list, and marks the user initialized only after the permission callback
 * has stored a map. Once initialized, it requests friends and app requests. Each request finishes
 * in its own callback, which writes the shared fields, and LoadFriends gathers callers' callbacks
 * in a single delegate until the friends reply arrives. Clear resets all of this so the same
 * object can be initialized again for another account.
 */
using Facebook;
using Platform.Analytics;
using Platform.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FBLocalUser : FBUser, ILocalUser
{
    /// <summary>
    /// Subsystem tag passed to the platform logger for the messages this class logs that way.
    /// </summary>
    private const string SUBSYSTEM = "FACEBOOK";

    public FBLocalUser()
    {
    }

    /// <summary>
    /// Set true by InitializeInternal once the permission map exists; LoadFriends and
    /// HasRequiredPermission refuse to act until then.
    /// </summary>
    public bool initialized
    {
        get;
        private set;
    }

    /// <summary>
    /// True from the moment Initialize starts the coroutine until the coroutine finishes; together
    /// with initialized it keeps a second coroutine from starting.
    /// </summary>
    private bool initializing
    {
        get;
        set;
    }

    public bool authenticated
    {
        get { return m_authenticated; }
    }

    public IUserProfile[] friends
    {
        // Returns a new array each call, so callers cannot change the internal list through it.
        get { return m_friends.ToArray(); }
    }

    public override bool isFriend
    {
        // The local user always reports itself as a friend.
        get { return true; }
    }

    public bool underage
    {
        get { return m_underage; }
    }

    public void Initialize()
    {
        // A call while already initialized or while the coroutine is running does nothing, so
        // repeated logins start at most one coroutine.
        if (this.initialized || this.initializing)
        {
            return;
        }
        m_loadingImage = false;
        initializing = true;
        // The work runs as a coroutine through Runnable, so Initialize returns before any Facebook
        // data has arrived.
        Runnable.Run(InitializeInternal(), "InitializeFB");
    }

	//clear user data
    public void Clear()
    {
        // Identity goes back to an empty name and token and the id "0", so the next login fills
        // the object as a fresh account.
        SetUserName(string.Empty);
        SetAuthToken(string.Empty);
        SetUserID("0");
        SetAuthenticated(false);
        SetState(UserState.Offline);
        SetImage(null);
        // Dropping both flags lets Initialize run again after the next login.
        initialized = false;
        initializing = false;
        m_authenticated = false;
        m_friendsLoaded = false;
        // Each friend loses its friend flag before the list is emptied, because AddFriends also
        // stores these same FBUser objects in FacebookSocial's user cache.
        foreach (FBUser user in m_friends)
        {
            user.SetIsFriend(false);
        }
        m_friends.Clear();
        // A null map makes HasPermission report every permission as not granted.
        m_permissionMap = null;
    }

    private IEnumerator InitializeInternal()
    {
        // Polls once per frame; if the SDK never logs in, the coroutine keeps waiting and
        // initialized stays false.
        while (!FB.IsInitialized || !FB.IsLoggedIn)
        {
            yield return null;
        }

		//Log user info in Facebook
        LoadName();

		//Get the granted permissions
        m_permissionMap = null;
        // The map was nulled just above so the loop below waits for LoadPermissions_CB, which
        // always assigns a map, even an empty one on error.
        LoadPermissions();
        while (m_permissionMap == null)
        {
            yield return null;
        }

		//Get   friends list and app requests
        initialized = true;
        initializing = false;
        // Runs only now that initialized is true, so the request is actually sent; replies also
        // reach any callbacks queued by LoadFriends calls made before initialization.
        LoadFriends(null);
        LoadAppRequests();
    }

    public void LogFirstLogin()
    {
		//This function should be called after the user's first logIn.
        string url = string.Format("me/?fields=email,age_range,gender");
        // The reply goes to FirstLoginCB, which sends the fields to the status log and analytics.
        FB.API(url, HttpMethod.GET, FirstLoginCB);
    }
    
	//Get user's email,age range and gender from FB and log it
    protected void FirstLoginCB(FBResult a_result)
    {
        // On an error reply nothing is logged to analytics.
        if (!string.IsNullOrEmpty(a_result.Error))
        {
            Debug.LogError("Error requesting email, age range and gender: " + a_result.Error);
            return;
        }

        string strEmail = string.Empty;
        // Both age bounds stay 0 when the reply has no age_range object.
        int iAgeMax = 0;
        int iAgeMin = 0;
        string strGender = string.Empty;
        Debug.Log(a_result.Text);
        JObject resultObj = JObject.Parse(a_result.Text);
        if (resultObj != null)
        {
            strEmail = resultObj.Value<string>("email");
            var age_range_obj = resultObj.Value<JObject>("age_range");
            if (age_range_obj != null)
            {
                iAgeMin = age_range_obj.Value<int>("min");
                iAgeMax = age_range_obj.Value<int>("max");
            }
            strGender = resultObj.Value<string>("gender");
        }

        // The same four values go to the status log and to the analytics event.
        Platform.Logging.Logger.LogStatus(SUBSYSTEM,"LinkedAuthenticator: " + strEmail + " , " + iAgeMin + " , " + iAgeMax + " , " + strGender);
        Singleton<Analytics>.Instance().LogEvent("LINKEDAUTHENTICATOR", strEmail, iAgeMin, iAgeMax, strGender);
    }

    public void Authenticate(Action<bool> callback)
    {
        // Delegates to whatever platform Social.Active holds, passing this object as the user to
        // sign in.
        Social.Active.Authenticate(this, callback);
    }

    public void LoadFriends(Action<bool> a_callback)
    {
        //If LocalUser is not initialized then get the callback function for usage later.
        if (!this.initialized)
        {
            // Before initialization the callback is only queued; InitializeInternal's own
            // LoadFriends call later delivers it.
            if (a_callback != null)
            {
                m_loadFriendsCallback += a_callback;
            }
            return;
        }

        // If friends have already been loaded or do not have permission, simply return
        if (m_friendsLoaded || !this.HasRequiredPermission(FacebookSocial.PermissionType.user_friends))
        {
            // With friends already loaded, or without the user_friends permission, the caller
            // receives m_friendsLoaded at once instead of a new request being made.
            if (a_callback != null)
            {
                a_callback(m_friendsLoaded);
            }
            // Callbacks queued before initialization are drained here, but not while a request is
            // running, since LoadFriends_CB will call them; the delegate is cleared before
            // invoking so a callback that calls LoadFriends again is not run twice.
            if (m_loadFriendsCallback != null && !m_loadingFriends)
            {
                Action<bool> queued = m_loadFriendsCallback;
                m_loadFriendsCallback = null;
                queued(m_friendsLoaded);
            }
            return;
        }

		//Invoke call back function after data retrivation from facebook
        if (a_callback != null)
        {
            // Added to the shared delegate so all callers waiting at the same time hear the single
            // reply.
            m_loadFriendsCallback += a_callback;
        }

        // Only one friends request runs at a time; later callers just wait on the delegate.
        if (!m_loadingFriends)
        {
            m_loadingFriends = true;

            const string friendsRequestUri = "me/friends/?fields=first_name,last_name,id";
            FB.API(friendsRequestUri, HttpMethod.GET, LoadFriends_CB);
        }
    }

    public void SetAuthenticated(bool a_value)
    {
        m_authenticated = a_value;
    }

    public void SetUnderage(bool a_value)
    {
        m_underage = a_value;
    }

    public bool HasPermission(FacebookSocial.PermissionType a_permissionType)
    {
        // Starts as denied; if the map lacks the type, TryGetValue writes the enum default,
        // unknown, so only an explicit granted entry returns true.
        FacebookSocial.PermissionStatus status = FacebookSocial.PermissionStatus.denied;
        if (m_permissionMap != null)
        {
            m_permissionMap.TryGetValue(a_permissionType, out status);
        }

        return status == FacebookSocial.PermissionStatus.granted;
    }

    public void PopulateFormData(WWWForm a_formData)
    {
        // The auth token is sent under the accountId field name.
        a_formData.AddField("accountId", authToken);
    }

    /// <summary>
    /// Check whether required permission is granted.
    /// Used to check permissions before doing operations.
    /// If not, log a warning.
    /// </summary>
    private bool HasRequiredPermission(FacebookSocial.PermissionType a_permissionType)
    {
        // Also false while initialization is running, so callers never act on a permission map
        // that is not loaded yet.
        if (!initialized || initializing)
        {
            Debug.LogWarning("HasRequiredPermission({0}) failed, make sure Initialize is called and complete");
            return false;
        }

        if (HasPermission(a_permissionType))
        {
            return true;
        }

        Debug.Log(string.Format("Required permission ({0}) denied", a_permissionType.ToString()));
        return false;
    }

    #region FB auth Token sub-class

    public string authToken
    {
        get { return m_authToken; }
    }

    public void SetAuthToken(string a_authToken)
    {
        m_authToken = a_authToken;
    }

    /// <summary>
    /// Set by OnFBLogin and the localUser getter in FacebookSocial, and emptied by Clear.
    /// </summary>
    private string m_authToken;

    #endregion

    #region Friends sub-class

    /// <summary>
    /// Replaced as a whole by each successful friends reply rather than merged.
    /// </summary>
    private List<FBUser> m_friends = new List<FBUser>();
    /// <summary>
    /// Set by LoadFriends_CB even when the request fails, so a failed load is not retried until
    /// Clear.
    /// </summary>
    private bool m_friendsLoaded;
    private bool m_loadingFriends;
    /// <summary>
    /// Multicast delegate of every caller waiting for the friends reply; invoked once and then set
    /// to null.
    /// </summary>
    private Action<bool> m_loadFriendsCallback;

	//OnCompleted of friend loader
    private void LoadFriends_CB(FBResult a_result)
    {
        m_friendsLoaded = true;
        bool complete = true;

		//Data retrieved from FB is not correct!
        if (!string.IsNullOrEmpty(a_result.Error))
        {
            Debug.LogError("Error requesting friends: " + a_result.Error);
            complete = false;
        }
        else
        {
            // Passing this list to AddFriends can swap entries for FBUser objects already in the
            // platform's cache, so m_friends and that cache share instances.
            m_friends = ParseResultJson<FBUser>(a_result);
            // Requires Social.Active to be a KIWrapSocial whose Internal is a FacebookSocial.
            KIWrapSocial kiWrapSocial = Social.Active as KIWrapSocial;
            FacebookSocial facebookSocial = kiWrapSocial.Internal as FacebookSocial;
            facebookSocial.AddFriends(m_friends);
        }

        if (m_loadFriendsCallback != null)
        {
            // Each queued caller receives complete, which is true on success and false when the
            // reply had an error.
            m_loadFriendsCallback(complete);
            m_loadFriendsCallback = null;
        }

        m_loadingFriends = false;
    }

    #endregion

    #region Name

    private void LoadName()
    {
        // Only first_name is requested; LoadName_CB stores it as the user name.
        FB.API("me/?fields=first_name", HttpMethod.GET, LoadName_CB);
    }

	//Retrieve user's name from Facebook
    private void LoadName_CB(FBResult a_result)
    {
        if (!string.IsNullOrEmpty(a_result.Error))
        {
            Debug.LogError("Error requesting user name: " + a_result.Error);
        }
        else
        {
            // Parse first name
            JObject resultObj = JObject.Parse(a_result.Text);
            if (resultObj != null)
            {
                // A reply without first_name sets the name to null.
                SetUserName(resultObj.Value<string>("first_name"));
            }
        }
    }

    #endregion

    #region Permissions

    /// <summary>
    /// Null until LoadPermissions_CB runs; InitializeInternal waits on that change.
    /// </summary>
    private Dictionary<FacebookSocial.PermissionType, FacebookSocial.PermissionStatus> m_permissionMap;
    private bool m_underage;
    private bool m_authenticated;

    private void LoadPermissions()
    {
        FB.API("me/permissions/", HttpMethod.GET, LoadPermissions_CB);
    }

    private void LoadPermissions_CB(FBResult a_result)
    {
        // Created before the error check so the map is non-null even on failure, which releases
        // the wait in InitializeInternal with every permission treated as not granted.
        m_permissionMap = new Dictionary<FacebookSocial.PermissionType, FacebookSocial.PermissionStatus>();
        if (!string.IsNullOrEmpty(a_result.Error))
        {
            Debug.LogError("Error requesting permissions: " + a_result.Error);
        }
        else
        {
            List<FacebookSocial.Permission> permissions = ParseResultJson<FacebookSocial.Permission>(a_result);
            if (permissions != null)
            {
                foreach (FacebookSocial.Permission p in permissions)
                {
                    // Entries whose type or status did not map to a known value are skipped; a
                    // repeated type keeps the status of its last entry.
                    if (p == null || p.Type == FacebookSocial.PermissionType.unknown || p.Status == FacebookSocial.PermissionStatus.unknown)
                    {
                        continue;
                    }

                    m_permissionMap[p.Type] = p.Status;
                }
            }
        }
    }

    #endregion

    #region App requests

	/// <summary>
	/// App requests sent by friends to the user.
	/// </summary>
    private void LoadAppRequests()
    {
        // LoadAppRequests_CB deletes each request it reads, so a request is read once.
        FB.API("me/apprequests", HttpMethod.GET, LoadAppRequests_CB);
    }

	//data retrieved to callback
    private void LoadAppRequests_CB(FBResult a_result)
    {
        if (!string.IsNullOrEmpty(a_result.Error))
        {
            Debug.LogError("Error retrieving app requests: " + a_result.Error);
        }
        else
        {
            JObject resultObj = JObject.Parse(a_result.Text);
            if (resultObj != null)
            {
                // Parse requests from response json
                JArray data = resultObj.Value<JArray>("data");
                // Nothing is done when the reply has no data array or it is empty.
                if (!data.IsNullOrEmpty())
                {
                    List<string> sendingFriends = new List<string>();
                    foreach (JToken item in data)
                    {
                        string requestID = item.Value<string>("id");

                        string fromName = null;
                        string fromID = null;
                        JObject from = item.Value<JObject>("from");
                        if (from != null)
                        {
                            fromName = from.Value<string>("name");
                            fromID = from.Value<string>("id");
                            if (!string.IsNullOrEmpty(fromID))
                            {
                                sendingFriends.Add(fromID);
                            }
                        }

                        // A request without an id cannot be deleted and is skipped.
                        if (!string.IsNullOrEmpty(requestID))
                        {
                            // Delete request from FB
                            string uri = requestID;
                            // The delete outcome is only logged; a failed delete leaves the
                            // request in place on Facebook.
                            FB.API(uri, HttpMethod.DELETE, (FBResult a_deleteResult) =>
                            {
                                if (!string.IsNullOrEmpty(a_deleteResult.Error))
                                {
                                    Debug.LogError(string.Format("Error deleting app request {1} from user {2} ({3}): {0}", a_deleteResult.Error, requestID, fromID ?? "0", fromName ?? "unknown"));
                                }
                            });
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Deserializes each object in the reply's data array into T; an item that fails is logged and
    /// skipped, so the list can be shorter than the array. An error result or a missing data array
    /// gives an empty list, never null.
    /// </summary>
    private static List<T> ParseResultJson<T>(FBResult a_result) where T : class, new()
    {
        List<T> ret = new List<T>();
        if (a_result != null && string.IsNullOrEmpty(a_result.Error))
        {
            JObject resultObj = JObject.Parse(a_result.Text);
            if (resultObj != null)
            {
                JArray data = resultObj.Value<JArray>("data");
                if (data != null)
                {
                    foreach (JObject item in data.Values<JObject>())
                    {
                        try
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            T info = (T)serializer.Deserialize(new JTokenReader(item), typeof(T));
                            ret.Add(info);
                        }
                        catch (Exception e)
                        {
                            Platform.Logging.Logger.LogError(SUBSYSTEM, "Permission parsing exception: " + e.ToString());
                        }
                    }
                }
            }
        }

        return ret;
    }

    #endregion
}
