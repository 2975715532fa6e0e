/*
 * Serializable payload that gives a guild member a new role, with the requesting player, a CSR
 * flag and four mail and chat notice flags.
 */
using System;

namespace Core.Common
{
	#region EditGuildMemberRequest
	[Serializable]
	public class EditGuildMemberRequest
	{
		#region Public Fields
		public bool IsCSR;

		public string GuildID;
		public string RequestingPlayerID;
		public string TargetPlayerID;
		public GuildMemberRole Role;

		public bool SendMailToMembers;
		public bool SendMailToOfficers;

		public bool SendChatToMemberChannel;
		public bool SendChatToOfficerChannel;
		#endregion
	}
	#endregion
}
