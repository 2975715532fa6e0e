/*
 * Computes a bonus of m_PercentStatIncreasePerLevel times the talent level for the current and
 * next-level description strings.
 */
using UnityEngine;

public class GoldHealthBonusTalent : SpiritTalentTemplate
{
    [SerializeField]
    private float m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel()
    {
    }

    /// <summary>
    /// An a_lvl of 0 means the current Level, so level 3 at 1.5 per level gives 4.5.
    /// </summary>
    protected float CalculateBonus(int a_lvl = 0)
    {
        return m_PercentStatIncreasePerLevel * (a_lvl != 0 ? a_lvl : Level);
    }

    public override string GetDescriptionValue()
    {
        return CalculateBonus().ToString();
    }

    public override string GetNextLevelDescriptionValue()
    {
        return CalculateBonus(Level + 1).ToString();
    }
}
