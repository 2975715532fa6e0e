// Stand-in for the game's server: the mailbox service (ClientConfig MailboxURL): an account's mail, of which there is none.
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>Nothing sends mail on this server, so every account's mailbox is empty.</summary>
	public sealed class MailboxService
	{
		private readonly Accounts m_accounts;

		public MailboxService(Accounts a_accounts)
		{
			m_accounts = a_accounts;
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			if (a_method != "receiveMessages")
			{
				return null;
			}
			if (m_accounts.Find(a_call.Field("cid")) == null)
			{
				return LoginService.InvalidAccount();
			}
			return GameServer.Ok(new JsonObject { ["messages"] = new JsonArray() });
		}
	}
}
