namespace Core.Common
{
	using System;

	#region RemoveGuildMemberRequest
	/// <summary>
	/// Used to send information to GuildManager for removing a Player from a Guild
	/// </summary>
	[Serializable]
	public class RemoveGuildMemberRequest
	{
		#region Public Fields
		/// <summary>
		/// ToRemovePlayerID is the player being removed; PlayerIDRemoving is the player doing the
		/// removal.
		/// </summary>
		public string GuildID;
		public string ToRemovePlayerID;
		public string PlayerIDRemoving;

		public bool SendMailToMembers;
		public bool SendMailToOfficers;

		public bool SendChatToMemberChannel;
		public bool SendChatToOfficerChannel;

		/// <summary>
		/// DeleteRequests and IsCSR are passed to the server as given.
		/// </summary>
		public bool DeleteRequests;
		public bool IsCSR;
		#endregion
	}
	#endregion
}
