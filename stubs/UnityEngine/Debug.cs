// Stand-in for the Unity engine: Debug, writing the game's log to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static partial class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }

		internal static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			string stack = type == LogType.Exception && message is Exception e ? e.StackTrace ?? string.Empty : string.Empty;
			if (type == LogType.Exception && message is Exception ex) text = ex.GetType().Name + ": " + ex.Message;
			(type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.OnLog(text, stack, type);
		}
	}
}
