/*
 * Represents one mailbox row. MailboxDisplay fills it through the setters, assigns the gift data
 * and message object, and then calls Initialize. The row keeps its own key, title, expiry and
 * text, computes the remaining time on request, and picks its icon through
 * MailboxDisplay.Instance. On click it marks the message read and opens a zoom view from a prefab.
 * Promo-code rows also parse a [url=...] tag out of the message.
 */
using System;
using Platform;
using Platform.Login;
using UnityEngine;
using UnityEngine.UI;
using Platform.TimeUtility;
using Platform.Logging;

public class MailboxItem : MonoBehaviour
{
    public MailboxItemZoom m_mailboxItemZoomPrefab;
    public Text m_messageTitle;
    public LocalizedText m_timeRemaining;
    public Text m_remaining;      //Text could change if we need seperation of word and number
    
    [HideInInspector]
    public bool m_unread;

    public const string PROMO_CODE = "promoCode";

    public MailboxGiftData m_mailboxGift;

    #region Mail
    public Image m_iconImage;
    public MailFactory.MessageData m_messageObject;

    /// <summary>
    /// Filled only by ParseURL for promo-code rows; otherwise both fields stay null.
    /// </summary>
    public URLData m_urlData = new URLData();

    public struct URLData
    {
        public string m_link;
        public string m_message;
    }
    #endregion

    public string m_key { get; private set; }

    public string m_title { get; private set; }

    public ulong m_expirationTime { get; private set; }

    public string m_message { get; private set; }

    public string m_icon { get; private set; }

    public string m_category { get; private set; }

    public string m_id { get; private set; }

    /// <summary>
    /// Set by SetCategory, so SetCategory must run before Initialize.
    /// </summary>
    public bool m_isPromoCode { get; private set; }

    /// <summary>
    /// MailboxDisplay.Refresh deletes a row whose flag is set.
    /// </summary>
    public bool RemoveItem { get; set; }

    #region Message Wrapper

    /// <summary>
    /// Stores the message object; the string overload further down stores the display text instead.
    /// </summary>
    public void SetMessage(MailFactory.MessageData a_message)
    {
        m_messageObject = a_message;
    }

    public void Initialize()
    {
        // process mail category as URL data
        if (m_isPromoCode)
        {
            ParseURL(m_message);
        }
    }

    public void OnClick()
    {
        // A row with no message object or an empty key only logs and opens nothing.
        if(m_messageObject == null || string.IsNullOrEmpty(m_messageObject.Key))
        {
            Platform.Logging.Logger.LogError( "Mailbox", "OnClick - Cannot GetMessage() with Invalid Key - " + m_messageObject );
            return;
        }

        // Offline messages are marked read and saved locally; Ever mail is marked read in memory
        // only.
        if(m_messageObject is EverMailFactory.EverOfflineMailMessage)
        {
            (m_messageObject as EverMailFactory.EverOfflineMailMessage).Unread = false;
            EverMailboxManager.Instance.SaveOfflineMessages();
        }
        else if(m_messageObject is EverMailFactory.EverMailMessage)
        {
            (m_messageObject as EverMailFactory.EverMailMessage).Unread = false;
        }

        // Nothing is fetched: the callback is called directly with the message already held.
        GetMessageCallback(true, m_messageObject);
    }

    public void GetMessageCallback(bool a_success, MailFactory.MessageData a_msg)
    {
        if ( !a_success )
        {
            return;
        }

        m_messageObject = a_msg;

        // Each click creates a new zoom view.
        MailboxItemZoom zoomMailDisplay = Instantiate( m_mailboxItemZoomPrefab );
        zoomMailDisplay.SetMessage( m_messageObject );
        zoomMailDisplay.Initialize( this );
    }

    public void CollectItems()
    {
        m_messageObject.Collect();
    }

    #endregion

    #region Get/Set
    
    public void SetKey(string a_key)
    {
        if (a_key == null)
        {
            // A null key is logged but still stored; DeleteMessage then skips the server delete
            // for it.
            Platform.Logging.Logger.LogError(typeof(MailboxItem).Name, "Trying to set key to null!");
        }
        m_key = a_key;
    }

    public void SetTitle(string a_title)
    {
        if (a_title == null)
        {
            a_title = string.Empty;
        }
        m_title = a_title;
        m_messageTitle.text = a_title;
    }

