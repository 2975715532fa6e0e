/*
 * Freezes the current fight's visual and pauses the combat timer when the ability starts, and
 * unfreezes the visual when it stops. The duration is a serialized base plus a global bonus,
 * scaled by a multiplier set through OnDurationIncreaseMultiplier.
 */
using UnityEngine;

public class FreezeEnemyAbility : AbilityCustomizer
{
	[SerializeField]
	protected float m_duration = 0.0f;
	protected float m_multiplier = 1;

	void Start()
	{
		m_abilityTemplate.OnAbilityStartedEvent += AbilityStartedHandler;
		m_abilityTemplate.OnAbilityStopEvent += AbilityStoppedHandler;
	}

	// Handle destruction events relevant to this Augment
	void OnDestroy()
	{
		m_abilityTemplate.OnAbilityStartedEvent -= AbilityStartedHandler;
		m_abilityTemplate.OnAbilityStopEvent -= AbilityStoppedHandler;
	}

	public override void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
	{
		// This shows the floored duration before effect modifiers and augmentation, so the text
		// can differ from the freeze actually applied.
		a_madlibs.AddArg("FREEZE_DURATION", Mathf.FloorToInt(CalculateDuration()));
	}

	protected void AbilityStoppedHandler(HeroAbilityTemplate a_abilityTemplate)
	{
		EndFreeze();
	}

	// Hook up any additional events that need to be triggered
	protected void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
	{
		if (Game.instance.Combat.CurrentFight == null)
		{
			//can't freeze what doesn't exist!
			return;
		}

		if (Game.instance.Combat.CurrentFight.Visual == null)
		{
			return;
		}

		float freezeDuration = CalculateDuration();
		// For example, base 5, global bonus 2 and multiplier 1.5 give 10.5. With effect modifier 2
		// and augmentation 1, the freeze and the timer pause last 21 seconds.
		freezeDuration *= Game.instance.QueryEffectModifiers(true);
		freezeDuration *= AppliedAugmentation;
		Game.instance.Combat.CurrentFight.Visual.Freeze(freezeDuration);

		if (Game.instance.Combat.Timer != null)
		{
			Game.instance.Combat.Timer.PauseFor(freezeDuration);
		}
	}

	void EndFreeze()
	{
		if (Game.instance.Combat.CurrentFight == null)
		{
			return;
		}

		if (Game.instance.Combat.CurrentFight.Visual == null)
		{
			return;
		}

		Game.instance.Combat.CurrentFight.Visual.UnFreeze();
	}

	private float CalculateDuration()
	{
		return m_multiplier * (m_duration + (float)GlobalStats.AllAbilityDurationModifier.Value);
	}

	public override void OnDurationIncreaseMultiplier(float a_multiplier)
	{
		m_multiplier = a_multiplier;
	}
}
