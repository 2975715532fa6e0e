/*
 * Builds the name, description, icon, quantity and flags that the UI shows for an item, a premium
 * upgrade level, a guild point or a copy of another instance. Each SetFrom overload, or the
 * matching constructor, stores localization keys and a MadlibBlock of format arguments. It does
 * not store finished text. Name and Description turn those keys into strings the first time they
 * are read and cache the result. The icon is either an explicit sprite or a template ID that
 * GetIcon resolves through AssetCacher.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A class that takes an ItemAsset, or other asset and setups up the commond display data to be used by the UI
/// </summary>
[System.Serializable]
public class CommonDisplayData
{
    [HideInInspector]
    public string m_name;

    /// <summary>
    /// Returns the cached name when it is set, otherwise formats m_nameKey with m_madlibs and
    /// caches the result. An empty result is not treated as cached, so it is looked up again on the
    /// next read.
    /// </summary>
    public string Name {
        get {
            if (!string.IsNullOrEmpty (m_name)) {
                return m_name;
            }

            return m_name = GetString (m_nameKey);
        }
    }

    [HideInInspector]
    public string m_description;

    /// <summary>
    /// Same lazy caching as Name, using m_descriptionKey.
    /// </summary>
    public string Description {
        get {
            if (!string.IsNullOrEmpty (m_description)) {
                return m_description;
            }

            return m_description = GetString (m_descriptionKey);
        }
    }

    [HideInInspector]
    public int m_quantity;
    public int Quantity {
        get { return m_quantity; }
    }

    /// <summary>
    /// Set by the ItemAsset and copy overloads and by CommonDisplayDataBehavior.Start. The premium
    /// upgrade overloads leave it unchanged.
    /// </summary>
    [HideInInspector]
    public int m_tid;
    public int TID {
        get { return m_tid; }
    }

    [SerializeField]
    private LocalizationText m_nameKey;
    public LocalizationText NameKey {
        get { return m_nameKey; }
    }

    [SerializeField]
    private L10N.MadlibBlock m_madlibs;

    [SerializeField]
    private LocalizationText m_descriptionKey;
    public LocalizationText DescriptionKey {
        get { return m_descriptionKey; }
    }

    [SerializeField]
    private Sprite m_icon;

    /// <summary>
    /// Used by GetIcon only when m_icon is unset.
    /// </summary>
    [TemplateIDField(typeof(SpriteDisplayData), "Icon TID", "Icon TID")]
    [SerializeField]
    private int m_iconTID;

    [SerializeField]
    private bool m_isCurrency;
    public bool IsCurrency {
        get { return m_isCurrency; }
    }

    [SerializeField]
    private bool m_isGuild;
    public bool IsGuild {
        get { return m_isGuild; }
    }

    /// <summary>
    /// Reading Name and Description here fills their caches as a side effect. Quantity is shown
    /// only when it is above zero, and IsGuild is never shown.
    /// </summary>
    public override string ToString ()
    {
        string result = "{TID: " + TID;

        if (!string.IsNullOrEmpty (Name)) {
            result += ", Name: " + Name;
        }

        if (!string.IsNullOrEmpty (Description)) {
            result += ", Desc: " + Description;
        }

        if (Quantity > 0) {
            result += ", Quant: " + Quantity;
        }

        result += ", IsCurrency: " + IsCurrency;

        result += "}";
        return result;
    }

    public CommonDisplayData ()
    {
    }

    public CommonDisplayData (ItemAsset a_val)
    {
        SetFrom (a_val);
    }

    public CommonDisplayData (CommonDisplayData a_val)
    {
        SetFrom (a_val);
    }

    public CommonDisplayData (PremiumUpgradesSettings.AutoClickerLevel a_val)
    {
        SetFrom (a_val);
    }

    public CommonDisplayData (PremiumUpgradesSettings.TreasureValutLevel a_val)
    {
        SetFrom (a_val);
    }

    public CommonDisplayData (PremiumUpgradesSettings.PotOfGoldLevel a_val)
    {
        SetFrom (a_val);
    }

    public CommonDisplayData (PremiumUpgradesSettings.BootsOfSpeedLevel a_val)
    {
        SetFrom (a_val);
    }

    public void SetFrom (ItemAsset a_item)
    {
        // A null item leaves every field as it was. A valid item always gets quantity 1 and is
        // marked as not currency.
        if (a_item == null) {
            return;
        }

        m_nameKey = a_item.LocalizationName;
        m_descriptionKey = a_item.LocalizationDescription;

        m_madlibs = a_item.GetMadlibs ();
        m_iconTID = a_item.IconTID;
        m_quantity = 1;
        m_tid = a_item.TID;

        m_isCurrency = false;
    }

    /// <summary>
    /// Copies keys, madlibs, sprite, icon TID, quantity, TID and the currency flag. It does not
    /// copy the cached Name/Description strings or m_isGuild. A null argument is not checked.
    /// </summary>
    public void SetFrom (CommonDisplayData a_val)
    {
        m_nameKey = a_val.m_nameKey;
        m_descriptionKey = a_val.m_descriptionKey;

        m_madlibs = a_val.m_madlibs;
        m_icon = a_val.m_icon;
        m_iconTID = a_val.m_iconTID;
        m_quantity = a_val.m_quantity;
        m_tid = a_val.TID;

        m_isCurrency = a_val.m_isCurrency;
    }

    public void SetFrom (PremiumUpgradesSettings.AutoClickerLevel a_autoClick)
    {
        if (a_autoClick == null) {
            return;
        }

        m_nameKey = a_autoClick.Name;
        m_descriptionKey = a_autoClick.Description;

        m_iconTID = a_autoClick.IconTID;

        // Each upgrade overload replaces the madlibs with a new block holding one named argument,
        // here RATE, for its description text to use.
        m_madlibs = new L10N.MadlibBlock ();
        m_madlibs.AddArg ("RATE", a_autoClick.Rate);

        m_quantity = 1;

        m_isCurrency = false;
    }

    public void SetFrom (PremiumUpgradesSettings.TreasureValutLevel a_treasure)
    {
        if (a_treasure == null) {
            return;
        }

        m_nameKey = a_treasure.Name;
        m_descriptionKey = a_treasure.Description;

        m_iconTID = a_treasure.IconTID;

        m_madlibs = new L10N.MadlibBlock ();
        m_madlibs.AddArg ("MULT", a_treasure.MaxGoldMultiplier);

        m_quantity = 1;

        m_isCurrency = false;
    }

    public void SetFrom (PremiumUpgradesSettings.PotOfGoldLevel a_potOfGold)
    {
        if (a_potOfGold == null) {
            return;
        }

        m_nameKey = a_potOfGold.Name;
        m_descriptionKey = a_potOfGold.Description;

        m_iconTID = a_potOfGold.IconTID;

        m_madlibs = new L10N.MadlibBlock ();
        // BonusPercent is a fraction turned into a whole-number percent, e.g. 0.25 → 25 → "25",
        // and 0.333 → 33.3 → "33".
        double percent = a_potOfGold.BonusPercent * 100;
        m_madlibs.AddArg ("AMOUNT", percent.ToString ("F0"));

        m_quantity = 1;

        m_isCurrency = false;
    }

    public void SetFrom (PremiumUpgradesSettings.BootsOfSpeedLevel a_bootsOfSpeed)
    {
        if (a_bootsOfSpeed == null) {
            return;
        }

        m_nameKey = a_bootsOfSpeed.Name;
        m_descriptionKey = a_bootsOfSpeed.Description;

        m_iconTID = a_bootsOfSpeed.IconTID;

        m_madlibs = new L10N.MadlibBlock ();
        // Same conversion as the pot of gold level, stored under the same AMOUNT argument name.
        double percent = a_bootsOfSpeed.HeroQuestReductionPercent * 100;
        m_madlibs.AddArg ("AMOUNT", percent.ToString ("F0"));

        m_quantity = 1;

        m_isCurrency = false;
    }

    //For Guild
    public void SetGuildPoint (LocalizationText a_desc, Sprite a_sprite)
    {
        // Replaces only the description key and sprite. The name key, madlibs, TID and quantity
        // keep their earlier values. No SetFrom overload clears m_isGuild once it is set here.
        m_descriptionKey = a_desc;
        m_icon = a_sprite;
        m_isGuild = true;
    }
    
    public bool IsIconValid ()
    {
        // Mirrors the first check in GetIcon. A true result does not promise a sprite, because the
        // cache lookup in GetIcon can still return null.
        if (m_icon == null && tid.IsNull (m_iconTID)) {
            return false;
        }
        return true;
    }

    public Sprite GetIcon ()
    {
        if (m_icon == null && tid.IsNull (m_iconTID)) {
            return null;
        }

        // An explicit sprite, such as one set by SetGuildPoint, takes priority over the template
        // ID.
        if (m_icon != null) {
            return m_icon;
        }

        // Loads the SpriteDisplayData asset for m_iconTID through the shared AssetCacher and
        // returns its UISprite, or null when the asset is not found.
        SpriteDisplayData data = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData> (m_iconTID, 1, AssetCacher.FlushMethod.Remove);
        if (data != null) {
            return data.UISprite;
        }

        return null;
    }

    private string GetString (LocalizationText a_key)
    {
        // Without madlibs the key's raw text is used, and a null key gives an empty string.
        if (m_madlibs == null) {
            if (a_key == null) {
                return string.Empty;
            }
            return a_key.Text;
        }

        // With madlibs present, the key's text is formatted with the stored arguments.
        return a_key.GetStringWithFormat (m_madlibs);
    }
}
