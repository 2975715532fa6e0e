// Stand-in for the Unity engine: the immediate-mode GUI and its key events. Nothing is drawn and no
// pointer reaches it, so a GUI button is never pressed; styles keep what the game sets.
namespace UnityEngine
{
	public enum FontStyle { Normal = 0, Bold = 1 }

	/// <summary>A GUI event; only keyboard events are made here.</summary>
	public partial class Event
	{
		public KeyCode keyCode { get; set; }
		public char character { get; set; }

		/// <summary>A key press from a one-character string ("a", " ") or the name "return".</summary>
		public static Event KeyboardEvent(string key)
		{
			if (string.Equals(key, "return", System.StringComparison.OrdinalIgnoreCase))
				return new Event { keyCode = KeyCode.Return, character = '\n' };
			if (string.IsNullOrEmpty(key) || key.Length != 1)
				throw new System.ArgumentException("Unknown key: " + key);
			return new Event { character = key[0] };
		}
	}

	public partial class GUIStyleState
	{
		public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
	}

	public partial class GUIStyle
	{
		public GUIStyle()
		{
			normal = new GUIStyleState();
		}

		public GUIStyle(GUIStyle other) : this()
		{
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			normal.textColor = other.normal.textColor;
		}

		public GUIStyleState normal { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
	}

	public partial class GUISkin : ScriptableObject
	{
		public GUIStyle label { get; set; } = new GUIStyle();
	}

	public static partial class GUI
	{
		static GUISkin s_skin;

		public static GUISkin skin
		{
			get { return s_skin ? s_skin : (s_skin = ScriptableObject.CreateInstance<GUISkin>()); }
			set { s_skin = value; }
		}

		public static void Box(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}
}
