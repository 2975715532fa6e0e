/*
 * Guild response wrapping a member list that the constructor creates empty and SetMembers replaces
 * wholesale.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Core.Common
{
	#region GetGuildMembersResponse
	[Serializable]
	public class GetGuildMembersResponse : GuildBaseResponse {
		public GetGuildMembersResponse(GuildErrorCode a_code): base(a_code)
		{
			Members = new List<GuildMemberInfo>();
		}

		/// <summary>
		/// A list of the members of the guild
		/// </summary>
		[JsonProperty]
		public List<GuildMemberInfo> Members
		{
			get;
			private set;
		}
		/// <summary>
		/// Clears first, so a null argument leaves an empty list rather than keeping earlier
		/// members; otherwise the given items are copied in order.
		/// </summary>
		public void SetMembers(IList<GuildMemberInfo> a_members)
		{
			Members.Clear();
			if (a_members == null)
				return;

			Members.AddRange(a_members);
		}
	}
	#endregion
}
