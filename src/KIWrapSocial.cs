/*
 * Wraps a Unity social platform so that callers see one ISocialPlatform, with a second,
 * server-side login run after the platform's own sign-in. Authenticate passes the platform's
 * result to WrapAuthenCB. On success that starts ProcessKIAuthenCR, which posts app and device
 * data to the login URL and turns the reply into a LoginResult on the local user through
 * ParseResponse. Leaderboard calls go to the LeaderboardManager singleton, and extended calls go
 * to the platform's ISocialPlatformExt side when it has one. User lookups are queued as request
 * objects that share one SocialUserData, whose two caches key users by GetHashFromID.
 */
using UnityEngine;
using System;
using System.Reflection;
using Platform.Login;
using Platform.Logging;
using Platform.Utility;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using LitJson;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

public class KIWrapSocial : ISocialPlatform, ISocialPlatformExt
{
	public const string SUBSYSTEM = "KIWrapSocial";
	/// <summary>
	/// State shared by reference between this wrapper and every user-load request it creates, so a
	/// user cached by one request is seen by later requests and by localUser.
	/// </summary>
	public class SocialUserData
	{
		public ISocialPlatform m_internalSocial;
		/// <summary>
		/// Null when the wrapped platform does not implement ISocialPlatformExt; the extended calls
		/// below check for that before forwarding.
		/// </summary>
		public ISocialPlatformExt m_internalSocialExt;

		/// <summary>
		/// Both caches key on GetHashFromID rather than on the ID string, and every invalid ID maps
		/// to key 0. The same KIWrapUser can sit in both maps.
		/// </summary>
		public Dictionary<int,KIWrapUser> m_usersByAccountID = new Dictionary<int,KIWrapUser>();
		public Dictionary<int,KIWrapUser> m_usersByHandleID = new Dictionary<int,KIWrapUser>();
	}

	/// <summary>
	/// An account ID equal to this, or a null or empty one, counts as no account.
	/// </summary>
	public const string INVALID_ACCOUNT_ID = "0";
	private KIWrapLocalUser m_LocalUser;
	private AuthenProvider m_providerId;
	private Action<bool> m_AuthenticateCallback;
	private SocialUserData m_socialUserData = new SocialUserData();
	/// <summary>
	/// When set, the login form carries reset=true and sends the stored cid even for an anonymous
	/// provider.
	/// </summary>
	private bool m_resetId;

	public KIWrapSocial(AuthenProvider a_providerId, ISocialPlatform a_social, bool a_resetId)
	{
		if (a_social == null)
		{
			throw new System.ArgumentException("Social not defined");
		}
		m_providerId = a_providerId;
		m_socialUserData.m_internalSocial = a_social;
		m_socialUserData.m_internalSocialExt = m_socialUserData.m_internalSocial as ISocialPlatformExt;
		m_resetId = a_resetId;

		// Creates the leaderboard manager singleton up front; the leaderboard calls below go to it
		// rather than to the wrapped platform.
		Singleton<Platform.Leaderboards.LeaderboardManager>.Instance();
	}

	void UnityEngine.SocialPlatforms.ISocialPlatform.Authenticate(UnityEngine.SocialPlatforms.ILocalUser user, Action<bool> callback)
	{
		Debug.Log("KIWrapSocial Authenticate");

		// Reading localUser creates the wrapper on first use, so this cast finds it. The wrapped
		// path is taken when the caller passes either that wrapper or the platform user it wraps;
		// any other user goes straight to the platform with the caller's own callback.
		KIWrapLocalUser l_wrapLocalUser = localUser as KIWrapLocalUser;
		if (l_wrapLocalUser != null && l_wrapLocalUser.Internal != user && l_wrapLocalUser != user)
		{
			l_wrapLocalUser = null;
		}
		else if (l_wrapLocalUser == null && user is KIWrapLocalUser)
		{
			l_wrapLocalUser = user as KIWrapLocalUser;
		}
		if (l_wrapLocalUser != null)
		{
			Debug.Log("KIWrapSocial Authenticate with wrap callback");
			// Held until the whole flow ends; WrapAuthenCB or ProcessKIAuthenCR calls it with the
			// final result.
			m_AuthenticateCallback = callback;
			l_wrapLocalUser.Status = LoginResult.LR_CONNECTING;
			// The platform authenticates its own user object, not the wrapper.
			m_socialUserData.m_internalSocial.Authenticate(l_wrapLocalUser.Internal, WrapAuthenCB);
		}
		else
		{
			Debug.Log("KIWrapSocial Authenticate with direct callback");
			m_socialUserData.m_internalSocial.Authenticate(user, callback);
		}
	}

