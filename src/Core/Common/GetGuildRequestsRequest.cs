/*
 * Serializable payload holding the guild ID whose pending join entries are wanted.
 */
using System;

namespace Core.Common
{
	#region GetGuildRequestsRequest
	[Serializable]
	public class GetGuildRequestsRequest
	{
		#region Public Fields
		public string GuildID;
		#endregion
	}
	#endregion
}
