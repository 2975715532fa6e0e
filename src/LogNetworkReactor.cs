using Platform.Logging;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
///	Sends Log messages to a server listening for them.
/// </summary>	
public class LogNetworkReactor : LogReactor
{	
	[Obsolete("Mar. 30, 2017: Use LogNetworkReactor(string, string, string, string, LogLevel) instead.")]
	public LogNetworkReactor(string a_serverAddress, string a_CID, string a_appID, string a_appVersion, string a_name = "LogNetwork", LogLevel a_defaultTriggerLevel = LogLevel.Critical) : this(a_serverAddress, a_appID, a_appVersion, a_name, a_defaultTriggerLevel)
	{ }

	/// <summary>
	/// Reapplies stored per-subsystem levels for the current contact; expired entries are removed
	/// and the list is saved again only if something was removed.
	/// </summary>
	public LogNetworkReactor(string a_serverAddress, string a_appID, string a_appVersion, string a_name = "LogNetwork", LogLevel a_defaultTriggerLevel = LogLevel.Critical) : base(a_name, a_defaultTriggerLevel)
	{
		m_appID = a_appID;
		m_appVersion = a_appVersion;
		m_serverAddress = a_serverAddress;

		string cid = LoginIDs.CID;
		List<PersistedLogLevel> levels = JsonCache<List<PersistedLogLevel>>.LoadFromStorage("PersistedLogLevel", cid);
		if (levels != null)
		{
			m_persistedLogLevels = levels;
			bool bUpdate = false;
			for (int i = 0; i < m_persistedLogLevels.Count; ++i)
			{
				if (!ApplyPersistedLogLevel(m_persistedLogLevels[i], false))
				{
					// The index is stepped back so the entry that moves into the removed slot is
					// still checked.
					m_persistedLogLevels.RemoveAt(i--);
					bUpdate = true;
				}
			}
			if (bUpdate)
			{
				JsonCache<List<PersistedLogLevel>>.SaveToStorage(m_persistedLogLevels, "PersistedLogLevel", cid);
			}
		}
	}

	public bool AddPersistedLogLevel(JObject a_Object)
	{
		PersistedLogLevel level = new PersistedLogLevel();
		level.ExpireTime = a_Object["ExpireTime"] == null ? string.Empty : a_Object.Value<string>("ExpireTime");
		level.SubSystem = a_Object["SubSystem"] == null ? string.Empty : a_Object.Value<string>("SubSystem");
		// A missing LogLevel defaults to Status here, while a stored entry with no LogLevel
		// defaults to Critical.
		level.LogLevel = a_Object["LogLevel"] == null ? "Status" : a_Object.Value<string>("LogLevel");
		return ApplyPersistedLogLevel(level, true);
	}

	/// <summary>
	///	Handle any reactor-specific behavior for activation.
	/// </summary>
	/// <returns>result of activation</returns>
	protected override bool OnActivate()
	{
		// Determine if we have connectivity with the server
		// no firm internet connection, return and just wait until it is up
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return false;
		}

		// Start Submitting Queue
		if (string.IsNullOrEmpty(m_serverAddress) || string.IsNullOrEmpty(LoginIDs.CID) || string.IsNullOrEmpty(m_appID) || string.IsNullOrEmpty(m_appVersion))
		{
			return false;
		}

