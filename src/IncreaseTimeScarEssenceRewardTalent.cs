/*
 * Sets TimescarBossEssenceDropPercentBuff to the percent per level times the level on each level
 * change, and shows the same value for the current and next level.
 */
using UnityEngine;

public class IncreaseTimeScarEssenceRewardTalent : SpiritTalentTemplate
{

    [SerializeField]
    private float m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel()
    {
        GlobalStats.TimescarBossEssenceDropPercentBuff.Set(this.CalculateBonus(0));
    }

    protected float CalculateBonus(int a_lvl = 0)
    {
        // 0 selects the current Level. For example, 4 per level at level 3 gives 12.
        return this.m_PercentStatIncreasePerLevel * (a_lvl == 0 ? this.Level : a_lvl);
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
