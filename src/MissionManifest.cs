/*
 * Manifest of mission templates. OnPostLoad indexes them by missionID into MissionDict, which
 * stays null until that call.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform;
using Platform.MissionSystem;
using System.Runtime.Serialization.Formatters.Binary;

public class MissionManifest : CoreManifest
{
    #region Manifest Data

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<Mission> MissionTemplates = new List<Mission>();

    #endregion



    #region Interface

    public Dictionary<int, Mission> MissionDict { get; private set; }

    /// <summary>
    /// Rebuilds the dictionary from scratch. Dictionary.Add throws on a repeated missionID, so
    /// template IDs must be unique.
    /// </summary>
    public void OnPostLoad()
    {
        MissionDict = new Dictionary<int, Mission>();

        for (int i = 0; i < MissionTemplates.Count; i++ )
        {
            Mission mission = MissionTemplates[i];
            MissionDict.Add(mission.missionID, mission);
        }
    }
    #endregion
}
