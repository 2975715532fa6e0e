/*
 * Runs one saved mission arc. StartArc resolves the arc asset, builds one MissionProgress per
 * mission, and starts the missions either as a set or one at a time. ProcessEvent then routes each
 * game event to the started missions, matching it by name against their dialog sets and goals.
 * Goal completion rolls up into mission completion, and once every mission counts as done, into
 * arc completion. FinishMission collects a finished mission, runs its results, and may start the
 * next mission or finish the arc. State changes are reported through static events, and several
 * methods re-enter ProcessEvent with synthetic start, completed, incomplete and finished events,
 * so one call can cascade through several missions.
 */
using System;
using System.Collections.Generic;
using Platform.Analytics;
using Platform.Logging;
using Platform.TimeUtility;
using UnityEngine;

namespace Platform.MissionSystem
{
	/// <summary>
	/// MissionInstance is the instance of mission within the mission engine. 
	/// </summary>
	[Serializable, PropertyFlags(PropertyFlags.PF_SAVE)]
	public class MissionInstance
	{
		public delegate void OnGoalState(MissionInstance a_pInstance, MissionProgress a_pMission, GoalProgress a_pProgress);
		public delegate void OnMissionState(MissionInstance a_pInstance, MissionProgress a_pMission);
		public delegate void OnMissionArcState(MissionInstance a_pInstance);
		public delegate void OnDialog(MissionInstance a_pInstance, MissionProgress a_pMission, DialogSet a_pDialog);

		/// <summary>
		/// Static, so one subscriber hears every instance; the instance is passed as the first
		/// argument to tell them apart.
		/// </summary>
		public static event OnGoalState sm_OnGoalState;
		public static event OnMissionState sm_OnMissionState;
		public static event OnMissionArcState sm_OnMissionArcState;
		/// <summary>
		/// This is a plain delegate field rather than an event, so outside code can also assign or
		/// invoke it directly; it fires from ProcessEvent when a matching dialog set's requirements
		/// pass.
		/// </summary>
		public static OnDialog sm_OnDialog;

		public MissionArcAsset missionArc { get { return m_MissionArc; } }

		/// <summary>
		/// Serialized asset reference; the runtime MissionArc in m_pMissionArc is resolved from it
		/// in StartArc and again in OnPostLoad, since that field is marked PF_NONE.
		/// </summary>
		[SerializeField] protected MissionArcAsset m_MissionArc;
		protected bool m_bActive;
		protected bool m_bDaily;
		protected bool m_bCompleted;
		protected bool m_bFailed;
		/// <summary>
		/// Epoch seconds at StartArc; GetSecondsRemaining measures the time limit from here.
		/// </summary>
		protected double m_dStartTime;

		[PropertyFlags(PropertyFlags.PF_NONE)]
		private int m_ArcTimer = 0;

		/// <summary>
		/// One entry per mission, in the arc's mission order; LINEAR arcs rely on that order to
		/// pick the next mission.
		/// </summary>
		protected List<MissionProgress> m_MissionProgress = new List<MissionProgress>();
		[PropertyFlags(PropertyFlags.PF_NONE)]
		protected MissionArc m_pMissionArc;
		
		public MissionInstance ()
		{

		}

		public MissionInstance(MissionArcAsset a_pMissionArc)
		{
			m_MissionArc = a_pMissionArc;
			// OnPostLoad unsubscribes itself after one run; the parameterless constructor does not
			// subscribe at all.
			AchievementsManger.Instance().mEventLoadComplete += OnPostLoad;
		}

		public bool IsActive()
		{
			return m_bActive;
		}

		public bool IsDaily()
		{
			return m_bDaily;
		}

		public bool IsCompleted()
		{
			return m_bCompleted;
		}

		public bool IsFailed()
		{
			return m_bFailed;
		}

		public MissionArc GetMissionArc()
		{
			return m_pMissionArc;
		}

