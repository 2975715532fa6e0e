using System;

namespace Core.Common
{
	#region SearchGuildRequest
	/// <summary>
	/// Sent as given; any matching is done by the receiver.
	/// </summary>
	[Serializable]
	public class SearchGuildRequest
	{
		#region Public Fields
		/// <summary>
		/// The beginning of a guild name to search for
		/// </summary>
		public string NamePrefix;
		#endregion
	}
	#endregion
}
