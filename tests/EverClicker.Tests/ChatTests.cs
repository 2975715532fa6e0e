/*
 * Tests guild chat against a shared social server fixture. Each test signs in and creates a guild
 * to get its member channel. It then posts or polls through EverChat while GameRig.RunUntil pumps
 * frames until a callback fires. The constructor clears the server and restarts the game client.
 * Dispose settles pending work, clears static chat and guild callbacks and signs out, so no state
 * carries into the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Client;
using Xunit;

namespace EverClicker.Tests
{
	public class ChatTests : IClassFixture<SocialServer>, IDisposable
	{
		private readonly SocialServer m_server;

		public ChatTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			SocialServer.DropManagers();
			SocialServer.StartGameClient();
		}

		public void Dispose()
		{
			Leftovers.Settle();
			EverChat.DisconnectFromAllChatChannels();
			EverChat.OnDisconnectedFromChat = null;
			GuildManager.OnGuildCreated = null;
			SocialServer.DropManagers();
			SocialServer.StopGameClient();
			SocialServer.SignOut();
		}

		/// <summary>The signed-in player makes a guild and gives its member chat channel.</summary>
		private static string CreateGuild(string a_name)
		{
			bool created = false;
			GuildManager.OnGuildCreated = (a_code, a_guild) => created = true;
			EverGuildManager.Instance().CreateGuild(a_name, "We ride", "banner-3");
			// Waits for both the creation callback and membership, because the channel name is
			// read from the membership.
			GameRig.RunUntil(() => created && EverGuildManager.Instance().LocalPlayerIsGuildMember);
			return EverGuildManager.Instance().GuildMemberChatChannel;
		}

		/// <summary>Polls the channel as the chat manager does and gives the first batch handed back.</summary>
		private static List<Platform.Chat.Message> Poll(string a_channel)
		{
			List<Platform.Chat.Message> received = null;
			// Polls every 60 seconds, looking back seven days counted in minutes. The callback can
			// fire again on later polls, and ?? keeps only the first batch.
			EverChat.PollChannel(a_channel, 60f, 7 * EverChat.MINUTES_PER_DAY, a_batch => received = received ?? a_batch);
			GameRig.RunUntil(() => received != null);
			return received;
		}

		[Fact]
		public void PostedPlayerMessagesAndGuildEventsComeBackFromThePolledChannel()
		{
			m_server.SignIn("Bob");
			string channel = CreateGuild("Knights");
			Assert.Empty(Poll(channel));

			Action[] posts = { () => EverChat.SendChatMessage(channel, "I owe you 5$"), () => EverChat.SendMemberJoinedMessage(channel, "Bob"), () => EverChat.SendMemberPromotedMessage(channel, "Bob", "Officer") };
			for (int i = 0; i < posts.Length; ++i)
			{
				posts[i]();
				// Waits for each post to reach the server before sending the next, so the three
				// arrive in this order.
				GameRig.RunUntil(() => m_server.Requests("chat/postMessage").Count == i + 1);
			}
			// Stops the running poll, so the next Poll starts a new request that returns
			// everything posted.
			EverChat.DisconnectFromAllChatChannels();
			List<Platform.Chat.Message> received = Poll(channel);

			Assert.Equal(new[] { "I owe you 5$", "Bob joined the guild.", "Bob is now Officer." }, received.Select(a_message => a_message.Text));
			Assert.Equal("Bob", received[0].Author.userName);
			Assert.Equal(EverChat.GameEventType.MemberJoined, ((EverChat.GameEventMessage)received[1]).Type);
			// The third post is a game event, and it is sent with systemMessage set to true.
			Assert.Equal("true", m_server.Requests("chat/postMessage")[2]["systemMessage"]);
			// Index 1 is the poll made after posting; its request asks for 30 messages.
			Assert.Equal("30", m_server.Requests("chat/getMessages")[1]["maxMessageCount"]);
		}

		[Fact]
		public void NotBeingAChannelMemberDisconnectsTheChatAndDropsTheLocalGuild()
		{
			m_server.SignIn("Mira");
			string channel = CreateGuild("Owls");
			// Support deletes the guild: its channel is no one's any more.
			bool deleted = false;
			EverGuildManager.Instance().CSRDeleteGuild(EverGuildManager.Instance().LocalGuildInfo.GuildID, a_response => deleted = true);
			GameRig.RunUntil(() => deleted);
			bool disconnected = false;
			EverChat.OnDisconnectedFromChat = () => disconnected = true;

			// Polling a channel that has no members any more should end in OnDisconnectedFromChat.
			EverChat.PollChannel(channel, 60f, 60, a_batch => { });
			GameRig.RunUntil(() => disconnected);

			// The disconnect stops all polling and drops the local guild, so both membership and
			// channel are gone.
			Assert.False(EverChat.CurrentlyPollingChannels);
			Assert.False(EverGuildManager.Instance().LocalPlayerIsGuildMember);
			Assert.Null(EverGuildManager.Instance().GuildMemberChatChannel);
		}
	}
}
