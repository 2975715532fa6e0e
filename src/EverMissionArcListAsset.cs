/*
 * Typed serialized-asset wrapper for loading an EverMissionArcList.
 */
using System;

[Serializable]
public class EverMissionArcListAsset : SerializedAsset<EverMissionArcList>
{
}
