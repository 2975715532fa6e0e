// Stand-in for the Unity engine: EventTrigger, which runs the callbacks of its click entries when it is
// clicked.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public enum EventTriggerType { PointerClick = 4 }

	public partial class EventTrigger : MonoBehaviour, IPointerClickHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		/// <summary>
		/// Set to null, triggers stays null in this stub, unlike Unity, whose getter gives a new
		/// empty list.
		/// </summary>
		public List<Entry> triggers { get; set; } = new List<Entry>();

		void Run(EventTriggerType id, BaseEventData eventData)
		{
			if (triggers == null)
				return;
			foreach (Entry e in triggers.ToArray())
				if (e.eventID == id && e.callback != null)
					e.callback.Invoke(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData) { Run(EventTriggerType.PointerClick, eventData); }
	}
}
