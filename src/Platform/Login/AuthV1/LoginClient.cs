using Facebook;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Logger = Platform.Logging.Logger;

namespace Platform.Login.AuthV1
{
	/// <summary>
	/// Singleton that owns the active social platform, the anonymous fallback platform and the
	/// periodic ack loop. Every login path ends in AuthenticateLogin, whose callback reports
	/// through OnLogin.
	/// </summary>
	public class LoginClient : MonoSingleton<LoginClient>, ILoginClient
	{
		private float m_fAckLoginInterval = 60;		// In seconds

		// Server URLs
		private string m_sLoginServer;

		// Last recorded error. (May not be an error, be sure to check how the error was raised before displaying to user)
		private string m_sLastError;

		// Are we currently loading our friends?
		private bool m_loadingFriends;
		
		// Fall back provider.
		private ISocialPlatform m_socialFallback;

		// Previous provider.
		private AuthenProvider m_previousAuthenProvider;

		static LoginClient()
        {
            // Runs once before first use of the type, so the factory is set to this auth version
            // before Open asks it for creators.
            AuthenProviderFactory.AuthVersion = "AuthV1";
        }

		/// <summary>
		/// Raised once per login attempt, including network failures that never reach a provider.
		/// </summary>
		public event System.Action<LoginDetails> OnLogin;

		// **********************
		// BEGIN ILoginClient DEPRECATED methods
		// **********************
		[Obsolete("Jan. 26, 2017: Use Runnable.Run instead.")]
		public Coroutine InternalCoroutine(IEnumerator routine)
		{
			return this.StartCoroutine(routine);
		}
		
		[Obsolete("Jan. 26, 2017: Use RegisterPushToken(string) or UnregisterPushToken() instead.")]
		public void RegisterPushToken(string a_token, bool a_unregister)
		{
			if (a_unregister)
			{
				UnregisterPushToken();
			}
			else
			{
				RegisterPushToken(a_token);
			}
		}
		// **********************
		// END ILoginClient DEPRECATED methods
		// **********************

		public float AckInterval
		{
			get { return m_fAckLoginInterval; }
			set { m_fAckLoginInterval = value; }
		}		

		private string PreviousCID
		{
			get;
			set;
		}

		private string PreviousPID
		{
			get;
			set;
		}

		private string PreviousSupportID
		{
			get;
			set;
		}

		protected override bool DestroyGameObjectOnQuit
        {
            get { return true; }
        }

		/// <summary>
		/// Gets the instance of the LoginClient object. It will create one if it doesn't exist.
		/// </summary>
		/// <returns>The instance.</returns>
		public static LoginClient Instance()
		{
			return MonoSingleton<LoginClient>.Instance;
		}

		/// <summary>
		/// Initialize the LoginClient object.
		/// </summary>
		public void Open(bool a_autoLogin = true)
		{
			// Read here, not in the field initializer, so config is consulted only when Open is
			// called; the ack, friend and push routines build their URLs from this prefix.
			m_sLoginServer = ClientConfig.Instance().Get<string>("LoginURL");

            ISocialCreator socialCreator = Singleton<AuthenProviderFactory>.Instance().GetCreator(AuthenProvider.AP_ANON);
			// The fallback starts as a fresh anonymous platform, so a failed first sign-in can
			// drop back to anonymous play.
			m_socialFallback = socialCreator.Create();
			m_previousAuthenProvider = AuthenProvider.AP_ANON;

			// If the user had logged in with the last call, then Commence a login with the last social site used to use.
			string authenProvider = PlayerPrefs.GetString("Social", m_previousAuthenProvider.ToString());
			// The stored name is parsed against the current value as default, so an unknown or
			// removed provider name leaves AP_ANON in place.
			Enum_Extension.TryParse(m_previousAuthenProvider, authenProvider, out m_previousAuthenProvider);

			// Set the social site to use, and optionally kickstart an automatic login.
			socialCreator = Singleton<AuthenProviderFactory>.Instance().GetCreator(m_previousAuthenProvider);
			Social.Active = socialCreator.Create();
			if (a_autoLogin)
			{
				 // The reachability result arrives asynchronously, so Open returns before any
				 // sign-in starts.
				 Reachability.Check((ReachabilityStatus a_status) =>
                {
                    if (a_status == ReachabilityStatus.WiFi_Full || a_status == ReachabilityStatus.Mobile_Full)
                    {
                        // Reachability alone is not enough; a real ping must succeed before
                        // authenticating.
                        StartCoroutine(CheckPing(socialCreator.ProviderID, () => AuthenticateLogin()));
                    }
                    else if (OnLogin != null)
                    {
                        OnLogin(CreateLoginDetails(socialCreator.ProviderID, LoginResult.LR_NETWORK_UNAVAILABLE, LoginIDs.CID, LoginIDs.PID));
                    }
                });
			}
			// Runs regardless of a_autoLogin; the ack loop skips sends until a CID exists.
			AckLogin();
		}

