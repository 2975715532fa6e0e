/*
 * Loads Unity assets from Resources by numeric ID, ref ID, object name or relative path. It uses
 * an AssetManifest to map those keys to paths, and an optional LocaleManifest to swap in localized
 * paths. Lookups resolve an ID to an AssetPath, then LoadAssetNoValidate localizes the path,
 * strips its extension, calls Resources.Load and converts the result to the requested type. Assets
 * stays null until Start or Initialize runs VerifyLoaded, so those must come before any lookup.
 * Client version and release are kept in PlayerPrefs per version and feed the bundle URL. The
 * define above keeps every Conditional("DEBUG_OUTPUT") log call, including LogError, in this file.
 */
#define DEBUG_OUTPUT

using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;

using UnityEngine;

using Platform;
using Platform.Logging;

using Logger = Platform.Logging.Logger;

public class AssetFactory : MonoBehaviour, ILoadAsset
{
	/// <summary>
	/// Normalized version/release pair: Version is trimmed and upper-cased, and a null or "r0"
	/// release becomes empty.
	/// </summary>
	public class ClientVersion
	{
		/// <summary>
		/// Builds a fresh instance from ClientConfig on every access, so it always reflects the
		/// current config values.
		/// </summary>
		public static ClientVersion ConfigVersion { get { return new ClientVersion(ClientConfig.Instance().Get<string>(AssetFactory.APP_VERSION_KEY), ClientConfig.Instance().Get<string>(AssetFactory.REVISION_KEY)); } }
		public static ClientVersion FromText(string a_versionRelease)
		{
			if (string.IsNullOrEmpty(a_versionRelease))
				return new ClientVersion(string.Empty, string.Empty);
			
			// Splits on spaces or '/' and drops empty pieces, e.g. "1.2.3/r45" gives Version
			// "1.2.3" and Release "r45"; any pieces after the second are ignored.
			string[] result = a_versionRelease.Split(new char[] { ' ', SEP }, StringSplitOptions.RemoveEmptyEntries);
			return new ClientVersion(result[0], (result.Length > 1) ? result[1] : string.Empty);
		}

		public const string RELEASE_KEY_PREFIX = "RK_";
		public const char SEP = '/';
		public string Version { get; private set; }
		public string Release { get; private set; }

		public ClientVersion(string a_version, string a_release)
		{
			Version = (a_version ?? string.Empty).Trim().ToUpper();
			Release = ((a_release != null) && (a_release != "r0")) ? a_release.Trim() : string.Empty;
		}

		public bool IsVersionEmpty { get { return (Version.Length == 0); } }
		public bool IsReleaseEmpty { get { return (Release.Length == 0); } }

		/// <summary>
		/// Stores Release under "RK_" plus Version, so each version keeps its own last release,
		/// which LocalVersion and IsUnpatched read back.
		/// </summary>
		public void SetLocalRelease()
		{
			PlayerPrefs.SetString(GetPlayerPrefReleaseKeyPrefix(), Release);
			PlayerPrefs.Save();
			LogStatus("Set local version to " + this);
		}

		/// <summary>
		/// True when no release has ever been stored for this version's key.
		/// </summary>
		public bool IsUnpatched
		{
			get
			{
				string key = GetPlayerPrefReleaseKeyPrefix();
				bool unpatched = !PlayerPrefs.HasKey(key);
				if (unpatched)
				{
					LogStatus("Version " + key + " is unpatched");
				}
				return unpatched;
			}
		}

		private string GetPlayerPrefReleaseKeyPrefix()
		{
			return RELEASE_KEY_PREFIX + Version;
		}

		/// <summary>
		/// Returns a new instance carrying the stored release, or this same instance when nothing
		/// is stored.
		/// </summary>
		public ClientVersion LocalVersion
		{
			get
			{
				string key = GetPlayerPrefReleaseKeyPrefix();
				string storedRelease;
				if (PlayerPrefs.HasKey(key))
				{
					storedRelease = PlayerPrefs.GetString(key);
					LogStatus("Last known release for version " + key + " = " + storedRelease);
					return new ClientVersion(Version, storedRelease);
				}

				LogStatus("Last release for version " + key + " is not known.");
				return this;
			}
		}

