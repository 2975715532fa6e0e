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
