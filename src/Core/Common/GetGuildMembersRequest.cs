/*
 * Serializable payload holding just the guild ID for a member lookup.
 */
using System;

namespace Core.Common
{
	#region GetGuildMembersRequest
	[Serializable]
	public class GetGuildMembersRequest
	{
		#region Public Fields
		public string GuildID;
		#endregion
	}
	#endregion
}
