/*
 * Shows pooled content in a cull node only while it is visible. A visible node takes an instance
 * from a CullGameObjectPool, and hiding it returns the instance to the pool. The node's layout is
 * copied from the pool's prefab, so it keeps its size when it holds no instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class PoolCullNodeData : CullNodeData
{
    protected CullGameObjectPool m_pool;

    protected GameObject m_instance;

    public PoolCullNodeData(CullGameObjectPool a_pool)
    {
        m_pool = a_pool;
    }

    public override void SetCullState(bool a_bShow)
    {
        base.SetCullState(a_bShow);

        // Showing borrows an instance and hiding releases it, so hidden nodes hold no GameObject.
        if (a_bShow) {
            AttachObject();
        } else {
            DetachObject();
        }
    }

    protected override void UpdateLayout()
    {
        if (m_cullNode != null && m_pool != null) {
            // Copies from the prefab rather than an instance, because a hidden node has no
            // instance.
            EverUIUtils.CopyLayout(m_pool.Prefab, m_cullNode.GetComponent<LayoutElement>());
        }
    }

    protected override void AttachObject()
    {
        // Takes an instance only when visible, placed in a node and not already holding one, so
        // repeated calls borrow at most one.
        if (!IsVisible || m_cullNode == null ||
            m_instance != null) {
            return;
        }

        GetPoolInstance();

        if (m_instance != null) {
            m_instance.transform.SetParent(m_cullNode, false);

            // Pooled instances come back inactive from Release, so they are switched on here.
            if (!m_instance.activeSelf) {
                m_instance.SetActive(true);
            }
        }
    }

    protected override void DetachObject()
    {
        // With no cull node the instance is kept. SetCullNode relies on this running before
        // m_cullNode changes, so the instance is released from the old node.
        if (m_instance == null ||
            m_cullNode == null) {
            return;
        }

        ReleasePoolInstance();
    }

    protected virtual void GetPoolInstance()
    {
        if (m_instance == null && m_pool != null) {
            m_instance = m_pool.Get();
        }
    }

    protected virtual void ReleasePoolInstance()
    {
        if (m_pool != null) {
            m_pool.Release(m_instance);
        }

        // Cleared even when there is no pool, so the node forgets the instance either way.
        m_instance = null;
    }
}
