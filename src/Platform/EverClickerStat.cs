/*
 * Serializable wrapper around a PlayerAchievementStat. Its text form, StatName, is the key that
 * the achievements manager passes to GlobalStats.Table.GetStat when it attaches change listeners.
 */
using UnityEngine;
using System;
using Platform;


namespace Platform
{
    namespace MissionSystem
    {
        //=========================================================================
        /// <summary> Container to allow stats show proper names and control drop down </summary>
        //=========================================================================
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        [Serializable]
        public class EverClickerStat
        {
            #region      Interface
            
            public String StatName
            {
                get
                {
                    // Returns whatever ToString gives for the wrapped value, so that text must
                    // match the stat's name in GlobalStats for a listener to be attached.
                    return m_StatName.ToString();
                }
            }
            
            #endregion
            
            //=========================================================================
            // Members
            //=========================================================================
            [SerializeField]
            private PlayerAchievementStat m_StatName = new PlayerAchievementStat();
            
        }
    }
}
