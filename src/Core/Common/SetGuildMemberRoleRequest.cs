/*
 * Serializable payload carrying a requesting player, a target player, the guild, the role to
 * assign and four notice flags; it matches EditGuildMemberRequest without IsCSR.
 */
using System;

namespace Core.Common
{
	#region SetGuildMemberRoleRequest
	[Serializable]
	public class SetGuildMemberRoleRequest
	{
		#region Public Fields
		public string RequestingPlayerID;
		public string TargetPlayerID;
		public string GuildID;
		public GuildMemberRole Role;

		public bool SendMailToMembers;
		public bool SendMailToOfficers;
		public bool SendChatToMemberChannel;
		public bool SendChatToOfficerChannel;
		#endregion
	}
	#endregion
}
