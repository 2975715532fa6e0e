/*
 * Gives a hero's ability a chance to supercharge itself each time it becomes ready. RunResult
 * reads the hero from the participant's HeroEventData, stores it and subscribes to the ability's
 * ready event. UndoResult unsubscribes from the ability of that same stored hero.
 */
using Platform.Utility;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class ApplyAutoSuperchargeResult : ClickerEffects.ClickerResult
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_percentChance = 0.25f;

    /// <summary>
    /// Stored so UndoResult reaches the same ability it subscribed to. If RunResult found no hero
    /// data, undo does nothing.
    /// </summary>
    protected HeroEventData m_heroData;

    public ApplyAutoSuperchargeResult() : base()
	{
	}

	public override Result Clone ()
	{
        ApplyAutoSuperchargeResult newAutoSuperchargeResult = new ApplyAutoSuperchargeResult();
        newAutoSuperchargeResult.m_percentChance = this.m_percentChance;

        return newAutoSuperchargeResult;
	}

    public override bool RunResult(EventParticipant a_participant)
    {
        m_heroData = a_participant.GetDataByType<HeroEventData>();
        if (m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
        {
            HeroAbilityTemplate heroAbility = m_heroData.HeroData.HeroAbility;
            heroAbility.OnAbilityReadyEvent += OnAbilityReady;
        }

        return true;
    }

    public override bool UndoResult()
    {
        if (m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
        {
            HeroAbilityTemplate heroAbility = m_heroData.HeroData.HeroAbility;
            heroAbility.OnAbilityReadyEvent -= OnAbilityReady;
        }

        return true;
    }
    private void OnAbilityReady(HeroAbilityTemplate a_template)
    {
        float multiplier = 1f;
        // The multiplier output is not used; only whether a supercharge is already active matters.
        bool superCharged = a_template.SuperChargeActive( out multiplier);
        // UnityEngine.Random.value lies in [0, 1], so the default 0.25 gives about a one-in-four
        // chance, 1 always fires, and 0 fires only on an exact zero roll.
        if (!superCharged && UnityEngine.Random.value <= m_percentChance)
        {
            a_template.SuperCharge();
        }
    }
}
