using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	public class TimeGatesTests : IClassFixture<ServiceListener>, IDisposable
	{
		private const string ME = "h-ada";
		private readonly ServiceListener m_service;
		private readonly Dictionary<string, Func<JObject, object>> m_answers = new Dictionary<string, Func<JObject, object>>();
		private readonly TimeGateManager m_manager;
		private readonly TimeGateProgression m_progression;
		private readonly TimeGateTemplate m_template;

		public TimeGatesTests(ServiceListener a_service)
		{
			m_service = a_service;
			lock (m_service.Received)
			{
				m_service.Received.Clear();
			}
			m_service.Answer = a_form =>
			{
				string path = m_service.Received[m_service.Received.Count - 1].Key;
				string api = path.Substring(path.IndexOf("TimeGatesAPI/", StringComparison.Ordinal) + "TimeGatesAPI/".Length);
				Func<JObject, object> answer;
				if (!m_answers.TryGetValue(api, out answer))
				{
					return new KeyValuePair<int, string>(404, "no such call");
				}
				string result = JsonConvert.SerializeObject(answer(JObject.Parse(a_form["a_data"])));
				return new KeyValuePair<int, string>(200, new JObject { { "status", 0 }, { "statusMessage", "OK" }, { "result", result } }.ToString());
			};

			SignIn();

			// The time gate data the asset bundles hold: a progression with one template.
			m_template = ScriptableObject.CreateInstance<TimeGateTemplate>();
			m_template.Generate();
			GameRig.SetField(m_template, "m_totalKillsNeeded", 100);
			GameRig.SetField(m_template, "m_sessionTimeLimitSeconds", 30f);
			GameRig.SetField(m_template, "m_participantLimit", 5);
			GameRig.SetField(m_template, "m_lootTableMostTotalKills", LootTable());
			GameRig.SetField(m_template, "m_lootTableKillStreak", LootTable());
			GameRig.SetField(m_template, "m_lootTableFinalHit", LootTable());
			m_progression = ScriptableObject.CreateInstance<TimeGateProgression>();
			m_progression.Generate();
			GameRig.SetField(m_progression, "m_timeGateTemplates", new List<TimeGateTemplate> { m_template });
			AssetLoaded(m_progression);

			m_manager = MonoSingleton<TimeGateManager>.Instance;
			GameRig.SetField(m_manager, "m_progressionTID", m_progression.TID);
		}

		public void Dispose()
		{
			Leftovers.Settle();
			UnityEngine.Object.DestroyImmediate(m_manager.gameObject);
			MonoSingleton<AssetCacher>.Instance.ClearItemFromCache(m_progression.TID);
			// The invite mail and the key's friend recommendations made the mailbox and friend managers.
			if (MailboxManager.HasInstance)
			{
				MailboxManager.Instance.PauseMailCheck();
				UnityEngine.Object.DestroyImmediate(MailboxManager.Instance.gameObject);
			}
			SocialServer.DropManagers();
			SocialServer.SignOut();
		}

		/// <summary>The player signs in: the social platform wraps the local user and the login gives it its handle.</summary>
		private static void SignIn()
		{
			MonoSingleton<LoginManager>.Instance.Start();
			Social.Active = new KIWrapSocial(AuthenProvider.AP_ANON, Social.Active);
			((KIWrapLocalUser)Social.localUser).UpdatePlayerHandle(LocalPlayerHandle.CreateFromJSON(JObject.Parse("{\"playerId\":\"" + ME + "\",\"playerHandle\":\"Ada\"}")));
		}

		/// <summary>A loot table of one entry with no store item.</summary>
		private static Platform.LootTables.LootTable LootTable()
		{
			Platform.LootTables.LootTable table = ScriptableObject.CreateInstance<Platform.LootTables.LootTable>();
			Platform.LootTables.LootEntrySKU entry = new Platform.LootTables.LootEntrySKU();
			GameRig.SetField(entry, "m_weight", 1f);
			Platform.LootTables.WeightedList list = new Platform.LootTables.WeightedList(typeof(Platform.LootTables.LootEntry));
			list.Add(entry);
			GameRig.SetField(table, "m_table", list);
			return table;
		}

		/// <summary>Puts a template into the asset cache as a load from the bundles would.</summary>
		private static void AssetLoaded(TemplateObject a_asset)
		{
			AssetCacher cacher = MonoSingleton<AssetCacher>.Instance;
			FieldInfo cacheField = typeof(AssetCacher).GetField("m_AssetCache", BindingFlags.Instance | BindingFlags.NonPublic);
			Type infoType = typeof(AssetCacher).GetNestedType("AssetCacherInfo", BindingFlags.NonPublic);
			object info = Activator.CreateInstance(infoType, true);
			infoType.GetField("m_TID").SetValue(info, a_asset.TID);
			infoType.GetField("m_ttl").SetValue(info, 1);
			infoType.GetField("m_object").SetValue(info, a_asset);
			((System.Collections.IDictionary)cacheField.GetValue(cacher))[a_asset.TID] = info;
		}

		private JObject Sent(string a_api)
		{
			lock (m_service.Received)
			{
				KeyValuePair<string, Dictionary<string, string>> request = m_service.Received.FindLast(a_entry => a_entry.Key.EndsWith("TimeGatesAPI/" + a_api));
				return request.Value == null ? null : JObject.Parse(request.Value["a_data"]);
			}
		}

		private ZenvaTor.TimeGateDataClient GateData(ZenvaTor.TimeGateRef a_ref, int a_kills, params string[] a_participants)
		{
			ZenvaTor.TimeGateDataClient data = new ZenvaTor.TimeGateDataClient();
			data.m_timeGateRef = a_ref;
			data.m_timeGateTID = m_template.TID;
			data.m_totalKillsNeeded = 100;
			data.m_totalKillsAcquired = a_kills;
			data.m_state = ZenvaTor.TimeGateDataClient.EventState.OPEN;
			data.m_eventExpireDateTime = DateTime.UtcNow.AddHours(1);
			foreach (string handle in a_participants)
			{
				data.m_participants.Add(new ZenvaTor.TimeGateParticipantData { m_userHandleID = handle, m_nextSessionDateTime = DateTime.MinValue });
			}
			return data;
		}

		[Fact]
		public void MyTimeGateIsFetchedThenASessionIsStartedFoughtAndItsKillsSent()
		{
			ZenvaTor.TimeGateRef gateRef = new ZenvaTor.TimeGateRef { m_timeGateDataID = Guid.NewGuid(), m_ownerHandleID = ME };
			m_answers["GetTimeGateForPlayer"] = a_request => new ZenvaTor.GetTimeGateForPlayerResponse { m_status = ZenvaTor.GetTimeGateForPlayerResponse.Status.TIMEGATE_ACTIVE, m_timeGateData = gateRef };
			m_answers["GetTimeGate"] = a_request => new ZenvaTor.GetTimeGateResponse { m_status = ZenvaTor.GetTimeGateResponse.Status.OP_SUCCESS, m_timeGateData = GateData(gateRef, 10, ME, "h-bo") };
			m_answers["StartTimeGateSession"] = a_request => new ZenvaTor.StartTimeGateSessionResponse { m_status = ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_NONE, m_timeGateData = GateData(gateRef, 10, ME, "h-bo") };
			m_answers["SendTimeGateSession"] = a_request => new ZenvaTor.SendTimeGateSessionResponse { m_status = ZenvaTor.SendTimeGateSessionResponse.Status.NONE, m_timeGateData = GateData(gateRef, 10 + a_request.Value<int>("m_killsInSession"), ME, "h-bo") };

			m_manager.UpdateMyTimeGateFromServer();
			GameRig.RunUntil(() => m_manager.HasActiveLocalTimeGate && m_manager.GetLocalUserTimeGate().HasInstanceData);

			TimeGateInstance gate = m_manager.GetLocalUserTimeGate();
			Assert.True(m_manager.HasMyTimeGate);
			Assert.Equal(ME, Sent("GetTimeGateForPlayer").Value<string>("m_ownerHandleID"));
			Assert.Same(m_template, gate.Template);
			Assert.True(gate.IsJoined);
			Assert.True(gate.CanSpawnTimeGate());

			ZenvaTor.StartTimeGateSessionResponse.Status? started = null;
			Assert.True(gate.StartTimeGateSession(a_status => started = a_status));
			GameRig.RunUntil(() => started.HasValue);
			Assert.Equal(ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_NONE, started.Value);
			Assert.Equal(gateRef.m_timeGateDataID, Guid.Parse(Sent("StartTimeGateSession")["m_timeGateRef"].Value<string>("m_timeGateDataID")));

			// The fight: the combat's time gate part counts the kills of the session.
			TimeGateCombatManager combat = new TimeGateCombatManager();
			combat.Start(gate);
			Assert.True(gate.IsInSession);
			for (int i = 0; i < 4; ++i)
			{
				combat.OnEnemyKilled();
			}
			combat.Stop();
			Assert.False(gate.IsInSession);
			Assert.Equal(4, gate.KillsInLastSession);

			TimeGateInstance sessionHeard = null;
			m_manager.OnTimeGateSession += a_gate => sessionHeard = a_gate;
			ZenvaTor.SendTimeGateSessionResponse.Status? sent = null;
			Assert.True(gate.SendTimeGateSession((a_status, a_gate) => sent = a_status));
			GameRig.RunUntil(() => sent.HasValue);

			Assert.Equal(ZenvaTor.SendTimeGateSessionResponse.Status.NONE, sent.Value);
			Assert.Equal(4, Sent("SendTimeGateSession").Value<int>("m_killsInSession"));
			Assert.Same(gate, sessionHeard);
			Assert.Equal(14, gate.TotalKillsAcquired);
		}
	
		private int Count(string a_api)
		{
			lock (m_service.Received)
			{
				return m_service.Received.FindAll(a_entry => a_entry.Key.EndsWith("TimeGatesAPI/" + a_api)).Count;
			}
		}

		[Fact]
		public void AnUpdateTriedWhileSignedOutDoesNotBlockTheNextOne()
		{
			m_answers["GetTimeGateForPlayer"] = a_request => new ZenvaTor.GetTimeGateForPlayerResponse { m_status = ZenvaTor.GetTimeGateForPlayerResponse.Status.TIMEGATE_NON_ACTIVE };
			Social.Active = null;
			m_manager.UpdateMyTimeGateFromServer();
			GameRig.RunFrames(3);
			Assert.Equal(0, Count("GetTimeGateForPlayer"));

			SignIn();
			m_manager.UpdateMyTimeGateFromServer();
			GameRig.RunUntil(() => Count("GetTimeGateForPlayer") == 1);
		}

		/// <summary>A mail as the mailbox service delivers it: one action whose first value is a_value in JSON text.</summary>
		private static Platform.Mailbox.Message Mail(string a_key, string a_action, object a_value)
		{
			JObject json = new JObject
			{
				{ "category", "automatic" }, { "unread", "true" }, { "deleteMode", 0 }, { "createTime", "0" },
				{ "expirationTime", 0 }, { "daysUntilExpiration", 7 }, { "messageKey", a_key }, { "sender", "TimeGates" },
				{ "action", new JObject { { "consumed", new JObject { { a_action, false } } }, { a_action, new JObject { { "data", JsonConvert.SerializeObject(a_value) } } } } },
			};
			return Platform.Mailbox.Message.CreateMessageFromJson(json);
		}

		[Fact]
		public void RewardMailMarksTheGateCollectableOnceAndOnlyAfterTheLoad()
		{
			m_answers["GetTimeGateForPlayer"] = a_request => new ZenvaTor.GetTimeGateForPlayerResponse { m_status = ZenvaTor.GetTimeGateForPlayerResponse.Status.TIMEGATE_NON_ACTIVE };
			ZenvaTor.TimeGateRef gateRef = new ZenvaTor.TimeGateRef { m_timeGateDataID = Guid.NewGuid(), m_ownerHandleID = "h-bo" };
			ZenvaTor.TimeGateDataClient finished = GateData(gateRef, 100, ME, "h-bo");
			finished.m_state = ZenvaTor.TimeGateDataClient.EventState.FINISHED;
			EverMailFactory mailFactory = new EverMailFactory();

			// Before the manager has loaded, the reward mail is refused and no gate appears.
			Assert.Null(mailFactory.ExtractMessageData(Mail("m-1", "TimeGateReward", finished)));
			Assert.Empty(m_manager.TimeGateInstances);

			m_manager.LoadFromPersistence();
			Assert.IsType<EverMailFactory.EverTimeGateRewardMessage>(mailFactory.ExtractMessageData(Mail("m-1", "TimeGateReward", finished)));
			Assert.IsType<EverMailFactory.EverTimeGateRewardMessage>(mailFactory.ExtractMessageData(Mail("m-2", "TimeGateReward", finished)));

			TimeGateInstance gate = Assert.Single(m_manager.TimeGateInstances);
			Assert.True(gate.IsReward);
			Assert.True(gate.IsFinished);
			Assert.Equal(100, gate.TotalKillsAcquired);
			Assert.True(m_manager.HasReadyTimeGate);
		}

		[Fact]
		public void InviteMailGivesAGateThatIsJoinedThroughTheServer()
		{
			m_answers["GetTimeGateForPlayer"] = a_request => new ZenvaTor.GetTimeGateForPlayerResponse { m_status = ZenvaTor.GetTimeGateForPlayerResponse.Status.TIMEGATE_NON_ACTIVE };
			ZenvaTor.TimeGateRef gateRef = new ZenvaTor.TimeGateRef { m_timeGateDataID = Guid.NewGuid(), m_ownerHandleID = "h-bo" };
			m_answers["GetTimeGate"] = a_request => new ZenvaTor.GetTimeGateResponse { m_status = ZenvaTor.GetTimeGateResponse.Status.OP_SUCCESS, m_timeGateData = GateData(gateRef, 5, "h-bo") };
			m_answers["JoinTimeGate"] = a_request => new ZenvaTor.JoinTimeGateResponse { m_status = ZenvaTor.JoinTimeGateResponse.Status.SUCCESS, m_timeGateData = GateData(gateRef, 5, "h-bo", a_request.Value<string>("m_joinHandleID")) };
			m_manager.LoadFromPersistence();
			TimeGateInstance joined = null;
			m_manager.OnTimeGateJoined += a_gate => joined = a_gate;

			string key = Guid.NewGuid().ToString();
			EverMailboxManager.Instance.AddMessage(new EverMailFactory().ExtractMessageData(Mail(key, "TimeGateInvite", gateRef)), null);
			TimeGateInstance gate = Assert.Single(m_manager.TimeGateInstances);
			Assert.True(gate.IsInvite);
			GameRig.RunUntil(() => gate.HasInstanceData);
			Assert.False(gate.IsJoined);
			Assert.False(gate.CanSpawnTimeGate());

			ZenvaTor.JoinTimeGateResponse.Status? status = null;
			Assert.True(gate.JoinTimeGateEvent(a_status => status = a_status));
			GameRig.RunUntil(() => status.HasValue);

			Assert.Equal(ZenvaTor.JoinTimeGateResponse.Status.SUCCESS, status.Value);
			Assert.Same(gate, joined);
			Assert.False(gate.IsInvite);
			Assert.True(gate.IsJoined);
			Assert.True(gate.CanSpawnTimeGate());
			Assert.False(EverMailboxManager.Instance.TimeGateInviteMessages.ContainsKey(key));
		}

		[Fact]
		public void AKeyFromAWorldCreatesMyGateOnlyWhenTheServerConfirms()
		{
			ZenvaTor.TimeGateRef gateRef = new ZenvaTor.TimeGateRef { m_timeGateDataID = Guid.NewGuid(), m_ownerHandleID = ME };
			ZenvaTor.CreateTimeGateResponse.Status answer = ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_FOR_USER_ALREADY_ACTIVE;
			m_answers["CreateTimeGate"] = a_request => new ZenvaTor.CreateTimeGateResponse { m_status = answer, m_timeGateData = GateData(gateRef, 0, ME) };
			m_answers["GetTimeGate"] = a_request => new ZenvaTor.GetTimeGateResponse { m_status = ZenvaTor.GetTimeGateResponse.Status.OP_SUCCESS, m_timeGateData = GateData(gateRef, 0, ME) };
			GameObject worldObject = new GameObject("World");
			try
			{
				worldObject.AddComponent<TemplateID>().Generate();
				World world = worldObject.AddComponent<World>();

				Assert.True(m_manager.CanDropTimeGateKey);
				Assert.True(m_manager.CreateTimeGateKey(world, true));
				Assert.False(m_manager.CanDropTimeGateKey);
				Assert.False(m_manager.CreateTimeGateKey(world, false));
				TimeGateManager.PersistedTimeGateKey key = m_manager.GetNextTimeGateKey();
				Assert.True(m_manager.CanActivateTimeGateKey);

				// The server refuses: the key stays for another try.
				ZenvaTor.CreateTimeGateResponse.Status? status = null;
				Assert.True(m_manager.CreateTimeGateEvent(key, a_status => status = a_status));
				GameRig.RunUntil(() => status.HasValue);
				Assert.Equal(ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_FOR_USER_ALREADY_ACTIVE, status.Value);
				JObject request = Sent("CreateTimeGate");
				Assert.Equal(worldObject.GetComponent<TemplateID>().TID, request.Value<int>("m_worldTID"));
				Assert.True(request.Value<bool>("m_miniBoss"));
				Assert.Equal(m_template.TID, request.Value<int>("m_timeGateTID"));
				Assert.Equal(5, request.Value<int>("m_participantLimit"));
				Assert.Equal(ME, request.Value<string>("m_ownerHandleID"));
				Assert.Same(key, m_manager.GetNextTimeGateKey());
				Assert.False(m_manager.HasMyTimeGate);

				// The server creates it: the key is spent and the gate is mine.
				answer = ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_CREATE_SUCCESSFUL;
				TimeGateInstance created = null;
				m_manager.OnTimeGateCreate += a_gate => created = a_gate;
				status = null;
				Assert.True(m_manager.CreateTimeGateEvent(key, a_status => status = a_status));
				GameRig.RunUntil(() => status.HasValue);
				Assert.Equal(ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_CREATE_SUCCESSFUL, status.Value);
				Assert.Null(m_manager.GetNextTimeGateKey());
				Assert.True(m_manager.HasMyTimeGate);
				Assert.Same(created, m_manager.GetLocalUserTimeGate());
				Assert.True(created.IsOwner);
				Assert.False(m_manager.CanDropTimeGateKey);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(worldObject);
			}
		}
}
}
