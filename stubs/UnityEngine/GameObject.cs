// Stand-in for the Unity engine: GameObject, the holder of components in the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_activeSent, m_dontDestroyOnLoad, m_building;
		private Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			EngineLoop.s_gameObjects.Add(this);
			m_activeSent = true;
			if (components != null)
				foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); } }

		/// <summary>Activating sends Awake (first time) and OnEnable down the hierarchy; deactivating sends OnDisable and stops coroutines.</summary>
		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			EngineLoop.RefreshActive(this);
		}

		/// <summary>Adds the component (and those its RequireComponent names); on an active object it gets Awake and OnEnable at once.</summary>
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in rc.m_types)
					if (GetComponent(req) == null) AddComponent(req);
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(m_transform)) return m_transform;
				return ReplaceTransform((Transform)Activator.CreateInstance(componentType, true));
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			EngineLoop.OnComponentAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>A Transform of a derived type takes the place of the plain one, keeping parent, children and local values.</summary>
		private Transform ReplaceTransform(Transform t)
		{
			Transform old = m_transform;
			t.m_gameObject = this;
			t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
			t.m_parent = old.m_parent;
			if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
			foreach (Transform child in old.m_children) { child.m_parent = t; t.m_children.Add(child); }
			old.m_children.Clear();
			m_components[m_components.IndexOf(old)] = t;
			old.m_destroyed = true;
			m_transform = t;
			return t;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (IsAlive(c) && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { object c = GetComponent(typeof(T)); return c == null ? default(T) : (T)c; }
		/// <summary>The component whose class has that name.</summary>
		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
				if (IsAlive(c) && c.GetType().Name == type) return c;
			return null;
		}
		public Component[] GetComponents(Type type) { return m_components.FindAll(c => IsAlive(c) && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }

		/// <summary>The first component of the type on this object or its children, depth first; inactive objects only when asked.</summary>
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { object c = GetComponentInChildren(typeof(T), includeInactive); return c == null ? default(T) : (T)c; }
		private Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> l = InChildren(type, includeInactive);
			return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).ConvertAll(c => (T)(object)c).ToArray(); }
		private List<Component> InChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(this, type, includeInactive, found);
			return found;
		}
		private static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_components)
				if (IsAlive(c) && type.IsInstanceOfType(c)) found.Add(c);
			foreach (Transform child in go.transform.m_children)
				if (IsAlive(child)) Collect(child.gameObject, type, includeInactive, found);
		}

		/// <summary>The first component of the type on this object or its parents that are active.</summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		/// <summary>An active object by name, or by path from a root ("a/b").</summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineLoop.s_gameObjects.ToArray())
			{
				if (!IsAlive(go) || !go.activeInHierarchy) continue;
				if (name.Contains("/"))
				{
					string path = name.TrimStart('/');
					if (go.transform.parent != null || !path.StartsWith(go.name + "/")) continue;
					Transform t = go.transform.Find(path.Substring(go.name.Length + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				else if (go.name == name) return go;
			}
			return null;
		}
		/// <summary>The first active object with the tag (objects made in code are "Untagged").</summary>
		public static GameObject FindGameObjectWithTag(string tag) { return EngineLoop.s_gameObjects.Find(go => IsAlive(go) && go.activeInHierarchy && go.tag == tag); }
	}
}
