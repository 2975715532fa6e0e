/*
 * Looks up a global stat by the name set in the inspector and sets it to the percent per level
 * times the level. The same linear value is shown for the current and next level.
 */
using UnityEngine;

public class ImproveCriticalHitChancePerClickTalent : SpiritTalentTemplate {

    [SerializeField]
    private float m_PercentStatIncreasePerLevel;
    [SerializeField]
    private string m_NameOfGlobalStat = "CriticalChanceBoostPerClick";


    protected override void UpdateLevel() {
        // A null or empty name leaves all stats unchanged.
        if (string.IsNullOrEmpty(this.m_NameOfGlobalStat))
        {
            return;
        }
        // The stat is fetched as a double stat, and the float bonus is widened to double when it
        // is set.
        Stat<double> dpsStat = GlobalStats.GetStat<double>(this.m_NameOfGlobalStat);
        dpsStat.Set(this.CalculateBonus(0));
    }

    protected float CalculateBonus(int a_lvl = 0) {
        // 0 selects the current Level. For example, 0.5 per level at level 6 gives 3.
        return this.m_PercentStatIncreasePerLevel * (a_lvl == 0 ? this.Level:a_lvl);
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
