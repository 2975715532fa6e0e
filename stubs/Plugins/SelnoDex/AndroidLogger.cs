// Stands in for the game's Android Java class com.SelnoDex.player.AndroidLogger, which writes the game's records to the
// device's log (logcat) by severity. The device's log here is <run>/Device/logcat.txt; the Player's console shows the
// same records through its own log viewer.
using System;
using System.IO;

namespace com.SelnoDex.player
{
	public static class AndroidLogger
	{
		private static readonly object s_lock = new object();

		public static void LogInfo(string a_tag, string a_message) { Write('I', a_tag, a_message); }
		public static void LogWarning(string a_tag, string a_message) { Write('W', a_tag, a_message); }
		public static void LogError(string a_tag, string a_message) { Write('E', a_tag, a_message); }
		public static void LogCritical(string a_tag, string a_message) { Write('F', a_tag, a_message); }
		public static void LogVerbose(string a_tag, string a_message) { Write('V', a_tag, a_message); }
		public static void LogDebug(string a_tag, string a_message) { Write('D', a_tag, a_message); }

		private static void Write(char a_priority, string a_tag, string a_message)
		{
			lock (s_lock)
			{
				File.AppendAllText(OS.DeviceFile("logcat.txt"), DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " " + a_priority + "/" + a_tag + ": " + a_message + Environment.NewLine);
			}
		}
	}
}
