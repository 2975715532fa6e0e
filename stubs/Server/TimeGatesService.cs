// Stand-in for the game's server: the time gate service (TimeGatesAPI of the service client): the time gates players open, join and fight in sessions.
using System;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Keeps the time gates in timegates.json, as the client reads them (TimeGateDataClient): a
	/// gate is made from what its owner sends (template, kills needed, time limit, session interval,
	/// participant limit), players join it up to the limit (with no session yet, so none to wait
	/// for), and each session's kills add up until
	/// the kills needed are reached or the time runs out. An owner has one open gate at a time.
	/// </summary>
	public sealed class TimeGatesService
	{
		private const int OPEN = 0;
		private const int FINISHED = 3;

		private readonly Accounts m_accounts;
		private readonly Kept m_kept;

		public TimeGatesService(Accounts a_accounts, string a_folder)
		{
			m_accounts = a_accounts;
			m_kept = new Kept(a_folder, "timegates.json");
		}

		private static string Time(DateTime a_time)
		{
			return DateTime.SpecifyKind(a_time, DateTimeKind.Utc).ToString("o");
		}

		private static DateTime When(JsonNode a_time)
		{
			return DateTime.Parse((string)a_time, null, System.Globalization.DateTimeStyles.RoundtripKind);
		}

		private static JsonObject Answer(int a_status, JsonNode a_gate)
		{
			return new JsonObject { ["m_status"] = a_status, ["m_timeGateData"] = a_gate == null ? null : Client(a_gate) };
		}

		/// <summary>The gate as the client reads it, without what only the server keeps.</summary>
		private static JsonObject Client(JsonNode a_gate)
		{
			JsonObject gate = a_gate.DeepClone().AsObject();
			gate.Remove("m_participantLimit");
			gate.Remove("m_sessionIntervalHours");
			return gate;
		}

		/// <summary>The gate a_ref names, finished first when its time has run out.</summary>
		private JsonObject Gate(JsonNode a_ref)
		{
			string id = a_ref == null ? null : (string)a_ref["m_timeGateDataID"];
			if (id == null || !(m_kept.Root[id] is JsonObject gate))
			{
				return null;
			}
			if (When(gate["m_eventExpireDateTime"]) < DateTime.UtcNow)
			{
				gate["m_state"] = FINISHED;
			}
			return gate;
		}

		private static JsonObject Participant(JsonObject a_gate, string a_handleId)
		{
			foreach (JsonNode participant in a_gate["m_participants"].AsArray())
			{
				if ((string)participant["m_userHandleID"] == a_handleId)
				{
					return participant.AsObject();
				}
			}
			return null;
		}

		private static JsonObject NewParticipant(string a_handleId, string a_guildId)
		{
			return new JsonObject
			{
				["m_userHandleID"] = a_handleId, ["m_userGuildID"] = a_guildId, ["m_earnedGuildPoints"] = 0,
				["m_nextSessionDateTime"] = Time(DateTime.MinValue), ["m_hasOpenSession"] = false, ["m_sessionKills"] = new JsonArray(),
			};
		}

		public JsonNode Service(Call a_call, string a_method)
		{
			JsonObject request = (a_call.Json() ?? new JsonObject()).AsObject();
			JsonObject gate = Gate(request["m_timeGateRef"]);
			bool open = gate != null && (int)gate["m_state"] == OPEN;
			string user = (string)(request["m_userHandleID"] ?? request["m_joinHandleID"]);
			JsonObject participant = gate == null || user == null ? null : Participant(gate, user);
			JsonObject answer;
			switch (a_method)
			{
				case "CreateTimeGate":
					answer = Create(request);
					break;
				case "GetTimeGateForPlayer":
					JsonObject mine = null;
					foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> kept in m_kept.Root)
					{
						JsonObject candidate = Gate(kept.Value["m_timeGateRef"]);
						if ((string)candidate["m_timeGateRef"]["m_ownerHandleID"] == (string)request["m_ownerHandleID"] && (int)candidate["m_state"] == OPEN)
						{
							mine = candidate;
						}
					}
					answer = new JsonObject { ["m_status"] = mine == null ? 0 : 1, ["m_timeGateData"] = mine == null ? null : mine["m_timeGateRef"].DeepClone() };
					break;
				case "GetTimeGate":
					answer = Answer(gate == null ? 2 : 3, gate);
					break;
				case "JoinTimeGate":
					int joined = gate == null ? 2 : !open ? 3 : participant != null ? 5 : gate["m_participants"].AsArray().Count >= (int)gate["m_participantLimit"] ? 4 : 1;
					if (joined == 1)
					{
						gate["m_participants"].AsArray().Add(NewParticipant(user, (string)request["m_joinGuildID"]));
					}
					answer = Answer(joined, gate);
					break;
				case "InviteTimeGate":
					int invited = gate == null ? 2 : !open ? 4 : (string)gate["m_timeGateRef"]["m_ownerHandleID"] != user ? 3 : 1;
					if (invited == 1)
					{
						foreach (string list in new[] { "m_kiFriendsToInvite", "m_facebookFriendsToInvite", "m_recFriendsToInvite" })
						{
							foreach (JsonNode friend in request[list] as JsonArray ?? new JsonArray())
							{
								gate["m_inviteData"][list.Replace("ToInvite", "Invited")].AsArray().Add((string)friend);
							}
						}
					}
					answer = Answer(invited, gate);
					break;
				case "StartTimeGateSession":
					int started = gate == null ? 1 : !open ? 2 : participant == null ? 3 : When(participant["m_nextSessionDateTime"]) > DateTime.UtcNow ? 4 : 0;
					if (started == 0)
					{
						participant["m_hasOpenSession"] = true;
					}
					answer = Answer(started, gate);
					break;
				case "SendTimeGateSession":
					int sent = gate == null ? 2 : !open ? 3 : participant == null ? 4 : 0;
					if (sent == 0)
					{
						int kills = (int)request["m_killsInSession"];
						participant["m_sessionKills"].AsArray().Add(kills);
						participant["m_hasOpenSession"] = false;
						participant["m_nextSessionDateTime"] = Time(DateTime.UtcNow.AddHours((double)gate["m_sessionIntervalHours"]));
						gate["m_totalKillsAcquired"] = (int)gate["m_totalKillsAcquired"] + kills;
						if ((int)gate["m_totalKillsAcquired"] >= (int)gate["m_totalKillsNeeded"])
						{
							gate["m_state"] = FINISHED;
						}
					}
					answer = Answer(sent, gate);
					break;
				case "ResetTimeGateSession":
					int reset = gate == null ? 2 : !open ? 3 : participant == null ? 4 : 1;
					if (reset == 1)
					{
						if ((bool)request["m_resetCooldown"])
						{
							participant["m_nextSessionDateTime"] = Time(DateTime.MinValue);
						}
						if ((bool)request["m_resetSessions"])
						{
							participant["m_sessionKills"] = new JsonArray();
						}
					}
					answer = Answer(reset, gate);
					break;
				case "CSRTimeGate":
					if (gate != null && open && (bool)request["m_forceComplete"])
					{
						gate["m_state"] = FINISHED;
					}
					answer = Answer(gate == null ? 2 : 1, gate);
					break;
				case "CSRSetTimeGateCleanUpTime":
					answer = new JsonObject { ["m_status"] = 1 };
					break;
				default:
					return null;
			}
			m_kept.Save();
			return answer;
		}

		private JsonObject Create(JsonObject a_request)
		{
			string owner = (string)a_request["m_ownerHandleID"];
			foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> kept in m_kept.Root)
			{
				JsonObject gate = Gate(kept.Value["m_timeGateRef"]);
				if ((string)gate["m_timeGateRef"]["m_ownerHandleID"] == owner && (int)gate["m_state"] == OPEN)
				{
					return Answer(0, gate);
				}
			}
			string id = Guid.NewGuid().ToString();
			JsonObject created = new JsonObject
			{
				["m_timeGateRef"] = new JsonObject { ["m_timeGateDataID"] = id, ["m_ownerHandleID"] = owner },
				["m_state"] = OPEN,
				["m_eventStartDateTime"] = Time(DateTime.UtcNow),
				["m_eventExpireDateTime"] = Time(DateTime.UtcNow.AddHours((double)a_request["m_totalTimeLimitHours"])),
				["m_totalKillsAcquired"] = 0,
				["m_rewardData"] = a_request["m_rewardData"]?.DeepClone(),
				["m_timeGateTID"] = (int)a_request["m_timeGateTID"],
				["m_totalKillsNeeded"] = (int)a_request["m_totalKillsNeeded"],
				["m_worldTID"] = (int)a_request["m_worldTID"],
				["m_miniBoss"] = (bool)a_request["m_miniBoss"],
				["m_inviteData"] = new JsonObject { ["m_kiFriendsInvited"] = new JsonArray(), ["m_facebookFriendsInvited"] = new JsonArray(), ["m_recFriendsInvited"] = new JsonArray() },
				["m_participants"] = new JsonArray(NewParticipant(owner, (string)a_request["m_ownerGuildID"])),
				["m_participantLimit"] = (int)a_request["m_participantLimit"],
				["m_sessionIntervalHours"] = (double)a_request["m_sessionIntervalHours"],
			};
			m_kept.Root[id] = created;
			return Answer(6, created);
		}
	}
}
