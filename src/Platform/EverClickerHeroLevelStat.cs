/*
 * Serializable wrapper around a HeroAchievementStat value, which StatName exposes as text.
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
        public class EverClickerHeroLevelStat
        {
            #region      Interface
            
            public String StatName
            {
                get
                {
                    // Returns whatever ToString gives for the wrapped value. The field starts as a
                    // newly constructed HeroAchievementStat until serialized data replaces it.
                    return m_StatName.ToString();
                }
            }
            
            #endregion
            
            //=========================================================================
            // Members
            //=========================================================================
            [SerializeField]
            private HeroAchievementStat m_StatName = new HeroAchievementStat();
            
        }
    }
}
