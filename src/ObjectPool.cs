using System;
using System.Collections.Generic;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Object pools for pooling game objects
/// </summary>
public class ObjectPool
{
    /// <summary>
    /// Tag used both as the log subsystem and as the name of every pool root GameObject, so pool
    /// roots can be found by name in the hierarchy.
    /// </summary>
    private const string SUBSYSTEM = "ObjectPool";

    /// <summary>
    /// Maximum objects destroyed in one Reap pass on low-memory devices; larger so surplus copies
    /// are freed faster there.
    /// </summary>
    private const int LOW_MEM_REMOVE_LIMIT = 30;
    /// <summary>
    /// Maximum objects destroyed in one Reap pass on other devices.
    /// </summary>
    private const int NORMAL_MEM_REMOVE_LIMIT = 10;

    /// <summary>
    /// Selects a remove limit for pools that have extra objects available (not in use)
    /// </summary>
    private int RemoveLimit
    {
        get { return SystemProfile.LowMemory ? LOW_MEM_REMOVE_LIMIT : NORMAL_MEM_REMOVE_LIMIT; }
    }

    private GameObject m_poolRoot;  // the root of the object pool for the current level
    private PoolAssetCache m_cache = new PoolAssetCache();

    /// <summary>
    /// Object availability maps, indexed by template ID
    /// </summary>
    private Dictionary<uint, Node> m_nodes = new Dictionary<uint, Node>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectPool"/> class.
    /// </summary>
    public ObjectPool()
    {
        // The root is a plain scene object, so a level load destroys it; OnLevelWasLoaded must
        // replace it before nodes reparent anything.
        m_poolRoot = new GameObject(SUBSYSTEM);
    }

    /// <summary>
    /// Gets the asset cache for the object pool.
    /// </summary>
    /// <value>The object pool asset cache.</value>
    public PoolAssetCache AssetCache
    {
        get { return m_cache; }
    }

    /// <summary>
    /// Called when the Unity environment is reloaded and all objects are destroyed
    /// </summary>
    public void OnLevelWasLoaded()
    {
        // The previous root was destroyed with the old scene, so a fresh one is created and every
        // node is pointed at it.
        m_poolRoot = new GameObject(SUBSYSTEM);

        // A node registered under several TIDs is visited once per key; reparenting is a no-op
        // after the first visit.
        foreach (KeyValuePair<uint, Node> pair in m_nodes) // for each key-node pair
        {
            pair.Value.OnLevelWasLoaded(m_poolRoot);
        }
    }

    /// <summary>
    /// Destroy all nodes.
    /// </summary>
    public void Destroy()
    {
        // Guards against a second call after m_nodes was cleared and the root destroyed.
        if (Destroyed)
        {
            return;
        }
        // The reap list is dropped first so no node is reaped after it has been destroyed.
        m_reapList = null;

        foreach (KeyValuePair<uint, Node> pair in m_nodes) // for each key-node pair
        {
            // An aliased node is destroyed once per key; Node.Destroy clears its lists, so later
            // calls find nothing left.
            pair.Value.Destroy();
        }

        m_nodes.Clear();

        if (m_poolRoot != null)
        {
            GameObject.Destroy(m_poolRoot);
            m_poolRoot = null;
        }
        Destroyed = true;
    }

    #region Node management

    /// <summary>
    /// Reap the scheduled nodes, up to the remove limit; nodes left over stay scheduled for the next pass.
    /// </summary>
    public void Reap()
    {
        // Nothing was pushed with surplus since the last pass, so there is nothing to trim.
        if (m_reapList == null)
        {
            return;
        }
        // The list is detached so nodes that Node.Reap reschedules land on a fresh list instead of
        // the one being walked.
        Node reapCurrent = m_reapList;
        m_reapList = null;
        Node reapNext;

        int reapCounter = 0;
        int reapLimit = RemoveLimit;

        // start reaping nodes. while there are more nodes, and we have not reaped too many. this prevents one node hogging all of the time
        while (reapCurrent != null)
        {
            // The counter is compared after each node's removals, so a pass can exceed the limit
            // by one node's worth. Example: limit 10, counter 9, next node removes 5, total 14
            // before stopping.
            if (reapCounter > reapLimit)
            {
                // Unvisited nodes are appended ahead of the nodes rescheduled during this pass, so
                // they are reaped first next time.
                Node lastReap = reapCurrent;
                while (lastReap.Next != null)
                {
                    lastReap = lastReap.Next;
                }
                lastReap.Next = m_reapList;
                m_reapList = reapCurrent;
                break;
            }

            reapNext = reapCurrent.Next;
            // Next is cleared because Node.Reap may relink this node onto m_reapList.
            reapCurrent.Next = null;
            reapCounter += reapCurrent.Reap(ref m_reapList);
            reapCurrent = reapNext;
        }

        if (SystemProfile.LowMemory)
        {
            // After destroying instances on low-memory devices, assets no longer referenced are
            // released too.
            Resources.UnloadUnusedAssets();
        }

    }
    #endregion

