// Stand-in for the game's server: the HTTP host on 127.0.0.1 that answers the client's requests (form posts in, JSON out).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace StandInServer
{
	/// <summary>One request as the client sends it: the path and its url-encoded form fields.</summary>
	public sealed class Call
	{
		public string Path;
		public Dictionary<string, string> Form = new Dictionary<string, string>();

		public string Field(string a_name)
		{
			string value;
			return Form.TryGetValue(a_name, out value) ? value : null;
		}

		/// <summary>The JSON form field a_name (the service client's arguments), or null.</summary>
		public JsonNode Json(string a_name = "a_data")
		{
			string text = Field(a_name);
			return string.IsNullOrEmpty(text) ? null : JsonNode.Parse(text);
		}

		/// <summary>The caller's contact id: "cid" of the web services, "ContactID" of the service client.</summary>
		public string Cid
		{
			get { return Field("cid") ?? Field("ContactID"); }
		}
	}

	/// <summary>
	/// What a service keeps: one JSON object in a file of the server's data folder, written back
	/// after each change.
	/// </summary>
	public sealed class Kept
	{
		private readonly string m_file;
		public readonly JsonObject Root;

		public Kept(string a_folder, string a_name)
		{
			m_file = Path.Combine(a_folder, a_name);
			Root = File.Exists(m_file) ? JsonNode.Parse(File.ReadAllText(m_file)).AsObject() : new JsonObject();
		}

		/// <summary>The object under a_key, made empty the first time.</summary>
		public JsonObject Of(string a_key)
		{
			if (!(Root[a_key] is JsonObject found))
			{
				Root[a_key] = found = new JsonObject();
			}
			return found;
		}

		/// <summary>The array under a_key of a_object, made empty the first time.</summary>
		public static JsonArray List(JsonObject a_object, string a_key)
		{
			if (!(a_object[a_key] is JsonArray found))
			{
				a_object[a_key] = found = new JsonArray();
			}
			return found;
		}

		public void Save()
		{
			File.WriteAllText(m_file, Root.ToJsonString());
		}
	}

	/// <summary>
	/// Listens on http://127.0.0.1:port/ and hands each request to the service whose path prefix it
	/// starts with (the prefixes are the addresses of ClientConfig.xml). A path no service knows
	/// gets 404. What the services keep (accounts, guilds, mail, saved games...) lives in the data
	/// folder; what no client sends (the store catalog, the daily reward schedule, offers, promo
	/// codes, the news, the avatar images) is read from the Data folder beside this assembly.
	/// </summary>
	public sealed class GameServer : IDisposable
	{
		private readonly HttpListener m_listener = new HttpListener();
		private readonly List<KeyValuePair<string, Func<Call, string, JsonNode>>> m_routes = new List<KeyValuePair<string, Func<Call, string, JsonNode>>>();
		private readonly object m_lock = new object();

		public int Port { get; private set; }
		public string DataFolder { get; private set; }
		public Accounts Accounts { get; private set; }
		/// <summary>Hears each call as it arrives (path and form), before it is answered.</summary>
		public Action<Call> Heard;
		/// <summary>Where the server says what it got and answered; Console by default.</summary>
		public Action<string> Log = Console.WriteLine;

		/// <param name="a_publishedVersion">The client version the server publishes as current, as
		/// "VERSION/RELEASE" (ClientVersion.txt at ClientVersionURL).</param>
		public GameServer(int a_port, string a_dataFolder, string a_publishedVersion)
		{
			Port = a_port;
			DataFolder = a_dataFolder;
			Directory.CreateDirectory(a_dataFolder);
			Accounts accounts = Accounts = new Accounts(Path.Combine(a_dataFolder, "accounts.json"));
			FriendsService friends = new FriendsService(accounts, a_dataFolder);
			GuildService guilds = new GuildService(accounts, a_dataFolder);
			TimeGatesService timeGates = new TimeGatesService(accounts, a_dataFolder);
			DailyRewardsService dailyRewards = new DailyRewardsService(accounts, a_dataFolder);
			Route("/login/", new LoginService(accounts).Answer);
			Route("/friends/", friends.Answer);
			Route("/mailbox/", new MailboxService(accounts, a_dataFolder).Answer);
			Route("/guild/", guilds.Answer);
			Route("/chat/", new ChatService(accounts, guilds, a_dataFolder).Answer);
			Route("/leaderboard/", new LeaderboardService(accounts, friends, a_dataFolder).Answer);
			Route("/persist/", new PersistService(accounts, a_dataFolder).Answer);
			Route("/store/", new StoreService(accounts).Answer);
			Route("/ledger/", new LedgerService(accounts, Path.Combine(a_dataFolder, "ledger.jsonl")).Answer);
			Route("/ads/", new AdsService(accounts).Answer);
			Route("/news/", (a_call, a_method) => JsonValue.Create(File.ReadAllText(Shipped("News.html"))));
			Route("/analytics/", new AnalyticsService(Path.Combine(a_dataFolder, "analytics.jsonl")).Answer);
			// The privacy policy's opt-out (StreamingAssets/PrivacyPolicySettings.txt): each report, one JSON line.
			Route("/privacy/", (a_call, a_method) =>
			{
				if (a_method != "optout")
				{
					return null;
				}
				JsonObject line = new JsonObject();
				foreach (KeyValuePair<string, string> field in a_call.Form)
				{
					line[field.Key] = field.Value;
				}
				File.AppendAllText(Path.Combine(a_dataFolder, "privacy.jsonl"), line.ToJsonString() + Environment.NewLine);
				return Ok();
			});
			Route("/version/", (a_call, a_method) => a_method == "ClientVersion.txt" ? JsonValue.Create(a_publishedVersion) : null);
			// The service client's calls: [internal/]NAME/VERSION/API/Call, the result as JSON text.
			Dictionary<string, Func<Call, string, JsonNode>> apis = new Dictionary<string, Func<Call, string, JsonNode>>
			{
				{ "EverGuildAPI", guilds.Service },
				{ "FriendsAPI", friends.Service },
				{ "TimeGatesAPI", timeGates.Service },
				{ "DailyRewardsAPI", dailyRewards.Service },
			};
			Route("/service/", (a_call, a_method) =>
			{
				string[] parts = a_method.Split('/');
				Func<Call, string, JsonNode> api;
				if (parts.Length < 2 || !apis.TryGetValue(parts[parts.Length - 2], out api))
				{
					return null;
				}
				if (accounts.Find(a_call.Cid) == null)
				{
					return LoginService.InvalidAccount();
				}
				JsonNode result = api(a_call, parts[parts.Length - 1]);
				return result == null ? null : Ok(new JsonObject { ["result"] = result.ToJsonString() });
			});
		}

		/// <summary>A data file of the stand-in (stubs/Server/Data), shipped beside this assembly.</summary>
		public static string Shipped(string a_name)
		{
			return Path.Combine(AppContext.BaseDirectory, "ServerData", a_name);
		}

		private void Route(string a_prefix, Func<Call, string, JsonNode> a_service)
		{
			m_routes.Add(new KeyValuePair<string, Func<Call, string, JsonNode>>(a_prefix, a_service));
		}

		public void Start()
		{
			m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			m_listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
			Log("Server: listening on http://127.0.0.1:" + Port + "/");
		}

		private void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Log("Server: " + context.Request.Url.AbsolutePath + " failed: " + e);
					// No 500 can go out once the client has dropped the connection (Answer's write or
					// Close then threw, and the response may already be closed).
					try
					{
						context.Response.StatusCode = 500;
						context.Response.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void Answer(HttpListenerContext a_context)
		{
			Call call = new Call { Path = a_context.Request.Url.AbsolutePath };
			// The fields are the query's (the privacy opt-out, the analytics region) and the form's.
			string body = a_context.Request.Url.Query.TrimStart('?') + "&" + new StreamReader(a_context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				call.Form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
			}

			JsonNode answer = null;
			lock (m_lock)
			{
				if (Heard != null)
				{
					Heard(call);
				}
				foreach (KeyValuePair<string, Func<Call, string, JsonNode>> route in m_routes)
				{
					if (call.Path.StartsWith(route.Key, StringComparison.Ordinal))
					{
						answer = route.Value(call, call.Path.Substring(route.Key.Length));
						break;
					}
				}
			}

			// A bare string is sent as plain text (ClientVersion.txt), anything else as JSON.
			string text = answer == null ? null : answer is JsonValue value && value.TryGetValue(out string plain) ? plain : answer.ToJsonString();
			a_context.Response.StatusCode = text == null ? 404 : 200;
			Log("Server: " + a_context.Request.Url.PathAndQuery + " [" + string.Join(",", call.Form.Keys) + "] -> " + (text == null ? "404" : Shorten(text)));
			byte[] bytes = Encoding.UTF8.GetBytes(text ?? "not found");
			a_context.Response.ContentType = answer is JsonValue ? "text/plain" : "application/json";
			a_context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			a_context.Response.Close();
		}

		private static string Shorten(string a_text)
		{
			return a_text.Length <= 200 ? a_text : a_text.Substring(0, 200) + "...";
		}

		/// <summary>The answer of a call that went through: status 0 and its other fields.</summary>
		public static JsonObject Ok(JsonObject a_fields = null)
		{
			JsonObject answer = new JsonObject { ["status"] = 0, ["statusMessage"] = "OK" };
			if (a_fields != null)
			{
				foreach (KeyValuePair<string, JsonNode> field in a_fields)
				{
					answer[field.Key] = field.Value == null ? null : field.Value.DeepClone();
				}
			}
			return answer;
		}

		public void Dispose()
		{
			if (m_listener.IsListening)
			{
				m_listener.Stop();
			}
			m_listener.Close();
		}
	}
}