	void UnityEngine.SocialPlatforms.ISocialPlatform.LoadFriends(UnityEngine.SocialPlatforms.ILocalUser user, Action<bool> callback)
	{
		m_socialUserData.m_internalSocial.LoadFriends(user, callback);
	}

	void UnityEngine.SocialPlatforms.ISocialPlatform.LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
	{
		// IDs are treated as account IDs and go through the same queued, cached lookup as
		// LoadUsersByAccountID.
		LoadUsersByAccountID(userIDs, callback);
	}

	public static bool IsValidAccountID(string a_id)
	{
		return !string.IsNullOrEmpty(a_id) && a_id != INVALID_ACCOUNT_ID;
	}

	// ISocialPlatform - internal
	public UnityEngine.SocialPlatforms.ISocialPlatform Internal
	{
		get
		{
			return m_socialUserData.m_internalSocial;
		}
	}

	/// <summary>
	/// Set once the local user has been put in the account cache, so localUser adds it only once.
	/// </summary>
	private bool AddedLocalAccountUser
	{
		get;
		set;
	}

	private bool AddedLocalHandleUser
	{
		get;
		set;
	}

	public AuthenProvider ProviderID
	{
		get
		{
			return m_providerId;
		}
	}

	public UnityEngine.SocialPlatforms.ILocalUser localUser 
	{
		get
		{
			// The wrapper is built lazily around the platform's local user and then reused.
			if(m_LocalUser == null)
			{
				m_LocalUser = new KIWrapLocalUser(m_socialUserData.m_internalSocial.localUser);
			}
			// Caching waits for authentication, when the account ID and player handle exist; each
			// map gets the local user on the first read after its key becomes valid.
			if (m_LocalUser.authenticated)
			{
				if (!AddedLocalAccountUser && IsValidAccountID(m_LocalUser.id))
				{
					m_socialUserData.m_usersByAccountID[GetHashFromID(m_LocalUser.id)] = m_LocalUser;
					AddedLocalAccountUser = true;
				}
				if (!AddedLocalHandleUser && m_LocalUser.playerHandle != null)
				{
					m_socialUserData.m_usersByHandleID[GetHashFromID(m_LocalUser.playerHandle.handleID)] = m_LocalUser;
					AddedLocalHandleUser = true;
				}
			}
			return m_LocalUser;
		}
	}

	public void Logoff()
	{
		if(m_socialUserData.m_internalSocial != null)
		{
			// Found by reflection on the runtime type, so a platform with no public Logoff method
			// is left alone; the method is invoked with no arguments.
			MethodInfo logoffMethod = m_socialUserData.m_internalSocial.GetType().GetMethod("Logoff");
			if (logoffMethod != null)
			{
				logoffMethod.Invoke(m_socialUserData.m_internalSocial, null);
			}
		}
	}
	
	public void OnApplicationPause(bool a_paused)
	{
		if (m_socialUserData.m_internalSocialExt != null)
		{
			m_socialUserData.m_internalSocialExt.OnApplicationPause(a_paused);
		}
	}

	public UnityEngine.SocialPlatforms.IAchievement CreateAchievement()
	{
		return m_socialUserData.m_internalSocial.CreateAchievement();
	}
	
	public UnityEngine.SocialPlatforms.ILeaderboard CreateLeaderboard()
	{
	    return Singleton<Platform.Leaderboards.LeaderboardManager>.Instance().CreateLeaderboard();
	}

	public bool GetLoading(UnityEngine.SocialPlatforms.ILeaderboard board)
	{
		return m_socialUserData.m_internalSocial.GetLoading(board);
	}

	public void LoadAchievementDescriptions(Action<UnityEngine.SocialPlatforms.IAchievementDescription[]> callback)
	{
		m_socialUserData.m_internalSocial.LoadAchievementDescriptions(callback);
	}

