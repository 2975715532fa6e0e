using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;


namespace Platform
{
    namespace MissionSystem
    {
        //=========================================================================
        /// <summary> holder for our unity mod of the MissionArcAsset class </summary>
        //=========================================================================
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        [Serializable]
        public class EverMissionArcAsset : Platform.MissionSystem.MissionArcAsset
        {
        }
    }
}
