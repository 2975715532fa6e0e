/*
 * Unity component holding a tid that identifies a template, exposing it as int and uint values
 * with null checks, clearing and generation all forwarded to the tid. Only one can be added to a
 * GameObject.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("Game/TemplateID")]
public class TemplateID : MonoBehaviour, ITemplate
{
    /// <summary>
    /// The ITemplate name is the Unity object's name.
    /// </summary>
    string ITemplate.name { get { return base.name; } }

    /// <summary>
    /// Hidden in the inspector but serialized by Unity, and flagged PF_SAVE.
    /// </summary>
    [HideInInspector]
    [TooltipAttribute( "The actual unique ID for this template." )]
    [SerializeField]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    private tid m_tid = new tid();
    
    public int TID { get { return m_tid.TID; } }
    public uint UTID { get { return m_tid.UTID; } }
    public bool IsNull() { return tid.IsNull( m_tid ); }
    /// <summary>
    /// Unity's == null is also true for destroyed objects, which then count as null too.
    /// </summary>
    public static bool IsNull( TemplateID a_templateID ) { return a_templateID == null || a_templateID.IsNull(); }
    public override String ToString() { return m_tid.ToString(); }
    public string GetTIDWithPrefix() { return m_tid.GetTIDWithPrefix(); }
    public void Clear() { m_tid.Clear(); }
    public void Generate() { m_tid.Generate(); }

    /// <summary>
    /// A null reference or a null tid converts to 0.
    /// </summary>
    public static explicit operator int( TemplateID a_templateID )
    { return TemplateID.IsNull( a_templateID ) ? 0 : a_templateID.TID; }

    public static explicit operator uint( TemplateID a_templateID )
    { return TemplateID.IsNull( a_templateID ) ? 0 : a_templateID.UTID; }
}
