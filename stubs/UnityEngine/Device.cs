// Stand-in for the Unity engine: the device classes (SystemInfo, Screen, Input, Handheld, Profiler, Shader.WarmupAllShaders, QualitySettings), inert but for the keys the host presses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Return = 13, Escape = 27, KeypadEnter = 271, LeftShift = 304 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public partial struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static partial class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string deviceModel { get { return "Desktop"; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static int graphicsMemorySize { get { return 0; } }
		public static bool supportsRenderTextures { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
	}

	public static partial class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi { get { return 96f; } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { Screen.width = width; Screen.height = height; }
	}

	/// <summary>No touch screen or mouse reaches the console player; a key is down only when the host presses it (PressKey).</summary>
	public static partial class Input
	{
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetKey(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		public static bool GetMouseButton(int button) { return false; }

		/// <summary>Not in Unity's API: a key tap. The key is down from now through the next frame and comes up in the frame after.</summary>
		public static void PressKey(KeyCode key) { s_down.Add(key); }

		internal static void EndFrame()
		{
			s_up.Clear();
			s_up.UnionWith(s_down);
			s_down.Clear();
		}
	}

	public static partial class Handheld
	{
		public static void Vibrate() { }
	}

	public static partial class Profiler
	{
		/// <summary>The engine memory an object holds: a TextAsset's bytes; other objects hold none in the stand-in.</summary>
		public static int GetRuntimeMemorySize(Object o) { return o is TextAsset t ? t.bytes.Length : 0; }
	}

	public partial class Shader : Object
	{
		/// <summary>Nothing is compiled for a GPU in the stand-in, so there is nothing to warm up.</summary>
		public static void WarmupAllShaders() { }
	}

	public static partial class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}
}
