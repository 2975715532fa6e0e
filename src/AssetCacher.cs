/*
 * Keeps a singleton cache of loaded Unity assets keyed by integer TID, where each entry holds the
 * object, a time-to-live counter and a flush method. Assets enter the cache in two ways:
 * synchronous CacheAsset loads through AssetFactory on a miss, and the async coroutines route each
 * loaded object through AddToCache. String overloads strip an optional "TID:" prefix, parse the
 * number and hand off to the int versions. ClearCache ages every entry and flushes the expired
 * ones, while ClearItemFromCache flushes one entry at once. The instantiate and component helpers
 * all build on CacheAsset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class AssetCacher : MonoSingleton<AssetCacher>
{
	public delegate void AsyncLoadComplete();
	/// <summary>
	/// Picks how an expired entry is released: Remove only drops the reference, Destroy calls
	/// Object.Destroy, Unload calls Resources.UnloadAsset, and NeverFlush keeps the entry through
	/// every ClearCache.
	/// </summary>
	public enum FlushMethod
	{
		Remove,
		Destroy,
		Unload,
		NeverFlush
	}
	private class AssetCacherInfo
	{
		public int m_TID;
		/// <summary>
		/// Counts the ClearCache calls the entry survives; for example, a ttl of 2 drops to 1 on
		/// the first call and is flushed on the second.
		/// </summary>
		public int m_ttl;
		public FlushMethod m_FlushMethod;
		public Object m_object;
	}
	public const string SubSys = "AssetCacher";

	Dictionary<int, AssetCacherInfo> m_AssetCache = new Dictionary<int, AssetCacherInfo>();

	protected override bool DestroyGameObjectOnQuit
	{
		get
		{
			return true;
		}
	}


	/// <summary>
	/// Loads an asset and places it in the cache
	/// </summary>
	/// <param name="a_tid">globally unique identifier, should only be a positive integer</param>
	/// <param name="a_ttl">the default "forgotten" count</param>
	/// <param name="a_flushMethod">the method performed when the resource is flushed from cache</param>
	/// <returns>the cached asset</returns>
	public GameObject CacheAsset(int a_tid, int a_ttl = 1, FlushMethod a_flushMethod = FlushMethod.Remove)
	{
		return CacheAsset<GameObject>(a_tid, a_ttl, a_flushMethod);
	}

	public T CacheAsset<T>(int a_tid, int a_ttl = 1,
						   FlushMethod a_flushMethod = FlushMethod.Remove)
						   where T : Object
	{
		// A tid.NULL id returns null without touching AssetFactory or the cache.
		if (a_tid == tid.NULL)
		{
			return null;
		}
		
		//load asset if it is not already cached
		if (!m_AssetCache.ContainsKey(a_tid) ||
			m_AssetCache[a_tid].m_object == null)
		{
			// An entry whose object compares null, such as one Unity has destroyed, counts as a
			// miss. The reload then replaces the whole entry, with the new ttl and flush method.
			T loadedAsset = AssetFactory.Instance().LoadAsset<T>(a_tid);
			if (loadedAsset == null)
			{
				// A failed load leaves the cache unchanged.
				return null;
			}
			AssetCacherInfo info = new AssetCacherInfo();
			info.m_TID = a_tid;
			info.m_ttl = a_ttl;
			info.m_FlushMethod = a_flushMethod;
			info.m_object = loadedAsset;
			m_AssetCache[a_tid] = info;
		}
		else if (a_flushMethod == FlushMethod.NeverFlush)
			m_AssetCache[a_tid].m_FlushMethod = a_flushMethod;
		// On a hit, the old ttl is kept and the flush method changes only when NeverFlush is asked
		// for. The as-cast yields null if the cached object is not a T.
		return m_AssetCache[a_tid].m_object as T;
	}

	public GameObject CacheAsset(string s_tid, int a_ttl = 1, FlushMethod a_flushMethod = FlushMethod.Remove)
	{
		if (string.IsNullOrEmpty(s_tid))
		{
			return null;
		}
		if (s_tid.StartsWith("TID:"))
		{
			// "TID:123" becomes "123" before parsing.
			s_tid = s_tid.Remove(0, 4);
		}
		int tidVal = 0;
		// On parse failure, TryParse sets tidVal to 0.
		int.TryParse(s_tid, out tidVal);
		if (tidVal == tid.NULL)
		{
			Logger.LogError(SubSys, "trying to cache an asset not by TID " + s_tid);
			return null;
		}
		return CacheAsset(tidVal, a_ttl, a_flushMethod);
	}

	public IEnumerator CacheAssetAsync(int a_tid, int a_ttl = 1,
									   AssetFactory.LoadDelegate a_delegate = null)
	{
		// On a hit, the delegate gets the cached object at once, which may be null, and no load
		// starts.
		if (m_AssetCache.ContainsKey(a_tid))
		{
			if (a_delegate != null)
			{
				a_delegate(m_AssetCache[a_tid].m_object);
			}
			yield break;
		}
		AssetPath ap = AssetFactory.Instance().FindAssetPath(a_tid, false);
		// AsyncLoadAsset hands the result to AddToCache. That method keys the entry by the TID
		// read from the object, and the lookup below finds it only if that TID equals a_tid.
		yield return Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<GameObject>(ap, AddToCache), "AsyncLoadAsset");
		if (a_delegate != null)
		{
			Object loaded = null;
			AssetCacherInfo info;
			if (m_AssetCache.TryGetValue(a_tid, out info))
			{
				// Only ttl is overwritten, so the entry keeps the Remove flush method set by
				// AddToCache.
				info.m_ttl = a_ttl;
				loaded = info.m_object;
			}
			a_delegate(loaded);
		}
	}

	public IEnumerator CacheAssetAsync(string a_tid, int a_ttl = 1,
									   AssetFactory.LoadDelegate a_delegate = null)
	{
		if (string.IsNullOrEmpty(a_tid))
		{
			yield break;
		}
		if (a_tid.StartsWith("TID:"))
		{
			a_tid = a_tid.Remove(0, 4);
		}
		int tidVal = 0;
		int.TryParse(a_tid, out tidVal);
		if (tidVal == tid.NULL)
		{
			Logger.LogError(SubSys, "trying to cache an asset not by TID " + a_tid);
			yield break;
		}
		// Runs the int version as a nested coroutine, so the caller resumes only after the load
		// and delegate finish.
		yield return StartCoroutine(CacheAssetAsync(tidVal, a_ttl, a_delegate));
	}

	/// <summary>
	/// Determines whether the specified s_tid is cached.
	/// </summary>
	/// <returns><c>true</c> if the specified s_tid is cached; otherwise, <c>false</c>.</returns>
	/// <param name="s_tid">S tid.</param>
	public bool IsAssetCached(int s_tid)
	{
        // Stays true even when the cached object has since become null.
        return m_AssetCache.ContainsKey(s_tid);
	}
	
	public bool IsAssetCached(string s_tid)
	{
		if (string.IsNullOrEmpty(s_tid))
		{
			return false;
		}
		if (s_tid.StartsWith("TID:"))
		{
			s_tid = s_tid.Remove(0, 4);
		}
		int tidVal = 0;
		int.TryParse(s_tid, out tidVal);
		if (tidVal == tid.NULL)
		{
			Logger.LogError(SubSys, "trying to check cached asset not by TID " + s_tid);
			return false;
		}
		return m_AssetCache.ContainsKey(tidVal);
	}

	/// <summary>
	/// Decrements the ttl of all cached assets and flushes those that expired
	/// </summary>
	public void ClearCache()
	{
		// Keys are gathered first and removed afterwards, because changing a Dictionary while
		// enumerating it throws.
		List<int> removeList = new List<int>();
		List<int> destroyList = new List<int>();
		List<int> unloadList = new List<int>();

		//decrement ttl's and check for removal based on flush method
			foreach (KeyValuePair<int, AssetCacherInfo> kvp in m_AssetCache)
			{
				// Every entry is decremented, NeverFlush ones included, but NeverFlush entries are
				// never added to a flush list.
				--kvp.Value.m_ttl;
				if (kvp.Value.m_ttl <= 0)
				{
					switch (kvp.Value.m_FlushMethod)
					{
						case FlushMethod.Remove:
							removeList.Add(kvp.Key);
							break;
						case FlushMethod.Destroy:
							destroyList.Add(kvp.Key);
							break;
						case FlushMethod.Unload:
							unloadList.Add(kvp.Key);
							break;
						case FlushMethod.NeverFlush:
							//do noting, shouldn't have put it in the cache in the first place
							break;
					}
				}
			}
			foreach (int id in removeList)
			{
				if (m_AssetCache.ContainsKey(id))
				{
					AssetCacherInfo info = m_AssetCache[id];
					info.m_object = null;
					m_AssetCache.Remove(id);
				}
			}
			foreach (int id in destroyList)
			{
				Object asset = m_AssetCache[id].m_object;
				if (asset != null)
				{
					// Destroy suits objects created at runtime. Unload, further down, releases
					// assets loaded from Resources.
					Destroy(asset);
				}
				if (m_AssetCache.ContainsKey(id))
				{
					AssetCacherInfo info = m_AssetCache[id];
					info.m_object = null;
					m_AssetCache.Remove(id);
				}
			}
			foreach (int id in unloadList)
			{
				Object asset = m_AssetCache[id].m_object;
				if (asset != null)
				{
					Resources.UnloadAsset(asset);
				}
				if (m_AssetCache.ContainsKey(id))
				{
					AssetCacherInfo info = m_AssetCache[id];
					info.m_object = null;
					m_AssetCache.Remove(id);
				}
			}

		//call GC
		System.GC.Collect();
	}

	/// <summary>
	/// Flushes one entry straight away, whatever its ttl. A NeverFlush entry returns early and
	/// stays cached.
	/// </summary>
	public void ClearItemFromCache(int a_tid)
	{
		if (!m_AssetCache.ContainsKey(a_tid))
		{
			return;
		}
		AssetCacherInfo info = m_AssetCache[a_tid];

		switch (info.m_FlushMethod)
		{
			case FlushMethod.Remove:
				// Only the reference is dropped; the asset itself is left for the garbage
				// collector.
				info.m_object = null;
				break;
			case FlushMethod.Destroy:
				if (info.m_object != null)
				{
					Destroy(info.m_object);
				}
				break;
			case FlushMethod.Unload:
				if (info.m_object != null)
				{
					Resources.UnloadAsset(info.m_object);
				}
				break;
			case FlushMethod.NeverFlush:
				//do noting, shouldn't have put it in the cache in the first place
				return;
		}

		m_AssetCache.Remove(a_tid);
	}

	public void CacheAssetsAsync(List<int> a_assets, int a_ttl = 1,
								 AsyncLoadComplete a_callback = null,
								 FlushMethod a_flushMethod = FlushMethod.Remove)
	{
		if (a_assets == null || a_assets.Count == 0)
		{
			return;
		}
		StartCoroutine(CacheAssetsAsyncCR(a_assets, a_ttl, a_callback, a_flushMethod));
	}

	IEnumerator CacheAssetsAsyncCR(List<int> a_assets, int a_ttl, AsyncLoadComplete a_callback, FlushMethod a_flushMethod = FlushMethod.Remove)
	{
		// Loading runs at low background priority. The old priority is restored only after the
		// whole list and the callback finish.
		ThreadPriority currPriority = Application.backgroundLoadingPriority;
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		foreach (int tidVal in a_assets)
		{
			// NULL ids and ids with no asset path are skipped silently, and the callback still
			// fires at the end.
			if (tidVal == tid.NULL)
			{
				continue;
			}

			AssetPath ap = AssetFactory.Instance().FindAssetPath(tidVal, false);
			if (ap == null)
			{
				continue;
			}
			IEnumerator coroutine = AssetFactory.Instance().AsyncLoadAsset<GameObject>(ap, AddToCache);
			if (coroutine != null)
			{
				yield return StartCoroutine(coroutine);
				// Overwrites the defaults AddToCache wrote (ttl 1, Remove) with the values asked
				// for, but only when the load produced a live object.
				if (m_AssetCache.ContainsKey(tidVal) &&
					 m_AssetCache[tidVal].m_object != null)
				{
					m_AssetCache[tidVal].m_ttl = a_ttl;
					m_AssetCache[tidVal].m_FlushMethod = a_flushMethod;
				}
			}
		}
		if (a_callback != null)
		{
			a_callback();
		}
		Application.backgroundLoadingPriority = currPriority;
	}

	/// <summary>
	/// Builds a fresh entry, with ttl 1 and the Remove flush method, for any UnityEngine.Object. It
	/// replaces whatever was stored under the same TID.
	/// </summary>
	private void AddToCache(object a_obj)
	{
		Object obj = a_obj as Object;
		if (obj != null)
		{
			AssetCacherInfo info = new AssetCacherInfo();
			GameObject gameObj = obj as GameObject;
			TemplateObject templateObj = obj as TemplateObject;
			if (gameObj != null)
			{
				// An object that is neither a GameObject nor a TemplateObject keeps the int
				// default of 0 as its key.
				info.m_TID = (int)gameObj.GetComponent<TemplateID>();
			}
			else if (templateObj != null)
			{
				info.m_TID = templateObj.TID;
			}
			info.m_FlushMethod = FlushMethod.Remove;
			info.m_object = obj;
			info.m_ttl = 1;
			m_AssetCache[info.m_TID] = info;
		}
	}

	/// <summary>
	/// Caches and Instantiates the GameObject at the asset pat
	/// </summary>
	/// <param name="a_tid">A tid.</param>
	public GameObject InstantiateGameObject(int a_tid)
	{
		//create a gameObject from the TID
		GameObject gameObj = CacheAsset(a_tid);
		if (gameObj == null)
		{
			return null;
		}

		// Returns a new copy; the cached original stays in the cache under its ttl.
		return GameObject.Instantiate(gameObj);
    }

	public T InstantiateComponent<T>(int a_id) where T : Component
	{
		GameObject asset = CacheAsset(a_id);

		if (asset == null)
		{
			return null;
		}
		GameObject instGameObj = Instantiate(asset);

		if (instGameObj == null)
		{
			return null;
		}
		T comp = instGameObj.GetComponent<T>();

		if (comp != null)
		{
			return comp;
		}
		Logger.LogStatus(SubSys, "InstantiateAssetWithComponent failed to find component of type " + typeof(T).Name +
						 " on asset named " + asset.name + ", destroying instantiated object");

		// An instance without the requested component is destroyed, so nothing stray is left in
		// the scene.
		Destroy(instGameObj);
		return null;
	}

	/// <summary>
	/// Returns the component on the cached asset itself, not on a copy, so changes to it affect
	/// later instances.
	/// </summary>
	public T CacheComponent<T>(int a_id) where T : Component
	{
		GameObject asset = CacheAsset(a_id);

		if (asset == null)
		{
			return null;
		}

		T comp = asset.GetComponent<T>();

		if (comp != null)
		{
			return comp;
		}
		Logger.LogStatus(SubSys, "CacheComponent failed to find component of type " + typeof(T).Name +
						 " on asset named " + asset.name + ", destroying instantiated object");

		return null;
	}
}
