// Stand-in for the game's server: the persistence service (ClientConfig PersistURL): the objects of each account's saved game.
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Keeps the objects an account saves (by context and object id, with the time the server took
	/// them) in persist.json, and gives them back on load until they are deleted. Pending data from
	/// another device there never is, so accepting or rejecting it changes nothing.
	/// </summary>
	public sealed class PersistService
	{
		private readonly Accounts m_accounts;
		private readonly Kept m_kept;

		public PersistService(Accounts a_accounts, string a_folder)
		{
			m_accounts = a_accounts;
			m_kept = new Kept(a_folder, "persist.json");
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			if (m_accounts.Find(a_call.Cid) == null)
			{
				return LoginService.InvalidAccount();
			}
			JsonObject saved = m_kept.Of(a_call.Cid);
			string context = a_call.Field("contextId");
			string objectId = a_call.Field("objectId");
			JsonArray result = new JsonArray();
			switch (a_method)
			{
				case "bulkSave":
					foreach (JsonNode sent in a_call.Json("data")["objects"].AsArray())
					{
						JsonObject kept = sent.DeepClone().AsObject();
						kept["updateTime"] = LoginService.Now.ToString();
						saved[(string)kept["contextId"] + "/" + (string)kept["objectId"]] = kept;
						result.Add(new JsonObject { ["contextId"] = kept["contextId"].DeepClone(), ["objectId"] = kept["objectId"].DeepClone(), ["updateTime"] = kept["updateTime"].DeepClone() });
					}
					break;
				case "load":
				case "delete":
					foreach (string key in new System.Collections.Generic.List<string>(((System.Collections.Generic.IDictionary<string, JsonNode>)saved).Keys))
					{
						if ((string)saved[key]["contextId"] == context && (objectId == null || (string)saved[key]["objectId"] == objectId))
						{
							if (a_method == "load")
							{
								result.Add(saved[key].DeepClone());
							}
							else
							{
								saved.Remove(key);
							}
						}
					}
					break;
				case "acceptGameState":
				case "rejectGameState":
					return GameServer.Ok();
				default:
					return null;
			}
			m_kept.Save();
			return GameServer.Ok(new JsonObject { ["result"] = result });
		}
	}
}
