/*
 * Pet talent that raises the global GoldBoostFromPet stat by a fixed percent per talent level
 * while active. It records how much it added, so activation and deactivation change the stat by
 * the difference instead of overwriting it.
 */
using UnityEngine;
using Platform;
using Platform.Utility;
using L10N;

public class PetTalentGlobalGoldBonus : PetTalentTemplate
{
    private const string SUBSYSTEM = "PetTalentGlobalGoldBonus";

    [SerializeField]
    private float m_PercentStatIncreasePerLevel = 10.0f;

    /// <summary>
    /// Amount this talent currently adds to the stat. It is subtracted before a new amount is
    /// added, so only one contribution is present at a time.
    /// </summary>
    private float m_currentAppliedBuff;

    protected void OnEnable()
    {
        // nothing to do here
    }

    protected void OnDisable()
    {
        DeactivateTalent();
    }

    protected override void ActivateTalent()
    {
        if (IsActive)
            return;

        Stat<double> goldBoost = GlobalStats.GetStat<double>("GoldBoostFromPet");

        // A missing stat returns before base.ActivateTalent, so IsActive stays false and the base
        // Update tries again on a later frame.
        if (goldBoost == null)
        {
            return;
        }

        float fStatModifier = CalculateBonus();
        double currentValue = goldBoost.Value;
        // Example: per-level 10 at level 2 gives 20, so a stat at 5 with nothing applied becomes
        // 25, and deactivation later computes 25 + 0 - 20 = 5.
        double newValue = currentValue + fStatModifier - m_currentAppliedBuff;
        goldBoost.Set(newValue);
        m_currentAppliedBuff = fStatModifier;
        Game.instance.Combat.EnemyModified();

        base.ActivateTalent();
    }

    protected override void DeactivateTalent()
    {
        if (IsActive == false)
            return;

        Stat<double> goldBoost = GlobalStats.GetStat<double>("GoldBoostFromPet");

        if (goldBoost == null)
        {
            return;
        }

        float fStatModifier = 0.0f;
        double currentValue = goldBoost.Value;
        double newValue = currentValue + fStatModifier - m_currentAppliedBuff;
        goldBoost.Set(newValue);
        m_currentAppliedBuff = fStatModifier;
        Game.instance.Combat.EnemyModified();

        base.DeactivateTalent();
    }

    public override string GetDescriptionValue()
    {
        return CalculateBonus().ToString();
    }

    /// <summary>
    /// A zero argument falls back to Level, so CalculateBonus(3) with the default 10 gives 30.
    /// </summary>
    protected float CalculateBonus(int a_lvl = 0)
    {
        return (m_PercentStatIncreasePerLevel * ((a_lvl != 0 ? a_lvl : this.Level)));
    }
}
