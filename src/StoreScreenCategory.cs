/*
 * Drives one category tab in the store screen: it shows the category icon, the tab material and a
 * sale badge. Initialize must run before Start, because Start applies the material Initialize
 * stores and reads the category. Start shows the loading indicator, then either uses the
 * category's cached icon at once or asks the category to load it and call back. OnDestroy cancels
 * that callback.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;

public class StoreScreenCategory : MonoBehaviour
{
	[SerializeField] protected Toggle m_toggle;
	[SerializeField] protected GameObject m_saleOverlay;
	[SerializeField] protected Image m_categoryImage;
	[SerializeField] protected GameObject m_loadingIndicatorAnchor;
	[SerializeField] protected Image m_tabImage;
	[SerializeField] protected Image m_tabActiveImage;

	private Material m_material;

	public Toggle Toggle
	{
		get
		{
			return m_toggle;
		}
	}
	public Store.ItemCategory CategoryInfo { get; private set; }
	public string CategoryName
	{
		get
		{
			return CategoryInfo.name;
		}
	}
	/// <summary>
	/// Uses displayName when it has text and falls back to name otherwise; CategoryInfo must
	/// already be set by Initialize.
	/// </summary>
	public string DisplayName
	{
		get
		{
			if (string.IsNullOrEmpty(CategoryInfo.displayName))
			{
				return CategoryInfo.name;
			}
			return CategoryInfo.displayName;
		}
	}

	void Start()
	{
		m_loadingIndicatorAnchor.SetActive(true);
		m_categoryImage.gameObject.SetActive(false);
		m_tabImage.material = m_material;
		m_tabActiveImage.material = m_material;
		LoadIcon();
		m_saleOverlay.SetActive(HasItemOnSale());
	}

	void OnDestroy()
	{
		if (CategoryInfo == null)
		{
			return;
		}
		// Same image-path guard as LoadIcon, so a cancel is only requested for a category that
		// could have had a load started.
		if (string.IsNullOrEmpty(CategoryInfo.imagePath))
		{
			return;
		}

		CategoryInfo.CancelLoadImage(CategoryIconLoaded);
	}

	public void Initialize(Store.ItemCategory a_catInfo, Material a_material)
	{
		CategoryInfo = a_catInfo;
		m_material = a_material;
	}

	/// <summary>
	/// Does nothing when there is no toggle or it is already on, so isOn is only ever switched from
	/// off to on.
	/// </summary>
	public void SetActiveCategory()
	{
		if (m_toggle == null)
		{
			return;
		}
		if (m_toggle.isOn)
		{
			return;
		}

		m_toggle.isOn = true;
	}

	private void LoadIcon()
	{
		if (CategoryInfo == null || string.IsNullOrEmpty(CategoryInfo.imagePath))
		{
			m_loadingIndicatorAnchor.SetActive(false);
			return;
		}
		// A previously loaded icon cached on the category is used synchronously; otherwise
		// CategoryIconLoaded runs when the load completes.
		if (CategoryInfo.icon == null)
		{
			CategoryInfo.LoadImage(CategoryIconLoaded);
		}
		else
		{
			CategoryIconLoaded(CategoryInfo.icon);
		}
	}
	private void CategoryIconLoaded(Texture2D a_texture)
	{
		// A null texture leaves the category image hidden but still removes the loading indicator.
		if (a_texture != null)
		{
			// Sprite covers the whole texture with a centred pivot.
			m_categoryImage.sprite = Sprite.Create(a_texture, new Rect(0f, 0f, a_texture.width, a_texture.height), new Vector2(0.5f, 0.5f));
			m_categoryImage.gameObject.SetActive(true);
		}
		m_loadingIndicatorAnchor.SetActive(false);
	}

	private bool HasItemOnSale()
	{
		if (CategoryInfo == null)
		{
			return false;
		}
		List<Store.Item> itemsInCat = Store.Catalog.GetAllItems(CategoryInfo.name);
		if (itemsInCat.IsNullOrEmpty())
		{
			return false;
		}
		// An item counts as on sale only when its sale price is strictly below its cost: sale 80
		// with cost 100 matches, sale 100 with cost 100 does not.
		Store.Item itemOnSale = itemsInCat.Find(delegate(Store.Item item) { return (item.sale < item.cost); });
		return (itemOnSale != null);
	}
}
