namespace Core.Common
{
	using System;
	using System.Collections.Generic;

	#region EditGuildRequest
	/// <summary>
	/// Used to send information to the GuildManager for changing the information of a Guild
	/// </summary>
	[Serializable]
	public class EditGuildRequest
	{
		#region Public Fields
		/// <summary>
		/// The GuildID of the guild to edit
		/// </summary>
		public string GuildID;

		/// <summary>
		/// A dictionary of all the updated properties of the guild that need to be changed; key is property name value is the updated property value
		/// </summary>
		public Dictionary<string, string> UpdatedProperties;

		/// <summary>
		/// Whether or not to send mail to the members of the guild notifying them of an edit
		/// </summary>
		public bool SendMailToMembers;

		/// <summary>
		/// Whether or not to send mail to the officers of the guild to notify them of an edit
		/// </summary>
		public bool SendMailToOfficers;

		/// <summary>
		/// Whether or not to send a message to the member chat channel to notify all members of the guild of the edit
		/// </summary>
		public bool SendChatToMemberChannel;

		/// <summary>
		/// Whether or not to send a message to the officer chat channel to notify all officers of the guild of the edit
		/// </summary>
		public bool SendChatToOfficerChannel;

		/// <summary>
		/// Any game specific params needed to determine whether or not a Guild should be edited
		/// </summary>
		public System.Object GameParams;
		#endregion
	}
	#endregion
}
