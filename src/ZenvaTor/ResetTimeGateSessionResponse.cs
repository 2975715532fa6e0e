/*
 * Holds a status code and time gate data, which ToString renders together.
 */
using UnityEngine;

namespace ZenvaTor
{
	public class ResetTimeGateSessionResponse
	{
		public Status 				m_status;
		public TimeGateDataClient 	m_timeGateData;
		
		public ResetTimeGateSessionResponse ()
		{
		}
		
		/// <summary>
		/// Uses the same first four codes as CSRTimeGateResponse.Status, with FAIL_USER_INVALID
		/// added as 4; a new instance reads ERROR.
		/// </summary>
		public enum Status : int
		{
			ERROR,
			SUCCESS,
			FAIL_INVALID,
			FAIL_COMPLETE,
			FAIL_USER_INVALID
		}
		
		public override string ToString()
		{
			return string.Format("ResetTimeGateSessionResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData);
		}
	}
}
