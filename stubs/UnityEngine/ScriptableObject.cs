// Stand-in for the Unity engine: ScriptableObject, data objects living outside the scene.
using System;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		/// <summary>A new instance; it gets Awake and OnEnable at once.</summary>
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			T so = (T)Activator.CreateInstance(typeof(T), true);
			EngineLoop.OnScriptableObjectCreated(so);
			return so;
		}
	}

	public partial class TextAsset : Object
	{
		private readonly byte[] m_bytes;
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }
		public override string ToString() { return text; }
	}
}
