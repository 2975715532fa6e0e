/*
 * Implements Unity's ISocialPlatform on top of the Facebook SDK: login, the local user, lookups of
 * other users, feed posts and app invites. Leaderboard and achievement members throw
 * NotSupportedException. A cache of users keyed by Facebook id is shared with the user-loading
 * request and with AccountUtility.AddFriends. Ids whose lookup failed are remembered so they are
 * not requested again. Authenticate initializes the SDK once, then logs in, and OnFBLogin fills
 * m_LocalUser and calls the stored callback. OnFBLogin uses m_LocalUser, which is created by the
 * localUser getter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Login;
using Platform.Logging;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.AuthProviders
{
  public class FacebookSocial : ISocialPlatform, ISocialPlatformExt
  {
    /// <summary>
    /// Users keyed by Facebook id. The localUser getter adds the local user; AddFriends and
    /// LoadUsers add others.
    /// </summary>
    private Dictionary<string, FBUser> m_users = new Dictionary<string, FBUser>();
    /// <summary>
    /// Ids whose lookup returned an error, mapped to the Graph error code (0 when none could be
    /// read). LoadUser answers null for these without a request.
    /// </summary>
    private Dictionary<string, int> m_nonexistentUsers = new Dictionary<string, int>();
    private FBLocalUser m_LocalUser;
    private Action<bool> m_AuthenticateCallback;
    /// <summary>
    /// Static, so the SDK is initialized at most once per process even across several instances.
    /// </summary>
    private static bool m_bFBInit;
    private Action<bool> m_postFeedCallback;
    private bool m_postFeedInProgress;
    /// <summary>
    /// Set while an FB.Login call is pending, so CheckLogin can finish a login whose callback never
    /// arrived.
    /// </summary>
    private bool m_loginInProgress;

    IAchievement ISocialPlatform.CreateAchievement()
    {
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

    /// <summary>
    /// Queues a batched request that uses LoadUser for each id and the shared cache. It counts as
    /// ready only when the SDK is both initialized and logged in.
    /// </summary>
    void ISocialPlatform.LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
    {
      new LoadAccountUsersRequest<FBUser>(new LoadAccountUsersRequest<FBUser>.LoadArgs()
      {
        OnLoadComplete = callback,
        LoadUser = new Action<string, Action<FBUser>>(this.LoadUser),
        m_providerID = AuthenProvider.AP_FACEBOOK,
        m_users = this.m_users,
        IsProviderReady = () => FB.IsInitialized && FB.IsLoggedIn,
        m_requestedUserIDs = userIDs
      }).Enqueue();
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

    private void LoadUser(string a_id, Action<FBUser> OnLoaded)
    {
      if (this.m_nonexistentUsers.ContainsKey(a_id))
      {
        OnLoaded(null);
      }
      else
      {
        FB.API(string.Format("{0}?fields=first_name,last_name,id", a_id), HttpMethod.GET, new FacebookDelegate((Action<FBResult>) (a_result =>
        {
          FBUser fbUser = null;
          JObject reply = null;
          // Parsing is guarded because an error reply body may not be valid JSON; a parse failure
          // just leaves reply null.
          try
          {
            reply = JObject.Parse(a_result.Text);
          }
          catch (Exception)
          {
            reply = null;
          }
          if (!string.IsNullOrEmpty(a_result.Error))
          {
            int errorCode = 0;
            string errorMessage = string.Empty;
            if (reply != null)
            {
              JObject error = reply.Value<JObject>("error");
              if (error != null)
              {
                errorCode = error.Value<int>("code");
                errorMessage = error.Value<string>("message") ?? string.Empty;
              }
            }
            // For example, an error body with "code": 100 stores 100 for this id, and every later
            // LoadUser call for it returns null at once.
            this.m_nonexistentUsers[a_id] = errorCode;
          }
          else if (reply != null)
          {
            // Users found by lookup are marked as non-friends.
            fbUser = (FBUser) new JsonSerializer().Deserialize(new JTokenReader(reply), typeof (FBUser));
            fbUser.SetIsFriend(false);
          }
          OnLoaded(fbUser);
        })), null);
      }
    }

    /// <summary>
    /// Lazily creates the local user. When the SDK is logged in but the stored id is not a valid
    /// account id (such as "0" after Clear), it rebuilds the user from SDK state. Both id and name
    /// are set to FB.UserId until LoadName replaces the name. The user is then registered in the
    /// cache.
    /// </summary>
    public ILocalUser localUser
    {
      get
      {
        if (this.m_LocalUser == null)
          this.m_LocalUser = new FBLocalUser();
        if (FB.IsLoggedIn && !AccountUtility.IsValidAccountID(this.m_LocalUser.id))
        {
          if (this.m_LocalUser.Initialized)
            this.m_LocalUser.Clear();
          this.m_LocalUser.SetUserID(FB.UserId);
          this.m_LocalUser.SetUserName(FB.UserId);
          this.m_LocalUser.SetState(UserState.Online);
          this.m_LocalUser.SetAuthenticated(FB.IsLoggedIn);
          this.m_LocalUser.SetAuthToken(FB.AccessToken);
          this.m_LocalUser.SetUnderage(false);
          this.m_LocalUser.Initialize();
          this.m_users[this.m_LocalUser.id] = this.m_LocalUser;
        }
        return this.m_LocalUser;
      }
    }

    /// <summary>
    /// Does nothing if the SDK was never initialized.
    /// </summary>
    public void Logoff()
    {
      if (!FacebookSocial.m_bFBInit)
        return;
      FB.Logout();
      this.m_LocalUser.Clear();
    }

    /// <summary>
    /// Stores the callback, replacing any earlier one. On first use it initializes the SDK and
    /// re-enters itself. A failed init goes to OnFBLogin(null), which reports failure. If the user
    /// is already logged in, it completes at once.
    /// </summary>
    public void Authenticate(ILocalUser user, Action<bool> callback)
    {
      this.m_AuthenticateCallback = callback;
      if (!FacebookSocial.m_bFBInit)
      {
        FB.Init(() =>
        {
          if (FB.IsInitialized)
          {
            FacebookSocial.m_bFBInit = true;
            this.Authenticate(user, callback);
          }
          else
            this.OnFBLogin(null);
        }, new HideUnityDelegate(this.OnHideUnity), null);
      }
      else if (!FB.IsLoggedIn)
      {
        this.m_loginInProgress = true;
        FB.Login("user_friends,public_profile,email", new FacebookDelegate(this.OnFBLogin));
      }
      else
        this.OnFBLogin(null);
    }

    public void Authenticate(ILocalUser user, Action<bool, string> callback)
    {
      this.Authenticate(user, a_success =>
      {
        if (callback == null)
          return;
        callback(a_success, string.Empty);
      });
    }

    /// <summary>
    /// On resume, schedules a delayed login check.
    /// </summary>
    public void OnApplicationPause(bool a_paused)
    {
      if (a_paused)
        return;
      Runnable.Run(this.CheckLogin(), "CheckLoginFB");
    }

    /// <summary>
    /// Waits one real-time second. If a login is still pending, it settles it through
    /// OnFBLogin(null): success if the SDK is now logged in, otherwise failure with "No Result".
    /// </summary>
    private IEnumerator CheckLogin()
    {
      yield return new WaitForSecondsRealtime(1f);
      if (this.m_loginInProgress)
        this.OnFBLogin(null);
    }

    private void OnFBLogin(FBResult result)
    {
      bool success = true;
      if (FB.IsLoggedIn)
      {
        // A different account was set up earlier, so its state is cleared before the new id is
        // applied.
        if (this.m_LocalUser.Initialized && this.m_LocalUser.id != FB.UserId)
          this.m_LocalUser.Clear();
        this.m_LocalUser.SetUserID(FB.UserId);
        this.m_LocalUser.SetState(UserState.Online);
        this.m_LocalUser.SetAuthenticated(true);
        this.m_LocalUser.SetAuthToken(FB.AccessToken);
        this.m_LocalUser.SetUnderage(false);
        this.m_LocalUser.Initialize();
      }
      else
      {
        // Derives an error text from the result. A null result gives "No Result", and a
        // cancellation response is not counted as an error.
        string error = null;
        if (result == null)
          error = "No Result";
        else if (!string.IsNullOrEmpty(result.Error))
        {
          if (!FacebookSocial.CheckForCancelResponse(result.Error))
            error = result.Error;
        }
        else if (!string.IsNullOrEmpty(result.Text))
          error = result.Text;
        else
          error = "Unknown Error";
        if (!string.IsNullOrEmpty(error))
          success = false;
        else
          success = true;
        this.m_LocalUser.Clear();
      }
      // Cleared before the callback so a pending CheckLogin will not report a second time.
      this.m_loginInProgress = false;
      this.m_AuthenticateCallback(success);
    }

    /// <summary>
    /// Only text starting with '{' is parsed. The "cancelled" field is then read with
    /// TryParseJavaBool.
    /// </summary>
    private static bool CheckForCancelResponse(string a_response)
    {
      if (string.IsNullOrEmpty(a_response))
        return false;
      if (a_response.First<char>() != '{')
        return false;
      JObject response = JObject.Parse(a_response);
      if (response == null)
        return false;
      return response.Value<string>("cancelled").TryParseJavaBool();
    }

    /// <summary>
    /// Stops game time while the SDK's UI hides the game and restores it when the game is visible
    /// again.
    /// </summary>
    private void OnHideUnity(bool a_bGameVisible)
    {
      if (a_bGameVisible)
        Time.timeScale = 1f;
      else
        Time.timeScale = 0.0f;
    }

    /// <summary>
    /// Reports false without posting if a post is already pending, there is no local user, or
    /// publish_actions is not granted. The callback is stored only when one is given.
    /// </summary>
    public void PostFeed(string a_toID = "", string a_link = "", string a_linkName = "", string a_linkCaption = "", string a_linkDescription = "", string a_imageURL = "", string a_mediaSource = "", string a_actionName = "", string a_actionLink = "", string a_reference = "", Dictionary<string, string[]> a_properties = null, Action<bool> a_callback = null)
    {
      if (this.m_postFeedInProgress || this.m_LocalUser == null || !this.m_LocalUser.HasPermission(FacebookSocial.PermissionType.publish_actions))
      {
        if (a_callback == null)
          return;
        a_callback(false);
      }
      else
      {
        this.m_postFeedInProgress = true;
        if (a_callback != null)
          this.m_postFeedCallback = a_callback;
        FB.Feed(a_toID, a_link, a_linkName, a_linkCaption, a_linkDescription, a_imageURL, a_mediaSource, a_actionName, a_actionLink, a_reference, a_properties, new FacebookDelegate(this.PostFeed_CB));
      }
    }

    /// <summary>
    /// Clears the pending flag first. The callback gets true when there is no error and is dropped
    /// after one use.
    /// </summary>
    private void PostFeed_CB(FBResult a_result)
    {
      this.m_postFeedInProgress = false;
      if (this.m_postFeedCallback == null)
        return;
      this.m_postFeedCallback(string.IsNullOrEmpty(a_result.Error));
      this.m_postFeedCallback = null;
    }

    /// <summary>
    /// Users maps to the "app_users" filter and NonUsers to "app_non_users". All leaves filters
    /// null, so no filter is sent. The caller's callback runs after InviteFriends_CB.
    /// </summary>
    public void InviteFriends(string a_message, string a_title = "", InviteFilter a_types = InviteFilter.All, string[] a_toIDs = null, Action<bool> OnInvitationsSent = null)
    {
      List<object> filters = null;
      switch (a_types)
      {
        case InviteFilter.Users:
          filters = new List<object>()
          {
            "app_users"
          };
          break;
        case InviteFilter.NonUsers:
          filters = new List<object>()
          {
            "app_non_users"
          };
          break;
      }
      FB.AppRequest(a_message, a_toIDs, filters, null, new int?(), string.Empty, a_title, a_result =>
      {
        this.InviteFriends_CB(a_result);
        if (OnInvitationsSent == null)
          return;
        OnInvitationsSent(string.IsNullOrEmpty(a_result.Error));
      });
    }

    /// <summary>
    /// On success, loads the invited ids from the reply's "to" array through the active social
    /// platform.
    /// </summary>
    private void InviteFriends_CB(FBResult result)
    {
      if (!string.IsNullOrEmpty(result.Error))
        return;
      JObject reply = JObject.Parse(result.Text);
      if (reply == null)
        return;
      JArray recipients = reply.Value<JArray>("to");
      if (recipients.IsNullOrEmpty())
        return;
      IActiveSocial activeSocial = Social.Active as IActiveSocial;
      activeSocial.LoadUsersByAccountID(AuthenProvider.AP_FACEBOOK, recipients.ToObject<string[]>(), null);
    }

    /// <summary>
    /// Hands the friends to AccountUtility with an action that marks each one as a friend.
    /// </summary>
    public void AddFriends(List<FBUser> a_friends)
    {
      AccountUtility.AddFriends<FBUser>(a_friends, this.m_users, a_friend => a_friend.SetIsFriend(true));
    }

    /// <summary>
    /// Maps one Graph permission entry; for example
    /// {"permission":"user_friends","status":"granted"} gives Type user_friends and Status granted.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Permission
    {
      [JsonProperty("permission")]
      public FacebookSocial.PermissionType Type { get; private set; }

      [JsonProperty("status")]
      public FacebookSocial.PermissionStatus Status { get; private set; }
    }

    /// <summary>
    /// unknown is the default value and is what LoadPermissions_CB filters out.
    /// </summary>
    public enum PermissionType
    {
      unknown,
      email,
      user_friends,
      public_profile,
      publish_actions,
      installed,
    }

    public enum PermissionStatus
    {
      unknown,
      denied,
      granted,
    }
  }
}
