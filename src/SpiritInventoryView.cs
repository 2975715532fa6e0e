/*
 * Lists the summoned spirits as SpiritDisplay cards in a scrollable container and offers buttons
 * for summoning, the full spirit list and a paid respec. CreateSpirit makes the cards, both for
 * each summoned spirit in Display and for each new summon reported by the inventory's
 * OnSpiritSummonedEvent, which Start subscribes to and OnDestroy unsubscribes from. Cards are
 * placed by sibling index: the forced first spirit goes to FIRST_SPIRIT_IDX, spirits that can
 * still level move to FIRST_LEVALABLE_SPIRIT_IDX, and capped ones stay where they were appended.
 * The respec flow opens a confirmation popup and marks the game modal; on confirm it spends gems
 * and then asks the game to compute the refund.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Platform.Analytics;
using Platform.Logging;
using Platform.Utility;
using Accounting;

// This class is for holding information about a set of spirits that will be displayed
public class SpiritInventoryView : MonoBehaviour
{
    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Spirit Item View Prefab")]
    protected int m_spiritItemPrefabID;

    [SerializeField]
    protected Toggle m_spiritTab; 

    [SerializeField]
    protected Transform m_spiritContainer;

    [SerializeField]
    protected ScrollRect m_scrollRect;

    /// <summary>
    /// Loads the prefab through the asset cacher on first use and reuses it afterwards; if the load
    /// returns null, the next access tries again.
    /// </summary>
    private GameObject SpiritPrefab
    {
        get
        {
            if (m_spiritItemPrefabCache == null)
            {
                m_spiritItemPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_spiritItemPrefabID);
            }
            return m_spiritItemPrefabCache;
        }
    }

    public static int FIRST_SPIRIT_IDX = 1;  // Position where View All Spirits Button is
    public static int FIRST_LEVALABLE_SPIRIT_IDX = FIRST_SPIRIT_IDX + 1;

    private GameObject m_spiritItemPrefabCache;
    private List<SpiritDisplay> m_spirits = new List<SpiritDisplay>();

    public bool isOn //expose Toggle.isOn
    {
        get { return m_spiritTab.isOn; }
        set { m_spiritTab.isOn = value; }
    }

    private void Start()
    {
        if (Game.instance != null)
        {
            Game.instance.SpiritProgression.SpiritInventory.OnSpiritSummonedEvent += SpiritSummonedHandler;
        }
    }

    private void OnDestroy()
    {
        if (Game.instance != null && Game.instance.SpiritProgression != null && Game.instance.SpiritProgression.SpiritInventory != null)
        {
            Game.instance.SpiritProgression.SpiritInventory.OnSpiritSummonedEvent -= SpiritSummonedHandler;
        }
    }

    public void Display()
    {
        foreach(SpiritTemplateAsset spirit in Game.instance.SpiritProgression.GetSummonedSpirits())
        {
            CreateSpirit(spirit);
        }
    }

    public void ResetScrollRectPosition()
    {
        m_scrollRect.verticalNormalizedPosition = 1;
    }

    public void SummonSpiritButtonClickedHandler()
    {
        SummonSpiritPopupControl.Create();
    }

    public void SpiritListButtonHandler()
    {
        SpiritListUI.Create();
    }

    /// <summary>
    /// Spirits below level 1 get no card. The card is initialized before it is parented, and
    /// SetParent with false keeps its local layout values rather than its world position.
    /// </summary>
    public void CreateSpirit(SpiritTemplateAsset a_template)
    {
        if (a_template == null || a_template.Level < 1)
        {
            return;
        }

        if (Game.instance == null || Game.instance.SpiritProgression == null)
        {
            return;
        }

        if (SpiritPrefab == null)
        {
            return;
        }

        GameObject spirit = GameObject.Instantiate(SpiritPrefab);
        if (spirit == null)
        {
            return;
        }

        SpiritDisplay spiritDisplay = spirit.GetComponent<SpiritDisplay>();
        if (spiritDisplay == null)
        {
            return;
        }

        Transform upgradeItemTransform = spiritDisplay.transform;
        if (upgradeItemTransform == null)
        {
            return;
        }

        spiritDisplay.Initialize(a_template);
        if (m_spiritContainer != null)
        {
            upgradeItemTransform.SetParent(m_spiritContainer, false);
            if (m_scrollRect != null)
            {
                // Scrolling is enabled only once the container has more than two children.
                m_scrollRect.enabled = (m_spiritContainer.childCount > 2);
            }
        }

        // Each uncapped spirit moves to index 2 and pushes earlier ones down, so the newest
        // levelable spirit comes first, while capped spirits stay at the end.
        if (a_template == Game.instance.SpiritProgression.ForcedFirstSpirit)
        {
            upgradeItemTransform.SetSiblingIndex(FIRST_SPIRIT_IDX);
        }
        else if (!a_template.IsAtLevelCap)
        {
            upgradeItemTransform.SetSiblingIndex(FIRST_LEVALABLE_SPIRIT_IDX);
        }

        if (m_spirits != null)
        {
            m_spirits.Add(spiritDisplay);
        }
    }

    public void OnRespecSpiritsClicked()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        RefreshPopupControl refreshPopupControl = RefreshPopupControl.Create(canvas);
        if (refreshPopupControl != null)
        {
            // The game is told that a modal is open; both the confirm and the cancel path call
            // ModalPopupClosed to end it.
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);

            RefreshPopupControl.RefreshArgs args = new RefreshPopupControl.RefreshArgs()
            {
                m_confirmText = MonoSingleton<GameClient>.Instance.ClientConstants.m_respecSpiritsForGemsText,
                GetCost = GetCurrentGemCost,
                OnConfirm = OnResetCooldownForGems,
                m_overrideCaption = MonoSingleton<GameClient>.Instance.ClientConstants.m_respecSpiritsForGemsBtnText
            };

            refreshPopupControl.Show(args, OnModalCancelled);
        }
    }

    /// <summary>
    /// The popup calls this to get the cost, so it shows the stat's current value.
    /// </summary>
    private long GetCurrentGemCost()
    {
        return GlobalStats.RespecSpiritsCost.Value;
    }

    /// <summary>
    /// The modal is closed before the affordability check, so an unaffordable attempt still ends
    /// the modal and only plays the error sound.
    /// </summary>
    private void OnResetCooldownForGems(long a_cost)
    {
        if (Game.instance == null || Game.instance.StateMachine == null)
        {
            return;
        }

        Game.instance.ModalPopupClosed();

        if (!MonoSingleton<GameClient>.Instance.Gems.CanAfford(a_cost))
        {
            Game.PlayGenericErrorSound();
            return;
        }
    
        MonoSingleton<GameClient>.Instance.SpendGem(a_cost, GameClient.CreatePurchaseInfo(Ledger.Reason.Consume, "Respec Spirits", GameClient.GameItemType.RESPEC_SPIRITS));
        Game.instance.RespecSpiritsCalcRefundAmount();
    }

    private void OnModalCancelled()
    {
        if (Game.instance == null || Game.instance.StateMachine == null)
        {
            return;
        }

        Game.instance.ModalPopupClosed();
    } 

    /// <summary>
    /// Destroys every card made by CreateSpirit, skipping any already destroyed, and empties the
    /// list.
    /// </summary>
    public void ResetSpirits()
    {
        foreach(SpiritDisplay spiritDisplay in m_spirits)
        {
            if (spiritDisplay != null)
            {
                GameObject.Destroy(spiritDisplay.gameObject);
            }
        }
        m_spirits.Clear();
    }

    /// <summary>
    /// Sorting runs before the view becomes active, each time this tab is switched on.
    /// </summary>
    public void SpiritTabValueChangedHandler(bool a_on)
    {
        if (a_on)
        {
            SortSpirits();
        }

        gameObject.SetActive(a_on);
    }

    /// <summary>
    /// Moving each uncapped card in turn to index 2 reverses their list order, so cards A, B, C end
    /// up as C, B, A from that index.
    /// </summary>
    private void SortSpirits()
    {
        foreach(SpiritDisplay spirit in m_spirits)
        {
            if (spirit.SpiritTemplate != Game.instance.SpiritProgression.ForcedFirstSpirit && !spirit.SpiritTemplate.IsAtLevelCap)
            {
                spirit.transform.SetSiblingIndex(FIRST_LEVALABLE_SPIRIT_IDX);
            }
        }
    }

    protected void SpiritSummonedHandler(SpiritTemplateAsset a_spirit)
    {
        Platform.Logging.Logger.LogStatus("SpiritInventoryView", "SpiritSummonedHandler - start");
        CreateSpirit(a_spirit);
        Platform.Logging.Logger.LogStatus("SpiritInventoryView", "SpiritSummonedHandler - end");
    }
}
