using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using System;

/// <summary>
/// Useful class for storing and maintaining audio references throughout the system
/// </summary>
[System.Serializable]
public abstract class SoundGroup
{
	// Sound group
	[SerializeField]
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	private string m_soundGroup;
	/// <summary>
	/// The audio manager group name. An empty name means nothing has been assigned.
	/// </summary>
	public string GroupName { get { return m_soundGroup; } }


	/// <summary>
	/// Default constructor
	/// </summary>
	public SoundGroup() {}

	/// <summary>
	/// Copy constructor
	/// </summary>
	public SoundGroup( SoundGroup a_copy )
	{
		// Copies only the name. SpecificSoundGroup copies its bank in its own constructor.
		m_soundGroup = a_copy.m_soundGroup;
	}

	/// <summary>
	/// Get the length of the sound clip
	/// </summary>
	public virtual float GetLength()
	{
		// An empty name returns 0 without calling the audio manager.
		if (string.IsNullOrEmpty( GroupName ))
		{
			return 0;
		}

		return AudioManager.Instance.GetClipLength( GroupName, 0 );
	}

	/// <summary>
	/// Play the sound without the need for a host
	/// </summary>
	public virtual void Play( AudioManager.ClipFinishedCallback a_clipFinishedCallback = null )
	{
		// Uses bank 0 at volume 1. Subclasses override this to pass their own bank.
		AudioManager.Instance.Play( GroupName, 0, 1.0f, null, a_clipFinishedCallback );
	}

	/// <summary>
	/// Play the sound group on this component host
	/// </summary>
	public virtual void Play( Component a_host, AudioManager.ClipFinishedCallback a_clipFinishedCallback = null )
	{
		AudioManager.Instance.Play( a_host, GroupName, 0, 1.0f, null, a_clipFinishedCallback );
	}

	/// <summary>
	/// Play the sound group on the given GameObject
	/// </summary>
	public virtual void Play( GameObject a_object, AudioManager.ClipFinishedCallback a_clipFinishedCallback = null )
	{
		AudioManager.Instance.Play( a_object, GroupName, 0, 1.0f, null, a_clipFinishedCallback );
	}

	/// <summary>
	/// Stops the currently playing sounds on the specified host component
	/// </summary>
	public virtual void Stop( Component a_host, float a_fadeTimeInSecs = 1.0f )
	{
		// A null host is passed on to the manager as a null GameObject.
		AudioManager.Instance.Stop( a_host != null ? a_host.gameObject : null, GroupName, a_fadeTimeInSecs );
	}

	/// <summary>
	/// Stops the currently playing sounds on the specified host GameObject
	/// </summary>
	public virtual void Stop( GameObject a_object, float a_fadeTimeInSecs = 1.0f )
	{
		AudioManager.Instance.Stop( a_object, GroupName, a_fadeTimeInSecs );
	}
}
