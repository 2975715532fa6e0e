using System.IO;
using UnityEngine;

/// <summary>
/// Reference to an asset for use in an object pool.
/// </summary>
public class PoolAssetRef
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PoolAssetRef"/> class.
    /// </summary>
    /// <param name="a_tid">The template ID of the asset.</param>
    public PoolAssetRef(uint a_tid)
    {
        TID = a_tid;
    }

    /// <summary>
    /// Gets the template ID of the asset.
    /// </summary>
    /// <value>The template ID.</value>
    public uint TID
    {
        get; private set;
    }

    /// <summary>
    /// Gets the asset.
    /// </summary>
    /// <value>The loaded asset.</value>
    public GameObject Asset
    {
        get; private set;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="PoolAssetRef"/> is loaded.
    /// </summary>
    /// <value><c>true</c> if loaded; otherwise, <c>false</c>.</value>
    public bool Loaded
    {
        // A Unity null check, so a destroyed asset also counts as not loaded.
        get { return Asset != null; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="PoolAssetRef"/> is loading.
    /// </summary>
    /// <value><c>true</c> if loading; otherwise, <c>false</c>.</value>
    public bool Loading
    {
        get; private set;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="PoolAssetRef"/> failed to load.
    /// </summary>
    /// <value><c>true</c> if failed to load; otherwise, <c>false</c>.</value>
    public bool FailedToLoad
    {
        get; private set;
    }

    /// <summary>
    /// Gets the asset's path used for loading the asset.
    /// </summary>
    /// <value>The path.</value>
    public AssetPath Path
    {
        get; private set;
    }

    /// <summary>
    /// Asynchronously load this asset, if it has not attempted to load previously. If the load succeeded then the <see cref="Asset"/>
    /// value is not <c>null</c>. If the load fails then <see cref="FailedToLoad"/> is set to <c>true</c>.
    /// </summary>
    /// <returns>Returns <c>true</c> if the asset is already loaded or the load starts successfully, <c>false</c> otherwise.</returns>
    public bool Load()
    {
        // Repeated calls never start a second load.
        if (Loading || Loaded)
        {
            return true;
        }

        if (FailedToLoad)
        {
            // A failure is permanent until Clear resets the flag.
            return false; // asset load unlikely to change.
        }

        AssetFactory factory = AssetFactory.Instance();
        if (!factory)
        {
            return false;
        }

        Path = factory.FindAssetPath((int)TID, false);
        if (Path == null)
        {
            // A failed path lookup does not set FailedToLoad, so a later call tries again.
            return false;
        }

        // Set before starting the load so a repeat call during it returns early.
        Loading = true;
        Runnable.Run(factory.AsyncLoadAsset<GameObject>(Path, AsyncLoadComplete), "AsyncLoadAsset");
        return true;
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
        TID = tid.NULL;
        Asset = null;
        Loading = false;
        FailedToLoad = false;
        Path = null;
        Loading = false;
    }

    /// <summary>
    /// Callback for asynchronous asset loading.
    /// </summary>
    /// <param name="a_assetObj"></param>
    private void AsyncLoadComplete(object a_assetObj)
    {
        // A callback after Clear is dropped, so a cleared entry never receives an asset.
        if (!Loading)
        {
            return;
        }

        Loading = false;
        Asset = a_assetObj as GameObject;
        if (Asset == null)
        {
            // Wrong-type results count as failures as well as null ones.
            FailedToLoad = true;
        }
    }

    /// <summary>
    /// Convert to a string
    /// </summary>
    public override string ToString()
    {
        if (Path != null && !string.IsNullOrEmpty(Path.FileName))
        {
            return Path.FileName;
        }
        return TID.ToString();
    }
}
