/*
 * A popup that shows one mailbox message in detail. A caller passes the message to SetMessage and
 * then calls Initialize with the list item. Initialize destroys the window if the mailbox is
 * closed or either input is missing; otherwise it fills the title and body, the promo link, the
 * collect or delete label, and the gift icon. Accept plays a sound. For keyed messages it asks
 * EverMailboxManager to delete the message and blocks input until the callback arrives, which on
 * success collects the items and closes the window. Start and OnDestroy subscribe to and
 * unsubscribe from the back-button event and mail expiry, and both of those also close the window.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Platform.Mailbox;
using Platform.Login.AuthV1;

public class MailboxItemZoom : MonoBehaviour
{
    // UI Components
    public Button m_urlLinkButton = null;
    public Text m_urlLinkText = null;
    public Text m_messageTitle = null;
    public LocalizedHyperlinkText m_messageBody = null;
    public LocalizedText m_collectButtonText = null;
    public LocalizedText m_deleteButtonText = null;
    public Image m_icon = null;
    public Text m_iconText = null;
    /// <summary>
    /// SetWorkingIndicatorEnabled swaps these two: the collect button anchor hides while the
    /// working indicator shows.
    /// </summary>
    [SerializeField] private GameObject m_collectButtonAnchor = null;
    [SerializeField] private GameObject m_workingIndicatorAnchor = null;

    //Sounds
    public SpecificSoundGroup m_collectSound = null;
    public SpecificSoundGroup m_deleteSound = null;

    private MailFactory.MessageData m_message = null;
    private MailboxItem m_item = null;
    private bool m_deletingMessage = false; // indicates whether a mail deletion is in progress
    /// <summary>
    /// Set only after a delete succeeds; OnAcceptButton checks it.
    /// </summary>
    private bool m_collected = false;


    /// <summary>
    /// Must be called before Initialize, which destroys the window when no message is set.
    /// </summary>
    public void SetMessage(MailFactory.MessageData a_msg)
    {
        m_message = a_msg;
    }

    // this is how we initialize the zoom window
    public void Initialize(MailboxItem a_sender)
    {
        // Each early exit destroys the window, so a caller gets no window rather than a
        // half-filled one.
        if(!MailboxDisplay.IsOpen())
        {
            Destroy(gameObject);
            return;
        }

        if(m_message == null)
        {
            // no message object to load data from
            Destroy(gameObject);
            return;
        }

        if(a_sender == null)
        {
            // no mailbox item, can't grab the title or body message
            Destroy(gameObject);
            return;
        }

        // cache the MailboxItem
        m_item = a_sender;

        // parent the window to the display
        transform.SetParent(MailboxDisplay.Instance.transform, false);

        // The body receives its content as a "MESSAGE" madlib argument, not by direct text
        // assignment.
        L10N.MadlibBlock madLibArgs = new L10N.MadlibBlock();

        // The two special message types show text from the client constants and ignore the item's
        // own title and message.
        if(m_message is EverMailFactory.EverUpdateRequestMessage)
        {
            madLibArgs.AddArg<string>("MESSAGE", GameClient.Instance.ClientConstants.UpdateRequestMessage.Text);
            m_messageTitle.text = GameClient.Instance.ClientConstants.UpdateReqestTitle.Text;
        }
        else if(m_message is EverMailFactory.EverPremiumAvatarMessage)
        {
            madLibArgs.AddArg<string>("MESSAGE", GameClient.Instance.ClientConstants.PremiumAvatarRewardMessage.Text);
            m_messageTitle.text = GameClient.Instance.ClientConstants.PremiumAvatarRewardTitle.Text;
        }
        else
        {
            m_messageTitle.text = m_item.m_title;
            madLibArgs.AddArg<string>("MESSAGE", m_item.m_message);
        }
        m_messageBody.m_madLibs = madLibArgs;

        // Only promo-code items get an active link button and visible link text; other items get
        // an empty label.
        m_urlLinkButton.enabled = m_item.m_isPromoCode;
        m_urlLinkText.text = (m_item.m_isPromoCode) ? m_item.m_urlData.m_message : string.Empty;

        
        // only display one of the buttons
        m_collectButtonText.enabled = m_item.HasAttachment();
        // Exactly one label is enabled, depending on whether the item has an attachment, and the
        // delete case blanks the count text.
        m_deleteButtonText.enabled = !m_item.HasAttachment();

        // hide the attachment icon and text on the delete
        if( m_deleteButtonText.enabled )
            SetText(string.Empty);

        // May set the icon and its "x"-prefixed count after the blanking above.
        InitAttachments();
    }

    /// <summary>
    /// Both checks look only at the first attachment's Action, so a message without attachments is
    /// neither type.
    /// </summary>
    public static bool IsUpdateRequest(Message a_source)
    {
        if(a_source == null || a_source.Attachments == null)
            return false;

        if(a_source.Attachments.Count < 1 || a_source.Attachments[0].Action != "UpdateRequest")
            return false;

        return true;
    }

    public static bool IsPremiumAvatar(Message a_source)
    {
        if(a_source == null || a_source.Attachments == null)
            return false;

        if(a_source.Attachments.Count < 1 || a_source.Attachments[0].Action != "PremiumAvatar")
            return false;

        return true;
    }

    public void InitAttachments()
    {
        // With no gift, the icon and its text are left as they are.
        bool hasGift = (m_item.m_mailboxGift != null);
        if(hasGift)
        {
            SetIcon(m_item.m_mailboxGift.m_giftType, m_item.m_mailboxGift.m_giftCount, m_item.m_mailboxGift.m_id);
            SetText("x" + m_item.m_mailboxGift.m_amount.ToString());
        }
    }


    //have to worry about the close button and the use of the OK, since that will delete the mail message
    //the close button will just close the window
    public void OnAcceptButton()
    {
        // Presses are ignored while a delete request is in flight, so only one request is sent.
        if( m_deletingMessage )
            return;

        if( m_collected )
        {
            RemoveWindow();
        }

        // The delete sound plays for items without an attachment, and the collect sound for the
        // rest.
        SpecificSoundGroup sound = ( !m_item.HasAttachment() ) ? m_deleteSound : m_collectSound;
        if( sound != null )
            sound.Play( null );

        // Keyed messages close only from the delete callback; keyless items are flagged for
        // removal, and the list is refreshed at once.
        if(!string.IsNullOrEmpty(m_item.m_key))
        {
            m_deletingMessage = true;
            SetWorkingIndicatorEnabled(m_deletingMessage);
            EverMailboxManager.Instance.DeleteMessage(m_item.m_messageObject, OnDeletedMessage);
        }

        else
        {
            m_item.RemoveItem = true;
            RemoveWindow();
            if(MailboxDisplay.Instance != null)
                MailboxDisplay.Instance.Refresh();
        }


    }

    private void OnMailExpired(MailboxItem a_expiredItem)
    {
        // Closes only when the expired item's message key matches the one shown here.
        if(a_expiredItem.m_messageObject.Key.Equals(m_item.m_messageObject.Key))
        {
            RemoveWindow();
        }
    }

    private void OnDeletedMessage(bool a_success)
    {
        // The busy state clears on both outcomes, so a failed delete can be retried.
        m_deletingMessage = false;
        SetWorkingIndicatorEnabled(false);
        if(a_success)
        {
            m_collected = true;
            // Items are collected before the list item is flagged for removal and the display
            // refreshed.
            m_item.CollectItems();
            m_item.RemoveItem = true;
            RemoveWindow();
            if(MailboxDisplay.Instance != null)
                MailboxDisplay.Instance.Refresh();
        }
        else if(MailboxDisplay.Instance != null)
        {
            // On failure the window stays open with the mailbox's can't-delete popup; with no
            // MailboxDisplay, nothing is shown.
            GenericPopupControl.DisplayWindow(null, MailboxDisplay.Instance.m_cantDeleteMailMessage.Text, 
                                                GenericPopupControl.ButtonType.OK);
        }
        
    }

    private void SetWorkingIndicatorEnabled(bool a_val)
    {
        UIUtils.SetActive(m_collectButtonAnchor, !a_val);
        UIUtils.SetActive(m_workingIndicatorAnchor, a_val);
    }

    
    public void OnCloseButton()
    {
        // Like accept, closing is blocked while a delete is in flight.
        if( m_deletingMessage )
            return;

        RemoveWindow();
    }

    public void RemoveWindow()
    {
        Destroy(gameObject);
    }

    public void OnLinkClick()
    {
        if(m_item.m_isPromoCode)
        {
            Application.OpenURL(m_item.m_urlData.m_link);
        }
    }

    public void SetIcon(Gift a_giftType, int a_giftCount, string a_id = "")
    {
        if(m_icon && m_iconText)
        {
            // The sprite is looked up first. A GIFT_TYPE_NONE type or a missing sprite hides both
            // the icon and its count text.
            Sprite giftSprite = MailboxDisplay.Instance.GetIconSprite(a_giftType, a_giftCount, a_id);

            if(a_giftType == Gift.GIFT_TYPE_NONE || giftSprite == null)
            {
                m_icon.gameObject.SetActive(false);
                m_iconText.gameObject.SetActive(false);
            }
            else
            {
                // Objects are only activated when they are inactive; the sprite is then assigned
                // in either case.
                if(!m_icon.gameObject.activeSelf)
                    m_icon.gameObject.SetActive(true);
                if(!m_iconText.gameObject.activeSelf)
                    m_iconText.gameObject.SetActive(true);

                m_icon.sprite = giftSprite;
            }
        }

    }

    public void SetText(string a_text)
    {
        // Falls back to the first Text component in the children when the field isn't assigned.
        if(m_iconText == null)
            m_iconText = gameObject.GetComponentInChildren<Text>();

        m_iconText.text = a_text;
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Marks the back-button event as handled before closing.
        BackButtonEventData data = a_participant.GetDataByType<BackButtonEventData>();
        if(data != null)
        {
            data.Complete = true;
        }

        RemoveWindow();
    }

    void Start()
    {
        if(GameClient.HasInstance)
        {
            // OnDestroy unregisters using a new delegate for the same method and instance; C#
            // delegates compare equal by target and method.
            GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP,
                new EventManager.EventHandler(OnBackButton));
        }

        // Uses MailboxDisplay.Instance without a null check, unlike the GameClient registration
        // above.
        MailboxDisplay.Instance.OnMailExpiredEvent += OnMailExpired;
    }

    void OnDestroy()
    {
        if(GameClient.HasInstance)
        {
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, 
                                            new EventManager.EventHandler(OnBackButton));
        }

        MailboxDisplay.Instance.OnMailExpiredEvent -= OnMailExpired;
    }
}
