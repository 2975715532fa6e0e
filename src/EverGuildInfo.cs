/*
 * Extends GuildInfo with an EverGuildData object serialized under "everPlayerData". The
 * constructor and SetGuildData keep that object non-null.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class EverGuildInfo : GuildInfo
{
	public EverGuildInfo() : base()
	{
		GuildData = new EverGuildData();
	}

	[JsonProperty("everPlayerData")]
	public EverGuildData GuildData { get; private set; }

	public void SetGuildData(EverGuildData a_guildData)
	{
		// A null argument becomes a fresh default object, so callers get empty data rather than
		// null.
		if(a_guildData == null)
		{
			GuildData = new EverGuildData();
			return;
		}
		GuildData = a_guildData;
	}
}
