/*
 * Shows one boost spell in the UI: its icon, name, description and the quantity of the item it
 * produces, plus an upgrade button that appears only when enough of that boost is owned. The
 * boost, its upgrade boost and the upgrade cost data are looked up lazily and cached in fields,
 * each lookup resting on the one before it: spell, then boost, then upgrade. Refresh runs on
 * enable and again on every locale change while enabled, and HandleUpgradeButton passes the cached
 * three values to BoostUpgradeUI.
 */
using Platform.Logging;
using UnityEngine;
using UnityEngine.UI;

public class BoostSpellCard : SpellCard
{
	[SerializeField] [Tooltip("Button used to upgrade boosts")]
	private Button m_upgradeButton = null;

	private BoostAsset m_boost = null;
	private BoostAsset m_upgradeBoost = null;
	private ClientConstants.BoostUpgradeData m_upgradeData = null;

	public BoostSpellAsset BoostSpell
	{
		// Yields null when no spell is set or when the spell is not a BoostSpellAsset.
		get { return m_spell == null ? null : m_spell as BoostSpellAsset; }
	}

	public BoostAsset Boost
	{
		// Check that we haven't been assigned a boost asset already, and that the TID is valid.
		// Otherwise we'll always keep looking for a new boost to use. Then check the inventory.
		get
		{
			if (m_boost != null) return m_boost;
			BoostSpellAsset boostSpell = BoostSpell;
			if (boostSpell == null || tid.IsNull(boostSpell.ResultingItemTID)) return null;
			ItemAsset boost = InventoryManager.GetItem(BoostSpell.ResultingItemTID);
			if (boost == null) return null;
			m_boost = boost as BoostAsset;
			return m_boost;
		}
	}

	public BoostAsset UpgradeBoost
	{
		get
		{
			// Cached after the first hit; a miss (no boost, null upgrade TID, item not in the
			// inventory or not a BoostAsset) leaves the field null, so the next read looks again.
			if (m_upgradeBoost != null) return m_upgradeBoost;
			if (Boost == null || tid.IsNull(Boost.BoostUpgradeTID)) return null;
			ItemAsset boost = InventoryManager.GetItem(Boost.BoostUpgradeTID);
			if (boost == null) return null;
			m_upgradeBoost = boost as BoostAsset;
			return m_upgradeBoost;
		}
	}

	public ClientConstants.BoostUpgradeData UpgradeData
	{
		get
		{
			if (m_upgradeData != null) return m_upgradeData;
			if (Boost == null) return null;
			// Returns null without caching while the game client or its constants are absent, so a
			// later read can still succeed.
			if (!GameClient.HasInstance || GameClient.Instance.ClientConstants == null) return null;
			m_upgradeData = GameClient.Instance.ClientConstants.GetBoostUpgradeData(Boost);
			return m_upgradeData;
		}
	}

    protected override void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so only enabled cards re-render on a locale
        // change.
        Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
        Refresh();
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
        base.OnDisable();    
    }

    public override void Refresh()
    {
        // Cards without a boost spell are left untouched.
        if (BoostSpell == null) return;

        RecountComponents();
        UpdateCastButton();
        RefreshUpgrade();

        if (m_spellIcon != null)
        {
            var assetCache = Platform.Utility.MonoSingleton<AssetCacher>.Instance;
            var icon = assetCache.CacheAsset<SpriteDisplayData>(m_spell.IconTID);
            if (icon != null)
            {
                m_spellIcon.sprite = icon.UISprite;
            }
        }

        if (m_spellName != null)
        {
            m_spellName.text = m_spell.Name;
        }

        if (m_spellDescription != null)
        {
            m_spellDescription.text = m_spell.Description;
        }

        if (m_spellCount != null)
        {
			int spellCount = InventoryManager.GetQuantity(BoostSpell.ResultingItemTID);
			// A negative quantity shows no number at all.
			m_spellCount.text = spellCount < 0 ? string.Empty : spellCount.ToString();
        }
    }

	private void RefreshUpgrade()
	{
		if (Boost == null || UpgradeBoost == null || UpgradeData == null)
		{
			UIUtils.SetActive(m_upgradeButton, false);
			return;
		}

		int boostCount = InventoryManager.GetQuantity(Boost.TID);
		// Example: with BoostAmountNeeded 5, owning 4 of the boost hides the button and owning 5
		// shows it.
		UIUtils.SetActive(m_upgradeButton, boostCount >= UpgradeData.BoostAmountNeeded);
	}

	public void HandleUpgradeButton()
	{
	    // Same three checks as RefreshUpgrade, so a click never opens the upgrade UI with a
	    // missing piece.
	    if (Boost == null || UpgradeBoost == null || UpgradeData == null) return;
		BoostUpgradeUI.Create(Boost, UpgradeBoost, UpgradeData, this);
	}

    protected void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
    {
        Refresh();
    }
}
