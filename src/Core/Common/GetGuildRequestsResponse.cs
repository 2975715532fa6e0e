/*
 * Guild response carrying pending join entries in a list that the constructor creates empty.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Core.Common
{
	#region GetGuildRequestsResponse
	[Serializable]
	public class GetGuildRequestsResponse : GuildBaseResponse { 
		public GetGuildRequestsResponse(GuildErrorCode a_code) : base(a_code)
		{
			PendingJoinInfos = new List<GuildPendingJoinInfo>();
		}
		#region Public Fields
		[JsonProperty]
		public List<GuildPendingJoinInfo> PendingJoinInfos
		{
			get;
			// Unlike the sibling responses, this setter is public, so callers can swap in another
			// list or null, after which SetPendingJoinInfos would throw on Clear.
			set;
		}
		public void SetPendingJoinInfos(IList<GuildPendingJoinInfo> a_infos)
		{
			PendingJoinInfos.Clear();
			if (a_infos == null)
				return;

			PendingJoinInfos.AddRange(a_infos);
		}
		#endregion
	}
	#endregion
}
