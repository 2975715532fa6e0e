using UnityEngine;
using System.Runtime.CompilerServices;
using System.Linq;
using System;
using UnityEngine.Serialization;

/// <summary>
/// Sound group which plays sounds only from the specified bank
/// </summary>
[System.Serializable]
public class SpecificSoundGroup : SoundGroup
{
	// Bank identifier
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	[SerializeField]
	private int m_soundBank;
	/// <summary>
	/// The bank id passed to every audio manager call in this class.
	/// </summary>
	public int BankID { get { return m_soundBank; } }

	/// <summary>
	/// Default constructor
	/// </summary>
	public SpecificSoundGroup() {}

	/// <summary>
	/// Copy constructor
	/// </summary>
	public SpecificSoundGroup( SpecificSoundGroup a_copy ) : base( a_copy )
	{
		m_soundBank = a_copy.m_soundBank;
	}

	/// <summary>
	/// Get the length of the sound clip
	/// </summary>
	public override float GetLength()
	{
		// When tid.IsNull holds for BankID, this returns 0 without preloading.
		if (tid.IsNull( BankID ))
		{
			return 0;
		}

		// Preloads the bank before asking for the length.
		Preload();

		return base.GetLength();
	}

	/// <summary>
	/// Play this sound via the audio manager
	/// </summary>
	public override void Play( AudioManager.ClipFinishedCallback a_clipFinishedCallback = null )
	{
		// Same as the base Play, but with m_soundBank instead of bank 0.
		AudioManager.Instance.Play( GroupName, m_soundBank, 1.0f, null, a_clipFinishedCallback );
	}

	/// <summary>
	/// Play the sound group on this component host with the bank specified
	/// </summary>
	public override void Play( Component a_host, AudioManager.ClipFinishedCallback a_clipFinishedCallback = null )
	{
		AudioManager.Instance.Play( a_host, GroupName, m_soundBank, 1.0f, null, a_clipFinishedCallback );
	}

	/// <summary>
	/// Play the sound group on the given GameObject with the bank specified
	/// </summary>
	public override void Play( GameObject a_object, AudioManager.ClipFinishedCallback a_clipFinishedCallback = null )
	{
		AudioManager.Instance.Play( a_object, GroupName, m_soundBank, 1.0f, null, a_clipFinishedCallback );
	}

	/// <summary>
	/// Preload this sound bank
	/// </summary>
	public void Preload()
	{
		// Loads the named group from m_soundBank through the audio manager.
		AudioManager.Instance.Preload( GroupName, m_soundBank );
	}
}
