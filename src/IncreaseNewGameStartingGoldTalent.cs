/*
 * Takes the starting-gold bonus for each level from an inspector table of strings and sets
 * NewGameStartingGoldBonus from it as a BigInteger.
 */
using UnityEngine;

public class IncreaseNewGameStartingGoldTalent : SpiritTalentTemplate {

    public string[] m_IncreasePerTalentLevel = new string[0];

    protected override void UpdateLevel() {
        // The string is handed to the BigInteger constructor, so each table entry must be in a
        // form that constructor accepts.
        GlobalStats.NewGameStartingGoldBonus.Set(new BigInteger(this.CalculateBonus(this.Level)));
    }

    protected string CalculateBonus(int a_lvl){
        // Entry a_lvl - 1 serves level a_lvl, so level 1 reads the first entry. A level outside
        // the table, including the next level past the last entry, gives an empty string.
        if (a_lvl > 0 && a_lvl <= this.m_IncreasePerTalentLevel.Length) {
            return this.m_IncreasePerTalentLevel[a_lvl - 1];
        }
        else {
            return string.Empty;
        }
    }

    public override string GetDescriptionValue() {
        return this.CalculateBonus(this.Level);
    }

    public override string GetNextLevelDescriptionValue() {
        return this.CalculateBonus(this.Level + 1);
    }
}