    #region Object Pool Pass Through

    /// <summary>
    /// Expand the object pool node for the specified TID by one unit.
    /// </summary>
    /// <returns><c>true</c>, if pool capacity was expanded, <c>false</c> otherwise.</returns>
    /// <param name="a_tid">The template ID of the object.</param>
    /// <param name="a_tokenID">The reservation identifier for the token.</param>
    /// <param name="a_newInstance">The instance of the pool object added to the bin.</param>
    public bool Expand(uint a_tid, string a_tokenID, out GameObject a_newInstance)
    {
        // After Destroy no instance is produced and the out value is null.
        if (Destroyed)
        {
            a_newInstance = null;
            return false;
        }

        Node poolNode;
        if (!m_nodes.TryGetValue(a_tid, out poolNode))
        {
            // Expanding an unknown TID creates its node, loading the template asset on the spot.
            poolNode = AddNode(a_tid);
            if (poolNode == null)
            {
                // the template ID was invalid
                a_newInstance = null;
                return false;
            }
        }
        // The node records the token; Shrink with the same token undoes this one unit.
        return poolNode.Expand(a_tokenID, out a_newInstance);
    }

    /// <summary>
    /// Shrink the object pool node for the specified TID by one unit.
    /// </summary>
    /// <param name="a_tid">The template ID of the object.</param>
    /// <param name="a_tokenID">The reservation identifier for the token.</param>
    public void Shrink(uint a_tid, string a_tokenID)
    {
        if (Destroyed)
        {
            return;
        }

        Node poolNode;
        if (!m_nodes.TryGetValue(a_tid, out poolNode))
        {
            // A Shrink without a prior Expand for this TID is only logged.
            Logger.LogError(SUBSYSTEM, "Cannot shrink the untracked TID:" + a_tid);
            return;
        }
        poolNode.Shrink(a_tokenID);
    }

    /// <summary>
    /// Determines whether the object referenced by the specified TID has been previously preloaded.
    /// </summary>
    /// <returns><c>true</c> if the object referenced by the specified TID has been preloaded; otherwise, <c>false</c>.</returns>
    /// <param name="a_tid"></param>
    public bool HasPreloaded(uint a_tid)
    {
        // True for any TID that has a node, including ones created by Pop with creation allowed,
        // not only preloaded ones.
        return m_nodes.ContainsKey(a_tid);
    }

    /// <summary>
    /// Pop the specified index from the pool.
    /// </summary>
    /// <param name="a_tid">The template ID of the object.</param>
    /// <param name="a_parent">Optional parent transform.</param>
    /// <param name="a_vLocation">Optional world space location.</param>
    /// <param name="a_allowCreate">Allow the ObjectPool to create a new instance if none are available.</param>
    public GameObject Pop(uint a_tid, Transform a_parent, Vector3? a_vLocation, bool a_allowCreate)
    {
        if (Destroyed)
        {
            // A destroyed pool hands out nothing, even when creation is allowed.
            return null;
        }

        Node poolNode;
        if (!m_nodes.TryGetValue(a_tid, out poolNode))
        {
            if (a_allowCreate)
            {
                // Only creatable requests may build a new node; otherwise unknown TIDs fail so
                // callers do not load assets unexpectedly.
                poolNode = AddNode(a_tid);
                if (poolNode == null)
                {
                    // the template ID was invalid
                    return null;
                }
            }
            else
            {
                Logger.LogError(SUBSYSTEM, "Attempted to create an uncached object");
                return null;
            }
        }
        GameObject obj = poolNode.Pop(a_parent, a_vLocation, a_allowCreate);
        return obj;
    }

