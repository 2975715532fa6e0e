/*
 * Defines the data shapes for a time-gate event. Request classes carry a TimeGateRef plus user
 * handle and guild IDs, and response classes return a status enum with a TimeGateDataClient
 * snapshot. The snapshot combines participants, invite lists and reward data. Participant records
 * work out kill totals from a per-session kill list. Each type has public fields and a
 * parameterless constructor, and most request and response types override ToString to put their
 * key fields on one line.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ZenvaTor
{
	/// <summary>
	/// Holds one participant's record. Each entry in m_sessionKills is the kill count of one
	/// finished session, and both getters below derive their values from that list.
	/// </summary>
	public class TimeGateParticipantData
	{
		public string m_userHandleID;
		public string m_userGuildID;
		public int m_earnedGuildPoints;
		public DateTime m_nextSessionDateTime;
		public bool m_hasOpenSession;
		/// <summary>
		/// Starts as an empty list, but the field can be set to null, so both getters check for
		/// null before looping.
		/// </summary>
		public List<int> m_sessionKills = new List<int>();

		public TimeGateParticipantData() {}

		/// <summary>
		/// ToUniversalTime returns a Utc value unchanged and converts Local or Unspecified values
		/// as if they were local time, so the stored Kind decides the result.
		/// </summary>
		public DateTime NextSessionTime { get { return m_nextSessionDateTime.ToUniversalTime(); } }

		/// <summary>
		/// Sums every session entry: [3, 5, 2] gives 10. A null or empty list gives 0.
		/// </summary>
		public int TotalKills 
		{
			get
			{
				int total = 0;
				if (m_sessionKills != null)
				{
					for (int i=0; i < m_sessionKills.Count; ++i)
					{
						total += m_sessionKills[i];
					}
				}
				return total;
			}
		}

		/// <summary>
		/// Returns the largest single session count: [3, 5, 2] gives 5. The result starts at 0, so
		/// a null, empty or all-negative list gives 0.
		/// </summary>
		public int BestKillStreak
		{
			get
			{
				int bestTotal = 0;
				if (m_sessionKills != null)
				{
					for (int i=0; i < m_sessionKills.Count; ++i)
					{
						int sessionTotal = m_sessionKills[i];
						if (sessionTotal > bestTotal)
						{
							bestTotal = sessionTotal;
						}
					}
				}
				return bestTotal;
			}
		}
	}

	public class TimeGateInviteData
	{
		/// <summary>
		/// Holds three separate lists of invited handles, one per invitation source.
		/// </summary>
		public List<string> m_kiFriendsInvited = new List<string>();
		public List<string> m_facebookFriendsInvited = new List<string>();
		public List<string> m_recFriendsInvited = new List<string>();

		public TimeGateInviteData() {}

		/// <summary>
		/// Adds the three list counts with no null checks, so every list must be non-null. A handle
		/// present in two lists is counted twice.
		/// </summary>
		public int GetTotalInvites()
		{
			return m_kiFriendsInvited.Count + m_facebookFriendsInvited.Count + m_recFriendsInvited.Count;
		}

		/// <summary>
		/// Checks the lists in order and returns on the first match. List Contains uses default
		/// string equality, which is ordinal and case-sensitive.
		/// </summary>
		public bool HasInvitedUser(string m_handleID)
		{
			if (m_kiFriendsInvited.Contains(m_handleID)) { return true; }
			if (m_facebookFriendsInvited.Contains(m_handleID)) { return true; }
			if (m_recFriendsInvited.Contains(m_handleID)) { return true; }

			return false;
		}
	}

	public class TimeGateRewardData
	{
		public class Reward
		{
			public string m_rewardID;
			public int m_quantity;

			public Reward() {}
		}

		/// <summary>
		/// Pairs a reward with the number of kills needed to unlock it.
		/// </summary>
		public class RewardProgress
		{
			public Reward m_reward;
			public int m_killsRequired;

			public RewardProgress() {}
		}

		/// <summary>
		/// Each category reward matches the handle field and, where present, the count field of the
		/// same category below.
		/// </summary>
		public Reward m_rewardMostTotalKills;
		public Reward m_rewardLongestKillStreak;
		public Reward m_rewardLastKill;

		public string m_handleIDMostTotalKills;
		public string m_handleIDLongestKillStreak;
		public string m_handleIDLastKill;

		public int m_mostTotalKills;
		public int m_longestKillStreak;

		/// <summary>
		/// Starts empty, and any number of kill-threshold rewards can be added.
		/// </summary>
		public List<RewardProgress> m_rewardProgress = new List<RewardProgress>();

		public TimeGateRewardData() {}
	}

	public class TimeGateDataClient
	{
		/// <summary>
		/// The explicit numbers fix each state's integer value, so reordering the names does not
		/// change them. A new instance defaults to OPEN (0).
		/// </summary>
		public enum EventState
		{
			OPEN = 0,
			CLOSED = 1,
			WAITING_TO_COMPLETE = 2,
			FINISHED = 3,
		}

		public TimeGateRef m_timeGateRef;
		public EventState m_state;
		public DateTime m_eventStartDateTime;
		public DateTime m_eventExpireDateTime;
		public int m_totalKillsAcquired;

		public TimeGateRewardData m_rewardData;

		public int m_timeGateTID;
		public int m_totalKillsNeeded;
		public int m_worldTID;
		public bool m_miniBoss;

		public TimeGateInviteData m_inviteData;
		public List<TimeGateParticipantData> m_participants = new List<TimeGateParticipantData>();

		public TimeGateDataClient() {}

		/// <summary>
		/// Both properties follow the same Kind-dependent UTC conversion as NextSessionTime.
		/// </summary>
		public DateTime EventStartTime { get { return m_eventStartDateTime.ToUniversalTime(); } }
		public DateTime EventExpireTime { get { return m_eventExpireDateTime.ToUniversalTime(); } }

		/// <summary>
		/// Prints "&lt;null&gt;" for a missing participant list or invite data instead of throwing.
		/// The expire time printed is the raw field, not the UTC property.
		/// </summary>
		public override string ToString()
		{
			string particpantCount = (m_participants != null ? m_participants.Count.ToString() : "<null>");
			string invitedCount = (m_inviteData != null ? m_inviteData.GetTotalInvites().ToString() : "<null>");
			return string.Format("TimeGateDataClient - Ref[{0}] State[{1}] Expire[{2}] Kills[{3}] Parts[{4}] Invites[{5}] TID[{6}] World[{7}]", 
				m_timeGateRef, m_state, m_eventExpireDateTime, m_totalKillsAcquired, particpantCount, invitedCount, m_timeGateTID, m_worldTID);
		}
	}

	public class CreateTimeGateRequest
	{
		public string m_ownerHandleID;
		public string m_ownerHandleName;
		public string m_ownerGuildID;
		public int m_timeGateTID;
		/// <summary>
		/// Both durations are fractional hours, so 1.5 means 90 minutes.
		/// </summary>
		public float m_totalTimeLimitHours;
		public float m_sessionIntervalHours;
		public int m_totalKillsNeeded;
		public int m_participantLimit;
		public int m_worldTID;
		public bool m_miniBoss;
		public TimeGateRewardData m_rewardData;

		public CreateTimeGateRequest() {}

		public override string ToString()
		{
			return string.Format("CreateTimeGateRequest - Owner[{0}] TotalHours[{1}] SessionInterval[{2}] KillsNeeded[{3}] PartLimit[{4}] ID[{5}] World[{6}]", 
				m_ownerHandleID, m_totalTimeLimitHours, m_sessionIntervalHours, m_totalKillsNeeded, m_participantLimit, m_timeGateTID, m_worldTID);
		}
	}

	public class GetTimeGateForPlayerRequest
	{
		public string m_ownerHandleID;

		public GetTimeGateForPlayerRequest() { }

		public override string ToString()
		{
			return string.Format("CreateTimeGateRequest - Owner[{0}]", m_ownerHandleID);
		}
	}

	public class JoinTimeGateRequest
	{
		public TimeGateRef m_timeGateRef;
		public string m_joinHandleID;
		public string m_joinGuildID;

		public JoinTimeGateRequest() {}

		public override string ToString()
		{
			return string.Format("JoinTimeGateRequest - Ref[{0}] Join[{1}]", m_timeGateRef, m_joinHandleID);
		}
	}

	public class InviteTimeGateRequest
	{
		public TimeGateRef m_timeGateRef;
		public string m_userHandleID;
		/// <summary>
		/// These lists match the three source lists in TimeGateInviteData. ToString prints only
		/// their counts, so the lists must be non-null when it is called.
		/// </summary>
		public List<string> m_kiFriendsToInvite = new List<string>();
		public List<string> m_facebookFriendsToInvite = new List<string>();
		public List<string> m_recFriendsToInvite = new List<string>();

		public InviteTimeGateRequest() {}

		public override string ToString()
		{
			return string.Format("InviteTimeGateRequest - Ref[{0}] User[{1}] KIFriends[{2}] FBFriends[{3}] RecFriends[{4}]",
				m_timeGateRef, m_userHandleID, m_kiFriendsToInvite.Count, m_facebookFriendsToInvite.Count, m_recFriendsToInvite.Count);
		}
	}

	public class GetTimeGateRequest
	{
		public TimeGateRef m_timeGateRef;
		public string m_userHandleID;
		public string m_userGuildID;

		public GetTimeGateRequest() {}

		public override string ToString()
		{
			return string.Format("GetTimeGateRequest - Ref[{0}]", m_timeGateRef);
		}
	}

	public class StartTimeGateSessionRequest
	{
		public TimeGateRef m_timeGateRef;
		public string m_userHandleID;
		public string m_userGuildID;

		public StartTimeGateSessionRequest() {}

		public override string ToString()
		{
			return string.Format("StartTimeGateSessionRequest - Ref[{0}] User[{1}]", m_timeGateRef, m_userHandleID);
		}
	}

	public class SendTimeGateSessionRequest
	{
		public TimeGateRef m_timeGateRef;
		public string m_userHandleID;
		public string m_userGuildID;
		public int m_killsInSession;

		public SendTimeGateSessionRequest() {}

		public override string ToString()
		{
			return string.Format("SendTimeGateSessionRequest - Ref[{0}] User[{1}] KillsInSession[{2}]", m_timeGateRef, m_userHandleID, m_killsInSession);
		}
	}

	public class ResetTimeGateSessionRequest
	{
		public TimeGateRef m_timeGateRef;
		public string m_userHandleID;
		/// <summary>
		/// The two flags are independent, so a request can reset the cooldown, the sessions, both
		/// or neither.
		/// </summary>
		public bool m_resetCooldown;
		public bool m_resetSessions;

		public ResetTimeGateSessionRequest() {}

		public override string ToString()
		{
			// m_resetSessions is printed under the label ResetKills.
			return string.Format("ResetTimeGateSessionRequest - Ref[{0}] User[{1}] ResetCooldown[{2}] ResetKills[{3}]", m_timeGateRef, m_userHandleID, m_resetCooldown, m_resetSessions);
		}
	}

	public class CSRTimeGateCleanUpRequest
	{
		/// <summary>
		/// The span is given as three separate integer parts.
		/// </summary>
		public int m_days;
		public int m_hours;
		public int m_minutes;

		public CSRTimeGateCleanUpRequest() {}

		public override string ToString()
		{
			return string.Format("CSRTimeGateCleanUpRequest - Days[{0}] Hours[{1}] Minutes[{2}]", m_days, m_hours, m_minutes);
		}
	}

	public class CSRTimeGateRequest
	{
		public TimeGateRef m_timeGateRef;
		public string m_userHandleID;
		/// <summary>
		/// When false, the request only names the gate and user without forcing completion.
		/// </summary>
		public bool m_forceComplete;

		public CSRTimeGateRequest() {}

		public override string ToString()
		{
			return string.Format("CSRTimeGateRequest - Ref[{0}] User[{1}] ForceComplete[{2}]", m_timeGateRef, m_userHandleID, m_forceComplete);
		}
	}

	public class CreateTimeGateResponse
	{
		/// <summary>
		/// Success is 6, not 0, so a freshly constructed response defaults to
		/// TIMEGATE_FOR_USER_ALREADY_ACTIVE until m_status is set.
		/// </summary>
		public enum Status 
		{
			TIMEGATE_FOR_USER_ALREADY_ACTIVE = 0,
			TIMEGATE_COULD_NOT_ADD_OWNER = 1,
			TIMEGATE_COULD_NOT_SAVE_ASYNC = 2,
			TIMEGATE_COULD_NOT_SAVE_ID_NULL = 3,
			TIMEGATE_COULD_NOT_SAVE_RESPONSE_NULL = 4,
			TIMEGATE_COULD_NOT_SAVE_STATUS_INVALID = 5,
			TIMEGATE_CREATE_SUCCESSFUL = 6,
			TIMEGATE_NO_RESPONSE_DATA_RECEIVED = 7,
			TIMEGATE_RESPONSE_DATA_EMPTY = 8,
			TIMEGATE_COULD_NOT_LOAD = 9,
		}

		public Status m_status;
		public TimeGateDataClient m_timeGateData;

		public CreateTimeGateResponse() {}

		public override string ToString()
		{
			return string.Format("CreateTimeGateResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData);
		}
	}

	public class GetTimeGateForPlayerResponse
	{
		public enum Status 
		{
			/// <summary>
			/// Zero is the default, so an unset response reads as non-active.
			/// </summary>
			TIMEGATE_NON_ACTIVE = 0,
			TIMEGATE_ACTIVE = 1,
		}

		public Status m_status;
		/// <summary>
		/// Despite its name, this field carries only a TimeGateRef and not a full
		/// TimeGateDataClient. ToString prints an empty string when it is null.
		/// </summary>
		public TimeGateRef m_timeGateData;

		public GetTimeGateForPlayerResponse() { }

		public override string ToString()
		{
			return string.Format("CreateTimeGateResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData == null ? string.Empty : m_timeGateData.ToString());
		}
	}

	public class JoinTimeGateResponse
	{
		public enum Status
		{
			/// <summary>
			/// ERROR is 0, so a response whose status was never set reads as ERROR.
			/// </summary>
			ERROR = 0,
			SUCCESS = 1,
			FAIL_INVALID = 2,
			FAIL_COMPLETE = 3,
			FAIL_FULL = 4,
			FAIL_ALREADY_JOINED = 5,
		}

		public Status m_status;
		public TimeGateDataClient m_timeGateData;

		public JoinTimeGateResponse() {}

		public override string ToString()
		{
			return string.Format("JoinTimeGateResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData);
		}
	}

	public class InviteTimeGateResponse
	{
		public enum Status
		{
			/// <summary>
			/// As with the join response, the zero value is ERROR, which is the default for an
			/// unset m_status.
			/// </summary>
			ERROR = 0,
			SUCCESS = 1,
			FAIL_INVALID = 2,
			FAIL_NOT_OWNER = 3,
			FAIL_COMPLETE = 4,
			FAIL_FULL = 5,
			FAIL_ALREADY_INVITED = 6,
		}

		public Status m_status;
		/// <summary>
		/// Holds the gate snapshot, which ToString formats through TimeGateDataClient.ToString when
		/// it is not null.
		/// </summary>
		public TimeGateDataClient m_timeGateData;

		public InviteTimeGateResponse() {}

		public override string ToString()
		{
			return string.Format("InviteTimeGateResponse - Status[{0}] Client[{1}]", m_status, m_timeGateData);
		}
	}
}
