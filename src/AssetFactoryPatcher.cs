using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The asset factory with content unlocked by code and loaded by bundle. Bundles are off in this
/// build (AssetFactory.BundlesEnabled): all assets are in Resources, so nothing needs patching and
/// a bundle counts as loaded once it is asked for. Unlock codes are kept in PlayerPrefs.
/// </summary>
public class AssetFactoryPatcher : AssetFactory
{
	public class BundleSet
	{
		private readonly HashSet<string> m_loaded = new HashSet<string>();

		public IEnumerator LoadBundle(string a_bundleName, bool a_loadDependencies, bool a_async)
		{
			m_loaded.Add(a_bundleName);
			yield break;
		}

		public bool IsBundleLoaded(string a_bundleName)
		{
			return m_loaded.Contains(a_bundleName);
		}

		public IEnumerator LoadBundleForScene(string a_sceneName)
		{
			yield break;
		}
	}

	private const string UNLOCK_CODES_KEY = "UnlockCodes";

	public static bool UseBundles
	{
		get { return Instance().BundlesEnabled; }
	}

	private readonly BundleSet m_bundles = new BundleSet();

	public BundleSet Bundles
	{
		get { return m_bundles; }
	}

	public IEnumerable<string> UnlockCodes
	{
		get { return PlayerPrefs.GetString(UNLOCK_CODES_KEY, string.Empty).Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries); }
	}

	public static new AssetFactoryPatcher Instance()
	{
		return AssetFactory.Instance() as AssetFactoryPatcher;
	}

	public void AddUnlockCodes(IEnumerable<string> a_unlockCodes)
	{
		PlayerPrefs.SetString(UNLOCK_CODES_KEY, string.Join(",", UnlockCodes.Union(a_unlockCodes ?? new string[0]).ToArray()));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// True when bundles are in use and a code's content is not yet loaded.
	/// </summary>
	public bool IsPatchingNeeded(IEnumerable<string> a_unlockCodes)
	{
		return UseBundles && a_unlockCodes.Any(a_code => !Bundles.IsBundleLoaded(a_code));
	}
}
