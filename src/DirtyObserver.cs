/*
 * Propagates a dirty signal down an acyclic graph of observers: setting Dirty to true runs
 * OnDirty, which clears the flag and raises OnObjectDirtyEvent, then marks every direct observer
 * dirty, which repeats the same steps in turn.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class DirtyObserver
{
	private bool m_dirty = false;
    private List<DirtyObserver> m_observers;
    public Action OnObjectDirtyEvent;
    public delegate void RefreshDelegate(DirtyObserver a_observer);

    virtual public string Name { get { return string.Empty; } }

	/// <summary>
	/// Depth-first search of this node and everything reachable through its observers; AddObserver
	/// relies on it to detect duplicates and loops.
	/// </summary>
	private bool Contains(DirtyObserver a_observer)
	{
		if (a_observer == this)
		{
			return true;
		}

        if (m_observers != null)
        {
            if (m_observers.Contains(a_observer))
            {
                return true;
            }

            if (m_observers.Any(a_entry => a_entry.Contains(a_observer)))
            {
                return true;
            }
        }

        return false;
	}

	/// <summary>
	/// Ignores itself, anything already reachable through its observers, and anything that already
	/// reaches this node, so duplicates and loops are never added.
	/// </summary>
	public void AddObserver(DirtyObserver a_observer)
	{
		if (Contains(a_observer) || a_observer.Contains(this))
		{
			return;
		}

		if (m_observers == null)
		{
			m_observers = new List<DirtyObserver>();
		}

		m_observers.Add(a_observer);
	}

    public void AddObserversFrom(DirtyObserver a_observer)
    {
        if (a_observer.m_observers != null)
        {
            foreach (DirtyObserver observer in a_observer.m_observers)
            {
                AddObserver(observer);
            }
        }
    }

    /// <summary>
    /// Calls the delegate for direct observers only, not deeper ones.
    /// </summary>
    public void RefreshObservers(RefreshDelegate Refresh)
    {
        if (m_observers != null)
        {
            m_observers.ForEach(a_observer => 
                { 
                    Refresh(a_observer); 
                });
        }
    }

	public void RemoveObserver(DirtyObserver a_observer)
	{
		if (m_observers != null)
		{
			m_observers.Remove(a_observer);
		}
	}

	private void DirtyObservers()
	{
		if (m_observers != null)
		{
            m_observers.ForEach(a_observer =>
                {
                    a_observer.Dirty = true;
                });
		}
	}

	protected bool Dirty
	{
		get
		{
			return m_dirty;
		}
		set
		{
			// Only a change from false to true propagates; setting true while already true does
			// nothing.
			if (m_dirty != value)
			{
				m_dirty = value;

				if (m_dirty)
				{
					OnDirty();
					DirtyObservers();
				}
			}
		}
	}

	protected virtual void OnDirty()
	{
		// Resets the flag at once so the next dirty mark propagates again; an override that skips
		// base leaves it true, and later marks are then ignored.
		Dirty = false;
        if (OnObjectDirtyEvent != null)
        {
            OnObjectDirtyEvent();
        }
	}
}
