// Stand-in for the game's server: the chat service (ClientConfig ChatURL): the messages posted to guild channels and the tells sent to players.
using System;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Keeps the messages posted, by channel, in chat.json (tells under "tell:" and the player's
	/// id). A guild's member and officer channels are its members' only; there are no public channels.
	/// </summary>
	public sealed class ChatService
	{
		private const int NOT_CHANNEL_MEMBER = 2602;

		private readonly Accounts m_accounts;
		private readonly GuildService m_guilds;
		private readonly Kept m_kept;

		public ChatService(Accounts a_accounts, GuildService a_guilds, string a_folder)
		{
			m_accounts = a_accounts;
			m_guilds = a_guilds;
			m_kept = new Kept(a_folder, "chat.json");
		}

		/// <summary>Whether a_player may read and post to a_channel.</summary>
		private bool Member(Account a_player, string a_channel)
		{
			JsonObject guild = m_guilds.GuildOf(a_player.HandleId);
			return guild != null && ((string)guild["memberChatChannel"] == a_channel || (string)guild["officerChatChannel"] == a_channel);
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			Account me = m_accounts.Find(a_call.Cid);
			if (me == null)
			{
				return LoginService.InvalidAccount();
			}
			string channel = a_call.Field("chatChannel");
			if (channel != null && !Member(me, channel) && a_method != "listChannels")
			{
				return new JsonObject { ["status"] = NOT_CHANNEL_MEMBER, ["statusMessage"] = "Not a member of the channel" };
			}
			switch (a_method)
			{
				case "listChannels":
					JsonArray own = new JsonArray();
					JsonObject guild = m_guilds.GuildOf(me.HandleId);
					if (guild != null)
					{
						own.Add(new JsonObject { ["channel"] = (string)guild["memberChatChannel"], ["guildId"] = (string)guild["guildId"] });
						own.Add(new JsonObject { ["channel"] = (string)guild["officerChatChannel"], ["guildId"] = (string)guild["guildId"] });
					}
					return GameServer.Ok(new JsonObject { ["channels"] = new JsonArray(), ["ungroupedChannels"] = new JsonArray(), ["privateChannels"] = own });
				case "getMessages":
					JsonArray found = new JsonArray();
					Since(found, channel, a_call.Field("channelLastSeenTime"));
					if (a_call.Field("tellLastSeenTime") != null)
					{
						Since(found, "tell:" + me.HandleId, a_call.Field("tellLastSeenTime"));
					}
					int max = int.TryParse(a_call.Field("maxMessageCount"), out int most) ? most : found.Count;
					while (found.Count > max)
					{
						found.RemoveAt(0);
					}
					return GameServer.Ok(new JsonObject { ["messages"] = found });
				case "postMessage":
					string id = Guid.NewGuid().ToString("N");
					Kept.List(m_kept.Root, channel ?? "tell:" + a_call.Field("playerId")).Add(new JsonObject
					{
						["message"] = a_call.Field("messageToPost"), ["systemMessage"] = a_call.Field("systemMessage") ?? "false",
						["status"] = "Approved", ["channelName"] = channel, ["createTime"] = LoginService.Now.ToString(),
						["externalMessageId"] = id, ["kiRepresentitive"] = "false", ["playerId"] = me.HandleId, ["playerHandle"] = me.Handle,
					});
					m_kept.Save();
					return GameServer.Ok(new JsonObject { ["externalMessageId"] = id });
				case "reportUser":
					return GameServer.Ok();
			}
			return null;
		}

		/// <summary>Adds to a_found the messages of a_channel posted after a_since (unix ms; all, with none).</summary>
		private void Since(JsonArray a_found, string a_channel, string a_since)
		{
			long since = long.TryParse(a_since, out long after) ? after : 0;
			foreach (JsonNode message in a_channel == null ? new JsonArray() : Kept.List(m_kept.Root, a_channel))
			{
				if (long.Parse((string)message["createTime"]) > since)
				{
					a_found.Add(message.DeepClone());
				}
			}
		}
	}
}
