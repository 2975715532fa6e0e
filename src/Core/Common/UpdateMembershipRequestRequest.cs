/*
 * Inherits every field of UpdateInviteRequest unchanged and gives a distinct serializable type.
 */
using System;

namespace Core.Common
{
	#region UpdateMembershipRequestRequest
	[Serializable]
	public class UpdateMembershipRequestRequest : UpdateInviteRequest{
		#region Public Fields
		#endregion
	}
	#endregion
}
