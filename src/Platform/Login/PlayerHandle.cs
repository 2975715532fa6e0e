/*
 * Holds one player's public profile: handle ID, display name, last activity time, rename count and
 * one account and avatar slot per authenticator. Instances come only from Create or
 * CreateFromJSON, which fill a ConstructionArgs and pass it through Construct<T> to the virtual
 * Construct. Lookups and the avatar list are fetched from the login web service in coroutines
 * started with Runnable.Run. The sorted map of available avatars, its in-progress flag and its
 * pending callbacks are static and shared by all instances. CopyFrom merges refreshed data into an
 * existing instance, hands over its avatar texture, and refuses to change an account or handle
 * identity.
 */
using Platform;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Logger = Platform.Logging.Logger;

namespace Platform.Login
{
	/// <summary>
	/// Implementation of <see cref="IUserProfile"/> and <see cref="IUserProfileExt"/>.
	/// </summary>
	public class PlayerHandle : IUserProfile, IUserProfileExt
	{
		/// <summary>
		/// Chooses which form field RequestPlayerHandles fills with the comma-joined identifiers.
		/// </summary>
		public enum LoadRequest
		{
			ByAccountID,
			ByHandleID,
			ByHandleName
		}

		/// <summary>
		/// ParseResponse casts the service's numeric "status" field to this type. Unknown is
		/// returned when no JSON response could be read.
		/// </summary>
		public enum PlayerHandleResult
		{
			Unknown = -1,
			Success = 0,
			MissingRequired = 100,
			InvalidUTF8 = 104,
			TooLong = 106,
			MissingOptional = 111,
			InvalidCID = 201,
			PlayerHandleTaken = 208,
			AccountAvatarBanned = 213,
			RequiresNonSpecialCharacter = 215,
			PlayerHandleInvalid = 1007,
			MaxRenamesReached = 1016,
			MaxFriendSlotsReached = 2400,
			SenderNonExistent = 2403,
			MaxInviteSlotsOnTarget = 2408,
		}

		public enum AvatarStatus : int
		{
			[System.ComponentModel.Description("DISABLED")]
			Disabled = 0,
			[System.ComponentModel.Description("ACTIVE")]
			Active = 1,
			[System.ComponentModel.Description("BANNED")]
			Banned = 2
		}

		/// <summary>
		/// Orders the keys of sm_availableAvatars. Nulls go last, then the configured category
		/// patterns decide, then plain culture-sensitive string comparison.
		/// </summary>
		public class AvatarSorter : IComparer<string>
		{
			public AvatarSorter() { }

			public int Compare(string x, string y)
			{
				// Two nulls are equal. A single null sorts after any non-null key.
				if (x == null || y == null)
				{
					if (x == y)
					{
						return 0;
					}
					else if (x == null)
					{
						return 1;
					}
					else
					{
						return -1;
					}
				}

				// The settings are looked up on every comparison. Without them, only the final
				// string comparison applies.
				AvatarSettings settings = ApplicationSettings.Instance().GetSettingInstance(AvatarSettings.Prefix) as AvatarSettings;
				if (settings != null)
				{
					// The first pattern that matches exactly one of the two keys decides, and the
					// matching key sorts first. For example, with patterns ["^gold", "^red"],
					// comparing x = "red_1" with y = "gold_2" gives 1 on the first pattern, so
					// "gold_2" comes first.
					foreach (var entry in settings.SortingCategoryRegex)
					{
						bool match1 = System.Text.RegularExpressions.Regex.IsMatch(x, entry);
						bool match2 = System.Text.RegularExpressions.Regex.IsMatch(y, entry);

						if (match1 == match2)
						{
							continue;
						}
						else if (match1)
						{
							return -1;
						}
						else
						{
							return 1;
						}
					}
				}

				// Reached when no pattern tells the keys apart, including when both match every
				// pattern.
				return x.CompareTo(y);
			}
		}

		/// <summary>
		/// Equality and hashing use ProviderID alone. Two parameter objects naming the same
		/// provider therefore count as the same avatar request in IsImageLoaded.
		/// </summary>
		public class AvatarImageLoadParams : SocialImageLoadParams, IEquatable<AvatarImageLoadParams>
		{
			public AuthenProvider ProviderID { get; private set; }

			public AvatarImageLoadParams(AuthenProvider a_providerID = AuthenProvider.AP_SELNODEX)
			{
				ProviderID = a_providerID;
			}

			public override bool Equals(object a_obj)
			{
				return Equals(a_obj as AvatarImageLoadParams);
			}

