/*
 * Blocks all input when run. On undo it computes the spirit respec refund through the game and
 * re-enables input, so input stays disabled for the whole span between the two calls.
 */
using UnityEngine;

class ApplyEssenceRefundResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_timeToWait;

    public ApplyEssenceRefundResult() : base()
    {

    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game.DisableAllInput();
        return true;
    }

    public override bool UndoResult()
    {
        Game.instance.RespecSpiritsCalcRefundAmount();
        Game.EnableAllInput(true);

        return true;
        
    }

    public override Result Clone()
    {
        ApplyEssenceRefundResult res = new ApplyEssenceRefundResult();

        res.m_timeToWait = m_timeToWait;

        return res;
    }

}
