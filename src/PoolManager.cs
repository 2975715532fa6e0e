using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Platform.Utility;

/// <summary>
/// Object pool management. Clients require effects, projectiles and models:
/// request pool objects by their respective template ID or pre-load objects using the token system.
/// </summary>
public class PoolManager
{
    /// <summary>
    /// Indicates whether the reap timer is running.
    /// </summary>
    /// <value><c>true</c> if timer is running; otherwise, <c>false</c>.</value>
    private bool TimerRunning
    {
        // Runs while the reap timer ID is non-empty; Destroy nulls it after cancelling.
        get { return !String.IsNullOrEmpty(m_reapTimerID); }
    }

    /// <summary>
    /// Called when the Unity environment is reloaded and all objects are destroyed
    /// </summary>
    public void OnLevelWasLoaded()
    {
        if (m_pool != null)
        {
            m_pool.OnLevelWasLoaded();
        }
    }

    /// <summary>
    /// Sets the size of the asset cache.
    /// </summary>
    /// <param name="a_cacheSize">The number of assets to cache.</param>
    public void SetCacheSize(int a_cacheSize)
    {
        if (m_pool != null)
        {
            m_pool.AssetCache.SetCacheSize(a_cacheSize);
        }
    }

    /// <summary>
    /// Clears the cached assets.
    /// The assets in the cache are cleared even if any object pool is using the assets.
    /// This stops all asset retrieval operations and invalidates existing entries in the cache.
    /// </summary>
    public void ClearCache()
    {
        if (m_pool != null)
        {
            m_pool.AssetCache.ClearCache();
        }
    }

    /// <summary>
    /// Destroy the pool
    /// </summary>
    public void Destroy()
    {
        // Pending delayed returns are flushed while the pool still exists, so their objects are
        // pushed instead of destroyed.
        ReturnAllDelayed();

        if (TimerRunning)
        {
            Runnable.Cancel(m_reapTimerID);
            m_reapTimerID = null;
        }

        if (m_pool != null)
        {
            m_pool.Destroy();
            m_pool = null;
        }
    }

    private UnityEngine.Coroutine m_preloadCoroutine;

    /// <summary>
    /// Preloads the specified list of templates for a token and calls the action after loading completes.
    /// </summary>
    /// <param name="a_tokenID">Token for authenticating preload requests. Must be globally unique.</param>
    /// <param name="a_templateList">List of template. IDs</param>
    /// <param name="a_onLoadAction">Action triggered after all of the templates have been loaded.</param>
    public PreloadToken Preload(string a_tokenID, List<uint> a_templateList, Action a_onLoadAction)
    {
        // Empty requests yield no token and no callback is ever invoked.
        if (a_templateList == null || a_templateList.Count == 0)
        {
            return null;
        }
        var loadToken = new PreloadToken(m_pool, a_tokenID, a_templateList);
        loadToken.OnLoaded += a_onLoadAction;
        // The token is queued; its loading happens in the coroutine spread over frames.
        m_preloaders.Add(loadToken);

        StartPreloaderCoroutine();

        return loadToken;
    }

    /// <summary>
    /// Requests an object from the pool.
    /// </summary>
    public GameObject RequestObject(int a_templateID, Transform a_parent = null, Vector3? a_vLocation = null, bool a_canCreate = false)
    {
        return RequestObject((uint)a_templateID, a_parent, a_vLocation, a_canCreate);
    }

    /// <summary>
    /// Requests an object from the pool.
    /// </summary>
    public GameObject RequestObject(uint a_templateID, Transform a_parent = null, Vector3? a_vLocation = null, bool a_canCreate = false)
    {
        if (tid.IsNull(a_templateID))
        {
            return null;
        }
        // Objects marked high priority are always creatable, even if the caller did not allow it.
        return m_pool.Pop(a_templateID, a_parent, a_vLocation, a_canCreate || IsHighPriority(a_templateID));
    }

    /// <summary>
    /// Overload of RequestObject for ones outside concerned about caching
    /// </summary>
    public GameObject RequestObject(GameObject a_prefab, Transform a_parent = null, Vector3? a_vLocation = null, bool a_canCreate = false)
    {
        if (a_prefab == null)
        {
            return null;
        }
        return RequestObject(PoolUtility.GetTemplateID(a_prefab), a_parent, a_vLocation, a_canCreate);
    }

