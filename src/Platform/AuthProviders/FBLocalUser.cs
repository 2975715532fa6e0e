/*
 * Represents the signed-in Facebook user and fills in its profile, permissions, friends and
 * pending app requests through Facebook Graph API calls. A LocalUserFramework instance, built with
 * this object, handles the generic work: initialization state, credential serialization, form data
 * and friend loading. This class supplies the Facebook-specific requests and callbacks.
 * InitializeInternal is a coroutine that waits for the SDK to be initialized and logged in. It
 * then requests the first name and the permissions, and waits until the permissions callback has
 * built the permission map. Only after that does it load friends and app requests, because friend
 * loading is gated on the user_friends permission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Analytics;
using Platform.Login;
using Platform.Logging;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.AuthProviders
{
  public class FBLocalUser : FBUser, ILocalUser, IUserProfile, ILocalUserExt
  {
    private const string SUBSYSTEM = "FACEBOOK";
    /// <summary>
    /// Access token set by FacebookSocial from FB.AccessToken. It is exposed under the "accountId"
    /// key by Credentials and reset to an empty string by Clear.
    /// </summary>
    private string m_authToken;
    /// <summary>
    /// Null until LoadPermissions_CB runs, and HasPermission answers false while it is null. It
    /// only ever holds entries whose type and status are both known.
    /// </summary>
    private Dictionary<FacebookSocial.PermissionType, FacebookSocial.PermissionStatus> m_permissionMap;
    private bool m_underage;
    /// <summary>
    /// Replaced as a whole, not merged, on each successful friend load.
    /// </summary>
    private List<FBUser> m_friends;
    private bool m_authenticated;
    /// <summary>
    /// Shared framework object that receives this user in its constructor; Initialized, credentials
    /// and friend loading all pass through it.
    /// </summary>
    private LocalUserFramework m_framework;

    public bool Initialized
    {
      get
      {
        return this.m_framework.Initialized;
      }
    }

    public bool authenticated
    {
      get
      {
        return this.m_authenticated;
      }
    }

    public IUserProfile[] friends
    {
      get
      {
        return this.m_friends.ToArray();
      }
    }

    /// <summary>
    /// The local user always reports itself as a friend, overriding the stored flag in FBUser.
    /// </summary>
    public override bool isFriend
    {
      get
      {
        return true;
      }
    }

    public bool underage
    {
      get
      {
        return this.m_underage;
      }
    }

    public string authToken
    {
      get
      {
        return this.m_authToken;
      }
    }

    /// <summary>
    /// An iterator, so the token is read when the sequence is enumerated, not when the property is
    /// read.
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> Credentials
    {
      get
      {
        yield return new KeyValuePair<string, string>("accountId", this.authToken);
      }
    }

    public FBLocalUser()
    {
      this.m_friends = new List<FBUser>();
      this.m_framework = new LocalUserFramework(this);
    }

    public void Initialize()
    {
      this.m_framework.Initialize();
    }

    /// <summary>
    /// Dropping the permission map makes every HasPermission call false until permissions are
    /// loaded again.
    /// </summary>
    public override void Clear()
    {
      base.Clear();
      this.m_permissionMap = null;
      this.m_framework.Clear();
      this.SetAuthenticated(false);
      this.SetAuthToken(string.Empty);
      this.SetUnderage(false);
    }

    /// <summary>
    /// Unflags each friend object before emptying the list. These same objects were handed to
    /// FacebookSocial.AddFriends when they were loaded.
    /// </summary>
    public void ClearFriends()
    {
      using (List<FBUser>.Enumerator enumerator = this.m_friends.GetEnumerator())
      {
        while (enumerator.MoveNext())
          enumerator.Current.SetIsFriend(false);
      }
      this.m_friends.Clear();
    }

    /// <summary>
    /// Coroutine run after login. The order matters: the permission map must exist before friends
    /// are loaded.
    /// </summary>
    public IEnumerator InitializeInternal()
    {
      this.ClearImage();
      yield return While.True(() => !FB.IsInitialized || !FB.IsLoggedIn);
      this.LoadName();
      // Reset before the request so the wait below blocks until this request's callback runs.
      // LoadPermissions_CB assigns a map even on error, so a failed request still ends the wait.
      this.m_permissionMap = null;
      this.LoadPermissions();
      yield return While.True(() => this.m_permissionMap == null);
      this.LoadFriends(null);
      this.LoadAppRequests();
    }

    public JObject CredentialsToJSON()
    {
      return this.m_framework.CredentialsToJSON();
    }

    public void PopulateFormData(WWWForm a_formData)
    {
      this.m_framework.PopulateFormData(a_formData);
    }

    /// <summary>
    /// Requests email, age range and gender for the current user and hands the reply to
    /// FirstLoginCB.
    /// </summary>
    public void LogFirstLogin()
    {
      FB.API(string.Format("me/?fields=email,age_range,gender", new object[0]), HttpMethod.GET, new FacebookDelegate(this.FirstLoginCB), null);
    }

    /// <summary>
    /// Returns silently on an error reply. Otherwise it logs the fields and sends one analytics
    /// event whose four values are, in order, email, minimum age, maximum age and gender. Ages stay
    /// 0 when the reply has no age_range object.
    /// </summary>
    protected void FirstLoginCB(FBResult a_result)
    {
      if (!string.IsNullOrEmpty(a_result.Error))
        return;
      string email = string.Empty;
      int maxAge = 0;
      int minAge = 0;
      string gender = string.Empty;
      JObject reply = JObject.Parse(a_result.Text);
      if (reply != null)
      {
        email = reply.Value<string>("email");
        JObject ageRange = reply.Value<JObject>("age_range");
        if (ageRange != null)
        {
          minAge = ageRange.Value<int>("min");
          maxAge = ageRange.Value<int>("max");
        }
        gender = reply.Value<string>("gender");
      }
      Platform.Logging.Logger.LogStatus("FACEBOOK", "LinkedAuthenticator: " + email + " , " + minAge + " , " + maxAge + " , " + gender);
      Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("LINKEDAUTHENTICATOR", new object[4]
      {
        email,
        minAge,
        maxAge,
        gender
      });
    }

    /// <summary>
    /// Authentication is performed by whichever platform Social.Active holds, with this user passed
    /// in.
    /// </summary>
    public void Authenticate(Action<bool> callback)
    {
      Social.Active.Authenticate(this, callback);
    }

    /// <summary>
    /// Adapts a two-argument callback: the message is always an empty string, and a null callback
    /// is skipped.
    /// </summary>
    public void Authenticate(Action<bool, string> callback)
    {
      this.Authenticate(a_success =>
      {
        if (callback == null)
          return;
        callback(a_success, string.Empty);
      });
    }

    public void LoadFriends(Action<bool> a_callback)
    {
      this.m_framework.LoadFriends(a_callback);
    }

    /// <summary>
    /// Sends no request and reports false unless the framework is initialized and user_friends is
    /// granted. On success the list is replaced and registered with FacebookSocial's user cache.
    /// The callback then gets true, even if the list is empty.
    /// </summary>
    public void LoadFriendsFromAccount(Action<bool> OnLoaded)
    {
      if (!this.HasRequiredPermission(FacebookSocial.PermissionType.user_friends))
      {
        if (OnLoaded != null)
          OnLoaded(false);
      }
      else
        FB.API("me/friends/?fields=first_name,last_name,id", HttpMethod.GET, new FacebookDelegate((Action<FBResult>) (a_result =>
        {
          bool success = true;
          if (!string.IsNullOrEmpty(a_result.Error))
          {
            success = false;
          }
          else
          {
            this.m_friends = FBLocalUser.ParseResultJson<FBUser>(a_result);
            IActiveSocial activeSocial = Social.Active as IActiveSocial;
            (activeSocial.GetInternalPlatform(AuthenProvider.AP_FACEBOOK) as FacebookSocial).AddFriends(this.m_friends);
          }
          if (OnLoaded != null)
            OnLoaded(success);
        })), null);
    }

    public void SetAuthenticated(bool a_value)
    {
      this.m_authenticated = a_value;
    }

    public void SetUnderage(bool a_value)
    {
      this.m_underage = a_value;
    }

    /// <summary>
    /// A missing key makes TryGetValue yield PermissionStatus.unknown, not the preset denied.
    /// Either way, only an explicit granted entry returns true.
    /// </summary>
    public bool HasPermission(FacebookSocial.PermissionType a_permissionType)
    {
      if (this.m_permissionMap == null)
        return false;
      FacebookSocial.PermissionStatus permissionStatus = FacebookSocial.PermissionStatus.denied;
      this.m_permissionMap.TryGetValue(a_permissionType, out permissionStatus);
      return permissionStatus == FacebookSocial.PermissionStatus.granted;
    }

    public void SetAuthToken(string a_authToken)
    {
      this.m_authToken = a_authToken;
    }

    private void LoadName()
    {
      FB.API("me/?fields=first_name", HttpMethod.GET, new FacebookDelegate(this.LoadName_CB), null);
    }

    private void LoadPermissions()
    {
      FB.API("me/permissions/", HttpMethod.GET, new FacebookDelegate(this.LoadPermissions_CB), null);
    }

    /// <summary>
    /// Adds the framework's Initialized check in front of the permission lookup.
    /// </summary>
    private bool HasRequiredPermission(FacebookSocial.PermissionType a_permissionType)
    {
      if (!this.Initialized)
        return false;
      return this.HasPermission(a_permissionType);
    }

    private void LoadAppRequests()
    {
      FB.API("me/apprequests", HttpMethod.GET, new FacebookDelegate(this.LoadAppRequests_CB), null);
    }

    /// <summary>
    /// Stores the first name as userName. An error or empty reply leaves the current name in place.
    /// </summary>
    private void LoadName_CB(FBResult a_result)
    {
      if (!string.IsNullOrEmpty(a_result.Error))
        return;
      JObject reply = JObject.Parse(a_result.Text);
      if (reply == null)
        return;
      this.SetUserName(reply.Value<string>("first_name"));
    }

    /// <summary>
    /// The map is created before the error check so the waiting coroutine always ends. On error it
    /// stays empty, so every permission reads as not granted.
    /// </summary>
    private void LoadPermissions_CB(FBResult a_result)
    {
      this.m_permissionMap = new Dictionary<FacebookSocial.PermissionType, FacebookSocial.PermissionStatus>();
      if (!string.IsNullOrEmpty(a_result.Error))
        return;
      List<FacebookSocial.Permission> permissionList = FBLocalUser.ParseResultJson<FacebookSocial.Permission>(a_result);
      if (permissionList == null)
        return;
      using (List<FacebookSocial.Permission>.Enumerator enumerator = permissionList.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          FacebookSocial.Permission permission = enumerator.Current;
          // A later entry for the same type overwrites an earlier one. Items that failed to
          // deserialize were already dropped by ParseResultJson.
          if (permission != null && permission.Type != FacebookSocial.PermissionType.unknown && permission.Status != FacebookSocial.PermissionStatus.unknown)
            this.m_permissionMap[permission.Type] = permission.Status;
        }
      }
    }

    /// <summary>
    /// Reads the user's pending app requests and issues a Graph DELETE for each request that has an
    /// id, so handled requests are removed from the account.
    /// </summary>
    private void LoadAppRequests_CB(FBResult a_result)
    {
      if (!string.IsNullOrEmpty(a_result.Error))
        return;
      JObject reply = JObject.Parse(a_result.Text);
      if (reply == null)
        return;
      JArray requests = reply.Value<JArray>("data");
      if (requests.IsNullOrEmpty())
        return;
      List<string> senderIDs = new List<string>();
      foreach (JToken request in requests)
      {
        string requestID = request.Value<string>("id");
        string fromName = null;
        string fromID = null;
        JObject sender = request.Value<JObject>("from");
        if (sender != null)
        {
          fromName = sender.Value<string>("name");
          fromID = sender.Value<string>("id");
          if (!string.IsNullOrEmpty(fromID))
            senderIDs.Add(fromID);
        }
        if (!string.IsNullOrEmpty(requestID))
          FB.API(requestID, HttpMethod.DELETE, new FacebookDelegate((Action<FBResult>) (a_deleteResult =>
          {
            if (!string.IsNullOrEmpty(a_deleteResult.Error))
              return;
          })), null);
      }
    }

    /// <summary>
    /// Returns an empty list when the result is null, has an error, or lacks a "data" array. Each
    /// array element is deserialized on its own, so one bad item is logged and skipped without
    /// losing the rest.
    /// </summary>
    private static List<T> ParseResultJson<T>(FBResult a_result) where T : class, new()
    {
      List<T> results = new List<T>();
      if (a_result != null && string.IsNullOrEmpty(a_result.Error))
      {
        JObject reply = JObject.Parse(a_result.Text);
        if (reply != null)
        {
          JArray data = reply["data"] as JArray;
          if (data != null)
          {
            foreach (JObject item in data.Values<JObject>())
            {
              try
              {
                results.Add((T) new JsonSerializer().Deserialize(new JTokenReader(item), typeof (T)));
              }
              catch (Exception ex)
              {
                Platform.Logging.Logger.LogError("FACEBOOK", "Permission parsing exception: " + ex.ToString());
              }
            }
          }
        }
      }
      return results;
    }
  }
}
