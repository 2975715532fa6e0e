using Core.Common;

using Newtonsoft.Json;

#region GuildInfo
/// <summary>
/// Represents a guild
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class GuildInfo
{
	#region Constants
	/// <summary>
	/// Not referenced anywhere in this class.
	/// </summary>
	private const string SUBSYSTEM = "GuildInfo";
	#endregion

	#region Public Properties
	/// <summary>
	/// Gets the ID of the Guild
	/// </summary>
	[JsonProperty("guildId")]
	public string GuildID
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the Name of the Guild
	/// </summary>
	[JsonProperty("name")]
	public string Name
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the description of the Guild
	/// </summary>
	[JsonProperty("description")]
	public string Description
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the URL to the Guilds banner image
	/// </summary>
	[JsonProperty("bannerImageUrl")]
	public string BannerImageUrl
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the message of the day for Guild
	/// </summary>
	[JsonProperty("message")]
	public string MotD
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets whether the guild is recruiting or not
	/// </summary>
	[JsonProperty("recruiting")]
	public GuildRecruitmentStatus Recruiting
	{
		// Setters are private, so these values come only from JSON deserialization. Score can also
		// change through UpdateScore.
		get;
		private set;
	}

	/// <summary>
	/// The identifier for the member chat channel in Chat Lobby.
	/// </summary>
	[JsonProperty("memberChatChannel")]
	public string MemberChatChannel
	{
		get;
		private set;
	}

	/// <summary>
	/// The identifier for the officer chat channel in Chat Lobby.
	/// </summary>
	[JsonProperty("officerChatChannel")]
	public string OfficerChatChannel
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the number of player counted as members of the Guild
	/// </summary>
	[JsonProperty("memberCount")]
	public int MemberCount
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the score of the Guild
	/// </summary>
	[JsonProperty("score")]
	public int Score
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the time the guild was last active
	/// </summary>
	[JsonProperty("lastActivityTime")]
	public long LastActivityTime
	{
		// Populated from JSON. The unit and epoch are whatever the server sends; nothing here
		// converts them.
		get;
		private set;
	}

	/// <summary>
	/// Gets the locale string for the Guild
	/// </summary>
	[JsonProperty("locale")]
	public string Locale
	{
		get;
		private set;
	}
	#endregion

	#region Public Functions
	/// <summary>
	/// Overrides ToString to write out all relevant information about the Guild
	/// </summary>
	/// <returns>The detailed string</returns>
	public override string ToString()
	{
		// Builds a multi-line dump of every field, one per line. Null strings show as empty text.
		return "GuildID: " + GuildID + "\nName: " + Name + "\nDescription: " + Description +
			"\nBannerImageUrl: " + BannerImageUrl + "\nMessageOfTheDay: " + MotD +
			"\nMemberChatChannel: " + MemberChatChannel + "\nOfficerChatChannel: " + OfficerChatChannel +
			"\nScore: " + Score + "\nLastActivityTime: " + LastActivityTime + "\nLocale: " + Locale +
			"\nRecruiting: " + Recruiting + "\nMemberCount: " + MemberCount;
	}

	/// <summary>
	/// Sets the guild's score.  Useful for updating the guild's current score without refreshing the guild.  Never allows a score under 0.
	/// </summary>
	/// <param name="a_val">The guild's new score.</param>
	public void UpdateScore(int a_val)
	{
		// Negative scores are clamped to zero, so -5 is stored as 0. Values of zero or more are
		// stored unchanged.
		if (a_val < 0) a_val = 0;
		Score = a_val;
	}
	#endregion
}
#endregion 
