using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Generic utility to trigger a sound when a ScrollRect's position has changed enough.
/// 
/// We had to do this customthing instead of using the individual audio components because 
/// they all target global bank ids. This just utilizes the SoundGroup class instead.
/// </summary>
[RequireComponent( typeof( ScrollRect ) )]
[AddComponentMenu( "Audio/Scroll Rect Event Sounds" )]
public class ScrollRectEventSounds : MonoBehaviour
{
	[Tooltip( "The sound to trigger when the ScrollRect position changes enough to exceed the threshold." )]
	[SerializeField]
	private GlobalSoundGroup m_sound;

	[Tooltip( "The amount the ScrollRect has to move in each direction before triggering the sound." )]
	[SerializeField]
	private Vector2 m_triggerDistanceThreshold;


	private ScrollRect m_scroll;
	private Vector2 m_previousPos;


	private void Start()
	{
		// Cached here, but OnEnable runs before Start on the first enable, so m_previousPos starts
		// at zero.
		m_scroll = GetComponent<ScrollRect>();
		if (m_scroll != null)
		{
			m_scroll.onValueChanged.AddListener( OnScrollPosChanged );
		}
	}

	private void OnEnable()
	{
		if (m_scroll != null)
		{
			// Reset our stored position to where the list is when reopened or reinitialized.
			m_previousPos = m_scroll.normalizedPosition;
		}
	}

	private void OnDestroy()
	{
		if (m_scroll != null)
		{
			m_scroll.onValueChanged.RemoveListener( OnScrollPosChanged );
		}
	}

	private void OnScrollPosChanged( Vector2 a_newPos )
	{
		if (m_sound == null) { return; }

		// Get the number of items in the scroll list to manually modulate the amount moved by.
		if (m_scroll == null || m_scroll.content == null) { return; }
		// The threshold is divided by the child count so ticks scale with list length. For
		// example, a threshold of 1 with 20 children plays a tick every 0.05 of normalized
		// movement.
		int size = m_scroll.content.childCount;
		if (size <= 0) { return; }

		var grid = m_scroll.content.GetComponent<GridLayoutGroup>();
		// With a fixed column or row count, this counts rows or columns instead of items. For
		// example, 12 children in 3 columns gives a size of 4.
		if (grid != null && grid.constraint != GridLayoutGroup.Constraint.Flexible && grid.constraintCount > 0)
		{
			// Grids do not respond to pos on all items, so we need to scale it down.
			size /= grid.constraintCount;
			if (size == 0) // can happen when list is not filled
			{
				size = 1;
			}
		}
		// A zero or negative threshold turns off ticks on that axis.
		if (m_triggerDistanceThreshold.x > 0)
		{
			var xDiff = Math.Abs( a_newPos.x - m_previousPos.x );
			if (xDiff >= m_triggerDistanceThreshold.x / size)
			{
				// Only the axis that crossed its step moves its stored position, so slow drags add
				// up until they reach the step.
				m_previousPos.x = a_newPos.x;
				m_sound.Play();
			}
		}

		if (m_triggerDistanceThreshold.y > 0)
		{
			var yDiff = Math.Abs( a_newPos.y - m_previousPos.y );
			if (yDiff >= m_triggerDistanceThreshold.y / size)
			{
				m_previousPos.y = a_newPos.y;
				// Both axes can play a sound in the same callback.
				m_sound.Play();
			}
		}
	}
}
