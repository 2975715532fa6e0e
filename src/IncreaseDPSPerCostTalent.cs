/*
 * Sets DPTBonusBaseSpirit to a bonus that grows with the sum of all levels up to the current one,
 * so each level adds more than the one before it.
 */
using UnityEngine;

public class IncreaseDPSPerCostTalent : SpiritTalentTemplate
{

    [SerializeField]
    protected int m_dpsBoostPerCost = 10;

    protected override void UpdateLevel()
    {
        GlobalStats.DPTBonusBaseSpirit.Set(this.CalculateBonus(this.Level));
    }

    protected BigInteger CalculateBonus(int a_lvl)
    {
        // The loop sums 1 through a_lvl. Level 4 gives 10, and times the default 10 per cost that
        // is 100. Here 0 means level 0 rather than the current Level, and it gives 0.
        long count = 0;
        for (int i = 1; i <= a_lvl; i++)
        {
            count += i;
        }
        BigInteger result = count * this.m_dpsBoostPerCost;
        return result;
    }

    public override string GetDescriptionValue()
    {
        return this.CalculateBonus(Level).ToDisplayString();
    }

    public override string GetNextLevelDescriptionValue()
    {
        return this.CalculateBonus(Level + 1).ToDisplayString();
    }
}
