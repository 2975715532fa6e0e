/*
 * Forwards each log record that the base class passes in to a static Java logging class over JNI,
 * and can also echo it to the Unity console with rich-text colouring. OnActivate must run before
 * DoProcessLog: it loads the Java class, caches one static method ID per severity group and builds
 * a two-slot argument array whose first slot holds a global reference to the tag string.
 * DoProcessLog fills the second slot with a new Java string for each record and deletes it after
 * the call, while OnDeactivate releases the global reference.
 */
using System;
using UnityEngine;
using Platform.Logging;
 
public class LogDebugReactor : LogReactor
{
	/// <summary>
	/// Sent as the first Java argument on every call, whatever the record's subsystem; the record's
	/// own subsystem is carried inside the message text instead.
	/// </summary>
	private const string SUBSYSTEM = "Unity";

	/// <summary>
	/// When true, DoProcessLog also writes each record to the Unity console before making the JNI
	/// call.
	/// </summary>
	bool m_logToUnity;

	AndroidJavaClass m_androidLogger;
	IntPtr m_rawClass;
	IntPtr m_logInfoMethodId;
	IntPtr m_logWarningMethodId;
	IntPtr m_logErrorMethodId;
	IntPtr m_logCriticalMethodId;
	IntPtr m_logVerboseMethodId;
	IntPtr m_logDebugMethodId;

	/// <summary>
	/// Reused for every call: slot 0 keeps the tag reference for as long as the reactor is active,
	/// and slot 1 is overwritten with each message.
	/// </summary>
	jvalue[] m_androidLoggerValue;

	public LogDebugReactor(string a_name = "LogDebug", LogLevel a_defaultTriggerLevel = LogLevel.Status) : base(a_name, a_defaultTriggerLevel) { }

	protected override bool OnActivate()
	{
		m_logToUnity = false;

		m_androidLogger = new AndroidJavaClass("com.SelnoDex.player.AndroidLogger");
		m_rawClass = m_androidLogger.GetRawClass();

		m_androidLoggerValue = new jvalue[2];
		// A global reference keeps the tag string valid across later native calls, where a plain
		// local reference would not survive.
		m_androidLoggerValue[0].l = AndroidJNI.NewGlobalRef(AndroidJNI.NewStringUTF(SUBSYSTEM));

		// The final true requests a static method ID, and the signature (two strings, void return)
		// matches the CallStaticVoidMethod call in DoProcessLog.
		m_logInfoMethodId = AndroidJNIHelper.GetMethodID(m_rawClass, "LogInfo", "(Ljava/lang/String;Ljava/lang/String;)V", true);
		m_logWarningMethodId = AndroidJNIHelper.GetMethodID(m_rawClass, "LogWarning", "(Ljava/lang/String;Ljava/lang/String;)V", true);
		m_logErrorMethodId = AndroidJNIHelper.GetMethodID(m_rawClass, "LogError", "(Ljava/lang/String;Ljava/lang/String;)V", true);
		m_logCriticalMethodId = AndroidJNIHelper.GetMethodID(m_rawClass, "LogCritical", "(Ljava/lang/String;Ljava/lang/String;)V", true);
		m_logVerboseMethodId = AndroidJNIHelper.GetMethodID(m_rawClass, "LogVerbose", "(Ljava/lang/String;Ljava/lang/String;)V", true);
		m_logDebugMethodId = AndroidJNIHelper.GetMethodID(m_rawClass, "LogDebug", "(Ljava/lang/String;Ljava/lang/String;)V", true);

		return true;
	}

	protected override bool OnDeactivate()
	{
		m_androidLogger = null;
		// The check lets deactivation run without a prior activation, or run twice, without
		// deleting the same reference again.
		if (m_androidLoggerValue != null && m_androidLoggerValue[0].l != IntPtr.Zero)
		{
			AndroidJNI.DeleteGlobalRef(m_androidLoggerValue[0].l);
			m_androidLoggerValue[0].l = IntPtr.Zero;
		}
		m_androidLoggerValue = null;

		return true;
	}

	protected override bool DoProcessLog(LogRecord a_record)
	{
		// make a LogCat-like output.
		string logCatMessage = a_record.Subsystem + ": " + a_record.Message;
		if (m_logToUnity)
		{
			switch (a_record.Severity)
			{
				case LogLevel.Status: Debug.Log(logCatMessage); break;
				case LogLevel.Warning: Debug.LogWarning("<color=orange>" + logCatMessage + "</color>"); break;
				case LogLevel.Error: Debug.LogError("<color=red>" + logCatMessage + "</color>"); break;
				case LogLevel.Critical: Debug.LogError("<b><color=red>CRITICAL ERROR! " + logCatMessage + "</color></b>"); break;
				case LogLevel.Abort: Debug.LogError("<i><b><size=20><color=red>ABORT! " + logCatMessage + "</color></size></b></i>"); break;
				case LogLevel.Trace: Debug.Log("<i><color=grey>" + logCatMessage + "</color></i>"); break;
				default: Debug.Log("<color=green>" + logCatMessage + "</color>"); break;
			}
		}

		// For example, a Warning record with subsystem "Net" and message "timeout" sends "Net:
		// timeout" here and then calls LogWarning with the tag "Unity".
		m_androidLoggerValue[1].l = AndroidJNI.NewStringUTF(logCatMessage);
		IntPtr methodID;
		switch (a_record.Severity)
		{
			case LogLevel.Status: methodID = m_logInfoMethodId; break;
			case LogLevel.Warning: methodID = m_logWarningMethodId; break;
			case LogLevel.Error: methodID = m_logErrorMethodId; break;
			// Critical and Abort share one Java method, and any level not listed here, such as the
			// debug levels, falls to LogDebug.
			case LogLevel.Critical: case LogLevel.Abort: methodID = m_logCriticalMethodId; break;
			case LogLevel.Trace: methodID = m_logVerboseMethodId; break;
			default: methodID = m_logDebugMethodId; break;
		}
		// NOTE: JVM does its own GC so unused (no longer held) refs must be freed
		// Otherwise you end up with local ref overflow errors
		AndroidJNI.CallStaticVoidMethod(m_rawClass, methodID, m_androidLoggerValue);
		// Freeing the message reference straight after the call stops local references from piling
		// up over many log calls.
		AndroidJNI.DeleteLocalRef(m_androidLoggerValue[1].l);

		return true;
	}
}