		public override string ToString()
		{
			// E.g. Version "1.2" with Release "r7" gives "1.2/r7"; with an empty release it gives
			// "1.2".
			return Version + (IsReleaseEmpty ? string.Empty : SEP + Release);
		}
	}

	public delegate void LoadDelegate(object a_pObject);

	public const string SCENE_LEVEL_PATH		= "Assets/Scenes/Levels/";
	public const string BUNDLES_FOLDER			= "Assets/Bundles/";
	public const string RESOURCES_FOLDER		= "Assets/Resources/";

	public const string ASSET_INCLUDE_NAME		= "AssetsToIncludeInBuilds";
	public const string ASSET_INCLUDE_PREFAB	= BUNDLES_FOLDER + "BuildRef/" + ASSET_INCLUDE_NAME + ".prefab";
	public const string CLIENT_VERSION			= "ClientVersion.txt";

	public const string BUNDLE_URL_KEY			= "BundleBaseURL";
	public const string CLIENT_VERSION_URL_KEY	= "ClientVersionURL";
	public const string APP_VERSION_KEY			= "AppVersion";
	public const string CLIENT_UPDATE_URL_KEY	= "ClientUpdateURL";
	public const string REVISION_KEY			= "Revision";

	private const string SUBSYSTEM = "AST_FAC";

	public virtual bool BundlesEnabled { get { return false; } }

	/// <summary>
	/// Keeps SetupLogging to a single run, because Start can be reached both from Unity and from
	/// OnCreateInstance, while Initialize runs every time.
	/// </summary>
	private bool m_started					= false;
	/// <summary>
	/// Static cache for WebVersion, filled lazily and shared by all instances.
	/// </summary>
	private static ClientVersion m_webVersion;

	public static string BundleBaseURL
	{
		get
		{
			// Fills the configured URL template's {0} with nothing, e.g. "base/{0}" becomes
			// "base/"; a missing config value yields an empty string.
			return string.Format(ClientConfig.Instance().Get<string>(BUNDLE_URL_KEY) ?? string.Empty, string.Empty);
		}
	}

	public static string BundleReleaseURL
	{
		get
		{
			// Fills the same template with the web release plus "/", e.g. release "r45" turns
			// "base/{0}" into "base/r45/", and with nothing when there is no release.
			return string.Format(ClientConfig.Instance().Get<string>(BUNDLE_URL_KEY), (WebVersion != null && !WebVersion.IsReleaseEmpty ? WebVersion.Release + "/" : string.Empty));
		}
	}

	public static ClientVersion WebVersion
	{
		get
		{
			// Computed once from the config version combined with the release stored locally;
			// later config changes are not picked up unless the setter replaces it.
			if (m_webVersion == null)
				m_webVersion = ClientVersion.ConfigVersion.LocalVersion;
			return m_webVersion;
		}
		
		protected set
		{
			m_webVersion = value;
		}
	}

	public AssetManifest Assets { get; protected set; }
	public LocaleManifest Locale { get; protected set; }

	public void Start()
	{
		if (m_started == false)
		{
			m_started = true;
			SetupLogging();
		}
		
		Initialize();
	}

	/// <summary>
	/// Loads the manifest if needed, then reapplies the saved locale, which also creates the
	/// LocaleManifest when none exists yet.
	/// </summary>
	public virtual void Initialize()
	{
		VerifyLoaded();
		SetLocalePreference(GetLocalePreference().DotNetIsoCode);
	}

	/// <summary>
	/// Returns true only when this call created and loaded the manifest, and false when it was
	/// already loaded.
	/// </summary>
	public bool VerifyLoaded()
	{
		if (Assets != null)
			return false;

		Assets = new AssetManifest();
		Assets.Load();

		return true;
	}

	/// <summary>
	/// Calls compile away outside the editor; in edit mode Start never runs, so this loads the
	/// manifest on demand.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public void VerifyEditModeAssets()
	{
		if (Application.isPlaying)
			return;

		VerifyLoaded();
	}

	public virtual bool IsAssetAvailable(int a_id)
	{
		return Assets.IsAssetAvailable(a_id);
	}

	public virtual bool IsAssetAvailable(AssetPath a_assetPath)
	{
		// An ID of 0 means "not found", a convention shared by every lookup below.
		return (Assets[a_assetPath] != 0);
	}

