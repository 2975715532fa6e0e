// Stand-in for the Unity engine: EngineLoop, the player loop (not in Unity's API). The host calls RunFrame once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// The engine's player loop. The host (stubs/Player, or a test) calls RunFrame(deltaTime) once a
	/// frame. A frame: Time advances; a pending scene load happens; Start goes to the behaviours that
	/// have not started; Update; coroutines waiting on a frame, on seconds or on an
	/// AsyncOperation resume; LateUpdate; coroutines waiting for the end of the frame resume; objects
	/// given to Destroy are destroyed. Messages are the behaviours' own methods, found by name.
	/// </summary>
	public static partial class EngineLoop
	{
		internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> s_scriptableObjects = new List<ScriptableObject>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<Object> s_destroyQueue = new List<Object>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		private static bool s_quitRequested;

		/// <summary>True once the application has quit (Application.Quit or Quit): the host stops calling RunFrame.</summary>
		public static bool HasQuit { get; private set; }

		/// <summary>Runs one frame of deltaTime seconds (scaled by Time.timeScale for game time).</summary>
		public static void RunFrame(float deltaTime)
		{
			if (HasQuit) return;
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.unscaledTime += deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;

			SceneManager.ProcessPendingLoad();
			RunStarts();
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_started && mb.m_enableSent) Send(mb, "Update");
			foreach (Coroutine c in s_coroutines.ToArray())
				if (c.Due(Coroutine.Wait.NextFrame)) c.Step();
			RunStarts();
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_started && mb.m_enableSent) Send(mb, "LateUpdate");
			foreach (Coroutine c in s_coroutines.ToArray())
				if (c.Due(Coroutine.Wait.EndOfFrame)) c.Step();
			while (s_destroyQueue.Count > 0)
			{
				Object[] due = s_destroyQueue.ToArray();
				s_destroyQueue.Clear();
				foreach (Object o in due) if (Object.IsAlive(o)) DestroyNow(o);
			}
			if (s_quitRequested) Quit();
		}

		/// <summary>Sends OnApplicationQuit to every behaviour, destroys every object and saves PlayerPrefs.</summary>
		public static void Quit()
		{
			if (HasQuit) return;
			HasQuit = true;
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Object.IsAlive(mb)) Send(mb, "OnApplicationQuit");
			foreach (GameObject go in s_gameObjects.ToArray())
				if (Object.IsAlive(go) && go.transform.parent == null) DestroyNow(go);
			foreach (ScriptableObject so in s_scriptableObjects.ToArray()) DestroyNow(so);
			PlayerPrefs.Save();
		}

		/// <summary>Sends OnApplicationPause(paused) to every active behaviour, as when the player goes to or comes back from the background.</summary>
		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

		/// <summary>Sends OnApplicationFocus(focused) to every active behaviour.</summary>
		public static void Focus(bool focused) { Broadcast("OnApplicationFocus", focused); }

		private static void Broadcast(string message, bool value)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Object.IsAlive(mb) && mb.m_gameObject.activeInHierarchy) Send(mb, message, value);
		}

		internal static void RequestQuit() { s_quitRequested = true; }

		private static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
				{
					if (mb.m_started || !mb.m_enableSent) continue;
					mb.m_started = true;
					any = true;
					Send(mb, "Start");
				}
			}
		}

		// ---- messages ----

		/// <summary>The instance method of that name (private ones of base types too), with paramCount parameters (-1: none or one).</summary>
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name == name && !m.IsGenericMethodDefinition && (paramCount < 0 ? n <= 1 : n == paramCount)) { found = m; break; }
				}
			s_methods[key] = found;
			return found;
		}

		/// <summary>Calls the message on the behaviour if it has it; an IEnumerator result runs as a coroutine. Exceptions are logged, as the engine does.</summary>
		internal static bool Send(MonoBehaviour mb, string message, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), message, -1);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { args.Length > 0 ? args[0] : null });
				if (r is IEnumerator routine && Object.IsAlive(mb) && mb.m_gameObject.activeInHierarchy) Coroutine.Start(mb, routine, null);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		// ---- lifecycle ----

		internal static void OnComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			s_behaviours.Add(mb);
			if (mb.m_gameObject.activeInHierarchy && !mb.m_gameObject.m_building) Activate(mb);
		}

		private static void Activate(MonoBehaviour mb)
		{
			if (!mb.m_awoken) { mb.m_awoken = true; Send(mb, "Awake"); }
			if (Object.IsAlive(mb) && mb.m_enabled && !mb.m_enableSent && mb.m_gameObject.activeInHierarchy) { mb.m_enableSent = true; Send(mb, "OnEnable"); }
		}

		private static void Deactivate(MonoBehaviour mb)
		{
			if (!mb.m_enableSent) return;
			mb.m_enableSent = false;
			Send(mb, "OnDisable");
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || !b.m_gameObject.activeInHierarchy || !mb.m_awoken) return;
			if (mb.m_enabled) Activate(mb); else Deactivate(mb);
		}

		/// <summary>Brings the lifecycle of go and its children in line with whether they are active in the hierarchy.</summary>
		internal static void RefreshActive(GameObject go)
		{
			if (!Object.IsAlive(go) || go.m_building) return;
			bool active = go.activeInHierarchy;
			if (active != go.m_activeSent)
			{
				go.m_activeSent = active;
				foreach (Component c in go.m_components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || !Object.IsAlive(mb)) continue;
					if (active) Activate(mb);
					else { Deactivate(mb); mb.StopAllCoroutines(); }
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray()) RefreshActive(child.gameObject);
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj) { s_destroyQueue.Add(obj); }

		/// <summary>Destroys at once: OnDisable and OnDestroy go to the behaviours, then the objects compare equal to null.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			if (obj is GameObject go)
			{
				go.m_activeSelf = false;
				RefreshActive(go);
				DestroyTree(go);
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
				go.transform.m_parent = null;
				return;
			}
			if (obj is Component c)
			{
				if (c is MonoBehaviour mb) DestroyBehaviour(mb);
				c.m_destroyed = true;
				if (Object.IsAlive(c.m_gameObject)) c.m_gameObject.m_components.Remove(c);
				return;
			}
			if (obj is ScriptableObject so)
			{
				SendTo(so, "OnDisable");
				SendTo(so, "OnDestroy");
				s_scriptableObjects.Remove(so);
			}
			obj.m_destroyed = true;
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
				if (c is MonoBehaviour mb && Object.IsAlive(mb)) DestroyBehaviour(mb);
			foreach (Transform child in go.transform.m_children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go.m_components) c.m_destroyed = true;
			go.m_destroyed = true;
			s_gameObjects.Remove(go);
		}

		private static void DestroyBehaviour(MonoBehaviour mb)
		{
			Deactivate(mb);
			mb.StopAllCoroutines();
			if (mb.m_awoken) Send(mb, "OnDestroy");
			mb.m_destroyed = true;
			s_behaviours.Remove(mb);
		}

		/// <summary>Destroys every root object not kept by DontDestroyOnLoad (a scene loaded in Single mode).</summary>
		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in s_gameObjects.ToArray())
				if (Object.IsAlive(go) && go.transform.parent == null && !go.m_dontDestroyOnLoad) DestroyNow(go);
		}

		// ---- ScriptableObject messages ----

		internal static void OnScriptableObjectCreated(ScriptableObject so)
		{
			s_scriptableObjects.Add(so);
			SendTo(so, "Awake");
			SendTo(so, "OnEnable");
		}

		private static void SendTo(ScriptableObject so, string message)
		{
			MethodInfo m = FindMethod(so.GetType(), message, 0);
			if (m == null) return;
			try { m.Invoke(so, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		// ---- finding ----

		/// <summary>Objects of the type: components and GameObjects (active ones only unless includeInactive), and ScriptableObjects; as in the engine, the array's element type is the type asked for.</summary>
		internal static Object[] FindObjects(Type type, bool includeInactive)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!Object.IsAlive(go) || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_components)
					if (Object.IsAlive(c) && type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (ScriptableObject so in s_scriptableObjects)
				if (type.IsInstanceOfType(so)) found.Add(so);
			if (!typeof(Object).IsAssignableFrom(type)) return found.ToArray();
			Object[] typed = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(typed);
			return typed;
		}
	}
}
