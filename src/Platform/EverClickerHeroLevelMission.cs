/*
 * A mission variant that adds a serialized hero-level stat selector on top of EverClickerMission.
 * HeroLevelStat exposes the private field, which starts as a new EverClickerHeroLevelStat
 * instance.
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
        public class EverClickerHeroLevelMission : EverClickerMission
        {
            #region Interface
            
            public EverClickerHeroLevelStat HeroLevelStat
            {
                get
                {
                    // This returns the field declared in this class; the base class keeps its own
                    // private m_Stat, which BaseStat returns.
                    return this.m_Stat;
                }
            }

            #endregion
            
            //=========================================================================
            // Members
            //=========================================================================

            [SerializeField]
            private EverClickerHeroLevelStat m_Stat = new EverClickerHeroLevelStat();
            
            /// <summary>
            /// Declared without override, so it hides the base OnPreSave rather than overriding it;
            /// its body only calls EverClickerMission's version.
            /// </summary>
            protected void OnPreSave()
            {
                base.OnPreSave();
            }
        }
    }
}
