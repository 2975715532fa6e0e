/*
 * Tests FriendManager and gift collection against the shared social server. The tests post friend
 * data while signed in as several accounts, then sign in as another player and ask for an update.
 * Frames are pumped until OnFriendDataUpdated fires. The constructor and Dispose drop the managers
 * and clear static callbacks, so each test starts with new singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Client;
using Newtonsoft.Json.Linq;
using Platform.Login;
using Platform.Login.AuthV1;
using StandInServer;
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
			SocialServer.DropManagers();
		}

		public void Dispose()
		{
			Leftovers.Settle();
			FriendManager.OnFriendDataUpdated = null;
			GuildManager.OnGuildCreated = null;
			SocialServer.DropManagers();
			SocialServer.SignOut();
		}

		/// <summary>A user with a player handle, as the social layer loads one by its handle.</summary>
		private static KIWrapUser User(Account a_account)
		{
			// The user is keyed by its handle id and given the handle, so FriendManager can look
			// its data up by handle.
			KIWrapUser user = new KIWrapUser(Anon.CreateAnonymousUser("account-" + a_account.HandleId));
			user.UpdatePlayerHandle(PlayerHandle.CreateFromJSON(new JObject { ["playerId"] = a_account.HandleId, ["playerHandle"] = a_account.Handle }));
			return user;
		}

		/// <summary>The signed-in player posts its friend data, as FriendManager.PostFriendData sends it.</summary>
		private static void PostFriendData(Account a_player, long a_stars, string a_guildId)
		{
			bool posted = false;
			// The highest level is always 100, which the first test reads back.
			ZenvaTor.SetFriendDataRequest data = new ZenvaTor.SetFriendDataRequest { m_handleID = a_player.HandleId, m_totalStars = a_stars, m_highestLevel = 100, m_guildID = a_guildId };
			// The assertion requires the request to be sent; the response callback ends the wait.
			Assert.True(KIServiceClient.Request("FriendsAPI/SetFriendData", new Dictionary<string, object> { { "a_data", data } }, a_response => posted = true));
			GameRig.RunUntil(() => posted);
		}

		private static void Update()
		{
			bool updated = false;
			// The callback is static; Dispose clears it.
			FriendManager.OnFriendDataUpdated = () => updated = true;
			Assert.True(FriendManager.Instance.UpdateFriends());
			GameRig.RunUntil(() => updated);
		}

		[Fact]
		public void UpdatedFriendsGetTheirStarsLevelAndGuild()
		{
			Account kim = m_server.SignIn("Kim");
			bool created = false;
			GuildManager.OnGuildCreated = (a_code, a_guild) => created = true;
			EverGuildManager.Instance().CreateGuild("Owls", "Hoo", "banner-1");
			GameRig.RunUntil(() => created);
			PostFriendData(kim, 3, EverGuildManager.Instance().LocalGuildInfo.GuildID);
			Account leo = m_server.SignIn("Leonard");
			PostFriendData(leo, 7, null);
			// Dropping the managers makes the next sign-in start a FriendManager with nothing
			// cached.
			SocialServer.DropManagers();
			m_server.SignIn("Mira");
			// These entries exist before Update, which fills them in place; the assertions read
			// these same objects.
			FriendManager.EverFriendData kimData = FriendManager.Instance.GetEverFriendData(User(kim));
			FriendManager.EverFriendData leoData = FriendManager.Instance.GetEverFriendData(User(leo));

			Update();

			Assert.Equal(3, kimData.TotalStars);
			Assert.Equal(100, kimData.HighestLevel);
			Assert.Equal("Owls", kimData.GuildName);
			Assert.Equal(7, leoData.TotalStars);
			Assert.False(leoData.HasGuild);
			// A completed update clears the flag that asks for one.
			Assert.False(kimData.UpdateNeeded);
		}

		/// <summary>
		/// Collecting one type of gift takes only those from the friend's list, whether the friends
		/// service takes the collection or the gifts are put back. (The friends address is read once
		/// a process, so it may be another test's server.)
		/// </summary>
		[Fact]
		public void CollectingOneTypeOfGiftLeavesAFriendsOtherGiftsAsTheyWere()
		{
			m_server.SignIn("Mira");
			LocalPlayerHandle me = ((KIWrapLocalUser)UnityEngine.Social.localUser).playerHandle;
			// The sign-in's first relationship poll ends, then the friends part of one arrives.
			Leftovers.Settle();
			// ParseFriends is private, so it is invoked through reflection with one friend who has
			// three gifts, two of them energy.
			typeof(LocalPlayerHandle).GetMethod("ParseFriends", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(me, new object[]
			{
				new JObject { ["kifriends"] = new JArray(new JObject { ["playerId"] = "kim", ["playerHandle"] = "KIM", ["receivedSocialGifts"] = new JArray("energy", "heart", "energy") }) },
			});
			Assert.Equal(3, Assert.Single(me.SocialGifts).Value.Count);

			bool done = false;
			KIWrapUser kim = new KIWrapUser(Anon.CreateAnonymousUser("account-kim"));
			kim.UpdatePlayerHandle(PlayerHandle.CreateFromJSON(new JObject { ["playerId"] = "kim", ["playerHandle"] = "KIM" }));
			// Collects only the heart gift; the two energy gifts must remain, whatever the service
			// answers.
			me.CollectGifts(kim, "heart", a_status => done = true);
			GameRig.RunUntil(() => done);

			Assert.Equal(2, Assert.Single(me.SocialGifts).Value.Count(a_gift => a_gift == "energy"));
		}

		[Fact]
		public void FriendsAreAskedForInBatchesOfTheBatchingLimit()
		{
			// One account more than the batching limit forces a second batch holding one handle.
			List<Account> accounts = Enumerable.Range(0, FriendManager.UPDATE_BATCHING_LIMIT + 1).Select(a_index => m_server.SignIn("F" + a_index)).ToList();
			m_server.SignIn("Mira");
			List<FriendManager.EverFriendData> friends = accounts.Select(a_account => FriendManager.Instance.GetEverFriendData(User(a_account))).ToList();

			Update();

			// GetFriendData requests in the order sent: a full batch, then a batch of one.
			Assert.Equal(new[] { FriendManager.UPDATE_BATCHING_LIMIT, 1 }, m_server.Sent("FriendsAPI/GetFriendData").Select(a_request => a_request["m_playerHandleIDs"].Count()));
			Assert.All(friends, a_friend => Assert.True(a_friend.HasFriendData));
		}
	}
}
