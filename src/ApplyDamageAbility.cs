using UnityEngine;

/// <summary>
/// When the hero ability triggers, deals a percent of the current enemy's maximum health as direct
/// damage, scaled by the effect modifiers and the augmentation.
/// </summary>
public class ApplyDamageAbility : AbilityCustomizer
{
	[SerializeField]
	protected float m_healthPercent = 0f;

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
		if (Game.instance.CurrentFight == null || Game.instance.CurrentFight.Visual == null || Game.instance.CurrentFight.Visual.Enemy == null)
		{
			return;
		}

		float percent = m_healthPercent * Game.instance.QueryEffectModifiers(true) * AppliedAugmentation;
		Game.instance.DealDirectDamage(BigInteger.GetPercent(Game.instance.CurrentFight.Visual.Enemy.maxHealth, percent));
	}
}
