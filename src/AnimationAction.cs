using System;
using UnityEngine;

/// <summary>
/// Base for actions an animation event runs; PreCacheAssets returns true when it did loading work,
/// so caching yields a frame.
/// </summary>
[Serializable]
public class AnimationAction
{
	public virtual void Play( EventParticipant a_participant )
	{
	}

	public virtual void Stop( EventParticipant a_participant )
	{
	}

	/// <summary>
	/// Useful for caching objects which the action may need. Called when an AnimationEvent is instantiated.
	/// </summary>
	public virtual void Initialize( GameObject a_owner )
	{
	}
	
	public virtual bool PreCacheAssets()
	{
		return false;
	}
}
