/*
 * Sets GoldenEnemyChancePercentBuff to the percent increase per level times the level on each
 * level change, and shows that value for the current and next level as plain float text.
 */
using UnityEngine;

public class IncreaseGoldEnemyChanceTalent : SpiritTalentTemplate {
    [SerializeField]
    private float m_PercentIncreasePerLevel;

    private ClickerEffects.ClickerEffect m_effect;
    private ApplyStatListIntModifier m_result;
    private bool m_isInitialized = false;
    private float m_chanceincrease;

    //========================
    //Overriden Functions
    //========================
    protected override void UpdateLevel() {
        GlobalStats.GoldenEnemyChancePercentBuff.Set(this.CalculateBonus(0));
    }

    protected float CalculateBonus(int a_lvl = 0){
        // 0 means the current Level. For example, 1.5 per level at level 4 gives 6.
        return this.m_PercentIncreasePerLevel * (a_lvl == 0 ? this.Level:a_lvl);
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        // Level + 1 previews the next upgrade without writing the stat.
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
