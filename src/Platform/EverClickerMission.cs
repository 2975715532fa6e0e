/*
 * Mission subclass that carries a player stat selector, a reward count and suffix, and a localized
 * reward description. The achievements manager looks up BaseStat.StatName in GlobalStats and
 * subscribes the owning arc to that stat's change event. The stat chosen here therefore decides
 * whose changes reach the arc.
 */
using UnityEngine;
using System;
using Platform;


namespace Platform
{
    namespace MissionSystem
    {
        //=========================================================================
        /// <summary> holder for our unity mod of the Mission class </summary>
        //=========================================================================
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        [Serializable]
        public class EverClickerMission : Platform.MissionSystem.Mission
        {
            #region Interface
            
            public EverClickerStat BaseStat
            {
                get
                {
                    return this.m_Stat;
                }
            }

            public LocalizationText RewardDescription
            {
                get { return m_RewardDescription; }
            }
            
            /// <summary>
            /// Converted with int.ToString, so an unset count of 0 yields "0".
            /// </summary>
            public string RewardCount
            {
                get { return m_RewardCount.ToString(); }
            }
            
            #endregion
            
            //=========================================================================
            // Members
            //=========================================================================
            [SerializeField]
            protected int m_RewardCount;
            public string m_RewardSuffix;
            
            [SerializeField]
            private EverClickerStat m_Stat = new EverClickerStat();
            
            /// <summary>
            /// Starts with the two constructor arguments shown until serialized data overwrites it.
            /// </summary>
            [SerializeField]
            protected LocalizationText m_RewardDescription = new LocalizationText("Mission", "RewardDesc");
            
            /// <summary>
            /// Declared without override, so it hides any OnPreSave in Mission rather than
            /// overriding it; its body only calls the base version.
            /// </summary>
            protected void OnPreSave()
            {
                base.OnPreSave();
            }
        }
    }
}