    /// <summary>
    /// Return a pool object after a delay. This does not guarentee that the object's lifepan was that long.
    /// Multiple calls while the timer is running are ignored.
    /// </summary>
    /// <param name="a_object">Object to return to the pool.</param>
    /// <param name="a_fDelay">Length of delay in seconds.</param>
    public void ReturnObjectDelayed(GameObject a_object, float a_fDelay = 0.5f)
    {
        // Unity null check, so destroyed objects are also ignored.
        if (!a_object)
        {
            return;
        }

        TimedReturnObject existing;
        if (m_timedReturnMap.TryGetValue(a_object, out existing) && existing != null)
        {
            // ignore new requests if there is an existing request
            return;
        }
        // The constructor is relied on to register itself through RegisterTimedReturn.
        new TimedReturnObject(a_object, a_fDelay);
    }

    /// <summary>
    /// Register a _TIMED RETURN OPERATION_ associated with a GameObject that is using a timer.
    /// </summary>
    /// <param name="a_timedReturn">Instance of a TimedReturn object.</param>
    /// <param name="a_object">GameObject being returned.</param>
    public void RegisterTimedReturn(TimedReturnObject a_timedReturn, GameObject a_object)
    {
        if (a_timedReturn == null || a_object == null)
        {
            return;
        }
        m_timedReturnMap[a_object] = a_timedReturn;
    }

    /// <summary>
    /// Force all pending timed return operations to trigger now.
    /// </summary>
    public void ReturnAllDelayed()
    {
        // The map is swapped first because triggering returns can modify it during iteration.
        var mapTmp = m_timedReturnMap;
        m_timedReturnMap = new Dictionary<GameObject, TimedReturnObject>();
        foreach (var pair in mapTmp)
        {
            pair.Value.ForceTrigger();
        }
    }

    /// <summary>
    /// Return a pool object.
    /// </summary>
    /// <param name="a_object">Object to return to the pool.</param>
    public void ReturnObject(GameObject a_object)
    {
        TimedReturnObject timedReturn;
        // Cancels the pending timer so the object is not pushed a second time later.
        if (m_timedReturnMap.TryGetValue(a_object, out timedReturn) && timedReturn != null)
        {
            timedReturn.StopTimer();
            m_timedReturnMap.Remove(a_object);
        }
        // m_pool is null after Destroy, so this must not be called then.
        m_pool.Push(a_object);
    }

    /// <summary>
    /// Determines whether the specified template ID should be cached at high priority.
    /// </summary>
    /// <param name="a_templateID">The template ID.</param>
    /// <returns><c>true</c> if high priority caching is requested; otherwise, <c>false</c>.</returns>
    public bool IsHighPriority(uint a_templateID)
    {
        bool result;
        if (!m_priorityMap.TryGetValue(a_templateID, out result))
        {
            result = UpdateHighPriority(a_templateID);
        }
        return result;
    }

    /// <summary>
    /// Updates the high priority cache information.
    /// </summary>
    /// <returns><c>true</c> if high priority caching is requested; otherwise, <c>false</c>.</returns>
    /// <param name="a_templateID">The template ID.</param>
    private bool UpdateHighPriority(uint a_templateID)
    {
        bool result = false;
        if (!m_priorityMap.TryGetValue(a_templateID, out result))
        {
            GameObject baseAsset = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>((int)a_templateID, 1, AssetCacher.FlushMethod.Remove);
            result = baseAsset != null && baseAsset.GetComponent<HighPriorityPoolObject>() != null;
            // Results are cached, including negative ones, so each asset is checked once.
            m_priorityMap.Add(a_templateID, result);

            // update the parent prefab TIDs too
            if (baseAsset)
            {
                uint tid = (uint)AssetFactory.Instance().FindIDByObjectName(baseAsset.name, true);
                // The name-derived ID and the component ID also receive the result, matching the
                // aliases AddNode creates.
                if (tid != a_templateID && (m_priorityMap.ContainsKey(tid) == false))
                {
                    m_priorityMap.Add(tid, result);
                }
                else
                {
                    uint templateID = (uint)(baseAsset.GetComponent<TemplateID>());
                    // The component ID is only checked when the name ID is the same or already
                    // known.
                    if (templateID != 0 &&
                        templateID != a_templateID &&
                        (m_priorityMap.ContainsKey(templateID) == false))
                    {
                        m_priorityMap.Add(templateID, result);
                    }
                }
            }
        }
        return result;
    }

