/*
 * Models a timed or constant effect that tests a requirement list, runs a result list against a
 * participant, and undoes those results when it ends. OnApplyEffect stores the participant, runs
 * the results only if the requirements pass, and marks the effect active. For timed effects,
 * OnTick counts the remaining duration down by frame time and calls OnRemoveEffect once it is used
 * up. OnRemoveEffect undoes the results if they ran. Expire then marks the effect expired, queues
 * it with EffectManager for removal and raises OnExpiredEvent.
 */
using System;
using Platform.Utility;
using UnityEngine;

namespace ClickerEffects
{
	[Serializable]
	public class ClickerEffect {
		public enum EffectStatus {
			EFFECT_NOT_ACTIVE = 0,
			EFFECT_ACTIVE = 1,
			EFFECT_EXPIRED = 2
		};
		
		public enum DurationType 
		{
			DT_TIMED = 0,
			DT_CONSTANT
		}


		public ClickerEffect() 
		{

		}
		
		public ClickerEffect(ClickerEffect a_copy) 
		{
            // The requirement and result lists are cloned so the copy can run and undo its own
            // result instances. Remaining duration, application time, the participant, the
            // results-run flag and the expired flag are not copied and start at their defaults.
            m_fDuration = a_copy.m_fDuration;
            m_effectRequirements = a_copy.m_effectRequirements.Clone() as RequirementList;
            m_effectResults = a_copy.m_effectResults.Clone() as ClickerResultList;
			m_effectStatus = a_copy.m_effectStatus;
            m_effectId = a_copy.m_effectId;
            m_eDurationType = a_copy.m_eDurationType;
		}
		
		virtual public ClickerEffect Clone () 
		{
			ClickerEffect effect = new ClickerEffect(this);
			return effect;
		}

		public Action<ClickerEffect> OnExpiredEvent { get; set; }
		
		public float ApplicationTime { 
			get { return m_fApplicationTime; }
			set { m_fApplicationTime = value; }
		}

        public DurationType DurType
        {
            get{ return m_eDurationType; }
        }

		public float ActiveDuration
		{
			// A negative remainder, which OnTick and OnApplicationResume can leave, is reported as
			// zero.
			get { return (m_fActiveDuration > 0) ? m_fActiveDuration : 0; }
		}
		
		public EffectStatus Status
		{
			get { return m_effectStatus; }
		}
		
		public int EffectId 
		{
			get { return m_effectId; }
			set { m_effectId = value; }
		}
		
		public bool Expired
		{
			get { return m_bExpired; }
		}

        [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
        [UnityEngine.SerializeField]
        public RequirementList m_effectRequirements = new RequirementList();

        [UnityEngine.SerializeField]
        [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
        public ClickerResultList m_effectResults = new ClickerResultList();

        [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
        [UnityEngine.SerializeField]
        public int m_effectId;

        [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
        [UnityEngine.SerializeField]
        public float m_fDuration;

        [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
        [UnityEngine.SerializeField]
        public DurationType m_eDurationType;
        
        protected float m_fActiveDuration;

        protected EffectStatus m_effectStatus;
        /// <summary>
        /// Starts true, so OnTick does nothing until OnApplyEffect clears the flag.
        /// </summary>
        protected bool m_bExpired = true;
        /// <summary>
        /// Records whether the requirements passed when the effect was applied, so OnRemoveEffect
        /// only undoes results that actually ran.
        /// </summary>
        protected bool m_bResultsRun;

		protected float m_fApplicationTime;
		protected EventParticipant m_participant;


		public void GenId(bool a_bForce = false)
		{
			// An id of zero or below counts as unassigned; a_bForce replaces an existing id as
			// well.
			if( m_effectId <= 0 || a_bForce )
			{
				m_effectId = GameUtils.GetUniqueId();
			}
		}

		public void OnPreSave()
		{
            GenId();
		}

		public void Reset()
		{
			m_bExpired = true;
			m_fActiveDuration = 0.0f;
			m_effectStatus = EffectStatus.EFFECT_NOT_ACTIVE;
			m_fApplicationTime = 0.0f;
		}

		public void Expire()
		{
			m_bExpired = true;
			m_effectStatus = EffectStatus.EFFECT_EXPIRED;
			if( EffectManager.HasInstance )
			{
				EffectManager.Instance().MarkExpired(this);
			}
			OnEffectExpired();
		}

		public virtual bool OnApplyEffect(EventParticipant a_pParticipant)
		{
			if( m_effectResults == null || a_pParticipant == null )
			{
				return false;
			}
			m_participant = a_pParticipant;
			// If the requirements fail, the effect still becomes active and keeps its timer, but
			// its results do not run.
			m_bResultsRun = TestRequirement(m_participant);
			if( m_bResultsRun )
			{
				RunResults(m_participant);
			}
			m_bExpired = false;
			m_effectStatus = EffectStatus.EFFECT_ACTIVE;
			if( m_eDurationType == DurationType.DT_TIMED )
			{
				m_fActiveDuration = m_fDuration;
			}

			GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE, null);
			return true;
		}
		
		public void OnApplicationResume(float a_offset)
		{
            // An offset of exactly zero clears the remaining time, so the next OnTick removes the
            // effect. Otherwise the paused time is subtracted: 10 s left minus a 4 s pause leaves
            // 6 s.
            if (a_offset == 0f)
            {
                m_fActiveDuration = 0.0f;
            }
            else
            {
                m_fActiveDuration -= a_offset;
            }
		}

		public virtual void OnTick()
		{
			if( Expired )
			{
				return;
			}
			if( m_eDurationType == DurationType.DT_TIMED )
			{
				// Removal happens on the tick after the time reaches zero or below. A 0.5 s
				// duration with 0.3 s frames goes 0.5 → 0.2 → -0.1 and is removed on the third
				// tick.
				if( m_fActiveDuration > 0.0f )
				{
					m_fActiveDuration -= Time.deltaTime;
				}
				else
				{
					OnRemoveEffect();
				}
			}
		}

		public virtual void OnRemoveEffect()
		{
			m_fActiveDuration = 0.0f;

			// Expire sets the status to expired, so removing the same effect a second time does
			// not undo its results again.
			if (m_effectStatus == EffectStatus.EFFECT_ACTIVE && m_bResultsRun)
			{
				UndoResults();
			}

			Expire();

			if( GameClient.HasInstance )
			{
			    GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE, null);
			}
		}

		public void RunResults(EventParticipant a_participant)
		{
			m_effectResults.RunResults(a_participant);
		}
		
		public bool TestRequirement(EventParticipant a_participant)
		{
			bool result = m_effectRequirements.TestRequirement(a_participant);
			return result;
		}
		
		public virtual void UndoResults() {
			m_effectResults.UndoResults();
		}

		void OnEffectExpired()
		{
			if( OnExpiredEvent != null )
			{
				OnExpiredEvent(this);
			}
		}
    }
}
