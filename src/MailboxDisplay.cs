/*
 * Builds and manages the mailbox panel: it reads messages from EverMailboxManager, turns each
 * non-hidden one into a MailboxItem row under LayoutTransform, and removes rows that have expired
 * or are flagged for removal. One live panel is kept in the static Instance, which OpenMailbox
 * creates or re-shows and OnDestroy clears. MailboxItem uses that Instance to fetch its icon
 * sprites. Refresh runs on Start and whenever the manager reports new mail, and it rebuilds the
 * whole list each time rather than patching it. Collect All first pings the server and, only when
 * the ping succeeds, collects and deletes every non-offline row before refreshing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Platform;
using Platform.Login;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Mailbox
/// </summary>
public class MailboxDisplay : MonoBehaviour
{
    /// <summary>
    /// Raised by Refresh for each row whose expiry has passed, just before that row is deleted.
    /// </summary>
    public delegate void OnMailExpiredHandler(MailboxItem a_expiredItem);
    public event OnMailExpiredHandler OnMailExpiredEvent;

    /// <summary>
    /// Asset id passed to AssetFactory when OpenMailbox has no live Instance to reuse.
    /// </summary>
    private const int MAIL_UI_TID = 920759800;
    public const string SUBSYSTEM = "MailboxDisplay";

    public Sprite m_defaultMailSprite;
    public Sprite m_multiGiftMailSprite;
    public MailboxItem m_mailboxItemPrefab;
    public Transform LayoutTransform;

    public LocalizedText m_mailboxEmpty;
    public LocalizationText m_failedToDownloadText;
    public LocalizationText m_failedToDownloadServerText;
    public LocalizationText m_tryingToSendMail;
    public LocalizationText m_noInternetConnection;
    public LocalizationText m_failedToSendMail;
    public LocalizationText m_errorText;
    public LocalizationText m_cantDeleteMailMessage;

    [SerializeField]
    private Button m_collectAllButton;

    /// <summary>
    /// Rows currently shown, in the manager's message order; the list is created in Start, so it is
    /// null until Start has run, and ProcessMessageQueue empties and refills it on every Refresh.
    /// </summary>
    private List<MailboxItem> m_Items;

    #region static/accessors

    /// <summary>
    /// Set by OpenMailbox on first creation and reset to null in OnDestroy, so a panel closed by
    /// destruction is recreated on the next open.
    /// </summary>
    public static MailboxDisplay Instance { get; private set; }

    /// <summary>
    /// True if there is any mail to be collected from the server
    /// </summary>
    public static bool HasLocalMail
    {
        get
        {
            // True when the open panel still shows rows or the manager holds any mail, so it can
            // be true with no panel open.
            return (Instance != null && Instance.m_Items.Count > 0) || EverMailboxManager.Instance.HasMail;
        }
    }

    /// <summary>
    /// True if there is any unread mail in the Mailbox
    /// </summary>
    public static bool HasUnreadMail
    {
        get
        {
            return EverMailboxManager.Instance.HasUnreadMail;
        }
    }

    /// <summary>
    /// True if there is any mail to be collected from the server
    /// </summary>
    public static bool HasCollectibleMessage
    {
        get
        {
            // Offline messages never count: the result is true only if a shown row or a manager
            // message is not an OfflineMessage. This value drives the Collect All button.
            return (Instance != null && 
                    Instance.m_Items.Find(m => !IsOfflineMessage(m.m_messageObject)) != null) || 
                        (EverMailboxManager.Instance.HasMail && 
                         EverMailboxManager.Instance.Mail.Find(m => !IsOfflineMessage(m)) != null);
        }
    }

    /// <summary>
    /// A plain type test, so subclasses of MailFactory.OfflineMessage also count as offline.
    /// </summary>
    public static bool IsOfflineMessage(MailFactory.MessageData a_message)
    {
        return a_message is MailFactory.OfflineMessage;
    }

    /// <summary>
    /// Opens the Mailbox
    /// </summary>
    /// <param name="a_parent"></param>
    public static void OpenMailbox(Transform a_parent)
    {
        if (Instance == null)
        {
            // With no live panel, a new one is instantiated from the asset id; its Start builds
            // the rows later.
            Instance = AssetFactory.Instance().InstantiateComponent<MailboxDisplay>(MAIL_UI_TID);
        }
        else
        {
            Instance.gameObject.SetActive(true);
        }

        // The modal-popup event is posted only outside the FEAST_HALL state; OnDestroy and Hide
        // use the same test before ModalPopupClosed, so opening and closing stay paired.
        if (Game.instance != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        }

        // Passing false keeps the panel's local position, rotation and scale, so it lays out
        // relative to the new parent instead of keeping its world placement.
        Instance.transform.SetParent(a_parent, false);
    }

    /// <summary>
    /// checks if mailbox is open or closed
    /// </summary>
    /// <returns></returns>
    public static bool IsOpen()
    {
        return Instance != null && Instance.gameObject.activeSelf;
    }

    /// <summary>
    /// Get the correct sprite for the given GiftType and item ID
    /// </summary>
    /// <param name="a_giftType">GifType of the mail</param>
    /// <param name="a_giftCount">Amount of gifts attached to the mail</param>
    /// <param name="a_id">ID of the gift attached to the mail, or an empty string if there are no Items attached</param>
    /// <returns></returns>
    public Sprite GetIconSprite(Gift a_giftType, int a_giftCount, string a_id = "")
    {
        //If we don't have a type assigned yet, set it to the default!
        if (a_giftType == Gift.NONE || a_giftCount == 0)
        {
            // No gift, or a gift count of zero, always yields the plain mail sprite whatever the
            // type; rows without gift data land here because AttachGift then builds gift data with
            // a count of 0.
            return m_defaultMailSprite;
        }
        else if (a_giftCount > 1)
        {
					// More than one attached gift shows the shared multi-gift sprite, so a count
					// of 2 never reaches the switch below.
					return m_multiGiftMailSprite;
        }

        Sprite sprite = null;
        EverCurrencyType currency;

        // With exactly one gift, the icon comes from that gift's display data: items by store
        // creator id, the four currency types by fixed currency keys. Any other type leaves the
        // sprite null.
        switch (a_giftType)
        {
            case Gift.ITEMS:
					EverStoreCreator storeCreator = EverStoreManager.GetCreator(a_id);
					if (storeCreator != null)
					{
						// Only the creator's first display entry is used for the icon.
						CommonDisplayData displayData = storeCreator.GetDisplayData()[0];
						if (displayData != null && displayData.IsIconValid())
						{
							sprite = displayData.GetIcon();
						}
					}
                break;
            case Gift.GOLD:
                currency = EverCurrencyManager.Instance().GetCurrency("KI-EVER-GOLD");
                if (currency != null)
                {
                    CommonDisplayData displayData = currency.m_displayData;
                    if (displayData != null && displayData.IsIconValid())
                    {
                        sprite = displayData.GetIcon();
                    }
                }
                break;
            case Gift.GEMS:
                currency = EverCurrencyManager.Instance().GetCurrency("KI-EVER-PREMIUM-1");
                if (currency != null)
                {
                    CommonDisplayData displayData = currency.m_displayData;
                    if (displayData != null && displayData.IsIconValid())
                    {
                        sprite = displayData.GetIcon();
                    }
                }
                break;
            case Gift.ESSENCES:
                currency = EverCurrencyManager.Instance().GetCurrency("KI-EVER-RESOURCE-1");
                if (currency != null)
                {
                    CommonDisplayData displayData = currency.m_displayData;
                    if (displayData != null && displayData.IsIconValid())
                    {
                        sprite = displayData.GetIcon();
                    }
                }
                break;
            case Gift.SKILLPOINTS:
                currency = EverCurrencyManager.Instance().GetCurrency("KI-EVER-RESOURCE-10");
                if (currency != null)
                {
                    CommonDisplayData displayData = currency.m_displayData;
                    if (displayData != null && displayData.IsIconValid())
                    {
                        sprite = displayData.GetIcon();
                    }
                }
                break;

        }

        // A null result is logged but still returned; MailboxItem.SetIcon substitutes the default
        // sprite in that case.
        if (sprite == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM,string.Format("GetIconSprite - Null sprite returned given GiftType[{0}] ID[{1}]", a_giftType, a_id));
        }
        return sprite;
    }

    /// <summary>
    /// Builds one row for a single non-hidden message, using the EverMailMessage, OnlineMessage and
    /// EverOfflineMailMessage branches that ProcessMessageQueue also uses.
    /// </summary>
    private void CreateMailboxEntry(MailFactory.MessageData data)
    {
        // double check that any data in the messagePump hasn't been hidden
        if (!data.IsHidden())
        {
            // Create a container for the mail
            ulong expirationTime = 0;
            string message = string.Empty;
            string category = string.Empty;
            int amount = 0;
            Gift type = Gift.NONE;
            MailboxGiftData gift = null;
            string id = string.Empty;

            // the online + everonline and the offline message cannot convert to each other
            if (data is EverMailFactory.EverMailMessage)
            {
                EverMailFactory.EverMailMessage ever = data as EverMailFactory.EverMailMessage;
                // Only EverMailMessage supplies the category, gift type, amount, gift data and id;
                // the other kinds leave these at their empty defaults.
                expirationTime = ever.ExpirationTimeULong;
                message = ever.Body;
                category = ever.Category;
                amount = ever.Amount;
                type = ever.Type;
                gift = ever.Gifts;
                id = ever.ID;
            }
            else if (data is MailFactory.OnlineMessage)
            {
                MailFactory.OnlineMessage server = data as MailFactory.OnlineMessage;
                // DateTime ticks are stored unchanged, unlike the customer-support branch in
                // ProcessMessageQueue, which converts them to milliseconds.
                expirationTime = (ulong)server.ExpirationTime.Ticks;
                message = server.Body;
            }
            else if (data is EverMailFactory.EverOfflineMailMessage)
            {
                EverMailFactory.EverOfflineMailMessage offline = data as EverMailFactory.EverOfflineMailMessage;
                message = offline.Body;
            }

            // create 
            CreateMailboxEntry(data.Key, data.Subject, expirationTime, message, category, data, amount, type, gift, id);
        }
    }

    /// <summary>
    /// Rebuilds all rows from scratch. Existing row objects are destroyed, the list is cleared, and
    /// one row is added for each non-hidden message in the manager's Mail list, in that list's
    /// order.
    /// </summary>
    private void ProcessMessageQueue()
    {
        foreach (MailboxItem item in m_Items)
        {
            // Unity removes the destroyed objects after the current frame's update, while the list
            // itself is emptied at once below.
            Destroy(item.gameObject);
        }

        m_Items.Clear();

        foreach (MailFactory.MessageData data in EverMailboxManager.Instance.Mail)
        {
            if (data.IsHidden())
            {
                continue;
            }

            ulong expirationTime = 0;
            string message = string.Empty;
            string category = string.Empty;
            int amount = 0;
            Gift type = Gift.NONE;
            MailboxGiftData gift = null;
            string id = string.Empty;

            if (data is EverMailFactory.EverMailMessage)
            {
                EverMailFactory.EverMailMessage ever = data as EverMailFactory.EverMailMessage;
                expirationTime = ever.ExpirationTimeULong;
                message = ever.Body;
                category = ever.Category;
                amount = ever.Amount;
                type = ever.Type;
                gift = ever.Gifts;
                id = ever.ID;
            }
            else if (data is MailFactory.CustomerSupportMessage)
            {
                // The type tests form an if/else chain, so only the first match applies; this
                // CustomerSupportMessage test comes before the OnlineMessage test.
                MailFactory.CustomerSupportMessage support = data as MailFactory.CustomerSupportMessage;
                // Expresses the expiry in milliseconds, ticks divided by 10,000, which is the unit
                // CalculateAndSetDaysLeft subtracts EpochMillis from; for example, 20,000,000
                // ticks become 2,000.
                expirationTime = (ulong)(support.ExpirationTime.Ticks / TimeSpan.TicksPerMillisecond);
                message = support.Body;
                // Customer-support gifts arrive as a SocialGift list and are packed into
                // MailboxGiftData here. Type, amount and id keep their defaults because AttachGift
                // ignores them whenever gift data is present.
                gift = CreateGiftDataFromGifts(support.Gifts);
            }
            else if (data is MailFactory.OnlineMessage)
            {
                MailFactory.OnlineMessage server = data as MailFactory.OnlineMessage;
                expirationTime = (ulong)server.ExpirationTime.Ticks;
                message = server.Body;
            }
            else if (data is EverMailFactory.EverOfflineMailMessage)
            {
                EverMailFactory.EverOfflineMailMessage offline = data as EverMailFactory.EverOfflineMailMessage;
                message = offline.Body;
            }

            // CreateMailboxEntry appends to m_Items, while this loop enumerates only the manager's
            // list.
            CreateMailboxEntry(data.Key, data.Subject, expirationTime, message, category, data, amount, type, gift, id);
        }
    }

    #endregion


    #region static/utility

    /// <summary>
    /// Packs a gift list into one MailboxGiftData. Every gift becomes a GiftData entry, while the
    /// summary fields come from the first gift only. Example: [item "A" x2, "KI-EVER-GOLD" x100]
    /// gives m_giftCount 2, m_amount 2, m_giftType ITEMS and m_id "A". A null or empty list returns
    /// null.
    /// </summary>
    private MailboxGiftData CreateGiftDataFromGifts(ReadOnlyCollection<SocialGift> a_giftList)
    {
        string firstGiftSKU = string.Empty;
        int firstGiftQuantity = 0;
        Gift firstGiftType = Gift.NONE;

        List<GiftData> giftDataList = new List<GiftData>();

        // Get First Item and Quantity
        if (a_giftList != null)
        {
            foreach (SocialGift gift in a_giftList)
            {
                // handle the currency sku case
                if ((gift.SKU == "KI-EVER-GOLD" || gift.SKU == "KI-EVER-RESOURCE-1" || gift.SKU == "KI-EVER-PREMIUM-1" || gift.SKU == "KI-EVER-RESOURCE-10"))
                {
                    // The four listed currency SKUs take their gift type from
                    // EverMailFactory.GetGiftTypeFromSKU; every other SKU is treated as an item.
                    string currencyGiftSku = gift.SKU;
                    int currencyGiftQuantity = gift.Quantity;

                    GiftData currencyGiftData = new GiftData();
                    currencyGiftData.sku = currencyGiftSku;
                    currencyGiftData.quantity = currencyGiftQuantity;
                    giftDataList.Add(currencyGiftData);

                    // This is an empty-string test, so if the first gift has an empty SKU, a later
                    // gift fills the summary fields instead.
                    if (string.IsNullOrEmpty(firstGiftSKU))
                    {
                        firstGiftSKU = currencyGiftSku;
                        firstGiftQuantity = currencyGiftQuantity;
                        firstGiftType = EverMailFactory.GetGiftTypeFromSKU(currencyGiftSku);
                    }
                }
                else // consider all other gifts are item type
                {
                    string itemSku = gift.SKU;
                    int itemQuantity = gift.Quantity;

                    GiftData itemData = new GiftData();
                    itemData.sku = itemSku;
                    itemData.quantity = itemQuantity;
                    giftDataList.Add(itemData);

                    if (string.IsNullOrEmpty(firstGiftSKU))
                    {
                        firstGiftSKU = itemSku;
                        firstGiftQuantity = itemQuantity;
                        firstGiftType = Gift.ITEMS;
                    }
                }

            }
        }

        if (giftDataList.Count == 0)
        {
            return null;
        }
        else
        {
            // m_id keeps the raw SKU; it does not pass through MailboxGiftData.SetID, so no prefix
            // is added.
            MailboxGiftData mailboxGiftData = new MailboxGiftData();
            mailboxGiftData.m_amount = firstGiftQuantity;
            mailboxGiftData.m_giftCount = giftDataList.Count;
            mailboxGiftData.m_gifts = giftDataList;
            mailboxGiftData.m_giftType = firstGiftType;
            mailboxGiftData.m_id = firstGiftSKU;
            return mailboxGiftData;
        }
    }

    /// <summary>
    /// Creates and configures one row and appends it to m_Items. The gift must be assigned before
    /// AttachGift, because AttachGift builds its own gift data only when none is set. SetCategory
    /// and SetMessage must run before Initialize, which parses the message when the category marks
    /// a promo code.
    /// </summary>
    private void CreateMailboxEntry(string a_key, string a_title, ulong a_expirationTime, string a_message, string a_category, MailFactory.MessageData a_msgObject, int a_amount = 0, Gift a_type = Gift.NONE, MailboxGiftData a_gift = null, string a_id = "")
    {
        MailboxItem item = Instantiate(m_mailboxItemPrefab);
        item.SetKey(a_key);
        // Update-request and premium-avatar messages take their titles from the client constants
        // rather than from the message subject.
        if (a_msgObject is EverMailFactory.EverUpdateRequestMessage)
        {
            item.SetTitle(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.UpdateReqestTitle.Text);
        }
        else if (a_msgObject is EverMailFactory.EverPremiumAvatarMessage)
        {
            item.SetTitle(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.PremiumAvatarRewardTitle.Text);
        }
        else
        {
            item.SetTitle(a_title);
        }
        item.SetTime(a_expirationTime);
        item.SetMessage(a_message);
        item.SetID(a_id);
        item.SetCategory(a_category);
        item.m_mailboxGift = a_gift;
        // The gift count comes from the gift data; with no gift data it is 0, so the row gets the
        // default sprite.
        item.AttachGift(a_type, (item.m_mailboxGift != null) ? item.m_mailboxGift.m_giftCount : 0, a_amount, a_id);

        item.m_messageObject = a_msgObject;

        // Re-evaluated for each new row; m_Items does not yet hold the row being added, but the
        // manager's Mail list is also checked.
        m_collectAllButton.interactable = HasCollectibleMessage;

        // False keeps the prefab's local layout under the layout container.
        item.transform.SetParent(LayoutTransform, false);
        item.Initialize();
        m_Items.Add(item);
    }

    #endregion


    #region functions

    void Start()
    {
        // The list exists from here on; Refresh and the static properties depend on it.
        m_Items = new List<MailboxItem>();

        m_collectAllButton.interactable = HasCollectibleMessage;

        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            // Registered only when the GameClient singleton exists; OnDestroy unregisters under
            // the same test.
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        // New mail triggers a full Refresh; OnDestroy removes the handler so a destroyed panel is
        // not called.
        EverMailboxManager.Instance.OnMailRetrieved += OnNewMail;

        Refresh();
    }

    void Update()
    {
    }

    void OnNewMail()
    {
        Refresh();
    }

    void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // The event data is marked Complete when present, and then the panel closes.
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }

        OnCloseButton();
    }

    /// <summary>
    /// Undoes Start's registrations, closes the modal state outside FEAST_HALL, and clears Instance
    /// so that OpenMailbox creates a fresh panel next time.
    /// </summary>
    void OnDestroy()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        EverMailboxManager.Instance.OnMailRetrieved -= OnNewMail;

        if (Game.instance != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
        {
            Game.instance.ModalPopupClosed(false);
        }

        Instance = null;
    }

    /// <summary>
    /// Goes through the Mailbox and adds all Mail to the display
    /// </summary>
    public void Refresh()
    {
        ProcessMessageQueue();

        // Walks backwards so that RemoveAt(i) only shifts entries already visited.
        for (int i = m_Items.Count - 1; i >= 0; --i)
        {
            // This call also updates the row's timer text; false means the expiry time has passed.
            bool hasNotExpired = m_Items[i].CalculateAndSetDaysLeft();

            if (hasNotExpired == false)
            {
                if (OnMailExpiredEvent != null)
                {
                    OnMailExpiredEvent(m_Items[i]);
                }
            }

            if (hasNotExpired == false || m_Items[i].RemoveItem)
            {
                // DeleteMessage acts only on rows still in m_Items, so it must run before
                // RemoveAt.
                DeleteMessage(m_Items[i]);
                m_Items.RemoveAt(i);
            }
        }

        // The empty-mailbox label shows only when no rows remain.
        m_mailboxEmpty.enabled = (m_Items.Count == 0);
    }

    public void OnCollectAllButton()
    {
        if (m_Items.Count > 0)
        {
            // Collection happens in the ping callback, not here, so nothing is collected without a
            // server response.
            Platform.Utility.MonoSingleton<LoginManager>.Instance.PingServer(CollectAllPingTest);
        }
    }

    /// <summary>
    /// Limited or missing connectivity shows the no-connection popup; any other status collects
    /// only when the ping itself succeeded.
    /// </summary>
    private void CollectAllPingTest(PingService a_ping, ReachabilityStatus a_status)
    {
        switch(a_status)
        {
            case ReachabilityStatus.No_Connection:
            case ReachabilityStatus.Mobile_Limited:
            case ReachabilityStatus.WiFi_Limited:
                GenericPopupControl.DisplayWindow(null, m_noInternetConnection.Text, GenericPopupControl.ButtonType.OK);
                Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Reachability status is " + a_status);
                break;
            default:
                if (a_ping.IsSuccessful)
                {
                    if (m_Items.Count > 0)
                    {
                        // Offline rows are skipped and left in place; every other row collects its
                        // message and is deleted. Rows stay in m_Items here, and the Refresh below
                        // rebuilds the list from the manager.
                        for (int i = m_Items.Count - 1; i >= 0; --i)
                        {
                            // skip "EverOfflineMailMessage" message
                            if (m_Items[i].m_messageObject is EverMailFactory.EverOfflineMailMessage)
                                continue;

                            m_Items[i].CollectItems();
                            DeleteMessage(m_Items[i]);
                        }

                        // Disabled right after collecting; each row that Refresh recreates
                        // re-evaluates it.
                        m_collectAllButton.interactable = false;
                    }
                    else
                    {
                        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "No messages to collect");
                    }

                    // Runs even when there was nothing to collect, so the list is rebuilt either
                    // way.
                    Refresh();
                }
                else
                {
                    // A failed ping on a reachable network shows the same popup.
                    GenericPopupControl.DisplayWindow(null, m_noInternetConnection.Text, GenericPopupControl.ButtonType.OK);
                    Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Reachability status is " + a_status);
                }

                break;
        }
    }

    /// <summary>
    /// Deletes a message from the server, and from the display
    /// </summary>
    /// <param name="a_msg"></param>
    public void DeleteMessage(MailboxItem a_msg)
    {
        // Rows not in the list are ignored, so a repeated call has no effect.
        if (!m_Items.Contains(a_msg))
        {
            return;
        }

        // Unparenting takes the row out of the layout at once, since Destroy only takes effect
        // after the current frame's update.
        a_msg.transform.SetParent(null);

        // A row without a key is removed from the display only, and the server delete is skipped.
        if (!string.IsNullOrEmpty(a_msg.m_key))
        {
            EverMailboxManager.Instance.DeleteMessage(a_msg.m_key, null);
        }

        Destroy(a_msg.gameObject);
    }

    /// <summary>
    /// Displays the Mailbox UI
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);

        // Uses the same FEAST_HALL test as OpenMailbox and Hide, so showing and hiding post and
        // close the modal state in pairs.
        if (Game.instance && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        }
    }

    /// <summary>
    /// Hides the Mailbox UI
    /// </summary>
    public void Hide()
    {
        // Hiding keeps the panel and its rows alive; IsOpen then returns false, but Instance stays
        // set.
        gameObject.SetActive(false);

        if (Game.instance && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
        {
            Game.instance.ModalPopupClosed(false);
        }
    }

    /// <summary>
    /// Handles the Close button press
    /// </summary>
    public void OnCloseButton()
    {
        // Destroying the panel runs OnDestroy, which unregisters the handlers, closes the modal
        // state and clears Instance.
        Destroy(gameObject);
		
    }

    #endregion
}
