/*
 * Base for idle talents that builds a bonus curve from four inspector values: a starting step that
 * shrinks by a fixed amount every few levels but never goes below a floor. It also formats that
 * curve as text for the current level and for the next one.
 */
using UnityEngine;

public abstract class IdleTalent : SpiritTalentTemplate {

    [SerializeField]
    private float m_startingBonus;
    [SerializeField]
    private int m_numLevelsPerReduction;
    [SerializeField]
    private float m_standardReduction;
    [SerializeField]
    private float m_minimumBonusPerLevel;

    //========================
    //Overriden Functions
    //========================
    protected float CalculateBonus(int a_lvl = 0) {
        // An argument of 0 means the current Level. Example with starting 10, reduction 2 every 3
        // levels and floor 3: the result starts at 10, levels 1 and 2 add 10 each, and level 3
        // adds 8, giving 38.
        if (a_lvl == 0) {
            a_lvl = this.Level;
        }
        // Negative levels give 0. Level 0 also gives 0 when the current Level is below 1.
        if (a_lvl < 1) {
            return 0;
        }
        float bonus = this.m_startingBonus;
        float currentReduction = this.m_startingBonus;
        for (int i = 1; i <= a_lvl; i++) {
            if (i % this.m_numLevelsPerReduction == 0) {
                currentReduction -= this.m_standardReduction;
            }
            // The floor is checked at every step, so once the step reaches the minimum it stays
            // there for all later levels.
            if (currentReduction < this.m_minimumBonusPerLevel) {
                currentReduction = this.m_minimumBonusPerLevel;
            }
            bonus += currentReduction;
        }
        return bonus;
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
