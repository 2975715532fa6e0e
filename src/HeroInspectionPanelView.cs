/*
 * Holds the shared serialized UI references, the background, icon, name, description and active
 * and inactive materials, that the ability and talent inspection views fill in.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroInspectionPanelView :MonoBehaviour
{
    [SerializeField] protected Image m_background = null;
    [SerializeField] protected Image m_icon = null;
    [SerializeField] protected Text m_name = null;
    [SerializeField] protected Text m_description = null;
    [SerializeField] protected Material m_activeMaterial = null;
    [SerializeField] protected Material m_inactiveMaterial = null;
}
