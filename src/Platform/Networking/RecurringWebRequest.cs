using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Platform.Networking
{
	/// <summary>
	/// Runs a request routine over and over through Runnable: one full pass, then a wait of the
	/// interval, then a new pass. Each pass runs a fresh copy of the routine as it was handed in,
	/// so the routine is written as a single pass.
	/// </summary>
	public class RecurringWebRequest
	{
		private static readonly MethodInfo sm_copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		private float m_intervalSeconds;
		private IEnumerator m_routine;
		private string m_name;
		private bool m_running;
		/// <summary>Counts the starts, so a loop left over from before a Stop ends by itself.</summary>
		private int m_run;

		public RecurringWebRequest(float a_intervalMilliseconds, IEnumerator a_routine, string a_name)
		{
			m_intervalSeconds = a_intervalMilliseconds / 1000f;
			m_routine = a_routine;
			m_name = a_name;
		}

		public bool IsRunning()
		{
			return m_running;
		}

		/// <summary>
		/// The first pass starts at once.
		/// </summary>
		public void Start()
		{
			if (m_running)
			{
				return;
			}
			m_running = true;
			Runnable.Run(Loop(++m_run), m_name);
		}

		/// <summary>
		/// A pass under way runs no further.
		/// </summary>
		public void Stop()
		{
			m_running = false;
		}

		private IEnumerator Loop(int a_run)
		{
			while (m_running && a_run == m_run)
			{
				IEnumerator pass = (IEnumerator)sm_copy.Invoke(m_routine, null);
				while (m_running && a_run == m_run && pass.MoveNext())
				{
					yield return pass.Current;
				}
				float next = Time.realtimeSinceStartup + m_intervalSeconds;
				while (m_running && a_run == m_run && Time.realtimeSinceStartup < next)
				{
					yield return null;
				}
			}
		}
	}
}
