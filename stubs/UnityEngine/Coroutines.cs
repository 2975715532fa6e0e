// Stand-in for the Unity engine: the yield instructions a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	/// <summary>
	/// A running coroutine. A yielded null (or any other value) resumes it in the next frame after
	/// Update; WaitForSeconds after that much game time; WaitForEndOfFrame after LateUpdate; an
	/// AsyncOperation once done; a yielded IEnumerator (also a CustomYieldInstruction or WWW) runs
	/// as a nested coroutine and a yielded Coroutine is waited for, resuming when it ends.
	/// </summary>
	public sealed partial class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Operation, Routine }

		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		internal Wait m_wait;
		internal int m_waitFrame;
		internal float m_waitUntil;
		internal AsyncOperation m_operation;
		private List<Coroutine> m_waiters;

		internal Coroutine() { }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
			owner.m_coroutines.Add(c);
			EngineLoop.s_coroutines.Add(c);
			c.Step();
			return c;
		}

		internal void Stop()
		{
			if (m_done) return;
			m_done = true;
			m_wait = Wait.None;
			m_owner.m_coroutines.Remove(this);
			EngineLoop.s_coroutines.Remove(this);
		}

		/// <summary>Runs the routine to its next yield and decides what it waits on.</summary>
		internal void Step()
		{
			m_wait = Wait.None;
			m_waitFrame = Time.frameCount;
			while (!m_done)
			{
				bool more;
				try { more = m_routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (m_done) return;
				if (!more) { Finish(); return; }
				object y = m_routine.Current;
				if (y is WaitForSeconds ws) { m_wait = Wait.Seconds; m_waitUntil = Time.time + ws.m_Seconds; return; }
				if (y is WaitForEndOfFrame) { m_wait = Wait.EndOfFrame; return; }
				if (y is AsyncOperation op)
				{
					if (op.isDone) continue;
					m_wait = Wait.Operation; m_operation = op; return;
				}
				if (y is Coroutine other)
				{
					if (other.m_done) continue;
					(other.m_waiters ?? (other.m_waiters = new List<Coroutine>())).Add(this);
					m_wait = Wait.Routine; return;
				}
				if (y is IEnumerator nested)
				{
					Coroutine child = Start(m_owner, nested, null);
					if (child.m_done) continue;
					child.m_waiters = new List<Coroutine> { this };
					m_wait = Wait.Routine; return;
				}
				m_wait = Wait.NextFrame; return;
			}
		}

		private void Finish()
		{
			Stop();
			if (m_waiters == null) return;
			foreach (Coroutine w in m_waiters)
				if (!w.m_done && w.m_wait == Wait.Routine) w.Step();
		}

		internal bool Due(Wait phase)
		{
			if (m_done) return false;
			bool later = phase == Wait.NextFrame && Time.frameCount > m_waitFrame;
			switch (m_wait)
			{
				case Wait.NextFrame: return later;
				case Wait.Seconds: return later && Time.time >= m_waitUntil;
				case Wait.Operation: return later && m_operation.isDone;
				case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
				default: return false;
			}
		}
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed partial class WaitForEndOfFrame : YieldInstruction { }

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private readonly float m_until;
		public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until; } }
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal float m_progress;
		public bool isDone { get; internal set; }
		/// <summary>1 when done; a scene load held back by allowSceneActivation stays at 0.9.</summary>
		public float progress { get { return isDone ? 1f : m_progress; } }
		/// <summary>A scene load waits while this is false.</summary>
		public bool allowSceneActivation { get; set; } = true;
	}
}
