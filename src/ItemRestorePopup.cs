using Platform;
using Platform.Logging;
using Platform.Utility;
using Store;
using System;
using UnityEngine;
using UnityEngine.UI;
using Logger = Platform.Logging.Logger;

/// <summary>
/// This class controls the prefab with all of the content for
/// the token Restore screen (Restoration of Purchased tokenized items).  
/// 
/// Created 1/12/2018
/// </summary>
public class ItemRestorePopup : MonoBehaviour
{
    /// <summary>
    /// Template id passed to AssetFactory to instantiate the popup prefab.
    /// </summary>
    private const int RESTORE_UI_TID = 2083099381;
    
    [SerializeField] private Button m_yes;
    [SerializeField] private Button m_no;
    [SerializeField] private Image m_itemIcon;

    private Item m_item;
    private Action<bool> m_restoreAcceptCallback; 
    
   
    /// <summary>
    /// Create the popup restore confirmation screen
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="a_purchasedItem"></param>
    /// <param name="a_callback"></param>
    public static ItemRestorePopup Create(Transform parent, Item a_purchasedItem, Action<bool> a_callback)
    {
        Logger.LogStatus("ItemRestorePopup", "Create - " + a_purchasedItem.ToString());
        // InstantiateComponent can fail, so Create returns null and callers must check before
        // using the popup.
        ItemRestorePopup instance = AssetFactory.Instance().InstantiateComponent<ItemRestorePopup>(RESTORE_UI_TID);
        if (instance == null)
        {
            return null;
        }

        EverUIUtils.SetParent(instance.GetComponent<RectTransform>(), parent);
        // Init runs after parenting, so the purchase-start post and icon load happen on a popup
        // already in the hierarchy.
        instance.Init(a_purchasedItem, a_callback);
        return instance;
    }

    /// <summary>
    /// Closes the control and destroys the game object
    /// </summary>
    public void Close()
    {
        Logger.LogStatus("ItemRestorePopup", "close");
        Destroy(gameObject);
    }

    /// <summary>
    /// Initialize
    /// </summary>
    /// <param name="a_item"></param>
    /// <param name="a_restoreAcceptCallback"></param>
    public void Init(Item a_item, Action<bool> a_restoreAcceptCallback = null)
    {
        Logger.LogStatus("ItemRestorePopup", "init");
        // Paired with STORE_PURCHASE_END in OnDestroy, so every popup that was initialised posts
        // both start and end once.
        Game.instance.StateMachine.Post(Game.Events.STORE_PURCHASE_START, null);        

        m_item = a_item;
        m_restoreAcceptCallback = a_restoreAcceptCallback;

        //set the icon for this item
        if (m_item.icon == null)
        {
            // The icon arrives asynchronously through SetIcon when the item has none cached yet.
            m_item.LoadImage(SetIcon);
        }
        else
        {
            SetIcon(m_item.icon);
        }        
    }

    /// <summary>
    /// Delegate called when the store item icon is loaded.
    /// </summary>
    /// <param name="a_icon"></param>
    private void SetIcon(Texture2D a_icon)
    {
        Logger.LogStatus("ItemRestorePopup", "seticon");
        // A null texture leaves the prefab's default sprite in place.
        if (a_icon != null)
        {
            // The sprite covers the whole texture with a centred pivot.
            m_itemIcon.sprite = Sprite.Create(a_icon, new Rect(0, 0, a_icon.width, a_icon.height), new Vector2(0.5f, 0.5f));
        }         
    }

    /// <summary>
    /// OnBackButton - called when the back button is hit on android devices
    /// </summary>
    /// <param name="a_participant"></param>
    /// <param name="a_event"></param>
    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        Logger.LogStatus("ItemRestorePopup", "onBackButton");
        // Back counts as neither yes nor no, so the accept callback is never invoked on this path.
        Close();
    }

    /// <summary>
    /// OnYes - event for the click of the Yes/Confirm restoration button
    /// </summary>
    private void OnYes()
    {
        Logger.LogStatus("ItemRestorePopup", "OnYes");

        // The callback is optional; without it the buttons only close the popup.
        if (m_restoreAcceptCallback != null)
        {
            Logger.LogStatus("ItemRestorePopup", "callback not null, calling");
            m_restoreAcceptCallback(true);
        }

        // Close runs after the callback, so the callback still sees a live popup.
        Close();
    }

    /// <summary>
    /// OnNo - event for the click of the No button
    /// </summary>
    private void OnNo()
    {
        Logger.LogStatus("ItemRestorePopup", "OnNo");

        if (m_restoreAcceptCallback != null)
        {
            Logger.LogStatus("ItemRestorePopup", "callback not null, calling");
            m_restoreAcceptCallback(false);
        }

        Close();
    }

    /// <summary>
    /// Startup
    /// </summary>
    void Start()
    {
        Logger.LogStatus("ItemRestorePopup", "start");
        // Registration is skipped when no GameClient exists, and OnDestroy checks the same
        // condition before unregistering.
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        m_yes.onClick.AddListener(OnYes);
        m_no.onClick.AddListener(OnNo);
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    void OnDestroy()
    {
        Logger.LogStatus("ItemRestorePopup", "OnDestroy");

        // Game.instance may already be gone during shutdown, so the end event is only posted while
        // it exists.
        if (Game.instance != null)
        {
            Game.instance.StateMachine.Post(Game.Events.STORE_PURCHASE_END, null);
        }

        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        // Listeners are removed here to balance the AddListener calls in Start.
        m_yes.onClick.RemoveListener(OnYes);
        m_no.onClick.RemoveListener(OnNo);
    }
}