    /// <summary>
    /// Push the specified object back to the object pool.
    /// </summary>
    /// <param name="a_obj">The object poool to push onto the pool.</param>
    public void Push(GameObject a_obj)
    {
        if (Destroyed)
        {
            // Objects returned after Destroy have no pool to go to and are destroyed immediately.
            UnityEngine.Object.DestroyImmediate(a_obj);
            return;
        }

        if (a_obj == null)
        {
            return;
        }

        Node poolNode;
        // The TID is read from the instance itself, so it must resolve to a key the node was
        // registered under, which is why AddNode registers aliases.
        uint tid = PoolUtility.GetTemplateID(a_obj);
        if (!m_nodes.TryGetValue(tid, out poolNode))
        {
            Logger.LogError(SUBSYSTEM, "Attempted to add an untracked " + a_obj.name + " to the object pool");
            return;
        }
        // Passing the reap list lets the node schedule itself when it holds surplus copies.
        poolNode.Push(a_obj, ref m_reapList);
    }
    #endregion

    /// <summary>
    /// Add a node to the object pool
    /// </summary>
    /// <remarks>
    /// If the source asset has a <see cref="TemplateID"/> component the source asset TID is
    /// reconciled against the component's TID using the <see cref="AssetFactory"/>.
    /// 
    /// If there's a discrepancy between the two then the two TIDs are tied together so earlier systems
    /// that opt to use the source asset TID are still able to obtain the correct instance.
    /// </remarks>
    /// <param name="a_baseID">TID of the object to cache. This may not be the same as the TemplateID component.</param>
    private Node AddNode(uint a_baseID)
    {
        // Returns null for an unknown TID, which the callers treat as an invalid template ID.
        GameObject baseAsset = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>((int)a_baseID, 1, AssetCacher.FlushMethod.Remove);
        if (baseAsset == null)
        {
            return null;
        }

        uint templateID = a_baseID;
        uint extraTid = 0;

        var tidFromComponent = baseAsset.GetComponent<TemplateID>();
        if (tidFromComponent != null)
        {
            // The TemplateID component takes priority over the requested ID for loading new
            // instances.
            templateID = (uint)tidFromComponent;
            if (templateID != a_baseID)
            {
                extraTid = templateID;
            }
            else
            {
                // this updates mappings of prefab IDs towards the top-most object mapping
                var objectNameMap = (uint)AssetFactory.Instance().FindIDByObjectName(baseAsset.name, true);
                // The name lookup may map to a different ID than requested; that ID becomes an
                // alias of this node.
                if (objectNameMap != a_baseID)
                {
                    extraTid = objectNameMap;
                }
            }
        }

        // determine if there's a node already; if so, _ALIAS_ this node
        Node pool = null;
        // If the alias already owns a node, the requested ID shares it so both IDs pool the same
        // instances.
        if (extraTid != tid.NULL && m_nodes.TryGetValue(extraTid, out pool))
        {
            // if we already have node, adding that node with the base ID
            m_nodes.Add(a_baseID, pool);
            return pool;
        }

        pool = new Node(m_poolRoot, templateID, baseAsset.name);
        m_nodes.Add(a_baseID, pool);

        // also need to add the node with the discovered ID to prevent lookup failures
        if (extraTid != tid.NULL)
        {
            // Registering the alias lets Push find the node from an instance's own TID.
            m_nodes.Add(extraTid, pool);
        }
        return pool;
    }

    private bool Destroyed;
    private Node m_reapList;

    /// <summary>
    /// Per-template bin. Invariant: every live instance is in either m_available or m_inUse. Tokens
    /// count reserved objects; m_internalTokens counts objects made beyond reservations, which are
    /// the only ones Reap destroys.
    /// </summary>
    private class Node
    {
        public Node(GameObject a_poolRoot, uint a_templateID, string a_name)
        {
            m_poolRoot = a_poolRoot;

            this.TemplateID = a_templateID;
            Name = a_name;
        }

        public string Name { get; private set; }
        public uint TemplateID { get; private set; }
        public Node Next { get; set; }

        private GameObject m_poolRoot;
        private List<string> m_tokens = new List<string>();
        private int m_internalTokens;
        private bool m_reapScheduled;
        /// <summary>
        /// Highest number of in-use objects beyond the token count since the last Reap; it spares
        /// that many surplus copies from trimming.
        /// </summary>
        private int m_peekInternalInUse;

        /// <summary>
        /// List of objects available to use.
        /// </summary>
        private List<GameObject> m_available = new List<GameObject>();

