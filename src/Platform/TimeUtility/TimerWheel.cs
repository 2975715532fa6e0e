/*
 * Fires timed callbacks from a list kept sorted by expiry, measured against a wheel clock that
 * starts at a seed time and advances by Unity Time.time deltas. Start resets the clock and
 * discards every timer, AddTimer and KillTimer edit the list by id, and Update fires expired
 * timers in order and reschedules recurring ones. Update runs from a coroutine when Start is asked
 * to auto-update; otherwise the owner has to call it.
 */
using System.Collections;
using System.Collections.Generic;
using Platform;
using UnityEngine;

namespace Platform.TimeUtility
{
	public class TimerWheel : Singleton<TimerWheel>
	{
		private bool		m_bInitialized;
		private float		m_fLastRealTime;
		private float		m_fCurrentTime;
		private float		m_fTimeDiff;
		/// <summary>
		/// Ids start at 1 and only ever increase; Start does not reset them.
		/// </summary>
		private int			m_nNextTimerID;
		private LinkedList<Timer> m_Timers;
		private float		m_fLerpTime;

		public float        CurrentTime { get { return m_fCurrentTime; } }

		public static float RemoteLerpTime { get; set; }
		/// <summary>
		/// Caps how many timers one Update processes; any negative value, such as the default -1,
		/// means no cap.
		/// </summary>
		public static int   MaxTimersPerUpdate { get; set; }

		public class Timer
		{
			public int			m_nTimerID;
			public float		m_fExpireTime;
			public bool			m_bRecurring;
			public bool			m_bLocked;
			public float		m_fInterval;
			public TimerDelegate	m_Delegate;
			public object       m_dataObject;
		}
		public delegate void TimerDelegate(Timer a_Timer);

		static TimerWheel()
		{
			RemoteLerpTime		= 10.0f;
			MaxTimersPerUpdate	= -1;
		}

		public TimerWheel()
		{
			m_bInitialized = false;
			m_nNextTimerID = 1;
			m_Timers = new LinkedList<Timer>();
			m_fLerpTime = RemoteLerpTime;
		}

		public bool Start(bool a_autoUpdate)
		{
			return Start(Time.time, a_autoUpdate);
		}

		public bool Start(float a_fCurrentTime, bool a_autoUpdate)
		{
			if (m_bInitialized)
			{
				Stop();
			}

			m_Timers.Clear();
			m_fCurrentTime    = a_fCurrentTime;
			// Later Time.time readings are measured from this one, so a seed time passed to Start
			// is kept and only advanced.
			m_fLastRealTime   = Time.time;
			m_fLerpTime       = RemoteLerpTime;
			m_bInitialized    = true;

			if( a_autoUpdate )
			{
				Runnable.Run( AutoUpdate(), "TimerWheelAutoUpdate" );
			}

			return true;
		}

		public bool Stop()
		{
			if (!m_bInitialized)
			{
				return false;
			}

			m_Timers.Clear();
			m_bInitialized = false;
			return true;
		}

		public int AddTimer(float a_fIntervalSeconds, bool a_bRecurring, bool a_bLocked, TimerDelegate a_Delegate, object a_dataObject = null)
		{
			Timer Timer = new Timer();
			Timer.m_nTimerID  = m_nNextTimerID++;
			Timer.m_fExpireTime  = m_fCurrentTime + a_fIntervalSeconds;
			Timer.m_bRecurring   = a_bRecurring;
			Timer.m_bLocked      = a_bLocked;
			Timer.m_fInterval   = a_fIntervalSeconds;
			Timer.m_Delegate     = a_Delegate;
			Timer.m_dataObject   = a_dataObject;
			InsertTimer(Timer);

			return Timer.m_nTimerID;
		}

		public bool KillTimer(int a_nTimerID)
		{
			for (LinkedListNode<Timer> node = m_Timers.First; node != null; node = node.Next)
			{
				if (node.Value.m_nTimerID == a_nTimerID)
				{
					m_Timers.Remove(node);
					return true;
				}
			}

			return false;
		}

		public void Update()
		{
			if (!m_bInitialized)
			{
				return;
			}

			float fRealTime = Time.time;
			float fElapsedSeconds = fRealTime - m_fLastRealTime;
			m_fCurrentTime  += fElapsedSeconds;
			m_fLastRealTime  = fRealTime;

			// Remote time sync adjustment

			if (m_fLerpTime < RemoteLerpTime)
			{
				// Spreads m_fTimeDiff per second over the rest of the lerp window. With
				// RemoteLerpTime 10, m_fLerpTime 8 and a 3 second frame, only 2 seconds count, and
				// the clock gains 2 × m_fTimeDiff.
				float fLerpSeconds = Mathf.Min(fElapsedSeconds, RemoteLerpTime - m_fLerpTime);
				m_fLerpTime += fLerpSeconds;
				m_fCurrentTime += m_fTimeDiff * fLerpSeconds;
			}

			int nTimersUpdated = 0;

			for (LinkedListNode<Timer> node = m_Timers.First; node != null && (MaxTimersPerUpdate < 0 || nTimersUpdated < MaxTimersPerUpdate); ++nTimersUpdated)
			{
				Timer Timer = node.Value;
				if (m_fCurrentTime < Timer.m_fExpireTime)
				{
					// The list is sorted, so the first unexpired timer ends the pass, and
					// capped-out timers wait for a later Update.
					break;
				}

				LinkedListNode<Timer> toDelete = node;
				node = node.Next;
				m_Timers.Remove(toDelete);

				if (Timer.m_bRecurring)
				{
					if( Timer.m_bLocked )
					{
						// A locked timer stays on its original grid: interval 1, expiry 5 and
						// clock 5.3 give a next expiry of 6, where an unlocked timer gets 6.3.
						Timer.m_fExpireTime += Timer.m_fInterval;
					}
					else
					{
						Timer.m_fExpireTime = m_fCurrentTime + Timer.m_fInterval;
					}

					// The timer is reinserted before its delegate runs, so the delegate can pass
					// its own id to KillTimer to stop it.
					InsertTimer(Timer);
				}

				if (Timer.m_Delegate != null)
				{
					Timer.m_Delegate(Timer);
				}
			}
		}

		private void InsertTimer(Timer a_pTimer)
		{
			if (m_Timers.First == null || m_Timers.First.Value.m_fExpireTime > a_pTimer.m_fExpireTime)
			{
				m_Timers.AddFirst(a_pTimer);
				return;
			}

			for (LinkedListNode<Timer> node = m_Timers.Last; node != null; node = node.Previous)
			{
				if (node.Value.m_fExpireTime <= a_pTimer.m_fExpireTime)
				{
					// Walking back from the tail and inserting after the last expiry that is less
					// than or equal keeps timers with equal expiry in the order they were added.
					m_Timers.AddAfter(node, a_pTimer);
					return;
				}
			}
		}
		IEnumerator AutoUpdate()
		{
			while( !ShuttingDown )
			{
				Update();

				yield return null;
			}
		}
	}
}
