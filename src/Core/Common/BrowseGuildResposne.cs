namespace Core.Common
{
	using System;
	using System.Collections.Generic;

	using Newtonsoft.Json;

	#region BrowseGuildResponse
	/// <summary>
	/// Returns a list of Guilds
	/// </summary>
	[Serializable]
	public class BrowseGuildResposne: GuildBaseResponse
	{
		/// <summary>
		/// The list starts empty rather than null, so callers can enumerate it at once.
		/// </summary>
		public BrowseGuildResposne(GuildErrorCode a_code) : base(a_code)
		{
			Guilds = new List<GuildInfo>();
		}

		#region Public Properties
		/// <summary>
		/// The list of guilds that GuildManager retrieved
		/// </summary>
		[JsonProperty]
		public List<GuildInfo> Guilds
		{
			get;
			private set;
		}
		#endregion
		#region Public Functions
		/// <summary>
		/// Clears before copying, so null leaves the list empty and never keeps stale guilds. The
		/// list object is reused, not replaced.
		/// </summary>
		public void SetGuilds(IList<GuildInfo> a_guilds)
		{
			Guilds.Clear();
			if (a_guilds == null)
				return;

			Guilds.AddRange(a_guilds);
		}
		#endregion
	}
	#endregion
}
