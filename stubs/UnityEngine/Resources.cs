// Stand-in for the Unity engine: Resources, loading the assets of the Resources folder of the game's data (Application.dataPath/Resources): prefabs and ScriptableObjects (see AssetLoader) and TextAssets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public partial class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	/// <summary>
	/// The files of Application.dataPath/Resources (shipped from src/Resources) are the assets: the
	/// path "a/b" names the file a/b with any extension. A ".prefab" file loads as its root
	/// GameObject, an ".asset" file as its ScriptableObject (see AssetLoader), any file as a
	/// TextAsset. Asking for a Component type gives that component of a prefab's root; a type the
	/// asset is not loads as null, as an absent asset does in the engine. Each file loads once.
	/// </summary>
	public static partial class Resources
	{
		private static readonly Dictionary<string, TextAsset> s_loaded = new Dictionary<string, TextAsset>();
		private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

		private static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			string dir = Path.GetDirectoryName(Path.Combine(Root, path));
			string file = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(f) == file || Path.GetFileName(f) == file)
				{
					Object o = LoadAs(f, systemTypeInstance);
					if (o != null) return o;
				}
			return null;
		}
		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Root, path ?? string.Empty);
			if (!Directory.Exists(dir)) return new Object[0];
			List<Object> all = new List<Object>();
			foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				Object o = LoadAs(f, systemTypeInstance);
				if (o != null) all.Add(o);
			}
			return all.ToArray();
		}

		/// <summary>The file's asset as the type asked for, or null.</summary>
		private static Object LoadAs(string file, Type type)
		{
			if (AssetLoader.IsAssetFile(file) && type != typeof(TextAsset))
			{
				Object main = LoadAsset(file);
				if (type.IsInstanceOfType(main)) return main;
				return main is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
			}
			return type.IsAssignableFrom(typeof(TextAsset)) ? LoadFile(file) : null;
		}
		private static Object LoadAsset(string file)
		{
			Object o;
			if (!s_assets.TryGetValue(file, out o) || !o) o = AssetLoader.Read(file, main => s_assets[file] = main);
			return o;
		}
		private static TextAsset LoadFile(string file)
		{
			TextAsset t;
			if (!s_loaded.TryGetValue(file, out t) || !t)
			{
				t = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
				s_loaded[file] = t;
			}
			return t;
		}

		public static ResourceRequest LoadAsync(string path, Type type) { ResourceRequest r = new ResourceRequest(); r.asset = Load(path, type); r.isDone = true; return r; }
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, TextAsset> e in s_loaded)
				if (ReferenceEquals(e.Value, assetToUnload)) { s_loaded.Remove(e.Key); break; }
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
		/// <summary>Every object of the type, inactive ones too.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type) { return EngineLoop.FindObjects(type, true); }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Array.ConvertAll(FindObjectsOfTypeAll(typeof(T)), o => (T)o); }
	}
}
