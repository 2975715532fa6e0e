using UnityEngine;

[CreateOnLoadAttribute(CreateOnLoadAttribute.LoadType.SERVER)]
class AssemblyContext
{
	static private bool sm_bIsServer;
	
	/// <summary>
	/// Sets the shared static flag, so IsServer stays false until something creates an instance,
	/// such as a SERVER load.
	/// </summary>
	public AssemblyContext()
	{
		sm_bIsServer = true;
	}

	static public bool IsServer()
	{
		return sm_bIsServer;
	}

	static public bool IsClient()
	{
		return !sm_bIsServer;
	}
}
