// Stand-in for the game's server: the analytics service (ClientConfig AnalyticsURL): keeps the event batches the client posts.
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Takes the batches of events the client sends ("data": {"events": [...]}) and appends each
	/// event, with the account's cid, as one JSON line to a file of the server's data folder.
	/// </summary>
	public sealed class AnalyticsService
	{
		private readonly string m_file;

		public AnalyticsService(string a_file)
		{
			m_file = a_file;
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			if (a_method != "logFlexEventBatch")
			{
				return null;
			}
			using (StreamWriter writer = File.AppendText(m_file))
			{
				foreach (JsonNode sent in JsonNode.Parse(a_call.Field("data"))["events"].AsArray())
				{
					JsonObject line = new JsonObject { ["cid"] = a_call.Field("cid") };
					foreach (KeyValuePair<string, JsonNode> field in sent.AsObject())
					{
						line[field.Key] = field.Value == null ? null : field.Value.DeepClone();
					}
					writer.WriteLine(line.ToJsonString());
				}
			}
			return GameServer.Ok();
		}
	}
}
