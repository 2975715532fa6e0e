/*
 * Drives a constant effect that writes a boss health reduction into the stat list named in
 * InitEffect, taking the value from a designer-set table of level thresholds. UpdateLevel and
 * ResetData both build the effect on first use, remove it, set the integer modifier and apply it
 * again. UpdateLevel leaves the effect removed when the table is missing or the level is below 1.
 * GetBonus supplies both the applied value and the description strings, and sorts the table once
 * by level before scanning it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossHealthReductionTalent : SpiritTalentTemplate
{
    [SerializeField] private ReorderableListBossHPReduction m_bossHPReductionPerLevel;

    /// <summary>
    /// Created once by InitEffect and reused on every later call, so RemoveEffect targets the same
    /// instance that was applied.
    /// </summary>
    private ClickerEffects.ClickerEffect m_effect;
    private ApplyStatListIntModifier m_result;
    /// <summary>
    /// Set after the first sort, so the table is not sorted again afterwards.
    /// </summary>
    private bool m_isSorted;
    private bool m_isInitialized;

    public List<LevelBossHPReduction> BossHPReductionPerLevel
    {
        get { return (m_bossHPReductionPerLevel != null) ? m_bossHPReductionPerLevel.List : null; }
    }

    protected override void UpdateLevel()
    {
        if (!m_isInitialized)
        {
            InitEffect();
        }

        // Remove the effect and re-apply with new value
        Singleton<EffectManager>.Instance().RemoveEffect(m_effect);

        // Returning here, after the removal above, leaves no reduction active.
        if (BossHPReductionPerLevel == null
            || Level < 1)
        {
            return;
        }

        int bonus = GetBonus();
        m_result.m_statModifier.m_iIntModifier = bonus;
        EventParticipant participant = new EventParticipant();
        Singleton<EffectManager>.Instance().ApplyEffect(participant, m_effect);
    }

    private void InitEffect()
    {
        m_effect = new ClickerEffects.ClickerEffect();
        m_effect.m_eDurationType = ClickerEffects.ClickerEffect.DurationType.DT_CONSTANT;
        m_result = new ApplyStatListIntModifier();
        m_result.m_statModifier.m_sStatListName = "BossHealthMultiplierTalent";
        m_effect.m_effectResults.AddResult(m_result);
        // so we can cleanly reset data and levels
        m_isInitialized = true;
    }

    public override string GetDescriptionValue()
    {
        return GetBonus().ToString();
    }

    public override string GetNextLevelDescriptionValue()
    {
        return GetBonus(Level + 1).ToString();
    }

    /// <summary>
    /// Zero stands for the current Level. Takes the last entry whose Level is at or below a_level:
    /// with entries (1, 5), (5, 10), (10, 20) and a_level 7 the result is 10, and with a_level
    /// below 1 it is 0.
    /// </summary>
    private int GetBonus(int a_level = 0)
    {
        if (a_level == 0)
        {
            a_level = Level;
        }

        SortLevels();
        int bonus = 0;
        foreach (LevelBossHPReduction reduction in BossHPReductionPerLevel)
        {
            if (reduction.Level <= a_level)
            {
                bonus = reduction.PercentHPReduction;
            }
            else
            {
                // The list is ascending after SortLevels, so no later entry can qualify.
                break;
            }
        }

        return bonus;
    }

    private void SortLevels()
    {
        if (m_isSorted)
        {
            return;
        }

        m_bossHPReductionPerLevel.List.Sort((LevelBossHPReduction a_reduction1, LevelBossHPReduction a_reduction2) =>
        {
            return a_reduction1.Level.CompareTo(a_reduction2.Level);
        });

        m_isSorted = true;
    }

    public override void ResetData()
    {
        base.ResetData();

        if (!m_isInitialized)
        {
            InitEffect();
        }

        Singleton<EffectManager>.Instance().RemoveEffect(m_effect);
        m_result.m_statModifier.m_iIntModifier = 0;
        EventParticipant participant = new EventParticipant();
        Singleton<EffectManager>.Instance().ApplyEffect(participant, m_effect);
    }

    [System.Serializable]
    public class LevelBossHPReduction
    {
        // Required level
        [SerializeField] private int m_level;
        // Percent HP reduction at required level
        [SerializeField] private int m_percentHPReduction;

        public int Level
        {
            get { return m_level; }
        }

        public int PercentHPReduction
        {
            get { return m_percentHPReduction; }
        }
    }

    [System.Serializable]
    public class ReorderableListBossHPReduction : ReorderableList<LevelBossHPReduction>
    {
    }
}
