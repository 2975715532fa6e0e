// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public partial class Object
	{
		private static int s_nextId;
		private readonly int m_id = ++s_nextId;
		private string m_name = string.Empty;

		public string name { get { return GetName(); } set { SetName(value); } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_id; }
		public override int GetHashCode() { return m_id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !IsAlive(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static implicit operator bool(Object exists) { return IsAlive(exists); }
		public static bool operator ==(Object x, Object y)
		{
			bool xa = IsAlive(x), ya = IsAlive(y);
			if (!xa || !ya) return !xa && !ya;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static Object Instantiate(Object original) { return null; }
		public static Object Instantiate(Object original, Transform parent) { return null; }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return null; }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return null; }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return null; }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { }
		public static void DestroyImmediate(Object obj) { }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
		public static void DontDestroyOnLoad(Object target) { }

		public static Object FindObjectOfType(Type type) { return null; }
		public static Object[] FindObjectsOfType(Type type) { return new Object[0]; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }

		internal bool m_destroyed;
		internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }
	}
}
