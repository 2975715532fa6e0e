namespace Core.Common
{
	using System;

	#region CreateGuildRequest
	/// <summary>
	/// Used to send a request to create a new Guild
	/// </summary>
	[Serializable]
	public class CreateGuildRequest
	{
		#region Public Fields
		/// <summary>
		/// The name of the guild we are creating
		/// </summary>
		public string Name;

		/// <summary>
		/// The description of the guild we are creating
		/// </summary>
		public string Description;

		/// <summary>
		/// The banner image key of the guild we are creating
		/// </summary>
		public string BannerImage;

		/// <summary>
		/// The Message of the Day for the guild we are creating
		/// </summary>
		public string MotD;

		/// <summary>
		/// Whether or not the guild we are creating is taking new members
		/// </summary>
		public GuildRecruitmentStatus Recruiting;

		/// <summary>
		/// Any game specific parameters that we need to send to the server for deciding if a guild creation should succeed
		/// </summary>
		public System.Object GameParams;
		#endregion Public Fields
	}
	#endregion
}
