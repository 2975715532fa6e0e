// Stand-in for the device's log viewer (logcat): the game logs through its own Platform.Logging reactors, whose device one writes to Android's log; this one prints the records on the player's console.
using System;
using Platform.Logging;

/// <summary>A log reactor of the game that prints each record (Status and up) on the console.</summary>
internal sealed class ConsoleLog : LogReactor
{
	public ConsoleLog() : base("PlayerConsole", LogLevel.Status) { }

	protected override bool OnActivate() { return true; }

	protected override bool OnDeactivate() { return true; }

	protected override bool DoProcessLog(LogRecord a_record)
	{
		Console.WriteLine(a_record.ToString());
		return true;
	}
}
