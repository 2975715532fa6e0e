/*
 * Keeps the list of active clicker effects: it applies them, ticks them on each Update and removes
 * the expired ones. An effect expires itself through ClickerEffect.Expire, which calls MarkExpired
 * to queue it. Update empties that queue only after every effect has ticked, so the active list is
 * not changed while it is being iterated. On resume after a pause, the paused wall-clock seconds
 * are taken off each timed effect's remaining duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Platform.Logging;
using Platform.Utility;
using Platform;

public class EffectManager : Singleton<EffectManager>
{
	protected static string SUBSYSTEM = "EffectManager";

	protected List<ClickerEffects.ClickerEffect> m_activeEffects = new List<ClickerEffects.ClickerEffect>();
	protected Queue<ClickerEffects.ClickerEffect> m_expiredEffects = new Queue<ClickerEffects.ClickerEffect>();

	public void ApplyEffect(EventParticipant a_participant, ClickerEffects.ClickerEffect a_effect, bool a_bCloneEffect = true)
	{
		if( a_effect == null ) 
		{
			return;
		}

		// The id is generated on the source effect before cloning, so a clone carries the same id
		// as its template.
		a_effect.GenId();
		ClickerEffects.ClickerEffect effect;

		if( a_bCloneEffect )	{
			effect = a_effect.Clone();
		}
		else
		{
			effect = a_effect;
		}

		// Only effects whose ApplicationTime is still zero get a timestamp. Clones start at zero
		// because the copy constructor does not copy that value.
		SetEffectTimeStamp(effect);
	    // Only effects whose OnApplyEffect returns true are tracked. It returns false for a null
	    // participant or a null result list.
	    if (effect.OnApplyEffect(a_participant)) 
		{
            m_activeEffects.Add(effect);
	    }
	}

	public ClickerEffects.ClickerEffect GetEffectById(int a_iEffectId)
	{
		for( int i = 0; i < m_activeEffects.Count; ++i)
		{
			ClickerEffects.ClickerEffect pEffect = m_activeEffects[i];
			if( pEffect.EffectId == a_iEffectId )
			{
				return pEffect;
			}
		}
		return null;
	}

	public bool HasEffect(int a_effectID)
	{
		// Id 0 is treated as unassigned and never matches.
		if (a_effectID == 0)
			return false;

		for (int j = 0; j < m_activeEffects.Count; ++j)
		{
			ClickerEffects.ClickerEffect effect = m_activeEffects[j];
			if (effect.EffectId == a_effectID)
				return true;
		}

		return false;
	}
	public bool HasEffect(ClickerEffects.ClickerEffect a_effect)
	{
		if( a_effect == null ) 
		{
			return false;
		}

		return HasEffect(a_effect.EffectId);
	}

	public bool RemoveEffect(ClickerEffects.ClickerEffect a_pEffect)
	{
		if( a_pEffect == null )
		{
			return false;
		}
		// This runs only the effect's own teardown. The effect leaves m_activeEffects on the next
		// Update, after Expire has queued it.
		a_pEffect.OnRemoveEffect();
		return true;
	}

	public bool RemoveEffect(int a_iEffectId)
	{
		if( !HasEffect(a_iEffectId) )
		{
			return false;
		}
		return RemoveEffect(GetEffectById(a_iEffectId));
	}

	protected void SetEffectTimeStamp(ClickerEffects.ClickerEffect a_effect)
	{
		if( a_effect != null && a_effect.ApplicationTime == 0.0f )
		{
			a_effect.ApplicationTime = UnityEngine.Time.timeSinceLevelLoad;
		}
	}

	public void MarkExpired(ClickerEffects.ClickerEffect a_effect)
	{
		if( a_effect == null )
		{
			return;
		}

		// Only effects that are already expired and are found by id among the active effects are
		// queued.
		if(!a_effect.Expired || !HasEffect(a_effect))
		{
			return;
		}

        m_expiredEffects.Enqueue(a_effect);
	}

	public void ExpireAll()
	{
		// Each RemoveEffect queues the effect through MarkExpired during the loop, and both
		// collections are then cleared outright.
		foreach( ClickerEffects.ClickerEffect effect in m_activeEffects ) {
			if( !effect.Expired ) {
				RemoveEffect(effect);
			}
		}
		m_activeEffects.Clear();
        m_expiredEffects.Clear();
	}

    private System.DateTime m_pauseTime;
    public void OnApplicationPause(bool a_paused)
    {
        // is it paused
        if (a_paused)
        {
            m_pauseTime = System.DateTime.UtcNow;
        }
        else
        {
            var pausedDuration = System.DateTime.UtcNow - m_pauseTime;
            float diff = 0.0f;
            // Example: a 90 s pause gives diff = 90, so a timed effect with 120 s left keeps 30 s.
            diff = (float)pausedDuration.TotalSeconds;

			for( int index = 0; index < m_activeEffects.Count; ++index )
			{
				ClickerEffects.ClickerEffect effect = m_activeEffects[index];
				// Constant effects have no countdown, so only timed ones are adjusted.
				if( effect == null ||
					effect.DurType == ClickerEffects.ClickerEffect.DurationType.DT_CONSTANT )
                {
                    continue;
                }

                effect.OnApplicationResume(diff);
            }
        }
    }

	public void Update()
	{
		for( int index = 0; index < m_activeEffects.Count; ++index ) {
			ClickerEffects.ClickerEffect effect = m_activeEffects[index];
			if( effect == null )
            {
                continue;
            }

			effect.OnTick();
		}
		while( m_expiredEffects.Count > 0 ) {
			// Removal is by reference; a dequeued effect that is no longer in the list is simply
			// ignored.
			m_activeEffects.Remove(m_expiredEffects.Dequeue());
		}
	}
}
