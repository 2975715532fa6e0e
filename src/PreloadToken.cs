/*
 * Drives a staged preload of a list of pooled assets, doing one step of work per call to LoadStep,
 * which returns true while it has more work to do. Each asset is fetched from the pool's asset
 * cache and loaded, then expanded into a pool instance whose baked textures are requested. That
 * instance stays in m_configuring until its textures finish, and is then pushed back to the pool.
 * Unload reverses the expansions with Shrink. Tokens that are finalized without Unload are queued
 * and unloaded later from Runnable's update.
 */
using System.Collections.Generic;
using System;
using Platform.Utility;

public class PreloadToken
{
    public enum LoadState
    {
        QUEUED,
        LOADING,
        LOADED,
        UNLOADED,
        FAILED,
        CANCELED
    }

    ObjectPool              m_pool;
    List<BakedTexture>      m_loadingTextures = new List<BakedTexture>();
    /// <summary>
    /// The asset being loaded; it is kept across calls while it is still Loading, so the fetch and
    /// Load run only once per asset.
    /// </summary>
    PoolAssetRef            m_asset;
    UnityEngine.GameObject  m_configuring;
    bool                    m_configuringObject;
    /// <summary>
    /// Number of AssetIDs expanded so far; it is both the index of the next asset and the count
    /// that Unload shrinks.
    /// </summary>
    int                     m_loadedObjs;

    public event Action OnLoaded;
    public event Action<BakedTexture> ConfigureTexture;

    // Tokens dropped without Unload: the finalizer queues them and the main thread's update
    // unloads them, as the pool must not be touched from the finalizer thread.
    static SyncQueue<PreloadToken> s_finalized = new SyncQueue<PreloadToken>();

    static PreloadToken()
    {
        // Hooked once for the type, so the queue of finalized tokens is drained on every update.
        Runnable.OnUpdate += UnloadFinalized;
    }
    public PreloadToken(ObjectPool a_pool, string a_tokenID, List<uint> a_assetIDs)
    {
        m_pool      = a_pool;
        TokenID     = a_tokenID;
        AssetIDs    = a_assetIDs;
        Status      = LoadState.QUEUED;
    }
    ~PreloadToken()
    {
        s_finalized.LockEnqueue(this);
    }
    public List<uint> AssetIDs { get; private set; }
    public string TokenID { get; private set; }
    public LoadState Status { get; private set; }
    public bool Loaded { get { return (Status == LoadState.LOADED); } }
    
    public void ResetCallbacks()
    {
        OnLoaded          = null;
        ConfigureTexture  = null;
    }

    /// <summary>
    /// Example with AssetIDs {7, 9}: the first call moves QUEUED to LOADING and starts loading
    /// asset 7. Later calls return true until it finishes, then expand it and set m_loadedObjs to
    /// 1. Asset 9 goes the same way. The call that finds m_loadedObjs at 2 sets LOADED, raises
    /// OnLoaded and returns false.
    /// </summary>
    public bool LoadStep()
    {
        // Only QUEUED is promoted; LOADED, FAILED, CANCELED and UNLOADED return false without
        // doing any work.
        if (Status != LoadState.LOADING)
        {
            if (Status == LoadState.QUEUED)
            {
                Status = LoadState.LOADING;
            }
            else
            {
                return false;
            }
        }
        //  first, load textures
        while (m_loadingTextures.Count > 0)
        {
            //  texture is already complete (i.e. missing from character)
            if (m_loadingTextures[m_loadingTextures.Count - 1].Initialized && 
                !m_loadingTextures[m_loadingTextures.Count - 1].Requested)
            {
                // The scan works from the end so RemoveAt shifts nothing; the first texture still
                // pending ends this step.
                m_loadingTextures.RemoveAt(m_loadingTextures.Count - 1);
            }
            else  //  wait for this to finish loading this frame
            {
                return true;
            }
        }
        // Reached only once no textures are pending, so the previous instance is pushed back
        // before the next one is expanded.
        if (m_configuringObject && m_loadingTextures.Count == 0)
            OnDoneConfiguring();

        if (m_loadedObjs >= AssetIDs.Count)
        {
            Status = LoadState.LOADED;
            if (OnLoaded != null)
                OnLoaded();
            return false;
        }

        uint pooledObjID = AssetIDs[m_loadedObjs];
        if (m_asset == null)
        {
            m_asset = m_pool.AssetCache.GetAsset(pooledObjID);
            if (m_asset == null || !m_asset.Load())
            {
                Status = LoadState.FAILED;
                Unload();
                return false;
            }
            //else, continue loading
        }

        if (m_asset.Loading) //  wait til this is done.
        {
            return true;
        }

        if (m_asset.FailedToLoad)
        {
            Status = LoadState.FAILED;
            Unload();
            return false;
        }

        //  next, configure pooled object
        m_asset = null;

        // On failure, Unload still shrinks the m_loadedObjs assets already expanded.
        if (!m_pool.Expand(pooledObjID, TokenID, out m_configuring))
        {
            Status = LoadState.FAILED;
            Unload();
            return false;
        }

        m_configuringObject = true;

        List<BakedTexture> configTextures = new List<BakedTexture>();
        PoolUtility.GetTextures(m_configuring, configTextures);
        foreach (BakedTexture btex in configTextures)
        {
            // Handlers see each texture before its state is checked, so anything they change
            // affects whether it is requested.
            if (ConfigureTexture != null)
                ConfigureTexture(btex);

            if (!btex.Initialized || btex.Requested)
            {
                if (!btex.Requested)
                    btex.RequestTexture();  //  start the texture download if it hasn't been.
                m_loadingTextures.Add(btex);
            }
        }
        if (m_loadingTextures.Count == 0)
            OnDoneConfiguring();

        // The object is counted before its textures finish, so Unload will shrink it even if it is
        // cancelled mid-configure.
        m_loadedObjs++;
        return true;
    }
    public void Unload()
    {
        switch (Status)
        {
            case LoadState.QUEUED:
            case LoadState.LOADING:
                Status = LoadState.CANCELED;
                break;
            case LoadState.LOADED:
                Status = LoadState.UNLOADED;
                break;
            case LoadState.UNLOADED:
                return;
            // FAILED keeps its status but still cleans up; a second call finds m_loadedObjs at 0
            // and the flag clear, so it does nothing more.
            case LoadState.FAILED:
                break;
            case LoadState.CANCELED:
                return;
        }
        m_loadingTextures.Clear();
        if (m_configuringObject)
            OnDoneConfiguring();

        for (int i = 0; i < m_loadedObjs; ++i)
        {
            m_pool.Shrink(AssetIDs[i], TokenID);
        }
        m_asset       = null;
        m_loadedObjs  = 0;
    }

    static void UnloadFinalized()
    {
        while (!s_finalized.LockQueueEmpty())
        {
            s_finalized.LockDequeue().Unload();
        }
    }

    void OnDoneConfiguring()
    {
        m_pool.Push(m_configuring);
        m_configuring       = null;
        m_configuringObject = false;
    }
}
