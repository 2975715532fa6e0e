/*
 * Sets AllAbilityDurationModifier to the duration increase per level times the level on each level
 * change, and shows that value for the current and next level.
 */
using UnityEngine;

public class IncreaseAllAbilityDurationsTalent : SpiritTalentTemplate {
    [SerializeField]
    private float m_durationIncreasePerLevel;

    private ClickerEffects.ClickerEffect m_effect;
    private bool m_isInitialized = false;
    private float m_originalDuration;

    //========================
    //Overriden Functions
    //========================
    protected override void UpdateLevel() {
        GlobalStats.AllAbilityDurationModifier.Set(this.CalculateBonus(0));
    }

    protected float CalculateBonus(int a_lvl = 0){
        // 0 means the current Level. For example, 0.5 per level at level 6 gives 3.
        return this.m_durationIncreasePerLevel * (a_lvl == 0 ? this.Level : a_lvl);
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        // Passing Level + 1 gives the value after the next upgrade without changing Level, so no
        // stat is written here.
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
