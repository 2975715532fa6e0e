/*
 * MissionDetails pairs an arc ID, a mission progress and a mission type, all fixed at
 * construction. MissionDetailsList flattens one instance or a list of instances into one entry per
 * progress object, each tagged with its arc's ArcID. Instances whose arc is not an EverMissionArc
 * add nothing. CollectMissionProgress then pulls the non-null progress objects back out.
 */
using Platform.MissionSystem;
using System;
using System.Collections.Generic;

#region Mission Details
public class MissionDetails
{
    private int m_ArcID;
    private MissionProgress m_MissionProgress;
    private MissionType m_missionType;

    /// <summary>
    /// The private setters are never called, so the values passed here stay fixed.
    /// </summary>
    public MissionDetails(int a_ArcID, MissionProgress a_MissionProgress, MissionType a_missionType)
    {
        m_ArcID = a_ArcID;
        m_MissionProgress = a_MissionProgress;
        m_missionType = a_missionType;
    }

    public int ArcID
    {
        get { return m_ArcID; }
        private set { m_ArcID = value; }
    }

    public MissionProgress MissionProgress
    {
        get { return m_MissionProgress; }
        private set { m_MissionProgress = value; }
    }

    public MissionType MissionType
    {
        get { return m_missionType; }
        private set { m_missionType = value; }
    }
}
#endregion

#region Mission Details List
public class MissionDetailsList
{
    private List<MissionDetails> m_missionDetailsList = new List<MissionDetails>();

    public MissionDetailsList()
    {
    }

    public MissionDetailsList(EverClickerMissionInstance a_instance, MissionType a_type)
    {
        foreach (MissionProgress progress in a_instance.Progress)
        {
            // The arc is looked up once per progress entry. A non-EverMissionArc skips all of that
            // instance's entries.
            EverMissionArc pMissionArc = a_instance.GetMissionArc() as EverMissionArc;
            if (null != pMissionArc)
            {
                m_missionDetailsList.Add(new MissionDetails(pMissionArc.ArcID, progress, a_type));
            }
        }
    }

    /// <summary>
    /// Entries follow list order, then each instance's progress order. For example, two instances
    /// with three and two progress entries give five entries.
    /// </summary>
    public MissionDetailsList(List<EverClickerMissionInstance> a_instanceList, MissionType a_type)
    {
        foreach (EverClickerMissionInstance instance in a_instanceList)
        {
            foreach (MissionProgress progress in instance.Progress)
            {
                EverMissionArc pMissionArc = instance.GetMissionArc() as EverMissionArc;

                if (null != pMissionArc)
                {
                    m_missionDetailsList.Add(new MissionDetails(pMissionArc.ArcID, progress, a_type));
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list, so changes made by callers change this object.
    /// </summary>
    public List<MissionDetails> DetailsList
    {
        get { return m_missionDetailsList; }
    }

    public void Add(MissionDetails a_detail)
    {
        m_missionDetailsList.Add(a_detail);
    }

    public void Clear()
    {
        m_missionDetailsList.Clear();
    }

    public List<MissionProgress> CollectMissionProgress()
    {
        // An empty details list returns null. A list whose entries all hold null progress returns
        // an empty list.
        List<MissionProgress> pMissionProgressList = null;
        if (m_missionDetailsList.Count > 0)
        {
            pMissionProgressList = new List<MissionProgress>();
            foreach (MissionDetails missionDetails in m_missionDetailsList)
            {
                if (missionDetails.MissionProgress != null)
                {
                    pMissionProgressList.Add(missionDetails.MissionProgress);
                }
            }
        }

        return pMissionProgressList;
    }
}
#endregion
