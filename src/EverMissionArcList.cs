/*
 * Serializable list of mission arc assets. It can also start a random arc whose requirements a
 * given participant meets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Platform;
using Platform.MissionSystem;
using System.Runtime.Serialization.Formatters.Binary;

[PropertyFlags(PropertyFlags.PF_SAVE)]
[Serializable]
public class EverMissionArcList
{
    // The copy of our data that is saved
    [SerializeField]
    List<EverMissionArcAsset> m_MissionArcs = new List<EverMissionArcAsset>();
    #region interface

    public List<EverMissionArcAsset> missionArcs
    {
        get { return m_MissionArcs; }
    }

    /// <summary>
    /// Arcs whose asset does not resolve are skipped, and null is returned when no arc passes its
    /// requirements.
    /// </summary>
    public EverClickerMissionInstance PickRandomArc(EventParticipant a_pParticipant)
    {
        List<EverMissionArcAsset> availableArcs = new List<EverMissionArcAsset>();
        foreach (EverMissionArcAsset arcAsset in m_MissionArcs)
        {
            EverMissionArc arc = arcAsset.GetAsset <EverMissionArc>();
            if (arc == null)
            {
                continue;
            }

            if(arc.requirements.TestRequirement(a_pParticipant))
            {
                availableArcs.Add(arcAsset);
            }
        }


        if(availableArcs.Count == 0)
        {
            return null;
        }

        // The int overload of Range excludes its maximum, so three candidates give an index of 0,
        // 1 or 2.
        int randomIndex = UnityEngine.Random.Range(0, availableArcs.Count);
        EverMissionArcAsset randomArc = availableArcs[randomIndex];
        return new EverClickerMissionInstance(randomArc);
    }

    #endregion

}