        /// <summary>
        /// List of objects in use.
        /// </summary>
        private List<GameObject> m_inUse = new List<GameObject>();


        /// <summary>
        /// Called after the level is reloaded
        /// </summary>
        /// <param name="a_newRoot"></param>
        public void OnLevelWasLoaded(GameObject a_newRoot)
        {
            m_poolRoot = a_newRoot;
            // Only idle objects are reparented; in-use ones stay under whoever holds them.
            foreach (GameObject obj in m_available)
            {
                PoolUtility.SetObjectParent(obj, m_poolRoot);
            }
        }

        /// <summary>
        /// Destroy this unit. It will no longer be usable.
        /// </summary>
        public void Destroy()
        {
            foreach (var poolObject in m_available)
            {
                // In-use objects are only forgotten, not destroyed, since their holders still own
                // them in the scene.
                GameObject.Destroy(poolObject);
            }
            m_available.Clear();
            m_inUse.Clear();
            m_poolRoot = null;
            Next = null;
        }

        /// <summary>
        /// Reap up to (number of available objs) - (peak internal token usage) objects, even if the peak internal usage is zero.
        /// </summary>
        /// <param name="a_reapList">List of active nodes that need reaping.</param>
        /// <returns></returns>
        public int Reap(ref Node a_reapList)
        {
            // Surplus is internal copies minus those needed at the peak; a quarter plus one is
            // removed each pass. Example: 12 internal, peak 4, gives 8/4+1 = 3 removed. With no
            // surplus at all one is still removed.
            int objectsToRemove = m_internalTokens - m_peekInternalInUse;
            // The peak is reset so each pass measures usage only since the previous one.
            m_peekInternalInUse = 0;
            objectsToRemove = objectsToRemove/4 + 1;
            if (objectsToRemove > m_available.Count)
            {
                // Only idle objects can be destroyed, so the count is capped by what is available.
                objectsToRemove = m_available.Count;
            }
            if (objectsToRemove > m_internalTokens)
            {
                // Only internal copies may be trimmed, so reserved objects are never destroyed.
                objectsToRemove = m_internalTokens;
            }

            for (int obj = 0; obj < objectsToRemove; obj++)
            {
                int i = m_available.Count-1;
                GameObject.Destroy(m_available[i]);
                m_available.RemoveAt(i);
                // Each destroyed copy was an internal one, so the internal count drops with it.
                m_internalTokens--;
            }

            // Rescheduled only while surplus idle copies remain; otherwise the flag is cleared so
            // the next Push can schedule again.
            if (m_internalTokens > 0 && m_available.Count > 0)
            {
                Next = a_reapList;
                a_reapList = this;
            }
            else
            {
                m_reapScheduled = false;
            }
            return objectsToRemove;
        }

        /// <summary>
        /// Indicate that something has requested an additional object from this pool. If an existing object is available 
        /// it will be added to the pool. Otherwise a new object is created.
        /// </summary>
        public bool Expand(string a_tokenID, out GameObject a_newInstance)
        {
            a_newInstance = null;
            if (string.IsNullOrEmpty(a_tokenID))
            {
                Logger.LogError(SUBSYSTEM, "A valid token ID must be provided to Expand()");
                return false;
            }

            GameObject go;

            int idx;
            // An idle internal copy is turned into a reserved one instead of creating a new
            // instance.
            if (m_internalTokens > 0 && m_available.Count > 0)
            {
                // Attempt to remove an internally created object. Since the number of
                // in-use objects is always greater than m_internalTokens then the bottom
                // object in the in-use list is the internal object. This guarentees that 
                // track objects cannot be removed.
                idx = m_available.Count-1;
                m_internalTokens--;
                go = m_available[idx];
                m_available.RemoveAt(idx);
            }
            else
            {
                go = CreateInstance();
                if (go == null)
                {
                    // No token is recorded on failure, so a failed Expand needs no Shrink.
                    return false;
                }
            }
            m_inUse.Add(go);
            // The same token may be added more than once; each Shrink removes one occurrence.
            m_tokens.Add(a_tokenID);

            a_newInstance = go;
            return true;
        }

