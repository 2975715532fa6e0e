/*
 * Stores the curve bonus for the current level in Game.instance.IdleTimeReset as a negative
 * number, which IdleGoldTalent reads as a delay; nothing is stored when Game.instance is null.
 */
using UnityEngine;

public class IdleSecondsTalent : IdleTalent {

    //========================
    //Overriden Functions
    //========================
    protected override void UpdateLevel() {
        float bonus = this.CalculateBonus(0);
        if (Game.instance != null) {
            Game.instance.IdleTimeReset = -bonus;
        }
    }
}
