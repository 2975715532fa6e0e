/*
 * Multiplies the client's current gold by m_multiplier. It does this by adding current gold times
 * (m_multiplier minus 1), rounded to the nearest whole amount, through AddGold.
 */
using Platform;
using UnityEngine;

internal class ApplyMultiplyCurrentGoldResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_multiplier;

    public override Result Clone()
    {
        ApplyMultiplyCurrentGoldResult cloneObj = new ApplyMultiplyCurrentGoldResult();
        cloneObj.m_multiplier = m_multiplier;
        return cloneObj;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        // With 1000 gold and m_multiplier 3, 2000 is added for 3000 in total. Any multiplier of 1
        // or below adds 0 and never removes gold.
        float multiplier = Mathf.Max(0f, m_multiplier - 1); // We subtract 1 due to gold already being added at this point
        Platform.Utility.MonoSingleton<GameClient>.Instance.AddGold(BigInteger.Multiply(Platform.Utility.MonoSingleton<GameClient>.Instance.CurrentGold, multiplier,
            BigInteger.RoundingModeType.RoundNearest), false);
        return true;
    }
}
