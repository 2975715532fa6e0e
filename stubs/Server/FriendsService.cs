// Stand-in for the game's server: the friends service (ClientConfig FriendsURL, and FriendsAPI of the service client): relationships, social gifts and the friend data players post.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Keeps, per player handle, its friends, invitations in and out, blocked players, the social
	/// gifts friends sent it (until collected) and the friend data it posted, in friends.json. A
	/// friend limit of MAX_FRIENDS; no social-network friends are recommended.
	/// </summary>
	public sealed class FriendsService
	{
		public const int MAX_FRIENDS = 100;

		private readonly Accounts m_accounts;
		private readonly Kept m_kept;

		public FriendsService(Accounts a_accounts, string a_folder)
		{
			m_accounts = a_accounts;
			m_kept = new Kept(a_folder, "friends.json");
		}

		private JsonObject Of(string a_handleId)
		{
			return m_kept.Of(a_handleId);
		}

		private static bool Has(JsonObject a_player, string a_list, string a_id)
		{
			foreach (JsonNode id in Kept.List(a_player, a_list))
			{
				if ((string)id == a_id)
				{
					return true;
				}
			}
			return false;
		}

		private static void Add(JsonObject a_player, string a_list, string a_id)
		{
			if (!Has(a_player, a_list, a_id))
			{
				Kept.List(a_player, a_list).Add(a_id);
			}
		}

		private static void Remove(JsonObject a_player, string a_list, string a_id)
		{
			JsonArray list = Kept.List(a_player, a_list);
			for (int i = list.Count - 1; i >= 0; --i)
			{
				if ((string)list[i] == a_id)
				{
					list.RemoveAt(i);
				}
			}
		}

		/// <summary>The handle ids of a_handleId's friends.</summary>
		public List<string> FriendsOf(string a_handleId)
		{
			List<string> friends = new List<string>();
			foreach (JsonNode id in Kept.List(Of(a_handleId), "friends"))
			{
				friends.Add((string)id);
			}
			return friends;
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			Account me = m_accounts.Find(a_call.Cid);
			if (me == null)
			{
				return LoginService.InvalidAccount();
			}
			JsonObject mine = Of(me.HandleId);
			string otherId = a_call.Field("playerId");
			Account other = otherId == null ? null : m_accounts.FindHandle(otherId);
			JsonObject theirs = other == null ? null : Of(other.HandleId);
			switch (a_method)
			{
				case "getRelationships":
					return Relationships(me, mine);
				case "setRecommendedSocialFriends":
					return GameServer.Ok(new JsonObject { ["numRecommendedSocialRelationships"] = 0 });
				case "setRecommendedFacebook":
					return GameServer.Ok(new JsonObject { ["numRecommendedFacebookRelationships"] = 0 });
				case "getRecommendedEveryoneV2":
					return Strangers(me, mine);
				case "sendSocialGifts":
					SendGifts(me, mine, a_call.Field("giftName"));
					break;
				case "collectSocialGifts":
					CollectGifts(mine, otherId, a_call.Field("giftName"));
					break;
				case "inviteFriend":
				case "addRecommendedStranger":
				case "acceptInvitation":
				case "declineInvitation":
				case "blockRelationship":
				case "removeRelationship":
					if (theirs == null)
					{
						return new JsonObject { ["status"] = 2403, ["statusMessage"] = "No such player" };
					}
					Relate(a_method, me.HandleId, mine, other.HandleId, theirs);
					break;
				default:
					return null;
			}
			m_kept.Save();
			return GameServer.Ok();
		}

		private void Relate(string a_method, string a_myId, JsonObject a_mine, string a_otherId, JsonObject a_theirs)
		{
			bool befriend = a_method == "acceptInvitation" && Has(a_mine, "incoming", a_otherId);
			Remove(a_mine, "incoming", a_otherId);
			Remove(a_theirs, "outgoing", a_myId);
			if (a_method == "inviteFriend" || a_method == "addRecommendedStranger")
			{
				Add(a_mine, "outgoing", a_otherId);
				Add(a_theirs, "incoming", a_myId);
			}
			else if (befriend)
			{
				Add(a_mine, "friends", a_otherId);
				Add(a_theirs, "friends", a_myId);
			}
			else if (a_method == "blockRelationship" || a_method == "removeRelationship")
			{
				Remove(a_mine, "outgoing", a_otherId);
				Remove(a_theirs, "incoming", a_myId);
				Remove(a_mine, "friends", a_otherId);
				Remove(a_theirs, "friends", a_myId);
				Remove(a_mine, "blocked", a_otherId);
				if (a_method == "blockRelationship")
				{
					Add(a_mine, "blocked", a_otherId);
				}
			}
		}

		/// <summary>A gift of a_giftName to each friend who has none of that type from the sender waiting.</summary>
		private void SendGifts(Account a_me, JsonObject a_mine, string a_giftName)
		{
			if (a_giftName == null)
			{
				return;
			}
			foreach (JsonNode friend in Kept.List(a_mine, "friends"))
			{
				JsonArray waiting = Kept.List(Of((string)friend), "gifts-from-" + a_me.HandleId);
				bool has = false;
				foreach (JsonNode gift in waiting)
				{
					has |= (string)gift == a_giftName;
				}
				if (!has)
				{
					waiting.Add(a_giftName);
				}
			}
		}

		/// <summary>Takes the gifts of a_giftName (all, when null) that a_friendId (every friend, when null) sent.</summary>
		private static void CollectGifts(JsonObject a_mine, string a_friendId, string a_giftName)
		{
			foreach (JsonNode friend in Kept.List(a_mine, "friends"))
			{
				if (a_friendId == null || (string)friend == a_friendId)
				{
					JsonArray waiting = Kept.List(a_mine, "gifts-from-" + (string)friend);
					for (int i = waiting.Count - 1; i >= 0; --i)
					{
						if (a_giftName == null || (string)waiting[i] == a_giftName)
						{
							waiting.RemoveAt(i);
						}
					}
				}
			}
		}

		private JsonArray Handles(JsonObject a_player, string a_list)
		{
			JsonArray handles = new JsonArray();
			foreach (JsonNode id in Kept.List(a_player, a_list))
			{
				Account account = m_accounts.FindHandle((string)id);
				if (account != null)
				{
					handles.Add(LoginService.Handle(account));
				}
			}
			return handles;
		}

		private JsonNode Relationships(Account a_me, JsonObject a_mine)
		{
			JsonArray friends = Handles(a_mine, "friends");
			foreach (JsonObject friend in friends)
			{
				string id = (string)friend["playerId"];
				friend["receivedSocialGifts"] = Kept.List(a_mine, "gifts-from-" + id).DeepClone();
				friend["sentSocialGifts"] = Kept.List(Of(id), "gifts-from-" + a_me.HandleId).DeepClone();
			}
			return GameServer.Ok(new JsonObject
			{
				["friendCount"] = friends.Count,
				["maxFriendCount"] = MAX_FRIENDS,
				["incomingInvitations"] = Handles(a_mine, "incoming"),
				["outgoingInvitations"] = Handles(a_mine, "outgoing"),
				["blocked"] = Handles(a_mine, "blocked"),
				["socialGiftCount"] = new JsonArray(),
				["friends"] = new JsonObject { ["kifriends"] = friends, ["recommendedSocialFriends"] = new JsonArray(), ["recommendedStrangers"] = new JsonArray() },
			});
		}

		/// <summary>Players the caller has no relationship with, as many as asked for.</summary>
		private JsonNode Strangers(Account a_me, JsonObject a_mine)
		{
			JsonArray strangers = new JsonArray();
			foreach (Account account in m_accounts.All)
			{
				string id = account.HandleId;
				if (id != a_me.HandleId && !Has(a_mine, "friends", id) && !Has(a_mine, "incoming", id) && !Has(a_mine, "outgoing", id) && !Has(a_mine, "blocked", id) && strangers.Count < MAX_FRIENDS)
				{
					strangers.Add(LoginService.Handle(account));
				}
			}
			return GameServer.Ok(new JsonObject { ["recommendedStrangers"] = strangers });
		}

		/// <summary>FriendsAPI: the friend data players post (stars, highest level, guild, halo) and read of each other.</summary>
		public JsonNode Service(Call a_call, string a_method)
		{
			JsonNode request = a_call.Json();
			switch (a_method)
			{
				case "SetFriendData":
				case "SetFriendHalo":
					JsonObject data = Of((string)request["m_handleID"]);
					if (a_method == "SetFriendHalo")
					{
						data["m_addGuildHalo"] = (bool)request["m_addHalo"];
					}
					else
					{
						data["m_totalStars"] = (long)request["m_totalStars"];
						data["m_highestLevel"] = (long)request["m_highestLevel"];
						data["m_guildID"] = (string)request["m_guildID"];
					}
					m_kept.Save();
					return new JsonObject();
				case "GetFriendData":
					JsonArray list = new JsonArray();
					foreach (JsonNode id in request["m_playerHandleIDs"].AsArray())
					{
						if (m_accounts.FindHandle((string)id) != null)
						{
							JsonObject kept = Of((string)id);
							list.Add(new JsonObject
							{
								["m_handleID"] = (string)id,
								["m_totalStars"] = kept["m_totalStars"] == null ? 0 : (long)kept["m_totalStars"],
								["m_highestLevel"] = kept["m_highestLevel"] == null ? 0 : (long)kept["m_highestLevel"],
								["m_addGuildHalo"] = kept["m_addGuildHalo"] != null && (bool)kept["m_addGuildHalo"],
								["m_guildID"] = (string)kept["m_guildID"],
							});
						}
					}
					return new JsonObject { ["m_friendDataList"] = list };
			}
			return null;
		}
	}
}