			public override int GetHashCode()
			{
				return ProviderID.GetHashCode();
			}

			public bool Equals(AvatarImageLoadParams a_other)
			{
				// Defers to operator ==, which also handles a null argument.
				return (this == a_other);
			}

			public static bool operator == (AvatarImageLoadParams a_lhs, AvatarImageLoadParams a_rhs)
			{
				// Covers the same instance and two nulls. After this, exactly one null gives
				// false, and otherwise the providers are compared.
				if (ReferenceEquals(a_lhs, a_rhs))
				{
					return true;
				}

				if (ReferenceEquals(a_lhs, null))
				{
					return false;
				}
				else if (ReferenceEquals(null, a_rhs))
				{
					return false;
				}

				return (a_lhs.ProviderID == a_rhs.ProviderID);
			}

			public static bool operator != (AvatarImageLoadParams a_lhs, AvatarImageLoadParams a_rhs)
			{
				return !(a_lhs == a_rhs);
			}
		}

		/// <summary>
		/// One entry per authenticator, indexed by the integer value of AuthenProvider.
		/// </summary>
		public struct AccountInfo
		{
			public AvatarStatus avatarStatus;
			public string accountID;
			public string avatarURL;
		}

		/// <summary>
		/// Collects parsed values so that the virtual Construct can assign them in one step.
		/// </summary>
		protected struct ConstructionArgs
		{
			public AccountInfo[] accountInfo;
			public bool isGenerated;
			public int renamesRemaining;
			public string handleID;
			public string name;
			public string lastActivityTime;
		}

		/// <summary>
		/// The state property reports Online while the last activity is at most this many
		/// milliseconds old.
		/// </summary>
		private const int OFFLINE_CUTOFF_MS = 60000;
		protected const string SUBSYSTEM = "PlayerHandle";
		/// <summary>
		/// Set once in the static constructor. Endpoint names such as "getAvatarInfo" are appended
		/// to it with no separator added.
		/// </summary>
		protected static readonly string PLAYER_HANDLE_SERVICE_URL;

		/// <summary>
		/// Provider parameters of the most recent download started by RetrieveAvatar. IsImageLoaded
		/// compares against this value.
		/// </summary>
		private AvatarImageLoadParams m_cachedAvatarParams = null;
		/// <summary>
		/// Sized to NUM_AUTHENTICATORS so that a provider cast to int indexes it directly.
		/// </summary>
		private AccountInfo[] m_accountInfo = new AccountInfo[AuthenProviderFactory.NUM_AUTHENTICATORS];
		private bool m_isFriend = false;
		private bool m_isGenerated;
		private DateTime m_lastActivityTime;
		private int m_renamesRemaining = 0;
		private string m_handleID;
		private string m_name;
		/// <summary>
		/// Texture owned by this instance. ClearImage destroys it, and CopyFrom moves it from the
		/// source instance.
		/// </summary>
		private Texture2D m_avatar = null;
		/// <summary>
		/// Every GetAvatarImages caller is appended to this static delegate. RequestAvatarImages
		/// invokes it once and then resets it to null.
		/// </summary>
		private static Action<ReadOnlyDictionary<string, string>> OnAvailableAvatarsLoaded = null;
		/// <summary>
		/// True while a RequestAvatarImages coroutine runs. A second call exits immediately instead
		/// of starting another fetch.
		/// </summary>
		private static bool sm_requestingAvailableAvatars = false;
		private static SortedDictionary<string, string> sm_availableAvatars = new SortedDictionary<string, string>(new AvatarSorter());

		/// <summary>
		/// Serialises RetrieveAvatar runs on this instance. A later run waits frame by frame until
		/// the current run clears the flag.
		/// </summary>
		private bool LoadingImage { get; set; }

		/// <summary>
		/// Gets or sets a bool value indicating whether or not this player is on the local player's friends list.
		/// </summary>
		/// <value><c>true</c> if this player is a friend of the local player; otherwise, <c>false</c>.</value>
		public virtual bool isFriend { get { return m_isFriend; } set { m_isFriend = value; } }

		/// <summary>
		/// Gets the player handle ID.
		/// </summary>
		/// <value>The id.</value>
		public string id { get { return m_handleID; } }

		/// <summary>
		/// Gets the player handle.
		/// </summary>
		/// <value>The player handle.</value>
		public string userName { get { return m_name; } }

		/// <summary>
		/// Gets the avatar image.
		/// </summary>
		/// <value>The image.</value>
		public Texture2D image { get { return m_avatar; } }