        /// <summary>
        /// Indicate that something no longer needs to track an additional object.
        /// </summary>
        /// <remarks>
        /// If there are objects in the pool they will be destroyed until adding this token
        /// is balanced. When the pool is empty the object is merely untracked.
        /// </remarks>
        /// <param name="a_tokenID"></param>
        public void Shrink(string a_tokenID)
        {
            // Unknown tokens change nothing, which keeps the counts balanced.
            if (!m_tokens.Remove(a_tokenID))
            {
                Logger.LogError(SUBSYSTEM, "Token \"" + a_tokenID + "\" is not bound to the object TID:" + this.TemplateID);
                return;
            }

            // The reserved slot is released by destroying an idle copy when one exists.
            if (m_available.Count > 0)
            {
                var idx = m_available.Count-1;
                GameObject.Destroy(m_available[idx]);
                m_available.RemoveAt(idx);
            }
            else
            {
                // If all copies are in use, the freed reservation becomes an internal copy that
                // Reap can trim later.
                m_internalTokens++;
            }
        }

        public GameObject Pop(Transform a_parent, Vector3? a_vLocation, bool a_allowCreate)
        {
            GameObject go = null;

            if (m_available.Count == 0)
            {
                if (!a_allowCreate)
                {
                   // Without permission to create, an empty bin yields null.
                   return null;
                }
                go = CreateInstance();
                if (go == null)
                {
                    // exceedingly unlikely scenario reached
                    return null;
                }

                // A copy created on demand is surplus to reservations and can be trimmed later.
                m_internalTokens++;
            }
            else
            {
                int i = m_available.Count - 1;

                go = m_available[i];
                m_available.RemoveAt(i);
            }
            if (a_vLocation != null)
            {
                // The position is set before reparenting; SetObjectParent keeps local position, so
                // a parent given along with a location leaves the value as local.
                go.transform.position = a_vLocation.Value;
            }
            if (a_parent != null)
            {
                PoolUtility.SetObjectParent(go.transform, a_parent);
            }
            // The object is activated before particles restart, since inactive systems do not
            // play.
            go.SetActive(true);
            PoolUtility.EnableParticleSystems(go);

            m_inUse.Add(go);
            // Records the most copies ever in use beyond reservations, which Reap keeps. Example:
            // 7 in use, 3 tokens, gives peak 4.
            if (m_inUse.Count - m_tokens.Count > m_peekInternalInUse)
            {
                m_peekInternalInUse = m_inUse.Count - m_tokens.Count;
            }

            return go;
        }
        public void Push(GameObject a_obj, ref Node a_reapList)
        {
            if (a_obj == null)
            {
                return;
            }
            // Objects not handed out by this node are refused so the lists stay consistent.
            if (!m_inUse.Remove(a_obj))
            {
                Logger.LogError(SUBSYSTEM, "Attempted to add an untracked " + a_obj.name + " to a game object pool");
                return;
            }
            // Particles are stopped before hiding so they do not carry emission into the next Pop.
            PoolUtility.DisableParticleSystems(a_obj);
            PoolUtility.SetObjectParent(a_obj, m_poolRoot);

            a_obj.SetActive(false);
            m_available.Add(a_obj);

            // schedule this node for reaping so its surplus objects are removed when the pool is reaped
            if (!m_reapScheduled && m_internalTokens > 0)
            {
                Next = a_reapList;
                a_reapList = this;
                m_reapScheduled = true;
            }
        }

        /// <summary>
        /// The description of the node.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Create an instance of the template object.
        /// </summary>
        private GameObject CreateInstance()
        {
            // The same cacher call as AddNode, so a template that resolved there normally resolves
            // here too.
            GameObject baseAsset = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>((int)TemplateID, 1, AssetCacher.FlushMethod.Remove);
            if (baseAsset == null)
            {
                Logger.LogError(SUBSYSTEM, "unable to find asset " + TemplateID);
                return null;
            }

            // create and verify a new instance
            GameObject result = GameObject.Instantiate(baseAsset);
            if (result == null)
            {
                Logger.LogError(SUBSYSTEM, "Failed to create an instance of the object TID:" + TemplateID);
                return null;
            }

            // Dedup the instance name to match what it is supposed to be.

            if (result.name.EndsWith("(Clone)"))
            {
                // Strips the 7-character "(Clone)" suffix so the name still resolves through the
                // name-based TID lookup in PoolUtility.GetTemplateID.
                result.name = result.name.Substring(0, result.name.Length - 7);
            }

            PoolUtility.DisableParticleSystems(result);
            PoolUtility.SetObjectParent(result, m_poolRoot);
            // New instances start inactive and parented to the pool root, the same state as
            // returned objects.
            result.SetActive(false);

            return result;
        }
    }
}