    #region Preloading
    private List<PreloadToken> m_preloaders = new List<PreloadToken>();

    /// <summary>
    /// Initiate the preload coroutine operation.
    /// </summary>
    private void StartPreloaderCoroutine()
    {
        // do not start a second coroutine
        if (m_preloadCoroutine != null)
        {
            return;
        }
        // Only one coroutine runs; tokens added later join its list.
        m_preloadCoroutine = Runnable.Run(PreloadStep(), "PreloadStep");
    }

    /// <summary>
    /// Preload incrementally using Unity's IEnumerator-based approach to spreading processing over multiple frames.
    /// </summary>
    private IEnumerator PreloadStep()
    {
        // Waits a frame so Preload calls made in the same frame share this pass.
        yield return null; // give up a frame to allow the rest of the preload calls to register -- avoids _BREAKAGE_

        var timer = new Stopwatch();
        while (m_preloaders.Count > 0)
        {
            timer.Stop();
            timer.Reset();
            timer.Start();
            int idx = 0;
            while (idx < m_preloaders.Count)
            {
                // Yields after about 10 ms of work so preloading does not stall a frame.
                if (timer.ElapsedMilliseconds > 10)
                {
                    // if too much time has passed give up a frame
                    yield return null;
                    timer.Stop();
                    timer.Reset();
                    timer.Start();
                }

                // do attempt to continue incremental loading for this preload object
                // if this preload operation requires further processing then advance the index to the next one. otherwise, remove it from the list.
                // this method is O(1) when the last object is removed.
                if (m_preloaders[idx].LoadStep())
                {
                    idx++;
                }
                else
                {
                    m_preloaders.RemoveAt(idx);
                }
            }
            // Yields between passes so each token progresses at most once per frame, even with
            // time left.
            yield return null;
        }
        // Cleared so the next Preload starts a new coroutine.
        m_preloadCoroutine = null;
    }
    #endregion

    #region Reap Operations
    private string m_reapTimerID;

    /// <summary>
    /// Reap the object pool to shrink the resource.
    /// </summary>
    public void ReapPool()
    {
        m_pool.Reap();
    }
    #endregion

    /// <summary>
    /// Determines whether the object referenced by the specified TID has been previously preloaded.
    /// </summary>
    /// <returns><c>true</c> if the object referenced by the specified TID has been preloaded; otherwise, <c>false</c>.</returns>
    /// <param name="a_tid"></param>
    public bool HasPreloaded(int a_tid)
    {
        return m_pool.HasPreloaded((uint)a_tid);
    }

    /// <summary>
    /// Determines whether the object referenced by the specified TID has been previously preloaded.
    /// </summary>
    /// <returns><c>true</c> if the object referenced by the specified TID has been preloaded; otherwise, <c>false</c>.</returns>
    /// <param name="a_tid"></param>
    public bool HasPreloaded(uint a_tid)
    {
        return m_pool.HasPreloaded(a_tid);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PoolManager"/> class.
    /// </summary>
    public PoolManager()
    {
        // reap the pool every so often
        float interval;
        if (SystemProfile.LowMemory)
        {
             // Low-memory devices reap every 10 seconds, others every 15.
             interval = 10;
        }
        else
        {
            interval = 15;
        }

        m_reapTimerID = GameUtils.AddTimer(ReapPool, "ReapPool", interval, true, -1f, false);
    }

    private ObjectPool m_pool = new ObjectPool();
    private Dictionary<GameObject, TimedReturnObject> m_timedReturnMap = new Dictionary<GameObject, TimedReturnObject>();
    /// <summary>
    /// Per instance, so a new manager re-examines priorities.
    /// </summary>
    private Dictionary<uint, bool> m_priorityMap = new Dictionary<uint, bool>(); // should not be static since we destroy pool from time to time
}
