/*
 * An HttpListener on a free local port acts as the game service. The constructor rewrites
 * ClientConfig.xml so that ServiceURL points at it, and each form POST it receives is decoded and
 * recorded, while the test's Answer function chooses the status code and body. The tests send
 * calls through KIServiceClient, or through OBMELIO directly, and check both the decoded response
 * and the fields that went out. The class shares one fixture, so each test's constructor clears
 * the record and Dispose settles whatever was left running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The game service on 127.0.0.1: records each request (path and form fields) and answers with
	/// what the running test hands it. The game's ClientConfig points its ServiceURL here.
	/// </summary>
	public sealed class ServiceListener : IDisposable
	{
		private readonly HttpListener m_listener = new HttpListener();

		/// <summary>
		/// Each entry pairs a request path with its decoded form fields. The serving thread adds
		/// entries under a lock on this list, so readers lock it too.
		/// </summary>
		public readonly List<KeyValuePair<string, Dictionary<string, string>>> Received = new List<KeyValuePair<string, Dictionary<string, string>>>();
		/// <summary>
		/// Runs on the serving thread for each request and receives the form fields; Key is the
		/// HTTP status code and Value is the body sent back.
		/// </summary>
		public Func<Dictionary<string, string>, KeyValuePair<int, string>> Answer;
		public readonly string BaseUrl;
		/// <summary>The ClientConfig.xml that ships with the game, put back once the tests are done.</summary>
		private readonly string m_shippedConfig;
		private static string ConfigFile { get { return Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml"); } }

		public ServiceListener()
		{
			int port = GameRig.FreePort();
			BaseUrl = "http://127.0.0.1:" + port + "/";
			m_listener.Prefixes.Add(BaseUrl);
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();

			Directory.CreateDirectory(Application.streamingAssetsPath);
			m_shippedConfig = File.Exists(ConfigFile) ? File.ReadAllText(ConfigFile) : null;
			File.WriteAllText(ConfigFile,
				"<Configuration><ServiceURL>http://127.0.0.1:" + port + "/svc</ServiceURL><ServiceName>Ever</ServiceName>" +
				"<ServiceVersion>v1</ServiceVersion><AppID>TestApp</AppID><AppVersion>1.2.3</AppVersion></Configuration>");
			// The config is reloaded so the client picks up the new ServiceURL. The ids set next
			// are the ContactID and ProfileID that the tests expect in each form.
			ClientConfig.Instance().Load();
			LoginIDs.SetAll("cid-7", "pid-7", "support-7");
		}

		private void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = m_listener.GetContext(); }
				catch (HttpListenerException) { return; }
				Dictionary<string, string> form = new Dictionary<string, string>();
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				// Parses the body as URL-encoded form data: it splits on '&', then splits each
				// pair on its first '=' only, so a value containing '=' stays whole. A name with
				// no '=' maps to an empty string, and a repeated name keeps its last value; for
				// example "a_count=3&x" gives a_count "3" and x "".
				foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					string[] kv = pair.Split('=', 2);
					form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
				}
				KeyValuePair<int, string> answer;
				lock (Received)
				{
					Received.Add(new KeyValuePair<string, Dictionary<string, string>>(context.Request.Url.AbsolutePath, form));
					// The entry is recorded before the response is written, so once the client has
					// its answer the request is already in Received.
					answer = Answer(form);
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer.Value);
				context.Response.StatusCode = answer.Key;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		/// <summary>The listener stops and the shipped config is back even when a request never ended.</summary>
		public void Dispose()
		{
			try
			{
				Leftovers.Settle();
			}
			finally
			{
				m_listener.Stop();
				if (m_shippedConfig != null)
				{
					File.WriteAllText(ConfigFile, m_shippedConfig);
					ClientConfig.Instance().Load();
				}
			}
		}
	}

	public class ServiceRequestTests : IClassFixture<ServiceListener>, IDisposable
	{
		public class Profile
		{
			public string Name;
			public int Level;
		}

		private readonly ServiceListener m_service;

		public ServiceRequestTests(ServiceListener a_service)
		{
			m_service = a_service;
			// The class fixture lives across tests, so the record is emptied here to give each
			// test a clean start.
			lock (m_service.Received)
			{
				m_service.Received.Clear();
			}
		}

		public void Dispose()
		{
			Leftovers.Settle();
		}

		private static KeyValuePair<int, string> Ok(string a_json)
		{
			return new KeyValuePair<int, string>(200, a_json);
		}

		/// <summary>Sends a request through KIServiceClient and runs engine frames until it answers.</summary>
		private static KIServiceClient.ServiceResponse Send(string a_call, Dictionary<string, object> a_args)
		{
			bool done = false;
			KIServiceClient.ServiceResponse response = null;
			// Request must accept the call. The callback sets done, and RunUntil pumps engine
			// frames until it does; on a failed call the callback hands over null.
			Assert.True(KIServiceClient.Request(a_call, a_args, (KIServiceClient.ServiceResponse a_response) => { response = a_response; done = true; }));
			GameRig.RunUntil(() => done);
			return response;
		}

		[Fact]
		public void ServiceRequestGoesOutAsAFormPostAndItsResultIsDecoded()
		{
			m_service.Answer = a_form => Ok("{\"status\":0,\"statusMessage\":\"OK\",\"result\":\"{\\\"Name\\\":\\\"Ada\\\",\\\"Level\\\":7}\"}");

			KIServiceClient.ServiceResponse response = Send("FriendsAPI/GetFriendData", new Dictionary<string, object> { { "a_data", new Profile { Name = "Bo", Level = 2 } }, { "a_count", 3 } });

			Assert.Equal(KIServiceClient.WebResponseCodes.OK, response.StatusCode);
			Assert.Equal("Ada", response.Get<Profile>().Name);
			Assert.Equal(7, response.Get<Profile>().Level);
			KeyValuePair<string, Dictionary<string, string>> request = Assert.Single(m_service.Received);
			// The path is the ServiceURL's path, followed by ServiceName and ServiceVersion from
			// the written config, followed by the call name.
			Assert.Equal("/svc/Ever/v1/FriendsAPI/GetFriendData", request.Key);
			// Object arguments go out serialized as JSON and numbers as their text; the login ids
			// and the app fields from the config are added to the form.
			Assert.Equal("{\"Name\":\"Bo\",\"Level\":2}", request.Value["a_data"]);
			Assert.Equal("3", request.Value["a_count"]);
			Assert.Equal("cid-7", request.Value["ContactID"]);
			Assert.Equal("pid-7", request.Value["ProfileID"]);
			Assert.Equal("TestApp", request.Value["AppID"]);
			Assert.Equal("1.2.3", request.Value["AppVersion"]);
		}

		[Fact]
		public void ServiceErrorStatusGivesNoResponse()
		{
			m_service.Answer = a_form => Ok("{\"status\":1,\"statusMessage\":\"No such guild\"}");

			Assert.Null(Send("GuildAPI/GetGuild", new Dictionary<string, object> { { "a_guildID", "g1" } }));
			Assert.Single(m_service.Received);
		}

		[Fact]
		public void HttpFailureGivesNoResponse()
		{
			m_service.Answer = a_form => new KeyValuePair<int, string>(503, "down for maintenance");

			Assert.Null(Send("GuildAPI/GetGuild", new Dictionary<string, object>()));
		}

		[Fact]
		public void TokenRequiredAnswerIsSentAgainOnceAsATransaction()
		{
			// A request without a transactionId gets status 25, and the repeat that carries one
			// gets the result.
			m_service.Answer = a_form => a_form.ContainsKey("transactionId")
				? Ok("{\"status\":0,\"statusMessage\":\"OK\",\"result\":\"{\\\"Name\\\":\\\"Cy\\\"}\"}")
				: Ok("{\"status\":25,\"statusMessage\":\"Token required\"}");

			KIServiceClient.ServiceResponse response = Send("TimeGatesAPI/JoinTimeGate", new Dictionary<string, object> { { "a_data", "x" } });

			Assert.Equal("Cy", response.Get<Profile>().Name);
			Assert.Equal(2, m_service.Received.Count);
			Assert.False(m_service.Received[0].Value.ContainsKey("transactionId"));
			Assert.Equal("x", m_service.Received[1].Value["a_data"]);
			Assert.Equal(32, m_service.Received[1].Value["transactionId"].Length);
		}

		[Fact]
		public void BannedAnswerToATransactionRaisesTheBanEvent()
		{
			m_service.Answer = a_form => Ok("{\"status\":205,\"statusMessage\":\"Device banned\"}");
			int bans = 0;
			Action onBan = () => ++bans;
			OBMELIO.DeviceBannedEvent += onBan;
			try
			{
				WWWForm form = new WWWForm();
				form.AddField("cid", "cid-7");
				// This call goes through OBMELIO without the engine loop, so the test polls isDone
				// against a wall clock for up to ten seconds.
				OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(m_service.BaseUrl + "login/ackLogin", "cid-7", form);
				Stopwatch clock = Stopwatch.StartNew();
				while (!request.isDone && clock.Elapsed < TimeSpan.FromSeconds(10))
				{
					Thread.Sleep(5);
				}

				Assert.Equal(OBMELIO.Status.DeviceBanned, request.Status);
				Assert.Equal(205, request.json.Value<int>("status"));
				// The ban event fires once for status 205. The handler is removed in finally so
				// that later tests do not count it.
				Assert.Equal(1, bans);
			}
			finally
			{
				OBMELIO.DeviceBannedEvent -= onBan;
			}
		}

		[Fact]
		public void TokenRequiredTwiceGivesNoResponse()
		{
			m_service.Answer = a_form => Ok("{\"status\":25,\"statusMessage\":\"Token required\"}");

			Assert.Null(Send("TimeGatesAPI/JoinTimeGate", new Dictionary<string, object>()));
			// A second status 25 is not retried again: the service sees two requests in all, and
			// the callback gets null.
			Assert.Equal(2, m_service.Received.Count);
		}
	}
}
