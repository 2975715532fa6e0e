/*
 * Serializable settings for a sequence of tutorial popups: an ID, start conditions held as
 * PopupCondition-typed entries, the ordered PopupParams steps, and the dialog, hand and
 * click-blocker prefabs. Read-only properties expose each public field.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PopupSequenceParams 
{
    public SerializedList StartConditions { get { return m_startConditions; } }
	public List<Instruction.PopupParams> Steps { get { return m_steps; } }
    public GameObject DialogPopupPrefab { get { return m_dialogPopupPrefab; } }
    public GameObject HandPopupPrefab { get { return m_handPopupPrefab; } }
    public GameObject ClickBlockerPrefab { get { return m_clickBlockerPrefab; } }
    public int ID { get { return m_id; } }

    public GameObject m_dialogPopupPrefab = null;
    public GameObject m_handPopupPrefab = null;
    public GameObject m_clickBlockerPrefab = null;

    public int m_id = 0;
    public SerializedList m_startConditions = new SerializedList(typeof(Instruction.PopupCondition));
	public List<Instruction.PopupParams> m_steps = new List<Instruction.PopupParams>();
}
