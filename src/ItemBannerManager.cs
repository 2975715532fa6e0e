/*
 * Queues banner requests and shows them one at a time. The Show methods append to one of three
 * lists and call UpdateShown, which Update also calls every frame. UpdateShown does nothing while
 * paused, while the current banner is Blocking, or when nothing is queued. Otherwise it takes a
 * pooled copy of the banner prefab that the active screen exposes and displays the next entry:
 * resources first, then time-gate keys, then items. Screen transitions and unloading clear every
 * queue and clean up the current banner.
 */
using System.Collections.Generic;
using Platform.UI;
using Platform.Utility;
using UnityEngine;

public class ItemBannerManager : MonoSingleton<ItemBannerManager>
{
    /// <summary>
    /// Only a banner in the Blocking state holds back the next one, so a banner that is out of the
    /// way can stay visible while a new one appears.
    /// </summary>
    private ItemBanner m_blockingBanner;

    private readonly List<ItemAssetData> m_items = new List<ItemAssetData>();
    private readonly List<ResourceData> m_resources = new List<ResourceData>();

    private readonly List<TimeGateManager.PersistedTimeGateKey> m_timeGateKeys = new List<TimeGateManager.PersistedTimeGateKey>();

    private bool m_running = true;

    public bool RandomItemPackDisplayActive { get; set; }

    protected override bool DestroyGameObjectOnQuit
    {
        get { return true; }
    }

    public bool HasItemsToDisplay
    {
        get { return m_items.Count > 0 || m_resources.Count > 0 || m_timeGateKeys.Count > 0; }
    }

    public bool IsBannerBlocking
    {
        get
        {
            return m_blockingBanner != null &&
                   m_blockingBanner.CurrentState == ItemBanner.BannerState.Blocking;
        }
    }

    public void Update()
    {
        UpdateShown();
    }

