/*
 * Passes drag and scroll events from a child object to a parent ScrollRect, so the parent can
 * scroll when the drag starts on the child. A single pointer is tracked: once a drag begins, drag
 * events from any other pointer ID are dropped until that drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PassEventsToScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, IInitializePotentialDragHandler
{
	public ScrollRect m_parentScrollRect;

	private bool	m_activePointer;
	private int		m_activePointerID;

	public void OnInitializePotentialDrag(PointerEventData a_data)
	{
		// A potential drag from a second pointer is ignored while another pointer is dragging.
		if (m_activePointer && m_activePointerID != a_data.pointerId)
		{
			return;
		}

		if (m_parentScrollRect != null)
		{
			m_parentScrollRect.OnInitializePotentialDrag(a_data);
		}
	}

	public void OnBeginDrag(PointerEventData a_data)
	{
		if (m_activePointer && m_activePointerID != a_data.pointerId)
		{
			return;
		}

		m_activePointer = true;
		m_activePointerID = a_data.pointerId;
		m_parentScrollRect.OnBeginDrag(a_data);
	}

	public void OnEndDrag(PointerEventData a_data)
	{
		if (!m_activePointer || m_activePointerID != a_data.pointerId)
		{
			return;
		}

		m_activePointer = false;
		// The pointer ID is reset to zero. It is not checked again until m_activePointer is set by
		// the next begin-drag.
		m_activePointerID = 0;

		if (m_parentScrollRect != null)
		{
			// The parent is enabled before it receives the end-drag, which undoes any disabling
			// done elsewhere during the drag.
			m_parentScrollRect.enabled = true;
		}

		m_parentScrollRect.OnEndDrag(a_data);
	}

	public void OnDrag(PointerEventData a_data)
	{
		if (!m_activePointer || m_activePointerID != a_data.pointerId)
		{
			return;
		}

		if (m_parentScrollRect != null)
		{
			m_parentScrollRect.OnDrag(a_data);
		}
	}

	public void OnScroll(PointerEventData a_data)
	{
		// A scroll is passed on unless a drag by a different pointer is active.
		if (m_activePointer && m_activePointerID != a_data.pointerId)
		{
			return;
		}

		if (m_parentScrollRect != null)
		{
			m_parentScrollRect.OnScroll(a_data);
		}
	}
}
