/*
 * Serializable edit payload whose Recruiting field is nullable so it can be left unset, while
 * GameParams carries arbitrary extra data.
 */
namespace Core.Common
{
	using System;

	#region MasterEditGuildRequest
	[Serializable]
	public class MasterEditGuildRequest
	{
		#region Public Fields
		public string GuildID;
		public string PlayerID;

		public string Description;
		public GuildRecruitmentStatus? Recruiting;
		public string Banner;
		public string MotD;

		public object GameParams;
		#endregion
	}
	#endregion
}
