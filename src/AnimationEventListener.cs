/*
 * Receives Unity animation events that carry an object, checks that the object is an
 * AnimationEventAsset, and passes it to the AnimationEventManager found at Start on this object or
 * a parent. It remembers the last frame and asset it handled, so the same asset sent twice in one
 * frame plays only once.
 */
using System;
using UnityEngine;
using Platform.Logging;

public class AnimationEventListener : MonoBehaviour
{
	private AnimationEventManager m_eventManager;

	protected int m_iLastProcessFrame;
	protected AnimationEventAsset m_lastEvent;
	protected string m_lastConditionalEvent;

	/// <summary>
	/// The manager is looked up once here; if none is found, every later event logs an error and is
	/// dropped.
	/// </summary>
	void Start()
	{
		m_eventManager = GetComponent<AnimationEventManager>();
		if ( m_eventManager == null )
		{
			m_eventManager = GetComponentInParent<AnimationEventManager>();
		}

		if ( m_eventManager == null )
		{
			Logger.LogError("AnimationEventListener" , string.Format( "AnimationEventManager not found for {0}" , gameObject.name ) );
		}
	}

	public void OnAnimationEvent( UnityEngine.Object a_obj )
	{
		if ( a_obj == null )
		{
			Logger.LogError( "AnimationEvent" , "Object sent from Animation is empty. AnimationEventMan - " + m_eventManager );
			return;
		}

		AnimationEventAsset assetEvent = a_obj as AnimationEventAsset;

		if( assetEvent == null )
		{
			Logger.LogError( "AnimationEvent" , "Object sent via OnAnimationEvent is not type AnimationEventAsset - " + a_obj + " AnimationEventMan - " + m_eventManager );
			return;
		}

		if ( m_eventManager == null )
		{
			Logger.LogError("AnimationEvent" , "AnimationEvent[" + assetEvent + "] but eventManager is null for AnimationEventMan - " + assetEvent.name);
			return;
		}
		
		int currentFrame = Time.frameCount;
		// Example: if two blended clips both fire the same asset on frame 120, the second call
		// sees frame 120 and the same asset and returns; a different asset on that frame still
		// plays.
		if (m_iLastProcessFrame == currentFrame && m_lastEvent == a_obj )
		{
			//Already played this event
			return;
		}

		m_eventManager.PlayEvent(assetEvent);    
		m_iLastProcessFrame = currentFrame;
		m_lastEvent = assetEvent;
	}
}
