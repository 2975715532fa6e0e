/*
 * A scriptable asset that holds an ordered list of AnimationAction entries. Raise plays each
 * non-null action for a participant, and StopEvent stops each one. PreCacheAssets is a coroutine
 * that waits one frame, then waits one more frame after each action that returns true, so loading
 * is spread over several frames.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using EverClicker;

[Serializable]
[CreateAssetMenu(menuName = "ScriptableObjects/AnimationEventAsset")]
public class AnimationEventAsset : TemplateObject
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	[SerializeField]
	public SerializedList m_ActionList = new SerializedList(typeof(AnimationAction));
	
	public SerializedList ActionList
	{
		get
		{
			m_ActionList.SetListType(typeof(AnimationAction));
			return m_ActionList;
		}
	}
	
	public void Raise(EventParticipant a_participant)
	{
		// A null participant makes Raise do nothing; StopEvent has no such check and passes the
		// participant to each action as it is.
		if(a_participant == null)
			return;
	
		foreach ( AnimationAction action in ActionList )
		{
			if ( action == null )
			{
				continue;
			}
			
			action.Play(a_participant);
		}
	}

	public void StopEvent(EventParticipant a_participant)
	{
		foreach ( AnimationAction action in ActionList )
		{
			if ( action == null )
			{
				continue;
			}

			action.Stop(a_participant);
		}
	}

	public IEnumerator PreCacheAssets()
	{
		yield return null;

		foreach( AnimationAction action in ActionList )
		{
			if (action == null)
			{
				continue;
			}
			
			if( action.PreCacheAssets() )
			{
				yield return null;
			}
		}
	}
}
