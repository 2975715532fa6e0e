using System;

using Newtonsoft.Json;

namespace Core.Common
{
	#region GetPlayerGuildResponse
	[Serializable]
	public class GetPlayerGuildResponse : GuildBaseResponse
	{
		#region Public Fields
		/// <summary>
		/// The guild the player belongs to
		/// </summary>
		[JsonProperty]
		public GuildInfo Guild;
		#endregion

		/// <summary>
		/// Guild is left null until it is set; callers must check.
		/// </summary>
		public GetPlayerGuildResponse(GuildErrorCode a_code) : base(a_code)
		{
		}
	}
	#endregion
}
