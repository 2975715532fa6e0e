/*
 * Keeps a set of placeholder child nodes under this transform, each paired with a CullNodeData,
 * and tells each data whether its node lies inside a padded cull rectangle. InsertCullNode clones
 * a lazily built template that holds a LayoutElement, parents the clone here and records the pair
 * in m_nodes keyed by its RectTransform. RemoveCullNode and Clear destroy the node objects.
 * UpdateCull recomputes visibility. It runs right away on scroll or through ForceCullCheck, and
 * otherwise once at end of frame through the QueueCull coroutine, which m_queueCull tracks so that
 * only one is pending at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Platform.Utility;

/// <summary>
/// Disables all children that do not fall within a rect.
/// </summary>
/// <remarks>
/// <para>This will disable all children that do not fall within the specifed rect.</para>
/// <para>This is useful to allow virtualized panels where by you can place as many items as you
/// want in the child and lots of functionality can be reused.</para>
/// </remarks>
[AddComponentMenu("Scripts/UI/Helpers/Cull To Rect")]
public class CullToRect : UIBehaviour
{
    /// <summary>
    /// Name of the template object built in CreateNode; every node is a clone of it.
    /// </summary>
    protected const string NODE_NAME = "CullNode";

    [Tooltip("The rect to cull all children to.")]
    [SerializeField]
    protected RectTransform m_cullRect;

    /// <summary>
    /// Key is the node object created by InsertCullNode and value is the data it stands for;
    /// SortNodes clears and refills this map after reordering siblings.
    /// </summary>
    protected Dictionary<RectTransform, CullNodeData> m_nodes = new Dictionary<RectTransform, CullNodeData>();
    /// <summary>
    /// Built on the first CreateNode call and destroyed in OnDestroy.
    /// </summary>
    protected GameObject m_nodePrefab;
    /// <summary>
    /// Handle of the pending end-of-frame cull, or null when none is pending; QueueCullCheck tests
    /// it to avoid starting a second coroutine.
    /// </summary>
    protected Coroutine m_queueCull;

    /// <summary>
    /// Added to every side of m_cullRect's rect in UpdateCull; for example x = 50 widens a 400-wide
    /// rect to 500.
    /// </summary>
    [Tooltip("Distance beyond each edge of the Mask which should still be considered visible, to ensure" +
        " objects outside that area are given time to load before scrolling into view.")]
    [SerializeField]
    protected Vector2 m_padding = Vector2.zero;

    /// <summary>
    /// Get the currently registered cull nodes.
    /// </summary>
    public IEnumerable<CullNodeData> CullNodes { get { foreach (var entry in m_nodes) { yield return entry.Value; } } }

    /// <summary>
    /// Get a list of the currently registered cull nodes.
    /// </summary>
    /// <param name="a_list">The collection to receive items.</param>
    public void GetCullNodes(ref List<CullNodeData> a_list)
    {
        // Appends without clearing, so items already in the caller's list are kept.
        a_list.AddRange(m_nodes.Values);
    }

    /// <summary>
    /// Get a list of the currently registered cull nodes.
    /// </summary>
    /// <typeparam name="T">The type of cull node to fetch.</typeparam>
    /// <param name="a_list">The collection to receive items.</param>
    public void GetCullNodes<T>(ref List<T> a_list) where T : CullNodeData
    {
        // The as-cast yields null for data that is not a T, so those nodes are skipped.
        T cullNode = null;
        foreach (var entry in m_nodes)
        {
            cullNode = entry.Value as T;
            if (cullNode != null)
            {
                a_list.Add(cullNode);
            }
        }
    }

    protected override void OnEnable()
    {
        // A cull operation should always be queued, just in case scrolling is not supposed to be responsible for resizing.
        if (m_queueCull == null) { m_queueCull = StartCoroutine(QueueCull()); }
        // GetComponentInParent also checks this object, so a ScrollRect here or above triggers an
        // immediate cull on each scroll.
        var scrollRect = GetComponentInParent<ScrollRect>();
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.AddListener(OnScroll);
        }
    }

    protected override void OnDisable()
    {
        var scrollRect = GetComponentInParent<ScrollRect>();
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveListener(OnScroll);
        }

        // Dropping the pending cull here lets the next OnEnable start a fresh one.
        if (m_queueCull != null) { StopCoroutine(m_queueCull); m_queueCull = null; }
    }

    protected override void OnDestroy()
    {
        // Nodes are destroyed and their data detached before the template they were cloned from.
        Clear();

        if (m_nodePrefab != null)
        {
            Destroy(m_nodePrefab);
            m_nodePrefab = null;
        }
    }

    protected void OnScroll(Vector2 a_normalizedPosition)
    {
        if (!isActiveAndEnabled) { return; }

        // The pending end-of-frame cull is cancelled because the immediate UpdateCull below covers
        // it.
        if (m_queueCull != null) { StopCoroutine(m_queueCull); m_queueCull = null; }

        UpdateCull();
    }

    protected void OnTransformChildrenChanged()
    {
        // Unity sends this when direct children are added, removed or reordered; the check is
        // batched to end of frame.
        QueueCullCheck();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        QueueCullCheck();
    }

    /// <summary>
    /// Clears the list.
    /// </summary>
    public void Clear()
    {
        foreach (var entry in m_nodes)
        {
            // Detaches the data from its node before that node object is destroyed.
            if (entry.Value != null) { entry.Value.SetCullNode(null); }
            if (entry.Key != null)
            {
                Destroy(entry.Key.gameObject);
            }
        }
        m_nodes.Clear();
    }

    /// <summary>
    /// Linear search; the first data whose Contains accepts the object wins, and null means no node
    /// holds it.
    /// </summary>
    public CullNodeData GetCullNodeData(object a_object)
    {
        foreach (var entry in m_nodes)
        {
            if (entry.Value != null && entry.Value.Contains(a_object))
            {
                return entry.Value;
            }
        }
        return null;
    }

    public int GetIndex(object a_object)
    {
        foreach (var entry in m_nodes)
        {
            if (entry.Value != null && entry.Value.Contains(a_object))
            {
                // A destroyed node compares equal to null in Unity, giving -1 rather than an
                // index.
                return entry.Key == null ? -1 : entry.Key.GetSiblingIndex();
            }
        }
        return -1;
    }

    public void AddCullNode(CullNodeData a_data)
    {
        // -1 skips SetSiblingIndex, so the node stays where SetParent put it, as the last child.
        InsertCullNode(a_data, -1);
    }

    public void InsertCullNode(CullNodeData a_data, int a_nIndex)
    {
        if (a_data == null)
        {
            return;
        }

        GameObject nodeObject = CreateNode();
        RectTransform rectTransform = nodeObject.transform as RectTransform;
        // The data is recorded and linked to its node before the node is parented.
        m_nodes.Add(rectTransform, a_data);
        a_data.SetCullNode(rectTransform);

        rectTransform.SetParent(transform, false);

        // Applied after parenting; inserting at 0 puts the node first and shifts every later
        // sibling up by one.
        if (a_nIndex >= 0)
        {
            rectTransform.SetSiblingIndex(a_nIndex);
        }
    }

    public void RemoveCullNode(object a_object)
    {
        RemoveCullNode(GetCullNodeData(a_object));
    }

    public void RemoveCullNode(CullNodeData a_data)
    {
        if (a_data == null || a_data.RectTransform == null)
        {
            return;
        }

        // False when the node is not tracked by this component, so nodes belonging elsewhere are
        // left alone.
        if (!m_nodes.Remove(a_data.RectTransform))
        {
            return;
        }

        // Captured before SetCullNode(null) so the node object can still be destroyed after the
        // data is detached.
        RectTransform rectTransform = a_data.RectTransform;
        a_data.SetCullNode(null);
        Destroy(rectTransform.gameObject);
    }

    public CullNodeData RemoveCullNodeAt(int a_nIndex)
    {
        if (a_nIndex < 0)
        {
            return null;
        }

        // The index must be below childCount, since GetChild throws otherwise; only negative
        // values are screened.
        RectTransform rectTransform  = transform.GetChild(a_nIndex) as RectTransform;
        if (rectTransform == null)
        {
            return null;
        }
        CullNodeData data;
        // A child that is not a tracked node leaves data null, so nothing is removed and null is
        // returned.
        m_nodes.TryGetValue(rectTransform, out data);
        RemoveCullNode(data);
        return data;
    }

    public void SortNodes<T>(IComparer<T> a_comparer) where T : CullNodeData
    {
        if (a_comparer == null) { return; }

        if (m_nodes.IsNullOrEmpty()) { return; }

        // Sorts a snapshot of the pairs by the comparer, with non-T data passed to it as null.
        List<KeyValuePair<RectTransform, CullNodeData>> entries = m_nodes.ToList();

        entries.Sort((a_lhs, a_rhs) => a_comparer.Compare(a_lhs.Value as T, a_rhs.Value as T));

        m_nodes.Clear();
        for (int i = 0; i < entries.Count; i++)
        {
            // Sending each node to the end in sorted order leaves them ordered; for sorted A, B,
            // C, A goes last, then B after it, then C, giving A, B, C.
            if (entries[i].Key != null) { entries[i].Key.SetAsLastSibling(); }
            m_nodes[entries[i].Key] = entries[i].Value;
        }
    }

    public void SetCullNodeActive(object a_object, bool a_bActive)
    {
        SetCullNodeActive(GetCullNodeData(a_object), a_bActive);
    }

    public void SetCullNodeActiveAt(int a_nIndex, bool a_bActive)
    {
        if (a_nIndex < 0)
        {
            return;
        }

        RectTransform rectTransform = transform.GetChild(a_nIndex) as RectTransform;
        if (rectTransform == null)
        {
            return;
        }
        CullNodeData data;
        m_nodes.TryGetValue(rectTransform, out data);
        SetCullNodeActive(data, a_bActive);
    }

    public void SetCullNodeActive(CullNodeData a_data, bool a_bActive)
    {
        // IsChildOf also accepts deeper descendants, not only direct children.
        if (a_data == null || a_data.RectTransform == null || !a_data.RectTransform.IsChildOf(transform))
        {
            return;
        }

        if (a_data.RectTransform.gameObject.activeSelf != a_bActive)
        {
            a_data.RectTransform.gameObject.SetActive(a_bActive);
            if (!a_bActive)
            {
                // UpdateCull skips inactive nodes, so the culled state is sent here or a hidden
                // node would keep its last visible state.
                a_data.SetCullState(false);
            }
            // Toggling a node changes layout, so visibility is rechecked at end of frame.
            QueueCullCheck();
        }
    }

    /// <summary>
    /// Queues an update to check for out of view elements to cull if needed.
    /// </summary>
    public void QueueCullCheck()
    {
        if (isActiveAndEnabled && m_queueCull == null)
        {
            m_queueCull = StartCoroutine(QueueCull());
        }
    }

    /// <summary>
    /// Normally a cull check will occur after all possible operations affecting the cull rectangle have been completed.
    /// This method will bypass that and forcefully request an update.
    /// </summary>
    public void ForceCullCheck()
    {
        if (!isActiveAndEnabled) { return; }

        if (m_queueCull != null) { StopCoroutine(m_queueCull); m_queueCull = null; }
        // Brings layout up to date so the world corners read in UpdateCull match this frame's
        // positions.
        Canvas.ForceUpdateCanvases();
        UpdateCull();
    }

    #region Private Methods
    protected GameObject CreateNode()
    {
        if (m_nodePrefab != null) { return Instantiate(m_nodePrefab); }
        m_nodePrefab = new GameObject(NODE_NAME);
        m_nodePrefab.AddComponent<LayoutElement>();
        return Instantiate(m_nodePrefab);
    }

    protected IEnumerator QueueCull()
    {
        // Waiting until end of frame lets every layout change made this frame finish before bounds
        // are measured.
        yield return new WaitForEndOfFrame();

        UpdateCull();
        // Cleared only after the cull, so QueueCullCheck calls made during UpdateCull do not start
        // another coroutine.
        m_queueCull = null;
    }

    protected void UpdateCull()
    {
        if (m_cullRect == null) { return; }

        // The rect is in m_cullRect's local space, which is why node corners are mapped into that
        // space below.
        var cullRect = m_cullRect.rect;

        cullRect.xMin -= m_padding.x;
        cullRect.xMax += m_padding.x;
        cullRect.yMin -= m_padding.y;
        cullRect.yMax += m_padding.y;

        Matrix4x4 worldToLocal = m_cullRect.worldToLocalMatrix;
        RectTransform child = null;
        var corners = new Vector3[4];
        int cornerIndex = 0;
        List<CullNodeData> activeList = new List<CullNodeData>();
        foreach (var entry in m_nodes)
        {
            if (entry.Value == null)
            {
                continue;
            }

            child = entry.Key;
            if (child == null || !child.gameObject.activeSelf) { continue; }
            // Fills the four world-space corners, overwriting the shared array each time round the
            // loop.
            child.GetWorldCorners(corners);

            var viewCorner = worldToLocal.MultiplyPoint3x4(corners[0]);
            var bl = new Vector2(viewCorner.x, viewCorner.y);
            var tr = bl;

            // Taking the min and max over all four mapped corners gives an axis-aligned box, even
            // when the node is rotated or scaled relative to the cull rect.
            for (cornerIndex = 1; cornerIndex < corners.Length; cornerIndex++)
            {
                viewCorner = worldToLocal.MultiplyPoint3x4(corners[cornerIndex]);
                bl.x = Mathf.Min(bl.x, viewCorner.x);
                bl.y = Mathf.Min(bl.y, viewCorner.y);
                tr.x = Mathf.Max(tr.x, viewCorner.x);
                tr.y = Mathf.Max(tr.y, viewCorner.y);
            }

            var viewRect = Rect.MinMaxRect(bl.x, bl.y, tr.x, tr.y);

            // Overlaps requires a strict overlap: with the cull rect spanning x from -200 to 200,
            // a node from 190 to 290 is visible, while one from 210 to 310 is culled unless
            // padding.x is at least 10.
            if (cullRect.Overlaps(viewRect))
            {
                activeList.Add(entry.Value);
            }
            else
            {
                entry.Value.SetCullState(false);
            }
        }

        // Visible states are sent after the loop, so every culled node is notified before any
        // visible one.
        foreach (CullNodeData active in activeList)
        {
            active.SetCullState(true);
        }
    }
    #endregion
}
