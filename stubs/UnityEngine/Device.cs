// Stand-in for the Unity engine: the device classes (SystemInfo, Screen, Input, Handheld, Profiler, Shader.WarmupAllShaders, QualitySettings), inert as on a desktop player.
using System;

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

	/// <summary>No keyboard or mouse reaches the console player: nothing is ever pressed.</summary>
	public static partial class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return false; }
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
