/*
 * Exercises the time gate client against the social server fixture. The tests cover creating a
 * gate from a world's key, fetching it on a later start, fighting a session and sending its kills,
 * joining through invite mail, and accepting reward mail. Each test gets a cleared server, a
 * signed-in player and a time gate manager taken from its singleton. Dispose destroys the manager
 * and any mailbox manager, drops the server's managers and signs out. Requests are checked by
 * reading the JSON bodies the server recorded for each TimeGatesAPI call. Asynchronous answers are
 * awaited by running game rig frames until a callback fills a nullable status.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using StandInServer;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	public class TimeGatesTests : IClassFixture<SocialServer>, IDisposable
	{
		private readonly SocialServer m_server;
		private readonly Account m_me;
		private TimeGateManager m_manager;
		private readonly TimeGateTemplate m_template;

		/// <summary>
		/// xUnit builds a new test class for every test but shares the one SocialServer fixture
		/// across the class, so Clear comes first and drops the accounts and recorded requests of
		/// earlier tests.
		/// </summary>
		public TimeGatesTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			m_me = m_server.SignIn("Ada");
			// The manager has to exist before the next line, because the template is read from its
			// progression.
			NewManager();
			// The shipped progression's one template (TimeGates/Portal).
			m_template = m_manager.TimeGateProgression.GetTimeGateTemplate(5002);
		}

		public void Dispose()
		{
			Leftovers.Settle();
			UnityEngine.Object.DestroyImmediate(m_manager.gameObject);
			// The invite mail and the key's friend recommendations made the mailbox and friend managers.
			if (MailboxManager.HasInstance)
			{
				MailboxManager.Instance.PauseMailCheck();
				UnityEngine.Object.DestroyImmediate(MailboxManager.Instance.gameObject);
			}
			SocialServer.DropManagers();
			SocialServer.SignOut();
		}

		/// <summary>The time gate manager as a start makes it, from its shipped prefab.</summary>
		private void NewManager()
		{
			// The current manager's GameObject is destroyed before the singleton is read again, so
			// the test gets a manager as a new start would, without the earlier one's in-memory
			// state.
			if (m_manager != null)
			{
				UnityEngine.Object.DestroyImmediate(m_manager.gameObject);
			}
			m_manager = MonoSingleton<TimeGateManager>.Instance;
		}

		/// <summary>The signed-in player drops a time gate key in a world and opens its gate with it.</summary>
		private TimeGateInstance CreateMyGate()
		{
			// The world exists only so a key can be dropped from it; finally destroys it even when
			// an assertion throws.
			GameObject worldObject = new GameObject("World");
			try
			{
				worldObject.AddComponent<TemplateID>().Generate();
				Assert.True(m_manager.CreateTimeGateKey(worldObject.AddComponent<World>(), true));
				ZenvaTor.CreateTimeGateResponse.Status? status = null;
				// status stays null until the server answers, and RunUntil advances frames until
				// the callback sets it.
				Assert.True(m_manager.CreateTimeGateEvent(m_manager.GetNextTimeGateKey(), a_status => status = a_status));
				GameRig.RunUntil(() => status.HasValue);
				Assert.Equal(ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_CREATE_SUCCESSFUL, status.Value);
				// After a successful create, the manager's local-user gate is the one just made.
				return m_manager.GetLocalUserTimeGate();
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(worldObject);
			}
		}

		/// <summary>
		/// Returns the last body recorded for the API, or null if none was sent.
		/// </summary>
		private JObject Sent(string a_api)
		{
			return m_server.Sent("TimeGatesAPI/" + a_api).LastOrDefault();
		}

		/// <summary>
		/// Builds gate data for the shipped template: it needs 100 kills, has a_kills so far, is
		/// OPEN and expires an hour from now. Each handle becomes a participant whose next session
		/// time is DateTime.MinValue.
		/// </summary>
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
			// Only the reference is kept, because the instance belongs to the manager that is
			// about to be replaced.
			ZenvaTor.TimeGateRef gateRef = CreateMyGate().Reference;
			// The next start: a new manager asks the server for the player's gate.
			NewManager();

			m_manager.UpdateMyTimeGateFromServer();
			// Waits until the gate exists and also has its instance data, since the checks below
			// read both.
			GameRig.RunUntil(() => m_manager.HasActiveLocalTimeGate && m_manager.GetLocalUserTimeGate().HasInstanceData);

			TimeGateInstance gate = m_manager.GetLocalUserTimeGate();
			Assert.True(m_manager.HasMyTimeGate);
			Assert.Equal(m_me.HandleId, Sent("GetTimeGateForPlayer").Value<string>("m_ownerHandleID"));
			Assert.Same(m_template, gate.Template);
			Assert.True(gate.IsJoined);
			Assert.True(gate.CanSpawnTimeGate());

			ZenvaTor.StartTimeGateSessionResponse.Status? started = null;
			Assert.True(gate.StartTimeGateSession(a_status => started = a_status));
			GameRig.RunUntil(() => started.HasValue);
			Assert.Equal(ZenvaTor.StartTimeGateSessionResponse.Status.FAIL_NONE, started.Value);
			// Compared as Guids so that only the ID matters, not how the request wrote it as text.
			Assert.Equal(gateRef.m_timeGateDataID, Guid.Parse(Sent("StartTimeGateSession")["m_timeGateRef"].Value<string>("m_timeGateDataID")));

			// The fight: the combat's time gate part counts the kills of the session.
			TimeGateCombatManager combat = new TimeGateCombatManager();
			// Start and Stop bracket the session: it is in session between them, and the four
			// kills counted there become KillsInLastSession.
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
			// Subscribed before sending so the event raised when the send succeeds is caught.
			m_manager.OnTimeGateSession += a_gate => sessionHeard = a_gate;
			ZenvaTor.SendTimeGateSessionResponse.Status? sent = null;
			Assert.True(gate.SendTimeGateSession((a_status, a_gate) => sent = a_status));
			GameRig.RunUntil(() => sent.HasValue);

			Assert.Equal(ZenvaTor.SendTimeGateSessionResponse.Status.NONE, sent.Value);
			// The session's 4 kills travel as m_killsInSession, and the gate's total then reads 4.
			Assert.Equal(4, Sent("SendTimeGateSession").Value<int>("m_killsInSession"));
			Assert.Same(gate, sessionHeard);
			Assert.Equal(4, gate.TotalKillsAcquired);
		}
	
		/// <summary>
		/// Unlike Sent, this counts every recorded request for the API.
		/// </summary>
		private int Count(string a_api)
		{
			return m_server.Sent("TimeGatesAPI/" + a_api).Count;
		}

		[Fact]
		public void AnUpdateTriedWhileSignedOutDoesNotBlockTheNextOne()
		{
			// Clearing the active social account signs the player out. The update then sends
			// nothing over three frames, and after signing back in a second update must still
			// reach the server exactly once.
			Social.Active = null;
			m_manager.UpdateMyTimeGateFromServer();
			GameRig.RunFrames(3);
			Assert.Equal(0, Count("GetTimeGateForPlayer"));

			SocialServer.SignIn(m_me.HandleId, m_me.Handle);
			m_manager.UpdateMyTimeGateFromServer();
			GameRig.RunUntil(() => Count("GetTimeGateForPlayer") == 1);
		}

		/// <summary>A mail as the mailbox service delivers it: one action whose first value is a_value in JSON text.</summary>
		private static Platform.Mailbox.Message Mail(string a_key, string a_action, object a_value)
		{
			// The value is serialized with JsonConvert so it arrives as JSON text under "data",
			// and the action is marked as not consumed.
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
			// A gate owned by Bo with Ada and Bo taking part, finished at 100 of 100 kills.
			ZenvaTor.TimeGateRef gateRef = new ZenvaTor.TimeGateRef { m_timeGateDataID = Guid.NewGuid(), m_ownerHandleID = "h-bo" };
			ZenvaTor.TimeGateDataClient finished = GateData(gateRef, 100, m_me.HandleId, "h-bo");
			finished.m_state = ZenvaTor.TimeGateDataClient.EventState.FINISHED;
			EverMailFactory mailFactory = new EverMailFactory();

			// Before the manager has loaded, the reward mail is refused and no gate appears.
			Assert.Null(mailFactory.ExtractMessageData(Mail("m-1", "TimeGateReward", finished)));
			Assert.Empty(m_manager.TimeGateInstances);

			m_manager.LoadFromPersistence();
			Assert.IsType<EverMailFactory.EverTimeGateRewardMessage>(mailFactory.ExtractMessageData(Mail("m-1", "TimeGateReward", finished)));
			// A second mail with another key for the same gate still leaves one instance, as the
			// Single below checks.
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
			// Bo opens a gate; then Ada's game starts and gets Bo's invitation.
			m_server.SignIn("Bo");
			// Bo signs in and opens the gate. Ada then signs back in with her login IDs and gets a
			// new manager, as on her own start.
			ZenvaTor.TimeGateRef gateRef = CreateMyGate().Reference;
			SocialServer.SignIn(m_me.HandleId, m_me.Handle);
			LoginIDs.SetAll(m_me.Cid, m_me.Pid, m_me.SupportId);
			NewManager();
			m_manager.LoadFromPersistence();
			TimeGateInstance joined = null;
			m_manager.OnTimeGateJoined += a_gate => joined = a_gate;

			string key = Guid.NewGuid().ToString();
			// Adding the invite mail at once gives the manager an invite gate; its instance data
			// comes from the server afterwards.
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
			Assert.Equal(m_me.HandleId, Sent("JoinTimeGate").Value<string>("m_joinHandleID"));
			// A successful join removes the invite mail under its key.
			Assert.False(EverMailboxManager.Instance.TimeGateInviteMessages.ContainsKey(key));
		}

		[Fact]
		public void AKeyFromAWorldCreatesMyGateWithTheTemplatesSettings()
		{
			// A key can be dropped before a gate exists; afterwards GetNextTimeGateKey is null and
			// no further key can be dropped.
			Assert.True(m_manager.CanDropTimeGateKey);
			TimeGateInstance created = null;
			m_manager.OnTimeGateCreate += a_gate => created = a_gate;

			TimeGateInstance gate = CreateMyGate();

			JObject request = Sent("CreateTimeGate");
			Assert.True(request.Value<bool>("m_miniBoss"));
			Assert.Equal(m_template.TID, request.Value<int>("m_timeGateTID"));
			// The participant limit of 5 comes from the template, as the TID does.
			Assert.Equal(5, request.Value<int>("m_participantLimit"));
			// The rewards rolled from the template's loot table: five gems.
			Assert.Equal("KI-EVER-PREMIUM-1", request["m_rewardData"]["m_rewardLastKill"].Value<string>("m_rewardID"));
			Assert.Equal(5, request["m_rewardData"]["m_rewardLastKill"].Value<int>("m_quantity"));
			Assert.Equal(m_me.HandleId, request.Value<string>("m_ownerHandleID"));
			Assert.Null(m_manager.GetNextTimeGateKey());
			Assert.True(m_manager.HasMyTimeGate);
			Assert.Same(created, gate);
			Assert.True(created.IsOwner);
			Assert.False(m_manager.CanDropTimeGateKey);
		}

		[Fact]
		public void ATrackerMarkerMovesAfterAMoveWithNothingToDoAndAfterBeingHiddenMidMove()
		{
			// The entry reads its RectTransform's anchoredPosition, so the marker is made with
			// one.
			GameObject marker = new GameObject("Marker", typeof(RectTransform));
			TimeGateTrackerEntry entry = marker.AddComponent<TimeGateTrackerEntry>();
			try
			{
				// Moving to 0 is the move with nothing to do; the move to 100 after it must still
				// arrive.
				entry.ChangePosition(0f, false);
				entry.ChangePosition(100f, false);
				Assert.Equal(100f, entry.RectTrans.anchoredPosition.y);

				// Hidden before the move's routine saw its target reached, then shown again.
				marker.SetActive(false);
				marker.SetActive(true);
				entry.ChangePosition(50f, false);
				Assert.Equal(50f, entry.RectTrans.anchoredPosition.y);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(marker);
			}
		}
	}
}
