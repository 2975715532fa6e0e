/*
 * Serializable request holding a guild ID string and an integer minute count.
 */
namespace Core.Common {
	using System;
	
	[Serializable]
	public class CSRResetLastRewardTimeRequest
	{
		public string m_guildID;
		public int m_resetBeforeMinutes;
	}
}