		/// <summary>
		/// Gets the active status of the player.
		/// </summary>
		/// <value>The state.</value>
		public UserState state
		{
			// For example, activity 45 seconds ago gives 45000 ms, which is within 60000, so the
			// player is Online. Activity 61 seconds ago gives Offline.
			get { return ((DateTime.UtcNow - m_lastActivityTime).TotalMilliseconds <= OFFLINE_CUTOFF_MS ? UserState.Online : UserState.Offline); }
		}

		/// <summary>
		/// Gets a bool value indicating whether or not the player handle is auto-generated.
		/// </summary>
		/// <value><c>true</c> if this player's handle is a default auto-generated name; otherwise, <c>false</c>.</value>
		public bool isAutoGenerated { get { return m_isGenerated; } }

		/// <summary>
		/// Gets the last activity time.
		/// </summary>
		/// <value>The last activity time.</value>
		public DateTime lastActivityTime { get { return m_lastActivityTime; } }

		/// <summary>
		/// Gets the number of allowed renames remaining.
		/// </summary>
		/// <value>The renames remaining.</value>
		public int renamesRemaining { get { return m_renamesRemaining; } }

		/// <summary>
		/// Gets the account info.
		/// </summary>
		/// <value>The account info.</value>
		protected AccountInfo[] accountInfo { get { return m_accountInfo; } }

		/// <summary>
		/// Gets the value of the most recently loaded avatar image.
		/// </summary>
		/// <value>The cached avatar parameters.</value>
		protected AvatarImageLoadParams cachedAvatarParams { get { return m_cachedAvatarParams; } }

		/// <summary>
		/// Gets a bool value indicating whether or not this is a valid handle.
		/// </summary>
		/// <value><c>true</c> if this handle is valid; otherwise, <c>false</c>.</value>
		public bool isValidHandle { get { return (!string.IsNullOrEmpty(userName)); } }

		/// <summary>
		/// Runs before the first use of the type. null is passed as the fallback when the
		/// "LoginURL" setting is absent.
		/// </summary>
		static PlayerHandle()
		{
			PLAYER_HANDLE_SERVICE_URL = ClientConfig.Instance().Get<string>("LoginURL", null);
		}

		/// <summary>
		/// Protected so that instances are made through Construct&lt;T&gt;, which calls it through
		/// Activator with nonPublic access.
		/// </summary>
		protected PlayerHandle()
		{
		}

		/// <summary>
		/// Clears the image assigned to this handle.
		/// </summary>
		public void ClearImage()
		{
			if (m_avatar != null)
			{
				// The texture is a Unity object, so it is destroyed explicitly. The field is then
				// nulled so that image and IsImageLoaded stop reporting it.
				UnityEngine.Object.Destroy(m_avatar);
				m_avatar = null;
			}
		}

		/// <summary>
		/// Determines whether the image has been loaded with the given parameters.
		/// </summary>
		/// <param name="a_params"></param>
		/// <returns><c>true</c> if this image is loaded; otherwise, <c>false</c>.</returns>
		public bool IsImageLoaded(SocialImageLoadParams a_params)
		{
			AvatarImageLoadParams avatarParams = a_params as AvatarImageLoadParams;
			// Both conditions are needed: a texture must exist and it must come from the same
			// provider as the request. A non-avatar parameter type becomes null here and matches
			// only when no parameters are cached.
			return ((image != null) && (cachedAvatarParams == avatarParams));
		}

		public void LoadImage(SocialImageLoadParams a_params, Action<bool> a_callback = null)
		{
			// A parameter object of another type becomes null. RetrieveAvatar then skips the
			// download and only reports IsImageLoaded(null) to the callback.
			Runnable.Run(RetrieveAvatar(a_params as AvatarImageLoadParams, a_callback), "RetrieveAvatar");
		}

