/*
 * Holds a serialized list of simulation tiers looked up by vault level. Each tier carries a
 * maximum simulation time in hours, a gold collection bonus, a localized vault name and an upgrade
 * SKU.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Specific structure to hold vault level information - max simulation report time, SKU, gold simulation bonus, etc.
public class PassiveSimulationTierData : TemplateObject
{
    [Serializable]
    public class SimulationTier
    {
        [SerializeField]
        private int m_maxSimulationHours;

        [SerializeField]
        private float m_goldCollectionBonus;

        [SerializeField]
        private LocalizationText m_vaultName;

        [SerializeField]
        private string m_upgradeSKU;

        public int MaxSimulationHours
        {
            get { return m_maxSimulationHours; }
        }

        public float GoldCollectionBonus
        {
            get { return m_goldCollectionBonus; }
        }

        public string VaultName
        {
            get { return m_vaultName.Text; }
        }

        public string UpgradeSKU
        {
            get { return m_upgradeSKU; }
        }

        public int MaxSimulationSeconds
        {
            // Converts hours to whole seconds; for example, 8 hours gives 28800.
            get { return (int)System.TimeSpan.FromHours(m_maxSimulationHours).TotalSeconds; }
        }
    }


    [SerializeField]
    private List<SimulationTier> m_tiers;

    public SimulationTier FindSimulationTier(int a_vaultLevel)
    {
        // Vault level is a zero-based index, and out-of-range levels give null instead of
        // throwing. For example, with three tiers, level 3 returns null.
        if (a_vaultLevel < 0 || a_vaultLevel >= m_tiers.Count)
        {
            return null;
        }
        return m_tiers[a_vaultLevel];
    }
}
