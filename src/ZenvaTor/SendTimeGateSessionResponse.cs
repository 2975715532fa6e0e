/*
 * Holds a status code and the time gate data it refers to; ToString writes both, and a null
 * m_timeGateData shows as an empty Client[] field.
 */
using UnityEngine;

namespace ZenvaTor
{	
	public class SendTimeGateSessionResponse
	{
		public Status m_status;
		public	TimeGateDataClient m_timeGateData;	
	
		public SendTimeGateSessionResponse ()
		{
		}	
	
		/// <summary>
		/// Numbered implicitly from NONE = 0, so a new instance reads NONE; inserting a member
		/// shifts the integer code of every later member.
		/// </summary>
		public enum Status : int
		{
			NONE,
			ERROR_NO_DATA_FROM_CLIENT,
			ERROR_TIME_GATE_DOES_NOT_EXIST,
			ERROR_TIME_GATE_HAS_COMPLETED,
			ERROR_INVALID_USER,
			ERROR_HAS_OPEN_SESSIONS,	
			ERROR_SAVE_FAILED_ID_NULL,	
			ERROR_SAVE_FAILED_RESONSE_NULL,	
			ERROR_SAVE_FAILED_STATUS_INVALID,	
			ERROR_TIME_GATE_CANT_COMPLETE_ALREADY_COMPLETE,
			ERROR_TIME_GATE_CANT_COMPLETE_FAILED_TO_SEND_MAIL,
			ERROR_TIME_GATE_CANT_COMPLETE_NO_USERS_TO_MAIL,
			ERROR_SERVER_RESPONSE_NULL,
			ERROR_SERVER_RESPONSE_DATA_NULL
		}
		
		public override string ToString()
		{
			return string.Format("SendTimeGateSessionResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData);
		}
	}
}
