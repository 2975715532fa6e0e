/*
 * Routes game events to handlers per component: each EventManager maps an event id to a multicast
 * delegate, handlers are added or removed per id, and NotifyEvent invokes that delegate with the
 * participant. Enabled managers sit in a static list so NotifyEventAll can broadcast to every
 * enabled one. The static GameObject overloads find a manager on an object and forward to it.
 * After OnDestroy the table is null and registration and unregistration return early.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServerShared;

public class EventManager : MonoBehaviour
{
	public delegate void EventHandler(EventParticipant a_participant, ClickerEvents a_event);

	protected Dictionary<ClickerEvents, EventHandler> EventTable = new Dictionary<ClickerEvents, EventHandler>();

	//static collection of all event managers.
	private static List<EventManager> m_globalList = new List<EventManager>();

	public void OnEnable()
	{
		lock(m_globalList)
		{
			m_globalList.Add(this);
		}
	}

	public void OnDisable()
	{
		lock(m_globalList)
		{
			m_globalList.Remove(this);
		}
	}

	private void OnDestroy()
	{
		if (EventTable != null)
		{
			EventTable.Clear();
			EventTable = null;
		}
	}

	//The function passed into RegisterForEvent must be responsible for its own alloc/dealloc.
	//It cannot be oneshot in nature and leave the memory source.
	public virtual void RegisterForEvent(ClickerEvents a_event, EventHandler a_handler)
	{
		if (EventTable == null)
			return; //do nothing, we've been destroyed.

		// Combining with += keeps earlier handlers for the same id; registering the same handler
		// twice adds it twice, so it runs twice per notification.
		if (EventTable.ContainsKey(a_event))
			EventTable[a_event] += a_handler;
		else
			EventTable.Add(a_event, a_handler);
	}

	public virtual void UnregisterEvent(ClickerEvents a_event, EventHandler a_handler)
	{
		if (EventTable == null)
			return; //do nothing, we've been destoryed.

		if (!EventTable.ContainsKey(a_event))
			return;

		EventTable[a_event] -= a_handler;
		// Removing the last handler leaves a null delegate, so the key is dropped and
		// ContainsEvent then reports false.
		if (EventTable[a_event] == null)
			EventTable.Remove(a_event);
	}

	public virtual void NotifyEvent(ClickerEvents a_event, EventParticipant a_participant = null)
	{
		EventHandler handler;
		if (EventTable.TryGetValue(a_event, out handler))
		{
			//only invoke if this instance has the event.
			if (handler != null)
				handler(a_participant, a_event);
		}
	}

	public bool ContainsEvent(ClickerEvents a_eventId)
	{
		EventHandler handler;
		return (EventTable.TryGetValue(a_eventId, out handler) && handler != null);
	}

	public static void NotifyEvent(GameObject a_actorToNotify, ClickerEvents a_event, params EventData[] a_dataList)
	{
		if (a_actorToNotify)
		{
			// This overload searches the object and its children and skips null data items, while
			// the EventParticipant overload below checks only the object itself.
			EventManager eventManager = a_actorToNotify.GetComponentInChildren<EventManager>();

			if (eventManager)
			{
				//build up the participant data.
				EventParticipant participant = new EventParticipant();

				foreach (EventData item in a_dataList)
				{
					if (item != null)
					{
						participant.AddData(item);
					}
				}

				eventManager.NotifyEvent(a_event, participant);
			}
		}
	}

	public static void NotifyEvent(GameObject a_actorToNotify, ClickerEvents a_event, EventParticipant a_participant)
	{
		if (a_actorToNotify)
		{
			EventManager eventManager = a_actorToNotify.GetComponent<EventManager>();

			if (eventManager)
			{
				eventManager.NotifyEvent(a_event, a_participant);
			}
		}
	}

	public static void NotifyEventAll(ClickerEvents a_event, EventParticipant a_participant = null)
	{
		lock (m_globalList)
		{
			// Iterates over a copy so handlers that enable or disable managers during the
			// broadcast do not change the list being enumerated.
			foreach (EventManager item in m_globalList.ToArray()) { item.NotifyEvent(a_event, a_participant); }
		}
	}
}