		/// <summary>
		/// Verify the device has internet connection
		/// </summary>
		/// <returns></returns>
		private IEnumerator CheckPing(AuthenProvider a_eAuthenProvider, System.Action a_nextStep)
		{
			// Polled once per frame until done; a failed ping reports LR_NETWORK_UNAVAILABLE
			// instead of running the next step.
			PingService ping = new PingService();
			ping.Ping();
			while (!ping.IsDone)
			{
				yield return null;
			}
			if (ping.IsSuccessful)
			{
				a_nextStep();
			}
			else
			{
				// Error Callback
				if (OnLogin != null)
				{
					// The status log and callback happen only when someone listens on OnLogin.
					Logger.LogStatus("LoginClient", "CheckPing failed");
					OnLogin(CreateLoginDetails(a_eAuthenProvider, LoginResult.LR_NETWORK_UNAVAILABLE, LoginIDs.CID, LoginIDs.PID));
				}
			}
		}

        public bool CanLogin(AuthenProvider a_providerID)
        {
            // Unsubscribed is always refused, even if the factory considers it valid.
            return a_providerID != AuthenProvider.AP_UNSUBSCRIBED && Singleton<AuthenProviderFactory>.Instance().IsValid(a_providerID);
        }

        /// <summary>
        /// Login with the specified and set provider that will be used to login.
        /// </summary>
        /// <param name="a_eAuthenProvider">Authentication provider ID.</param>
        /// <param name="a_bForceLogin">If set to <c>true</c> a_b force login.</param>
        /// <param name="a_bResetId">Whether to reset local ID when switching providers.</param>
        public void Login(AuthenProvider a_eAuthenProvider, bool a_bForceLogin = false, bool a_bResetId = false)
		{
			// Same gating as in Open: reachability first, then a ping, then StartLogin.
			Reachability.Check((ReachabilityStatus a_status) =>
            {
                if (a_status == ReachabilityStatus.WiFi_Full || a_status == ReachabilityStatus.Mobile_Full)
                {
                    StartCoroutine(CheckPing(a_eAuthenProvider, () => StartLogin(a_eAuthenProvider, a_bForceLogin, a_bResetId) ));
                }
                else if (OnLogin != null)
                {
                    OnLogin(CreateLoginDetails(a_eAuthenProvider, LoginResult.LR_NETWORK_UNAVAILABLE, LoginIDs.CID, LoginIDs.PID));
                }
            });
		}
		
		private void StartLogin(AuthenProvider a_eAuthenProvider, bool a_bForceLogin, bool a_bResetId)
		{
			// If the user isn't already signed in.
			if (a_bForceLogin || GetAuthenProvider() != a_eAuthenProvider)
			{
				// Remember the current platform as fallback before switching, so a failed sign-in
				// can restore it in AuthenticateCB.
				m_socialFallback = Social.Active;
				m_previousAuthenProvider = GetAuthenProvider();
				// Switching to or from anonymous or unsubscribed needs no bridge step; switching
				// between two real providers goes through anonymous first.
				if (a_eAuthenProvider == AuthenProvider.AP_ANON || 
					a_eAuthenProvider == AuthenProvider.AP_UNSUBSCRIBED ||
					GetAuthenProvider() == AuthenProvider.AP_ANON ||
					GetAuthenProvider() == AuthenProvider.AP_UNSUBSCRIBED)
				{
					ContinueLogin(a_eAuthenProvider, a_bForceLogin, a_bResetId);
				}
				else
				{
					// Make a successful login before logging out
					ISocialCreator socialCreator = Singleton<AuthenProviderFactory>.Instance().GetCreator(AuthenProvider.AP_ANON);
					// An anonymous sign-in must succeed before leaving the current provider, so
					// the player never ends up with no session.
					Social.Active = socialCreator.Create();
					if (Social.Active != null)
					{
						Social.Active.localUser.Authenticate
						(
							(bool a_success) =>
							{
								if (!a_success)
								{
									m_previousAuthenProvider = GetAuthenProvider();
									// Anonymous failed: restore the previous platform and
									// re-authenticate it, with a new anonymous fallback.
									Social.Active = m_socialFallback;
									socialCreator = Singleton<AuthenProviderFactory>.Instance().GetCreator(AuthenProvider.AP_ANON);
									m_socialFallback = socialCreator.Create();
									AuthenticateLogin();
								}
								else
								{
									ContinueLogin(a_eAuthenProvider, a_bForceLogin, a_bResetId);
								}
							}
						);
					}
				}
			}
			else
			{
				// Already on this provider without force: only re-authenticate if the session
				// dropped.
				AuthenticateLogin();
			}
		}
		
