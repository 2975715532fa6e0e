using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Platform.Analytics;
using Platform.Utility;
using UnityEngine;
using Xunit;
using Event = Platform.Analytics.Event;
using Queue = Platform.Analytics.Queue;

namespace EverClicker.Tests
{
	public class AnalyticsTests
	{
		/// <summary>
		/// An event the game logs (a premium avatar unlocked) is checked against the shipped formats,
		/// queued, and posted as a batch to the AnalyticsURL of ClientConfig.xml, here pointed at a
		/// listener on this machine.
		/// </summary>
		[Fact]
		public void AnEventTheGameLogsIsPostedToTheAnalyticsAddressWithItsFields()
		{
			int port = GameRig.FreePort();
			string shipped = PointAnalyticsAt(port);
			HttpListener listener = Listen(port);
			Leftovers.EndAnalytics();
			BackupFile.Delete();
			try
			{
				Task<HttpListenerContext> posted = listener.GetContextAsync();
				// As GameClient's AnalyticMarketingInitCR does once logged in.
				Analytics.Instance().Init();
				MonoSingleton<PremiumAvatarManager>.Instance.PremiumAvatarUnlock("PREMIUM_1", true);
				// The queue sends every minute; its own call sends now.
				GameObject.Find("_AnalyticsQueue").GetComponent<Queue>().SubmitImmediate();
				GameRig.RunUntil(() => posted.IsCompleted);

				Assert.Equal("/analytics/logFlexEventBatch", posted.Result.Request.Url.AbsolutePath);
				JObject sent = (JObject)Assert.Single(Answer(posted.Result));
				Assert.Equal("PREMIUM_AVATAR_UNLOCK", (string)sent["eventType"]);
				Assert.Equal("PREMIUM_1", (string)sent["eventData"]["avatar"]);
				Assert.Equal(1, (int)sent["eventData"]["unlocked"]);
			}
			finally
			{
				if (MonoSingleton<PremiumAvatarManager>.HasInstance)
				{
					UnityEngine.Object.DestroyImmediate(MonoSingleton<PremiumAvatarManager>.Instance.gameObject);
				}
				Leftovers.EndAnalytics();
				listener.Close();
				Restore(shipped);
				Leftovers.Settle();
			}
		}

		/// <summary>
		/// Events are matched to their format by count and position, and converted to its types: a
		/// missing or extra value, an unknown event and a value of no convertible type are refused.
		/// </summary>
		[Fact]
		public void AnEventThatDoesNotMatchItsFormatIsRefused()
		{
			EventFormats formats = new EventFormats();
			formats.LoadAllFormats(EventFormats.GetAllFormatFiles());

			object[] values = { 7, 2L, "assign", 3 };
			Assert.True(formats.VerifyEvent("SKILL_POINT_CHANGE", values));
			Assert.Equal(new object[] { 7u, 2UL, "assign", 3 }, values);
			object[] flags = { "PREMIUM_1", true };
			Assert.True(formats.VerifyEvent("PREMIUM_AVATAR_UNLOCK", flags));
			Assert.Equal(1, flags[1]);

			Assert.False(formats.VerifyEvent("PREMIUM_AVATAR_UNLOCK", "PREMIUM_1"));
			Assert.False(formats.VerifyEvent("PREMIUM_AVATAR_UNLOCK", "PREMIUM_1", 1, 2));
			Assert.False(formats.VerifyEvent("PREMIUM_AVATAR_UNLOCK", "PREMIUM_1", null));
			Assert.False(formats.VerifyEvent("PREMIUM_AVATAR_UNLOCK", "PREMIUM_1", new object()));
			Assert.False(formats.VerifyEvent("premium_avatar_unlock", "PREMIUM_1", 1));
			Assert.False(formats.VerifyEvent(null));
		}

