namespace Core.Common
{
	using System;

	using Newtonsoft.Json;

	#region BrowseGuildRequest
	/// <summary>
	/// Used to retrieve a list of Guilds
	/// </summary>
	[Serializable]
	public class BrowseGuildRequest
	{
		#region Public Fields
		/// <summary>
		/// Paging and size limits are sent as given, with no range check on this side.
		/// </summary>
		public int Page;
		public int PageSize;
		public int MaxMembership;
		#endregion
	}
	#endregion
}
