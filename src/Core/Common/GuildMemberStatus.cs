namespace Core.Common
{
	/// <summary>
	/// A member's status as the server sends it in GuildMemberInfo; the client only shows it.
	/// </summary>
	public enum GuildMemberStatus
	{
	}
}
