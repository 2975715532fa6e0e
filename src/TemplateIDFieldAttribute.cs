/*
 * Property attribute carrying a template type, an optional label and tooltip, and alternate types
 * for a field; a Unity property drawer can read these.
 */
using System;
using UnityEngine;

public class TemplateIDFieldAttribute : PropertyAttribute
{
    public readonly Type m_type;
    public readonly Type[] m_alternateTypes;
    public readonly string m_sLabel;
    public readonly string m_sTooltip;

    public TemplateIDFieldAttribute( Type a_type, string a_sLabel = null, string a_sTooltip = null, params Type[] a_alternateTypes )
    {
        this.m_type = a_type;
        this.m_sLabel = a_sLabel;
        this.m_sTooltip = a_sTooltip;
        this.m_alternateTypes = a_alternateTypes;
    }

} // class TemplateIDFieldAttribute
