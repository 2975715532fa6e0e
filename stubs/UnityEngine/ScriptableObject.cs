// Stand-in for the Unity engine: ScriptableObject, data objects living outside the scene.
using System;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		/// <summary>A new instance; it gets Awake and OnEnable at once.</summary>
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineLoop.OnScriptableObjectCreated(so);
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	public partial class TextAsset : Object
	{
		private readonly byte[] m_bytes;
		public TextAsset() : this(string.Empty) { }
		public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }
		public override string ToString() { return text; }
	}
}
