namespace Core.Common
{
	/// <summary>
	/// The answer to an invitation or a membership request.
	/// </summary>
	public enum GuildMembershipAction
	{
		ACCEPT,
		REJECT
	}
}
