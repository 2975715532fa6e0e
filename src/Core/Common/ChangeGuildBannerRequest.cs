/*
 * Serializable payload carrying a guild ID, the modifying player and a new banner key.
 */
using System;


namespace Core.Common
{
	#region ChangeGuildBannerRequest
	[Serializable]
	public class ChangeGuildBannerRequest
	{
		#region Public Fields
		public string GuildID;
		public string ModifyingPlayer;
		public string BannerImageKey;
		#endregion
	}
	#endregion
}