		protected void ContinueLogin(AuthenProvider a_eAuthenProvider, bool a_bForceLogin, bool a_bResetId)
		{
			// Set the social site to use, and optionally kickstart an automatic login.
			ISocialCreator socialCreator = Singleton<AuthenProviderFactory>.Instance().GetCreator(a_eAuthenProvider);
			Social.Active = socialCreator.Create();
			KIWrapSocial kiSocial = Social.Active as KIWrapSocial;
			// ResetCID is set only for anonymous sign-in and only on the KIWrapSocial wrapper.
			if (a_eAuthenProvider == AuthenProvider.AP_ANON && kiSocial != null)
			{
				// Reset CID when user doesn't reference this device before
				kiSocial.ResetCID = a_bResetId;
			}

			// Logoff
			if (a_bForceLogin && kiSocial != null)
			{
				// With a forced login the stored session is dropped first, so Authenticate starts
				// from a clean state.
				kiSocial.Logoff();
			}
			AuthenticateLogin();
		}

		/// <summary>
		/// Determines whether this instance is logged in.
		/// </summary>
		/// <returns><c>true</c> if this instance is logged in; otherwise, <c>false</c>.</returns>
		public bool IsLoggedIn()
		{
			// Anonymous and unsubscribed sessions do not count as logged in, even when
			// authenticated.
			return GetAuthenProvider() != AuthenProvider.AP_ANON && GetAuthenProvider() != AuthenProvider.AP_UNSUBSCRIBED && Social.localUser.authenticated;
		}

		/// <summary>
		/// Determines whether this instance is logged into a specific provider.
		/// </summary>
		/// <returns><c>true</c> if this instance is logged in; otherwise, <c>false</c>.</returns>
		public bool IsLoggedIn(AuthenProvider a_providerID)
		{
			return GetAuthenProvider() == a_providerID && Social.localUser.authenticated;
		}

		/// <summary>
		/// Logoff this instance. The components will automatically login anonymously if the current provider is not an
		/// anonymous provider
		/// </summary>
		public void Logoff(bool a_useUnsubscribed = false, bool a_resetId = false, bool a_usePreviousIDs = false)
		{
			KIWrapSocial kiSocial = Social.Active as KIWrapSocial;
			if (kiSocial != null)
			{
				kiSocial.Logoff();
			}

			if (a_usePreviousIDs)
			{
				// Restores the IDs saved by UpdatePreviousIDs; if it was never called they are
				// null.
				UsePreviousIDs();
			}

			// Reset to Unsubscribed subscribers version
			if (a_useUnsubscribed)
			{
				Login(AuthenProvider.AP_UNSUBSCRIBED, false, false);
			}
			else
			{
				// a_resetId both forces the anonymous login and resets the CID on it.
				Login(AuthenProvider.AP_ANON, a_resetId, a_resetId);
			}
		}

		/// <summary>
		/// Gets an identifier for the Authentication Provider.
		/// </summary>
		/// <returns></returns>
		public AuthenProvider GetAuthenProvider()
		{
			KIWrapSocial kiSocial = Social.Active as KIWrapSocial;
			if (kiSocial != null)
			{
				return kiSocial.ProviderID;
			}

			// Any platform that is not a KIWrapSocial reports AP_UNSUPPORTED, including a null
			// Social.Active.
			return AuthenProvider.AP_UNSUPPORTED;
		}

