using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Small helpers the game shares: timers and routines run through Runnable under the name given
/// (which is also the id returned, so Runnable.Cancel(name) stops them) and particle FX toggling.
/// The preloading of sounds and strings is in GameUtils.Preload.cs.
/// </summary>
public static partial class GameUtils
{
	private static int s_uniqueId;

	/// <summary>
	/// One timer that calls every handler of m_timedEvent each time it fires, so many objects can
	/// share a single timer.
	/// </summary>
	public class SharedTimer
	{
		public Action m_timedEvent;

		/// <summary>
		/// First fires after a_time seconds, then (when a_autoReset) every a_resetTime seconds, or
		/// every a_time seconds when a_resetTime is negative.
		/// </summary>
		public SharedTimer(string a_name, float a_time, bool a_autoReset, float a_resetTime = -1f)
		{
			AddTimer(OnTimer, a_name, a_time, a_autoReset, a_resetTime);
		}

		private void OnTimer()
		{
			if (m_timedEvent != null)
			{
				m_timedEvent();
			}
		}
	}

	/// <summary>
	/// Numbers that differ from every other one handed out while the game runs.
	/// </summary>
	public static int GetUniqueId()
	{
		return ++s_uniqueId;
	}

	/// <summary>
	/// Calls a_action once a_time seconds have passed (at the earliest on the next frame). With
	/// autoReset it goes on calling every resetTime seconds (a_time when resetTime is negative)
	/// until cancelled. unscaledTime counts real time, so pausing through Time.timeScale does not
	/// hold it.
	/// </summary>
	public static string AddTimer(Action a_action, string a_name, float a_time = 0f, bool autoReset = false, float resetTime = -1f, bool unscaledTime = false)
	{
		Runnable.Run(TimerCR(a_action, a_time, autoReset, resetTime, unscaledTime), a_name);
		return a_name;
	}

	public static string AddTimerWithArgument<T>(Action<T> a_action, string a_name, T a_argument, float a_time = 0f, bool autoReset = false, float resetTime = -1f, bool unscaledTime = false)
	{
		return AddTimer(() => a_action(a_argument), a_name, a_time, autoReset, resetTime, unscaledTime);
	}

	/// <summary>
	/// Runs a_routine under a_name; with waitForFrames it takes its first step on the next frame
	/// instead of inside this call.
	/// </summary>
	public static string AddRunnable(IEnumerator a_routine, string a_name, bool waitForFrames = false)
	{
		Runnable.Run(waitForFrames ? NextFrameCR(a_routine) : a_routine, a_name);
		return a_name;
	}

	public static void ShowParticleFX(bool a_enable, Transform a_fx)
	{
		// Switching the object off and on again restarts its particle systems.
		if (a_fx != null)
		{
			a_fx.gameObject.SetActive(a_enable);
		}
	}

	private static IEnumerator TimerCR(Action a_action, float a_time, bool a_autoReset, float a_resetTime, bool a_unscaledTime)
	{
		float wait = a_time;
		do
		{
			float start = a_unscaledTime ? Time.unscaledTime : Time.time;
			do
			{
				yield return null;
			}
			while ((a_unscaledTime ? Time.unscaledTime : Time.time) - start < wait);

			a_action();
			wait = (a_resetTime >= 0f) ? a_resetTime : a_time;
		}
		while (a_autoReset);
	}

	private static IEnumerator NextFrameCR(IEnumerator a_routine)
	{
		yield return null;
		while (a_routine.MoveNext())
		{
			yield return a_routine.Current;
		}
	}
}
