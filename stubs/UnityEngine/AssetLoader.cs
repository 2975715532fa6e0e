// Stand-in for the Unity engine: the reading of editor-made assets (prefabs and ScriptableObjects), which ship here as plain JSON files under Resources ("X.prefab", "X.asset").
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>
	/// Reads a ".prefab" file (a GameObject tree with its components) or an ".asset" file (one
	/// ScriptableObject) into its main object. The objects are assets: they get no lifecycle
	/// messages, Find and FindObjectsOfType do not see them and scene loads keep them; Instantiate
	/// copies them. Fields are set as the engine deserializes them: public and [SerializeField]
	/// fields by name (private ones of base classes too), nested [Serializable] values, arrays and
	/// lists (never null), enums by name; {"asset": path} and {"ref": key} point at other assets and
	/// at objects of the same file; a UnityEvent's {"calls": [...]} become its persistent calls.
	/// </summary>
	internal static class AssetLoader
	{
		private const int MaxDepth = 7;
		private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		internal static bool IsAssetFile(string file)
		{
			string ext = Path.GetExtension(file);
			return ext == ".prefab" || ext == ".asset";
		}

		/// <summary>The file's main object: the root GameObject of a prefab, the ScriptableObject of an asset.</summary>
		internal static Object Read(string file, Action<Object> register)
		{
			JObject json = JObject.Parse(File.ReadAllText(file));
			string name = (string)json["name"] ?? Path.GetFileNameWithoutExtension(file);
			Dictionary<string, Object> keys = new Dictionary<string, Object>();
			List<Action> fill = new List<Action>();
			Object main;
			if (Path.GetExtension(file) == ".prefab")
			{
				List<GameObject> made = new List<GameObject>();
				main = BuildObject(json, name, null, keys, fill, made, file);
				foreach (GameObject go in made)
				{
					EngineLoop.s_gameObjects.Remove(go);
					foreach (Component c in go.m_components) if (c is MonoBehaviour mb) EngineLoop.s_behaviours.Remove(mb);
				}
			}
			else
			{
				Type t = FindType((string)json["type"], file);
				main = (Object)Activator.CreateInstance(t, true);
				main.name = name;
				JObject fields = json["fields"] as JObject;
				fill.Add(() => SetFields(main, fields, keys, file));
			}
			register(main);
			foreach (Action a in fill) a();
			return main;
		}

		private static GameObject BuildObject(JObject json, string name, Transform parent, Dictionary<string, Object> keys, List<Action> fill, List<GameObject> made, string file)
		{
			GameObject go = new GameObject(name);
			go.m_building = true;
			made.Add(go);
			JToken v;
			if ((v = json["active"]) != null) go.m_activeSelf = (bool)v;
			if ((v = json["tag"]) != null) go.tag = (string)v;
			if ((v = json["layer"]) != null) go.layer = (int)v;
			if ((v = json["key"]) != null) keys[(string)v] = go;
			if (parent != null) { go.transform.m_parent = parent; parent.m_children.Add(go.transform); }
			foreach (JObject cj in (json["components"] as JArray ?? new JArray()).Cast<JObject>())
			{
				Type t = FindType((string)cj["type"], file);
				Component c = go.AddComponent(t);
				if (c is Behaviour b && (v = cj["enabled"]) != null) b.m_enabled = (bool)v;
				if ((v = cj["key"]) != null) keys[(string)v] = c;
				JObject fields = cj["fields"] as JObject;
				fill.Add(() => SetFields(c, fields, keys, file));
			}
			foreach (JObject child in (json["children"] as JArray ?? new JArray()).Cast<JObject>())
				BuildObject(child, (string)child["name"] ?? "GameObject", go.transform, keys, fill, made, file);
			return go;
		}

		/// <summary>A type by full or short name: the game's assembly first, then the engine's, then the others.</summary>
		internal static Type FindType(string name, string file)
		{
			Type found;
			if (name == null) throw new InvalidDataException(file + ": an object without a type");
			if (s_types.TryGetValue(name, out found)) return found;
			try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
			List<Assembly> all = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name == "Assembly-CSharp" ? 0 : a == typeof(Object).Assembly ? 1 : 2).ToList();
			foreach (Assembly a in all)
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				found = types.FirstOrDefault(t => t.FullName != null && t.FullName.Replace('+', '.') == name)
					?? types.FirstOrDefault(t => t.Name == name && t.Namespace == null && !t.IsNested)
					?? types.FirstOrDefault(t => t.Name == name && !t.IsGenericTypeDefinition);
				if (found != null) break;
			}
			if (found == null) throw new InvalidDataException(file + ": no type named " + name);
			s_types[name] = found;
			return found;
		}

		private static void SetFields(object target, JObject fields, Dictionary<string, Object> keys, string file)
		{
			if (fields != null)
				foreach (JProperty p in fields.Properties())
				{
					FieldInfo f = FindField(target.GetType(), p.Name);
					if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, f.GetValue(target), keys, file, 0)); continue; }
					// When no field matches, this stub also sets a public writable property of
					// that name. Unity's serializer reads fields only and never sets properties
					// from asset data.
					PropertyInfo prop = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
					if (prop != null && prop.CanWrite) { prop.SetValue(target, Convert(p.Value, prop.PropertyType, prop.CanRead ? prop.GetValue(target) : null, keys, file, 0)); continue; }
					// A name that matches no field or property logs an error here, and the
					// remaining entries still load. Unity silently skips serialized data that no
					// field takes.
					Debug.LogError(file + ": " + target.GetType().Name + " has no field " + p.Name);
				}
			FillEmpty(target, 0);
			if (target is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
		}

		private static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				// Any instance field that is not readonly matches by name here, including private
				// fields without [SerializeField] and [NonSerialized] fields. Unity's serializer
				// leaves both kinds untouched.
				FieldInfo f = t.GetField(name, InstanceFields);
				if (f != null && !f.IsInitOnly) return f;
			}
			return null;
		}

		private static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(IDictionary).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		/// <summary>Serialized arrays, lists and [Serializable] class values left null become empty ones, as the engine deserializes them.</summary>
		private static void FillEmpty(object target, int depth)
		{
			if (depth > MaxDepth) return;
			for (Type t = target.GetType(); t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(InstanceFields))
				{
					if (f.IsInitOnly || !Cloner.IsSerialized(f)) continue;
					Type ft = f.FieldType;
					object v = f.GetValue(target);
					if (v == null)
					{
						if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
						else if (IsList(ft) || IsSerializableClass(ft)) { v = Activator.CreateInstance(ft, true); f.SetValue(target, v); }
					}
					if (v == null || v is Object) continue;
					if (IsSerializableClass(ft)) FillEmpty(v, depth + 1);
					else if (v is IList l && !(v is Array && ft.GetElementType().IsPrimitive))
						foreach (object item in l) if (item != null && IsSerializableClass(item.GetType())) FillEmpty(item, depth + 1);
				}
		}

		private static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		private static object Convert(JToken tok, Type type, object existing, Dictionary<string, Object> keys, string file, int depth)
		{
			if (tok == null || tok.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(UnityEventBase).IsAssignableFrom(type))
			{
				UnityEventBase ev = existing as UnityEventBase ?? (UnityEventBase)Activator.CreateInstance(type, true);
				foreach (JObject call in (tok["calls"] as JArray ?? new JArray()).Cast<JObject>())
				{
					JToken arg = call["arg"];
					ev.m_persistentCalls.Add(new PersistentCall
					{
						m_target = Lookup((string)call["target"], keys, file),
						m_methodName = (string)call["method"],
						m_hasArgument = arg != null,
						m_argument = arg is JObject ? Reference((JObject)arg, typeof(Object), keys, file) : (arg as JValue)?.Value,
					});
				}
				return ev;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Reference((JObject)tok, type, keys, file);
			if (type.IsEnum) return tok.Type == JTokenType.String ? Enum.Parse(type, (string)tok) : Enum.ToObject(type, (long)tok);
			if (type.IsArray && tok is JArray ja)
			{
				Type et = type.GetElementType();
				Array a = Array.CreateInstance(et, ja.Count);
				for (int i = 0; i < ja.Count; i++) a.SetValue(Convert(ja[i], et, null, keys, file, depth + 1), i);
				return a;
			}
			if (IsList(type) && tok is JArray jl)
			{
				IList l = (IList)Activator.CreateInstance(type);
				Type et = type.GetGenericArguments()[0];
				foreach (JToken item in jl) l.Add(Convert(item, et, null, keys, file, depth + 1));
				return l;
			}
			// Here any non-primitive struct given a JSON object is filled field by field, even
			// without [Serializable]. Unity deserializes a custom struct only when it is marked
			// [Serializable].
			if (tok is JObject jo && (IsSerializableClass(type) || (type.IsValueType && !type.IsPrimitive)))
			{
				object v = existing ?? Activator.CreateInstance(type, true);
				SetFields(v, jo, keys, file);
				return v;
			}
			return tok.ToObject(type);
		}

		private static Object Lookup(string key, Dictionary<string, Object> keys, string file)
		{
			Object o;
			if (key == null || !keys.TryGetValue(key, out o)) throw new InvalidDataException(file + ": no object with key " + key);
			return o;
		}

		/// <summary>{"ref": key} or {"asset": path}, as the field's type: a GameObject's component of that type where a Component is asked for.</summary>
		private static Object Reference(JObject tok, Type type, Dictionary<string, Object> keys, string file)
		{
			Object o;
			if (tok["ref"] != null) o = Lookup((string)tok["ref"], keys, file);
			else
			{
				o = Resources.Load((string)tok["asset"], typeof(Object));
				if (o == null) Debug.LogError(file + ": no asset " + tok["asset"]);
			}
			if (o == null || type.IsInstanceOfType(o)) return o;
			if (o is Component c && type == typeof(GameObject)) return c.gameObject;
			if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			Debug.LogError(file + ": " + o.name + " is no " + type.Name);
			return null;
		}
	}
}
