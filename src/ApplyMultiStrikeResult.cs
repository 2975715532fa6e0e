/*
 * Turns on combat multi-strike with the saved strike count, chance and delay when run, and turns
 * it off when undone. Both steps happen only when a game instance exists. GetDisplayInfo hands the
 * same three values to display text as the CHANCE, DELAY and STRIKE madlib entries.
 */
using System.Collections.Generic;

public class ApplyMultiStrikeResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_multiStrikeChance = 80f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_multiStrikeDelay = 0.5f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_multiStrike = 2;

    public override Result Clone()
    {
        ApplyMultiStrikeResult result = new ApplyMultiStrikeResult();
        result.m_multiStrikeChance = m_multiStrikeChance;
        result.m_multiStrikeDelay = m_multiStrikeDelay;
        result.m_multiStrike = m_multiStrike;
        return result;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        if (game)
        {
            // The arguments go in the order count, chance, delay, which differs from the field
            // order.
            game.Combat.EnableMultiStrike(m_multiStrike, m_multiStrikeChance, m_multiStrikeDelay);
        }

        return true;
    }

    public override bool UndoResult()
    {
        if (Game.instance)
        {
            // Disabling takes no values, so undo clears multi-strike whatever settings enabled it.
            Game.instance.Combat.DisableMultiStrike();
        }

        return true;
    }

    public override void GetDisplayInfo(EventParticipant a_participant, ref List<Platform.DisplayInfo> a_inOutList)
    {
        // Plain ToString uses the current culture, so the delay 0.5 can show with a comma as its
        // decimal mark.
        a_inOutList.Add(new MadlibDisplayInfo("CHANCE", m_multiStrikeChance.ToString()));
        a_inOutList.Add(new MadlibDisplayInfo("DELAY", m_multiStrikeDelay.ToString()));
        a_inOutList.Add(new MadlibDisplayInfo("STRIKE", m_multiStrike.ToString()));
    }
}