		/// <summary>
		/// Copies data fields from the given source into this instance.
		/// </summary>
		/// <param name="a_source">The player instance to copy fields from.</param>
		public virtual void CopyFrom(PlayerHandle a_source)
		{
			if (a_source == null)
			{
				return;
			}

			//validate/update all account/user data fields.
			for (int i = 0; i < AuthenProviderFactory.NUM_AUTHENTICATORS; ++i)
			{
				// Only a change between two valid account IDs counts as a conflict. Filling an
				// invalid slot, or receiving an invalid one, passes. A conflict is logged as
				// critical, the application is asked to quit, and an exception is thrown.
				if (m_accountInfo[i].accountID != a_source.m_accountInfo[i].accountID
						&& AccountUtility.IsValidAccountID(m_accountInfo[i].accountID)
						&& AccountUtility.IsValidAccountID(a_source.m_accountInfo[i].accountID))
				{
					string error = string.Format("Attempt to change accountID from [{0}:{1}] to [{0}:{2}]",
						((AuthenProvider)i).GetDescription(), m_accountInfo[i].accountID, a_source.m_accountInfo[i].accountID);
					Logger.LogCritical(SUBSYSTEM, error);
					Application.Quit();
					throw new InvalidOperationException(error);
				}
			}

			// The handle ID may be set once, from empty. Any later different value is treated like
			// an account ID conflict.
			if (m_handleID != a_source.m_handleID)
			{
				if (string.IsNullOrEmpty(m_handleID))
				{
					m_handleID = a_source.m_handleID;
				}
				else
				{
					string error = string.Format("Attempt to change handleID from [{0}] to [{1}]", m_handleID, a_source.m_handleID);
					Logger.LogCritical(SUBSYSTEM, error);
					Application.Quit();
					throw new InvalidOperationException(error);
				}
			}

			// Friendship is only ever added during a merge, never removed.
			m_isFriend = (m_isFriend || a_source.m_isFriend);

			// The texture moves rather than being shared. This instance's old texture is destroyed
			// unless it is the same object, and the source's reference is nulled so that a later
			// ClearImage on the source cannot destroy the texture now held here.
			if (a_source.m_avatar != null)
			{
				if (m_avatar != a_source.m_avatar)
				{
					ClearImage();
				}
				m_cachedAvatarParams = a_source.m_cachedAvatarParams;
				m_avatar = a_source.m_avatar;
				a_source.m_avatar = null;
			}
			else if (m_avatar != null)
			{
				// The existing texture is kept only when its provider's avatar URL is the same in
				// the incoming data. It is dropped when no parameters are cached.
				if (m_cachedAvatarParams == null || GetAvatarURL(m_cachedAvatarParams.ProviderID) != a_source.GetAvatarURL(m_cachedAvatarParams.ProviderID))
				{
					ClearImage();
				}
			}

			// The remaining profile fields are overwritten outright, with no merging.
			m_accountInfo = a_source.m_accountInfo;
			m_lastActivityTime = a_source.m_lastActivityTime;
			m_name = a_source.m_name;
			m_isGenerated = a_source.m_isGenerated;
			m_renamesRemaining = a_source.m_renamesRemaining;
		}

		/// <summary>
		/// Searches the available avatars for the image with the matching URL and returns its key.
		/// </summary>
		/// <returns>The key.</returns>
		public string FindAvatarKey()
		{
			// Scans in AvatarSorter order, so the first matching key in that order wins when
			// several keys share a URL.
			if(sm_availableAvatars != null)
			{
				foreach(var avatar in sm_availableAvatars)
				{
					// Compares against the AP_SELNODEX URL only; returns null when no available
					// avatar has that URL.
					if(avatar.Value == GetAvatarURL(AuthenProvider.AP_SELNODEX))
					{
						return avatar.Key;
					}
				}
			}

			return null;
		}

		public string GetAccountID(AuthenProvider a_providerID)
		{
			// Only negative values are screened. Callers must pass a provider whose value is below
			// NUM_AUTHENTICATORS, or the array index fails.
			int providerIndex = (int)a_providerID;
			if(providerIndex < 0)
			{
				return null;
			}

			return m_accountInfo[providerIndex].accountID;
		}

		/// <summary>
		/// Uses the same indexing rule as GetAccountID. A negative provider reports Disabled.
		/// </summary>
		public AvatarStatus GetAvatarStatus(AuthenProvider a_providerID)
		{
			int providerIndex = (int)a_providerID;
			if (providerIndex < 0)
			{
				return AvatarStatus.Disabled;
			}

			return m_accountInfo[providerIndex].avatarStatus;
		}

		/// <summary>
		/// Uses the same indexing rule as GetAccountID. A negative provider reports a null URL.
		/// </summary>
		public string GetAvatarURL(AuthenProvider a_providerID)
		{
			int providerIndex = (int)a_providerID;
			if (providerIndex < 0)
			{
				return null;
			}

			return m_accountInfo[providerIndex].avatarURL;
		}

