using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Platform.Login;
using Platform.Login.AuthV1;
using Xunit;

namespace EverClicker.Tests
{
	public class FriendsTests : IClassFixture<SocialServer>, IDisposable
	{
		private readonly SocialServer m_server;

		public FriendsTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			LoginIDs.SetAll("cid-friends", "pid-friends", "support-friends");
			SocialServer.DropManagers();
			SocialServer.SignIn("me", "Mira");
		}

		public void Dispose()
		{
			Leftovers.Settle();
			FriendManager.OnFriendDataUpdated = null;
			SocialServer.DropManagers();
			SocialServer.SignOut();
		}

		/// <summary>A user with a player handle, as the social layer loads one by its handle.</summary>
		private static KIWrapUser User(string a_id)
		{
			KIWrapUser user = new KIWrapUser(Anon.CreateAnonymousUser("account-" + a_id));
			user.UpdatePlayerHandle(PlayerHandle.CreateFromJSON(new JObject { ["playerId"] = a_id, ["playerHandle"] = a_id.ToUpper() }));
			return user;
		}

		/// <summary>The friend data service: each asked handle has its id's length in stars; "kim" is in guild g5.</summary>
		private void AnswerFriendData()
		{
			m_server.Service("FriendsAPI/GetFriendData", a_form => new ZenvaTor.GetFriendDataResponse
			{
				m_friendDataList = JObject.Parse(a_form["a_data"])["m_playerHandleIDs"].Select(a_id => new ZenvaTor.FriendDataClient
				{
					m_handleID = (string)a_id, m_totalStars = ((string)a_id).Length, m_highestLevel = 100, m_guildID = (string)a_id == "kim" ? "g5" : null,
				}).ToList(),
			});
		}

		private static void Update()
		{
			bool updated = false;
			FriendManager.OnFriendDataUpdated = () => updated = true;
			Assert.True(FriendManager.Instance.UpdateFriends());
			GameRig.RunUntil(() => updated);
		}

		[Fact]
		public void UpdatedFriendsGetTheirStarsLevelAndGuild()
		{
			AnswerFriendData();
			m_server.Routes["guild/getGuild"] = a_form => new JObject { ["status"] = 0, ["guildId"] = a_form["guildId"], ["name"] = "Owls", ["bannerImageUrl"] = "http://banners/owl.png" }.ToString();
			FriendManager.EverFriendData kim = FriendManager.Instance.GetEverFriendData(User("kim"));
			FriendManager.EverFriendData leo = FriendManager.Instance.GetEverFriendData(User("leonard"));

			Update();

			Assert.Equal(3, kim.TotalStars);
			Assert.Equal(100, kim.HighestLevel);
			Assert.Equal("Owls", kim.GuildName);
			Assert.Equal(7, leo.TotalStars);
			Assert.False(leo.HasGuild);
			Assert.False(kim.UpdateNeeded);
			Assert.Equal(new[] { "kim", "leonard" }, JObject.Parse(Assert.Single(m_server.Requests("svc/Ever/v1/FriendsAPI/GetFriendData"))["a_data"])["m_playerHandleIDs"].Select(a_id => (string)a_id));
			Assert.Equal("g5", Assert.Single(m_server.Requests("guild/getGuild"))["guildId"]);
		}

		/// <summary>
		/// Collecting one type of gift takes only those from the friend's list, whether the friends
		/// service takes the collection or the gifts are put back. (The friends address is read once
		/// a process, so it may be another test's server.)
		/// </summary>
		[Fact]
		public void CollectingOneTypeOfGiftLeavesAFriendsOtherGiftsAsTheyWere()
		{
			m_server.Routes["friends/collectSocialGifts"] = a_form => "{\"status\":0}";
			LocalPlayerHandle me = ((KIWrapLocalUser)UnityEngine.Social.localUser).playerHandle;
			// The sign-in's first relationship poll ends, then the friends part of one arrives.
			Leftovers.Settle();
			typeof(LocalPlayerHandle).GetMethod("ParseFriends", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(me, new object[]
			{
				new JObject { ["kifriends"] = new JArray(new JObject { ["playerId"] = "kim", ["playerHandle"] = "KIM", ["receivedSocialGifts"] = new JArray("energy", "heart", "energy") }) },
			});
			Assert.Equal(3, Assert.Single(me.SocialGifts).Value.Count);

			bool done = false;
			me.CollectGifts(User("kim"), "heart", a_status => done = true);
			GameRig.RunUntil(() => done);

			Assert.Equal(2, Assert.Single(me.SocialGifts).Value.Count(a_gift => a_gift == "energy"));
		}

		[Fact]
		public void FriendsAreAskedForInBatchesOfTheBatchingLimit()
		{
			AnswerFriendData();
			List<FriendManager.EverFriendData> friends = Enumerable.Range(0, FriendManager.UPDATE_BATCHING_LIMIT + 1).Select(a_index => FriendManager.Instance.GetEverFriendData(User("f" + a_index))).ToList();

			Update();

			Assert.Equal(new[] { FriendManager.UPDATE_BATCHING_LIMIT, 1 }, m_server.Requests("svc/Ever/v1/FriendsAPI/GetFriendData").Select(a_request => JObject.Parse(a_request["a_data"])["m_playerHandleIDs"].Count()));
			Assert.All(friends, a_friend => Assert.True(a_friend.HasFriendData));
		}
	}
}
