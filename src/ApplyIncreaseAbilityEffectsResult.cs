/*
 * Scales the game's effect modifiers while active: running subscribes a handler to the game's
 * modifier query, and undoing removes it.
 */
using UnityEngine;
using Platform;
using Platform.Logging;

class ApplyIncreaseAbilityEffectsResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_effectMultiplier = 1.2f;

    public ApplyIncreaseAbilityEffectsResult() : base()
    { }

    public override Result Clone()
    {
        ApplyIncreaseAbilityEffectsResult res = new ApplyIncreaseAbilityEffectsResult();
        res.m_effectMultiplier = m_effectMultiplier;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        game.OnQueryEffectModifiersEvent += new Game.OnQueryEffectModifiers(QueryEffectModifiersHandler);
        return true;
    }

    public override bool UndoResult()
    {
        Game game = Game.instance;
        // A new delegate removes the earlier subscription because delegates compare equal by
        // target and method.
        game.OnQueryEffectModifiersEvent -= new Game.OnQueryEffectModifiers(QueryEffectModifiersHandler);
        return true;
    }

    /// <summary>
    /// Multiplies the running total, so handlers stack multiplicatively. With the default 1.2, an
    /// accumulation of 1.0 becomes 1.2, and two active instances give 1.44. The consume flag does
    /// not change what this handler does.
    /// </summary>
    protected void QueryEffectModifiersHandler(ref float a_modifierAccumulation, bool a_consume)
    {
        a_modifierAccumulation *= m_effectMultiplier;
    }

}
