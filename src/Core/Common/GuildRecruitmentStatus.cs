namespace Core.Common
{
	/// <summary>
	/// Whether a guild takes anyone who asks (OPEN) or only players it invites (INVITE).
	/// </summary>
	public enum GuildRecruitmentStatus
	{
		OPEN,
		INVITE
	}
}
