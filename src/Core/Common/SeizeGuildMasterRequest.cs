/*
 * Serializable payload naming the guild and the player seeking the master role.
 */
using System;

namespace Core.Common
{
	#region SeizeGuildMasterRequest
	[Serializable]
	public class SeizeGuildMasterRequest
	{
		#region Public Fields
		public string GuildID;
		public string PlayerID;
		#endregion
	}
	#endregion
}