		/// <summary>
		/// Gets an identifier for the Previous Authentication Provider.
		/// </summary>
		/// <returns></returns>
		public AuthenProvider GetPreviousAuthenProvider()
		{
			return m_previousAuthenProvider;
		}

		/// <summary>
		/// Gets the Login state of this instance
		/// </summary>
		/// <returns>The login state.</returns>
		public LoginResult GetLoginState()
		{
			KIWrapLocalUser kiLocalUser = Social.localUser as KIWrapLocalUser;
			if (kiLocalUser != null)
			{
				return kiLocalUser.Status;
			}

			return LoginResult.LR_UNKNOWN_ERROR;
		}

		/// <summary>
		/// Saves the current IDs. (Eg. For restoration in case of a failed login).
		/// </summary>
		public void UpdatePreviousIDs()
		{
			PreviousCID = LoginIDs.CID;
			PreviousPID = LoginIDs.PID;
			PreviousSupportID = LoginIDs.SupportID;
		}

		/// <summary>
		/// Reset the local IDs to previously saved IDs.
		/// </summary>
		private void UsePreviousIDs()
		{
			LoginIDs.SetAll(PreviousCID, PreviousPID, PreviousSupportID);
		}
		
		/// <summary>
		/// Registers the push token.
		/// </summary>
		/// <param name="a_token">A token.</param>
		public void RegisterPushToken(string a_token)
		{
			// Null or empty tokens are ignored here; unregistering sends an empty token through
			// UnregisterPushToken.
			if (!string.IsNullOrEmpty(a_token))
			{
				StartCoroutine(RegisterPushTokenCR(a_token));
			}
		}

		/// <summary>
		/// Unregisters the push token.
		/// </summary>
		public void UnregisterPushToken()
		{
			StartCoroutine(RegisterPushTokenCR(string.Empty));
		}

		/// <summary>
		/// Gets the last received error from the server.
		/// </summary>
		/// <returns>The last error.</returns>
		public string GetLastError()
		{
			return m_sLastError;
		}

		/// <summary>
		/// Gets last local time of last available server time.
		/// </summary>
		/// <returns>The last server's ime.</returns>
		public DateTime GetLastServerTime()
		{
			string sServerTime = PlayerPrefs.GetString("ServerTime", string.Empty);
			// Parses the raw string stored by GetCurrentServerTimeCR; empty until a server time
			// request has succeeded.
			return sServerTime.TryParseLocalTime();
		}

		/// <summary>
		/// Request server time and call the callback function if success.
		/// </summary>
		/// <param name="a_dOnServerTime">Callback function if success.</param>
		public void RequestServerTime(System.Action<ServerTimeArgs> a_dOnServerTime)
		{
			StartCoroutine(GetCurrentServerTimeCR(a_dOnServerTime));
		}
		
		public void UpdateFriends()
		{
			StartCoroutine(UpdateFriendsInternal());
		}
		
		private IEnumerator UpdateFriendsInternal()
		{
			// Returns quietly when there is no platform; no server request is made.
			if (Social.Active == null || Social.Active.localUser == null)
			{
				yield break;
			}

			// The friend list must be loaded before it is read below.
			yield return StartCoroutine(LoadFriends());

			string cid = LoginIDs.CID;
			string url = m_sLoginServer + "initializeFriendships";
			
			WWWForm form = new WWWForm();
			form.AddField("cid", cid);
			
			JObject data = new JObject();
			JArray table = new JArray();
			
			IUserProfile[] friends = Social.Active.localUser.friends;
			if (friends != null && friends.Length > 0)
			{
				for (int i = 0; i < friends.Length; i++)
				{
					// Filter out temporary(anonymous) accounts with invalid ID
					if (friends[i].id != null)
					{
						table.Add(new JValue(friends[i].id));
					}
				}
			}
			// The array is keyed by the current provider's description, e.g. {"<provider>":
			// ["id1","id2"]}; an empty list still sends an empty array.
			data.Add(new JProperty(GetAuthenProvider().GetDescription(), table));
			form.AddField("data", data.ToString());

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(url, cid, form);
			
			while (!request.isDone)
			{
				yield return null;
			}
			
			if (request.Status != OBMELIO.Status.Success)
			{
				Logger.LogWarning("LoginClient", string.Format("Failed to contact server with error: {0}", request.Status));
				yield break;
			}
			
			JObject jsonResponse = request.json;
			if (jsonResponse == null)
			{
				Logger.LogWarning("LoginClient", "Connected to server but no response received");
				yield break;
			}
			
			int status = jsonResponse.Value<int>("status");
			// A nonzero status is logged but not stored in m_sLastError, unlike ack and push.
			if (status != 0)
			{
				Logger.LogError("LoginClient", string.Format("Request failed, error: ({0}) {1}", status, jsonResponse.Value<string>("statusMessage")));
				yield break;
			}
		}

