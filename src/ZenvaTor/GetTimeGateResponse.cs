/*
 * Holds a status code and time gate data, and ToString formats both into a single line.
 */
using UnityEngine;

namespace ZenvaTor
{
	public class GetTimeGateResponse
	{
		public Status 				m_status;
		public TimeGateDataClient 	m_timeGateData;
		
		public GetTimeGateResponse ()
		{
		}

		/// <summary>
		/// Each value is pinned to an explicit number, so its integer code stays fixed if members
		/// are reordered; a new instance defaults to LOAD_FAILED (0).
		/// </summary>
		public enum Status : int
		{
			LOAD_FAILED 						= 0,
			NO_DATA_TO_LOAD 					= 1,
			TIMEGATE_DOES_NOT_EXIST 			= 2,
			OP_SUCCESS 							= 3,
			COULD_NOT_COMPLETING_TIMEGATE 		= 4,
			SAVE_ERROR_ID_NULL					= 5,
			SAVE_ERROR_RESPONSE_NULL			= 6,
			SAVE_ERROR_STATUS_INVALID			= 7,
			SERVER_SAVE_FAILED					= 8,
			SERVER_RESPONSE_NULL				= 9,
			SERVER_RESPONSE_DATA_NULL			= 10
		}

		public override string ToString()
		{
			return string.Format("GetTimeGateResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData);
		}
	}
}
