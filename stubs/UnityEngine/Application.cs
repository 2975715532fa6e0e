// Stand-in for the Unity engine: Application, the player's folders, platform and lifetime, as the game's Android player.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, WP8Player = 26 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { English = 10, Unknown = 42 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static partial class Application
	{
		public static string dataPath { get; internal set; }
		public static string streamingAssetsPath { get; internal set; }
		public static string persistentDataPath { get; internal set; }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isPlaying { get { return true; } }
		public static string unityVersion { get { return "5.6.0f1"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		/// <summary>No browser on this device: the URL is only logged.</summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		/// <summary>The player quits at the end of the frame.</summary>
		public static void Quit() { EngineLoop.RequestQuit(); }

		static Application()
		{
			dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
			streamingAssetsPath = Path.Combine(dataPath, "StreamingAssets");
			SetRunFolder(Path.Combine(AppContext.BaseDirectory, "run"));
		}

		/// <summary>Not in Unity's API: puts the run's writable folder (persistentDataPath) under root.</summary>
		public static void SetRunFolder(string root)
		{
			persistentDataPath = Path.Combine(root, "Persistent");
			Directory.CreateDirectory(persistentDataPath);
		}
	}
}
