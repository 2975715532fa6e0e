using System;
using UnityEngine;


[Serializable]
public class PlayTrackedSoundAnimAction : PlaySoundAnimAction
{
	public enum SoundStatus
	{
		Started,
		Stopped
	}

	// Fired everytime a sound starts and stops
	public static System.Action<string, SoundStatus> TrackSound;


	/// <summary>
	/// Only when someone listens is a stop callback passed, so every Started is paired with a
	/// Stopped.
	/// </summary>
	protected override void PlaySound( GameObject a_animator )
	{
		// if no one is listening then just act normal
		if( TrackSound == null )
		{
			base.PlaySound( a_animator );
			return;
		}

		TrackSound( m_soundInfo.GroupName, SoundStatus.Started );
		Game.PlaySoundAt( a_animator, m_soundInfo.GroupName, m_soundInfo.BankID, OnSoundStopped );
	}
	
	/// <summary>
	/// Static because TrackSound is static; a listener that unsubscribes before a sound ends would
	/// leave this null.
	/// </summary>
	static private void OnSoundStopped( GameObject obj, string group )
	{		
		System.Action<string, SoundStatus> handler = TrackSound;
		if( handler != null )
			handler( group, SoundStatus.Stopped );
	}
}
