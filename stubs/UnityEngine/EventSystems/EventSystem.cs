// Stand-in for the Unity engine: UnityEngine.EventSystems. No pointer or keyboard is read; events reach
// the game's handlers when they are sent to an object with ExecuteEvents (or called directly).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract partial class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnRectTransformDimensionsChange() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public partial class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();

		GameObject m_selected;

		/// <summary>The most recently enabled event system.</summary>
		public static EventSystem current
		{
			// This stub returns the most recently enabled event system and has no setter, unlike
			// Unity, whose current is the first system in its list and can be set; with a single
			// event system both give the same one.
			get { return s_systems.Count > 0 ? s_systems[s_systems.Count - 1] : null; }
		}

		/// <summary>
		/// Starts at 5 in this stub, where a new EventSystem in Unity starts at 10.
		/// </summary>
		public int pixelDragThreshold { get; set; } = 5;

		public GameObject currentSelectedGameObject { get { return m_selected; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			s_systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_systems.Remove(this);
			base.OnDisable();
		}

		/// <summary>Selects the object; the selectables of the object left behind are told they lost the selection.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// Unlike Unity, which sends the deselect event to the old object and the select event
			// to the new one through ExecuteEvents, this stub only calls OnDeselected on the old
			// object's Selectables, so the new object hears nothing.
			if (m_selected == selected)
				return;
			GameObject previous = m_selected;
			m_selected = selected;
			if (previous != null)
				foreach (UI.Selectable s in previous.GetComponents<UI.Selectable>())
					s.OnDeselected();
		}
	}

	public partial class BaseEventData
	{
		readonly EventSystem m_eventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_eventSystem = eventSystem;
		}

		public GameObject selectedObject
		{
			get { return m_eventSystem != null ? m_eventSystem.currentSelectedGameObject : null; }
			set { if (m_eventSystem != null) m_eventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public partial class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool dragging { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

	/// <summary>Sends an event to the handlers of one object.</summary>
	public static partial class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
		public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, e) => h.OnInitializePotentialDrag((PointerEventData)e);
		public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, e) => h.OnBeginDrag((PointerEventData)e);
		public static readonly EventFunction<IDragHandler> dragHandler = (h, e) => h.OnDrag((PointerEventData)e);
		public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, e) => h.OnEndDrag((PointerEventData)e);
		public static readonly EventFunction<IScrollHandler> scrollHandler = (h, e) => h.OnScroll((PointerEventData)e);

		/// <summary>Calls the function on every enabled component of the target that handles T; true when one did.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
				return false;
			bool handled = false;
			foreach (Component c in target.GetComponents<Component>())
			{
				if (!(c is T) || (c is Behaviour b && !b.isActiveAndEnabled))
					continue;
				try
				{
					functor((T)(object)c, eventData);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
				handled = true;
			}
			return handled;
		}
	}
}
