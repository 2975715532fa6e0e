namespace Core.Common
{
	using System;

	using Newtonsoft.Json;

	#region CreateGuildResponse
	/// <summary>
	/// Contains the response from a GuildCreate
	/// </summary>
	[Serializable]
	public class CreateGuildResponse : GuildBaseResponse
	{
		/// <summary>
		/// Basic constructor
		/// </summary>
		/// <param name="a_code">The generic error code</param>
		public CreateGuildResponse(GuildErrorCode a_code) : base(a_code)
		{
			// Stays null until UpdateGuild is called, so callers must check for null before
			// reading Guild.
			Guild = null;
		}

		#region PublicProperties
		/// <summary>
		/// Returns the new guild that has been created
		/// </summary>
		[JsonProperty]
		public GuildInfo Guild
		{
			get;
			private set;
		}
		#endregion

		#region Public Functinos
		/// <summary>
		/// Replaces the guild outright; passing null clears it.
		/// </summary>
		public void UpdateGuild(GuildInfo a_guildInfo)
		{
			Guild = a_guildInfo;
		}
		#endregion
	}
	#endregion
}