	public virtual bool IsAssetAvailableByObjectName(string a_name)
	{
		return (Assets.IDOfObjectName(a_name) != 0);
	}

	public virtual bool IsAssetAvailableByRefID(int a_refID)
	{
		return (Assets.IDOfRefID(a_refID) != 0);
	}

	public virtual int FindID(AssetPath a_assetPath, bool a_suppressErrors = false)
	{
		int id = Assets[a_assetPath];
		// A miss returns 0 either way; a_suppressErrors only skips the log line.
		if (id != 0 || a_suppressErrors)
			return id;

		LogStatus("FindIDByName(" + a_assetPath + "), failed to find ID by name.");
		return 0;
	}

	public int FindTID(AssetPath a_assetPath)
	{
		UnityEngine.Object obj = LoadAsset<UnityEngine.Object>(a_assetPath.FactoryPath);
		return GetTIDFromObject(obj);
	}

	/// <summary>
	/// Tries ITemplate first, then a TemplateID component on the GameObject or on a component's
	/// GameObject; returns 0 for null or untagged objects.
	/// </summary>
	public int GetTIDFromObject(UnityEngine.Object a_object)
	{
		ITemplate template = a_object as ITemplate;
		if (template != null)
			return template.TID;

		// The resources.load call returns a bare prefab GameObject, which is NOT equivalent to an instantiated object.
		GameObject gameObject = a_object as GameObject;
		if (gameObject == null)
		{
			Component component = a_object as Component;
			if (component != null)
				gameObject = component.gameObject;
		}

		if (gameObject != null)
		{
			TemplateID id = gameObject.GetComponent<TemplateID>();
			if (id != null)
				return id.TID;
		}

		return 0;
	}

	public virtual int FindIDByObjectName(string a_name, bool a_suppressErrors = false)
	{
		int id = Assets.IDOfObjectName(a_name);
		if (id != 0 || a_suppressErrors)
			return id;

		LogStatus("FindIDByObjectName(" + a_name + "), failed to find ID by name.");
		return 0;
	}

	public virtual int FindIDByRefID(int a_refID, bool a_suppressErrors = false)
	{
		int id = Assets.IDOfRefID(a_refID);
		if (id != 0 || a_suppressErrors)
			return id;

		LogStatus("FindIDByRefID(" + a_refID + "), failed to find ID by ref id.");
		return 0;
	}

	public virtual AssetPath FindAssetPath(int a_id, bool a_suppressErrors = false)
	{
		// Returns the entry's Path rather than the entry itself.
		AssetPath assetInfo = Assets[a_id];
		if (assetInfo != null || a_suppressErrors)
			return assetInfo == null ? null : assetInfo.Path;

		LogStatus("FindAssetByID( " + a_id + "), failed to find asset by ID.");
		return null;
	}

	public virtual T LoadAsset<T>(int a_id) where T : UnityEngine.Object
	{
		AssetPath assetPath = FindAssetPath(a_id);
		if (assetPath == null)
		{
			LogStatus("LoadAsset({0}) failed to find the ID.", a_id);
			return null;
		}

		return LoadAsset<T>(assetPath);
	}

	public T LoadAsset<T>(string a_asset) where T : UnityEngine.Object
	{
		// A "TID:" prefix routes to the ID lookup, e.g. "TID:42" loads ID 42; int.Parse throws if
		// the suffix is not a number.
		if (a_asset.StartsWith("TID:"))
			return LoadAsset<T>(int.Parse(a_asset.Substring("TID:".Length)));

		return LoadAsset<T>(new AssetPath(a_asset));
	}

	public virtual T LoadAsset<T>(AssetPath a_assetPath) where T : UnityEngine.Object 
	{
		// Validation only logs, so the load still proceeds with a bad path.
		ValidateLoadAssetPath(a_assetPath);
		return LoadAssetNoValidate<T>(a_assetPath, "LoadAsset");
	}

	public virtual T LoadAssetByRef<T>(int a_refID) where T : UnityEngine.Object
	{
		int id = FindIDByRefID(a_refID);
		if (id == 0)
		{
			LogStatus("LoadAssetByRef({0}) failed to find the Ref ID.", a_refID);
			return null;
		}

		return LoadAsset<T>(id);
	}

