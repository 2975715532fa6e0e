/*
 * Sets EnemyReductionTalent to the talent level itself, with no scaling, and shows the current and
 * next level as its values.
 */
using UnityEngine;

public class TreeSpiritTalent : SpiritTalentTemplate
{

    public const int HardCodedMaximumReduction = 5;

    //========================
    //Overriden Functions
    //========================
    protected override void UpdateLevel() {
        GlobalStats.EnemyReductionTalent.Set(this.CalculateBonus(0));
    }

    protected long CalculateBonus(int a_lvl = 0){
        // 0 selects the current Level, so level 3 sets 3 and the next-level text shows 4.
        return (a_lvl == 0 ? this.Level : a_lvl);
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
