/*
 * Runs a boost asset's timed clicker effect and reports when it ends. Activate makes a private
 * copy of the asset's effect the first time, resets it and sets its duration from the asset. It
 * then applies the copy through the effect manager and raises the boost-used client event. On
 * expiry, the handler calls OnBoostExpiredEvent, stops listening and tells the game which boost
 * ended. Cancel removes the effect and clears the asset and callback.
 */
using UnityEngine;
using System;
using Platform.Utility;

using Object = UnityEngine.Object;

////////////////////////////////////////
// A gameplay boost is 
//		(boosts the behavior/stat of) 
//		a token applying 
//			a timed clicker effect.

public class BoostInstance
{
	/// <summary>
	/// Stays null until the first Activate, so the timer properties read 0 and Active reads false
	/// before then.
	/// </summary>
	private ClickerEffects.ClickerEffect m_activeEffect;

	public float BoostTimer { get { return m_activeEffect != null ? m_activeEffect.ActiveDuration : 0; } }
	public float BoostTimerLength { get { return m_activeEffect != null ? m_activeEffect.m_fDuration : 0; } }
	public bool Active { get { return m_activeEffect != null ? !m_activeEffect.Expired : false; } }
	public BoostAsset Boost { get; private set; }
	public Action OnBoostExpiredEvent { get; set; }

	public BoostInstance(BoostAsset a_asset)
	{
		Boost = a_asset;
	}

	public void Activate()
	{
		if (m_activeEffect == null)
		{
			m_activeEffect = Boost.Effect.Clone();
		}
		// Removing before adding keeps exactly one subscription on the reused copy, however many
		// times Activate runs.
		m_activeEffect.OnExpiredEvent -= EffectExpiredHandler;
		m_activeEffect.OnExpiredEvent += EffectExpiredHandler;
		m_activeEffect.Reset();
		// Set after Reset so the asset's total boost time replaces the duration copied from the
		// template effect.
		m_activeEffect.m_fDuration = Boost.GetTotalBoostTime();

		EventParticipant ep = new EventParticipant();
		Singleton<EffectManager>.Instance().ApplyEffect(ep, m_activeEffect, false);

		MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BOOST_USED, null);
	}

	public void Cancel()
	{
		Singleton<EffectManager>.Instance().RemoveEffect( m_activeEffect );
		m_activeEffect = null;
		Boost = null;
		OnBoostExpiredEvent = null;
    }

	protected void EffectExpiredHandler(ClickerEffects.ClickerEffect a_effect)
	{
		if( OnBoostExpiredEvent != null ) {
			OnBoostExpiredEvent();
        }
		if (m_activeEffect != null)
		{
			// Detaching here means a later Activate re-subscribes once rather than stacking
			// handlers.
			m_activeEffect.OnExpiredEvent -= EffectExpiredHandler;
        }
		Game.instance.BoostEffectEnded(Boost);
	}
}
