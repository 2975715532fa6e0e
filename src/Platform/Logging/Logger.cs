using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Platform.Logging
{
	/// <summary>
	/// Classic style (non MonoBehavior) class for logging.
	/// </summary>
	public static class Logger
	{
		static List<LogReactor> sm_reactors;
		static object sm_syncObject;

		/// <summary>
		/// The list and lock are created first. With no reactors, the global level is None, so
		/// nothing passes until LogDebugReactor is installed.
		/// </summary>
		static Logger()
		{
			sm_reactors = new List<LogReactor>();
			sm_syncObject = new object();
			UpdateGlobalTriggerLevel();
			InstallReactor(new LogDebugReactor("LogDebug", LogLevel.Status));
		}

		#region "Log Functions"

		/// <summary>
		/// Calls to these four methods are removed at compile time unless VERBOSE_LOGGING is
		/// defined, so their arguments are never evaluated.
		/// </summary>
		[Conditional("VERBOSE_LOGGING")]
		public static void LogTrace(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Trace, a_message);
		}

		[Conditional("VERBOSE_LOGGING")]
		public static void LogDebugHigh(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.DebugHigh, a_message);
		}

		[Conditional("VERBOSE_LOGGING")]
		public static void LogDebugMed(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.DebugMed, a_message);
		}

		[Conditional("VERBOSE_LOGGING")]
		public static void LogDebugLow(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.DebugLow, a_message);
		}

		public static void LogStatus(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Status, a_message);
		}

		public static void LogWarning(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Warning, a_message);
		}

		public static void LogError(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Error, a_message);
		}

		public static void LogCritical(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Critical, a_message);
		}

		public static void LogAbort(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Abort, a_message);
		}

		/// <summary>
		/// This method should not be called directly, using the public log methods will correctly filter out
		/// log calls based on the verbose log setting.
		/// </summary>
		/// <param name="a_subsystem"></param>
		/// <param name="a_level"></param>
		/// <param name="a_message"></param>
		public static void LogMessage(string a_subsystem, LogLevel a_level, object a_message)
		{
			// ignore if lower than the minimum level we care about, or higher than our Log severity
			// max is 255 and means Log nothing ever
			if ( (byte)a_level >= (byte)GlobalTriggerLevel && (byte)a_level < 255)
			{
				// A null message throws here from ToString().
				ProcessLog( new LogRecord( a_subsystem, a_level, a_message.ToString() ) );
			}
		}

		#endregion

		#region Reactor Management

		public static bool InstallReactor(LogReactor a_reactor)
		{
			// The duplicate check runs only in debug builds. In other builds, two reactors with
			// one name can both be installed and both receive records.
			if ( Debug.isDebugBuild && FindReactor(a_reactor.Name) != null)
			{
				Debug.LogError("Attempt to install duplicate LogReactor " + a_reactor.Name);
				return false;
			}

			// The reactor is activated before it is added, so a failed activation leaves the list
			// unchanged.
			if (a_reactor.Activate())
			{
				lock (sm_syncObject)
				{
					sm_reactors.Add(a_reactor);
				}
				// This call is outside the lock because UpdateGlobalTriggerLevel takes the lock
				// itself.
				UpdateGlobalTriggerLevel();	// May have changed
				return true;
			}

			return false;
		}

		public static bool UninstallReactor(string a_name)
		{
			lock (sm_syncObject)
			{
				for (int index = 0; index < sm_reactors.Count; index++)
				{
					if (sm_reactors[index].Name == a_name)
					{
						sm_reactors[index].Deactivate();
						sm_reactors.RemoveAt(index);
						UpdateGlobalTriggerLevel();		// May have changed
						return true;
					}
				}
			}
			return false;
		}

		public static void UninstallAllReactors()
		{
			lock (sm_syncObject)
			{
				if (sm_reactors.Count > 0)
				{
					foreach (LogReactor reactor in sm_reactors)
					{
						reactor.Deactivate();
					}
					// The list is replaced with a new one rather than cleared.
					sm_reactors = new List<LogReactor>();
					UpdateGlobalTriggerLevel();		// Will normally be changed
				}
			}
		}

		public static LogReactor FindReactor(string a_name)
		{
			lock (sm_syncObject)
			{
				foreach (LogReactor reactor in sm_reactors)
				{
					if (reactor.Name == a_name)
						return reactor;
				}
			}
			return null;
		}

		public static void AddFilterAll(string a_subsystem, LogLevel a_triggerLevel)
		{
			lock (sm_syncObject)
			{
				foreach (LogReactor reactor in sm_reactors)
				{
					// Each AddFilter calls UpdateGlobalTriggerLevel, which re-takes this lock on
					// the same thread; Monitor locks are reentrant.
					reactor.AddFilter(a_subsystem, a_triggerLevel);
				}
			}
		}

		public static void RemoveFilterAll(string a_subsystem)
		{
			lock (sm_syncObject)
			{
				foreach (LogReactor reactor in sm_reactors)
				{
					reactor.RemoveFilter(a_subsystem);
				}
			}
		}

		/// <summary>
		/// Message severity levels below the global trigger level are ignored and do not propogate to
		/// log reactors. Therefore, the global trigger level can be thought of as the "minimum" log
		/// filtering level.
		/// </summary>
		public static LogLevel GlobalTriggerLevel { get; set; }

		/// <summary>
		/// The global level is the lowest MinTriggerLevel across reactors, or None when none are
		/// installed.
		/// </summary>
		public static LogLevel UpdateGlobalTriggerLevel()
		{
			GlobalTriggerLevel = LogLevel.None;
			lock (sm_syncObject)
			{
				foreach (LogReactor reactor in sm_reactors)
				{
					// NOTE: Enum comparisons do not work properly in some cases; cast first
					if ((byte)reactor.MinTriggerLevel < (byte)GlobalTriggerLevel)
					{
						GlobalTriggerLevel = reactor.MinTriggerLevel;
					}
				}
			}
			return GlobalTriggerLevel;
		}

		private static void ProcessLog(LogRecord a_record)
		{
			lock (sm_syncObject)
			{
				// Every reactor sees each record that passes the global gate and applies its own
				// filters. The lock is held for the whole dispatch.
				foreach (LogReactor reactor in sm_reactors)
				{
					reactor.ProcessLog(a_record);
				}
			}
		}
		#endregion
	}
}
