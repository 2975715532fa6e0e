using System;

namespace Core.Common
{
	#region UpdateGuildScoreRequest
	/// <summary>
	/// Used to send information to GuildManager to update the score of a guild
	/// </summary>
	[Serializable]
	public class UpdateGuildScoreRequest
	{
		#region Public Fields
		public string GuildID;
		public string FromPlayerID;
		/// <summary>
		/// The value is a change to add, not a new total, and it may be negative.
		/// </summary>
		public int ScoreDelta;
		#endregion
	}
	#endregion
}
