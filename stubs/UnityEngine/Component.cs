// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject != null ? m_gameObject.transform : null; } }
		internal override string GetName() { return m_gameObject != null ? m_gameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.name = value; else base.SetName(value); }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
	}

	public partial class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled { get { return m_enabled; } set { if (m_enabled != value) { m_enabled = value; EngineLoop.OnEnabledChanged(this); } } }
		public bool isActiveAndEnabled { get { return m_enabled && IsAlive(m_gameObject) && m_gameObject.activeInHierarchy; } }
	}

	/// <summary>
	/// The base of the game's scripts. The engine calls their Awake, OnEnable, Start, Update,
	/// LateUpdate, OnDisable, OnDestroy and OnApplication* methods by name (see EngineLoop).
	/// </summary>
	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_enableSent, m_started;
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		/// <summary>Runs the routine up to its first yield now, then goes on in the frames (see EngineLoop).</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!IsAlive(m_gameObject) || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine, null);
		}
		/// <summary>Starts the behaviour's method of that name (no parameters) as a coroutine that StopCoroutine(methodName) can stop.</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, null);
			// On an inactive object this returns null without the error the IEnumerator overload
			// logs; Unity logs that error for both.
			if (!IsAlive(m_gameObject) || !m_gameObject.activeInHierarchy) return null;
			return Coroutine.Start(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in m_coroutines.ToArray()) if (c.m_routine == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_owner == this) routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in m_coroutines.ToArray()) if (c.m_methodName == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines.ToArray()) c.Stop(); }
	}
}
