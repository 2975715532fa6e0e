/*
 * Turns server mailbox messages into typed message objects and builds outgoing messages.
 * CreateCustomerSupportNotice and the CreateMessage overloads produce a Message whose single
 * attachment holds one JSON object. ExtractMessageData reads an incoming Message and wraps it in a
 * CustomerSupportMessage, which turns the attachment JSON into SocialGift entries. The nested
 * MessageData hierarchy carries key, sender and subject, with online variants adding an expiry and
 * a body. Each concrete type defines Collect, and some define OnDelete, to act on the message
 * through the local player's handle and the manager singletons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Platform.Login;
using Platform.Logging;
using Platform.Mailbox;
using Platform.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MailFactory
{
    /*******************************************************************
    * Members - Protected
    *******************************************************************/
    protected const string      ACTION_GIFT             = "Gift";
    protected const string      ACTION_GIFT_CURRENCY    = "currency";
    protected const string      ACTION_GIFT_ITEMS       = "items";

    private const string        FIELD_GIFT_ITEMS_TEMPLATEID = "templateId";
    private const string        FIELD_GIFT_ITEMS_QUANTITY   = "quantity";

    private const string        LOG_CHANNEL             = "MAILBOX";
    ///**********************************

    public void CollectAutomaticMessages()
    {
        // Stays null until the first automatic message is found, so the list is only allocated
        // when there is something to collect.
        List<string> keys = null;
        MailboxManager mailbox = MonoSingleton<MailboxManager>.Instance;
        // Keys are gathered in this loop and collected in a second one, so no CollectMessage call
        // runs while mailbox.Mail is still being enumerated.
        foreach (MessageData msg in mailbox.Mail)
        {
            // Only AutomaticMessage instances and their subclasses are collected. These are the
            // messages whose IsHidden returns true.
            if (msg is AutomaticMessage)
            {
                if (keys == null)
                    keys = new List<string>();

                keys.Add(msg.Key);
            }
        }

        if (!keys.IsNullOrEmpty())
        {
            foreach (string key in keys)
            {
                mailbox.CollectMessage(key, true);
            }
        }
    }
    ///**********************************

    public Message CreateCustomerSupportNotice(string a_subject, string a_body, SocialGift[] a_gifts)
    {
        // Each gift becomes one JSON property named by its SKU, with the quantity as its value.
        // For example, gifts ("coins", 100) and ("gems", 5) become {"coins":100,"gems":5}. SKUs
        // must be distinct, because JObject.Add throws when a second property has the same name.
        JProperty[] fields = null;
        if (a_gifts != null)
            fields = Array.ConvertAll(a_gifts, a_gift => new JProperty(a_gift.SKU, a_gift.Quantity));

        // An empty subject is replaced by the gift text's section key only when there is at least
        // one gift. With a_gifts null, fields stays null and the empty subject is passed through
        // unchanged.
        string subject = (String.IsNullOrEmpty(a_subject) && !fields.IsNullOrEmpty())
            ? MonoSingleton<MailboxManager>.Instance.MsgTextGift.SectionKey
            : a_subject;

        // The attachment uses the "Gift" action. CustomerSupportMessage's Message constructor
        // parses that action back into one SocialGift per property name and integer value.
        return this.CreateMessage(subject, a_body, ACTION_GIFT, fields);
    }
    ///**********************************

    protected Message CreateMessage(string a_subject, string a_action, params JProperty[] a_fields)
    {
        // Convenience overload that sends no body. A null body leaves Message.Body unassigned in
        // the main overload.
        return this.CreateMessage(a_subject, null, a_action, a_fields);
    }
    ///**********************************

    protected Message CreateMessage(string a_subject, string a_body, string a_action, params JProperty[] a_fields)
    {
        IAuthUser user = UnityEngine.Social.localUser as IAuthUser;
        // A message cannot be built without a sender id. Callers must handle the null return.
        if (user.playerHandle == null)
        {
            Platform.Logging.Logger.LogError(LOG_CHANNEL, "Attempt to CreateMessage without a player handle");
            return null;
        }

        Message message = new Message();
        message.Sender = user.playerHandle.id;

        // Subject and Body are assigned only when non-empty, so empty or null arguments leave the
        // Message's own defaults in place.
        if (!String.IsNullOrEmpty(a_subject))
            message.Subject = a_subject;

        if (!String.IsNullOrEmpty(a_body))
            message.Body = a_body;

        // With no action, the message carries no attachment and a_fields is ignored.
        if (!String.IsNullOrEmpty(a_action))
        {
            Attachment attachment = new Attachment();
            attachment.Action = a_action;

            JObject fields = new JObject();
            // All fields are merged into one JObject. With no fields, the attachment still carries
            // an empty object.
            if (!a_fields.IsNullOrEmpty())
            {
                foreach(JProperty field in a_fields)
                {
                    fields.Add(field);
                }
            }

            // The message always ends up with exactly one attachment holding exactly one JSON
            // object. That object is the shape the Gift and currency cases in
            // CustomerSupportMessage iterate over.
            attachment.JSON = new List<JObject>(1) { fields };
            message.Attachments = new List<Attachment>(1) { attachment };
        }

        return message;
    }
    /*******************************************************************
    * Members - Registration/Configuration
    *******************************************************************/
    public virtual MessageData ExtractMessageData(Message a_msg)
    {
        // A null message, or one without attachments, falls to the else branch and becomes a
        // CustomerSupportMessage. For a null message, that object has no key and no gifts.
        if ((a_msg != null) && (!a_msg.Attachments.IsNullOrEmpty()))
        {
            // Only the first attachment's action picks the type. Later attachments are still
            // parsed by the CustomerSupportMessage constructor, each under its own action.
            Attachment at = a_msg.Attachments[0];
            switch (at.Action)
            {
                // All three known actions currently produce the same CustomerSupportMessage type.
                case ACTION_GIFT:               { return new CustomerSupportMessage(a_msg); }
                case ACTION_GIFT_CURRENCY:      { return new CustomerSupportMessage(a_msg); }
                case ACTION_GIFT_ITEMS:         { return new CustomerSupportMessage(a_msg); }

                default:
                {
                    // An unknown action is logged and falls through to return null. Callers must
                    // expect null for such messages.
                    Platform.Logging.Logger.LogError(LOG_CHANNEL, "Unknown Message Action '" + at.Action + "'");
                    break;
                }
            }
        }
        else
        {
            return new CustomerSupportMessage(a_msg);
        }

        return null;
    }
    /*******************************************************************
    * Classes (Nested)
    *******************************************************************/
    public abstract class MessageData
    {
        /// <summary>
        /// Base for every mailbox entry. Key, sender and subject are set only by constructors and
        /// are read-only afterwards.
        /// </summary>
        public MessageData() { }

        public MessageData(MessageData a_msg)
        {
            // A null source leaves all three fields null instead of throwing.
            if (a_msg != null)
            {
                m_key = a_msg.Key;
                m_sender = a_msg.Sender;
                m_subject = a_msg.Subject;
            }
        }

        public MessageData(Message a_msg)
        {
            // Copies only key, sender and subject from the server message. Online subclasses read
            // expiry and body from it themselves.
            if (a_msg != null)
            {
                m_key = a_msg.Key;
                m_sender = a_msg.Sender;
                m_subject = a_msg.Subject;
            }
        }

        public MessageData(string a_key, string a_sender, string a_subject)
        {
            m_key = a_key;
            m_sender = a_sender;
            m_subject = a_subject;
        }

        public string Key
        {
            get { return m_key; }
        }

        public string Sender
        {
            get { return m_sender; }
        }

        public string Subject
        {
            get { return m_subject; }
        }

        /// <summary>
        /// Visible by default. AutomaticMessage and CustomerSupportMessage override this.
        /// </summary>
        public virtual bool IsHidden() { return false; }

        public abstract void Collect();

        /// <summary>
        /// Deleting does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void OnDelete() { }


        private string  m_key;
        private string  m_sender;
        private string  m_subject;
    }
    /*******************************************************************
    * Classes (Nested)
    *******************************************************************/
    public abstract class OfflineMessage : MessageData
    {
        /// <summary>
        /// Adds no data or behaviour. It only forwards constructor arguments to MessageData.
        /// </summary>
        public OfflineMessage() { }
        public OfflineMessage(OfflineMessage a_msg) : base(a_msg) { }
        public OfflineMessage(string a_key, string a_sender, string a_subject) : base(a_key, a_sender, a_subject) { }
    }
    /*******************************************************************
    * Classes (Nested)
    *******************************************************************/
    public abstract class FriendMessage : OfflineMessage
    {
        /// <summary>
        /// Adds no data or behaviour. It only forwards constructor arguments to OfflineMessage.
        /// </summary>
        public FriendMessage() { }
        public FriendMessage(FriendMessage a_msg) : base(a_msg) { }
        public FriendMessage(string a_key, string a_sender, string a_subject) : base(a_key, a_sender, a_subject) { }
    }
    /*******************************************************************
    * Classes (Nested)
    *******************************************************************/
    public class FriendRequest : FriendMessage
    {
        /// <summary>
        /// Keys are this prefix followed by the sender's id. A user with id "42" gives
        /// "FriendRequest_42", so at most one request key exists per sender.
        /// </summary>
        public const string KEY_PREFIX = "FriendRequest_";

        public FriendRequest() { }
        public FriendRequest(FriendRequest a_msg) : base(a_msg) { }
        public FriendRequest(string a_key, string a_sender, string a_subject) : base(a_key, a_sender, a_subject) {}

        /// <summary>
        /// The sender is the requesting user's id, and the subject is the friend-request text's
        /// section key.
        /// </summary>
        public FriendRequest(IAuthUser a_from)
            : base(CreateKey(a_from), a_from.id, MonoSingleton<MailboxManager>.Instance.MsgTextFriendRequest.SectionKey) { }

        public static string CreateKey(IAuthUser a_user) { return String.Format("{0}{1}", KEY_PREFIX, a_user.id); }

        public override void Collect()
        {
            IAuthLocalUser user = UnityEngine.Social.localUser as IAuthLocalUser;
            // Without a player handle, Collect does nothing and no notification is sent.
            if (user.playerHandle != null)
            {
                // The stored sender id is resolved to a user object through the mailbox before it
                // is passed to the handle.
                IAuthUser sender = MonoSingleton<MailboxManager>.Instance.GetSender(Sender);
                user.playerHandle.AcceptFriendRequest(sender, delegate(PlayerHandle.PlayerHandleResult a_status)
                {
                    IUserManager userManager = CoreManagers.UserManager;
                    if (userManager != null)
                    {
                        // MaxFriendSlotsReached and SenderNonExistent both produce the
                        // too-many-friends notice. Success produces the accepted notice. Any other
                        // result, or a missing user manager, produces no notice.
                        switch (a_status)
                        {
                            case PlayerHandle.PlayerHandleResult.MaxFriendSlotsReached:
                            case PlayerHandle.PlayerHandleResult.SenderNonExistent:
                                    { userManager.NotifyTooManyFriends(); break; }

                            case PlayerHandle.PlayerHandleResult.Success:
                                    { userManager.NotifyFriendRequestAccepted(); break; }
                        }
                    }
                });
            }
        }

        public override void OnDelete()
        {
            IAuthLocalUser user = UnityEngine.Social.localUser as IAuthLocalUser;
            if (user.playerHandle != null)
            {
                IAuthUser sender = MonoSingleton<MailboxManager>.Instance.GetSender(Sender);
                // Deleting a friend request declines it, with no callback, so the outcome is not
                // reported.
                user.playerHandle.DeclineFriendRequest(sender, null);
            }
        }
    }
    /*******************************************************************
    * Classes (Nested)
    *******************************************************************/
    public class SocialGiftReceipt : FriendMessage
    {
        /// <summary>
        /// Keys are this prefix plus the sender's id. A user with id "42" gives "SocialGift_42".
        /// </summary>
        public const string         KEY_PREFIX = "SocialGift_";

        /// <summary>
        /// Optional listener invoked after the handle reports the collection result. It receives
        /// true only for Success.
        /// </summary>
        public Action<bool>         OnGiftCollected = null;


        public SocialGiftReceipt() { }
        public SocialGiftReceipt(SocialGiftReceipt a_msg) : base(a_msg) { }
        public SocialGiftReceipt(string a_key, string a_sender, string a_subject) : base(a_key, a_sender, a_subject) { }

        public SocialGiftReceipt(IAuthUser a_from)
            : base(CreateKey(a_from), a_from.id, MonoSingleton<MailboxManager>.Instance.MsgTextSocialGift.SectionKey) { }

        public static string CreateKey(IAuthUser a_user) { return String.Format("{0}{1}", KEY_PREFIX, a_user.id); }

        public override void Collect()
        {
            IAuthLocalUser user = UnityEngine.Social.localUser as IAuthLocalUser;
            if (user.playerHandle != null)
            {
                IAuthUser sender = MonoSingleton<MailboxManager>.Instance.GetSender(Sender);
                // The gifts are collected from the resolved sender. Nothing happens when the local
                // user has no player handle.
                user.playerHandle.CollectGifts(sender, delegate(PlayerHandle.PlayerHandleResult a_status)
                {
                    if (this.OnGiftCollected != null)
                        this.OnGiftCollected(a_status == PlayerHandle.PlayerHandleResult.Success);
                });
            }
        }

        /// <summary>
        /// Deleting a gift receipt is rejected with an exception, so callers must not route these
        /// messages through OnDelete.
        /// </summary>
        public override void OnDelete() { throw new InvalidOperationException("Cannot delete SocialGifts"); }
    }
    /*******************************************************************
    * Classes (Nested)
    *******************************************************************/
    public abstract class OnlineMessage : MessageData
    {
        public OnlineMessage() { }
        /// <summary>
        /// Adds an expiry time and a body to the base data. Both stay at their defaults when the
        /// source is null.
        /// </summary>
        public OnlineMessage(OnlineMessage a_msg) : base(a_msg)
        {
            if (a_msg != null)
            {
                // The expiration is copied from the source's value; the Message constructor
                // below parses it instead.
                m_expirationTime = a_msg.ExpirationTime;
                m_body = a_msg.Body;
            }
        }

        public OnlineMessage(Message a_msg) : base(a_msg)
        {
            if (a_msg != null)
            {
                // The server message carries the expiry as text, which TryParseUTC converts to a
                // DateTime here.
                m_expirationTime = a_msg.ExpirationTime.TryParseUTC();
                m_body = a_msg.Body;
            }
        }

        public OnlineMessage(string a_key, string a_sender, string a_subject, DateTime a_expirationTime, string a_body) : base(a_key, a_sender, a_subject)
        {
            m_expirationTime = a_expirationTime;
            m_body = a_body;
        }

        public DateTime ExpirationTime
        {
            get { return m_expirationTime; }
        }

        public string Body
        {
            get { return m_body; }
        }

        private DateTime    m_expirationTime;
        private string      m_body;
    }
    /*******************************************************************
    * Classes (Nested)
    *******************************************************************/
    public abstract class AutomaticMessage : OnlineMessage
    {
        public AutomaticMessage() { }
        public AutomaticMessage(AutomaticMessage a_msg) : base(a_msg) { }
        public AutomaticMessage(Message a_msg) : base(a_msg) { }
        public AutomaticMessage(string a_key, string a_sender, string a_subject, DateTime a_expirationTime, string a_body) 
            : base(a_key, a_sender, a_subject, a_expirationTime, a_body) { }

        /// <summary>
        /// Automatic messages are never shown. CollectAutomaticMessages collects them without user
        /// action.
        /// </summary>
        public override bool IsHidden() { return true; }
    }
    /*******************************************************************
    * Classes (Nested)
    *******************************************************************/
    public class CustomerSupportMessage : OnlineMessage
    {
        public CustomerSupportMessage() { }
        /// <summary>
        /// Builds a new list holding the same gift entries, so later changes to either message's
        /// list do not affect the other. With a null source, the field initializer's empty list
        /// remains.
        /// </summary>
        public CustomerSupportMessage(CustomerSupportMessage a_msg) : base(a_msg)
        {
            if (a_msg != null)
            {
                m_gifts = new List<SocialGift>(a_msg.Gifts.Count);
                foreach(SocialGift g in a_msg.Gifts)
                {
                    m_gifts.Add(g);
                }
            }
        }

        public CustomerSupportMessage(Message a_msg) : base(a_msg)
        {
            // Starts from an empty list, so Gifts works even when the message has no attachments
            // or no valid gifts.
            m_gifts = new List<SocialGift>();
            if ((a_msg != null) && (a_msg.Attachments != null))
            {
                foreach (Attachment at in a_msg.Attachments)
                {
                    if (at.JSON != null)
                    {
                        foreach (JObject j in at.JSON)
                        {
                            // The action is checked per attachment. An unknown action logs each of
                            // its JSON objects and adds nothing.
                            switch (at.Action)
                            {
                                case ACTION_GIFT:
                                {
                                    // Raw JSON - Just Throw it at them, no responsibility
                                    foreach (JProperty prop in j.Properties())
                                    {
                                        // Each property name becomes the gift id and each value is
                                        // converted to int. A property whose value fails to
                                        // convert is logged and skipped while the remaining
                                        // properties are still read.
                                        try { m_gifts.Add(new SocialGift(prop.Name, prop.Value.Convert<int>())); }
                                        catch (Exception)
                                        {
                                            if (prop == null)
                                                Platform.Logging.Logger.LogCritical(LOG_CHANNEL, "No Gift Attached to Message");
                                            else
                                                Platform.Logging.Logger.LogCritical(LOG_CHANNEL, "Invalid currency Format: [" + prop.ToString() + "]");
                                        }
                                    }

                                    break;
                                }

                                case ACTION_GIFT_CURRENCY:
                                {
                                    // Raw JSON - Just Throw it at them, no responsibility
                                    foreach (JProperty prop in j.Properties())
                                    {
                                        // Same rule as the Gift case: one gift per property, and
                                        // unconvertible values are logged and skipped.
                                        try { m_gifts.Add(new SocialGift(prop.Name, prop.Value.Convert<int>())); }
                                        catch (Exception)
                                        {
                                            if (prop == null)
                                                Platform.Logging.Logger.LogCritical(LOG_CHANNEL, "No Gift Attached to Message");
                                            else
                                                Platform.Logging.Logger.LogCritical(LOG_CHANNEL, "Invalid currency Format: [" + prop.ToString() + "]");
                                        }
                                    }

                                    break;
                                }

                                case ACTION_GIFT_ITEMS:
                                {
                                    try
                                    {
                                        // An items object yields exactly one gift from its
                                        // templateId and quantity fields. For example,
                                        // {"templateId":"sword","quantity":2} gives one gift of
                                        // quantity 2. A failure drops the whole object.
                                        m_gifts.Add(new SocialGift(
                                            j.Value<string>(FIELD_GIFT_ITEMS_TEMPLATEID),
                                            j.Value<int>(FIELD_GIFT_ITEMS_QUANTITY)
                                            ));
                                    }
                                    catch (Exception)
                                    {
                                        Platform.Logging.Logger.LogCritical(LOG_CHANNEL, "Invalid items Format: [" + j.ToString() + "]");
                                    }

                                    break;
                                }



                                default:
                                {
                                    Platform.Logging.Logger.LogCritical(LOG_CHANNEL, "Unknown Gift Format: [" + j.ToString() + "]");
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public CustomerSupportMessage(string a_key, string a_sender, string a_subject, DateTime a_expirationTime, string a_body, List<SocialGift> a_gifts)
            : base(a_key, a_sender, a_subject, a_expirationTime, a_body)
        {
            // Stores the given list itself without copying it. The list must not be null, because
            // Gifts calls AsReadOnly on it.
            m_gifts = a_gifts;
        }

        public ReadOnlyCollection<SocialGift> Gifts
        {
            // Returns a read-only view over the live list, so callers cannot add or remove gifts
            // through it.
            get { return m_gifts.AsReadOnly(); }
        }

        public override void Collect()
        {
            // Every gift is collected first, then the friend manager is told about the whole set
            // along with the message's subject and body.
            foreach (SocialGift g in Gifts)
            {
                g.Collect();
            }

            IFriendManager friendManager = CoreManagers.FriendManager;
            if (friendManager != null)
                friendManager.NotifyGiftsReceived(this.Subject, this.Body, this.Gifts);
        }

        public override bool IsHidden()
        {
            if (base.IsHidden())    return true;
            // A message without gifts is always shown.
            if (Gifts.Count == 0)   return false;

            // With a friend manager present, the message is hidden only when no gift is valid. For
            // example, if gift A is invalid and gift B is valid, the method returns false at B.
            // Without a manager the message stays visible.
            IFriendManager friendManager = CoreManagers.FriendManager;
            if (friendManager != null)
            {
                foreach (SocialGift g in Gifts)
                {
                    if (friendManager.IsGiftValid(g))
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Initialized here so that the parameterless constructor also has an empty list.
        /// </summary>
        private List<SocialGift> m_gifts = new List<SocialGift>();
    }
}
