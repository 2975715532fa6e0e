/*
 * A key-frame action that, when run, passes its saved clicker effect to the effect manager. As its
 * ability value it reports the amount of the effect's first give-resource result, typed as a big
 * integer.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Boosts = System.Collections.Generic.List<ClickerEffects.ClickerEffect>;

/// <summary>
/// Apply Effect Action.
/// 
/// Applies a specific clicker effect
/// </summary>
public class ApplyEffectAction : KeyFrameAction
{
    /// <summary>
    /// Effect to apply
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ClickerEffects.ClickerEffect m_pEffect = new ClickerEffects.ClickerEffect();

    public ApplyEffectAction()                          { }

    public override object AbilityValue
    {
        get
        {
            // Reading the value also sets the ability data type as a side effect, so callers see
            // the big-integer type even when no result matches.
            this.AbilityVarDataType = BigInteger.BigIntegerType;
            return GetEffectValue();
        }
    }

    private object GetEffectValue()
    {
        if (m_pEffect != null)
        {
            // Walks the effect's results in order, skipping null entries, and stops at the first
            // one that is a give-resource result.
            SerializedList.Iterator<ClickerEffects.ClickerResult> itr = m_pEffect.m_effectResults.GetResults().GetIterator<ClickerEffects.ClickerResult>();
            while (itr.MoveNextNotNull())
            {
                // The value is read from a clone of the stored result, not from the result itself.
                ClickerEffects.ClickerResult result = itr.Item.Clone() as ClickerEffects.ClickerResult;
                if (result != null && result is ApplyGiveResourceResult)
                {
                    return new BigInteger(result.GetValue());
                }
            }
        }

        // Reached when the effect is null or has no give-resource result; this returns a plain 0,
        // not a big integer.
        return 0;
    }

    /// <summary>
    /// Initializes the action.
    /// </summary>
    /// <param name="a_owner">game object which owns the action.</param>
    /// <param name="a_parent">key frame which holds the action</param>
    public override void InitializeAction(UnityEngine.GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);
    }

    public override bool RunCommand(GameActionContext a_context)
    {
        // A missing context or effect, or a missing or destroyed source object, ends the run early
        // but still reports success.
        if (a_context == null || m_pEffect == null)
        {
            return true;
        }

        UnityEngine.GameObject pObj = a_context.SourceGameObject;
        if (!pObj)
        {
            return true;
        }

        EventParticipant participant = new EventParticipant();
        if (EffectManager.HasInstance)
        {
			// The participant is created here with no data added; nothing is applied when the
			// effect manager has no instance.
			EffectManager.Instance().ApplyEffect(participant, m_pEffect, true);
        }

        return true;
    }
};
