/*
 * Sets CriticalDamageBuffSpirit to a whole-number percent per level times the level each time the
 * level changes.
 */
using UnityEngine;

public class IncreaseCriticalDamageTalent : SpiritTalentTemplate {

    [SerializeField]
    private int m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel()
    {
        GlobalStats.CriticalDamageBuffSpirit.Set(this.CalculateBonus(0));
    }

    protected long CalculateBonus(int a_lvl = 0)
    {
        // Both factors are int, so the product is computed as an int and then widened to long. For
        // example, 15 per level at level 4 gives 60.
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
