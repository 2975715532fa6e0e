// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public partial class Object
	{
		private static int s_nextId;
		private int m_id = ++s_nextId;
		private string m_name = string.Empty;
		internal bool m_destroyed;

		public string name { get { return GetName(); } set { SetName(value); } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_id; }
		public override int GetHashCode() { return m_id; }
		/// <summary>A destroyed object equals null, as in the engine.</summary>
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && !IsAlive(this)); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static implicit operator bool(Object exists) { return IsAlive(exists); }
		public static bool operator ==(Object x, Object y)
		{
			bool xa = IsAlive(x), ya = IsAlive(y);
			if (!xa || !ya) return !xa && !ya;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }

		/// <summary>A copy of the object; for a GameObject or Component, of its whole GameObject with children and components.</summary>
		public static Object Instantiate(Object original) { return Cloner.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, Tuple.Create(position, rotation)); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj) { if (IsAlive(obj)) EngineLoop.QueueDestroy(obj); }
		public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) EngineLoop.DestroyNow(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		/// <summary>Keeps the object's root alive when a scene is loaded.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (IsAlive(go)) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}

		/// <summary>The first object of the type among the active ones.</summary>
		public static Object FindObjectOfType(Type type) { Object[] all = EngineLoop.FindObjects(type, false); return all.Length > 0 ? all[0] : null; }
		public static Object[] FindObjectsOfType(Type type) { return EngineLoop.FindObjects(type, false); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }

		internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }
		internal Object CloneShallow() { Object o = (Object)MemberwiseClone(); o.m_id = ++s_nextId; return o; }
	}
}
