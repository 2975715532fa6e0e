/*
 * Sets PrePurchasedFighterLevels to the fighter levels per talent level times the level, cut to a
 * whole long, whenever the level changes.
 */
using UnityEngine;

public class PrepurchaseFighterLevelsTalent : SpiritTalentTemplate {

    public float m_FigherLevelPerTalentLevel;

    protected override void UpdateLevel()
    {
        GlobalStats.PrePurchasedFighterLevels.Set(this.CalculateBonus(0));
    }

    protected long CalculateBonus(int a_lvl = 0)
    {
        // The fraction is dropped. For example, 0.5 per level at level 3 gives 1.5, which is
        // stored as 1.
        return (long) (this.m_FigherLevelPerTalentLevel * (a_lvl == 0 ? this.Level : a_lvl));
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
