/*
 * Puts a CommonDisplayData on a GameObject so it can be set up in the inspector. On Start it
 * stamps the TID from a TemplateID component on the same object. Name and Description go through
 * the wrapped data's lazy lookups.
 */
using UnityEngine;

public class CommonDisplayDataBehavior : MonoBehaviour
{
    public CommonDisplayData m_displayData = new CommonDisplayData ();

    public void Start ()
    {
        TemplateID tid = gameObject.GetComponent<TemplateID> ();
        if (tid != null) {
            // Overwrites any TID set earlier, but only when a TemplateID component is present.
            m_displayData.m_tid = (int)tid;
        }
    }

    public string Name {
        get { return m_displayData.Name; }
    }

    public string Description {
        get { return m_displayData.Description; }
    }

    public int Quantity {
        get { return m_displayData.m_quantity; }
    }

    public int TID {
        get { return m_displayData.TID; }
    }
}
