// Stand-in for the Unity engine: Debug, writing the game's log to the console.
using System;

namespace UnityEngine
{
	public static partial class Debug
	{
		/// <summary>
		/// Always true in this stub. In Unity, a non-development player build gives false.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + Text(message)); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }

		private static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
