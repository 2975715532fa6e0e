// Stand-in for the game's server: the friends service (ClientConfig FriendsURL): an account's relationships, none until friends are made.
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Answers for the account's relationships: no friends, invitations, blocks, gifts or
	/// recommendations exist on this server, within a friend limit of MAX_FRIENDS.
	/// </summary>
	public sealed class FriendsService
	{
		public const int MAX_FRIENDS = 100;

		private readonly Accounts m_accounts;

		public FriendsService(Accounts a_accounts)
		{
			m_accounts = a_accounts;
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			if (a_method != "getRelationships")
			{
				return null;
			}
			if (m_accounts.Find(a_call.Field("cid")) == null)
			{
				return LoginService.InvalidAccount();
			}
			return GameServer.Ok(new JsonObject
			{
				["friendCount"] = 0,
				["maxFriendCount"] = MAX_FRIENDS,
				["incomingInvitations"] = new JsonArray(),
				["outgoingInvitations"] = new JsonArray(),
				["blocked"] = new JsonArray(),
				["socialGiftCount"] = new JsonArray(),
				["friends"] = new JsonObject { ["kifriends"] = new JsonArray(), ["recommendedSocialFriends"] = new JsonArray(), ["recommendedStrangers"] = new JsonArray() },
			});
		}
	}
}