		/// <summary>
		/// Type names are read in any case and a sized VARCHAR is a string; the first file to define
		/// an event keeps it; an unknown type name stops the file.
		/// </summary>
		[Fact]
		public void FormatFilesAreReadByTheirTypeNamesAndTheFirstDefinitionWins()
		{
			string first = Path.Combine(Application.dataPath, "Resources", "AnalyticsTestFirst.xml");
			string second = Path.Combine(Application.dataPath, "Resources", "AnalyticsTestSecond.xml");
			try
			{
				File.WriteAllText(first, "<Configurations><Event event_type=\"T\"><Field name=\"a\" data_type=\"varchar(32)\"/>"
					+ "<Field name=\"b\" data_type=\"Unsigned\"/><Field name=\"c\" data_type=\"float\"/><Field name=\"d\" data_type=\"DateTime\"/></Event></Configurations>");
				File.WriteAllText(second, "<Configurations><Event event_type=\"T\"/><Event event_type=\"U\"/>"
					+ "<Event event_type=\"V\"><Field name=\"a\" data_type=\"BOOLEAN\"/></Event></Configurations>");
				EventFormats formats = new EventFormats();
				formats.LoadAllFormats(new[] { "AnalyticsTestFirst.xml" });
				Exception unknown = Assert.ThrowsAny<Exception>(() => formats.LoadAllFormats(new[] { "AnalyticsTestSecond.xml" }));

				Assert.Contains("BOOLEAN", unknown.Message);
				Assert.Equal(new[] { typeof(string), typeof(uint), typeof(float), typeof(DateTime) }, formats["T"].ConvertAll(a_field => a_field.m_type));
				Assert.True(formats.EventExists("U"));
				Assert.True(formats.VerifyEvent("U"));
			}
			finally
			{
				File.Delete(first);
				File.Delete(second);
			}
		}

		/// <summary>
		/// While the analytics server cannot be reached the queue keeps its events in the backup
		/// file; the next start sends them, framed by offline transition markers, and the file goes.
		/// </summary>
		[Fact]
		public void EventsKeptWhileOfflineAreSentAtTheNextStartBetweenOfflineMarkers()
		{
			int port = GameRig.FreePort();
			string shipped = PointAnalyticsAt(port);
			HttpListener listener = null;
			Leftovers.EndAnalytics();
			BackupFile.Delete();
			try
			{
				Analytics.Instance().Init();
				Analytics.Instance().LogEvent("QUESTSTART", 42);
				Queue queue = GameObject.Find("_AnalyticsQueue").GetComponent<Queue>();
				queue.SubmitImmediate();
				string backup = Path.Combine(Application.persistentDataPath, "BackupAnalytics");
				GameRig.RunUntil(() => File.Exists(backup));
				Leftovers.EndAnalytics();

				listener = Listen(port);
				Task<HttpListenerContext> posted = listener.GetContextAsync();
				Analytics.Instance().Init();
				GameRig.RunUntil(() => posted.IsCompleted);

				JArray sent = Answer(posted.Result);
				Assert.Equal(new[] { "OFFLINETRANSITION", "QUESTSTART", "OFFLINETRANSITION" }, sent.Select(a_event => (string)a_event["eventType"]));
				Assert.Equal(42, (int)sent[1]["eventData"]["hero_tid"]);
				Assert.Equal(0, (int)sent[0]["eventData"]["events_now_live"]);
				Assert.Equal(1, (int)sent[2]["eventData"]["events_now_live"]);
				Assert.Equal((string)sent[1]["timestamp"], (string)sent[0]["timestamp"]);
				Assert.Equal((string)sent[1]["timestamp"], (string)sent[2]["timestamp"]);
				Assert.False(File.Exists(backup));
			}
			finally
			{
				Leftovers.EndAnalytics();
				BackupFile.Delete();
				if (listener != null)
				{
					listener.Close();
				}
				Restore(shipped);
				Leftovers.Settle();
			}
		}