		protected virtual void Construct(ConstructionArgs a_constructionArgs)
		{
			// Enforces the slot count that the provider-indexed getters rely on. The given array
			// is stored as is.
			if (a_constructionArgs.accountInfo == null || a_constructionArgs.accountInfo.Length != AuthenProviderFactory.NUM_AUTHENTICATORS)
			{
				throw new ArgumentException(string.Format("a_constructionArgs.accountInfo is required to have {0} entries.", AuthenProviderFactory.NUM_AUTHENTICATORS));
			}

			m_accountInfo = a_constructionArgs.accountInfo;
			m_handleID = a_constructionArgs.handleID;
			m_name = a_constructionArgs.name;

			m_lastActivityTime = a_constructionArgs.lastActivityTime.TryParseUTC();

			m_isGenerated = a_constructionArgs.isGenerated;
			m_renamesRemaining = a_constructionArgs.renamesRemaining;
		}

		/// <summary>
		/// Downloads the avatar for the given provider unless a matching texture is already held or
		/// no URL exists. It always reports the final IsImageLoaded result to the callback and
		/// releases LoadingImage at the end.
		/// </summary>
		private IEnumerator RetrieveAvatar(AvatarImageLoadParams a_params, Action<bool> OnLoaded)
		{
			while (LoadingImage)
			{
				yield return null;
			}

			LoadingImage = true;

			if (a_params != null && IsImageLoaded(a_params) == false)
			{
				string url = GetAvatarURL(a_params.ProviderID);

				if (string.IsNullOrEmpty(url) == false)
				{
					ClearImage();

					// Recorded before the download. If the download fails, m_avatar stays null, so
					// IsImageLoaded still reports false.
					m_cachedAvatarParams = a_params;

					OBMELIO.Request request = null;

					// Waits for the nested download. DownloadAvatar calls back on the attempt
					// where it stops retrying, so request holds the final attempt once this
					// resumes.
					yield return Runnable.Run(DownloadAvatar(url, (OBMELIO.Request a_request) => { request = a_request; }), "DownloadAvatar");

					if (request.Status == OBMELIO.Status.Success)
					{
						if (string.IsNullOrEmpty(request.error))
						{
							m_avatar = request.textureNonReadable;

							if (m_avatar != null)
							{
								// Clamp stops the texture from repeating at its edges when sampled
								// outside its bounds.
								m_avatar.wrapMode = TextureWrapMode.Clamp;
							}
						}
						else
						{
							Logger.LogError(SUBSYSTEM, string.Format("Failed to retrieve avatar from URL '{0}' with error: {1}", url, request.error));
						}
					}
					else
					{
						Logger.LogError(SUBSYSTEM, string.Format("Failed to retrieve avatar with status ({0}) from URL '{1}'", request.Status, url));
					}
				}
			}

			if (OnLoaded != null)
			{
				// The callback also runs when the download was skipped. It then reports whether an
				// already held texture matches.
				OnLoaded(IsImageLoaded(a_params));
			}

			LoadingImage = false;
		}

		/// <summary>
		/// isGenerated and renamesRemaining keep their defaults of false and 0. a_accountInfo must
		/// have NUM_AUTHENTICATORS entries or Construct throws.
		/// </summary>
		public static PlayerHandle Create(string a_handleID, string a_name, string a_lastActivityTime, AccountInfo[] a_accountInfo)
		{
			ConstructionArgs constructionArgs = new ConstructionArgs();
			constructionArgs.handleID = a_handleID;
			constructionArgs.name = a_name;
			constructionArgs.lastActivityTime = a_lastActivityTime;
			constructionArgs.accountInfo = a_accountInfo;

			return Construct<PlayerHandle>(constructionArgs);
		}

		public static PlayerHandle CreateFromJSON(JToken a_playerHandleRoot, Dictionary<AuthenProvider, string> a_accountIDs = null)
		{
			return Construct<PlayerHandle>(a_playerHandleRoot, a_accountIDs);
		}

		/// <summary>
		/// Retries every 10 real-time seconds while the status is not Success or an error text is
		/// present. retryTime is checked before each retry, so attempts run at retryTime 0, 10, up
		/// to 60: that is 7 attempts with 6 waits. The last request is passed on even if it failed.
		/// </summary>
		public static IEnumerator DownloadAvatar(string a_url, Action<OBMELIO.Request> OnDownloadComplete)
		{
			bool retry = false;
			int retryTime = 0;

			do
			{
				var request = OBMELIO.RequestContents(a_url);

				while (request.isDone == false)
				{
					yield return null;
				}

				// Retry the request if it was a network error, up to 1 minute
				retry = ((request.Status != OBMELIO.Status.Success || string.IsNullOrEmpty(request.error) == false) && retryTime < 60);

				if (retry)
				{
					retryTime += 10;
					yield return new WaitForSecondsRealtime(10);
				}
				else if (OnDownloadComplete != null)
				{
					OnDownloadComplete(request);
				}
			} while (retry);
		}

