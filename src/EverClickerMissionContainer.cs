/*
 * Holds the game's achievement missions and passes mission events on to them. A fresh container
 * leaves Data.Achievements null, so InitializeMissions builds one EverClickerMissionInstance per
 * arc from AchievementsManger and starts each one. A container built from saved data with a
 * non-null list reuses those instances as they are. In both cases the instances are then copied
 * into Missions, which ProcessEvent walks. The lookup methods search Data.Achievements by arc ID
 * and only answer for MissionType.ACHIEVEMENT; for any other type they return null.
 */
using Platform.MissionSystem;
using System;
using System.Collections.Generic;

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class EverClickerMissionContainer
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public class EverClickerMissionContainerData
	{
		public List<EverClickerMissionInstance> Achievements;
	}

	// Constructors
	public EverClickerMissionContainer()
	{
		Data = new EverClickerMissionContainerData();
		InitializeMissions();
		RegisterHandlers();
	}

	public EverClickerMissionContainer( EverClickerMissionContainerData a_data )
	{
		// If a_data.Achievements is already set, InitializeMissions creates no arcs and only fills
		// Missions from the saved list.
		Data = a_data;
		InitializeMissions();
		RegisterHandlers();
	}

	/// <summary>
	/// Holds the same objects as Data.Achievements, typed as the base MissionInstance.
	/// </summary>
	public List<MissionInstance> Missions { get; private set; }

	public EverClickerMissionContainerData Data { get; private set; }

	public const string SUB_SYSTEM = "EverClicerMissionContainer";

	~EverClickerMissionContainer()
	{
		UnregisterHandlers();
	}

	private void InitializeMissions()
	{
		if (null == Missions)
		{
			Missions = new List<MissionInstance>();
		}

		// A single participant is shared by every new arc. ClearAllData is called before each
		// StartArc, so data added while one arc starts does not carry over into the next.
		EventParticipant pp = new EventParticipant();

		if (null == Data.Achievements)
		{
			Data.Achievements = new List<EverClickerMissionInstance>();
			{
				EverMissionArcList pMissionArcList = AchievementsManger.Instance().GetAchievementArcs();
				{
					// If the manager returns no arc list, Achievements stays an empty list and
					// Missions ends up empty.
					if (null != pMissionArcList)
					{
						foreach( EverMissionArcAsset pAchievementArc in pMissionArcList.missionArcs )
						{
							// used to be a per platform version of the achievement manager
							// that has been removed.
							EverMissionArcAsset pEverMissionArcAsset = pAchievementArc;
							if (null == pEverMissionArcAsset)
							{
								throw new Exception(string.Format("{0}: InitializeMissions - Could not generate AchievementsArcAsset", SUB_SYSTEM));
							}

							EverClickerMissionInstance pNewMissionInstance = new EverClickerMissionInstance(pEverMissionArcAsset);
							Data.Achievements.Add(pNewMissionInstance);

							pp.ClearAllData();
							pNewMissionInstance.StartArc(pp);
						}
					}
				}
			}
		}

		// Runs for both new and loaded data. This is the only place Missions is filled.
		foreach (EverClickerMissionInstance pAchievementMissionInstance in Data.Achievements)
		{
			Missions.Add(pAchievementMissionInstance);
		}
	}

	private void RegisterHandlers()
	{
		MissionInstance.sm_OnGoalState += OnGoalChange;
		MissionInstance.sm_OnMissionState += OnMissionChange;
		MissionInstance.sm_OnMissionArcState += OnMissionArcChange;
	}

	private void UnregisterHandlers()
	{
		MissionInstance.sm_OnGoalState -= OnGoalChange;
		MissionInstance.sm_OnMissionState -= OnMissionChange;
		MissionInstance.sm_OnMissionArcState -= OnMissionArcChange;
	}

	/// <summary>
	/// no-op
	/// </summary>
	private void OnGoalChange(MissionInstance a_pInstance, MissionProgress a_pMission, GoalProgress a_pProgress)
	{}

	/// <summary>
	/// no-op
	/// </summary>
	private void OnMissionChange( MissionInstance a_pInstance, MissionProgress a_pMission )
	{ }

	/// <summary>
	/// no-op
	/// </summary>
	private void OnMissionArcChange( MissionInstance a_pInstance )
	{ }

	/// <summary>
	/// Every mission gets the event, even after an earlier one has completed. The result is true if
	/// any instance that handled the event reports IsCompleted afterward. For example, with three
	/// missions where only the second handles the event and is then completed, the result is true.
	/// </summary>
	public bool ProcessEvent(IMissionEvent a_pEvent, EventParticipant a_pParticipant)
	{
		bool missionCompleted = false;

		foreach (MissionInstance pInstance in Missions)
		{
			if (pInstance.ProcessEvent(a_pEvent, a_pParticipant))
			{
				if (pInstance.IsCompleted())
				{
					missionCompleted = true;
				}
			}
		}

		return missionCompleted;
	}

	public MissionDetailsList CollectMissionDetails(MissionType a_type)
	{
		MissionDetailsList pMissionDetailsList = null;

		// Any type other than ACHIEVEMENT returns null, not an empty list.
		if (a_type == MissionType.ACHIEVEMENT)
		{
			pMissionDetailsList = new MissionDetailsList(Data.Achievements, a_type);
		}

		return pMissionDetailsList;
	}

	public MissionProgress CollectMissionProgress(int a_arcID, int a_missionID, MissionType a_type)
	{
		MissionProgress pMissionProgress = null;

		if (a_type == MissionType.ACHIEVEMENT)
		{
			foreach (EverClickerMissionInstance pAchievementMissionInstance in Data.Achievements)
			{
				// Instances whose arc is not an EverMissionArc are skipped. The first instance
				// with a matching ArcID wins.
				EverMissionArc pMissionArc = pAchievementMissionInstance.GetMissionArc() as EverMissionArc;
				if (null != pMissionArc)
				{
					if (pMissionArc.ArcID == a_arcID)
					{
						// Mission IDs are treated as 1-based positions: mission ID 1 reads element
						// 0 of the progress list.
						pMissionProgress = pAchievementMissionInstance.GetMissionProgress()[a_missionID - 1];
						break;
					}
				}
			}

			return pMissionProgress;
		}

		return pMissionProgress;
	}

	public EverClickerMissionInstance CollectMissionInstance(int a_arcID, MissionType a_type)
	{
		EverClickerMissionInstance pMissionInstance = null;

		// Uses the same search as CollectMissionProgress but returns the instance itself, or null
		// if no arc matches or the type is not ACHIEVEMENT.
		if (a_type == MissionType.ACHIEVEMENT)
		{
			foreach (EverClickerMissionInstance pAchievement in Data.Achievements)
			{
				EverMissionArc pMissionArc = pAchievement.GetMissionArc() as EverMissionArc;
				if (null != pMissionArc)
				{
					if (pMissionArc.ArcID == a_arcID)
					{
						pMissionInstance = pAchievement;
						break;
					}
				}
			}
		}

		return pMissionInstance;
	}
}
