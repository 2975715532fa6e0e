/*
 * Computes a whole-number percent per level times the level and passes it to each hero instance
 * held by GameClient through ApplyRelicSpiritBuff.
 */
using UnityEngine;

public class IncreaseRelicDPTBonusTalent : SpiritTalentTemplate {

    [SerializeField]
    private int m_PercentStatIncreasePerLevel;

    protected override void UpdateLevel() {
        long bonus = this.CalculateBonus(0);
        // The bonus reaches only the heroes present in HeroDataInstances at the moment of this
        // level change.
        foreach (HeroInstance hero in Platform.Utility.MonoSingleton<GameClient>.Instance.HeroDataInstances.Values) {
            hero.ApplyRelicSpiritBuff(bonus);
        }
    }

    protected long CalculateBonus(int a_lvl = 0){
        // The int product is widened to long. For example, 10 per level at level 3 gives 30.
        return this.m_PercentStatIncreasePerLevel * (a_lvl == 0 ? this.Level:a_lvl);
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
