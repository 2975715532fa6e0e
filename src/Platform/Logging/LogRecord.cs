/*
 * Captures one log message with its severity, subsystem and UTC creation time, and formats it as
 * fixed-width columns for text output.
 */
using System;
using System.Collections.Generic;

namespace Platform.Logging
{
	public class LogRecord
	{
		DateTime m_timeStamp;
		LogLevel m_level = LogLevel.None;
		string m_message = string.Empty;
		string m_subsystem = string.Empty;

		public LogRecord(string a_subsystem, LogLevel a_level, string a_message)
		{
			m_timeStamp = DateTime.UtcNow;
			m_level = a_level;
			m_message = a_message;
			m_subsystem = a_subsystem;
		}

		public DateTime TimeStamp { get { return m_timeStamp; } }
		public LogLevel Severity { get { return m_level; } }
		public string Message { get { return m_message; } }
		public string Subsystem { get { return m_subsystem; } }

		/// <summary>
		/// Subsystem "Net" is padded to 16, cut to 15, then padded to 16 again. A longer name keeps
		/// its first 15 characters plus a space, so a space always separates it from the message.
		/// The 17-character timestamp is padded to 18.
		/// </summary>
		public override string ToString()
		{
			// Format as columns:
			return TimeStampToString(false).PadRight(18) +	// Time Stamp (18 chars)
				"[" + LogLevelToString() + "] " +			// Severity (7 chars)
				Subsystem.PadRight(16).Remove(15).PadRight(16) +	// Ensure Subsystem is exactly 16 chars
				Message;									// Message
		}

		public string LogLevelToString()
		{
			switch (m_level)
			{
				case LogLevel.Trace:
				case LogLevel.Status:
				case LogLevel.Warning:
				case LogLevel.Error:
				case LogLevel.Critical:
				case LogLevel.Abort:
					// Keeps the first four letters in upper case, so Warning gives "[WARN] ",
					// seven characters with its brackets and space.
					return m_level.ToString().Remove(4).ToUpper();
				case LogLevel.DebugHigh:
					return "DBGH";
				case LogLevel.DebugMed:
					return "DBGM";
				case LogLevel.DebugLow:
					return "DBGL";
				default:
					break;
			}
			// Any value not listed above, such as None, gets this placeholder.
			return "????";
		}

		public string TimeStampToString(bool a_utc)
		{
			DateTime date = (a_utc) ? TimeStamp.ToUniversalTime() : TimeStamp.ToLocalTime();
			string result = date.ToString("MM/dd/yy HH:mm:ss");
			return result;
		}
	}
}