	protected virtual T LoadAssetNoValidate<T>(AssetPath a_assetPath, string a_callerName, bool localize = true) where T : UnityEngine.Object
	{
		// Resources.Load wants a path relative to a Resources folder with no extension, so the
		// extension is stripped after localizing.
		if (localize)
			a_assetPath = GetLocalizedAssetPath(a_assetPath);

		string resPath = a_assetPath.PathWithoutExtension;
		// Loads as a plain Object and converts afterwards, so a prefab can be requested directly
		// as one of its component types.
		T obj = ConvertToType<T>(UnityEngine.Resources.Load(resPath, typeof(UnityEngine.Object)));
		if (obj == null)
		{
			LogStatus("{0} found no asset named {1}", a_callerName, a_assetPath);
		}

		return obj;
	}

	/// <summary>
	/// Tries a direct cast first; if T is a Component type and the object is a GameObject, returns
	/// that component instead. a_silent only mutes the log for a failed GetComponent.
	/// </summary>
	public static T ConvertToType<T>(object a_object, bool a_silent = false) where T : class
	{
		if (a_object == null)
			return null;

		T obj = a_object as T;
		if (obj != null)
			return obj;
		
		// Conversion to a compatible component type is supported.
		if (!typeof(Component).IsAssignableFrom(typeof(T)))
			return null;

		GameObject gameObject = a_object as GameObject;
		if (gameObject == null)
			return null;
		
		T retVal = gameObject.GetComponent(typeof(T)) as T;
		if (!a_silent && retVal == null)
			LogStatus("Could not convert asset type " + a_object.GetType().Name + " to type " + typeof(T).Name);
		
		return retVal;
	}

	protected AssetPath GetLocalizedAssetPath(AssetPath a_assetPath)
	{
		// Falls back to the unlocalized path when there is no locale manifest or no localized
		// entry.
		if (Locale != null)
		{
			AssetPath localized = Locale.GetLocalizedAssetPath(a_assetPath);
			if (localized != null)
				return localized;
		}

		return a_assetPath;
	}

	protected static void ValidateLoadAssetPath(AssetPath a_assetPath)
	{
		// Logs, at status level, when a path starts with "Assets/" or has no extension.
		LogAssert(a_assetPath.IsAssetPath == false, "Request for asset {0} should be by relative path, not an explicit {1} path",
			a_assetPath, "Assets/");
		LogAssert(a_assetPath.HasExtension, "Extension is missing from asset {0}, may not be loadable from a bundle.",
			a_assetPath);
	}

	public virtual IEnumerator AsyncLoadAsset<T>(int a_id, LoadDelegate a_delegate) where T : UnityEngine.Object
	{
		AssetPath ap = FindAssetPath(a_id);
		if (ap == null)
		{
			LogStatus("AsyncLoadAsset({0}) failed to find the ID.", a_id);
			// Invokes the delegate with null on a miss, so callers get a callback whether or not
			// the ID resolves.
			if (a_delegate != null)
				a_delegate(null);

			yield break;
		}

		// Runs the path overload as a nested coroutine on this MonoBehaviour and waits for it.
		yield return StartCoroutine(AsyncLoadAsset<T>(ap, a_delegate));
	}

	public virtual IEnumerator AsyncLoadAsset<T>(AssetPath a_assetPath, LoadDelegate a_delegate = null) where T : UnityEngine.Object
	{
		ValidateLoadAssetPath(a_assetPath);

		AsyncOperation req = AsyncLoadAssetNoValidate<T>(a_assetPath);
		yield return req;
		T obj = GetAssetFromAsyncRequest<T>(req);
		if (obj == null)
		{
			LogStatus("AsyncLoadAsset found no asset named {0}", a_assetPath);
		}

		if (a_delegate != null)
			a_delegate(obj);
	}

	protected virtual AsyncOperation AsyncLoadAssetNoValidate<T>(AssetPath a_assetPath, bool localize = true) where T : UnityEngine.Object
	{
		if (localize)
			a_assetPath = GetLocalizedAssetPath(a_assetPath);

		string resPath = a_assetPath.PathWithoutExtension;
		// Unlike the synchronous path, this filters by typeof(T) in Unity itself, and the result
		// is not converted from GameObject to component.
		return UnityEngine.Resources.LoadAsync(resPath, typeof(T));
	}

