using System;

/// <summary>
/// How the serializers treat a field; PF_SAVE fields are written and read.
/// </summary>
[Flags]
public enum PropertyFlags
{
	PF_NONE = 0,
	PF_SAVE = 1 << 0
}

/// <summary>
/// Gives a field, property or class its PropertyFlags; on a class it is the default for fields
/// that carry none.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
public class PropertyFlagsAttribute : Attribute
{
	public PropertyFlags m_nFlags;

	public PropertyFlagsAttribute(PropertyFlags a_flags)
	{
		m_nFlags = a_flags;
	}
}
