/*
 * Sets GoldAbilitiesPercentBuffFromTalent to a linear bonus, the inspector percent per level times
 * the level, whenever the level changes, and formats the same value for the current and next
 * level.
 */
using UnityEngine;

public class ImproveAllGoldAbilityTalent : SpiritTalentTemplate {

    [SerializeField]
    private float m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel() {
        GlobalStats.GoldAbilitiesPercentBuffFromTalent.Set(this.CalculateBonus(0));
    }

    protected float CalculateBonus(int a_lvl = 0) {
        // 0 selects the current Level. For example, 2.5 per level at level 4 gives 10.
        return this.m_PercentStatIncreasePerLevel * (a_lvl == 0 ? this.Level: a_lvl);
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
