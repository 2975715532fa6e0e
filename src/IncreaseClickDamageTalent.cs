/*
 * Sets DPAttackSpiritBoost to the percent per level times the level, cut to a whole long, whenever
 * the level changes.
 */
using UnityEngine;

public class IncreaseClickDamageTalent : SpiritTalentTemplate {

    [SerializeField]
    private float m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel()
    {
        GlobalStats.DPAttackSpiritBoost.Set(this.CalculateBonus(0));
    }

    protected long CalculateBonus(int a_lvl = 0)
    {
        // The fraction is dropped. For example, 12.5 per level at level 3 gives 37.5, which is
        // stored as 37.
        return (long) (this.m_PercentStatIncreasePerLevel * (a_lvl == 0 ? this.Level:a_lvl));
    }

    public override string GetDescriptionValue()
    {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue()
    {
        return this.CalculateBonus(this.Level + 1).ToString();
    }

}
