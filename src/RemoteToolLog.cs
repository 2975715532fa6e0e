/*
 * Logging entry points with empty bodies. Conditional attributes remove their calls at compile
 * time unless the named symbol is defined, and even when it is defined the calls do nothing.
 */
using System;
using System.Diagnostics;

public static class RemoteToolLog
{
	[Conditional("ADHOC_LOGGING_ON")]
	public static void Write(string a_subsys, string a_event, string a_message)
	{
	}

	[Conditional("ADHOC_LOGGING_ON")]
	public static void Write(string a_subsys, Exception a_ex, string a_message)
	{
	}

	[Conditional("IS_BUILD")]
	public static void WriteIfBuild(string a_subsys, string a_event, string a_message)
	{
	}

	[Conditional("IS_BUILD")]
	public static void WriteIfBuild(string a_subsys, Exception a_ex, string a_message)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void WriteIfEditor(string a_subsys, string a_event, string a_message)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void WriteIfEditor(string a_subsys, Exception a_ex, string a_message)
	{
	}

	/// <summary>
	/// Returns false for every key.
	/// </summary>
	public static bool ApproveOncePerDay(string a_key)
	{
		return false;
	}
}
