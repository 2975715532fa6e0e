using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EverClicker.Tests
{
	public class ChatTests : IClassFixture<SocialServer>, IDisposable
	{
		private const string CHANNEL = "g1-chat";
		private readonly SocialServer m_server;

		public ChatTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			LoginIDs.SetAll("cid-chat", "pid-chat", "support-chat");
			SocialServer.DropManagers();
			SocialServer.SignIn("me", "Mira");
			SocialServer.StartGameClient();
		}

		public void Dispose()
		{
			Leftovers.Settle();
			EverChat.DisconnectFromAllChatChannels();
			EverChat.OnDisconnectedFromChat = null;
			SocialServer.DropManagers();
			SocialServer.StopGameClient();
			SocialServer.SignOut();
		}

		/// <summary>A channel message as the chat service lists it; a_player null makes it a system message.</summary>
		private static JObject Said(string a_text, string a_player)
		{
			JObject message = new JObject { ["message"] = a_text, ["systemMessage"] = (a_player == null).ToJavaBool(), ["status"] = "Approved", ["channelName"] = CHANNEL, ["createTime"] = "2026-01-02T03:04:05Z" };
			if (a_player != null)
			{
				message["externalMessageId"] = "x-" + a_text.Length;
				message["kiRepresentitive"] = "false";
				message["playerId"] = a_player.ToLower();
				message["playerHandle"] = a_player;
			}
			return message;
		}

		/// <summary>Polls the channel as the chat manager does and gives the first batch handed back.</summary>
		private List<Platform.Chat.Message> Poll(params JObject[] a_messages)
		{
			m_server.Routes["chat/getMessages"] = a_form => new JObject { ["status"] = 0, ["messages"] = new JArray(a_messages) }.ToString();
			List<Platform.Chat.Message> received = null;
			EverChat.PollChannel(CHANNEL, 60f, 7 * EverChat.MINUTES_PER_DAY, a_batch => received = received ?? a_batch);
			GameRig.RunUntil(() => received != null);
			return received;
		}

		[Fact]
		public void PolledGuildChannelGivesPlayerMessagesAndLocalizedGuildEvents()
		{
			List<Platform.Chat.Message> received = Poll(Said("I owe you 5$$", "Bob"), Said("[MemberJoined|bob|MEMBER,Bob]", null), Said("$GuildWeekComplete=1200$", null));

			Assert.Equal(new[] { "I owe you 5$", "Bob joined the guild.", "The guild finished the week with 1,200 points!" }, received.Select(a_message => a_message.Text));
			Assert.Equal("Bob", received[0].Author.userName);
			Assert.Equal(EverChat.GameEventType.MemberJoined, ((EverChat.GameEventMessage)received[1]).Type);
			Dictionary<string, string> request = Assert.Single(m_server.Requests("chat/getMessages"));
			Assert.Equal(CHANNEL, request["chatChannel"]);
			Assert.Equal("30", request["maxMessageCount"]);
		}

		[Fact]
		public void APromotionSentToTheChannelReadsBackAsItsEvent()
		{
			m_server.Routes["chat/postMessage"] = a_form => "{\"status\":0,\"externalMessageId\":\"x9\"}";
			Poll();

			EverChat.SendMemberPromotedMessage(CHANNEL, "Bob", "Officer");
			GameRig.RunUntil(() => m_server.Requests("chat/postMessage").Count == 1);
			Dictionary<string, string> posted = m_server.Requests("chat/postMessage")[0];
			Assert.Equal("true", posted["systemMessage"]);
			EverChat.DisconnectFromAllChatChannels();

			Assert.Equal("Bob is now Officer.", Assert.Single(Poll(Said(posted["messageToPost"], null))).Text);
		}

		[Fact]
		public void NotBeingAChannelMemberDisconnectsTheChatAndDropsTheLocalGuild()
		{
			m_server.Service("EverGuildAPI/CreateGuild", a_form => new JObject { ["ErrorCode"] = 0, ["Guild"] = new JObject { ["guildId"] = "g1", ["name"] = "Knights", ["memberChatChannel"] = CHANNEL } });
			EverGuildManager.Instance().CreateGuild("Knights", "We ride", "banner-3");
			GameRig.RunUntil(() => EverGuildManager.Instance().LocalPlayerIsGuildMember);
			m_server.Routes["chat/getMessages"] = a_form => "{\"status\":2602,\"statusMessage\":\"Not a member\"}";
			bool disconnected = false;
			EverChat.OnDisconnectedFromChat = () => disconnected = true;

			EverChat.PollChannel(CHANNEL, 60f, 60, a_batch => { });
			GameRig.RunUntil(() => disconnected);

			Assert.False(EverChat.CurrentlyPollingChannels);
			Assert.False(EverGuildManager.Instance().LocalPlayerIsGuildMember);
			Assert.Null(EverGuildManager.Instance().GuildMemberChatChannel);
		}
	}
}
