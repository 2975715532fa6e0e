using System;

namespace Platform.Security
{
	// means a name and type is inconsistent with persisted data
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Method,
	                AllowMultiple = true)]
	class ObfuscateAttribute : Attribute
	{
	}
	
	// means enum conversion to integers is inconsistent with persisted data
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	class FlowObfuscateAttribute : Attribute
	{
	}
	
	// means the "method to offset" mapping in a class may differ
    // each time the assembly is built, and therefore you could not rely on this method being exposed by index
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	class MethodCallObfuscateAttribute : Attribute
	{
	}
}
