using UnityEngine;

/// <summary>
/// Audio setup read by the AudioManager from the Audio/AudioSystemSettings prefab.
/// </summary>
public class AudioSystemSettings : MonoBehaviour
{
	[BitEnumAttribute]
	public AudioManager.ListenerFlags m_listenerMode = AudioManager.ListenerFlags.NONE;
	public Vector3 m_fixedListenerOrientation;
	public bool m_logAllSoundEvents;
	[Tooltip("Asset path of the sound bank loaded at start, empty for none.")]
	public string m_pathGlobalSoundBank;
}
