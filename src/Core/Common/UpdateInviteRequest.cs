namespace Core.Common
{
	using System;

	#region UpdateInviteRequest
	/// <summary>
	/// Used to Accept or Decline Invitations or Requests
	/// </summary>
	[Serializable]
	public class UpdateInviteRequest
	{
		#region Public Fields
		/// <summary>
		/// UpdateMembershipRequestRequest inherits all of these fields.
		/// </summary>
		public string GuildID;
		public string PlayerID;
		/// <summary>
		/// Action chooses accept or decline; Role is the role used for the membership.
		/// </summary>
		public GuildMembershipAction Action;
		public GuildMemberRole Role;

		public bool SendMailToMembers;
		public bool SendMailToOfficers;

		public bool SendChatToMemberChannel;
		public bool SendChatToOfficerChannel;
		#endregion
	}
	#endregion
}
