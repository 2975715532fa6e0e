/*
 * Serializable payload holding the ID of the player whose guild is looked up.
 */
using System;

namespace Core.Common
{
	#region GetPlayerGuildRequest
	[Serializable]
	public class GetPlayerGuildRequest
	{
		#region Public Fields
		public string PlayerID;
		#endregion
	}
	#endregion
}
