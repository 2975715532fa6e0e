namespace Core.Common
{
	/// <summary>
	/// Guild results as the client sees them; GuildErrorHelper maps the server's status codes here.
	/// None (also named Success and SUCCESS) means no error.
	/// </summary>
	public enum GuildErrorCode
	{
		None = 0,
		Success = None,
		SUCCESS = None,
		Unknown,
		NameTaken,
		InvalidGuildName,
		InvalidGuildDescription,
		InvalidGuildMotD,
		UnknownBannerImage,
		NoNewMembers,
		CreateAlreadyInGuild,
		GuildDisabled,
		PlayerBanned,
		GuildFull,
		Griefing,
		OfficerRequired,
		AlreadyInGuild,
		NameTooLong,
		DescriptionTooLong,
		BannerImageKeyTooLong,
		InvalidDataSentToPELLETIX,
		UnknownGuild,
		SystemDisabled,
		ModerationSystemDown,
		CallerNotInAnyGuild,
		EmptyGuildList,
		EmptyMemberList,
		NoInvites,
		NoRequests,
		SearchFail,
		ServerResponseNull,
		ServerResponseCorrupt,
		WWWRequestFailed,
		WWWResponseEmpty
	}
}