    public void SetTime(ulong a_time)
    {
        m_expirationTime = a_time;
    }
    /// <summary>
    /// Calculates the time left before the message expires, and displays it
    /// </summary>
    /// <returns>True if the time is valid</returns>
    public bool CalculateAndSetDaysLeft()
    {
        // An expiry of 0 means no expiry: the timer text is cleared, the label is hidden, and the
        // row never counts as expired.
        if (m_expirationTime == 0)
        {
            m_timeRemaining.m_madLibs.AddArg("Timer", string.Empty);
            m_timeRemaining.RefreshText();
            m_remaining.enabled = false;
            return true;
        }

        // Both values are in milliseconds. For example, an expiry of 1,000,000 with the current
        // time at 940,000 gives 60,000 ms, or 60 seconds, so the method returns true. Once the
        // current time passes the expiry, the difference is negative and the method returns false
        // after still showing the text.
        long duration = (long)m_expirationTime - (long)TimeUtils.EpochMillis();  // client local expiration time - epoch millis
        
        float seconds = duration / 1000f;

        string timeString = EverUIUtils.FormatTime(seconds);

        m_timeRemaining.m_madLibs.AddArg("Timer", timeString);
        
        m_timeRemaining.RefreshText();

        m_remaining.enabled = true;

        if(seconds <= 0f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets the message to display
    /// </summary>
    /// <param name="a_msg">Message to display</param>
    public void SetMessage(string a_msg)
    {
        m_message = a_msg;
    }

    public void SetID(string a_id)
    {
        if(string.IsNullOrEmpty(a_id))
        {
            a_id = string.Empty;
        }
        m_id = a_id;
    }

    private void SetIcon(Gift a_giftType, int a_giftCount, string a_id = "")
    {
        Sprite iconSprite = MailboxDisplay.Instance.GetIconSprite(a_giftType, a_giftCount, a_id);
        if(iconSprite == null)
        {
            // A null sprite falls back to the default mail sprite.
            m_iconImage.sprite = MailboxDisplay.Instance.m_defaultMailSprite;
        }
        else
        {
            m_iconImage.sprite = iconSprite;
        }
    }

    /// <summary>
    /// Null becomes empty, which never matches the promo-code category.
    /// </summary>
    public void SetCategory(string a_category)
    {
        if (a_category == null)
        {
            a_category = string.Empty;
        }
        m_category = a_category;

        //This is the start of a pattern of processing gift data from a string 
        m_isPromoCode = IsPromoCodeTest(m_category);
    }

    /// <summary>
    /// Attach a gift to this message
    /// </summary>
    /// <param name="a_giftType">type of gift being attached</param>
    /// <param name="a_id">if giftType is Item Type, then a_id must be an item bundle ID</param>
    public void AttachGift(Gift a_giftType, int a_giftCount, int a_amount, string a_id = "")
    {
        // Existing gift data wins and the arguments are ignored. Only when none is set is new data
        // built from them, with SetID adding the "TID:" prefix if it is missing.
        if (m_mailboxGift == null)
        {
            m_mailboxGift = new MailboxGiftData();
            m_mailboxGift.m_giftType = a_giftType;
            m_mailboxGift.m_giftCount = a_giftCount;
            m_mailboxGift.m_amount = a_amount;
            m_mailboxGift.SetID(a_id);          // just a simply check and add "TID:" prefix
        }

        SetIcon(m_mailboxGift.m_giftType, m_mailboxGift.m_giftCount, m_mailboxGift.m_id);
    }

    /// <summary>
    /// Case-insensitive comparison under the current culture; a null category gives false.
    /// </summary>
    public static bool IsPromoCodeTest(string a_category)
    {
        return PROMO_CODE.Equals(a_category, StringComparison.CurrentCultureIgnoreCase);
    }
    #endregion

    public bool HasAttachment()
    {
        if (m_mailboxGift == null)
        {
            return false;
        }

        // Counts as an attachment only when the amount is above zero, not merely when gift data
        // exists.
        return m_mailboxGift.m_amount > 0;
    }

    /// <summary>
    /// Parses the URL out of the message and sets it up in a URLData structure
    /// </summary>
    /// <param name="a_url">URL to be parsed</param>
    public void ParseURL(string a_url)
    {
        // Example "[url=abc]Hello[/url]": dropping the five-character opening leaves
        // "abc]Hello[/url]", the link is "abc" up to the ']', and the message is "Hello" up to
        // "[/url]". If the ']' or the "[/url]" is missing, IndexOf returns -1 and Substring
        // throws.
        if (a_url.StartsWith("[url="))
        {
            a_url = a_url.Substring(5, a_url.Length - 5);

            int findChar = a_url.IndexOf(']', 0);
            m_urlData.m_link = a_url.Substring(0, findChar);

            a_url = a_url.Substring(findChar + 1, a_url.Length - (findChar + 1));
            findChar = a_url.IndexOf("[/url]");

            m_urlData.m_message = a_url.Substring(0, findChar);
        }
        else
        {
            Platform.Logging.Logger.LogError("MailboxItem", "URL does not start with [url=");
        }
    }
}