    public void Pause()
    {
        m_running = false;
        if (m_blockingBanner != null)
        {
            m_blockingBanner.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The banner is shown again only if it is still Blocking; UpdateShown then starts the next
    /// queued entry at once.
    /// </summary>
    public void Resume()
    {
        if (IsBannerBlocking)
        {
            m_blockingBanner.gameObject.SetActive(true);
        }

        m_running = true;
        UpdateShown();
    }

    /// <summary>
    /// Resuming after the clear means a Pause made before the transition does not leave later
    /// banners stalled.
    /// </summary>
    public void OnGameScreenTransition(EventParticipant a_participant, ClickerEvents a_event)
    {
        ClearAll();
        Resume();
    }

    public void OnFeastHallScreenTransition(EventParticipant a_participant, ClickerEvents a_event)
    {
        ClearAll();
        Resume();
    }

    public void OnUnloadGame()
    {
        ClearAll();
    }

    private void ClearAll()
    {
        m_items.Clear();
        m_resources.Clear();
        m_timeGateKeys.Clear();

        if (m_blockingBanner != null)
        {
            m_blockingBanner.Cleanup();
            m_blockingBanner = null;
        }
    }

    /// <summary>
    /// Tried in order: the random item pack pop-up (only when its flag is set), then the feast hall
    /// screen, then the game screen; returns null when none of them exists.
    /// </summary>
    public ItemBanner AcquireBannerPrefab()
    {
        if (RandomItemPackDisplayActive && RandomItemPackPopUp.Instance() != null)
        {
            return RandomItemPackPopUp.Instance().m_spellBanner;
        }

        if (FeastHallScreen.Instance != null)
        {
            return FeastHallScreen.Instance.ItemBanner;
        }

        if (GameScreen.Instance != null)
        {
            return GameScreen.Instance.ItemBanner;
        }


        return null;
    }

    #region Show Functions

    public ItemBanner CreateGenericBannerInstance()
    {
        var banner = AcquireBannerPrefab();

        if (banner == null)
        {
            return null;
        }

        // The copy is requested at the prefab's parent and position so that it appears where the
        // prefab is placed.
        var bannerGameObject = GameClient.Instance.PoolManager.RequestObject(
            banner.gameObject, banner.transform.parent, banner.transform.position);

        if (bannerGameObject == null)
        {
            return null;
        }

        return bannerGameObject.GetComponent<ItemBanner>();
    }

    /// <summary>
    /// A missing sprite leaves the icon null, and DisplayItemBanner then keeps the image's current
    /// sprite.
    /// </summary>
    public void ShowGeneric(int a_sdd, string a_text, bool a_isCastingSpell)
    {
        var sprite = AssetCacher.Instance.CacheAsset<SpriteDisplayData>(a_sdd);
        Sprite icon = null;
        if (sprite != null)
        {
            icon = sprite.UISprite;
        }

        ShowGeneric(icon, a_text, a_isCastingSpell);
    }

    public void ShowGeneric(Sprite a_icon, string a_text, bool a_isCastingSpell)
    {
        var newItemData = new ItemAssetData
        {
            m_itemSprite = a_icon,
            m_itemText = a_text,
            m_isCasting = a_isCastingSpell
        };

        m_items.Add(newItemData);

        UpdateShown();
    }

    public void ShowGold(BigInteger a_amount)
    {
        var resourceData = new ResourceData();
        resourceData.m_amount = a_amount;
        resourceData.m_resourceType = InventoryManager.ResourceType.GOLD;

        ShowResource(resourceData);
        // Of the resource banners, only gold plays a sound.
        Game.PlaySoundByName("Gold_Reveal", Game.GenericSoundBankID, null);
    }

    public void ShowGems(BigInteger a_amount)
    {
        var resourceData = new ResourceData();
        resourceData.m_amount = a_amount;
        resourceData.m_resourceType = InventoryManager.ResourceType.GEMS;

        ShowResource(resourceData);
    }

    public void ShowEssence(BigInteger a_amount)
    {
        var resourceData = new ResourceData();
        resourceData.m_amount = a_amount;
        resourceData.m_resourceType = InventoryManager.ResourceType.ESSENCE;

        ShowResource(resourceData);
    }

    public void ShowSkillPoints(BigInteger a_amount)
    {
        var resourceData = new ResourceData();
        resourceData.m_amount = a_amount;
        resourceData.m_resourceType = InventoryManager.ResourceType.SKILLPOINTS;

        ShowResource(resourceData);
    }

    public void ShowTimeGateKey(TimeGateManager.PersistedTimeGateKey a_timeGateKey)
    {
        if (a_timeGateKey == null)
        {
            return;
        }

        m_timeGateKeys.Add(a_timeGateKey);

        UpdateShown();
    }

    private void ShowResource(ResourceData a_resource)
    {
        if (a_resource == null)
        {
            return;
        }

        m_resources.Add(a_resource);
        UpdateShown();
    }

    private void UpdateShown()
    {
        if (!m_running || IsBannerBlocking || !HasItemsToDisplay)
        {
            return;
        }

        // The previous banner is not Blocking here; dropping the reference leaves it running out
        // its own lifetime.
        if (m_blockingBanner != null)
        {
            m_blockingBanner = null;
        }

        var newBanner = CreateGenericBannerInstance();
        // With no banner available, the queues stay untouched and Update retries on the next
        // frame.
        if (newBanner == null)
        {
            return;
        }

        // Example: if an item is queued and then gold, the gold banner shows first; within each
        // list, entries come out in arrival order.
        if (m_resources.CountOrZero() > 0)
        {
            var resourceData = m_resources[0];
            m_resources.RemoveAt(0);
            newBanner.DisplayResourceBanner(resourceData);
        }
        else if (m_timeGateKeys.CountOrZero() > 0)
        {
            // The key itself is discarded; the banner shows fixed time-gate text and a fixed
            // sprite.
            m_timeGateKeys.RemoveAt(0);
            newBanner.DisplayTimeGateKeyBanner();
        }
        else
        {
            // This branch is reached only with items queued, because HasItemsToDisplay held and
            // the other two lists are empty.
            var itemData = m_items[0];
            m_items.RemoveAt(0);
            newBanner.DisplayItemBanner(itemData);
        }

        m_blockingBanner = newBanner;
    }

    #endregion

    #region Helper Classes

    public class ResourceData
    {
        public BigInteger m_amount;
        public InventoryManager.ResourceType m_resourceType;
    }

    public class ItemAssetData
    {
        public Sprite m_itemSprite;
        public string m_itemText;
        public bool m_isCasting;
    }

    #endregion
}