		/// <summary>
		/// Start loading list of friends in Social.Active.localUser.friends.
		/// </summary>
		/// <returns></returns>
		private IEnumerator LoadFriends()
		{
			if (Social.Active == null || Social.Active.localUser == null)
			{
				yield break;
			}

			// Shared flag: a second caller waits for the request already in flight instead of
			// starting another.
			if (!m_loadingFriends)
			{
				m_loadingFriends = true;
				Social.Active.localUser.LoadFriends(LoadFriendsCB);
			}
			while (m_loadingFriends)
		    {
		        yield return null;
		    }
		}

		/// <summary>
		/// Callback function for LoadFriends().
		/// </summary>
		/// <param name="a_success">If set to <c>true</c> a_success.</param>
		private void LoadFriendsCB(bool a_success)
		{
			// Cleared on success or failure, so waiting callers always resume once the provider
			// calls back.
			m_loadingFriends = false;
		}
		
		private void OnApplicationPause(bool a_paused)
		{
			KIWrapSocial kiSocial = Social.Active as KIWrapSocial;
			if (kiSocial != null)
			{
				// Forwarded to the wrapper; other platforms get no pause notice.
				kiSocial.OnApplicationPause(a_paused);
			}
		}
		
		private void AuthenticateLogin()
		{
			// Already authenticated sessions are left alone and produce no OnLogin call.
			if (Social.Active != null && !Social.Active.localUser.authenticated)
            {
                Social.Active.localUser.Authenticate(AuthenticateCB);
			}
		}
		
		private void AuthenticateCB(bool a_success)
		{
			KIWrapLocalUser kiLocalUser = Social.localUser as KIWrapLocalUser;
			LoginResult result = LoginResult.LR_OK;
			if (kiLocalUser != null)
			{
				// The wrapper's status takes precedence over the bool, so a_success true can still
				// report a non-OK result.
				result = kiLocalUser.Status;
			}
			else if (!a_success)
			{
				result = LoginResult.LR_FAIL;
			}

			AuthenProvider provider = GetAuthenProvider();
			if (a_success)
			{
				// Only successful providers are saved, so Open resumes the last one that worked.
				PlayerPrefs.SetString("Social", provider.ToString());
				UpdateFriends();
			}
			else
			{
                // Type comparison stops the fallback from retrying itself forever when anonymous
                // sign-in fails too.
                if (Social.Active.GetType() != m_socialFallback.GetType())
                {
                    m_previousAuthenProvider = GetAuthenProvider();
                    Social.Active = m_socialFallback;

                    ISocialCreator socialCreator = Singleton<AuthenProviderFactory>.Instance().GetCreator(AuthenProvider.AP_ANON);
                    m_socialFallback = socialCreator.Create();

                    AuthenticateLogin();
                }
			}

			// A callback to check the login status.
			if (OnLogin != null)
			{
				LoginData ld = LoginData.GetFromCID(LoginIDs.CID);
				// OnLogin is raised even after a fallback, carrying the failed provider's result;
				// the fallback's own result comes in a later callback.
				OnLogin(CreateLoginDetails(provider, result, LoginIDs.CID, LoginIDs.PID, ld != null && ld.PendingData));
			}
		}
		
		private LoginDetails CreateLoginDetails(AuthenProvider a_provider, LoginResult a_result, string a_cid, string a_pid, bool a_pendingData = false)
		{
            Dictionary<AuthenProvider, LoginResult> loginResults = new Dictionary<AuthenProvider, LoginResult>();
            loginResults[a_provider] = a_result;
			return new LoginDetails(loginResults, a_result, a_cid, a_pid, a_pendingData);
		}
		
		/// <summary>
		/// Routine to send Acknowledgement request to the server.
		/// </summary>
		private void AckLogin()
		{
			// Stopped and restarted by name, so repeated Open calls keep a single ack loop.
			StopCoroutine("AckLoginCR");
			StartCoroutine("AckLoginCR");
		}
		
