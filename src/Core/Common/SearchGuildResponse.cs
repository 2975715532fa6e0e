/*
 * Guild response holding search results in a list that the constructor builds empty and SetGuilds
 * fills.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Core.Common
{
	#region SearchGuildResponse
	[Serializable]
	public class SearchGuildResponse : GuildBaseResponse
	{
		public SearchGuildResponse(GuildErrorCode a_code) : base(a_code)
		{
			Guilds = new List<GuildInfo>();
		}

		/// <summary>
		/// The list of guilds that GuildManager retrieved
		/// </summary>
		[JsonProperty]
		public List<GuildInfo> Guilds
		{
			get;
			private set;
		}
		/// <summary>
		/// Clears before copying, so passing null yields an empty result instead of leaving stale
		/// guilds.
		/// </summary>
		public void SetGuilds(IList<GuildInfo> a_guilds)
		{
			Guilds.Clear();
			if (a_guilds == null)
				return;

			Guilds.AddRange(a_guilds);
		}
	}
	#endregion
}
