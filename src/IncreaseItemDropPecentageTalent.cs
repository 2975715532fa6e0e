/*
 * Sets ItemChanceKillBoostSpirit to the percent per level times the level, cut to a whole long, on
 * each level change.
 */
using UnityEngine;

public class IncreaseItemDropPecentageTalent : SpiritTalentTemplate {

    [SerializeField]
    private float m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel() {
        // The stat holds a long, so the bonus is truncated before it is set.
        StatWrapper<long> item_stat = GlobalStats.ItemChanceKillBoostSpirit;
        item_stat.Set(CalculateBonus(0));
    }

    protected long CalculateBonus(int a_lvl = 0){
        // For example, 2.5 per level at level 3 gives 7.5, which is stored as 7.
        return (long)(this.m_PercentStatIncreasePerLevel * (a_lvl == 0 ? this.Level : a_lvl));
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
