/*
 * Star count and highest level for a pending join request, held by a GuildPendingJoinInfo subclass
 * under "everPlayerData"; the constructor and SetPlayerData keep PlayerData non-null.
 */
using Newtonsoft.Json;

/// <summary>
/// With no OptIn attribute, Newtonsoft's default member selection applies, and the JsonProperty
/// attributes set the key names.
/// </summary>
public class EverGuildPendingJoinData
{
	[JsonProperty("starCount")]
	public long StarCount { get; private set; }

	[JsonProperty("highestLevel")]
	public long HighestLevel { get; private set; }

	/// <summary>
	/// The second argument is stored as HighestLevel.
	/// </summary>
	public void UpdateData(long a_starCount, long a_highestScore)
	{
		StarCount = a_starCount;
		HighestLevel = a_highestScore;
	}
}

[JsonObject(MemberSerialization.OptIn)]
public class EverGuildPendingJoinInfo : GuildPendingJoinInfo
{
	public EverGuildPendingJoinInfo() : base()
	{
		PlayerData = new EverGuildPendingJoinData();
	}

	[JsonProperty("everPlayerData")]
	public EverGuildPendingJoinData PlayerData { get; private set; }

	public void SetPlayerData(EverGuildPendingJoinData a_playerData)
	{
		if(a_playerData == null)
		{
			PlayerData = new EverGuildPendingJoinData();
			return;
		}
		PlayerData = a_playerData;
	}
}
