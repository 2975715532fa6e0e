namespace Core.Common
{
	/// <summary>
	/// A member's rank in a guild, lowest first.
	/// </summary>
	public enum GuildMemberRole
	{
		MEMBER,
		OFFICER,
		MASTER
	}
}
