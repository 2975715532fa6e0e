using System;
using UnityEngine;
using ClickerEffects;

/// <summary>
/// Clicks the enemy automatically for the ability's duration once the ability triggers, through a
/// timed effect holding an ApplyAutoClickResult, and then raises AutoClickerStartedEvent.
/// </summary>
public class AutoClickerAbility : AbilityCustomizer
{
	[SerializeField]
	protected float m_clicksPerSecond = 0f;

	EventParticipant m_participant = new EventParticipant();

	public Action AutoClickerStartedEvent { get; set; }

	void Start()
	{
		m_abilityTemplate.OnAbilityTriggeredEvent += AbilityTriggeredHandler;
	}

	void OnDestroy()
	{
		m_abilityTemplate.OnAbilityTriggeredEvent -= AbilityTriggeredHandler;
	}

	protected void AbilityTriggeredHandler(HeroAbilityTemplate a_abilityTemplate)
	{
		ClickerEffect clickerEffect = new ClickerEffect();
		// The template's countdown follows the effect, which includes the global duration bonus.
		clickerEffect.m_fDuration = m_abilityTemplate.AbilityEffectTime + (float)GlobalStats.AllAbilityDurationModifier.Value;
		m_abilityTemplate.ActiveTimeRemaining = clickerEffect.m_fDuration;

		ApplyAutoClickResult autoClick = new ApplyAutoClickResult();
		autoClick.m_clicksPerSecond = m_clicksPerSecond * Game.instance.QueryEffectModifiers(true) * AppliedAugmentation;
		clickerEffect.m_effectResults.AddResult(autoClick);
		EffectManager.Instance().ApplyEffect(m_participant, clickerEffect, false);

		if (AutoClickerStartedEvent != null)
		{
			AutoClickerStartedEvent();
		}
	}
}
