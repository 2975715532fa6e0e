/*
 * Serializable payload naming the guild to delete, the requesting player and a CSR flag.
 */
namespace Core.Common
{
	using System;

	#region DeleteGuildRequest
	[Serializable]
	public class DeleteGuildRequest
	{
		#region Public Fields
		public string GuildID;
		public string PlayerID;
		public bool IsCSR;
		#endregion
	}
	#endregion
}
