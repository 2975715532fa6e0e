/*
 * Serializable request carrying guild and player IDs, star count, highest level and a list of
 * avatar strings; the list is created in the constructor and is refilled only through
 * SetPremiumAvatars.
 */
namespace Core.Common {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Newtonsoft.Json;
		
	[Serializable]
	public class UpdateEverGuildMemberInfoRequest
	{
		public string GuildID;
		public string PlayerID;
		public long StarCount;
		public long HighestLevel;

		[JsonProperty]
		public List<string> PremiumAvatars { get; private set;}

		public UpdateEverGuildMemberInfoRequest() : base()
		{
			PremiumAvatars = new List<string>();
		}

		public void SetPremiumAvatars(IList<string> a_avatars)
		{
			// Clearing before the null check means a null argument leaves an empty list, not the
			// previous entries.
			PremiumAvatars.Clear();
			if(a_avatars == null)
			{
				return;
			}

			PremiumAvatars.AddRange(a_avatars);
		}
	}
}
