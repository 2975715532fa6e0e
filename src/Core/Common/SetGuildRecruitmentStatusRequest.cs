/*
 * Serializable payload that sets one guild's recruitment status on behalf of the named player.
 */
using System;

namespace Core.Common
{
	#region SetGuildRecruitmentStatusRequest
	[Serializable]
	public class SetGuildRecruitmentStatusRequest
	{
		#region Public Fields
		public string GuildID;
		public string PlayerID;
		public GuildRecruitmentStatus Status;
		#endregion
	}
	#endregion
}
