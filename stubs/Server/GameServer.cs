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
	}

	/// <summary>
	/// Listens on http://127.0.0.1:port/ and hands each request to the service whose path prefix it
	/// starts with (the prefixes are the addresses of ClientConfig.xml). A path no service knows
	/// gets 404. What the services keep (accounts, saved games) lives in the data folder.
	/// </summary>
	public sealed class GameServer : IDisposable
	{
		private readonly HttpListener m_listener = new HttpListener();
		private readonly List<KeyValuePair<string, Func<Call, string, JsonNode>>> m_routes = new List<KeyValuePair<string, Func<Call, string, JsonNode>>>();
		private readonly object m_lock = new object();

		public int Port { get; private set; }
		public string DataFolder { get; private set; }
		/// <summary>Where the server says what it got and answered; Console by default.</summary>
		public Action<string> Log = Console.WriteLine;

		/// <param name="a_publishedVersion">The client version the server publishes as current, as
		/// "VERSION/RELEASE" (ClientVersion.txt at ClientVersionURL).</param>
		public GameServer(int a_port, string a_dataFolder, string a_publishedVersion)
		{
			Port = a_port;
			DataFolder = a_dataFolder;
			Directory.CreateDirectory(a_dataFolder);
			Accounts accounts = new Accounts(Path.Combine(a_dataFolder, "accounts.json"));
			Route("/login/", new LoginService(accounts).Answer);
			Route("/friends/", new FriendsService(accounts).Answer);
			Route("/mailbox/", new MailboxService(accounts).Answer);
			Route("/analytics/", new AnalyticsService(Path.Combine(a_dataFolder, "analytics.jsonl")).Answer);
			Route("/version/", (a_call, a_method) => a_method == "ClientVersion.txt" ? JsonValue.Create(a_publishedVersion) : null);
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
			string body = new StreamReader(a_context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				call.Form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
			}

			JsonNode answer = null;
			lock (m_lock)
			{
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
			Log("Server: " + call.Path + " [" + string.Join(",", call.Form.Keys) + "] -> " + (text == null ? "404" : Shorten(text)));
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
