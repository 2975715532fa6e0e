/*
 * Serializable request holding a guild ID plus separate hour and minute integers.
 */
namespace Core.Common {
	using System;

	[Serializable]
	public class CSRUpdateWeeklyRewardAddedTimeRequest
	{
		public string m_guildID;
		public int m_addedTimeHours;
		public int m_addedTimeMinutes;
	}
}
