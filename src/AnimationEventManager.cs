/*
 * Plays AnimationEventAsset instances for its game object. Each PlayEvent builds a new
 * EverClicker.AnimationEvent, which initializes the asset's actions with this object, then raises
 * it with one shared EventParticipant. At Start it also runs a named coroutine that pre-caches the
 * listed assets, and OnDestroy cancels that coroutine by the same name.
 */
using EverClicker;
using Platform;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Platform.Logging;

public class AnimationEventManager : MonoBehaviour
{
	[SerializeField]
	public List<AnimationEventAsset> m_cacheEvents = new List<AnimationEventAsset>();

	protected Animator m_animator;
	protected EventParticipant m_eventParticipant;
	private string m_runnableName = null;

	void Start()
	{
		m_animator = gameObject.GetComponentInChildren<Animator>();
		// The name includes the object name, so objects with different names get different
		// runnables. It stays null if Start never ran, and OnDestroy checks for that.
		m_runnableName = "CacheEventsCR" + name;
		Runnable.Run( CacheEventsCR() , m_runnableName );
	}
	
	private void OnDestroy()
	{
		if(!string.IsNullOrEmpty(m_runnableName))
		{
			Runnable.Cancel(m_runnableName);
		}
	}

	private IEnumerator CacheEventsCR()
	{
		yield return null;

		foreach( var item in m_cacheEvents )
		{
			yield return Runnable.Run( item.PreCacheAssets(), "PreCacheAssets " + gameObject.name );
		}
	}
	
	public void PlayEvent(AnimationEventAsset a_animEventAsset)
	{
		if(a_animEventAsset == null)
		{
			Logger.LogError("AnimationEventManager" , "PlayEvent called with a null AnimationEventAsset");
			return;
		}
		
		EverClicker.AnimationEvent animEvent = new EverClicker.AnimationEvent(a_animEventAsset, gameObject);
		animEvent.PlayEvent(GetParticipant());
	}
	
	protected EventParticipant GetParticipant()
	{
		// The participant and its HeroAnimationEventData, which holds the owner object and this
		// manager, are built on first use and reused by every later event.
		if(m_eventParticipant == null)
		{
			m_eventParticipant = new EventParticipant();
			
			HeroAnimationEventData eventData = new HeroAnimationEventData();
			eventData.Owner = this.gameObject;
			eventData.AnimationEventManager = this;
			
			m_eventParticipant.AddData(eventData);
		}
		
		return m_eventParticipant;
	}
}
