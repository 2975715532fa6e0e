// Stand-in for the game's server: the ledger service (ClientConfig LedgerURL): the currency transactions the client uploads.
using System.IO;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Takes the batches of ledger entries the client uploads ("data": {"transactions": [...]}) and
	/// appends each, with the account's cid, as one JSON line to ledger.jsonl.
	/// </summary>
	public sealed class LedgerService
	{
		private readonly Accounts m_accounts;
		private readonly string m_file;

		public LedgerService(Accounts a_accounts, string a_file)
		{
			m_accounts = a_accounts;
			m_file = a_file;
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			if (a_method != "updateBalanceBatch")
			{
				return null;
			}
			if (m_accounts.Find(a_call.Cid) == null)
			{
				return LoginService.InvalidAccount();
			}
			JsonArray result = new JsonArray();
			using (StreamWriter writer = File.AppendText(m_file))
			{
				foreach (JsonNode entry in a_call.Json("data")["transactions"].AsArray())
				{
					JsonObject line = entry.DeepClone().AsObject();
					line["cid"] = a_call.Cid;
					writer.WriteLine(line.ToJsonString());
					result.Add(GameServer.Ok());
				}
			}
			return GameServer.Ok(new JsonObject { ["result"] = result });
		}
	}
}
