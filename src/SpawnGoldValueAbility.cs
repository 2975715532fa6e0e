/*
 * On trigger, spawns enemy gold scaled by a percent. The percent is the inspector value boosted by
 * a talent stat and an optional pet stat, then multiplied by the effect modifiers and
 * augmentation. The description shows the boosted percent, floored, before those multipliers.
 */
using UnityEngine;

public class SpawnGoldValueAbility : AbilityCustomizer
{
    // properties

    #region inspector properties

    [SerializeField]
    protected float m_percent;
    #endregion

    // unity messages

    private void Start()
    {
        this.m_abilityTemplate.OnAbilityTriggeredEvent += this.AbilityTriggeredHandler;
    }

    private void OnDestroy()
    {
        this.m_abilityTemplate.OnAbilityTriggeredEvent -= this.AbilityTriggeredHandler;
    }

    // public overrides

    public override void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
    {
        a_madlibs.AddArg<int>("GOLD_PERCENT", Mathf.FloorToInt(this.CalculatePercent() * 100f));
    }

    // protected functions

    protected void AbilityTriggeredHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        this.CalculateGold();
    }

    // private funcitons

    private void CalculateGold()
    {
        float modifier = this.CalculatePercent();
        modifier *= Game.instance.QueryEffectModifiers();
        modifier *= this.AppliedAugmentation;
        Game.instance.SpawnEnemyGold(modifier);
    }

    private float CalculatePercent()
    {
        // The talent stat is held in percent and converted to a fraction; the pet stat is optional
        // and added as a fraction.
        double goldAbilitiesFromTalent = GlobalStats.GoldAbilitiesPercentBuffFromTalent.Value / 100d;
        Stat<double> goldBoostFromPet = GlobalStats.GetStat<double>("GoldBoostFromPet");
        if (goldBoostFromPet != null)
        {
            goldAbilitiesFromTalent += goldBoostFromPet.Value;
        }

        // Example: m_percent 0.5 with talent 20 (0.2) and pet 0.1 gives 0.5 + 0.5 × 0.3 = 0.65,
        // displayed as 65.
        return (float)(this.m_percent + (this.m_percent * goldAbilitiesFromTalent));
    }
}
