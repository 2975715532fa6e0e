using Platform;
using Platform.Chat;

/// <summary>
/// Chat entry that displays chat from a player.
/// </summary>
public class GuildMenuPlayerChatEntry : GuildMenuChatEntry
{
	/// <summary>
	/// The portrait is refreshed after the base view so it matches the new message.
	/// </summary>
	public override void RefreshView(Message a_data)
	{
		base.RefreshView(a_data);
		RefreshPortrait();
	}
}
