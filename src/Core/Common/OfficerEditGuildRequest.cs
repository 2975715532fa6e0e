/*
 * Serializable payload with the same fields as MasterEditGuildRequest in another order; a null
 * Recruiting means no status value was given.
 */
namespace Core.Common
{
	using System;

	#region OfficerEditGuildRequest
	[Serializable]
	public class OfficerEditGuildRequest
	{
		#region Public Fields
		public string GuildID;
		public string PlayerID;

		public string Banner;
		public string Description;
		public GuildRecruitmentStatus? Recruiting;
		public string MotD;

		public object GameParams;
		#endregion
	}
	#endregion
}
