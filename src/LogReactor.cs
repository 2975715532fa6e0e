using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Base for log sinks. Each reactor keeps a default trigger level plus per-subsystem overrides.
/// MinTriggerLevel is the lowest of these, and it feeds the global gate in Logger.
/// </summary>
public abstract class LogReactor
{
	Dictionary<string, LogLevel> m_filters = new Dictionary<string, LogLevel>();
	string m_name = string.Empty;
	LogLevel m_defaultTriggerLevel;

	protected abstract bool OnActivate();
	protected abstract bool OnDeactivate();
	protected abstract bool DoProcessLog(LogRecord a_record);

	public LogReactor(string a_name, LogLevel a_defaultTriggerLevel = LogLevel.All)
	{
		m_name = a_name;
		// The constructor then adds a None filter under the reactor's own name. None is the top of
		// the range, so this never lowers MinTriggerLevel.
		DefaultTriggerLevel = a_defaultTriggerLevel;

		// Add blank filter (required, see UpdateLogLevel() comments)
		AddFilter(Name, LogLevel.None);
	}

	public LogLevel DefaultTriggerLevel
	{
		get { return m_defaultTriggerLevel; }
		set
		{
			m_defaultTriggerLevel = value;
			UpdateLogLevel();
		}
	}

	public LogLevel MinTriggerLevel { get; private set; }
	public string Name { get { return m_name; } }

	public void AddFilter(string a_subsystem, LogLevel a_triggerLevel)
	{
		// This overwrites any existing level for the subsystem. Keys match exactly and are
		// case-sensitive.
		m_filters[a_subsystem] = a_triggerLevel;
		UpdateLogLevel();
	}

	public void AddFilterList(string a_subsystems, LogLevel a_triggerLevel)
	{
		string[] subsystems = ParseFilterList(a_subsystems);
		foreach (string subsystem in subsystems)
		{
			m_filters[subsystem] = a_triggerLevel;
		}
		UpdateLogLevel();
	}
	protected string[] ParseFilterList(string a_subsystems)
	{
		// For example, "Net, Audio|UI" yields Net, Audio and UI. Empty entries from doubled
		// delimiters are dropped.
		char[] delimiters = { ',', ';', '|', ' ' };	// Exclude '.' since it is used for sub-filtering
		return a_subsystems.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
	}

	public void RemoveAllFilters()
	{
		// This also drops the name filter added in the constructor.
		m_filters = new Dictionary<string, LogLevel>();
		UpdateLogLevel();
	}

	public void RemoveFilter(string a_subsystem)
	{
		m_filters.Remove(a_subsystem);
		UpdateLogLevel();
	}

	public void RemoveFilterList(string a_subsystems)
	{
		string[] subsystems = ParseFilterList(a_subsystems);
		foreach (string subsystem in subsystems)
		{
			m_filters.Remove(subsystem);
		}
		UpdateLogLevel();
	}

	public bool Activate()
	{
		return OnActivate();
	}

	public bool Deactivate()
	{
		// Coroutines started under this reactor's name are stopped before subclass teardown.
		Runnable.Stop( Name );
		return OnDeactivate();
	}

	protected Coroutine StartCoroutine( IEnumerator a_routine )
	{
		// Returns null when no Runnable exists, so callers must allow for that.
		if (!Runnable.HasInstance)
		{
			return null;
		}
		return Runnable.Run( a_routine, Name );
	}

	public bool ProcessLog(LogRecord a_record)
	{
		if (a_record.Severity == LogLevel.None)
		{
			// Ignore None severity, which is purely a filter
			return false;
		}

		// Find filter; default to this reactor's default trigger level
		LogLevel triggerLevel = DefaultTriggerLevel;
		// With no filter for the subsystem, the default applies. A filter may be lower or higher
		// than the default.
		if (m_filters.ContainsKey(a_record.Subsystem))
		{
			triggerLevel = m_filters[a_record.Subsystem];
		}

		// If record severity passes the trigger level, then process the record
		return ((byte)a_record.Severity >= (byte)triggerLevel) ? DoProcessLog(a_record) : false;
	}
	
	/// <summary>
	/// Must run after every change to filters or the default, or Logger's global gate may drop
	/// records this reactor wants. Example: default Status plus Net=Trace gives a minimum of Trace.
	/// </summary>
	protected void UpdateLogLevel()
	{
		// Min trigger level of this reactore may have been updated; start with the default level
		MinTriggerLevel = DefaultTriggerLevel;
		foreach (LogLevel filterLevel in m_filters.Values)
		{
			// NOTE: Enum comparisons do not work properly in some cases; cast first
			if ((byte)filterLevel < (byte)MinTriggerLevel)
			{
				MinTriggerLevel = filterLevel;
			}
		}

		// This reactor's overall trigger level may have changed; update the global level
		Platform.Logging.Logger.UpdateGlobalTriggerLevel();
	}
}
