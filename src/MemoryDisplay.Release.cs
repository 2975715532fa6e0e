using System;
using System.Collections;
using UnityEngine;
using Logger = Platform.Logging.Logger;

public partial class MemoryDisplay
{
	/// <summary>
	/// Unloads the assets nothing references any more and collects the garbage, logging the memory
	/// before and after; IsReleasing keeps a second release from starting meanwhile.
	/// </summary>
	private static IEnumerator ReleaseAsync()
	{
		IsReleasing = true;
		string before = ToString(ResidentInUse, VirtualInUse);
		yield return Resources.UnloadUnusedAssets();
		GC.Collect();
		Logger.LogStatus("Mem", "Released memory: " + before + " -> " + ToString(ResidentInUse, VirtualInUse));
		IsReleasing = false;
	}

	/// <summary>
	/// Starts unloading the unreferenced assets and collects the garbage at once, without waiting
	/// for the unload to finish.
	/// </summary>
	public static void FreeImmediate()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
