using System;

namespace Core.Common
{
	#region LeaveGuildRequest
	/// <summary>
	/// Both IDs are sent as given; no check that the player belongs to the guild happens here.
	/// </summary>
	[Serializable]
	public class LeaveGuildRequest
	{
		#region Public Fields
		/// <summary>
		/// The ID of the guild to which the player belongs
		/// </summary>
		public string GuildID;

		/// <summary>
		/// The ID of the player leaving the guild
		/// </summary>
		public string PlayerID;
		#endregion
	}
	#endregion
}