		/// <summary>
		/// Backup lines of every stored layout are read back (v4 with its sequence; v3, plain
		/// timestamp and bare JSON of older clients); an unusable line gives null.
		/// </summary>
		[Fact]
		public void BackupLinesOfEachLayoutAreReadBack()
		{
			Event stored = new Event("QUESTSTART", new JObject { ["hero_tid"] = 42 }, 5, Event.Source.InitialCreation);
			Event v4 = Event.FromString(stored.ToString(), Event.Source.BackupFile);
			Event v3 = Event.FromString("v3;1000;QUESTSTART;{\"hero_tid\":42}", Event.Source.BackupFile);
			Event v2 = Event.FromString("1000;QUESTSTART;{\"QUESTSTART\":{\"hero_tid\":42}}", Event.Source.BackupFile);
			Event v1 = Event.FromString("{\"event_type\":\"QUESTSTART\",\"hero_tid\":42}", Event.Source.BackupFile);

			Assert.Equal(new object[] { stored.m_timeStamp, 5 }, new object[] { v4.m_timeStamp, v4.m_sequenceId });
			Assert.Equal(new object[] { "1000", "1000" }, new object[] { v3.m_timeStamp, v2.m_timeStamp });
			foreach (Event read in new[] { v4, v3, v2, v1 })
			{
				Assert.Equal("QUESTSTART", read.m_formatType);
				Assert.Equal("{\"hero_tid\":42}", read.GetJsonDataString());
				Assert.Equal(Event.Source.BackupFile, read.m_source);
			}
			Assert.Null(Event.FromString("v4;1000;QUESTSTART", Event.Source.BackupFile));
			Assert.Null(Event.FromString("{\"hero_tid\":42}", Event.Source.BackupFile));
		}

		/// <summary>
		/// A backup line cut short (the game stopped while writing it) is skipped; the events on
		/// the other lines are still read back.
		/// </summary>
		[Fact]
		public void ABackupLineCutShortIsSkippedAndTheOtherLinesAreRead()
		{
			Event kept = new Event("QUESTSTART", new JObject { ["hero_tid"] = 42 }, 1, Event.Source.InitialCreation);
			string backup = Path.Combine(Application.persistentDataPath, "BackupAnalytics");
			File.WriteAllLines(backup, new[] { kept.ToString(), "1000;QUESTSTART;{\"QUESTSTART\":{\"hero_t" });
			try
			{
				Event read = Assert.Single(new BackupFile().Load());
				Assert.Equal("{\"hero_tid\":42}", read.GetJsonDataString());
			}
			finally
			{
				BackupFile.Delete();
			}
		}

		/// <summary>Points the shipped ClientConfig.xml's AnalyticsURL at a_port; returns the shipped text.</summary>
		private static string PointAnalyticsAt(int a_port)
		{
			string configFile = Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml");
			string shipped = File.ReadAllText(configFile);
			File.WriteAllText(configFile, shipped.Replace("127.0.0.1:8765/analytics/", "127.0.0.1:" + a_port + "/analytics/"));
			ClientConfig.Instance().Load();
			GameRig.RunUntil(() => ClientConfig.Instance().IsInitialized);
			return shipped;
		}

		private static void Restore(string a_shipped)
		{
			File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml"), a_shipped);
			ClientConfig.Instance().Load();
			GameRig.RunUntil(() => ClientConfig.Instance().IsInitialized);
		}

		private static HttpListener Listen(int a_port)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + a_port + "/analytics/");
			listener.Start();
			return listener;
		}

		/// <summary>Answers a batch post as the server does when it takes it; returns its events.</summary>
		private static JArray Answer(HttpListenerContext a_context)
		{
			string body = new StreamReader(a_context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			byte[] answer = Encoding.UTF8.GetBytes("{\"status\":0}");
			a_context.Response.OutputStream.Write(answer, 0, answer.Length);
			a_context.Response.Close();
			foreach (string pair in body.Split('&'))
			{
				if (pair.StartsWith("data="))
				{
					return (JArray)JObject.Parse(WebUtility.UrlDecode(pair.Substring(5)))["events"];
				}
			}
			return null;
		}
	}
}
