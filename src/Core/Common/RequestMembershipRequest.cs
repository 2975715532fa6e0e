namespace Core.Common
{
	using System;

	#region RequestMembershipRequest
	/// <summary>
	/// Used to request membership to a specified Guild
	/// </summary>
	[Serializable]
	public class RequestMembershipRequest : GuildInviteRequest
	{
		#region Public Fields
		#endregion
	}
	#endregion
}
