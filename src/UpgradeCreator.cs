/*
 * Sells a premium upgrade of one of four kinds at a fixed level. CreateProduct sets the level for
 * m_type on the PremiumUpgrades singleton and returns that level's settings object. GetDisplayData
 * recognises such an object to show what was bought, and otherwise builds the entry from m_type
 * and m_level. UpdateName derives the product Name and m_id from the type and level and fills in
 * the item name and description keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

[JsonObject]
public class UpgradeCreator : EverStoreCreator
{
    public enum UpgradeType
    {
        AUTOCLICKER,
        TREASURE,
        POT_OF_GOLD,
        BOOTS_OF_SPEED,
    }

    /// <summary>
    /// Serialized together with the level; the pair selects both the upgrade to apply and the
    /// display entry.
    /// </summary>
    public UpgradeType m_type;
    public int m_level;
    public uint m_id;

    [JsonIgnore]
    public override bool CanRefund { get { return false; } }

    [JsonIgnore]
    public override uint ID { get { return m_id; } }

    public override List<CommonDisplayData> GetDisplayData(object a_created = null)
    {
        List<CommonDisplayData> dataList = new List<CommonDisplayData>();
        // a_created is tested against each level type in turn, and every cast that succeeds adds
        // an entry.
        PremiumUpgradesSettings.AutoClickerLevel newAutoClickerPurchased = a_created as PremiumUpgradesSettings.AutoClickerLevel;
        if (newAutoClickerPurchased != null)
        {
            dataList.Add(new CommonDisplayData(newAutoClickerPurchased));
        }
        PremiumUpgradesSettings.TreasureValutLevel newTreasureVaultLevel= a_created as PremiumUpgradesSettings.TreasureValutLevel;
        if (newTreasureVaultLevel != null)
        {
            dataList.Add(new CommonDisplayData(newTreasureVaultLevel));
        }
        PremiumUpgradesSettings.PotOfGoldLevel newPotOfGoldLevel = a_created as PremiumUpgradesSettings.PotOfGoldLevel;
        if (newPotOfGoldLevel != null)
        {
            dataList.Add(new CommonDisplayData(newPotOfGoldLevel));
        }
        PremiumUpgradesSettings.BootsOfSpeedLevel newBootsOfSpeedLevel = a_created as PremiumUpgradesSettings.BootsOfSpeedLevel;
        if (newBootsOfSpeedLevel != null)
        {
            dataList.Add(new CommonDisplayData(newBootsOfSpeedLevel));
        }

        // When a_created is null or of none of these types, m_type and m_level decide the entry;
        // an m_type outside the four values leaves the list empty.
        if (newAutoClickerPurchased == null && newTreasureVaultLevel == null && newPotOfGoldLevel == null && newBootsOfSpeedLevel == null)
        {
            switch (m_type)
            {
                case UpgradeType.AUTOCLICKER:
                    dataList.Add(new CommonDisplayData(Singleton<PremiumUpgrades>.Instance().GetAutoClickerLevel(m_level)));
                    break;
                case UpgradeType.TREASURE:
                    dataList.Add(new CommonDisplayData(Singleton<PremiumUpgrades>.Instance().GetTreasureVaultLevel(m_level)));
                    break;
                case UpgradeType.POT_OF_GOLD:
                    dataList.Add(new CommonDisplayData(Singleton<PremiumUpgrades>.Instance().GetPotOfGoldLevel(m_level)));
                    break;
                case UpgradeType.BOOTS_OF_SPEED:
                    dataList.Add(new CommonDisplayData(Singleton<PremiumUpgrades>.Instance().GetBootsOfSpeedLevel(m_level)));
                    break;
            }
        }
        return dataList;
    }

    public override object CreateProduct(StoreCreateParams a_params)
    {
        // a_params is not read: the level set is always m_level, and it is applied once whatever
        // the quantity.
        switch (m_type)
        {
            case UpgradeType.AUTOCLICKER:
                Singleton<PremiumUpgrades>.Instance().SetAutoClickLevel(m_level, false);
                // The returned level object is one of the types GetDisplayData checks a_created
                // against.
                return Singleton<PremiumUpgrades>.Instance().GetAutoClickerLevel(m_level);
            case UpgradeType.TREASURE:
                Singleton<PremiumUpgrades>.Instance().SetTreasureVaultLevel(m_level, false);
                return Singleton<PremiumUpgrades>.Instance().GetTreasureVaultLevel(m_level);
            case UpgradeType.POT_OF_GOLD:
                Singleton<PremiumUpgrades>.Instance().SetPotOfGoldLevel(m_level, false);
                return Singleton<PremiumUpgrades>.Instance().GetPotOfGoldLevel(m_level);
            case UpgradeType.BOOTS_OF_SPEED:
                Singleton<PremiumUpgrades>.Instance().SetBootsOfSpeed(m_level,false);
                return Singleton<PremiumUpgrades>.Instance().GetBootsOfSpeedLevel(m_level);
            default:
                // Values outside the enum set nothing and return null.
                return null;
        }
    }

    public override Factory.ValidateStatus Validate()
    {
        return Factory.ValidateStatus.OK;
    }

    private void UpdateName()
    {
        string newName;
        string operationTypeStr = m_type.ToString();
        // Underscores become hyphens, so POT_OF_GOLD becomes POT-OF-GOLD.
        operationTypeStr = operationTypeStr.Replace('_', '-');
        // With m_level 7 the name is KI-EVER-UPGRADES-POT-OF-GOLD-007; levels above 999 print all
        // their digits, and zero or negative levels drop the suffix.
        if (m_level > 0)
        {
            // Template is: KI-EVER-UPGRADES-{0}-{1}, we fill in m_type and the m_level using three digits.
            newName = string.Format("KI-EVER-UPGRADES-{0}-{1}", operationTypeStr, m_level.ToString("D3"));
        }
        else
        {
            // Somehow this upgrades has no level.
            newName = "KI-EVER-UPGRADES-" + operationTypeStr;
        }
        Name = newName;
        // ID returns m_id, so the store ID changes whenever the name is rebuilt.
        m_id = HashAlgorithms.MakeStringID(Name);
        
        if( m_type == UpgradeType.AUTOCLICKER )
        { 
            // The name and description keys always come from level 1 of the type rather than from
            // m_level, so every level shares them.
            PremiumUpgradesSettings.AutoClickerLevel level = Singleton<PremiumUpgrades>.Instance().GetAutoClickerLevel(1);
            ItemName = level.Name.SectionKey;
            ItemDesc = level.Description.SectionKey;
        }
        if( m_type == UpgradeType.TREASURE )
        { 
            PremiumUpgradesSettings.TreasureValutLevel level = Singleton<PremiumUpgrades>.Instance().GetTreasureVaultLevel(1);
            ItemName = level.Name.SectionKey;
            ItemDesc = level.Description.SectionKey;
        }
        if( m_type == UpgradeType.POT_OF_GOLD )
        { 
            PremiumUpgradesSettings.PotOfGoldLevel level = Singleton<PremiumUpgrades>.Instance().GetPotOfGoldLevel(1);
            ItemName = level.Name.SectionKey;
            ItemDesc = level.Description.SectionKey;
        }
        if( m_type == UpgradeType.BOOTS_OF_SPEED )
        { 
            PremiumUpgradesSettings.BootsOfSpeedLevel level = Singleton<PremiumUpgrades>.Instance().GetBootsOfSpeedLevel(1);
            ItemName = level.Name.SectionKey;
            ItemDesc = level.Description.SectionKey;
        }
    }
}
