/*
 * On ability start, not on trigger, awards a resource whose amount is read from a named BigInteger
 * global stat. The amount is scaled by effect modifiers and augmentation. The description shows
 * the unscaled stat value.
 */
using UnityEngine;

public class SpawnResourceAbility : AbilityCustomizer
{
    // properties

    #region inspector properties

    [SerializeField]
    protected InventoryManager.ResourceType m_resourceType;

    [SerializeField]
    protected string m_statBigIntFormulaName;

    #endregion

    // unity messages

    private void Start()
    {
        this.m_abilityTemplate.OnAbilityStartedEvent += this.AbilityStartedHandler;
    }

    private void OnDestroy()
    {
        this.m_abilityTemplate.OnAbilityStartedEvent -= this.AbilityStartedHandler;
    }

    // public overrides

    public override void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
    {
        // Starts at zero, so a missing formula name or unknown stat displays and awards 0.
        BigInteger amountToAward = 0;
        this.CalculateResourceAmount(ref amountToAward);
        a_madlibs.AddArg<string>("RESOURCE_AMOUNT", amountToAward.ToDisplayString());
    }

    // protected functions

    private void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        this.SpawnResource();
    }
    
    // private functions

    private void SpawnResource()
    {
        BigInteger amountToAward = 0;
        this.CalculateResourceAmount(ref amountToAward);

        float modifier = Game.instance.QueryEffectModifiers();
        modifier *= this.AppliedAugmentation;

        // GetPercent is called only when the combined modifier differs from exactly 1.
        if (modifier != 1f)
        {
            amountToAward = BigInteger.GetPercent(amountToAward, modifier);
        }
        // Zero or negative amounts spawn nothing.
        if (amountToAward > 0)
        {
            InventoryManager.SpawnResource(this.m_resourceType, amountToAward, InventoryManager.DEFAULT_DROP_NUMBER);
        }
    }

    private void CalculateResourceAmount(ref BigInteger a_amountToGive)
    {
        // On a missing name or an unknown stat, the caller's value is left as passed in.
        if (string.IsNullOrEmpty(this.m_statBigIntFormulaName))
        {
            return;
        }

        Stat<BigInteger> stat = GlobalStats.GetStat<BigInteger>(this.m_statBigIntFormulaName);
        if (stat == null)
        {
            return;
        }

        a_amountToGive = stat.Value;
    }
}
