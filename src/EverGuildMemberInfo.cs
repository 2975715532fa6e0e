/*
 * Per-member JSON data (stars, highest level, premium avatars, guild points) plus a
 * GuildMemberInfo subclass that holds one such object under "everPlayerData". Both types build
 * their nested objects in the constructor, and SetPlayerData substitutes a fresh default for null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class EverGuildPlayerData
{
	public EverGuildPlayerData()
	{
		PremiumAvatars = new List<string>();
	}

	[JsonProperty("starCount")]
	public long StarCount { get; private set; }

	[JsonProperty("highestLevel")]
	public long HighestLevel { get; private set;}

	[JsonProperty("premiumAvatars")]
	public List<string> PremiumAvatars { get; private set; }

	/// <summary>
	/// Stored under the key "guildPoints" even though the property is named EarnedGuildPoints.
	/// </summary>
	[JsonProperty("guildPoints")]
	public long EarnedGuildPoints { get; private set; }

	public void UpdateData(long a_stars, long a_level, long a_guildPoints, List<string> a_avatars)
	{
		StarCount = a_stars;
		HighestLevel = a_level;
		EarnedGuildPoints = a_guildPoints;

		// A null or empty argument gets a new list, and a list left null by deserialization is
		// recreated, so the Clear below always has a list to act on.
		if(a_avatars == null || a_avatars.Count == 0)
		{
			PremiumAvatars = new List<string>();
		}
		else if (PremiumAvatars == null)
		{
			PremiumAvatars = new List<string>();
		}

		// The input's items are copied in, not the caller's list itself, so later changes to the
		// argument don't reach this object; a null argument leaves the list empty.
		PremiumAvatars.Clear();
		if(a_avatars != null)
		{
			PremiumAvatars.AddRange(a_avatars);
		}
	}
}

[JsonObject(MemberSerialization.OptIn)]
public class EverGuildMemberInfo : GuildMemberInfo
{
	public EverGuildMemberInfo() : base()
	{
		PlayerData = new EverGuildPlayerData();
	}

	[JsonProperty("everPlayerData")]
	public EverGuildPlayerData PlayerData { get; private set; }

	public void SetPlayerData(EverGuildPlayerData a_playerData)
	{
		if(a_playerData == null)
		{
			PlayerData = new EverGuildPlayerData();
			return;
		}
		PlayerData = a_playerData;
	}
}
