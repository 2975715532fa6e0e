using System.Collections.Generic;
using UnityEngine;
using ClickerEffects;

/// <summary>
/// When the hero ability starts, applies the configured stat list modifiers as one effect that
/// lasts the ability's duration.
/// </summary>
public class ApplyStatListAbility : AbilityCustomizer
{
	[SerializeField]
	protected List<ApplyStatListIntModifier> m_statResults = new List<ApplyStatListIntModifier>();

	EventParticipant m_participant = new EventParticipant();

	void Start()
	{
		m_abilityTemplate.OnAbilityStartedEvent += AbilityStartedHandler;
	}

	void OnDestroy()
	{
		m_abilityTemplate.OnAbilityStartedEvent -= AbilityStartedHandler;
	}

	protected void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
	{
		ClickerEffect clickerEffect = new ClickerEffect();
		clickerEffect.m_fDuration = m_abilityTemplate.AbilityEffectTime + (float)GlobalStats.AllAbilityDurationModifier.Value;
		m_abilityTemplate.ActiveTimeRemaining = clickerEffect.m_fDuration;
		// Clones keep the serialized modifiers free of the applied state of each use.
		foreach (ApplyStatListIntModifier result in m_statResults)
		{
			clickerEffect.m_effectResults.AddResult(result.Clone());
		}

		EffectManager.Instance().ApplyEffect(m_participant, clickerEffect, false);
	}
}
