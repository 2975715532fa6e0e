// Stand-in for the Unity engine: ScrollRect. Dragging and scrolling move the content (no inertia or
// elastic bounds); the normalized position is real rectangle math between the content and the view,
// and onValueChanged is raised in LateUpdate when the content has moved, as the engine does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public partial class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] float m_ScrollSensitivity = 1f;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		Vector2 m_pointerStart, m_contentStart;
		bool m_dragging;
		Vector2? m_lastPosition;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		RectTransform ViewRect { get { return (RectTransform)transform; } }

		/// <summary>0..1 on each axis: 0 shows the content's left/bottom edge, 1 its right/top edge.</summary>
		public Vector2 normalizedPosition
		{
			get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
			set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
		}

		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }

		/// <summary>The content's rectangle in the view's space.</summary>
		void Bounds(out Rect view, out Rect contentBounds)
		{
			view = ViewRect.rect;
			contentBounds = view;
			if (m_Content == null)
				return;
			Vector3[] corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Matrix4x4 toView = ViewRect.worldToLocalMatrix;
			float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
			foreach (Vector3 corner in corners)
			{
				Vector3 p = toView.MultiplyPoint3x4(corner);
				xMin = Mathf.Min(xMin, p.x);
				yMin = Mathf.Min(yMin, p.y);
				xMax = Mathf.Max(xMax, p.x);
				yMax = Mathf.Max(yMax, p.y);
			}
			contentBounds = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
		}

		static float Along(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

		float GetNormalized(int axis)
		{
			Rect view, c;
			Bounds(out view, out c);
			float hidden = Along(c.size, axis) - Along(view.size, axis);
			if (hidden <= 0f)
				return Along(view.min, axis) > Along(c.min, axis) ? 1f : 0f;
			return (Along(view.min, axis) - Along(c.min, axis)) / hidden;
		}

		void SetNormalized(int axis, float value)
		{
			if (m_Content == null)
				return;
			Rect view, c;
			Bounds(out view, out c);
			float hidden = Along(c.size, axis) - Along(view.size, axis);
			float move = Along(view.min, axis) - value * hidden - Along(c.min, axis);
			if (Mathf.Abs(move) <= 0.01f)
				return;
			Vector3 local = m_Content.localPosition;
			if (axis == 0)
				local.x += move;
			else
				local.y += move;
			m_Content.localPosition = local;
		}

		/// <summary>The content has no inertia here, so there is no movement to stop.</summary>
		public void StopMovement() { }

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (!IsActive() || m_Content == null)
				return;
			m_pointerStart = eventData.position;
			m_contentStart = m_Content.anchoredPosition;
			m_dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_dragging || !IsActive())
				return;
			Move(m_contentStart + (eventData.position - m_pointerStart));
		}

		public virtual void OnEndDrag(PointerEventData eventData) { m_dragging = false; }

		/// <summary>Scrolling up shows what is above: the content moves down by the scroll delta.</summary>
		public virtual void OnScroll(PointerEventData eventData)
		{
			if (!IsActive() || m_Content == null)
				return;
			Vector2 delta = eventData.scrollDelta;
			delta.y *= -1f;
			Move(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
		}

		void Move(Vector2 position)
		{
			Vector2 current = m_Content.anchoredPosition;
			if (!m_Horizontal)
				position.x = current.x;
			if (!m_Vertical)
				position.y = current.y;
			m_Content.anchoredPosition = position;
		}

		protected virtual void LateUpdate()
		{
			if (m_Content == null)
				return;
			Vector2 position = m_Content.anchoredPosition;
			if (m_lastPosition.HasValue && m_lastPosition.Value != position)
				m_OnValueChanged.Invoke(normalizedPosition);
			m_lastPosition = position;
		}
	}
}
