// Stand-in for the Unity engine: Resources, loading TextAssets from the Resources folder beside the game's assemblies.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public partial class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static partial class Resources
	{
		/// <summary>Not in Unity's API: the folder Load reads (a path "a/b" is the file a/b.* in it).</summary>
		public static string RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance) { return null; }
		public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }
		public static Object[] LoadAll(string path, Type systemTypeInstance) { return new Object[0]; }
		public static ResourceRequest LoadAsync(string path, Type type) { ResourceRequest r = new ResourceRequest(); r.asset = Load(path, type); r.Complete(); return r; }
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }
		public static Object[] FindObjectsOfTypeAll(Type type) { return new Object[0]; }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Array.ConvertAll(FindObjectsOfTypeAll(typeof(T)), o => (T)o); }
	}
}
