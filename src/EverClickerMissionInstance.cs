using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform.MissionSystem;
using Platform.Login.AuthV1;


/// <summary>
/// Specialized mission instance for EverClicker.
/// </summary>
[System.Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class EverClickerMissionInstance : MissionInstance
{
	//--------------------------------------------------
	// Private members
	//--------------------------------------------------
	private MissionProgress m_activeMissionProgress = null;
	/// <summary>
	/// Holds the id returned by GameUtils.AddRunnable while a delayed update is queued; null means
	/// none is pending, so at most one is queued at a time.
	/// </summary>
	private string m_updateCoroutine = null;

	//--------------------------------------------------
	// Public
	//--------------------------------------------------

	/// <summary>
	/// Add parameterless constructor for 
	/// serialization
	/// </summary>
	public EverClickerMissionInstance()
	{
	}

	/// <summary>
	/// Initialize from the MissionArc
	/// </summary>
	public EverClickerMissionInstance(MissionArcAsset a_missionArc)
		: base(a_missionArc)
	{}

	public List<MissionProgress> Progress { get { return m_MissionProgress; } }

	public bool AchievementAwardPending
	{
		get;
		set;
	}

	public bool Active
	{
		get { return m_bActive; }
		set { m_bActive = value; }
	}

	public float PercentComplete
	{
		get;
		private set;
	}

	public long ProgressComplete
	{
		// Reads only the first requirement of the active mission, so it needs an active mission
		// with an EverClickerRequirement at index 0, or it throws.
		get { return ((EverClickerRequirement)(m_activeMissionProgress.mission.requirements.m_requirements[0])).ProgressComplete; }
	}

	public long ProgressTotal
	{
		get { return ((EverClickerRequirement)(m_activeMissionProgress.mission.requirements.m_requirements[0])).ProgressTotal; }
	}

	public MissionProgress ActiveMissionProgress { get { return m_activeMissionProgress; } }

	public int ArcAssetID
	{
		get { return missionArc.m_pAsset.ArcID; }
	}

	/// <summary>
	/// The stat is attached to the participant before the base start runs, because the base start
	/// tests the requirement and that test reads the attached stat.
	/// </summary>
	protected override bool StartMission(MissionProgress a_pProgress, EventParticipant a_pParticipant)
	{
		m_activeMissionProgress = a_pProgress;
		SetStat(a_pProgress, a_pParticipant);

		// if the path was already complete we need to show the UI popup
		if (base.StartMission(a_pProgress, a_pParticipant))
		{
			SetAchievementRewardPending(a_pProgress);
		}
		else
		{
			// Percent is only refreshed when the mission is not yet met; a met mission raises the
			// reward popup instead.
			PercentComplete = ((EverClickerRequirement)(a_pProgress.mission.requirements.m_requirements[0])).PercentComplete();
		}

		// always do this
		a_pProgress.started = true;
		// Always reports success, even when the base start returned false.
		return true;
	}

	protected void SetActiveMission(MissionProgress a_pProgress)
	{
		m_activeMissionProgress = a_pProgress;
	}

	protected override void CompleteMission(MissionProgress a_pProgress, EventParticipant a_pParticipant)
	{
		base.CompleteMission(a_pProgress, a_pParticipant);
		// Posts after the base completion has run, using the mission's display name as both title
		// and message text.
		PostAchievemnetToSocialNetworks(a_pProgress);
	}

	protected void PostAchievemnetToSocialNetworks(MissionProgress a_pProgress)
	{
		KIWrapSocial social = Social.Active as KIWrapSocial;
		social.PostFeed(string.Empty, string.Empty, string.Empty,
			a_pProgress.mission.displayName.Text, "I completed " + a_pProgress.mission.displayName.Text, string.Empty, string.Empty,
			string.Empty, string.Empty, string.Empty, null, null);
	}

	/// <summary>
	/// Sets the internal stat for the mission/hero.
	/// </summary>
	private static void SetStat(MissionProgress a_pProgress, EventParticipant a_pParticipant)
	{
		// Order matters: the hero mission types are tested before the plain EverClickerMission
		// case, so a derived type is never handled as the standard case.
		if (a_pProgress.mission is EverClickerHeroQuestMission)
		{
			SetQuestMissionStat((EverClickerHeroQuestMission)a_pProgress.mission, a_pParticipant);
		}
		else if (a_pProgress.mission is EverClickerHeroLevelMission)
		{
			SetHeroLevelStat((EverClickerHeroLevelMission)a_pProgress.mission, a_pParticipant);
		}
		else if (a_pProgress.mission is EverClickerMission)
		{
			SetStandardMissionStat((EverClickerMission)a_pProgress.mission, a_pParticipant);
		}
	}

	/// <summary>
	/// Find the given global stat and associate it with
	/// the participant.
	/// </summary>
	private static void SetStandardMissionStat(EverClickerMission a_mission, EventParticipant a_pParticipant)
	{
		// Falls through without adding data when the global table or the named stat is missing;
		// the requirement test then returns false.
		StatsTable table = null;

		if (null != GlobalStats.Table)
		{
			table = GlobalStats.Table;
		}

		if (null != table)
		{
			AchievementEventData eventData = new AchievementEventData();

			eventData.m_stat = table.GetStat(a_mission.BaseStat.StatName);
			eventData.m_table = table;

			if (null != eventData.m_stat)
			{
				a_pParticipant.AddData(eventData);
			}
		}
	}

	/// <summary>
	/// Find the given hero and find the selected stat.
	/// Ensure the stat is associated with the participant.
	/// </summary>
	private static void SetQuestMissionStat(EverClickerHeroQuestMission a_mission, EventParticipant a_pParticipant)
	{
		if (null != GlobalStats.Table)
		{
			// The stat name doubles as the hero name for hero quest missions.
			HeroInstance pHero = GameClient.Instance.GetHeroInstanceByName(a_mission.HeroQuestStat.StatName);

			if (null == pHero)
			{
				return;
			}

			StatsTable table = pHero.HeroStats.Table;

			if (null != table)
			{
				AchievementEventData eventData = new AchievementEventData();

				// The stat is a fresh snapshot of the hero's quest count, built again on every
				// call rather than linked to the live stat.
				eventData.m_stat = CompletedHeroQuests(a_mission.HeroQuestStat.StatName);
				eventData.m_table = table;

				if (null != eventData.m_stat)
				{
					a_pParticipant.AddData(eventData);
				}
			}
		}
	}

	/// <summary>
	/// Find the given hero and find the selected stat.
	/// Ensure the stat is associated with the participant.
	/// </summary>
	private static void SetHeroLevelStat(EverClickerHeroLevelMission a_mission, EventParticipant a_pParticipant)
	{
		if (null != GlobalStats.Table)
		{
			HeroInstance pHero = GameClient.Instance.GetHeroInstanceByName(a_mission.HeroLevelStat.StatName);

			if (null == pHero)
			{
				return;
			}

			StatsTable table = pHero.HeroStats.Table;

			if (null != table)
			{
				AchievementEventData eventData = new AchievementEventData();

				// Uses the highest level ever reached, not the current level, so dropping a level
				// never undoes progress.
				eventData.m_stat = HerosHighestObtainedLevel(pHero, a_mission.HeroLevelStat.StatName);
				eventData.m_table = table;

				if (null != eventData.m_stat)
				{
					a_pParticipant.AddData(eventData);
				}
			}

		}
	}

	/// <summary>
	/// Called after the arc has been deserialized.
	/// </summary>
	protected void OnPostLoad()
	{
		// It no longer makes sense to simply zero out the
		// progress but we need to have the assets that the
		// progress classes reference and that will be unknown
		// until this is called.
		m_pMissionArc = m_MissionArc.GetAsset<EverMissionArc>();
		// Mission and goal links below need the arc asset, so loading cannot go on without it.
		if (null == m_pMissionArc)
		{
			throw new Exception("m_pMissionArc is null.");
		}

		// first connect the mission progress
		foreach (MissionProgress pProgress in m_MissionProgress)
		{
			pProgress.mission = m_pMissionArc.FindMission(pProgress.missionID);

			// now connect the goal progress
			foreach (GoalProgress pGoalProgress in pProgress.goalProgress)
			{
				// Assumes every saved mission id is still found in the arc; a missing mission
				// makes this line throw.
				pGoalProgress.goal = pProgress.mission.FindGoal(pGoalProgress.goalID);
			}
		}
	}

	protected void Update()
	{
		if (!IsActive() || null == m_activeMissionProgress)
		{ return; }

		EventParticipant pp = new EventParticipant();
		// A fresh participant is used so stale data from an earlier event never feeds the test.
		SetStat(m_activeMissionProgress, pp);

		// if the path was already complete we need to show the UI popup
		if (m_activeMissionProgress.mission.requirements.TestRequirement(pp))
		{
			SetAchievementRewardPending(m_activeMissionProgress);
		}
	}

	public void Update(EventParticipant a_pParticipant)
	{
		if (!IsActive())
		{ return; }

		bool allMissionsStarted = true;

		foreach (MissionProgress pProgress in m_MissionProgress)
		{
			if (!pProgress.started)
			{
				allMissionsStarted = false;
				// Any unstarted mission keeps the arc from finishing.
				continue;
			}

			// Collected missions are skipped but still count toward finishing the arc.
			if (pProgress.collected)
			{ continue; }

			Mission pMission = pProgress.mission;

			if (null == pMission)
			{
				throw new Exception("pMission is null.");
			}

			if (!pProgress.completed)
			{
				SetStat(pProgress, a_pParticipant);

				// if the missions requirements are met display the accomplishment notification
				if (pProgress.mission.requirements.TestRequirement(a_pParticipant))
				{
					SetAchievementRewardPending(pProgress);
				}
				else
				{
					PercentComplete = ((EverClickerRequirement)(pProgress.mission.requirements.m_requirements[0])).PercentComplete();
					// An unmet mission also blocks finishing; PercentComplete ends up holding the
					// last unmet mission checked.
					allMissionsStarted = false;
				}
			}
		}

		// finish the arc
		if (allMissionsStarted)
		{
			FinishArc(a_pParticipant);
		}

		// Runs on every active update, whether or not the arc finished.
		AchievementsManger.Instance().CheckForNewUnstartedMissions();
	}

	/// <summary>
	/// Forces a requirement check.
	/// </summary>
	public void ForceRequirementCheck()
	{
		if (null == m_activeMissionProgress)
		{ return; }

		EventParticipant pp = new EventParticipant();
		SetStat(m_activeMissionProgress, pp);
		// The result is dropped; the call is made only to refresh the requirement's percent and
		// progress counters.
		m_activeMissionProgress.mission.requirements.TestRequirement(pp);
	}

	/// <summary>
	/// Called when the associated stat changes.
	/// Placed in a coroutine so only one update will occur per frame.
	/// </summary>
	public void OnStatChangeEvent()
	{
		if (m_bActive && !m_bCompleted)
		{
			if (null == m_updateCoroutine)
			{
				// A second stat change in the same frame reuses the queued update instead of
				// queueing another.
				m_updateCoroutine = GameUtils.AddRunnable(DelayedUpdateCR(), "MissionDelayedUpdate");
			}
		}
	}

	/// <summary>
	/// Called after the stat change. Semantically this should be considered as associated with the
	/// OnStatChangeEvent function but logically the OnStatFired code must complete before we can do
	/// anything that depends on the stat object.
	/// </summary>
	private IEnumerator DelayedUpdateCR()
	{
		// yield for this frame to finish
		yield return null;

		// Cleared only after Update returns, so changes raised during Update do not queue again.
		Update();
		m_updateCoroutine = null;
	}

	private void SetAchievementRewardPending(MissionProgress pMissionProgress)
	{
		AchievementAwardData awardData = new AchievementAwardData();

		awardData.m_MissionProgress = pMissionProgress;

		EventParticipant pp = new EventParticipant();

		pp.AddData(awardData);

		// The award event fires only once per pending award, and only after saved results are
		// restored, so loading never pops the popup again. The pending flag is set either way.
		if (!AchievementAwardPending && AchievementsManger.Instance().mResultsHaveBeenRestored)
		{
			GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ACHIEVEMENT_AWARD, pp);
		}

		AchievementAwardPending = true;
	}

	public override bool FinishArc(EventParticipant a_pParticipant)
	{
		// Marked completed before the base call so stat change events stop queueing updates.
		m_bCompleted = true;
		base.FinishArc(a_pParticipant);
		return true;
	}

	public void CollectReward()
	{
		if (AchievementAwardPending && m_activeMissionProgress != null)
		{
			AchievementAwardPending = false;
			// Completion is marked here, when the reward is collected, not when the requirement is
			// first met.
			m_activeMissionProgress.completed = true;
			FinishMission(m_activeMissionProgress, new EventParticipant());

			AchievementsManger.Instance().UpdateCurrentlyActiveMissions();
			// Active missions are refreshed before the write so the saved state includes the next
			// mission.
			AchievementsManger.Instance().WriteToPersistence();
		}
	}

	/// <summary>
	/// Creates a new simple stat representing
	/// the heroes quest count.
	/// </summary>
	private static Stat<BigInteger> CompletedHeroQuests(string a_heroName)
	{
		HeroInstance pHero = GameClient.Instance.GetHeroInstanceByName(a_heroName);

		if (null == pHero)
		{
			return(null);
		}

		Stat<BigInteger> pStat = new Stat<BigInteger>(a_heroName, new BigInteger(pHero.HeroStats.HeroQuestsCompleted.Stat.Value));
		return (pStat);
	}

	/// <summary>
	/// Creats a new simple stat representing the heroes
	/// current level.
	/// </summary>
	private static Stat<BigInteger> HeroLevel(HeroInstance a_hero, string a_heroName)
	{
		if (null == a_hero)
		{
			return (null);
		}

		Stat<BigInteger> pStat = new Stat<BigInteger>(a_heroName, new BigInteger(a_hero.HeroStats.HeroLevel.Stat.Value));
		return (pStat);
	}

	/// <summary>
	/// Creates a new simple stat representing the heroes
	/// the highest level this hero has ever reached.
	/// </summary>
	private static Stat<BigInteger> HerosHighestObtainedLevel(HeroInstance a_hero, string a_heroName)
	{
		if (null == a_hero)
		{
			return(null);
		}

		Stat<BigInteger> pStat = new Stat<BigInteger>(a_heroName, new BigInteger(a_hero.HeroStats.HerosHighestObtainedLevel.Stat.Value));
		return (pStat);
	}

	/// <summary>
	/// Called on load.
	/// </summary>
	public void SetMissionState(AchievementsManger.PersistedMissionState a_persistedstate)
	{
		// Restores flags straight from the save, without testing requirements again.
		PercentComplete = a_persistedstate.ArcPercentComplete;
		AchievementAwardPending = a_persistedstate.AchievementAwardPending;
		Active = a_persistedstate.ArcActive;
		m_bCompleted = a_persistedstate.ArcCompleted;

		foreach (AchievementsManger.PersistedMissionProgress persistedProgress in a_persistedstate.missionprogress)
		{
			MissionProgress pProgress = FindMissionProgress(persistedProgress.missionID);
			if (null != pProgress)
			{
				pProgress.started = persistedProgress.started;
				pProgress.collected = persistedProgress.finished;
				pProgress.completed = persistedProgress.completed;
			}
			else
			{
				// Saved progress for a mission that has no entry yet is added rather than dropped.
				AddMissionProgress(persistedProgress);
			}
		}

		// Leaves the active mission null when the saved id is not found; members that read the
		// active mission then throw.
		SetActiveMission(FindMissionProgress(a_persistedstate.ActiveMissionmissionID));
	}

    /// <summary>
    /// Find the mission progress that corresponds to the given mission id.  Not optimal but the data
    /// set is so small it won't matter.
    /// </summary>
    public MissionProgress FindMissionProgress(int a_missionid)
	{
		foreach (MissionProgress progress in Progress)
		{
			if (progress.missionID == a_missionid)
			{
				return(progress);
			}
		}

		return(null);
	}

	protected void AddMissionProgress(AchievementsManger.PersistedMissionProgress a_progress)
	{
		// FindMission may give no mission here; the progress is added regardless.
		Mission pMission = m_MissionArc.m_pAsset.FindMission(a_progress.missionID);
		MissionProgress pMissionProgress = new MissionProgress(pMission);
		pMissionProgress.collected = a_progress.finished;
		pMissionProgress.completed = a_progress.completed;
		pMissionProgress.started = a_progress.started;
		this.Progress.Add(pMissionProgress);
	}
}
