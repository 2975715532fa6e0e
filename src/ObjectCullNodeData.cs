/*
 * Keeps one fixed GameObject under its cull node and shows or hides it with SetActive. Attaching
 * places the object at the node's local origin with its active state matching IsVisible. The
 * object's layout is copied onto the node's LayoutElement.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectCullNodeData : CullNodeData
{
    protected GameObject m_object;
    public GameObject Object {
        get {
            return m_object;
        }
    }

    public ObjectCullNodeData(GameObject a_object)
    {
        m_object = a_object;
    }

    public override bool Contains(object a_object)
    {
        // Reference comparison through object, so the argument may be of any type.
        return (object)m_object == a_object;
    }

    public override void SetCullState(bool a_bShow)
    {
        base.SetCullState(a_bShow);
        // Without a cull node only IsVisible changes, and AttachObject applies it once a node is
        // set.
        if (m_cullNode != null && m_object != null &&
            m_object.activeSelf != a_bShow) {
            m_object.SetActive(a_bShow);
        }
    }

    protected override void UpdateLayout()
    {
        if (m_cullNode != null) {
            // Copies from the object onto the node's LayoutElement, so the placeholder is sized by
            // its content.
            EverUIUtils.CopyLayout(m_object, m_cullNode.GetComponent<LayoutElement>());
        }
    }

    protected override void AttachObject()
    {
        if (m_object != null && m_cullNode != null) {
            m_object.transform.SetParent(m_cullNode, false);
            m_object.transform.localPosition = Vector3.zero;

            if (m_object.activeSelf != IsVisible) {
                m_object.SetActive(IsVisible);
            }
        }
    }

    protected override void DetachObject()
    {
        //nothing to do. Wait till you are parenting this under someone else
    }

    public virtual void SetObject(GameObject a_object)
    {
        if (m_object == a_object) {
            return;
        }

        DetachObject();
        m_object = a_object;
        UpdateLayout();
        AttachObject();
    }
}
