/*
 * Popup that offers to upgrade a boost into a higher one. Create instantiates the prefab under the
 * feast hall screen. Init stores the two boosts, the upgrade amounts and the spell card, then
 * Refresh fills both entries and the title. The upgrade button asks InventoryManager for one
 * upgrade: on success it shows an item banner, refreshes the spell card and closes; on failure it
 * shows an error popup and stays open.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

public class BoostUpgradeUI : MonoBehaviour
{
	private const int PREFAB_TID = 387513086;

	[SerializeField] private BoostEntry m_leftBoost;
	[SerializeField] private BoostEntry m_rightBoost;

	[SerializeField]
	private LocalizedText m_titleText;

	[SerializeField]
	private LocalizationText m_upgradeFailedText;

	private BoostAsset m_baseBoost;
	private BoostAsset m_upgradeBoost;

	private BoostSpellCard m_boostSpellCard;

	private ClientConstants.BoostUpgradeData m_upgradeData;

	[System.Serializable]
	public class BoostEntry
	{
		[SerializeField] private Image m_boostIcon;
		[SerializeField] private LocalizedText m_boostName;
		[SerializeField] private Text m_boostQuantity;

		public void SetBoost(BoostAsset a_boost, int a_quantity)
		{
			if (m_boostIcon != null)
			{
				SpriteDisplayData spriteDisplayData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(a_boost.IconTID);

				if (spriteDisplayData != null)
				{
					m_boostIcon.sprite = spriteDisplayData.UISprite;
				}
			}

			if (m_boostName != null)
			{
				// Grade is 1, 2 or 3 for bronze, silver and gold boosts and 0 for any other type;
				// it fills the name's AMOUNT argument.
				int grade = 0;

				switch (a_boost.ItemBaseType)
				{
					case ItemAsset.ItemType.BOOST_BRONZE:
					{
						grade = 1;
						break;
					}
					case ItemAsset.ItemType.BOOST_SILVER:
					{
						grade = 2;
						break;
					}
					case ItemAsset.ItemType.BOOST_GOLD:
					{
						grade = 3;
						break;
					}
				}

				UIUtils.SetMadlibArgs(m_boostName, "AMOUNT", grade);
			}

			if (m_boostQuantity != null)
			{
				m_boostQuantity.text = a_quantity.ToString();
			}
		}
	}

	public static void Create(BoostAsset a_baseBoost, BoostAsset a_upgradeBoost, ClientConstants.BoostUpgradeData a_upgradeData, BoostSpellCard a_spellCard)
	{
		BoostUpgradeUI boostUI = AssetFactory.Instance().InstantiateComponent<BoostUpgradeUI>(PREFAB_TID);

		if (boostUI == null)
		{
			return;
		}

		EverUIUtils.SetParent(boostUI.GetComponent<RectTransform>(), FeastHallScreen.Instance.transform);

		boostUI.Init(a_baseBoost, a_upgradeBoost, a_upgradeData, a_spellCard);
	}

	private void Init(BoostAsset a_baseBoost, BoostAsset a_upgradeBoost, ClientConstants.BoostUpgradeData a_upgradeData, BoostSpellCard a_spellCard)
	{
		m_baseBoost = a_baseBoost;
		m_upgradeBoost = a_upgradeBoost;
		m_upgradeData = a_upgradeData;
		m_boostSpellCard = a_spellCard;

		Refresh();
	}

	public void Refresh()
	{
		// Does nothing until Init has supplied both boosts and the upgrade data.
		if (m_baseBoost == null ||
			m_upgradeBoost == null ||
			m_upgradeData == null)
		{
			return;
		}

		if (m_leftBoost != null)
		{
			// The left entry shows how many base boosts an upgrade consumes; the right shows how
			// many upgraded boosts it yields.
			m_leftBoost.SetBoost(m_baseBoost, m_upgradeData.BoostAmountNeeded);
		}

		if (m_rightBoost != null)
		{
			m_rightBoost.SetBoost(m_upgradeBoost, m_upgradeData.BoostAmountGiven);
		}

		UIUtils.SetMadlibArgs(m_titleText, "BOOST", m_baseBoost.Name);
	}

	private void Close()
	{
		Destroy(gameObject);
	}

	public void HandleCloseButton()
	{
		Close();
	}

	public void HandleUpgradeButton()
	{
		if (m_baseBoost == null ||
			m_upgradeBoost == null)
		{
			// Missing boosts get the same failure popup as a rejected upgrade.
			GenericPopupControl.DisplayWindow(null, m_upgradeFailedText.Text, GenericPopupControl.ButtonType.OK);
			return;
		}

		// Requests a single upgrade of the base boost.
		if (InventoryManager.UpgradeBoost(m_baseBoost.TID, 1) == false)
		{
			GenericPopupControl.DisplayWindow(null, m_upgradeFailedText.Text, GenericPopupControl.ButtonType.OK);
			return;
		}

		MonoSingleton<ItemBannerManager>.Instance.ShowGeneric(m_upgradeBoost.IconTID, m_upgradeBoost.Name, false);

		// The spell card is optional and is refreshed only when one was supplied.
		if (m_boostSpellCard != null)
		{
			m_boostSpellCard.Refresh();
		}

		Close();
	}
}