		/// <summary>
		/// The callback is registered before the coroutine starts. If a fetch is already running,
		/// the new coroutine exits and the running one invokes this callback, and a_refresh is then
		/// ignored.
		/// </summary>
		public static void GetAvatarImages(bool a_refresh, Action<ReadOnlyDictionary<string, string>> OnAvatarsLoaded)
		{
			if (OnAvatarsLoaded != null)
			{
				OnAvailableAvatarsLoaded += OnAvatarsLoaded;
			}

			Runnable.Run(RequestAvatarImages(a_refresh), "RequestAvatarImages");
		}

		public static void LoadPlayerHandlesByAccountID(AuthenProvider a_providerID, string[] a_accountIDs, System.Action<PlayerHandle[]> OnLoadComplete)
		{
			// Only this entry point passes a provider. The others leave the default
			// AP_UNSUPPORTED, which goes unused for their request types.
			Runnable.Run(RequestPlayerHandles(LoadRequest.ByAccountID, a_accountIDs, OnLoadComplete, a_providerID), "RequestPlayerHandlesAccountID");
		}

		public static void LoadPlayerHandlesByHandleID(string[] a_handleIDs, System.Action<PlayerHandle[]> OnLoadComplete)
		{
			Runnable.Run(RequestPlayerHandles(LoadRequest.ByHandleID, a_handleIDs, OnLoadComplete), "RequestPlayerHandlesHandleID");
		}

		public static void LoadPlayerHandlesByHandleName(string[] a_names, System.Action<PlayerHandle[]> OnLoadComplete)
		{
			Runnable.Run(RequestPlayerHandles(LoadRequest.ByHandleName, a_names, OnLoadComplete), "RequestPlayerHandlesHandleName");
		}

