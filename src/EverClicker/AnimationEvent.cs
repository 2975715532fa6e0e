/*
 * Binds an AnimationEventAsset to an owner object. The constructor calls Initialize, which passes
 * the owner to each action in the asset's list. PlayEvent and StopEvent forward to the asset's
 * Raise and StopEvent only when an asset is set.
 */
using System;
using UnityEngine;
using Platform.Logging;

namespace EverClicker
{
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class AnimationEvent
	{
		protected AnimationEventAsset m_animEventAsset;

		public AnimationEvent(AnimationEventAsset a_eventAsset, GameObject a_owner)
		{
			m_animEventAsset = a_eventAsset;
			Initialize(a_owner);
		}

		public virtual void Initialize(GameObject a_owner)
		{
			// With a null asset, construction still succeeds, and later play and stop calls do
			// nothing.
			if ( m_animEventAsset == null )
			{
				Platform.Logging.Logger.LogError("AnimationEvent", "Initialize called with a null AnimationEventAsset");
				return;
			}

			foreach ( AnimationAction action in m_animEventAsset.ActionList )
			{
				action.Initialize(a_owner);
			}
		}

		public virtual void PlayEvent(EventParticipant a_participant)
		{
			if ( m_animEventAsset != null )
			{
				m_animEventAsset.Raise(a_participant);
			}
		}

		public virtual void StopEvent(EventParticipant a_participant)
		{
			if ( m_animEventAsset != null )
			{
				m_animEventAsset.StopEvent(a_participant);
			}
		}
	}
}
