using System;
using System.Collections.Generic;
using System.Linq;
using Core.Client;
using Core.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EverClicker.Tests
{
	public class GuildsTests : IClassFixture<SocialServer>, IDisposable
	{
		private readonly SocialServer m_server;

		public GuildsTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			LoginIDs.SetAll("cid-guild", "pid-guild", "support-guild");
			SocialServer.DropManagers();
			SocialServer.SignIn("me", "Mira");
		}

		public void Dispose()
		{
			Leftovers.Settle();
			GuildManager.OnGuildCreated = null;
			SocialServer.DropManagers();
			SocialServer.SignOut();
		}

		private static JObject Guild(string a_id, string a_name)
		{
			return new JObject { ["guildId"] = a_id, ["name"] = a_name, ["memberChatChannel"] = a_id + "-chat", ["recruiting"] = (int)GuildRecruitmentStatus.INVITE, ["memberCount"] = 1 };
		}

		[Fact]
		public void CreatedGuildBecomesTheLocalGuild()
		{
			m_server.Service("EverGuildAPI/CreateGuild", a_form => new JObject { ["ErrorCode"] = 0, ["Guild"] = Guild("g1", JObject.Parse(a_form["a_data"]).Value<string>("Name")) });
			GuildErrorCode? code = null;
			GuildInfo created = null;
			GuildManager.OnGuildCreated = (a_code, a_guild) => { code = a_code; created = a_guild; };

			EverGuildManager.Instance().CreateGuild("Knights", "We ride", "banner-3", "Hello", GuildRecruitmentStatus.INVITE);
			GameRig.RunUntil(() => code != null);

			Assert.Equal(GuildErrorCode.None, code);
			Assert.Equal("Knights", created.Name);
			Assert.Same(created, EverGuildManager.Instance().LocalGuildInfo);
			Assert.Equal("g1-chat", EverGuildManager.Instance().GuildMemberChatChannel);
			JObject sent = JObject.Parse(Assert.Single(m_server.Requests("svc/Ever/v1/EverGuildAPI/CreateGuild"))["a_data"]);
			Assert.Equal("We ride", sent.Value<string>("Description"));
			Assert.Equal("banner-3", sent.Value<string>("BannerImage"));
			Assert.Equal((int)GuildRecruitmentStatus.INVITE, sent.Value<int>("Recruiting"));
		}

		[Fact]
		public void MemberListCountsLeadersAndOfficersAndFindsTheLocalPlayer()
		{
			Func<string, GuildMemberRole, JObject> member = (a_id, a_role) => new JObject { ["$type"] = "EverGuildMemberInfo, Assembly-CSharp", ["playerId"] = a_id, ["playerHandle"] = a_id.ToUpper(), ["role"] = (int)a_role };
			m_server.Service("EverGuildAPI/GetGuildMembers", a_form => new JObject { ["ErrorCode"] = 0, ["Members"] = new JArray(member("boss", GuildMemberRole.MASTER), member("me", GuildMemberRole.OFFICER), member("kim", GuildMemberRole.OFFICER), member("lee", GuildMemberRole.MEMBER)) });
			List<GuildMemberInfo> members = null;

			EverGuildManager.Instance().GetMembers("g1", (a_code, a_members) => members = a_members);
			GameRig.RunUntil(() => members != null);

			Assert.Equal(new[] { "boss", "me", "kim", "lee" }, members.Select(a_member => a_member.PlayerID));
			Assert.Equal(1, EverGuildManager.Instance().LocalGuildLeaderCount);
			Assert.Equal(2, EverGuildManager.Instance().LocalGuildOfficerCount);
			Assert.Equal(GuildMemberRole.OFFICER, EverGuildManager.Instance().LocalPlayerInfo.Role);
			Assert.Equal("g1", JObject.Parse(Assert.Single(m_server.Requests("svc/Ever/v1/EverGuildAPI/GetGuildMembers"))["a_data"]).Value<string>("GuildID"));
		}

		[Fact]
		public void SearchGivesTheGuildsFoundOrSearchFailWhenNoListCameBack()
		{
			m_server.Routes["guild/searchGuilds"] = a_form => new JObject { ["status"] = 0, ["guilds"] = new JArray(Guild("g7", a_form["name"] + "ights")) }.ToString();
			List<EverGuildInfo> found = null;
			GuildErrorCode? code = null;

			EverGuildManager.Instance().SearchGuilds<EverGuildInfo>("Kn", 20, (a_code, a_guilds) => { code = a_code; found = a_guilds; });
			GameRig.RunUntil(() => code != null);

			Assert.Equal(GuildErrorCode.None, code);
			Assert.Equal("Knights", Assert.Single(found).Name);
			Assert.Equal("20", Assert.Single(m_server.Requests("guild/searchGuilds"))["maxResults"]);

			m_server.Routes["guild/searchGuilds"] = a_form => "{\"status\":0}";
			code = null;
			EverGuildManager.Instance().SearchGuilds<EverGuildInfo>("Zz", 20, (a_code, a_guilds) => { code = a_code; found = a_guilds; });
			GameRig.RunUntil(() => code != null);

			Assert.Equal(GuildErrorCode.SearchFail, code);
			Assert.Null(found);
		}

		[Fact]
		public void SupportAvatarCommandsReportASentRequestAsSent()
		{
			m_server.Service("EverGuildAPI/CSRAddAvatar", a_form => new JObject { ["ErrorCode"] = 0 });

			Assert.True(EverGuildManager.Instance().CSRAddAvatar("avatar-9"));
			GameRig.RunUntil(() => m_server.Requests("svc/Ever/v1/EverGuildAPI/CSRAddAvatar").Count == 1);
			Assert.True(EverGuildManager.Instance().CSRRemoveAvatar("avatar-9"));
		}
	}
}
