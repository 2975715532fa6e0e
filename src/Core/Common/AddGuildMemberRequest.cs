namespace Core.Common
{
	using System;

	#region AddGuildMemberRequest
	/// <summary>
	/// Used to send information to the GuildManager to add a player to a guild
	/// </summary>
	[Serializable]
	public class AddGuildMemberRequest
	{
		#region Public Fields
		/// <summary>
		/// Role is the role given to the added player.
		/// </summary>
		public string GuildID;
		public string PlayerID;
		public GuildMemberRole Role;

		public bool SendMailToMembers;
		public bool SendMailToOfficers;

		public bool SendChatToMemberChannel;
		public bool SendChatToOfficerChannel;

		/// <summary>
		/// Flags who gets mail and chat notices about the add.
		/// </summary>
		public bool IsCSR;
		#endregion
	}
	#endregion
}
