/*
 * Attribute that tags classes or fields with PropertyFlags, PF_SAVE by default; it may be applied
 * several times and is inherited.
 */
using System;

[AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
public class PropertyFlagsAttribute : Attribute
{
    public PropertyFlags m_nFlags = PropertyFlags.PF_SAVE;
    public PropertyFlagsAttribute( PropertyFlags a_nFlags = PropertyFlags.PF_SAVE )
    {
        this.m_nFlags = a_nFlags;
    }
}
