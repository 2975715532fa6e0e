/*
 * Exercises EverGuildManager's guild features against the SocialServer fixture: players sign in,
 * then create, join, list, search and leave guilds, and every server call is awaited by pumping
 * engine frames through GameRig.RunUntil. Acting as another player means dropping the managers and
 * signing in again with that player's ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Client;
using Core.Common;
using StandInServer;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// xUnit builds one SocialServer for the whole class and a new GuildsTests for each test, so
	/// the Clear in the constructor runs before every test.
	/// </summary>
	public class GuildsTests : IClassFixture<SocialServer>, IDisposable
	{
		private readonly SocialServer m_server;

		public GuildsTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			SocialServer.DropManagers();
		}

		public void Dispose()
		{
			Leftovers.Settle();
			// OnGuildCreated is static; nulling it keeps a later creation from calling a lambda
			// that captured an earlier test's locals.
			GuildManager.OnGuildCreated = null;
			SocialServer.DropManagers();
			SocialServer.SignOut();
		}

		/// <summary>The signed-in player makes the guild a_name as the guild screen does.</summary>
		private static GuildInfo Create(string a_name)
		{
			GuildErrorCode? code = null;
			GuildInfo created = null;
			// The callback fills both locals; RunUntil waits on code, which stays null until the
			// server answers, and any code but None fails the test.
			GuildManager.OnGuildCreated = (a_code, a_guild) => { code = a_code; created = a_guild; };
			EverGuildManager.Instance().CreateGuild(a_name, "We ride", "banner-3", "Hello", GuildRecruitmentStatus.INVITE);
			GameRig.RunUntil(() => code != null);
			Assert.Equal(GuildErrorCode.None, code);
			return created;
		}

		[Fact]
		public void CreatedGuildBecomesTheLocalGuild()
		{
			m_server.SignIn("Mira");

			GuildInfo created = Create("Templars");

			Assert.Equal("Templars", created.Name);
			Assert.Equal("We ride", created.Description);
			Assert.Equal(GuildRecruitmentStatus.INVITE, created.Recruiting);
			Assert.Same(created, EverGuildManager.Instance().LocalGuildInfo);
			Assert.Equal(created.MemberChatChannel, EverGuildManager.Instance().GuildMemberChatChannel);
			// The banner is checked on the one CreateGuild request the server recorded.
			Assert.Equal("banner-3", Assert.Single(m_server.Sent("EverGuildAPI/CreateGuild")).Value<string>("BannerImage"));
		}

		[Fact]
		public void MemberListCountsLeadersAndOfficersAndFindsTheLocalPlayer()
		{
			Account me = m_server.SignIn("Mira");
			Account kim = m_server.SignIn("Kim");
			Account lee = m_server.SignIn("Lee");
			// Boss signs in last, so Create runs as Boss, the guild's single leader; the other
			// three are added below, giving four members.
			m_server.SignIn("Boss");
			string guild = Create("Owls").GuildID;
			int added = 0;
			foreach (KeyValuePair<Account, GuildMemberRole> member in new Dictionary<Account, GuildMemberRole> { { me, GuildMemberRole.OFFICER }, { kim, GuildMemberRole.OFFICER }, { lee, GuildMemberRole.MEMBER } })
			{
				// AddGuildMember returns true once the request goes out; each response bumps
				// added, and RunUntil waits for all three.
				Assert.True(EverGuildManager.Instance().AddGuildMember(guild, member.Key.HandleId, a_response => ++added, false, member.Value));
			}
			GameRig.RunUntil(() => added == 3);
			SocialServer.DropManagers();
			// The guild was made as Boss, so the managers are dropped and Mira's ids and handle
			// restored, and the member list is read from her side.
			LoginIDs.SetAll(me.Cid, me.Pid, me.SupportId);
			SocialServer.SignIn(me.HandleId, me.Handle);
			List<GuildMemberInfo> members = null;

			EverGuildManager.Instance().GetMembers(guild, (a_code, a_members) => members = a_members);
			GameRig.RunUntil(() => members != null);

			Assert.Equal(new[] { "Boss", "Kim", "Lee", "Mira" }, members.Select(a_member => a_member.PlayerHandle).OrderBy(a_name => a_name));
			Assert.Equal(1, EverGuildManager.Instance().LocalGuildLeaderCount);
			Assert.Equal(2, EverGuildManager.Instance().LocalGuildOfficerCount);
			Assert.Equal(GuildMemberRole.OFFICER, EverGuildManager.Instance().LocalPlayerInfo.Role);
		}

		[Fact]
		public void APlayerRemovedByTheLeaderIsNoLongerAMemberOnceTheGuildIsFetchedAgain()
		{
			Account me = m_server.SignIn("Ida");
			Account boss = m_server.SignIn("Rex");
			string guild = Create("Larks").GuildID;
			bool added = false;
			Assert.True(EverGuildManager.Instance().AddGuildMember(guild, me.HandleId, a_response => added = true, false, GuildMemberRole.MEMBER));
			GameRig.RunUntil(() => added);
			SocialServer.DropManagers();
			LoginIDs.SetAll(me.Cid, me.Pid, me.SupportId);
			SocialServer.SignIn(me.HandleId, me.Handle);
			GuildErrorCode? code = null;
			EverGuildManager.Instance().GetPlayerGuild((a_code, a_guild) => code = a_code);
			GameRig.RunUntil(() => code != null);
			Assert.True(EverGuildManager.Instance().LocalPlayerIsGuildMember);

			// The leader removes her from his own device.
			LoginIDs.SetAll(boss.Cid, boss.Pid, boss.SupportId);
			bool removed = false;
			RemoveGuildMemberRequest removal = new RemoveGuildMemberRequest { GuildID = guild, ToRemovePlayerID = me.HandleId, PlayerIDRemoving = boss.HandleId };
			// The removal goes straight through KIServiceClient under Rex's ids, so Ida's manager
			// only learns of it on her next fetch.
			Assert.True(KIServiceClient.Request("EverGuildAPI/RemoveMember", new Dictionary<string, object> { { "a_data", removal } }, a_response => removed = true));
			GameRig.RunUntil(() => removed);
			LoginIDs.SetAll(me.Cid, me.Pid, me.SupportId);
			code = null;

			EverGuildManager.Instance().GetPlayerGuild((a_code, a_guild) => code = a_code);
			GameRig.RunUntil(() => code != null);

			// The second GetPlayerGuild both reports the removal and clears the manager's
			// membership flag.
			Assert.Equal(GuildErrorCode.CallerNotInAnyGuild, code);
			Assert.False(EverGuildManager.Instance().LocalPlayerIsGuildMember);
		}

		[Fact]
		public void SearchGivesTheGuildsWhoseNameStartsWithTheText()
		{
			m_server.SignIn("Ann");
			Create("Knights");
			SocialServer.DropManagers();
			m_server.SignIn("Bo");
			Create("Kobolds");
			List<EverGuildInfo> found = null;
			GuildErrorCode? code = null;

			// Both names start with K, so only the prefix Kn tells them apart.
			EverGuildManager.Instance().SearchGuilds<EverGuildInfo>("Kn", 20, (a_code, a_guilds) => { code = a_code; found = a_guilds; });
			GameRig.RunUntil(() => code != null);

			Assert.Equal(GuildErrorCode.None, code);
			EverGuildInfo knights = Assert.Single(found);
			Assert.Equal("Knights", knights.Name);
			Assert.Equal(1, knights.MemberCount);
		}

		[Fact]
		public void SupportAvatarCommandsReportASentRequestAsSent()
		{
			m_server.SignIn("Mira");

			Assert.True(EverGuildManager.Instance().CSRAddAvatar("avatar-9"));
			// The add is confirmed on the server's record before the remove is sent; the remove's
			// reply is not awaited.
			GameRig.RunUntil(() => m_server.Sent("EverGuildAPI/CSRAddAvatar").Count == 1);
			Assert.True(EverGuildManager.Instance().CSRRemoveAvatar("avatar-9"));
		}
	}
}
