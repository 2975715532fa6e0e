using UnityEngine;
using System;
using Platform;

namespace Platform
{
    namespace MissionSystem
    {
        //=========================================================================
        /// <summary> holder for our unity mod of the MissionArc class </summary>
        //=========================================================================
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        [Serializable]
        public class EverMissionArc : Platform.MissionSystem.MissionArc
        {
            #region Interface
            #endregion
        }
    }
}
