/*
 * Maps ClickerEvents to GameActions from a serialized list and starts the matching action when an
 * event fires. Start loads the list and finds the DataCacheBehavior. If the cache is not yet
 * initialized, a coroutine polls every quarter second before finishing. CompleteStart registers
 * OnEvent with the cache's EventManager for every holder whose action has key frames, then raises
 * OnStart and sets HasStarted. OnDestroy unregisters the same holders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Platform.Logging;

/// <summary>
/// One saved pairing of an event with the action it triggers.
/// </summary>
[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EventActionHolder
{
	public GameAction m_eventAction = new GameAction();
	public ClickerEvents m_event = ClickerEvents.EVENT_DEATH;
}
	
public class EventActionBehavior : MonoBehaviour
{

	public SerializedList m_eventActionList = new SerializedList(typeof(EventActionHolder));
	protected DataCacheBehavior m_dataCacheBehavior;
	
	private static string SUBSYSTEM = "EventActionBehavior";

	public bool HasStarted { get; private set; }

	public delegate void StartDelegate();
	public event StartDelegate OnStart;

	// Use this for initialization
	void Start ()
	{
		// The type is set before LoadList so entries load as EventActionHolder.
		m_eventActionList.SetListType(typeof(EventActionHolder));
		m_eventActionList.LoadList();
		
		m_dataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
		// Without a cache, nothing is registered, OnStart is never raised and HasStarted stays
		// false.
		if(!m_dataCacheBehavior)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "No Data Cache Behavior found on " + gameObject.name);
			return;
		}
		
		if(!m_dataCacheBehavior.Initialized)
		{
			// Defers CompleteStart until the cache's own Start has run.
			Runnable.Run(WaitForDataCache(), "WaitForDataCache");
			return;
		}

		CompleteStart();
	}
	
	protected IEnumerator WaitForDataCache()
	{
		// Only a present cache is waited on; otherwise completion runs at once.
		if(m_dataCacheBehavior)
		{
			while(!m_dataCacheBehavior.Initialized)
			{
				yield return new WaitForSeconds(0.25f);
			}
		}
		
		CompleteStart();
	}

	/// <summary>
	/// Sets up the events, then invokes the OnStart subscribers once and clears them; both the
	/// direct and the deferred start end here.
	/// </summary>
	private void CompleteStart()
	{
		SetupEvents();

		if (OnStart != null)
		{
			OnStart();
			OnStart = null;
		}
		HasStarted = true;
	}
	
	protected void SetupEvents()
	{
		if(!m_dataCacheBehavior.EventMgr)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "No Event Manager set up in Data Cache Behavior!");
			return;
		}
			
		// Each qualifying holder registers OnEvent, so two holders for one event register it
		// twice.
		foreach(EventActionHolder actionHolder in m_eventActionList)
		{
			if(actionHolder.m_eventAction != null && actionHolder.m_eventAction.HasKeyFrames)
			{
				actionHolder.m_eventAction.Initialize(gameObject);
				if(m_dataCacheBehavior.EventMgr)
				{
					m_dataCacheBehavior.EventMgr.RegisterForEvent(actionHolder.m_event, OnEvent);
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	protected void OnDestroy()
	{
		if(m_dataCacheBehavior && m_dataCacheBehavior.EventMgr)
		{
			foreach(EventActionHolder actionHolder in m_eventActionList)
			{
				// Uses the same filter as SetupEvents, so unregistering mirrors registration.
				if(actionHolder.m_eventAction != null && actionHolder.m_eventAction.HasKeyFrames)
				{
					m_dataCacheBehavior.EventMgr.UnregisterEvent(actionHolder.m_event, OnEvent);
				}
			}
		}
	}
	
	protected void OnEvent(EventParticipant a_participant, ClickerEvents a_event)
	{
		if(a_participant == null)
		{
			return;
		}
		
		if (m_dataCacheBehavior && m_dataCacheBehavior.GameActionBehavior != null)
		{
			// GetByEvent returns the first holder for the event. The running check stops a repeat
			// notification from restarting an action already in progress.
			GameAction action = GetByEvent(a_event);
			if(action != null && action.HasKeyFrames && !m_dataCacheBehavior.GameActionBehavior.IsRunningAction(action))
			{
				GameActionContext context = new GameActionContext(gameObject, action, null, null);
	
				m_dataCacheBehavior.GameActionBehavior.StartAction(context, action.QueueAction);
			}
		}
	}

	public GameAction GetByEvent(ClickerEvents a_event)
	{
		foreach(EventActionHolder actionHolder in m_eventActionList)
		{
			if(actionHolder.m_event == a_event)
			{
				return actionHolder.m_eventAction;
			}
		}
		// Null when no holder lists the event, which OnEvent then ignores.
		return null;
	}
}
