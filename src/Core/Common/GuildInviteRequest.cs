/*
 * Serializable payload naming a guild and a player, plus flags that choose mail and chat notices;
 * RequestMembershipRequest reuses it unchanged.
 */
using System;


namespace Core.Common
{
	#region InviteOrRequestRequest
	[Serializable]
	public class GuildInviteRequest
	{
		#region Public Fields
		public string GuildID;
		public string PlayerID;
		public bool SendMailToMembers;
		public bool SendMailToOfficers;
		public bool SendChatToMemberChannel;
		public bool SendChatToOfficerChannel;
		#endregion
	}
	#endregion
}
