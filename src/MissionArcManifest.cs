/*
 * Manifest holding one saved EverMissionArc template, which starts as a new empty arc.
 */
using UnityEngine;
using Platform;
using Platform.MissionSystem;
using System.Runtime.Serialization.Formatters.Binary;

public class MissionArcManifest : CoreManifest
{
    #region Manifest Data

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public EverMissionArc MissionArcTemplate = new EverMissionArc();

    #endregion
}
