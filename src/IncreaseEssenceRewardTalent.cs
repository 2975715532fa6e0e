/*
 * Sets NewGameEssenceRewardBoost to the percent per level times the level, cut to a whole
 * BigInteger, on each level change.
 */
using UnityEngine;

public class IncreaseEssenceRewardTalent : SpiritTalentTemplate {

    [SerializeField]
    private float m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel()
    {
        GlobalStats.NewGameEssenceRewardBoost.Set(this.CalculateBonus(0));
    }

    protected BigInteger CalculateBonus(int a_lvl = 0)
    {
        // The cast to long drops any fraction. For example, 2.5 per level at level 3 gives 7.5,
        // which is stored as 7.
        return new BigInteger((long)(this.m_PercentStatIncreasePerLevel * (a_lvl == 0 ? this.Level : a_lvl)));
    }

    public override string GetDescriptionValue()
    {
        // The value is shown with ToString rather than ToDisplayString.
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue()
    {
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
