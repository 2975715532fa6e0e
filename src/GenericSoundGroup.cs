using UnityEngine;
using System.Runtime.CompilerServices;
using UnityEngine.Serialization;

/// <summary>
/// Generic sound group that plays the sound without regard to any specific sound bank being loaded
/// </summary>
[System.Serializable]
public class GenericSoundGroup : SoundGroup
{
	/// <summary>
	/// Adds no behaviour of its own and plays through the base class with bank 0.
	/// </summary>
	public GenericSoundGroup() {}
}