		public MissionProgress[] GetMissionProgress()
		{
			// ToArray copies the list but not the MissionProgress objects, so callers still share
			// them and can change them.
			return m_MissionProgress.ToArray();
		}

		public int GetSecondsRemaining()
		{
			if(m_pMissionArc != null && m_pMissionArc.timeLimit > 0)
			{
				// timeLimit is in minutes. A start of 1000 with a 5-minute limit gives a deadline
				// of 1300, so at 1120 this returns 180, and after 1300 it clamps to 0; the int
				// cast drops fractions. No arc or no limit returns -1.
				double dTimeRemaining = m_dStartTime + m_pMissionArc.timeLimit*60 - TimeUtils.EpochSeconds();
				if(dTimeRemaining < 0.0)
				{
					dTimeRemaining = 0.0;
				}

				return (int) dTimeRemaining;
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Does nothing while already active. Flags are reset and the arc-state event fires before
		/// requirements are tested, so a failing arc is reported first as active and then, through
		/// FailMissionArc, as failed and stopped.
		/// </summary>
		public virtual void StartArc(EventParticipant a_pParticipant)
		{
			if(m_bActive == false)
			{
				m_bActive = true;

				m_pMissionArc = m_MissionArc.GetAsset<MissionArc>();
				if(m_pMissionArc == null)
				{
					throw new Exception("m_pMissionArc is null.");
				}

				if(m_pMissionArc.missions.Length <= 0)
				{
					throw new Exception("m_pMissionArc has no missions.");
				}

				m_bCompleted = false;
				m_bFailed = false;
				m_bDaily = m_pMissionArc.repeatType == RepeatType.DAILY;
				m_dStartTime = TimeUtils.EpochSeconds();

				if(sm_OnMissionArcState != null)
				{
					sm_OnMissionArcState(this);
				}

				if(m_pMissionArc.requirements.TestRequirement(a_pParticipant))
				{
					if(m_pMissionArc.timeLimit > 0)
					{
						StartArcTimer();
					}
					else
					{
						// Clears any timer id left over from an earlier timed run.
						StopArcTimer();
					}

					InitMissionProgress(a_pParticipant);
				}
				else
				{
					Logger.LogStatus("MissionInstance", "Mission arc requirements failed.");
					FailMissionArc();
				}
			}
		}

		/// <summary>
		/// Leaves m_bCompleted and m_bFailed as they are, so listeners can still read the outcome
		/// after the arc stops.
		/// </summary>
		public void StopArc()
		{
			if(m_bActive)
			{
				m_bActive = false;
				StopArcTimer();

				if(sm_OnMissionArcState != null)
				{
					sm_OnMissionArcState(this);
				}
			}
		}

		/// <summary>
		/// Collects every completed but uncollected mission, then runs the arc's own results and
		/// stops the arc. Returns false while inactive, before the arc counts as completed, or when
		/// any collection fails.
		/// </summary>
		public virtual bool FinishArc(EventParticipant a_pParticipant)
		{
			if(m_bActive == false)
			{
				return false;
			}

			if(m_bCompleted == false)
			{
				return false;
			}

			// FinishMission can call back into FinishArc once all missions are collected; the
			// m_bActive check after the loop stops arc results running twice.
			foreach(MissionProgress pMission in m_MissionProgress)
			{
				if(pMission.completed == true && pMission.collected == false)
				{
					if(FinishMission(pMission, a_pParticipant) == false)
					{
						return false;
					}
				}
			}

			if(m_bActive == false)
			{
				return true;
			}

			if(m_pMissionArc != null)
			{
				m_pMissionArc.results.RunResults(a_pParticipant);
			}

			StopArc();

			return true;
		}

		public bool ProcessEvent(IMissionEvent a_pEvent, EventParticipant a_pParticipant)
		{
			if(m_bActive == false)
			{
				return false;
			}

			// The participant's GoalProgressData is created on first use and reused afterwards;
			// its progress field is repointed at each matching goal below.
			GoalProgressData pProgressData = a_pParticipant.GetDataByType<GoalProgressData>();
			if(pProgressData == null)
			{
				pProgressData = new GoalProgressData();
				a_pParticipant.AddData(pProgressData);
			}

			int nCompleted = 0;
			foreach(MissionProgress pMissionProgress in m_MissionProgress)
			{
				// Unstarted missions neither receive events nor count toward nCompleted, so the
				// arc cannot complete while any mission is unstarted.
				if(pMissionProgress.started == false)
				{
					continue;
				}

				// Collected missions count as done without being evaluated again.
				if(pMissionProgress.collected == true)
				{
					nCompleted++;
					continue;
				}

				Mission pMission = pMissionProgress.mission;
				if(pMission == null)
				{
					throw new Exception("pMission is null.");
				}

				if(pMission.dialogSets != null)
				{
					foreach(DialogSet pDialog in pMission.dialogSets)
					{
						if(pDialog.dialogEvent == a_pEvent.GetEventName())
						{
							if(pDialog.requirements.TestRequirement(a_pParticipant))
							{
								Logger.LogStatus("MissionInstance", "DialogSet triggered by event.");
								if(sm_OnDialog != null)
								{
									sm_OnDialog(this, pMissionProgress, pDialog);
								}
							}
						}
					}
				}

				bool bAllCompleted = true;
				if(pMission.goals != null)
				{
					// Goal progress is matched to goals by index, so both lists must keep the same
					// length and order.
					if(pMissionProgress.goalProgress.Count != pMission.goals.Length)
					{
						throw new Exception("Goal progress and goal mismatch!");
					}

					for(int nIdx = 0; nIdx < pMission.goals.Length; nIdx++)
					{
						Goal pGoal = pMission.goals[nIdx];
						GoalProgress pGoalProgress = pMissionProgress.goalProgress[nIdx];

						if(pGoal.eventID == a_pEvent.GetEventName())
						{
							pProgressData.progress = pGoalProgress;

							// The requirement test runs while pProgressData.progress points at
							// this goal's progress. Its return value is ignored, and completion is
							// judged afterwards from eventCount alone; for example, 2 of 3
							// required events leaves the goal incomplete.
							pGoal.requirements.TestRequirement(a_pParticipant);

							pGoalProgress.completed = pGoalProgress.eventCount >= pGoal.eventCount;

							if(sm_OnGoalState != null)
							{
								sm_OnGoalState(this, pMissionProgress, pGoalProgress);
							}
						}

						// bAllCompleted stays true for a mission with no goals, so such a mission
						// completes on the first event it sees.
						if(bAllCompleted == true && pGoalProgress.completed == false)
						{
							bAllCompleted = false;
						}
					}
				}

				// Completion can go both ways: a goal that drops below its count moves a
				// completed, uncollected mission back to incomplete. Both branches re-enter
				// ProcessEvent with their own event.
				if(pMissionProgress.completed == false && bAllCompleted == true)
				{
					CompleteMission(pMissionProgress, a_pParticipant);
				}
				else if(pMissionProgress.completed == true && bAllCompleted == false)
				{
					IncompleteMission(pMissionProgress, a_pParticipant);
				}

				if(pMissionProgress.completed == true)
				{
					nCompleted += 1;
				}
			}

			// Fires only on a change. Example: three missions, one collected and two completed,
			// give nCompleted 3, which equals the count and marks the arc completed.
			if(m_bCompleted == false && nCompleted == m_MissionProgress.Count)
			{
				m_bCompleted = true;
				UpdateMissionArcState();
			}
			else if(m_bCompleted == true && nCompleted < m_MissionProgress.Count)
			{
				m_bCompleted = false;

				if(sm_OnMissionArcState != null)
				{
					sm_OnMissionArcState(this);
				}
			}

			return true;
		}

		protected void UpdateMissionArcState()
		{
			if(sm_OnMissionArcState != null)
			{
				sm_OnMissionArcState(this);
			}
		}

		public bool FinishMission(MissionProgress a_pProgress, EventParticipant a_pParticipant)
		{
			if(a_pProgress.completed == false)
			{
				return false;
			}

			if(a_pProgress.collected == true)
			{
				return false;
			}
			
			// Runs while the mission is still uncollected, so goals in this same mission that wait
			// on the finished event are still evaluated.
			ProcessEvent(new MissionFinished(), a_pParticipant);

			Singleton<Analytics.Analytics>.Instance().LogEvent("ACHIEVEMENTSTATUSUPDATE_V2", 
			                                        a_pProgress.mission.missionID,
			                                        "Complete");

			a_pProgress.collected = true;
			a_pProgress.mission.results.RunResults(a_pParticipant);

			if(sm_OnMissionState != null)
			{
				sm_OnMissionState(this, a_pProgress);
			}

			if(m_pMissionArc == null)
			{
				Logger.LogError("MissionInstance", "MissionArc is null!");
			}
			else if(m_pMissionArc.arcType == ArcType.LINEAR)
			{
				// Only the first unstarted mission is tried; if its requirements fail, the whole
				// arc fails.
				foreach(MissionProgress pMission in m_MissionProgress)
				{
					if(pMission.started == false)
					{
						if(StartMission(pMission, a_pParticipant) == false)
						{
							Logger.LogStatus("MissionInstance", "Failed to start next mission in linear arc.");
							FailMissionArc();
						}
						break;
					}
				}
			}

			// FinishArc repeats its own checks, so this call does nothing unless the arc is active
			// and already marked completed.
			bool bArcCompleted = true;
			foreach(MissionProgress pMission in m_MissionProgress)
			{
				if(pMission.collected == false)
				{
					bArcCompleted = false;
					break;
				}
			}

			if(bArcCompleted == true)
			{
				FinishArc(a_pParticipant);
			}

			return true;
		}

		/// <summary>
		/// Rebuilds state that is not saved. It resolves the arc again, relinks each goal progress
		/// to its goal by goalID, and restarts the timer for whatever time remains, which is 0 once
		/// the deadline has passed.
		/// </summary>
		private void OnPostLoad()
		{
			if(m_bActive == true)
			{
				// Reload mission arc
				m_pMissionArc = m_MissionArc.GetAsset<MissionArc>();
				if(m_pMissionArc == null)
				{
					throw new Exception("m_pMissionArc is null.");
				}

				// Reinit missions
				foreach(MissionProgress pProgress in m_MissionProgress)
				{
					foreach(GoalProgress pGoalProgress in pProgress.goalProgress)
					{
						pGoalProgress.goal = pProgress.mission.FindGoal(pGoalProgress.goalID);
					}
				}

				if(m_pMissionArc.timeLimit > 0)
				{
					StartArcTimer();
				}
			}

			// Unsubscribes whether or not the arc was active, so this handler runs once per
			// instance.
			AchievementsManger.Instance().mEventLoadComplete -= OnPostLoad;
		}

		protected virtual bool StartMission(MissionProgress a_pProgress, EventParticipant a_pParticipant)
		{
			if(m_bActive == false)
			{
				return false;
			}

			if(a_pProgress.started == true)
			{
				return false;
			}

			// Returns false with no side effects when the arc is inactive, the mission is already
			// started, or its requirements fail.
			if(a_pProgress.mission.requirements.TestRequirement(a_pParticipant) == false)
			{
				return false;
			}

			Singleton<Analytics.Analytics>.Instance().LogEvent("ACHIEVEMENTSTATUSUPDATE_V2", 
			                                        a_pProgress.mission.missionID,
			                                        "Start");

			a_pProgress.started = true;

			if(sm_OnMissionState != null)
			{
				sm_OnMissionState(this, a_pProgress);
			}

			// Dispatching the start event right away lets goals keyed on it count at once.
			ProcessEvent(new MissionStart(), a_pParticipant);

			return true;
		}

		protected virtual void CompleteMission(MissionProgress a_pProgress, EventParticipant a_pParticipant)
		{
			if(m_bActive == true)
			{
				// Marked complete before the notifications, so listeners and the re-entrant
				// ProcessEvent see the new state.
				a_pProgress.completed = true;

				/// Fire event to tutorial system to check if we need to do anything about this achievement being
				/// set to complete.
				EverClickerTutorialManager.Instance.PostTrigger( null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ACHIEVEMENT_COMPLETED );

				if(MissionInstance.sm_OnMissionState != null)
				{
					MissionInstance.sm_OnMissionState(this, a_pProgress);
				}

				ProcessEvent(new MissionCompleted(), a_pParticipant);
			}
		}

		protected void IncompleteMission(MissionProgress a_pProgress, EventParticipant a_pParticipant)
		{
			if(m_bActive == true)
			{
				a_pProgress.completed = false;

				if(sm_OnMissionState != null)
				{
					sm_OnMissionState(this, a_pProgress);
				}

				ProcessEvent(new MissionIncomplete(), a_pParticipant);
			}
		}

		private void InitMissionProgress(EventParticipant a_pParticipant)
		{
			if(m_bActive == true)
			{
				if(m_pMissionArc == null)
				{
					throw new Exception("m_pMissionArc is null.");
				}

				// Any previous progress is discarded, so a restarted arc begins from scratch.
				m_MissionProgress.Clear();
				foreach(Mission pMission in m_pMissionArc.missions)
				{
					m_MissionProgress.Add(new MissionProgress(pMission));
				}

				if(m_MissionProgress.Count == 0)
				{
					throw new Exception("No mission progress in mission arc.");
				}

				if(m_pMissionArc.arcType == ArcType.SET)
				{
					bool bStarted = false;
					foreach(MissionProgress pProgress in m_MissionProgress)
					{
						// Uses |= rather than ||, so every mission is attempted even after one has
						// started; the arc fails only when none could start.
						bStarted |= StartMission(pProgress, a_pParticipant);
					}

					if(bStarted == false)
					{
						Logger.LogStatus("MissionInstance", "Failed to start any mission in set.");
						FailMissionArc();
					}
				}
				else if(m_pMissionArc.arcType == ArcType.LINEAR)
				{
					// LINEAR arcs start only the first mission here; FinishMission starts the rest
					// one at a time.
					if(StartMission(m_MissionProgress[0], a_pParticipant) == false)
					{
						Logger.LogStatus("MissionInstance", "Failed to start first mission in linear arc.");
						FailMissionArc();
					}
				}
			}
		}

		private void StartArcTimer()
		{
			// Kills any running timer first, so only one id is ever held.
			StopArcTimer();

			TimerWheel pTimerWheel = Singleton<TimerWheel>.Instance();
			m_ArcTimer = pTimerWheel.AddTimer(GetSecondsRemaining(), false, false, OnArcTimer, null);
		}

		private void StopArcTimer()
		{
			if(m_ArcTimer != 0)
			{
				TimerWheel pTimerWheel = Singleton<TimerWheel>.Instance();
				pTimerWheel.KillTimer(m_ArcTimer);
				m_ArcTimer = 0;
			}
		}

		private void OnArcTimer(TimerWheel.Timer a_pTimer)
		{
			Logger.LogStatus("MissionInstance", "Time limit exceeded.");
			// Fires once the deadline passes; FailMissionArc does nothing if the arc has already
			// stopped.
			FailMissionArc();
		}

		/// <summary>
		/// Sets m_bFailed and raises the arc-state event before StopArc, so listeners first see it
		/// failed but still active, then inactive. m_bFailed is cleared when StartArc starts the arc again.
		/// </summary>
		private void FailMissionArc()
		{
			if(m_bActive == true)
			{
				m_bFailed = true;

				Logger.LogStatus("MissionInstance", string.Format("MissionArc {0} failed.", m_pMissionArc.displayName.Text));
				
				if(sm_OnMissionArcState != null)
				{
					sm_OnMissionArcState(this);
				}

				StopArc();
			}
		}
	}
}
