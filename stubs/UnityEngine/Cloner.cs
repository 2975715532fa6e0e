// Stand-in for the Unity engine: the copying behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Instantiate copies a GameObject with its children and components. A new component is made
	/// (its constructor and field initializers run), then its serialized fields are copied as the
	/// engine does: public fields and [SerializeField] ones of the game's scripts, every field of the
	/// engine's own components. Arrays, lists and [Serializable] classes are copied, and references
	/// to objects inside the copied hierarchy point to their copies. A UnityEvent keeps its
	/// persistent calls (pointing to the copies of their targets), not its runtime listeners.
	/// </summary>
	internal static class Cloner
	{
		private const int MaxDepth = 10;

		internal static Object Clone(Object original, Tuple<Vector3, Quaternion> place)
		{
			if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				Object copy;
				if (original is ScriptableObject so)
				{
					copy = (Object)Activator.CreateInstance(so.GetType(), true);
					CopyFields(so, copy, typeof(ScriptableObject), new Dictionary<Object, Object>());
					copy.name = original.name + "(Clone)";
					EngineLoop.OnScriptableObjectCreated((ScriptableObject)copy);
				}
				else { copy = original.CloneShallow(); copy.name = original.name + "(Clone)"; }
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<GameObject> made = new List<GameObject>();
			GameObject root = CopyTree(go, map, made);
			root.name = go.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, typeof(Component), map);

			if (place != null) { root.transform.position = place.Item1; root.transform.rotation = place.Item2; }
			foreach (GameObject g in made) g.m_building = false;
			foreach (GameObject g in made) g.m_activeSent = false;
			EngineLoop.RefreshActive(root);
			return map[original];
		}

		private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> made)
		{
			GameObject dst = new GameObject(src.name);
			dst.m_building = true;
			made.Add(dst);
			dst.m_activeSelf = src.m_activeSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.hideFlags = src.hideFlags;
			map[src] = dst;
			if (src.transform.GetType() != typeof(Transform)) dst.AddComponent(src.transform.GetType());
			Transform st = src.transform, dt = dst.transform;
			map[st] = dt;
			foreach (Component c in src.m_components)
			{
				if (!Object.IsAlive(c) || c is Transform) continue;
				Component nc = dst.AddComponent(c.GetType());
				if (nc is Behaviour b) b.m_enabled = ((Behaviour)c).m_enabled;
				map[c] = nc;
			}
			foreach (Transform child in st.m_children)
			{
				GameObject cc = CopyTree(child.gameObject, map, made);
				cc.transform.m_parent = dt;
				dt.m_children.Add(cc.transform);
			}
			CopyFields(st, dt, typeof(Component), map);
			return dst;
		}

		/// <summary>Copies the fields declared below stopAt; for the game's types only the serialized ones.</summary>
		private static void CopyFields(object src, object dst, Type stopAt, Dictionary<Object, Object> map, int depth = 0)
		{
			for (Type t = src.GetType(); t != null && t != stopAt && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && !engine) continue;
					if (engine && t == typeof(Transform) && (f.Name == "m_parent" || f.Name == "m_children")) continue;
					if (!engine && !IsSerialized(f)) continue;
					object v = f.GetValue(src);
					f.SetValue(dst, CopyValue(v, map, depth));
				}
			}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		private static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object mapped;
			return v is Object o && map.TryGetValue(o, out mapped) ? mapped : v;
		}

		private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null value is kept null in the copy, whereas Unity's serializer gives a null field
			// of a [Serializable] class type a new default instance.
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object) return Remap(v, map);
			if (v is Events.UnityEventBase ev)
			{
				Events.UnityEventBase ne = (Events.UnityEventBase)Activator.CreateInstance(v.GetType(), true);
				foreach (Events.PersistentCall pc in ev.m_persistentCalls) ne.m_persistentCalls.Add(pc.CopyFor((Object)Remap(pc.m_target, map)));
				return ne;
			}
			// Past this depth the stub returns the same instance, so the original and the copy
			// share it. Unity stops serializing beyond its depth limit, so in Unity those deeper
			// fields would get default values in the copy instead.
			if (depth >= MaxDepth) return v;
			if (v is Array a)
			{
				Array na = (Array)a.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			Type vt = v.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v) nl.Add(CopyValue(item, map, depth + 1));
				return nl;
			}
			if (vt.IsDefined(typeof(SerializableAttribute), false) && !vt.IsValueType && vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null && !typeof(Delegate).IsAssignableFrom(vt) && !(v is IDictionary))
			{
				object copy = Activator.CreateInstance(vt, true);
				CopyFields(v, copy, typeof(object), map, depth + 1);
				return copy;
			}
			if (vt.IsValueType && !vt.IsPrimitive && vt.Assembly != typeof(Object).Assembly && vt.IsDefined(typeof(SerializableAttribute), false))
			{
				object copy = v;
				CopyFields(v, copy, typeof(ValueType), map, depth + 1);
				return copy;
			}
			return v;
		}
	}
}
