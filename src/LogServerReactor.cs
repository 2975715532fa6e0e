/*
 * Forwards log records to a native Log call, and activates only when AssemblyContext reports a
 * server.
 */
using UnityEngine;
using Platform.Logging;
using System.Runtime.CompilerServices;

public class LogServerReactor : LogReactor
{
	[MethodImplAttribute(MethodImplOptions.InternalCall)]
	public static extern void Log(int a_nLevel, string a_sSubSystem, string a_sMessage);

	public LogServerReactor(string a_name = "LogServer", LogLevel a_defaultTriggerLevel = LogLevel.Status) : base(a_name, a_defaultTriggerLevel)
	{	
	}
	
	protected override bool OnActivate()
	{
		// Depends on AssemblyContext having been created before activation.
		return AssemblyContext.IsServer();
	}
	
	protected override bool OnDeactivate() 
	{
		return true;
	}

	protected override bool DoProcessLog(LogRecord a_record)
	{
		// Severity is narrowed to a byte before being widened to the int level.
		LogServerReactor.Log((byte)a_record.Severity, a_record.Subsystem, a_record.Message);
		return true;		
	}
}
