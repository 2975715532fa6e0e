/*
 * Wraps a Unity ISocialPlatform for one authentication provider and adds a server login step after
 * the provider's own sign-in. Authenticate hands the wrapped local user to the inner platform, and
 * WrapAuthenCB then starts the ProcessKIAuthenCR coroutine. That coroutine checks the client
 * version, posts a form built from config, device and user data, and ParseResponse turns the JSON
 * reply into a LoginResult, IDs and stored data. The caller's callback is held in a field between
 * these steps and receives true only for LR_OK. A SocialUserData instance holds the provider, the
 * inner platform and user caches keyed by GetHashFromID, and it is shared with every queued
 * user-load request built here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Login.AuthV1.LoadUsersRequests;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Logger = Platform.Logging.Logger;

namespace Platform.Login.AuthV1
{
    public class KIWrapSocial : ISocialPlatform, IActiveSocial, ISocialPlatformExt
    {
        /// <summary>
        /// Shared state passed to each load-users request created in this class. The two maps cache
        /// wrappers by GetHashFromID of an account ID and of a player handle ID, so the localUser
        /// getter and AddFriends can reuse one instance per key.
        /// </summary>
        public class SocialUserData
        {
            public AuthenProvider                       m_providerID;
            public ISocialPlatform                      m_internalSocial;
            /// <summary>
            /// Null when the inner platform does not implement ISocialPlatformExt; PostFeed,
            /// InviteFriends and OnApplicationPause check for that before forwarding.
            /// </summary>
            public ISocialPlatformExt                   m_internalSocialExt;
            public Dictionary<int, KIWrapUser>          m_usersByAccountID = new Dictionary<int, KIWrapUser>();
            public Dictionary<int, KIWrapUser>          m_usersByHandleID = new Dictionary<int, KIWrapUser>();
        }

        public const string     SUBSYSTEM = "KIWrapSocial";

        [Obsolete("Jan. 18, 2017: Use AccountUtility.INVALID_ACCOUNT_ID instead.")]
        public const string     INVALID_ACCOUNT_ID = "0";

        KIWrapLocalUser         m_LocalUser;
        /// <summary>
        /// Caller callback for the authentication in progress. It is set by the explicit
        /// Authenticate, invoked by WrapAuthenCB on failure or by ProcessKIAuthenCR at the end, and
        /// cleared there.
        /// </summary>
        Action<bool>            m_AuthenticateCallback;
        SocialUserData          m_socialUserData = new SocialUserData();

        public KIWrapSocial(AuthenProvider a_providerID, ISocialPlatform a_social)
        {
            // A null platform throws ArgumentException; the provider is stored as given.
            if (a_social == null)
            {
                throw new System.ArgumentException("Social not defined");
            }
            m_socialUserData.m_providerID = a_providerID;
            m_socialUserData.m_internalSocial = a_social;
            // The as cast leaves the extension reference null instead of throwing when the
            // platform lacks the extra features.
            m_socialUserData.m_internalSocialExt = m_socialUserData.m_internalSocial as ISocialPlatformExt;
        }

        void ISocialPlatform.Authenticate(ILocalUser user, Action<bool> callback)
        {
            // The localUser getter creates the wrapper on first use, so this is the wrapper around
            // the inner platform's local user.
            KIWrapLocalUser wrapUser = localUser as KIWrapLocalUser;
            // Only the inner local user that this wrapper represents takes the server login path;
            // the reference comparison against Internal selects that case.
            if (wrapUser.Internal == user)
            {
                ILocalUser internalKIAuthUser = wrapUser.Internal;

                // Stored because the inner platform gets WrapAuthenCB instead, and that handler or
                // the coroutine it starts must later report the final result here.
                m_AuthenticateCallback = callback;
                wrapUser.Status = LoginResult.LR_CONNECTING;

                m_socialUserData.m_internalSocial.Authenticate(internalKIAuthUser, WrapAuthenCB);
            }
            else
            {
                // Unknown user, pass it onto the internal social as is.
                m_socialUserData.m_internalSocial.Authenticate(user, callback);
            }
        }

        [Obsolete("Jan. 6, 2017: CreateAchievement is not supported.", true)]
        IAchievement ISocialPlatform.CreateAchievement() { throw new System.NotSupportedException(); }

        [Obsolete("Jan. 6, 2017: GetLoading is not supported.", true)]
        bool ISocialPlatform.GetLoading(ILeaderboard board) { throw new System.NotSupportedException(); }

        [Obsolete("Jan. 6, 2017: LoadAchievementDescriptions is not supported.", true)]
        void ISocialPlatform.LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { throw new System.NotSupportedException(); }

        [Obsolete("Jan. 6, 2017: LoadAchievements is not supported.", true)]
        void ISocialPlatform.LoadAchievements(Action<IAchievement[]> callback) { throw new System.NotSupportedException(); }

        /// <summary>
        /// Friend loading is forwarded unchanged; the results are not wrapped or cached here.
        /// </summary>
        void ISocialPlatform.LoadFriends(ILocalUser user, Action<bool> callback)
        {
            m_socialUserData.m_internalSocial.LoadFriends(user, callback);
        }

        void ISocialPlatform.LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            // IDs from the standard interface are treated as account IDs.
            LoadUsersByAccountID(userIDs, callback);
        }

        [Obsolete("Jan. 6, 2017: ReportProgress is not supported.", true)]
        void ISocialPlatform.ReportProgress(string achievementID, double progress, Action<bool> callback) { throw new System.NotSupportedException(); }

        [Obsolete("Jan. 6, 2017: ShowAchievementsUI is not supported.", true)]
        void ISocialPlatform.ShowAchievementsUI() { throw new System.NotSupportedException(); }

        [Obsolete("Jan. 6, 2017: ShowLeaderboardUI is not supported.", true)]
        void ISocialPlatform.ShowLeaderboardUI() { throw new System.NotSupportedException(); }

        public ISocialPlatform Internal
        {
            get
            {
                return m_socialUserData.m_internalSocial;
            }
        }

        /// <summary>
        /// Returns the inner platform only when asked for this wrapper's own provider; any other
        /// provider gets null.
        /// </summary>
        public ISocialPlatform GetInternalPlatform(AuthenProvider a_providerID)
        {
            if (a_providerID == ProviderID)
                return Internal;

            return null;
        }

        /// <summary>
        /// Guard flags so the localUser getter adds the local user to each cache at most once.
        /// </summary>
        bool AddedLocalAccountUser { get; set; }
        bool AddedLocalHandleUser { get; set; }

        public AuthenProvider ProviderID
        {
            get
            {
                return m_socialUserData.m_providerID;
            }
        }

        /// <summary>
        /// Read during server login, where it decides for the Facebook provider whether the stored
        /// cid is sent together with a reset flag.
        /// </summary>
        public bool ResetCID { get; set; }

        public ILocalUser localUser
        {
            get
            {
                // Lazily wraps the inner platform's local user. Once it is authenticated, the
                // getter registers the wrapper in the account cache if its id is a valid account
                // ID, and in the handle cache once a player handle exists. Each registration
                // happens once even though the getter runs on every access.
                if (m_LocalUser == null)
                {
                    m_LocalUser = new KIWrapLocalUser(m_socialUserData.m_internalSocial.localUser);
                }

                if (m_LocalUser.authenticated)
                {
                    if (!AddedLocalAccountUser && AccountUtility.IsValidAccountID(m_LocalUser.id))
                    {
                        m_socialUserData.m_usersByAccountID[GetHashFromID(m_LocalUser.id)] = m_LocalUser;
                        AddedLocalAccountUser = true;
                    }

                    if (!AddedLocalHandleUser && m_LocalUser.playerHandle != null)
                    {
                        m_socialUserData.m_usersByHandleID[GetHashFromID(m_LocalUser.playerHandle.id)] = m_LocalUser;
                        AddedLocalHandleUser = true;
                    }
                }

                return m_LocalUser;
            }
        }

        /// <summary>
        /// Uses reflection because ISocialPlatform has no log-off member. A public method named
        /// Logoff on the inner platform's runtime type is invoked with no arguments, and nothing
        /// happens if the type has none.
        /// </summary>
        public void Logoff()
        {
            if (m_socialUserData.m_internalSocial != null)
            {
                MethodInfo logOffMethod = m_socialUserData.m_internalSocial.GetType().GetMethod("Logoff");
                if (logOffMethod != null)
                    logOffMethod.Invoke(m_socialUserData.m_internalSocial, null);
            }
        }

        /// <summary>
        /// Adapter for the two-argument callback form. The message passed on is always an empty
        /// string, and a null callback is tolerated.
        /// </summary>
        public void Authenticate(ILocalUser user, Action<bool, string> callback)
        {
            ((ISocialPlatform)this).Authenticate(user, (a_success) =>
            {
                if (callback != null)
                {
                    callback(a_success, string.Empty);
                }
            });
        }

        public void OnApplicationPause(bool a_paused)
        {
            if (m_socialUserData.m_internalSocialExt != null)
            {
                m_socialUserData.m_internalSocialExt.OnApplicationPause(a_paused);
            }
        }

        [Obsolete("Jan. 6, 2017: Use LeaderboardManager.CreateLeaderboard instead.", true)]
        public ILeaderboard CreateLeaderboard() { throw new System.NotSupportedException(); }

        [Obsolete("Jan. 6, 2017: Use LeaderboardManager.LoadScores instead.", true)]
        public void LoadScores(ILeaderboard board, Action<bool> callback) { throw new System.NotSupportedException(); }

        [Obsolete("Jan. 6, 2017: Use LeaderboardManager.LoadScores instead.", true)]
        public void LoadScores(string leaderboardID, Action<IScore[]> callback) { throw new System.NotSupportedException(); }

        /// <summary>
        /// The request is built with the shared SocialUserData and queued; results come back
        /// through the callback rather than a return value.
        /// </summary>
        public void LoadUsersByAccountID(string[] accountIDs, Action<IUserProfile[]> callback)
        {
            LoadUsersByAccountIDRequest request = new LoadUsersByAccountIDRequest(m_socialUserData, accountIDs, callback);
            request.Enqueue();
        }

        /// <summary>
        /// The provider argument is not used; the lookup goes through this instance's provider.
        /// </summary>
        public void LoadUsersByAccountID(AuthenProvider providerID, string[] accountIDs, Action<IUserProfile[]> callback)
        {
            LoadUsersByAccountID(accountIDs, callback);
        }

        public void LoadUsersByHandleID(string[] handleIDs, Action<IUserProfile[]> callback)
        {
            LoadUsersByHandleIDRequest request = new LoadUsersByHandleIDRequest(m_socialUserData, handleIDs, callback);
            request.Enqueue();
        }

        public void LoadUsersByHandleName(string[] handleNames, Action<IUserProfile[]> callback)
        {
            LoadUsersByHandleNameRequest request = new LoadUsersByHandleNameRequest(m_socialUserData, handleNames, callback);
            request.Enqueue();
        }

        /// <summary>
        /// Reuses the account-ID request type through its PlayerHandle overload.
        /// </summary>
        public void LoadUsersByPlayerHandle(PlayerHandle[] playerHandles, Action<IUserProfile[]> callback)
        {
            LoadUsersByAccountIDRequest request = new LoadUsersByAccountIDRequest(m_socialUserData, playerHandles, callback);
            request.Enqueue();
        }

        [Obsolete("Jan. 18, 2017: Use AccountUtility.IsValidAccountID instead.")]
        public static bool IsValidAccountID(string a_id) { return AccountUtility.IsValidAccountID(a_id); }

        [Obsolete("Jan. 6, 2017: Use LeaderboardManager.ReportScore instead.", true)]
        public void ReportScore(long score, string board, Action<bool> callback) { throw new System.NotSupportedException(); }

        /// <summary>
        /// Without the extension interface, no post is attempted and the callback, if any, receives
        /// false.
        /// </summary>
        public void PostFeed(string a_toID = "", string a_link = "", string a_linkName = "", string a_linkCaption = "", string a_linkDescription = "", string a_imageURL = "", string a_mediaSource = "", string a_actionName = "", string a_actionLink = "", string a_reference = "", Dictionary<string, string[]> a_properties = null, Action<bool> a_callback = null)
        {
            if (m_socialUserData.m_internalSocialExt != null)
            {
                m_socialUserData.m_internalSocialExt.PostFeed(a_toID, a_link, a_linkName, a_linkCaption, a_linkDescription, a_imageURL, a_mediaSource, a_actionName, a_actionLink, a_reference, a_properties, a_callback);
            }
            else if (a_callback != null)
            {
                a_callback(false);
            }
        }

        /// <summary>
        /// Same fallback as PostFeed: the callback receives false when the inner platform lacks the
        /// extension.
        /// </summary>
        public void InviteFriends(string a_message, string a_title = "", InviteFilter a_types = InviteFilter.All, string[] a_toIDs = null, Action<bool> OnInvitationsSent = null)
        {
            if (m_socialUserData.m_internalSocialExt != null)
            {
                m_socialUserData.m_internalSocialExt.InviteFriends(a_message, a_title, a_types, a_toIDs, OnInvitationsSent);
            }
            else if (OnInvitationsSent != null)
            {
                OnInvitationsSent(false);
            }
        }

        /// <summary>
        /// Completion handler for the inner platform's sign-in. A true result with an authenticated
        /// inner user starts the server login coroutine, which fires the stored callback later. A
        /// true result without authentication counts as cancelled and a false one as failure; both
        /// report false right away.
        /// </summary>
        void WrapAuthenCB(bool success)
        {
            KIWrapLocalUser wrapUser = localUser as KIWrapLocalUser;

            if (success && wrapUser.Internal.authenticated)
            {
                Logger.LogStatus(SUBSYSTEM, "Social Authenticate successful, calling KIAuthen now");
                Runnable.Run(ProcessKIAuthenCR(), "ProcessKIAuthenCR");
            }
            else
            {
                if (success)
                {
                    Logger.LogStatus(SUBSYSTEM, "Social Authenticate canceled");
                    wrapUser.Status = LoginResult.LR_CANCELED;
                }
                else
                {
                    Logger.LogError(SUBSYSTEM, "Social Authenticate returned false: success-" + success + " authenticated-" + wrapUser.Internal.authenticated);
                    wrapUser.Status = LoginResult.LR_FAIL;
                }

                m_AuthenticateCallback(false);
            }
        }

        IEnumerator ProcessKIAuthenCR()
        {
            // Fetched again through the getter, so the cast yields the same wrapper that
            // Authenticate used.
            KIWrapLocalUser user = localUser as KIWrapLocalUser;
            bool success = false;

            if (user != null)
            {
                ClientConfig clientConfig = ClientConfig.Instance();

                // AppID and AppVersion must be present; a missing value throws and ends the
                // coroutine before any callback fires.
                string sAppID = clientConfig.Get<string>("AppID");
                if (string.IsNullOrEmpty(sAppID))
                {
                    throw new Exception("AppID not found in ClientConfig.");
                }

                string sAppVersion = clientConfig.Get<string>("AppVersion");
                if (string.IsNullOrEmpty(sAppVersion))
                {
                    throw new Exception("AppVersion not found in ClientConfig.");
                }

                // Set by either version callback. When it is true, the login request is skipped
                // and the attempt counts as failed.
                bool outOfDateError = false;
                // Runs the version check as a nested coroutine and waits for it to finish before
                // continuing.
                yield return Runnable.Run(OBMELIO.CheckClientVersionCR(false, false,
                    () =>
                    {
                        user.Status = LoginResult.LR_CLIENT_OUT_OF_DATE;
                        outOfDateError = true;
                    },
                    () =>
                    {
                        user.Status = LoginResult.LR_DATA_OUT_OF_DATE;
                        outOfDateError = true;
                    }),
                    // DO NOT RENAME without making sure this is not stopped when creating a new account or logging in with another account from the options menu.
                    "CheckClientVersionLogin");

                if (!outOfDateError)
                {
                    LoginClient loginClient = LoginClient.Instance();
                    loginClient.UpdatePreviousIDs();

                    WWWForm formData = new WWWForm();
                    formData.AddField("appId", sAppID);
                    formData.AddField("version", sAppVersion);
                    formData.AddField("platform", OS.GetStoreName().ToUpper());
                    formData.AddField("deviceId", OS.GetDeviceId());
                    formData.AddField("signature", OS.GetDeviceSignature());
                    formData.AddField("authenticator", m_socialUserData.m_providerID.GetDescription());
                    formData.AddField("locale", Singleton<KILocale>.Instance().IsoCode);

                    bool? sideload = OS.IsSideloaded();
                    if (sideload.HasValue)
                    {
                        formData.AddField("sideload", JavaBool_Extension.ToJavaBool(sideload.Value));
                    }

                    // The offset is turned into fractional hours and wrapped by a day into the
                    // range -12 to 15. For example, UTC+5:45 gives 5 + 45/60 = 5.75, sent as
                    // "5.75". UTC-3:30 gives -3 + -30/60 = -3.5, because both parts carry the
                    // sign. A value of -13 would become 11.
                    TimeSpan currentOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                    float offsetHours = (currentOffset.Hours + (currentOffset.Minutes / 60f));
                    if (offsetHours < -12)
                    {
                        offsetHours += 24;
                    }
                    if (offsetHours > 15)
                    {
                        offsetHours -= 24;
                    }
                    formData.AddField("utcOffset", offsetHours.ToString("0.00"));

                    formData.AddField("screenHeight", Screen.height);
                    formData.AddField("screenWidth", Screen.width);
                    formData.AddField("deviceDPI", (int)Screen.dpi);

                    // Non-Facebook providers send the stored cid whenever one exists. Facebook
                    // sends it only when ResetCID is set, and then also adds reset=true. For
                    // example, Facebook with ResetCID false sends neither field.
                    if (m_socialUserData.m_providerID != AuthenProvider.AP_FACEBOOK || ResetCID)
                    {
                        if (!string.IsNullOrEmpty(LoginIDs.CID))
                        {
                            formData.AddField("cid", LoginIDs.CID);
                        }
                    }
                    if (m_socialUserData.m_providerID == AuthenProvider.AP_FACEBOOK && ResetCID)
                    {
                        formData.AddField("reset", JavaBool_Extension.ToJavaBool(true));
                    }

                    // User-specific fields are added after the common ones.
                    user.PopulateFormData(formData);

                    String sURL = clientConfig.Get<string>("LoginURL") + "login";
                    if (string.IsNullOrEmpty(sURL))
                    {
                        throw new Exception("LoginURL not found in ClientConfig.");
                    }

                    OBMELIO.Request request = OBMELIO.RequestLogin(sURL, formData);

                    // Polls once per frame until the request finishes.
                    while (!request.isDone)
                    {
                        yield return null;
                    }

                    if (request.Status == OBMELIO.Status.Success)
                    {
                        ParseResponse(user, request.json);
                    }
                    else
                    {
                        Logger.LogStatus(SUBSYSTEM, "Login Request Error: " + request.Status.ToString());
                        user.Status = LoginResult.LR_INTERNAL_ERROR;
                    }
                }

                // Only LR_FAIL, LR_BANNED, LR_DISABLED_CID or a version error count as failure
                // here and trigger Logoff. Other non-OK statuses, such as LR_QUARANTINED or
                // LR_INTERNAL_ERROR, do not log off. Even so, the user is marked authenticated,
                // and the callback gets true, only for LR_OK.
                success = (user.Status != LoginResult.LR_FAIL &&
                            user.Status != LoginResult.LR_BANNED &&
                            user.Status != LoginResult.LR_DISABLED_CID &&
                            !outOfDateError);

                if (!success)
                {
                    Logoff();
                }
                else if (user.FirstLogin)
                {
                    // First-login logging runs only after a non-failed attempt in which the server
                    // set firstLogin.
                    user.LogFirstLogin();
                }

                user.SetAuthenticated((user.Status == LoginResult.LR_OK));
            }

            if (m_AuthenticateCallback != null)
            {
                // Cleared after the call, so a stored callback fires at most once.
                m_AuthenticateCallback((user.Status == LoginResult.LR_OK));
                m_AuthenticateCallback = null;
            }
        }

        /// <summary>
        /// Maps the login reply to a LoginResult, and a null reply gives LR_INTERNAL_ERROR. With
        /// status 0, the case-insensitive result text decides: "active" gives LR_OK and stores the
        /// profile ID, cid, first-login flag, player handle and the login and monetization data.
        /// "banned", "disabled" and "quarantined" map to their own statuses, and anything else,
        /// including a missing result, gives LR_FAIL. A non-zero status of 201 gives invalid cid,
        /// 203 or 205 gives banned, 204 gives disabled cid, and any other code gives internal
        /// error.
        /// </summary>
        void ParseResponse(KIWrapLocalUser user, JObject response)
        {
            if (response != null)
            {
                string supportId = response.Value<string>("supportId");
                // Stored for every non-null reply, before the status is examined.
                LoginIDs.SupportID = supportId;

                int status = response.Value<int>("status"); // Status is Int
                if (status == 0)
                {
                    string result = response.Value<string>("result");
                    if (result != null)
                    {
                        // Lowercased so the comparisons below match in any case; a missing result
                        // stays null and falls through to LR_FAIL.
                        result = result.ToLower();
                    }

                    if (result == "active")
                    {
                        user.Status = LoginResult.LR_OK;

                        string pid = response.Value<string>("profileId");
                        LoginIDs.PID = pid;

                        string cid = response.Value<string>("cid");
                        LoginIDs.CID = cid;

                        string firstLogin = response.Value<string>("firstLogin");
                        user.FirstLogin = firstLogin.TryParseJavaBool();

                        Dictionary<AuthenProvider, string> accountIDsByProvider = new Dictionary<AuthenProvider, string>();
                        // The new handle receives only this provider's account ID, taken from the
                        // wrapped user's id.
                        accountIDsByProvider[m_socialUserData.m_providerID] = user.id;

                        // Replace rather than update, so a fresh LocalPlayerHandle object is
                        // installed and polled; see SetPlayerHandle.
                        user.ReplacePlayerHandle(LocalPlayerHandle.CreateFromJSON(response, accountIDsByProvider));

                        Logger.LogStatus(SUBSYSTEM, string.Format("ParseResponse() - cid: {0}, supportId: {1}", cid, supportId));

                        LoginData loginData = LoginData.FromResponse(response);
                        if (loginData != null)
                        {
                            // Login and monetization data are saved under the cid just received,
                            // and only when the reply contains them.
                            loginData.SaveToStorage(cid);
                        }
                        MonetizationData monetizationData = MonetizationData.FromResponse(response);
                        if (monetizationData != null)
                        {
                            monetizationData.SaveToStorage(cid);
                        }
                    }
                    else if (result == "banned")
                    {
                        user.Status = LoginResult.LR_BANNED;
                    }
                    else if (result == "disabled")
                    {
                        user.Status = LoginResult.LR_DISABLED_CID;
                    }
                    else if (result == "quarantined")
                    {
                        user.Status = LoginResult.LR_QUARANTINED;
                    }
                    else
                    {
                        user.Status = LoginResult.LR_FAIL;
                    }

                    // Runs for every status-0 reply, whatever the result text.
                    PlayerHandle.GetAvatarImages(false, null);
                }
                else
                {
                    string statusMessage = response.Value<string>("statusMessage");
                    if (status == 201)
                    {
                        user.Status = LoginResult.LR_INVALID_CID;
                    }
                    else if (status == 203 || status == 205)
                    {
                        user.Status = LoginResult.LR_BANNED;
                    }
                    else if (status == 204)
                    {
                        user.Status = LoginResult.LR_DISABLED_CID;
                    }
                    else
                    {
                        user.Status = LoginResult.LR_INTERNAL_ERROR;
                    }
                }
            }
            else
            {
                user.Status = LoginResult.LR_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// Walks both caches, so a user held in both, such as the local user, is cleared once per
        /// cache.
        /// </summary>
        public void ClearImages()
        {
            foreach (KeyValuePair<int, KIWrapUser> pair in m_socialUserData.m_usersByAccountID)
            {
                pair.Value.ClearImage();

                if (pair.Value.playerHandle != null)
                {
                    pair.Value.playerHandle.ClearImage();
                }
            }

            foreach (KeyValuePair<int, KIWrapUser> pair in m_socialUserData.m_usersByHandleID)
            {
                pair.Value.ClearImage();

                if (pair.Value.playerHandle != null)
                {
                    pair.Value.playerHandle.ClearImage();
                }
            }
        }

        /// <summary>
        /// Returns true when the user reports itself a friend, when its player handle does, or when
        /// it is the current local user, by reference or by equal id. A null user gives false.
        /// </summary>
        public bool IsFriend(KIWrapUser a_user)
        {
            if (a_user == null)
            {
                return false;
            }

            // Local user always considered to be a friend of itself.
            if (a_user.isFriend)
            {
                return true;
            }
            else if (a_user.playerHandle != null && a_user.playerHandle.isFriend)
            {
                return true;
            }
            else
            {
                // Compares against the global Social.localUser, not this instance's localUser
                // property; the local variable shadows that property.
                KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
                if (a_user == localUser)
                {
                    return true;
                }
                else if (a_user.id == localUser.id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deduplicates by account hash. Entries already cached are swapped in place for the cached
        /// instance, and new ones are added to the cache. For example, if the cache holds X under
        /// the hash of "123", a list entry with id "123" is replaced by X, so the caller's list and
        /// the cache share one object. A null or empty list is ignored.
        /// </summary>
        public void AddFriends(List<KIWrapUser> a_friends)
        {
            if (!a_friends.IsNullOrEmpty())
            {
                for (int i = 0; i < a_friends.Count; ++i)
                {
                    int id = GetHashFromID(a_friends[i].id);
                    KIWrapUser existingUser;
                    if (m_socialUserData.m_usersByAccountID.TryGetValue(id, out existingUser))
                    {
                        a_friends[i] = existingUser;
                    }
                    else
                    {
                        m_socialUserData.m_usersByAccountID[id] = a_friends[i];
                    }
                }
            }
        }

        /// <summary>
        /// Cache key for an ID: the DJB hash of the string, cast to int. Every ID that fails
        /// AccountUtility.IsValidAccountID maps to 0, so all such IDs share one key.
        /// </summary>
        public static int GetHashFromID(string a_id)
        {
            if (!AccountUtility.IsValidAccountID(a_id))
            {
                return 0;
            }

            return (int)HashAlgorithms.DJBHash(a_id);
        }
    }
} // namespace Platform.Login.AuthV1
