/*
 * Holds a status code and time gate data, and ToString formats both on one line.
 */
using UnityEngine;

namespace ZenvaTor
{
	public class StartTimeGateSessionResponse
	{
		public Status 				m_status;
		public TimeGateDataClient 	m_timeGateData;
		
		public StartTimeGateSessionResponse ()
		{
		}
		
		/// <summary>
		/// Numbered from FAIL_NONE = 0, which is the default for a new instance, up to
		/// FAIL_SERVER_RESPONSE_DATA_NULL = 10.
		/// </summary>
		public enum Status : int
		{
			FAIL_NONE,
			FAIL_INVALID_TIMEGATE,
			FAIL_TIMEGATE_COMPLETED,
			FAIL_NOT_PARTICIPANT,
			FAIL_USER_COOLDOWN,
			FAIL_NO_SERVER_DATA,
			FAIL_SAVE_ID_NULL,
			FAIL_SAVE_RESPONSE_NULL,
			FAIL_SAVE_STATUS_INVALID,
			FAIL_SERVER_RESPONSE_NULL,
			FAIL_SERVER_RESPONSE_DATA_NULL
		}
		
		public override string ToString()
		{
			return string.Format("StartTimeGateSessionResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData);
		}
	}
}