	protected virtual T GetAssetFromAsyncRequest<T>(AsyncOperation a_request) where T : UnityEngine.Object
	{
		// Only a ResourceRequest is read here; any other operation type yields null.
		ResourceRequest rr = a_request as ResourceRequest;
		if (rr != null)
		{
			return rr.asset as T;
		}

		return null;
	}

	public virtual GameObject InstantiateAsset(int a_id)
	{
		AssetPath assetPath = FindAssetPath(a_id);
		if (assetPath == null)
		{
			LogStatus("InstantiateAsset({0}) failed to find the ID.", a_id);
			return null;
		}

		return InstantiateAsset(assetPath);
	}

	public virtual GameObject InstantiateAsset(AssetPath a_assetPath)
	{
		ValidateLoadAssetPath(a_assetPath);

		UnityEngine.Object original = LoadAssetNoValidate<UnityEngine.Object>(a_assetPath, "InstantiateAsset");
		if (original == null)
			return null;

		// The cast gives null when the asset is not a GameObject, e.g. a material.
		GameObject retVal = UnityEngine.Object.Instantiate(original) as GameObject;
		if (retVal != null)
			return retVal;

		LogStatus("InstantiateAsset failed to instantiate asset named {0}", a_assetPath);
		return null;
	}

	public virtual T InstantiateComponent<T>(int a_id) where T : Component
	{
		AssetPath assetPath = FindAssetPath(a_id);
		if (assetPath == null)
		{
			LogStatus("InstantiateAssetWithComponent({0}) failed to find the ID.", a_id);
			return null;
		}

		return InstantiateComponent<T>(assetPath);
	}

	public virtual T InstantiateComponent<T>(AssetPath a_assetPath) where T:Component
	{
		GameObject instantiatedObject = InstantiateAsset(a_assetPath);
		if (instantiatedObject == null)
			return null;

		T retVal = instantiatedObject.GetComponent<T>();
		if (retVal != null)
			return retVal;

		LogStatus("InstantiateAssetWithComponent failed to find component of type {1} on asset named {0}, destroying instantiated object", a_assetPath, typeof(T).Name);
		// Destroys the clone when it lacks the component, so no orphan instance stays in the
		// scene.
		UnityEngine.Object.Destroy(instantiatedObject);
		return null;
	}

	public LocaleManifest CreateLocaleManifest(LocIsoCode a_locale)
	{
		LocaleManifest manifest = new LocaleManifest(this, a_locale);		
		manifest.Load();
		// Locale is set before the culture change, so a failed SetLocale only logs and the new
		// manifest stays in use.
		Locale = manifest;
		if (!Singleton<KILocale>.Instance().SetLocale(a_locale))
		{
			LogError("Failed to set CurrentCulture (locale) to " + a_locale.DotNetIsoCode + " and it remains " + Singleton<KILocale>.Instance().Name);
		}
		return manifest;
	}

	public static LocIsoCode GetDefaultLocale()
	{
		LocaleManifest.LocaleRegistry choices = GetLocaleChoices();
		return LocIsoCode.FromUnitySystemLanguage(Application.systemLanguage, choices.DefaultEntry);
	}

	public static LocIsoCode GetLocalePreference()
	{
		LocaleManifest.LocaleRegistry choices = GetLocaleChoices();
		// The stored preference wins; otherwise the current KILocale name is used, and only if
		// both are empty is the device language used.
		string locale = PlayerPrefs.GetString("PreferredLocale", Singleton<KILocale>.Instance().Name);
		if (string.IsNullOrEmpty(locale))
		{
			// some platforms (and the editor) make it easy for us to obtain the device/user "device/desktop" language easily
			LocIsoCode defaultLocale = GetDefaultLocale();
			LogStatus("Defaulting to device language of " + Application.systemLanguage + " " + defaultLocale);
			return defaultLocale;
		}

		// Codes missing from this build's registry fall back to its default entry.
		return choices.FindByDotNetCode(locale) ?? choices.DefaultEntry;
	}

