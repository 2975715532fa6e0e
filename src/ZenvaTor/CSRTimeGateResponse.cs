/*
 * Pairs a status code with time gate data, and ToString prints both on one line.
 */
using UnityEngine;

namespace ZenvaTor
{	
	public class CSRTimeGateResponse
	{	
		public Status m_status;
		public TimeGateDataClient m_timeGateData;
		public CSRTimeGateResponse ()
		{
		}
		
		/// <summary>
		/// Numbered from 0, so a new instance's m_status is ERROR until it is set.
		/// </summary>
		public enum Status : int
		{
			ERROR,
			SUCCESS,
			FAIL_INVALID,
			FAIL_COMPLETE
		}

		public override string ToString()
		{
			return string.Format("CSRTimeGateResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData);
		}
	}
}
