using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using ClickerEffects;

/// <summary>
/// Turns each configured stat result into a timed effect or a permanent change when the hero
/// ability starts, and fills the ability text with the values.
/// </summary>
public class ApplyStatAbility : AbilityCustomizer
{
	//these next variables are for ApplyStatAbility Ability

	[SerializeField]
	protected bool m_isPermanent = false;									//if the stat permanent?
	[SerializeField]
	protected List<ApplyStatResult> m_statResults = new List<ApplyStatResult>();

	EventParticipant m_participant = new EventParticipant();
	
	void Start()
	{
		m_abilityTemplate.OnAbilityStartedEvent += AbilityStartedHandler;
	}

	// Handle destruction events relevant to this Augment
	void OnDestroy()
	{
		m_abilityTemplate.OnAbilityStartedEvent -= AbilityStartedHandler;
	}

	/// <summary>
	/// Adds one "STAT_" argument per stat result; a stat type that is neither int nor float leaves
	/// an empty value.
	/// </summary>
	public override void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
	{
		//ok so parse our statResults and populate the madlib block
		foreach (ApplyStatResult result in m_statResults)
		{
			//attack crits and max crits is an int
			//speed is a float
			string statValue = string.Empty;
			if (result.m_statType == StatDescription.StatType.StatInt)
			{
				statValue = result.m_statValue;
			}
			else if (result.m_statType == StatDescription.StatType.StatFloat)
			{
				//load the stat value as a float
				//multiply 100 to display it as a percentage
				statValue = ((float.Parse(result.m_statValue, CultureInfo.InvariantCulture) * 100)).ToString();
			}

			// Only stats with a named extra calculation stat get adjusted, so other texts show the
			// raw configured value.
			if (!string.IsNullOrEmpty(result.m_additionalMadlibCalculationStat))
			{
				AdditionalStatMadlibs(result.m_additionalMadlibCalculationStat, ref statValue);
			}

			a_madlibs.AddArg("STAT_" + result.m_statName, statValue);
		}
	}

	/// <summary>
	/// A long stat is added as a flat amount, a double stat as a percentage bonus; if neither
	/// exists the value is left unchanged.
	/// </summary>
	void AdditionalStatMadlibs(string a_calcStat, ref string a_statValue)
	{
		Stat<long> additionalValueLongStat = GlobalStats.Table.TryGetStat<long>(a_calcStat);
		if (additionalValueLongStat != null)
		{
			// int.Parse throws if the value holds a decimal, so this path needs a whole-number
			// stat value.
			a_statValue = (int.Parse(a_statValue) + additionalValueLongStat.Value).ToString();
			return;
		}

		Stat<double> additionalValueDoubleStat = GlobalStats.Table.TryGetStat<double>(a_calcStat);
		if (additionalValueDoubleStat != null)
		{
			// Example: value 50 with a stat of 20 gives 50 * 0.2 + 50 = 60.
			a_statValue = ((double.Parse(a_statValue) * (additionalValueDoubleStat.Value / 100)) + double.Parse(a_statValue)).ToString();
			return;
		}
	}

	//this called on the HeroAbilityTemplate when the skill is used
	protected void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
	{
		ApplyStats();
	}

	void ApplyStats()
	{
		// The combined multiplier is fixed at start time; later modifier changes do not affect an
		// effect already applied.
		float powerMultiplier = Game.instance.QueryEffectModifiers(true);
		powerMultiplier *= AppliedAugmentation;
		if (m_isPermanent)	//permanent, so apply permanently
		{
			foreach(ApplyStatResult result in m_statResults)
			{
				// Each use works on a clone so the serialized template results never carry a
				// multiplier from an earlier use.
				ApplyStatResult clonedStat = result.Clone() as ApplyStatResult;
				clonedStat.StatEffectMultiplier = powerMultiplier;
				clonedStat.RunResult(m_participant);
			}
		}
		else 				//temporary, so create a new effect
		{
			ClickerEffect clickerEffect = new ClickerEffect();
			clickerEffect.m_fDuration = m_abilityTemplate.AbilityEffectTime + (float)GlobalStats.AllAbilityDurationModifier.Value;
			// Keeps the template's countdown in step with the longer duration that includes the
			// global modifier.
			m_abilityTemplate.ActiveTimeRemaining = clickerEffect.m_fDuration; //hack to fix template timer
			//go grab our stats
			foreach(ApplyStatResult result in m_statResults)
			{
				ApplyStatResult clonedStat = result.Clone() as ApplyStatResult;
				clonedStat.StatEffectMultiplier = powerMultiplier;
				clickerEffect.m_effectResults.AddResult(clonedStat);
			}

			//all done, so apply the effect and let it go
			Singleton<EffectManager>.Instance().ApplyEffect(m_participant, clickerEffect, false);
		}
	}
}
