using UnityEngine;

public class IncreaseSilverEnemyDropTalent : SpiritTalentTemplate {

    [SerializeField]
    private float m_itemDropIncreasePerLevel;

    //========================
    //Overriden Functions
    //========================
    protected override void UpdateLevel() {
        // Sets the stat to the bonus for the current level, so a level change replaces the
        // earlier bonus.
        GlobalStats.SilverEnemyItemDropBuff.Set(this.CalculateBonus(0));
    }

    protected long CalculateBonus(int a_lvl = 0){
        // The cast truncates, so 1.5 × 3 = 4.5 becomes 4.
        return (long)(this.m_itemDropIncreasePerLevel * (a_lvl == 0 ? this.Level:a_lvl));
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(0).ToString();
    }

    public override string GetNextLevelDescriptionValue() {
        return this.CalculateBonus(this.Level + 1).ToString();
    }
}