		// Start a coroutine to process the queue
		StartProcessingQueue();
		return true;
	}

	/// <summary>
	///	Handle any reactor-specific behavior for deactivation.
	/// </summary>
	/// <returns>result of deactivation</returns>
	protected override bool OnDeactivate()
	{
		// Sends the rest of the queue synchronously; these requests are created but their
		// responses are not awaited.
		while (m_queue.Count > 0)
		{
			ProcessRecord(m_queue.Dequeue());
		}
		return true;
	}

	/// <summary>
	///	Handle the reactor-specific portion of processing a log record.
	/// </summary>
	/// <param name="a_record">the record to process</param>
	/// <returns>result of the processing (i.e. did the record get output? their a filter?)</returns>
	protected override bool DoProcessLog(LogRecord a_record)
	{
		// Called on every record because activation may have returned early and never started the
		// coroutine.
		StartProcessingQueue();
		// Queue a message to the server
		m_queue.Enqueue(a_record);
		return true;
	}

	/// <summary>
	/// Processes the queue.
	/// </summary>
	/// <returns>The queue.</returns>
	protected IEnumerator ProcessQueue()
	{
		while (true)
		{
			if (m_queue.Count > 0)
			{
				// Sends at most one record per frame, and each response is watched by its own
				// coroutine.
				OBMELIO.Request www = ProcessRecord(m_queue.Dequeue());
				StartCoroutine(ProcessResponse(www));
			}
			yield return null;
		}
	}

	/// <summary>
	/// Submits a single record
	/// </summary>
	/// <param name="a_record">a_record to process</param>
	protected OBMELIO.Request ProcessRecord(LogRecord a_record)
	{
		string cid = LoginIDs.CID;

		// Format the log record same as in LogConsoleReactor
		string message = string.Format("[{0}] [{1} {2}] [{3}] [{4}] [{5}] {6}", 
			a_record.LogLevelToString(), 
			m_appID, 
			m_appVersion, 
			a_record.TimeStampToString(/* a_addSeperators: */ true), 
			cid, 
			a_record.Subsystem, 
			a_record.Message.Replace('\n', ' '));

		// Build form
		WWWForm form = new WWWForm();
		form.AddField("cid", cid);
		form.AddField("appId", m_appID);
		form.AddField("appVersion", m_appVersion);
		form.AddField("message", message);
		
		return OBMELIO.RequestContentsWithTransaction(m_serverAddress + "logOpsEvent", cid, form, -1f, null, PreferredNetwork.UseDefault, false);
	}

	protected IEnumerator ProcessResponse(OBMELIO.Request a_www)
	{
		while (!a_www.isDone)
		{
			yield return null;
		}

		if (a_www.Status != OBMELIO.Status.Success)
		{
			Platform.Logging.Logger.LogStatus(Name, "Failed to contact server with error: " + a_www.Status);
			yield break;
		}
		
		// Ensure we got a JSON response back
		JObject response = a_www.json;
		if (response == null)
		{
			Platform.Logging.Logger.LogWarning(Name, "Connected to server but no response received");
			yield break;
		}

		// Check the response code
		int status = response.Value<int>("status");
		if (status != 0)
		{
			Platform.Logging.Logger.LogError(Name, string.Format("Failed to submit event with error: ({0}) {1}", status, response.Value<string>("statusMessage")));
			yield break;
		}
	}

	private void StartProcessingQueue()
	{
		if (m_started)
		{
			return;
		}
		// StartCoroutine can return null, in which case m_started stays false and the next record
		// tries again.
		m_started = null != StartCoroutine(ProcessQueue());
		// There is a chance for failure.
	}

	private bool ApplyPersistedLogLevel(PersistedLogLevel a_Level, bool a_bAdd)
	{
		DateTime expTime;
		if (!string.IsNullOrEmpty(a_Level.ExpireTime))
		{
			// The expiry is compared with UtcNow, so it is read as UTC. An unparseable expiry is
			// logged and the level is applied with no expiry.
			if (DateTime.TryParseExact(a_Level.ExpireTime, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out expTime))
			{
				if (DateTime.UtcNow.CompareTo(expTime) > 0)
					return false;
			}
			else
			{
				Platform.Logging.Logger.LogError(Name, string.Format("Failed to parse expire time {0}", a_Level.ExpireTime));
			}
		}

		// Enum.Parse throws on a name that is not a LogLevel, so bad input stops here before
		// anything is saved.
		LogLevel level = (LogLevel)Enum.Parse(typeof(LogLevel), a_Level.LogLevel);
		if (!string.IsNullOrEmpty(a_Level.SubSystem))
		{
			AddFilter(a_Level.SubSystem, level);
		}
		else
		{
			// An entry with no subsystem changes the reactor's default level instead of adding a
			// filter.
			DefaultTriggerLevel = level;
		}

		if (a_bAdd)
		{
			if (m_persistedLogLevels == null)
			{
				m_persistedLogLevels = new List<PersistedLogLevel>();
			}
			m_persistedLogLevels.Add(a_Level);
			JsonCache<List<PersistedLogLevel>>.SaveToStorage(m_persistedLogLevels, "PersistedLogLevel", LoginIDs.CID);
		}

		return true;
	}

	[JsonObject]
	private class PersistedLogLevel
	{
		public string ExpireTime = string.Empty;
		public string LogLevel = "Critical";
		public string SubSystem = string.Empty;
	}

	private Queue<LogRecord> m_queue = new Queue<LogRecord>();
	private bool m_started = false;
	private string m_appID = string.Empty;
	private string m_appVersion = string.Empty;
	private string m_serverAddress = string.Empty;
	private List<PersistedLogLevel> m_persistedLogLevels = new List<PersistedLogLevel>();
}
