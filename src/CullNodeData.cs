/*
 * Links a placeholder RectTransform, the cull node, to the content shown in it, and tracks whether
 * that content should be visible. Subclasses decide how content is attached, detached and sized.
 * SetCullNode calls these in a fixed order whenever the node changes.
 */
using UnityEngine;

public abstract class CullNodeData
{
    public bool IsVisible {
        get;
        protected set;
    }

    public bool IsActive {
        get {
            // Reflects the placeholder's own active flag, not IsVisible.
            return m_cullNode != null &&
            m_cullNode.gameObject.activeSelf;
        }
    }

    protected RectTransform m_cullNode;
    public RectTransform RectTransform {
        get {
            return m_cullNode;
        }
    }

    public virtual bool Contains (object a_object)
    {
        return false;
    }

    public virtual void SetCullNode (RectTransform a_cullNode)
    {
        // Passing the current node does nothing. Otherwise content is detached while m_cullNode
        // still points to the old node, then the layout is copied to the new node, then the
        // content is attached to it.
        if (m_cullNode == a_cullNode) {
            return;
        }

        DetachObject ();
        m_cullNode = a_cullNode;
        UpdateLayout ();
        AttachObject ();
    }

    public virtual void SetCullState (bool a_bShow)
    {
        IsVisible = a_bShow;
    }

    protected abstract void UpdateLayout ();

    protected abstract void AttachObject ();

    protected abstract void DetachObject ();
}