	public void LoadAchievements(Action<UnityEngine.SocialPlatforms.IAchievement[]> callback)
	{
		m_socialUserData.m_internalSocial.LoadAchievements(callback);
	}

	public void LoadScores(UnityEngine.SocialPlatforms.ILeaderboard board, Action<bool> callback)
	{
		// Only boards of the Leaderboard type go through the LeaderboardManager; any other board
		// goes to the wrapped platform.
		Platform.Leaderboards.Leaderboard leaderboard = board as Platform.Leaderboards.Leaderboard;
		if(leaderboard != null)
		{
			Singleton<Platform.Leaderboards.LeaderboardManager>.Instance().LoadScores(leaderboard, callback);
		}
		else
		{
			m_socialUserData.m_internalSocial.LoadScores(board, callback);
		}
	}

	public void LoadScores(string leaderboardID, Action<UnityEngine.SocialPlatforms.IScore[]> callback)
	{
		Singleton<Platform.Leaderboards.LeaderboardManager>.Instance().LoadScores(leaderboardID, callback);
	}

	public void LoadUsersByAccountID(string[] accountIDs, Action<IUserProfile[]> callback)
	{
		// The request gets the shared caches and ends by passing the users it found to the
		// callback; Enqueue hands it to the request queue.
		LoadUsersByAccountIDRequest request = new LoadUsersByAccountIDRequest(m_socialUserData, accountIDs, callback);
		request.Enqueue();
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

	public void LoadUsersByPlayerHandle(Platform.Login.PlayerHandle[] playerHandles, Action<IUserProfile[]> callback)
	{
		// Player handles reuse the account-ID request, which takes the account IDs from the
		// non-null handles and returns users in handle order.
		LoadUsersByAccountIDRequest request = new LoadUsersByAccountIDRequest(m_socialUserData, playerHandles, callback);
		request.Enqueue();
	}

	public void ReportProgress(string achievementID, double progress, Action<bool> callback)
	{
		m_socialUserData.m_internalSocial.ReportProgress(achievementID, progress, callback);
	}

	public void ReportScore(long score, string board, Action<bool> callback)
	{
		Singleton<Platform.Leaderboards.LeaderboardManager>.Instance().ReportScore(score, board, callback);
	}

	public void ShowAchievementsUI()
	{
		m_socialUserData.m_internalSocial.ShowAchievementsUI();
	}

	public void ShowLeaderboardUI()
	{
		m_socialUserData.m_internalSocial.ShowLeaderboardUI();
	}

	public void PostFeed(
		string a_toID = "",
		string a_link = "",
		string a_linkName = "",
		string a_linkCaption = "",
		string a_linkDescription = "",
		string a_imageURL = "",
		string a_mediaSource = "",
		string a_actionName = "",
		string a_actionLink = "",
		string a_reference = "",
		System.Collections.Generic.Dictionary<string, string[]> a_properties = null,
		System.Action<bool> a_callback = null)
	{
		// Without the extended interface nothing can be posted, so the callback, if given, gets
		// false at once.
		if (m_socialUserData.m_internalSocialExt != null)
		{
			m_socialUserData.m_internalSocialExt.PostFeed(
				a_toID,
				a_link,
				a_linkName,
				a_linkCaption,
				a_linkDescription,
				a_imageURL,
				a_mediaSource,
				a_actionName,
				a_actionLink,
				a_reference,
				a_properties,
				a_callback);
		}
		else if (a_callback != null)
		{
			a_callback.Invoke(false);
		}
	}
	
	public void InviteFriends(string a_message, string a_title = "", InviteFilter a_types = InviteFilter.All, string[] a_toIDs = null, System.Action<bool> OnInvitationsSent = null)
	{
		// Without the extended interface nothing happens and OnInvitationsSent is not called.
		if (m_socialUserData.m_internalSocialExt != null)
		{
			m_socialUserData.m_internalSocialExt.InviteFriends(
				a_message,
				a_title,
				a_types,
				a_toIDs,
				OnInvitationsSent);
		}
	}
	
	// private 
	private void WrapAuthenCB(bool success)
	{
		Debug.Log("KIWrapSocial WrapAuthenCB");
		KIWrapLocalUser l_localUser = this.localUser as KIWrapLocalUser;
		// Platform success with an authenticated user moves on to the server login. Success
		// without authentication counts as a cancel, and failure as a failed login; in both cases
		// the caller gets false at once.
		if (success && l_localUser.Internal.authenticated)
		{
			Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Social Authenticate successful, calling KIAuthen now");
            LoginClient.Instance().InternalCoroutine(ProcessKIAuthenCR());
		}
		else
		{
			if (success)
			{
				Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Social Authenticate canceled");
				l_localUser.Status = LoginResult.LR_CANCELED;
			}
			else
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, "Social Authenticate returned false: success-" + success + " authenticated-" + l_localUser.Internal.authenticated);
				l_localUser.Status = LoginResult.LR_FAIL;
			}
			m_AuthenticateCallback(false);
		}
	}
	
	/// <summary>
	/// Runs as a coroutine started through LoginClient. It throws if AppID or AppVersion is missing
	/// from ClientConfig. A failed client or data version check sets the matching out-of-date
	/// status and skips the login request.
	/// </summary>
	private IEnumerator ProcessKIAuthenCR()
	{
		KIWrapLocalUser l_localUser = this.localUser as KIWrapLocalUser;
		bool success = false;
		if (l_localUser != null)
		{
			ClientConfig l_clientConfig = ClientConfig.Instance();
			string sAppID = l_clientConfig.Get<string>("AppID", null);
			if (string.IsNullOrEmpty(sAppID))
			{
				throw new Exception("AppID not found in ClientConfig.");
			}
			
			string sAppVersion = l_clientConfig.Get<string>("AppVersion", null);
			if (string.IsNullOrEmpty(sAppVersion))
			{
				throw new Exception("AppVersion not found in ClientConfig.");
			}

			// Set by either version-check callback; it also makes the login count as unsuccessful
			// below.
			bool outOfDateError = false;
			yield return Runnable.Run(
				OBMELIO.CheckClientVersionCR(false, false,
					() =>
			        {
				        l_localUser.Status = LoginResult.LR_CLIENT_OUT_OF_DATE;
						outOfDateError = true;
			        },
					() =>
			        {
				        l_localUser.Status = LoginResult.LR_DATA_OUT_OF_DATE;
						outOfDateError = true;
			        }),
				"CheckClientVersionLogin");
			
			if (!outOfDateError)
			{
		        LoginClient l_loginClient = LoginClient.Instance();
		        l_loginClient.UpdatePreviousIDs();
	
				WWWForm formData = new WWWForm();
				formData.AddField("appId", sAppID);
				formData.AddField("version", sAppVersion);
				formData.AddField("platform",l_loginClient.GetPlatform());
				formData.AddField("deviceId",l_loginClient.GetDeviceID());
				formData.AddField("signature", l_loginClient.GetSignature());
				formData.AddField("authenticator", m_providerId.GetDescription());
				
				formData.AddField("locale",Singleton<KILocale>.Instance().IsoCode);
	
				bool? sideloaded = OS.IsSideloaded();
				if (sideloaded.HasValue)
				{
					formData.AddField("sideload", sideloaded.Value.ToJavaBool());
				}
				
				// The offset is folded into the range -12 to 15 hours and sent with two decimals.
				// Example: -13:45 gives -13 + -0.75 = -13.75, which becomes 10.25 and is sent as
				// "10.25"; +5:30 is sent as "5.50".
				TimeSpan l_currentOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
		        float fOffsetHours = l_currentOffset.Hours + (l_currentOffset.Minutes/60.0f);
		        if (fOffsetHours < -12)
		        {
		            fOffsetHours += 24;
		        }
		        else if (fOffsetHours > 15)
		        {
		            fOffsetHours -= 24;
		        }
		
				formData.AddField ("utcOffset", fOffsetHours.ToString("0.00"));
				formData.AddField ("screenHeight", Screen.height);
				formData.AddField ("screenWidth", Screen.width);
				formData.AddField ("deviceDPI", (int)Screen.dpi);
				
		        // The stored cid goes out for any non-anonymous provider, and for an anonymous one
		        // only when a reset is asked for, and never when it is empty.
		        if ((AuthenProvider.Anonymous != m_providerId) || m_resetId)
		        {
		            if (!string.IsNullOrEmpty(l_loginClient.GetCID()))
		            {
		                formData.AddField("cid", l_loginClient.GetCID());
		            }
		        }
		
		        if (m_resetId)
		        {
		            formData.AddField("reset", "true");
		        }
		
				// The local user adds its own fields after all the shared ones.
				l_localUser.PopulateFormData(formData);
				
				string sURL = l_clientConfig.Get<string>("LoginURL", null) + "login";
				if (string.IsNullOrEmpty(sURL))
				{
					throw new Exception("LoginURL not found in ClientConfig.");
				}

				OBMELIO.Request kiRequest = OBMELIO.RequestLogin(sURL, formData);
				
				// Polls once per frame until the request finishes.
				while (!kiRequest.isDone)
				{
					yield return null;
				}
				
				if (kiRequest.Status == OBMELIO.Status.Success)
				{
					ParseResponse(l_localUser, kiRequest.json);
				}
				else
				{
					Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Login Request Error: " + kiRequest.Status.ToString());
					l_localUser.Status = LoginResult.LR_INTERNAL_ERROR;
				}
			}
			 
			// Only fail, banned, disabled and an out-of-date version count as unsuccessful and log
			// off the platform. Other non-OK results, such as quarantined or an invalid cid, keep
			// the platform session but still leave the user unauthenticated, because
			// SetAuthenticated and the callback both require LR_OK.
			success = l_localUser.Status != LoginResult.LR_FAIL && l_localUser.Status != LoginResult.LR_BANNED && l_localUser.Status != LoginResult.LR_DISABLED && !outOfDateError;
			if (!success)
			{
				Logoff();
			}
			else if (l_localUser.FirstLogin)
			{
				l_localUser.LogFirstLogin();
			}
			l_localUser.SetAuthenticated(l_localUser.Status == LoginResult.LR_OK);
		}
		else
		{
			Debug.Log("KIWrapSocial localUser is of type " + this.localUser.GetType().Name);
		}

		if(m_AuthenticateCallback != null)
		{
			m_AuthenticateCallback(l_localUser.Status == Platform.Login.LoginResult.LR_OK);
			// Cleared so that a later Authenticate starts with no stale callback.
			m_AuthenticateCallback = null;
		}
	}

	/// <summary>
	/// Maps the server reply onto the user's Status; a null reply is an internal error.
	/// </summary>
	private void ParseResponse(KIWrapLocalUser user, JObject response)
	{
		if(response != null)
		{
            // The support ID is stored before the status is checked, so it is kept even from an
            // error reply.
            string supportId = response.Value<string>("supportId");
            PlayerPrefs.SetString("SupportID", supportId);

			// Status 0 means the reply carries a result word; any other code is an error code
			// mapped further down.
			int statusCode = response.Value<int>("status");
			if(statusCode == 0)
			{
				string result = response.Value<string>("result");
                if (result != null)
                {
                    // Lower-cased so the comparisons below ignore case, e.g. "Active" matches
                    // "active".
                    result = result.ToLower();
                }
				Debug.Log("KIWrapSocial LoginResponse - " + result);
				
				if (result == "active")
				{
					user.Status = LoginResult.LR_OK;

                    string kntProfileId = response.Value<string>("profileId");
                    PlayerPrefs.SetString("PID", kntProfileId);

                    string cid = response.Value<string>("cid");
                    PlayerPrefs.SetString("CID", cid);

                    string firstLogin = response.Value<string>("firstLogin");
                    user.FirstLogin = firstLogin.TryParseJavaBool();

					// The handle built from the reply replaces any earlier handle instead of being
					// copied into it.
					user.ReplacePlayerHandle(LocalPlayerHandle.CreateFromJSON(response, user.id));
                    
                    Platform.Logging.Logger.LogStatus(SUBSYSTEM, string.Format("ParseResponse() - cid: {0}, supportId: {1}", cid, supportId));

					// Login and monetization data are saved under the cid just received, whenever
					// the reply yields them.
					LoginData loginData = LoginData.FromResponse(response);
					if (loginData != null)
					{
						loginData.SaveToStorage(cid);
					}

					MonetizationData monetizationData = MonetizationData.FromResponse(response);
					if (monetizationData != null)
					{
						monetizationData.SaveToStorage(cid);
					}
				}
				else if(result == "banned")
				{
					user.Status = LoginResult.LR_BANNED;
				}
				else if(result == "disabled")
				{
					user.Status = LoginResult.LR_DISABLED;
				}
				else if(result == "quarantined")
				{
					user.Status = LoginResult.LR_QUARANTINED;
				}
				else
				{
					// Any unrecognised result word is a failure.
					user.Status = LoginResult.LR_FAIL;
				}

				// Runs for every status-0 reply, whatever the result word.
				Platform.Login.PlayerHandle.GetAvatarImages(false, null);
			}
			else
			{
				string statusMessage = response.Value<string>("statusMessage");
				Debug.Log("KIWrapSocial.ParseResponse() - Error returned: (" + statusCode + ") " + statusMessage);
				// Only 201, 203, 204 and 205 have their own status; any other non-zero code, e.g.
				// 500, ends as LR_INTERNAL_ERROR.
				if (statusCode == 201)
				{
					user.Status = LoginResult.LR_INVALID_CID;
				}
				else if (statusCode == 203 || statusCode == 205)
				{
					user.Status = LoginResult.LR_BANNED;
				}
				else if (statusCode == 204)
				{
					user.Status = LoginResult.LR_DISABLED;
				}
				else
				{
					user.Status = LoginResult.LR_INTERNAL_ERROR;
				}
			}
		}
		else
		{
			Debug.Log("KIWrapSocial.ParseResponse() - Unable to parse response. ");
			user.Status = LoginResult.LR_INTERNAL_ERROR;
		}
	}
	
	/// <summary>
	/// Walks both caches, so a user held in both maps is visited once per map.
	/// </summary>
	public void ClearImages()
	{
		foreach (var kv in m_socialUserData.m_usersByAccountID)
		{
			kv.Value.ClearImage();
			if (kv.Value.playerHandle != null)
			{
				kv.Value.playerHandle.ClearImage();
			}
		}
		foreach (var kv in m_socialUserData.m_usersByHandleID)
		{
			kv.Value.ClearImage();
			if (kv.Value.playerHandle != null)
			{
				kv.Value.playerHandle.ClearImage();
			}
		}
	}
	
	/// <summary>
	/// A user counts as a friend when the profile or its player handle says so, or when it is the
	/// local user, matched by reference or by equal ID. The local user is read from the global
	/// Social.localUser, not from this instance.
	/// </summary>
	public bool IsFriend(KIWrapUser a_user)
	{
		if (a_user == null)
		{
			return false;
		}
		if (a_user.isFriend)
		{
			return true;
		}
		if (a_user.playerHandle != null && a_user.playerHandle.isFriend)
		{
			return true;
		}
		KIWrapLocalUser l_user = Social.localUser as KIWrapLocalUser;
		if (a_user == l_user)
		{
			return true;
		}
		if (a_user.id == l_user.id)
		{
			return true;
		}
		return false;
	}

	public void AddFriends(List<KIWrapUser> a_friends)
	{
		// Entries whose account is already cached are replaced in the list by the cached object,
		// so callers share one KIWrapUser per account, and new entries are added to the cache.
		// Since every invalid ID hashes to 0, two entries with invalid IDs both end as whichever
		// was cached first.
		if(a_friends.IsNullOrEmpty() == false)
		{
			for (int i = 0; i < a_friends.Count; i++)
			{
				int hash = GetHashFromID(a_friends[i].id);
				KIWrapUser user;
				if (m_socialUserData.m_usersByAccountID.TryGetValue(hash, out user))
				{
					a_friends[i] = user;
				}
				else
				{
					m_socialUserData.m_usersByAccountID[hash] = a_friends[i];
				}
			}
		}
	}

	/// <summary>
	/// Returns 0 for a null, empty or "0" ID; otherwise the DJB hash of the string, cast to int.
	/// </summary>
	public static int GetHashFromID(string a_id)
	{
		if (!IsValidAccountID(a_id))
		{
			return 0;
		}
		return (int)HashAlgorithms.DJBHash(a_id);
	}
}
