/*
 * Sets DPTActiveClickingBonus to the percent per level times the level, cut to a whole BigInteger.
 * On each level change it also copies its inspector timeout into
 * Game.instance.ActiveClickingTimeOut.
 */
using UnityEngine;

public class ImproveDPSWhileClickingTalent : SpiritTalentTemplate {

    [SerializeField]
    private float m_PercentStatIncreasePerLevel;
    [SerializeField]
    private float m_ActiveClickingTimout;

    protected override void UpdateLevel()
    {
        GlobalStats.DPTActiveClickingBonus.Set(this.CalculateBonus(0));
        Game.instance.ActiveClickingTimeOut = this.m_ActiveClickingTimout;
    }

    protected BigInteger CalculateBonus(int a_lvl = 0)
    {
        // The cast to long drops the fraction. For example, 1.5 per level at level 3 gives 4.5,
        // which is stored as 4.
        return new BigInteger((long)(this.m_PercentStatIncreasePerLevel * (a_lvl == 0 ? this.Level : a_lvl)));
    }

    public override string GetDescriptionValue()
    {
        // ToDisplayString formats the BigInteger for the talent text.
        return this.CalculateBonus(0).ToDisplayString();
    }

    public override string GetNextLevelDescriptionValue()
    {
        return this.CalculateBonus(this.Level + 1).ToDisplayString();
    }

}
