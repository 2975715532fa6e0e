/*
 * Writes a talent cooldown decrease of m_percentIncreasePerLevel times the talent level to
 * GlobalStats whenever the level updates, and reports the same figure for the current and next
 * level in descriptions.
 */
using UnityEngine;

public class DecreaseTalentCooldownTalent : SpiritTalentTemplate
{
    [SerializeField] private float m_percentIncreasePerLevel;

    protected override void UpdateLevel()
    {
        GlobalStats.TalentCooldownPercentDecrease.Set(CalculateBonus());
    }

    protected float CalculateBonus(int a_lvl = 0)
    {
        return m_percentIncreasePerLevel * (a_lvl != 0 ? a_lvl : Level);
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
