using UnityEngine;
using System;

/// <summary>
/// Global sound group that references global sounds that can play at any time
/// </summary>
[System.Serializable]
public class GlobalSoundGroup : SoundGroup
{	
	/// <summary>
	/// Adds no behaviour of its own and plays through the base class with bank 0.
	/// </summary>
	public GlobalSoundGroup() {}
}
