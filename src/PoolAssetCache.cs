using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// LRU cache of object pool assets. This is mainly intended for assets in Resources, AssetBundles and EnvCore.
/// </summary>
public class PoolAssetCache
{
    /// <summary>
    /// Gets or sets the cache size.
    /// </summary>
    /// <value>The size of the cache.</value>
    public int CacheSize
    {
        // At least 1; SetCacheSize enforces the minimum.
        get { return m_cacheSize; }
        set { SetCacheSize(value); }
    }

    /// <summary>
    /// Gets the specified asset from the cache. If the asset is not in the cache then it is
    /// added to it.
    /// </summary>
    /// <returns>A cached asset if available; otherwise newly cached asset.</returns>
    /// <param name="a_tid">The template ID for the asset.</param>
    public PoolAssetRef GetAsset(uint a_tid)
    {
        // null assets cannot be retrieved
        if (tid.IsNull(a_tid))
        {
            // Null template IDs are never cached.
            return null;
        }

        // find and move any existing asset to the front of the list
        PoolAssetRef result = null;
        // Linear search; the cache is small enough that this stays cheap.
        for (var elem = m_assets.First; elem != null; elem = elem.Next)
        {
            if (elem.Value.TID == a_tid)
            {
                result = elem.Value;
                // A found entry is unlinked so AddFirst can move it to the most-recently-used end.
                m_assets.Remove(elem);
                break;
            }
        }

        // create a new asset and potentially bump an LRU asset from the list
        if (result == null)
        {
            result = new PoolAssetRef(a_tid);
            // The least recently used entry is evicted only for a new entry, and it is not
            // cleared, so existing holders keep using it.
            if (m_assets.Count >= m_cacheSize)
            {
                m_assets.RemoveLast();
            }
        }

        // move the asset to the front or add it to the list for the first time.
        m_assets.AddFirst(result);
        return result;
    }

    /// <summary>
    /// Set the size of the LRU cache.
    /// </summary>
    /// <param name="a_cacheSize">Number of objects to cache.</param>
    public void SetCacheSize(int a_cacheSize)
    {
        // Sizes below one become one, so the cache always holds the latest asset.
        m_cacheSize = Math.Max(1, a_cacheSize);
        while (m_assets.Count > m_cacheSize)
        {
            m_assets.RemoveLast();
        }
    }

    /// <summary>
    /// Clears the cached assets.
    /// The assets in the cache are cleared even if any object pool is using the assets.
    /// This stops all asset retrieval operations and invalidates existing entries in the cache.
    /// </summary>
    public void ClearCache()
    {
        for (var elem = m_assets.First; elem != null; elem = elem.Next)
        {
            // Entries are cleared in place, so holders see TID 0 and no asset, and any load still
            // pending is ignored by AsyncLoadComplete.
            elem.Value.Clear();
        }
        m_assets.Clear();
    }

    private int m_cacheSize = 20;
    private LinkedList<PoolAssetRef> m_assets = new LinkedList<PoolAssetRef>();
}
