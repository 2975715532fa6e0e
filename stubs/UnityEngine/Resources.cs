// Stand-in for the Unity engine: Resources, loading TextAssets from the Resources folder of the game's data (Application.dataPath/Resources).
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
	/// path "a/b" names the file a/b with any extension, and loads as a TextAsset. There are no other
	/// kinds of asset, so any other type loads as null, as an absent asset does in the engine.
	/// </summary>
	public static partial class Resources
	{
		private static readonly Dictionary<string, TextAsset> s_loaded = new Dictionary<string, TextAsset>();

		private static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string dir = Path.GetDirectoryName(Path.Combine(Root, path));
			string file = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(f) == file || Path.GetFileName(f) == file) return LoadFile(f);
			return null;
		}
		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Root, path ?? string.Empty);
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return new Object[0];
			List<Object> all = new List<Object>();
			foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) all.Add(LoadFile(f));
			return all.ToArray();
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
