/*
 * Keeps one live instance per configured achievement arc and moves their state to and from the
 * persistence manager. Instance() builds the singleton lazily and keeps retrying the load of the
 * arc list from its JSON asset until that load succeeds. LoadFromPersistence rebuilds the
 * instances from the arc list, applies saved state by ArcAssetID and raises mEventLoadComplete. It
 * then restores results, starts arcs, updates them and hooks up listeners, in that order.
 * WriteToPersistence saves every instance; it also runs whenever CheckForNewUnstartedMissions
 * starts an arc. ResetPersistence writes zeroed state and reloads.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using Platform;
using Platform.MissionSystem;


[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AchievementsManger
{
    protected bool m_PersistenceLoadComplete = false;
    
    /// <summary>
    /// Raised near the end of LoadFromPersistence, after saved state has been applied but before
    /// the restore, start and update pass in OnPersistenceLoaded.
    /// </summary>
    public event Action mEventLoadComplete;
    /// <summary>
    /// Raised after every UpdateCurrentlyActiveMissions pass, even when no arc was updated.
    /// </summary>
    public event Action OnActiveMissionsUpdated;
    
    // Hold the persisted data until we have the achievement configs loaded
    protected List<PersistedMissionState> m_LoadedPersistanceData = null;
    
    /// <summary>
    /// Cleared at the start of each load and set once OnPersistenceLoaded has rerun collected
    /// results and updated arcs; it is set before the stat change listeners are attached.
    /// </summary>
    public bool mResultsHaveBeenRestored = false;
    
    static AchievementsManger m_instance;
    
    
    /// <summary>
    /// Each call retries InitializeManager while the arc list has not loaded, so a failed load is
    /// attempted again on the next access instead of being kept.
    /// </summary>
    public static AchievementsManger Instance()
    {
        if (m_instance == null)
        {
            m_instance = new AchievementsManger();
        }
        
        // Prevent misues, since there is no bootstrap in this for now, and call here
        if (!m_instance.m_initialized)
        {
            m_instance.InitializeManager();
        }
        
        return m_instance;
    }
    
    /// <summary>
    /// Tests whether the manager exists without the side effects of Instance(), which would create
    /// it and load its assets.
    /// </summary>
    public static bool HasInstance
    {
        get { return m_instance != null; }
    }
    
    /// <summary>
    /// Loaded arc configuration; stays null if the asset failed to load, and then m_initialized
    /// remains false.
    /// </summary>
    EverMissionArcList AchievementArcs;

    bool m_initialized = false;
    
    /// <summary>
    /// Filled only by LoadFromPersistence, one entry per arc in the list, so it stays empty until
    /// the first load.
    /// </summary>
    List<EverClickerMissionInstance> m_missionArcInstances = new List<EverClickerMissionInstance>();

    public List<EverClickerMissionInstance> MissionArcInstances
    {
        get { return m_missionArcInstances; }
    }

    /// <summary>
    /// Whole save record handed to the persistence manager; WriteToPersistence and ResetPersistence
    /// fill only the instance state list.
    /// </summary>
    [Serializable]
    public class PersistedMissionData
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<PersistedMissionState> m_PersistedMissionInstanceStates = new List<PersistedMissionState>();
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<int> m_ActiveAchievementNotifications = new List<int>();
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<int> m_ActiveQuestNotifications = new List<int>();
    }
    
    [Serializable]
    public enum MissionProgressState
    {
        NONE,
        COMPLETED,
        FINISHED,   //collected
        STARTED
    }
    
    /// <summary>
    /// One arc's saved state; the ActiveMission fields flatten the arc's ActiveMissionProgress, and
    /// ActiveMissionfinished stores its collected flag.
    /// </summary>
    [Serializable]
    public class PersistedMissionState
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public int ArcAssetID;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool ArcCompleted;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public long ArcProgressTotal;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public long ArcProgressComplete;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public float ArcPercentComplete;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool AchievementAwardPending;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool ArcActive;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public int ActiveMissionmissionID;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool ActiveMissionstarted;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool ActiveMissionfinished;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool ActiveMissioncompleted;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<PersistedMissionProgress> missionprogress;
    }
    
    [Serializable]
    public class PersistedMissionProgress
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public int missionID;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool started;
        /// <summary>
        /// Written from the mission's collected flag, in line with the enum above where finished
        /// means collected.
        /// </summary>
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool finished;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool completed;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<GoalProgress> goalProgress;
    }

    /// <summary>
    /// Sets m_initialized only when the asset yields a non-null list; otherwise Instance() calls
    /// this again on its next use.
    /// </summary>
    void InitializeManager()
    {
        string arcListPath = "Achievements/EverMissionArcList.json";
        EverMissionArcListAsset arcListAsset = new EverMissionArcListAsset();
        arcListAsset.SetAssetName(arcListPath);
        arcListAsset.Load();
        AchievementArcs = arcListAsset.m_pAsset;
        
        if (AchievementArcs != null)
        {
            m_initialized = true;
        }
    }
    
    /// <summary>
    /// Starts every arc that is neither active nor completed, each with a freshly cleared
    /// participant, and saves only when at least one arc was started.
    /// </summary>
    public void CheckForNewUnstartedMissions()
    {
        bool progressed = false;
        foreach (EverClickerMissionInstance missionArcInstance in MissionArcInstances)
        {
            if (!missionArcInstance.IsActive() && !missionArcInstance.IsCompleted())
            {
                EventParticipant participant = new EventParticipant();
                participant.ClearAllData();
                missionArcInstance.StartArc(participant);
                progressed = true;
            }
        }
        
        if (progressed)
        {
            WriteToPersistence();
        }
    }
    
    /// <summary>
    /// Marks every arc that is not completed and has no pending award as active, then updates it
    /// with a cleared participant; arcs with an award pending are skipped.
    /// </summary>
    public void UpdateCurrentlyActiveMissions()
    {
        foreach (EverClickerMissionInstance missionArcInstance in MissionArcInstances)
        {
            if (!missionArcInstance.IsCompleted() && !missionArcInstance.AchievementAwardPending)
            {
                missionArcInstance.Active = true;
                EventParticipant participant = new EventParticipant();
                participant.ClearAllData();
                missionArcInstance.Update(participant);
            }
        }
        
        if (OnActiveMissionsUpdated != null)
        {
            OnActiveMissionsUpdated();
        }
    }
    
    /// <summary>
    /// Linear scan of the arc list by ArcID; entries whose asset has not loaded are skipped. The
    /// loop does not stop at a match, so a repeated ArcID returns the last one. Returns null when
    /// the list is missing or no arc matches.
    /// </summary>
    public EverMissionArcAsset FindAchievementArcAsset(int a_arcID)
    {
        EverMissionArcAsset result = null;
        if (AchievementArcs != null)
        {
            foreach (EverMissionArcAsset arcAsset in AchievementArcs.missionArcs)
            {
                EverMissionArc missionArc = (EverMissionArc)arcAsset.m_pAsset;
                
                if (missionArc != null)
                {
                    if (missionArc.ArcID == a_arcID)
                    {
                        result = arcAsset;
                    }
                }
            }
        }
             
        return result;
    }
    
    public EverMissionArcList GetAchievementArcs()
    {
        return AchievementArcs;
    }
    
    /// <summary>
    /// Snapshots every instance into a new record and saves it whole, so the previous save is
    /// replaced rather than merged; goalProgress is taken straight from the live mission progress.
    /// </summary>
    public void WriteToPersistence()
    {
        PersistedMissionData mData = new PersistedMissionData();
        foreach (var missionArc in MissionArcInstances)
        {
            PersistedMissionState missionState = new PersistedMissionState();
            missionState.ArcAssetID = missionArc.ArcAssetID;
            missionState.ArcCompleted = missionArc.IsCompleted();
            missionState.ArcProgressTotal = missionArc.ProgressTotal;
            missionState.ArcProgressComplete = missionArc.ProgressComplete;
            missionState.ArcPercentComplete = missionArc.PercentComplete;
            missionState.AchievementAwardPending = missionArc.AchievementAwardPending;
            missionState.ArcActive = missionArc.Active;
            missionState.ActiveMissionmissionID = missionArc.ActiveMissionProgress.missionID;
            missionState.ActiveMissionstarted = missionArc.ActiveMissionProgress.started;
            missionState.ActiveMissionfinished = missionArc.ActiveMissionProgress.collected;
            missionState.ActiveMissioncompleted = missionArc.ActiveMissionProgress.completed;
            missionState.missionprogress = new List<PersistedMissionProgress>();
            foreach (var mission in missionArc.Progress)
            {
                PersistedMissionProgress mProgress = new PersistedMissionProgress();
                mProgress.missionID = mission.missionID;
                mProgress.started = mission.started;
                mProgress.finished = mission.collected;
                mProgress.completed = mission.completed;
                mProgress.goalProgress = mission.goalProgress;
                missionState.missionprogress.Add(mProgress);
            }
            mData.m_PersistedMissionInstanceStates.Add(missionState);
        }
        
        Singleton<PersistenceManager>.Instance().SaveObject<PersistedMissionData>(mData);
    }
    
    /// <summary>
    /// Needs AchievementArcs to be loaded, because it walks the list directly. Saved states whose
    /// ArcAssetID has no matching instance are ignored, and instances with no saved state keep what
    /// their constructor gave them.
    /// </summary>
    public void LoadFromPersistence()
    {
        m_missionArcInstances.Clear();
        
        AchievementsManger.Instance().mResultsHaveBeenRestored = false;
        
        foreach (EverMissionArcAsset arcAsset in AchievementArcs.missionArcs)
        {
            EverClickerMissionInstance missionArcInstance = new EverClickerMissionInstance(arcAsset);
            m_missionArcInstances.Add(missionArcInstance);
        }
        
        // When no record comes back, the freshly built instances are used unchanged.
        PersistedMissionData mData = Singleton<PersistenceManager>.Instance().GetObject<PersistedMissionData>();
        
        if(mData != null)
        {
            foreach (var missionState in mData.m_PersistedMissionInstanceStates)
            {
                EverClickerMissionInstance missionArcInstance = FindMissionArcInstanceById(missionState.ArcAssetID);
                if (missionArcInstance != null)
                {
                    missionArcInstance.SetMissionState(missionState);
                }
            }
        }
        
        if (mEventLoadComplete != null)
        {
            mEventLoadComplete();
        }
        
        OnPersistenceLoaded();
    }

    /// <summary>
    /// Builds a save in which every arc and mission is unstarted and uncompleted with zero
    /// progress. It keeps the arc IDs, the active mission ID and the existing goalProgress lists,
    /// then reloads so the instances are rebuilt from it. The reload reruns OnPersistenceLoaded, so
    /// arcs that come back inactive and uncompleted are started and saved again.
    /// </summary>
    public void ResetPersistence()
    {
        PersistedMissionData mData = new PersistedMissionData();
        foreach (var missionArc in MissionArcInstances)
        {
            PersistedMissionState missionState = new PersistedMissionState();
            missionState.ArcAssetID = missionArc.ArcAssetID;
            missionState.ArcCompleted = false;
            missionState.ArcProgressTotal = 0;
            missionState.ArcProgressComplete = 0;
            missionState.ArcPercentComplete = 0f;
            missionState.AchievementAwardPending = false;
            missionState.ArcActive = false;
            missionState.ActiveMissionmissionID = missionArc.ActiveMissionProgress.missionID;
            missionState.ActiveMissionstarted = false;
            missionState.ActiveMissionfinished = false;
            missionState.ActiveMissioncompleted = false;
            missionState.missionprogress = new List<PersistedMissionProgress>();
            foreach (var mission in missionArc.Progress)
            {
                PersistedMissionProgress mProgress = new PersistedMissionProgress();
                mProgress.missionID = mission.missionID;
                mProgress.started = false;
                mProgress.finished = false;
                mProgress.completed = false;
                mProgress.goalProgress = mission.goalProgress;
                missionState.missionprogress.Add(mProgress);
            }
            mData.m_PersistedMissionInstanceStates.Add(missionState);
        }
        
        Singleton<PersistenceManager>.Instance().SaveObject<PersistedMissionData>(mData);
        LoadFromPersistence();
    }

    
    /// <summary>
    /// Returns the first instance with the given ArcAssetID, or null; it searches only the current
    /// instances, so nothing is found before the first load.
    /// </summary>
    public EverClickerMissionInstance FindMissionArcInstanceById(int a_ArcAssetID)
    {
        foreach (EverClickerMissionInstance missionArcInstance in m_missionArcInstances)
        {
            if (missionArcInstance.ArcAssetID == a_ArcAssetID)
            {
                return missionArcInstance;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Reruns, against a new participant, the results of each mission that is collected and marked
    /// restoreable; missions that are not collected or not restoreable are skipped.
    /// </summary>
    public void RestoreCompletedMissionResults()
    {
        foreach (EverClickerMissionInstance missionArcInstance in m_missionArcInstances)
        {
            foreach (MissionProgress missionProgress in missionArcInstance.Progress)
            {
                if(missionProgress.collected && missionProgress.mission.m_restoreable)
                {
                    missionProgress.mission.results.RunResults(new EventParticipant());
                }
            }
        }
    }
    
    /// <summary>
    /// For each arc, finds the first EverClickerMission whose stat name resolves in GlobalStats and
    /// subscribes the arc's OnStatChangeEvent to that stat. It then moves on to the next arc, so
    /// each call adds at most one subscription per arc. Calling it again subscribes again.
    /// </summary>
    public void SetChangeListeners()
    {
        foreach (EverClickerMissionInstance missionArcInstance in m_missionArcInstances)
        {
            foreach (MissionProgress missionProgress in missionArcInstance.Progress)
            {
                EverClickerMission mission = missionProgress.mission as EverClickerMission;
                
                if(mission != null)
                {
                    Stat stat = GlobalStats.Table.GetStat(mission.BaseStat.StatName);
                    if (stat != null)
                    {
                        stat.OnObjectDirtyEvent += missionArcInstance.OnStatChangeEvent;
                        break;
                    }
                }
            }
        }
        
        mListenersAreSet = true;
    }
    
    /// <summary>
    /// Averages progress over the arcs: an arc counts as 1 when it is completed or when
    /// ProgressComplete has reached the last mission's threshold; otherwise it counts as
    /// ProgressComplete divided by that threshold. For example, one arc at 50 of 200 and one
    /// completed arc give (0.25 + 1) / 2 = 0.625.
    /// </summary>
    public float PercentProgress()
    {
        int totalAchievementCount = 0;
        float totalProgress = 0;
        
        foreach (EverClickerMissionInstance missionarc in m_missionArcInstances)
        {
            BigInteger currProgress = CurrentMissionProgress(missionarc);
            BigInteger finalProgress = FinalMissionThresholdValue(missionarc);
            if (currProgress >= finalProgress || missionarc.IsCompleted())
            {
                totalProgress++;
            }
            else
            {
                float percent = currProgress.LongValue() / (float)finalProgress.LongValue();
                totalProgress += percent;
            }
            
            totalAchievementCount++;
        }
        
        return totalProgress / totalAchievementCount;
    }
    
    /// <summary>
    /// Threshold of the arc's final mission: the first requirement of the last Progress entry, cast
    /// to EverClickerRequirement and turned into a BigInteger by the numeric abbreviator. Needs a
    /// non-empty Progress list whose last mission has at least one requirement.
    /// </summary>
    BigInteger FinalMissionThresholdValue(EverClickerMissionInstance a_missionarc)
    {
        int index = a_missionarc.Progress.Count - 1;
        MissionProgress mprogress = a_missionarc.Progress[index];
        EverClickerRequirement req = (EverClickerRequirement)mprogress.mission.requirements.m_requirements[0];
        BigInteger thresholdvalue = Game.instance.m_numericAbbreviator.GetBigValue(req.m_ThreasholdValue);
        return thresholdvalue;
    }
    /// <summary>
    /// Wraps the arc's ProgressComplete count so it can be compared with the BigInteger threshold.
    /// </summary>
    BigInteger CurrentMissionProgress(EverClickerMissionInstance a_missionarc)
        {
            BigInteger value = new BigInteger(a_missionarc.ProgressComplete);
            return value;
        }
        
        /// <summary>
        /// Set by SetChangeListeners after its subscription pass.
        /// </summary>
        public bool mListenersAreSet {get; set;}
        
       
        /// <summary>
        /// Runs after saved state is applied. Collected results are reapplied first, then unstarted
        /// arcs are started (with a save if any were), then active arcs are updated. The restored
        /// flag is set next, and stat change listeners are attached last.
        /// </summary>
        private void OnPersistenceLoaded()
        {
            RestoreCompletedMissionResults();
            
            CheckForNewUnstartedMissions();
            UpdateCurrentlyActiveMissions();
            mResultsHaveBeenRestored = true;
          
            
            SetChangeListeners();
        }
        
        /// <summary>
        /// True as soon as any instance has an achievement award pending; false when there are no
        /// instances.
        /// </summary>
        public bool HasAwardPending
        {
            get
            {
                foreach (EverClickerMissionInstance mission in MissionArcInstances)
                {
                    if (mission.AchievementAwardPending)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }
    }
