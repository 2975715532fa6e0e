/*
 * Collects the records that pass its "CSR" filter into a capped list of strings and passes each
 * one to an optional callback so a console can show it as it arrives.
 */
using System.Collections.Generic;
using Platform.Logging;

namespace Platform.CSR {
	/// <summary>
	/// Log reactor that stores most recent logs of CSR focused reactions up to a certain size
	/// </summary>
	public class CSRLogReactor : LogReactor {

		public delegate void OnLogMessageDelegate(string a_msg);
		public OnLogMessageDelegate m_onLogMessage;

		public List<string> m_csrLogs = new List<string>();
		public int m_csrLogLimit = 250;

		public CSRLogReactor(int a_csrLogLimit = 250, string a_name = "LogCSR", LogLevel a_defaultTriggerLevel = LogLevel.None)
			: base(a_name, a_defaultTriggerLevel) {
			AddFilter("CSR", LogLevel.All);
			m_csrLogLimit = a_csrLogLimit;
		}

		/// <summary>
		/// Appends the record's text and drops the oldest once over the limit, so with a limit of
		/// 250 the 251st record evicts the first; always reports the record as handled.
		/// </summary>
		protected override bool DoProcessLog(LogRecord a_record) {
			m_csrLogs.Add(a_record.ToString());
			if (m_csrLogs.Count > m_csrLogLimit) {
				m_csrLogs.RemoveAt(0);
			}
			if (null != m_onLogMessage) {
				m_onLogMessage(a_record.ToString());
			}
			return true;
		}

		protected override bool OnActivate() {
			return true;
		}

		protected override bool OnDeactivate() {
			return true;
		}
	}
}