		/// <summary>
		/// Fills the slots in order. First, top-level fields fill the AP_FACEBOOK slot. Next, each
		/// "authenticators" entry fills its own provider's slot, and a_accountIDs overrides account
		/// IDs. Last, "kiAvatarImageUrl" fills the AP_SELNODEX URL only when it is still empty.
		/// </summary>
		protected static T Construct<T>(JToken a_playerHandleRoot, Dictionary<AuthenProvider, string> a_accountIDs = null) where T : PlayerHandle
		{
			ConstructionArgs constructionArgs;

			constructionArgs.name = a_playerHandleRoot.Value<string>("playerHandle");
			constructionArgs.handleID = a_playerHandleRoot.Value<string>("playerId");
			constructionArgs.lastActivityTime = a_playerHandleRoot.Value<string>("lastActivityTime");
			constructionArgs.isGenerated = a_playerHandleRoot.Value<string>("wasAutoGenerated").TryParseJavaBool();
			// A missing or non-numeric value leaves 0.
			int.TryParse(a_playerHandleRoot.Value<string>("renamesRemaining"), out constructionArgs.renamesRemaining);

			constructionArgs.accountInfo = new AccountInfo[AuthenProviderFactory.NUM_AUTHENTICATORS];

			AuthenProvider providerID = AuthenProvider.AP_FACEBOOK;
			string accountID = a_playerHandleRoot.Value<string>("accountId");

			// The top-level account ID is kept only if valid. A caller-supplied ID for AP_FACEBOOK
			// then replaces it.
			if (AccountUtility.IsValidAccountID(accountID))
			{
				constructionArgs.accountInfo[(int)providerID].accountID = accountID;
				if(a_accountIDs.IsNullOrEmpty() == false)
				{
					if (a_accountIDs.TryGetValue(providerID, out accountID))
					{
						constructionArgs.accountInfo[(int)providerID].accountID = accountID;
					}
				}
			}

			// Status and URL are read whether or not the account ID was valid.
			constructionArgs.accountInfo[(int)providerID].avatarStatus.TryParse(a_playerHandleRoot.Value<string>("facebookAvatarImageStatus"), out constructionArgs.accountInfo[(int)AuthenProvider.AP_FACEBOOK].avatarStatus);
			constructionArgs.accountInfo[(int)providerID].avatarURL = a_playerHandleRoot.Value<string>("facebookAvatarImageUrl");

			JArray authenticators = a_playerHandleRoot.Value<JArray>("authenticators");

			// Entries whose authenticator name does not parse are skipped. A later entry for the
			// same provider overwrites an earlier one, including the AP_FACEBOOK values set above.
			if (authenticators.IsNullOrEmpty() == false)
			{
				foreach (JObject authenticator in authenticators)
				{
					providerID = AuthenProvider.AP_UNSUPPORTED; //Reset to default value before TryParse
					if (providerID.TryParse(authenticator.Value<string>("authenticator"), out providerID))
					{
						constructionArgs.accountInfo[(int)providerID].accountID = authenticator.Value<string>("accountId");
						constructionArgs.accountInfo[(int)providerID].avatarURL = authenticator.Value<string>("avatarImageUrl");
						constructionArgs.accountInfo[(int)providerID].avatarStatus.TryParse(authenticator.Value<string>("avatarImageStatus"), out constructionArgs.accountInfo[(int)providerID].avatarStatus);
						if (a_accountIDs.IsNullOrEmpty() == false)
						{
							if (a_accountIDs.TryGetValue(providerID, out accountID))
							{
								constructionArgs.accountInfo[(int)providerID].accountID = accountID;
							}
						}
					}
				}
			}

			//If kiAvatarImageUrl is set and a facebook/google isn't, copy that data in.
			providerID = AuthenProvider.AP_SELNODEX;
			// The fallback URL makes the slot Active only if its status is not Banned and no slot
			// at all is Active. For example, if AP_FACEBOOK is Active, the AP_SELNODEX status
			// keeps its parsed value.
			string kiAvatarURL = a_playerHandleRoot.Value<string>("kiAvatarImageUrl");
			if(string.IsNullOrEmpty(kiAvatarURL) == false && string.IsNullOrEmpty(constructionArgs.accountInfo[(int)providerID].avatarURL))
			{
				constructionArgs.accountInfo[(int)providerID].avatarURL = kiAvatarURL;

				if(constructionArgs.accountInfo[(int)providerID].avatarStatus != AvatarStatus.Banned)
				{
					bool allInactive = true;
					for(int idx = 0; idx < AuthenProviderFactory.NUM_AUTHENTICATORS; ++idx)
					{
						if(constructionArgs.accountInfo[idx].avatarStatus == AvatarStatus.Active)
						{
							allInactive = false;
							break;
						}
					}

					if(allInactive)
					{
						constructionArgs.accountInfo[(int)providerID].avatarStatus = AvatarStatus.Active;
					}
				}
			}

			return Construct<T>(constructionArgs);
		}

		protected static T Construct<T>(ConstructionArgs a_constructionArgs) where T : PlayerHandle
		{
			// nonPublic allows the protected parameterless constructor. The virtual Construct then
			// lets a derived type extend the assignment.
			T instance = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
			instance.Construct(a_constructionArgs);

			return instance;
		}

		/// <summary>
		/// Returns Unknown on a transport failure or when no JSON was parsed. Otherwise it returns
		/// the raw "status" value. A non-success status is logged unless it appears in
		/// a_ignoredErrors: for example, status 208 with PlayerHandleTaken ignored is returned
		/// without logging.
		/// </summary>
		protected static PlayerHandleResult ParseResponse(OBMELIO.Request a_request, string a_service, out JObject a_response, params PlayerHandleResult[] a_ignoredErrors)
		{
			PlayerHandleResult playerHandleResult = PlayerHandleResult.Unknown;

			a_response = null;
			if (a_request.Status == OBMELIO.Status.Success)
			{
				a_response = a_request.json;
				if (a_response != null)
				{
					playerHandleResult = (PlayerHandleResult)a_response.Value<int>("status");
					if (playerHandleResult != PlayerHandleResult.Success)
					{
						if (a_ignoredErrors.IsNullOrEmpty() || System.Array.IndexOf<PlayerHandleResult>(a_ignoredErrors, playerHandleResult) < 0)
						{
							string statusMessage = a_response.Value<string>("statusMessage");
							Logger.LogError(SUBSYSTEM, string.Format("{2} returned error: ({0}) {1}", playerHandleResult, statusMessage, a_service));
						}
					}
				}
				else
				{
					Logger.LogError(SUBSYSTEM, string.Format("Failed to {0} with no response", a_service));
				}
			}
			else
			{
				Logger.LogError(SUBSYSTEM, string.Format("Failed to {2} with status ({0}) {1}", (int)a_request.Status, a_request.Status, a_service));
			}

			return playerHandleResult;
		}

