/*
 * Turns the talent level into a hero-related cost discount that grows linearly as
 * m_PercentStatIncreasePerLevel times level, and writes the full total to GlobalStats on each
 * level update; 2.5 per level at level 4 gives 10.
 */
using UnityEngine;

public class DecreaseAllHeroRelatedCostsTalent : SpiritTalentTemplate
{
    [SerializeField]
    private float m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel()
    {
        GlobalStats.HeroRelatedCostDiscount.Set(CalculateBonus());
    }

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
