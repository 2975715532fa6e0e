/*
 * Builds and maintains the list of boost rows in the inventory tab. Start instantiates one
 * BoostDisplay per collected boost from a cached prefab, sorts them into the container and listens
 * to the inventory's add and remove events. Rows are never destroyed: a boost that runs out is
 * hidden, and a boost that comes back reactivates its existing row. A menu tip appears in place of
 * the list when there are no boosts and none is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Platform.Utility;

public class BoostInventoryView : MonoBehaviour
{
	[TemplateIDFieldAttribute(typeof(GameObject), "Boost Item View Prefab", "")]
	[SerializeField]
	protected int m_boostItemPrefabID;
	[SerializeField]
	protected Toggle m_boostTab;
	[SerializeField]
	protected ScrollRect m_scrollRect;
	[SerializeField]
	protected Transform m_boostContainer;
	[SerializeField]
	protected LocalizationText m_boostTipTitle;
	[SerializeField]
	protected LocalizationText m_boostTipDescription;

	private MenuTip m_menuTip;
	/// <summary>
	/// Holds every row ever created, hidden ones included; both the sort and the lookup by TID work
	/// on this list.
	/// </summary>
	private List<BoostDisplay> m_boostItemViews = new List<BoostDisplay>();
	private GameObject m_boostItemPrefabCache;
	private Coroutine m_updateCR;

	public bool isOn
	{
		get
		{
			return m_boostTab.isOn;
		}
		set
		{
			m_boostTab.isOn = value;
		}
	}

	void Start()
	{
		m_boostItemPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_boostItemPrefabID);

		InventoryManager.OnBoostItemAddedEvent += BoostItemAddedHandler;
		InventoryManager.OnBoostItemRemovedEvent += BoostItemRemovedHandler;

		foreach(BoostAsset boost in InventoryManager.GetCollectedBoosts())
		{
			AddBoostItemView(boost);
		}

		SortBoostDisplay();

		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(UpdateBoostTip());
		}

		if(KILocale.HasInstance)
		{
			KILocale.Instance().OnLocaleChanged += OnLocaleChanged;
		}
	}

	void OnDestroy()
	{
		InventoryManager.OnBoostItemAddedEvent -= BoostItemAddedHandler;
		InventoryManager.OnBoostItemRemovedEvent -= BoostItemRemovedHandler;

		KILocale.Instance().OnLocaleChanged -= OnLocaleChanged;
	}

	void OnEnable()
	{
		StartCoroutine(UpdateBoostTip());
	}

	public void BoostTabValueChangedHandler(bool a_on)
	{
		gameObject.SetActive(a_on);
	}

	protected void BoostItemAddedHandler(InventoryManager.ItemData a_itemData)
	{
		BoostAsset boostAsset = a_itemData.Item as BoostAsset;

		if(boostAsset == null)
		{
			return;
		}

		BoostDisplay boostDisplay = FindBoostItemView(boostAsset.TID);

		// A new boost gets a row and a full re-sort; a known one is shown again and its count
		// updated.
		if(boostDisplay == null)
		{
			AddBoostItemView(boostAsset);
			SortBoostDisplay();
		}
		else
		{
			boostDisplay.gameObject.SetActive(true);
			boostDisplay.RefreshQuantity();
		}

		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(UpdateBoostTip());
		}
	}

	protected void BoostItemRemovedHandler(InventoryManager.ItemData a_itemData)
	{
		// Handled through a deferred coroutine that waits one frame before reading quantities.
		StartUpdateCR(a_itemData);
	}

	void StartUpdateCR(InventoryManager.ItemData a_itemData)
	{
		// Starts a run only if none is pending; a removal raised while one is pending is not
		// queued, and that run does not process its item.
		if(m_updateCR == null)
		{
			m_updateCR = Runnable.Run(UpdateCR(a_itemData), "UpdateCR");
		}
	}
	
	IEnumerator UpdateCR(InventoryManager.ItemData a_itemData)
	{
		yield return null;

		BoostAsset boostAsset = a_itemData.Item as BoostAsset;

		if(boostAsset != null)
		{
			BoostDisplay boostDisplay = FindBoostItemView(boostAsset.TID);

			if(boostDisplay != null)
			{
				boostDisplay.RefreshQuantity();
			}

			if(InventoryManager.GetQuantity(boostAsset.TID) <= 0 && boostDisplay != null)
			{
				boostDisplay.gameObject.SetActive(false);
			}
		}

		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(UpdateBoostTip());
		}

		// Cleared last so that StartUpdateCR can start the next removal update.
		m_updateCR = null;
	}

	public void ProcessExpiredBoost(BoostInstance a_boostInstance)
	{
		// Check to ensure this was the only one we had
		if(InventoryManager.GetQuantity(a_boostInstance.Boost.TID) > 0)
		{
			return;
		}

		// The row is hidden only once no copy remains. Example: with 2 left after expiry, the
		// method returns early and the row stays.
		BoostDisplay boostDisplay = FindBoostItemView(a_boostInstance.Boost.TID);

		if(boostDisplay != null)
		{
			boostDisplay.gameObject.SetActive(false);
		}

		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(UpdateBoostTip());
		}
	}

	public void ResetScrollRectPosition ()
	{
		m_scrollRect.verticalNormalizedPosition = 1f;
	}

	void AddBoostItemView(BoostAsset a_boost)
	{
		GameObject obj = Instantiate(m_boostItemPrefabCache);
		
		BoostDisplay boostDisplay = obj.GetComponent<BoostDisplay>();
		boostDisplay.Init(a_boost);

		m_boostItemViews.Add(boostDisplay);
	}

	void SortBoostDisplay()
	{
		// Detaching every child and reparenting in sorted order makes the sibling order match the
		// sorted list; localScale is reset, and SetParent with worldPositionStays false keeps
		// local values.
		m_boostContainer.DetachChildren();

		m_boostItemViews.Sort(new BoostDisplay.Sorter());

		foreach(BoostDisplay boostDisplay in m_boostItemViews)
		{
			boostDisplay.transform.localScale = Vector3.one;
			boostDisplay.transform.SetParent(m_boostContainer, false);
		}
	}

	BoostDisplay FindBoostItemView(int a_boostID)
	{
		return Enumerable_Extension.Find(m_boostItemViews, (boost) => (boost.Boost.TID == a_boostID));
	}

	IEnumerator UpdateBoostTip()
	{
		// Waits a frame before checking the inventory and the active boost.
		yield return null;

		if(InventoryManager.HasAnyBoosts() || GameScreen.Instance.ActiveBoostInstance != null)
		{
			if ( m_menuTip != null )
			{
				m_menuTip.gameObject.SetActive(false);
			}
		}
		else
		{
			if ( m_menuTip == null )
			{
				// The tip is created lazily under this view and afterwards only toggled, never
				// recreated; OnLocaleChanged refreshes its text.
				m_menuTip = MenuTip.Create(transform);
				m_menuTip.Title = m_boostTipTitle.Text;
				m_menuTip.Instructions = m_boostTipDescription.Text;
			}
			else
			{
				m_menuTip.gameObject.SetActive(true);
			}
		}
	}

	void OnLocaleChanged(CultureInfo a_cultureInfo, string a_isoCode)
	{
		if ( m_menuTip != null )
		{
			m_menuTip.Title = m_boostTipTitle.Text;
			m_menuTip.Instructions = m_boostTipDescription.Text;
		}
	}
}
