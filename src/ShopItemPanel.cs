/*
 * Renders one store item as a panel: title, description, an icon loaded on demand, a price with an
 * optional struck-through sale price, a promotional banner and a countdown for items that expire.
 * Init fills everything from a Store.Item and starts two coroutines: a half-second pulse that
 * rewrites the shown price whenever it drifts from the item's current price, and a timer that
 * hides the panel and records it as expired once its expire time passes. CheckStoreTags weighs the
 * item's tags against player progress, heroes, pets and premium upgrade levels, and either hides
 * the panel, marks it purchased, or leaves it buyable. Purchase opens a popup whose completion
 * callback can hide the panel once nothing more can be bought.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Platform.Logging;

public class ShopItemPanel : MonoBehaviour
{
	public const string SUBSYSTEM = "ShopItemPanel";

	[System.Serializable]
	public class PurchaseDisplayData
	{
		[SerializeField] protected GameObject m_panel;
		[SerializeField] protected Text m_cost;
		[SerializeField] protected Image m_gemImage;

		public GameObject Panel { get { return m_panel; } }
		public Text Cost { get { return m_cost; } }
		public Image GemImage { get { return m_gemImage; } }
	}


	[SerializeField] protected GameObject m_saleOverlay;

	[SerializeField] protected Button m_buyButton;
	[SerializeField] protected Image m_banner;
	[SerializeField] protected Image m_itemIcon;
	[SerializeField] protected Image m_alertIcon;
	[SerializeField] protected Text m_itemName;
	[SerializeField] protected Text m_itemDescription;
	[SerializeField] protected PurchaseDisplayData m_costDisplayData;
	[SerializeField] protected PurchaseDisplayData m_saleDisplayData;
	[SerializeField] protected Image m_saleStrikethrough;
	[SerializeField] protected GameObject m_descriptionBanner;
	[SerializeField] protected Text m_overlayText;
	[SerializeField] protected GameObject m_saleTimePanel;
	[SerializeField] protected LocalizedText m_saleTimer;
	[SerializeField] protected StoreBannerData m_bannerData;
	[SerializeField] protected GameObject m_loadingIndicatorAnchor;
	[SerializeField] protected GameObject m_purchasedAnchor;

	/// <summary>
	/// Compared against the panel's world y position in ToggleDescription; below m_scrollThreshold
	/// the list scrolls by twice the description banner's height, below m_scrollUpperThreshold by
	/// three times.
	/// </summary>
	public float m_scrollThreshold = -865f;
	public float m_scrollUpperThreshold = -1025f;

	/// <summary>
	/// The item being shown; null until Init, and every coroutine and handler reads it.
	/// </summary>
	private Store.Item m_item;

	private Coroutine m_itemCheckPulseCR;
	private Coroutine m_timerCR;

	private void OnEnable()
	{
		// Every enable starts a fresh pulse, and a fresh countdown for an item with an expire
		// time. OnDisable stops both, so at most one of each runs at a time.
		m_itemCheckPulseCR = StartCoroutine(ItemCheckPulse());
		if (m_item != null && !string.IsNullOrEmpty(m_item.expireTime))
		{
			m_timerCR = StartCoroutine(UpdateTimerTextCR());
		}
	}

	private void OnDisable()
	{
		if (m_itemCheckPulseCR != null)
		{
			StopCoroutine(m_itemCheckPulseCR);
			m_itemCheckPulseCR = null;
		}
		if (m_timerCR != null)
		{
			StopCoroutine(m_timerCR);
			m_timerCR = null;
		}
	}

	private void OnDestroy()
	{
		// Cancels a pending icon load so ItemIconLoaded is not called for a destroyed panel;
		// LoadItemIcon starts no load for an item without an image path.
		if(m_item == null)
		{
			return;
		}

		if(string.IsNullOrEmpty(m_item.imagePath))
		{
			return;
		}

		m_item.CancelLoadImage(ItemIconLoaded);
	}

	public void Init(Store.Item a_item, Color a_backgroundColor)
	{
		// Reusing a panel for another item: stop the old pulse and countdown and forget their
		// handles, then cancel the previous item's icon load so a late texture cannot land on the
		// new item.
		StopAllCoroutines();
		m_itemCheckPulseCR = null;
		m_timerCR = null;

		if(m_item != null)
		{
			m_item.CancelLoadImage(ItemIconLoaded);
		}

		m_item = a_item;

		m_banner.color = a_backgroundColor;

		LoadItemIcon();

		m_itemName.text = a_item.title;

		string desc = a_item.description;
		// Single-product items whose creator has one of three fixed IDs take their description
		// from the creator's first display entry instead of the item's own text.
		if (m_item.products.Count == 1)
		{
			EverStoreCreator eCreator = Store.Manager.ItemFactory.GetCreator<EverStoreCreator>(m_item.products[0].itemId);
			if (eCreator != null)
			{
				if(eCreator.ID == 1541815793U
					|| eCreator.ID == 457607148U
					|| eCreator.ID == 2030545654U
					)
				{
					desc = eCreator.GetDisplayData(null)[0].Description;
				}
			}
		}
		m_itemDescription.text = desc; 
		UpdateBanner();

		// Gem items show the numeric price; others show the preformatted price string.
		bool isGemPurchase = m_item.currencyType == "KI-EVER-PREMIUM-1";
		if(IsItemOnSale())
		{
			// On sale, the struck-through sale panel shows the full cost and the main cost panel
			// shows the sale price, which is what ItemCheckPulse expects to find there.
			UIUtils.SetActive(m_saleStrikethrough, true);
			
			UIUtils.SetActive(m_saleDisplayData.Panel, true);
			m_saleDisplayData.Panel.SetActive(true);
			m_saleDisplayData.Cost.text = isGemPurchase ? m_item.cost.ToString() : m_item.costStr;
			UIUtils.SetActive(m_saleDisplayData.GemImage, isGemPurchase);

			m_costDisplayData.Cost.text = isGemPurchase ? m_item.sale.ToString() : m_item.saleStr;
			UIUtils.SetActive(m_costDisplayData.GemImage, isGemPurchase);
		}
		else
		{
			UIUtils.SetActive(m_saleDisplayData.Panel, false);
			UIUtils.SetActive(m_saleStrikethrough, false);

			m_costDisplayData.Cost.text = isGemPurchase ? m_item.cost.ToString() : m_item.costStr;
			UIUtils.SetActive(m_costDisplayData.GemImage, isGemPurchase);
		}

		if(string.IsNullOrEmpty(m_item.expireTime))
		{
			UIUtils.SetActive(m_saleTimePanel, false);
			UIUtils.SetActive(m_alertIcon, false);
		}
		else
		{
			// An item with an expire time gets a countdown that hides the panel once the time has
			// passed. On an inactive panel, OnEnable starts it later.
			if(gameObject.activeInHierarchy)
			{
				m_timerCR = StartCoroutine(UpdateTimerTextCR());
			}

			UIUtils.SetActive(m_saleTimePanel, true);
			UIUtils.SetActive(m_alertIcon, true);
		}

		// Runs after the price setup because it may hide the whole panel or disable the buy
		// button.
		CheckStoreTags();

		// StartCoroutine needs an active object; an inactive panel gets its pulse from OnEnable
		// instead.
		if(gameObject.activeInHierarchy)
		{
			m_itemCheckPulseCR = StartCoroutine(ItemCheckPulse());
		}
	}

	private IEnumerator ItemCheckPulse()
	{
		while (true)
		{
			if(m_item != null)
			{
				bool isGemPurchase = m_item.currencyType == "KI-EVER-PREMIUM-1";
				string itemCost = null;
				if (IsItemOnSale())
				{
					itemCost = isGemPurchase ? m_item.sale.ToString() : m_item.saleStr;
				}
				else
				{
					itemCost = isGemPurchase ? m_item.cost.ToString() : m_item.costStr;
				}

				// Compares against what Init wrote, so a price change on the item after Init is
				// corrected within half a second and logged.
				if(m_costDisplayData.Cost.text != itemCost)
				{
					Logger.LogWarning(SUBSYSTEM, "Item Cost mismatch, should update! || "+m_costDisplayData.Cost.text+"//"+itemCost);
					m_costDisplayData.Cost.text = itemCost;
				}
			}

			yield return new WaitForSeconds(0.5f);
		}
	}

	private void CheckStoreTags()
	{
		// Untagged items are buyable and never hidden here.
		if (m_item.tags.IsNullOrEmpty())
		{
			UIUtils.SetActive(m_purchasedAnchor, false);
			m_buyButton.interactable = true;
			return;
		}
		
		String starTag = StoreScreen.GetStarTag(m_item);
		String levelTag = StoreScreen.GetLevelTag(m_item);
		// Star and level gate: hidden if the player has fewer stars than required, or exactly the
		// required stars but a lower highest level. Example: requiring 10 stars and level 5, a
		// player with 10 stars at level 4 is hidden, while one with 11 stars is shown at any
		// level. A tag that fails to parse gives a requirement of 0.
		if(!String.IsNullOrEmpty(starTag) || !String.IsNullOrEmpty(levelTag))
		{
			int starReq = 0;
			if (!String.IsNullOrEmpty(starTag))
			{
				starTag = starTag.Replace("stars-", string.Empty);
				Int32.TryParse(starTag, out starReq);
			}

			int levelReq = 0;
			if (!String.IsNullOrEmpty(levelTag))
			{
				levelTag = levelTag.Replace("level-", string.Empty);
				Int32.TryParse(levelTag, out levelReq);
			}

			if ((long)GlobalStats.TotalStars < starReq ||
				((long)GlobalStats.TotalStars == starReq && (long)GlobalStats.HighestLevelPlaythrough < levelReq))
			{
				UIUtils.SetActive(gameObject, false);
				return;
			}
		}

		string tidTag = StoreScreen.GetTidTag(m_item);
		// Hero tag: the panel stays only when that hero exists and is unlocked.
		if (!string.IsNullOrEmpty(tidTag))
		{
			int tid = 0;
			tidTag = tidTag.Replace("tid-", string.Empty);
			Int32.TryParse(tidTag, out tid);

			HeroInstance instance = GameClient.Instance.GetHeroInstanceByTID(tid);
			if(instance == null)
			{
				Logger.LogError(SUBSYSTEM, "Unable to get HeroInstance using from heroTid - "+tid);
				UIUtils.SetActive(gameObject, false);
				return;
			}
			
			if (!instance.IsUnlocked)
			{
				UIUtils.SetActive(gameObject, false);
				return;
			}
		}

		string petTid = StoreScreen.GetPetTag(m_item);
		// Pet tag: a missing pet hides the panel; an owned pet marks it purchased and ends the
		// checks.
		if (!string.IsNullOrEmpty(petTid))
		{
			int tid = 0;
			petTid = petTid.Replace("pet-", string.Empty);
			Int32.TryParse(petTid, out tid);

			PetAsset pet = PetManager.Instance.GetPet(tid);
			if(pet == null)
			{
				Logger.LogError(SUBSYSTEM, "Unable to get PetAsset using from petTid - "+tid);
				UIUtils.SetActive(gameObject, false);
				return;
			}
			
			if (PetManager.Instance.IsPetOwned(tid))
			{
				UIUtils.SetActive(m_purchasedAnchor, true);
				m_buyButton.interactable = false;
				return;
			}
		}

		String autoclickerTag = StoreScreen.GetAutoclickerTag(m_item);
			// Upgrade-level tags name the level the item grants. Example with the current level at
			// 2: a tag of 2 or less marks it purchased, 3 leaves it buyable, 4 or more hides it.
			// The vault, pot of gold and boots of speed tags below follow the same rule. A tag
			// that fails to parse gives 0, which any level of 0 or more treats as purchased.
			if(!String.IsNullOrEmpty(autoclickerTag))
		{
			int autoclickVal = -1;
			autoclickerTag = autoclickerTag.Replace("autoclicker-", string.Empty);
			Int32.TryParse(autoclickerTag, out autoclickVal);

			long autoclickUpgradeLvl = PremiumUpgrades.Instance().AutoClickLevel;

			if (autoclickUpgradeLvl >= autoclickVal)
			{
				UIUtils.SetActive(m_purchasedAnchor, true);
				m_buyButton.interactable = false;
				return;
			}
			else if (autoclickUpgradeLvl + 1 != autoclickVal)
			{
				UIUtils.SetActive(gameObject, false);
				return;
			}
		}

		String vaultTag = StoreScreen.GetVaultTag(m_item);
		if (!String.IsNullOrEmpty(vaultTag))
		{
			int vaultVal = -1;
			vaultTag = vaultTag.Replace("vault-", string.Empty);
			Int32.TryParse(vaultTag, out vaultVal);

			long vaultUpgradeLvl = PremiumUpgrades.Instance().TreasureVaultLevel;

			if (vaultUpgradeLvl >= vaultVal)
			{
				UIUtils.SetActive(m_purchasedAnchor, true);
				m_buyButton.interactable = false;
				return;
			}
			else if (vaultUpgradeLvl + 1 != vaultVal)
			{
				UIUtils.SetActive(gameObject, false);
				return;
			}
		}

		String potOfGoldTag = StoreScreen.GetPotOfGoldTag(m_item);
		if (!String.IsNullOrEmpty(potOfGoldTag))
		{
			int pogVal = -1;
			potOfGoldTag = potOfGoldTag.Replace("piggybank-", string.Empty);
			Int32.TryParse(potOfGoldTag, out pogVal);

			long pogUpgradeLvl = PremiumUpgrades.Instance().PotOfGoldLevel;

			if (pogUpgradeLvl >= pogVal)
			{
				UIUtils.SetActive(m_purchasedAnchor, true);
				m_buyButton.interactable = false;
				return;
			}
			else if (pogUpgradeLvl + 1 != pogVal)
			{
				UIUtils.SetActive(gameObject, false);
				return;
			}
		}

		String bootsOfSpeedTag = StoreScreen.GetBootsOfSpeedTag(m_item);
		if (!String.IsNullOrEmpty(bootsOfSpeedTag))
		{
			int bosVal = -1;
			bootsOfSpeedTag = bootsOfSpeedTag.Replace("bootsofspeed-", string.Empty);
			Int32.TryParse(bootsOfSpeedTag, out bosVal);

			long bosUpgradeLvl = PremiumUpgrades.Instance().BootsOfSpeedLevel;

			if (bosUpgradeLvl >= bosVal)
			{
				UIUtils.SetActive(m_purchasedAnchor, true);
				m_buyButton.interactable = false;
				return;
			}
			else if (bosUpgradeLvl + 1 != bosVal)
			{
				UIUtils.SetActive(gameObject, false);
				return;
			}
		}

		// Reached only when no tag hid the panel or marked it purchased.
		UIUtils.SetActive(m_purchasedAnchor, false);
		m_buyButton.interactable = true;
	}

	private void LoadItemIcon()
	{
		if(m_item == null)
		{
			return;
		}

		// No image path means nothing to load, so the loading indicator is hidden at once.
		if(string.IsNullOrEmpty(m_item.imagePath))
		{
			if(m_loadingIndicatorAnchor != null)
			{
				m_loadingIndicatorAnchor.SetActive(false);
			}

			return;
		}

		// A texture already on the item is applied directly instead of loading again.
		if(m_item.icon == null)
		{
			m_item.LoadImage(ItemIconLoaded);
		}
		else
		{
			ItemIconLoaded(m_item.icon);
		}
	}
	
	private void ItemIconLoaded(Texture2D a_texture)
	{
		if(a_texture != null && m_itemIcon != null)
		{
			// Builds a sprite covering the whole texture with a centred pivot.
			m_itemIcon.sprite = Sprite.Create(a_texture, new Rect(0f, 0f, a_texture.width, a_texture.height), new Vector2(0.5f, 0.5f));
			UIUtils.SetActive(m_itemIcon, true);
		}
		// The indicator is hidden even when no texture arrived.
		UIUtils.SetActive(m_loadingIndicatorAnchor, false);
	}

	public void ToggleDescription()
	{
		UIUtils.SetActive(m_descriptionBanner, !m_descriptionBanner.activeSelf);
		if(m_descriptionBanner.activeSelf)
		{
			//Checks to see if we're too close to the edge of scroll, and scrolls us down if required (so you can see the description);
			if (transform.position.y < m_scrollThreshold)
			{
				var scrollParent = transform.parent.parent.GetComponent<ScrollRect>();
				if (scrollParent)
				{
					var panelHeight = m_descriptionBanner.GetComponent<RectTransform>().rect.height;
					var contentHeight = scrollParent.content.rect.height;
					// Example: a 100-unit banner in 2000-unit content gives 0.05, so the scroll
					// moves by 0.1, or 0.15 below the upper threshold; if that would go below 0,
					// the list is sent to the bottom by ScrollBottom after a 0.1 second timer
					// instead.
					var normalizedHeight = panelHeight / contentHeight;

					var capacity = 2f;
					if (transform.position.y < m_scrollUpperThreshold)
						capacity = 3f;
					var normalizedAdjustment = normalizedHeight * capacity;
					if (scrollParent.verticalNormalizedPosition - normalizedAdjustment < 0)
						GameUtils.AddTimer(ScrollBottom, "ScrollBottom", .1f);
					else
						scrollParent.verticalNormalizedPosition -= normalizedAdjustment;
				}
			}
		}
	}

	private bool IsItemOnSale()
	{
		// Only bannered items count as on sale, and only when the sale price is below the cost;
		// example: cost 500 with sale 400 is on sale, sale 500 is not.
		if(string.IsNullOrEmpty(m_item.banner))
		{
			return false;
		}

		return (m_item.sale < m_item.cost);
	}

	private void UpdateBanner()
	{
		// Hide the overlay and collapse the description first, so items without a banner or
		// without matching data show neither.
		UIUtils.SetActive(m_saleOverlay, false);
		UIUtils.SetActive(m_descriptionBanner, false);
		if(string.IsNullOrEmpty(m_item.banner))
		{
			return;
		}

		if(m_bannerData == null)
		{
			return;
		}

		//Search Banner Data
		StoreBannerData.BannerData bannerData = null;

		//Non MadLibs
		if(m_bannerData.m_bannerData != null)
		{
			// The first matching plain banner wins; the mad-lib list is searched only when none
			// match.
			for(int i=0; i<m_bannerData.m_bannerData.Count; ++i)
			{
				StoreBannerData.BannerData data = m_bannerData.m_bannerData[i];
				if(data != null)
				{
					if(data.IsValidBannerName(m_item.banner))
					{
						bannerData = data;
						break;
					}
				}
			}
		}

		//MadLibs
		if(bannerData == null && m_bannerData.m_bannerMadLibData != null)
		{
			for(int i=0; i<m_bannerData.m_bannerMadLibData.Count; ++i)
			{
				StoreBannerData.BannerMadLibData data = m_bannerData.m_bannerMadLibData[i];
				if(data != null)
				{
					if(data.IsValidBannerName(m_item.banner))
					{
						bannerData = data;
						break;
					}
				}
			}
		}

		//Fill Banner Data
		if(bannerData != null)
		{
			UIUtils.SetActive(m_saleOverlay, true);
			m_overlayText.text = bannerData.GetBannerText(m_item.banner);
		}
	}

	private void ScrollBottom()
	{
		var scrollParent = transform.parent.parent.GetComponent<ScrollRect>();
		if (scrollParent)
		{
			scrollParent.verticalNormalizedPosition = 0; //scroll to bottom.
		}
	}

	public void Purchase()
	{
		// The popup is parented to the store screen rather than to this panel.
		ItemPurchasePopup popup = ItemPurchasePopup.Create(StoreScreen.Instance.transform);
		popup.Init(m_item, OnPurchaseComplete);
	}

	public void OnPurchaseComplete()
	{
		// Hides the panel and tells the game the store is ready only when no purchases remain and
		// the panel has a sale timer.
		if (m_item.purchasable <= 0 && m_saleTimer != null)
		{
			UIUtils.SetActive(gameObject, false);
			Game.instance.OnStoreReady();
		}
	}

	private IEnumerator UpdateTimerTextCR()
	{
		// Waits one frame before reading the item.
		yield return null;

		if(m_item == null || string.IsNullOrEmpty(m_item.expireTime))
		{
			yield break;
		}

		// expireTime is read as milliseconds since the epoch; an unparsable value ends the
		// countdown without hiding the panel.
		double epochTime = 0f;
		if(!double.TryParse(m_item.expireTime, out epochTime))
		{
			yield break;
		}

		// Example: an expire time 90,000 ms ahead shows 90 seconds, refreshed every half second
		// until it runs out.
		double timeRemaining = (epochTime - Platform.TimeUtility.TimeUtils.EpochMillis());
		while (timeRemaining > 0)
		{
			float secondRemaining = (float)(timeRemaining / 1000);
			m_saleTimer.m_madLibs.AddArg("Timer", EverUIUtils.FormatTime(secondRemaining));
			m_saleTimer.RefreshText();

			yield return new WaitForSeconds(0.5f);

			timeRemaining = (epochTime - Platform.TimeUtility.TimeUtils.EpochMillis());
		}

		// On expiry the panel is hidden, the item's SKU is added to the store's expired list, and
		// the game is notified.
		UIUtils.SetActive(gameObject, false);
		StoreScreen.ExpiredSaleItems.Add(m_item.sku);

		Game.instance.OnStoreReady();
	}
}