		/// <summary>
		/// Only one instance runs at a time. The cache is cleared before the request, so a failed
		/// fetch leaves it empty and the next call fetches again.
		/// </summary>
		private static IEnumerator RequestAvatarImages(bool a_refresh)
		{
			if (sm_requestingAvailableAvatars)
			{
				yield break;
			}

			sm_requestingAvailableAvatars = true;

			//Make sure we don't have avatar image data and request it.
			if (a_refresh || sm_availableAvatars.IsNullOrEmpty())
			{
				sm_availableAvatars.Clear();

				var formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;

				formData.AddField("cid", cid);

				string url = PLAYER_HANDLE_SERVICE_URL + "getAvatarImageList";
				OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(url, cid, formData);

				while (request.isDone == false)
				{
					yield return null;
				}

				JObject response;

				PlayerHandleResult status = ParseResponse(request, "getAvatarImageList", out response);

				if (status == PlayerHandleResult.Success)
				{
					JArray avatars = response.Value<JArray>("result");

					if (avatars.IsNullOrEmpty() == false)
					{
						foreach (JToken image in avatars)
						{
							string avatarKey = image.Value<string>("avatarImageKey");
							string avatarURL = image.Value<string>("kiAvatarImageUrl");
							// The indexer means a repeated key keeps the last URL listed.
							sm_availableAvatars[avatarKey] = avatarURL;
						}
					}
				}
			}


			// The pending callbacks also run when no fetch was needed. They receive a read-only
			// view of the shared map and are then cleared, so each one fires once.
			if (OnAvailableAvatarsLoaded != null)
			{
				OnAvailableAvatarsLoaded(sm_availableAvatars.AsReadOnly());
				OnAvailableAvatarsLoaded = null;
			}

			sm_requestingAvailableAvatars = false;
		}

		/// <summary>
		/// Sends all identifiers in one comma-joined request. A null or empty input, a failed
		/// request or an empty result all give OnLoadComplete a null array. An unknown request type
		/// throws inside the coroutine.
		/// </summary>
		private static IEnumerator RequestPlayerHandles(LoadRequest a_requestType, string[] a_userIDs, Action<PlayerHandle[]> OnLoadComplete, AuthenProvider a_providerID = AuthenProvider.AP_UNSUPPORTED)
		{
			PlayerHandle[] results = null;

			if (a_userIDs.IsNullOrEmpty() == false)
			{
				var formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;

				formData.AddField("cid", cid);

				switch (a_requestType)
				{
				case LoadRequest.ByAccountID:
					// Lookup by account ID also tells the service which authenticator the IDs
					// belong to.
					formData.AddField("authenticator", a_providerID.GetDescription());
					formData.AddField("accountId", string.Join(",", a_userIDs));
					break;
				case LoadRequest.ByHandleID:
					formData.AddField("playerId", string.Join(",", a_userIDs));
					break;
				case LoadRequest.ByHandleName:
					formData.AddField("playerHandle", string.Join(",", a_userIDs));
					break;
				default:
					throw new ArgumentException(string.Format("Unknown request type '{0}'", a_requestType.ToString()));
				}

				string url = PLAYER_HANDLE_SERVICE_URL + "getAvatarInfo";
				var request = OBMELIO.RequestContentsWithTransaction(url, cid, formData);

				while (request.isDone == false)
				{
					yield return null;
				}

				JObject response = null;

				PlayerHandleResult status = ParseResponse(request, "getAvatarInfo", out response);

				if (status == PlayerHandleResult.Success)
				{
					JArray handles = response.Value<JArray>("result");

					if (handles.IsNullOrEmpty() == false)
					{
						List<PlayerHandle> resultsList = new List<PlayerHandle>();

						foreach (JToken handle in handles)
						{
							PlayerHandle playerHandle = CreateFromJSON(handle);
							if(playerHandle != null)
							{
								var local = UnityEngine.Social.localUser as IAuthUser;
								// The entry matching the local user's handle ID is rebuilt through
								// LocalPlayerHandle.CreateFromJSON, so that player's result
								// carries that type.
								if(local.playerHandle != null && local.playerHandle.id == playerHandle.id)
								{
									playerHandle = LocalPlayerHandle.CreateFromJSON(handle);
								}

								resultsList.Add(playerHandle);
							}
						}

						results = resultsList.ToArray();
					}
				}
			}

			if (OnLoadComplete != null)
			{
				OnLoadComplete(results);
			}
		}
	}
}
