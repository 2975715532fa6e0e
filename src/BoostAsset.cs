using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item that, when used, runs a timed clicker effect for its duration plus the feast hall's
/// boost duration bonus (in seconds).
/// </summary>
public class BoostAsset : ItemAsset
{
    [SerializeField] private ClickerEffects.ClickerEffect m_effect = new ClickerEffects.ClickerEffect();
    [TemplateIDField(typeof(BoostAsset), "Upgrade", "The boost this one upgrades into")]
    [SerializeField] private int m_boostUpgradeTID;
    [Tooltip("Events on which the boost's display refreshes.")]
    [SerializeField] private List<ClickerEvents> m_updateDisplayEvents = new List<ClickerEvents>();
    [SerializeField] private bool m_requireConfirm;
    [SerializeField] private bool m_isInstantUse;

    public ClickerEffects.ClickerEffect Effect { get { return m_effect; } }
    public int BoostUpgradeTID { get { return m_boostUpgradeTID; } }
    public List<ClickerEvents> UpdateDisplayEvents { get { return m_updateDisplayEvents; } }
    public bool RequireConfirm { get { return m_requireConfirm; } }
    public bool IsInstantUse { get { return m_isInstantUse; } }

    public float GetTotalBoostTime()
    {
        return m_effect.m_fDuration + (float)GlobalStats.FeastHallBoostDurationModifier.Value;
    }
}
