/*
 * Plays a sound group at the owner object taken from the participant's HeroAnimationEventData, and
 * preloads the sound unless memory is low. PlaySound is the virtual step that subclasses replace.
 */
using System;
using UnityEngine;

[Serializable]
public class PlaySoundAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SpecificSoundGroup m_soundInfo = new SpecificSoundGroup();

	public override bool PreCacheAssets()
	{
		if (!SystemProfile.LowMemory)
		{
			GameUtils.PreloadSound(m_soundInfo, "PlaySoundAnimAction - preload sound");
		}
		// Returns true whether or not it preloaded, so the pre-cache coroutine waits a frame after
		// this action.
		return true;
	}

	public override void Play( EventParticipant participant )
	{
		if ( participant == null )
		{
			return;
		}

		//Find Owner
		GameObject animator = GetObjectFromParticipant( participant );

		PlaySound( animator );
	}

	protected virtual void PlaySound( GameObject a_animator )
	{
		Game.PlaySoundAt( a_animator, m_soundInfo.GroupName, m_soundInfo.BankID );
	}

	protected GameObject GetObjectFromParticipant( EventParticipant a_participant )
	{
		if( a_participant == null )
		{
			return null;
		}

		HeroAnimationEventData animData = a_participant.GetDataByType<HeroAnimationEventData>();
		// A missing data entry or a missing owner gives null, which Play still passes on to
		// PlaySound.
		if( animData == null || animData.Owner == null )
		{
			return null;
		}

		return animData.Owner;
	}
}