	public bool SetLocalePreference(string a_dotNetCode)
	{
		LocaleManifest.LocaleRegistry choices = GetLocaleChoices();
		LocIsoCode newLocale = choices.FindByDotNetCode(a_dotNetCode);
		if (newLocale == null)
		{
			// An unknown code falls back to the default locale, but the code as given is what is
			// saved to PlayerPrefs below.
			LogError("SetLocalePreference, given " + a_dotNetCode + " but not valid for this build, defaulting");
			newLocale = choices.DefaultEntry;
		}

		// Rebuilds the manifest and saves the preference only when the culture actually changes,
		// and returns true only then.
		if (Singleton<KILocale>.Instance().Name != newLocale.DotNetIsoCode)
		{
			LogStatus("SetLocalePreference, was " + Singleton<KILocale>.Instance().Name + " now " + newLocale.DotNetIsoCode + " [ISO " + newLocale.KIIsoCode + "]");
			CreateLocaleManifest(newLocale);
			PlayerPrefs.SetString("PreferredLocale", a_dotNetCode);
			PlayerPrefs.Save();
			return true;
		}

		// The culture already matches, so only make sure a manifest exists, e.g. on the first
		// Initialize.
		if (Locale == null)
			CreateLocaleManifest(newLocale);

		return false;
	}


#region statics

	/// <summary>
	/// Reads the registry from file on every call, with no caching.
	/// </summary>
	public static LocaleManifest.LocaleRegistry GetLocaleChoices()
	{
		return LocaleManifest.LocaleRegistry.FromFile();
	}

	public static AssetFactory Instance()
	{
		return Singleton<AssetFactory>.Instance();
	}

	/// <summary>
	/// Reruns Initialize. Unity also calls Reset in the editor when the component is added or
	/// reset.
	/// </summary>
	public void Reset()
	{
		Initialize();
	}

#endregion

#region private helpers

	protected AssetFactory()
	{
	}

	/// <summary>
	/// Raises the AST_FAC filter to DebugMed on each of the two named reactors that exist.
	/// </summary>
	private static void SetupLogging()
	{
		LogReactor debugReactor = Logger.FindReactor("LogDebug");
		if (debugReactor != null)
			debugReactor.AddFilter(SUBSYSTEM, LogLevel.DebugMed);
		LogReactor logReactor = Logger.FindReactor("Client.log");
		if (logReactor != null)
			logReactor.AddFilter(SUBSYSTEM, LogLevel.DebugMed);
	}

	/// <summary>
	/// Looks up the analytics type by name through reflection and calls its static Instance; does
	/// nothing if the type or the method is absent.
	/// </summary>
	private static void StartAnalytics()
	{
		Type analyticsType = Type.GetType("Platform.Analytics.Analytics");
		if (analyticsType != null)
		{
			MethodInfo instanceMethod = analyticsType.GetMethod("Instance", 
			                                                    BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			if (instanceMethod != null)
				instanceMethod.Invoke(null, null);
		}
	}
#endregion
	/// <summary>
	/// Runs the same startup as Start; m_started keeps logging setup to a single run.
	/// </summary>
	public void OnCreateInstance()
	{
		Start();
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void LogStatus(string a_format, params object[] a_args)
	{
		// Formats only when arguments are given, so a format string with braces but no arguments
		// is logged as is. Callers' arguments are not evaluated when DEBUG_OUTPUT is undefined.
		Logger.LogStatus(SUBSYSTEM, (a_args == null) || (a_args.Length == 0) ? a_format : string.Format(a_format, a_args));
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void LogAssert(bool a_assertCondition, string a_format, params object[] a_args)
	{
		// Logs only when the condition is false.
		if (!a_assertCondition)
		{
			LogStatus(a_format, a_args);
		}
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void LogWarning(string a_format, params object[] a_args)
	{
		Logger.LogWarning(SUBSYSTEM, (a_args == null) || (a_args.Length == 0) ? a_format : string.Format(a_format, a_args));
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void LogError(string a_format, params object[] a_args)
	{
		Logger.LogError(SUBSYSTEM, (a_args == null) || (a_args.Length == 0) ? a_format : string.Format(a_format, a_args));
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void LogErrorAssert(bool a_assertCondition, string a_format, params object[] a_args)
	{
		if (!a_assertCondition)
		{
			LogError(a_format, a_args);
		}
	}
}