		/// <summary>
		/// Send Acknowledgement request to the server.
		/// </summary>
		private IEnumerator AckLoginCR()
		{
			while (true)
			{
				string sCID = LoginIDs.CID;
				// Without a CID this pass sends nothing but still waits the interval before
				// checking again.
				if (!string.IsNullOrEmpty(sCID))
				{
					string sURL = m_sLoginServer + "ack";
					
					WWWForm data = new WWWForm();
					data.AddField("cid", sCID);
					OBMELIO.Request pRequest = OBMELIO.RequestContents(sURL, data);
					while (!pRequest.isDone)
					{
						yield return null;
					}
					if (pRequest.Status == OBMELIO.Status.Success)
					{
						JObject pResponse = pRequest.json;
						if (pResponse != null)
						{
							int status = pResponse.Value<int>("status");
							// Check if the acknowledge failed to add an extra error log
							if (status != 0)
							{
								// Only server-reported failures are recorded; transport failures
								// leave m_sLastError unchanged.
								m_sLastError = pResponse.Value<string>("statusMessage");
							}
						}
					}
				}
				// Real-time wait, so the ack interval ignores Time.timeScale; setting AckInterval
				// takes effect after the current wait.
				yield return new WaitForSecondsRealtime(AckInterval);
			}
		}

		/// <summary>
		/// Register the device for Push Notification
		/// </summary>
		/// <param name="a_sPushToken"></param>
		/// <returns></returns>
		private IEnumerator RegisterPushTokenCR(string a_sPushToken)
		{
			// Wait until player is available
			while (string.IsNullOrEmpty(LoginIDs.CID))
            {
                yield return null;
            }
			string sURL = m_sLoginServer + "registerPushToken";
			
			WWWForm data = new WWWForm();
			data.AddField("cid", LoginIDs.CID);
			data.AddField("pushToken", a_sPushToken);
			// The trailing arguments are passed as shown; their meaning is defined by OBMELIO.
			OBMELIO.Request pRequest = OBMELIO.RequestContentsWithTransaction(sURL, LoginIDs.CID, data, -1f, null, PreferredNetwork.UseDefault, true);
			while (!pRequest.isDone)
			{
				yield return null;
			}
			if (pRequest.Status == OBMELIO.Status.Success)
			{
				JObject pResponse = pRequest.json;
				if (pResponse != null)
				{
					int status = pResponse.Value<int>("status");
					// Check if the acknowledge failed to add an extra error log
					if (status != 0)
						m_sLastError = pResponse.Value<string>("statusMessage");
				}
			}
		}

		/// <summary>
		/// Gets the current server time.
		/// </summary>
		/// <returns>The current server time CR.</returns>
		private IEnumerator GetCurrentServerTimeCR(System.Action<ServerTimeArgs> a_dOnServerTime)
		{
			// RequestServerTime may run before Open, so the URL is read from config here too.
			if (string.IsNullOrEmpty(m_sLoginServer))
			{
				// Maybe not ready, using legacy config
				m_sLoginServer = ClientConfig.Instance().Get<string>("LoginURL");
			}

			// Wait until Login URL is available
			while (string.IsNullOrEmpty(m_sLoginServer))
            {
                yield return null;
            }

			string sURL = m_sLoginServer + "getTime";
			OBMELIO.Request pRequest = OBMELIO.RequestContents(sURL);
			while (!pRequest.isDone)
			{
				yield return null;
			}
			if (pRequest.Status == OBMELIO.Status.Success)
			{
				JObject pResponse = pRequest.json;
				if (pResponse != null)
				{
					int status = pResponse.Value<int>("status");
					if (status == 0)
					{
						string sJavaTime = pResponse.Value<string>("result");
						PlayerPrefs.SetString("ServerTime", sJavaTime);
						if (a_dOnServerTime != null)
						{
							// double.Parse throws on a non-numeric result, which ends the
							// coroutine without calling the callback.
							ServerTimeArgs pArgs = new ServerTimeArgs(double.Parse(sJavaTime));
							a_dOnServerTime(pArgs);
						}
						// Success returns early; every other path reaches the FAILED callback
						// below.
						yield break;
					}
					else
					{
						m_sLastError = pResponse.Value<string>("statusMessage");
					}
				}
			}
			if (a_dOnServerTime != null)
			{
				a_dOnServerTime(ServerTimeArgs.FAILED);
			}
		}
	}
}
