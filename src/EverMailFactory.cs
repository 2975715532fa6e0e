/*
 * Turns mailbox server messages into typed message objects and applies their rewards.
 * ExtractMessageData picks a subclass from the first attachment's Action string. Without a match,
 * it falls back to a plain reward mail, or to an offline message for the "ec_offline" category.
 * Each subclass constructor parses attachment JSON, registers itself with EverMailboxManager
 * (invite and guild-reward dictionaries, offline list) and raises the static added events the
 * first time a key is seen. Later, Collect shows or hands off the reward and OnDelete applies the
 * Extra actions or unregisters the message, so construction must come before either call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accounting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Logging;
using Platform.Mailbox;
using Platform.Utility;
using UnityEngine;
using System.Collections;
using Logger = Platform.Logging.Logger;


/// <summary>
/// EverMailFactory handles the creation of different 
/// types of EverMail and assigning of them to the 
/// MailFactory.MessageData Dictionary
/// </summary>
public class EverMailFactory : MailFactory
{
    /// <summary>
    /// Log subsystem tag used by the subclass parsers below.
    /// </summary>
    private const string SUBSYSTEM = "EVERMAILBOX";
    /// <summary>
    /// Attachment Action values matched in ExtractMessageData, alongside the gift actions inherited
    /// from MailFactory.
    /// </summary>
    protected const string ACTION_TIMEGATE_INVITE = "TimeGateInvite";
    protected const string ACTION_TIMEGATE_REWARD = "TimeGateReward";
    protected const string ACTION_GUILD_REWARD = "GuildReward";
    protected const string ACTION_PREMIUM_AVATAR = "PremiumAvatar";
    protected const string ACTION_UPDATE_REQUEST = "UpdateRequest";
    
    /// <summary>
    /// Keys read from the message's Extra JSON by DoExtraFieldProcessing; each outer marker names
    /// an array or object and the inner marker names a field inside it.
    /// </summary>
    private const string CSR_GIVE_SPIRITS_MARKER = "spirit";
    private const string CSR_GIVE_SPIRITS_NAME_MARKER = "name";

    private const string CSR_ADD_ITEMS_MARKER = "item";
    private const string CSR_ADD_ITEMS_ID_MARKER = "id";
    private const string CSR_ADD_ITEMS_COUNT_MARKER = "count";

    private const string CSR_ADD_STARS_MARKER = "stars";
    private const string CSR_ADD_STARS_COUNT_MARKER = "addCount";

    private const string CSR_PREMIUM_AVATAR_MARKER = "avatars";
    private const string CSR_ADD_PREMIUM_AVATAR_MARKER = "addAvatars";

    /// <summary>
    /// Static, so one subscription hears every newly seen message from all instances; raised in the
    /// EverMailMessage constructor and therefore also for every subclass built on it.
    /// </summary>
    public static System.Action<MailFactory.MessageData> OnEverMailAdded;
    /// <summary>
    /// Raised only the first time an invite key is stored in TimeGateInviteMessages.
    /// </summary>
    public static System.Action<EverMailFactory.EverTimeGateInviteMessage> OnTimeGateInviteAdded;
    /// <summary>
    /// Raised with no argument the first time a guild reward key is stored in
    /// GuildEventRewardMessages.
    /// </summary>
    public static Action OnGuildEventRewardAdded;

    /// <summary>
    /// Chooses the message type from the first attachment only; later attachments never affect the
    /// choice. Messages with no attachments, or with an unknown action, reach the fallback below.
    /// </summary>
    public override MailFactory.MessageData ExtractMessageData(Platform.Mailbox.Message a_msg)
    {
        MailFactory.MessageData newMessageData = null;

        if (a_msg != null && !a_msg.Attachments.IsNullOrEmpty())
        {
            Platform.Mailbox.Attachment attachment = a_msg.Attachments[0];

            switch (attachment.Action)
            {
            case ACTION_GIFT:
            case ACTION_GIFT_CURRENCY:
            case ACTION_GIFT_ITEMS:
                newMessageData = new EverMailFactory.EverMailMessage(a_msg);
                break;
            case ACTION_TIMEGATE_INVITE:
                newMessageData = new EverMailFactory.EverTimeGateInviteMessage(a_msg);
                break;
            // Reward mail is built only if a TimeGateManager exists and accepts it; otherwise null
            // is returned at once, skipping the fallback, so no mail object is created.
            case ACTION_TIMEGATE_REWARD:
                if (MonoSingleton<TimeGateManager>.HasInstance && 
                    MonoSingleton<TimeGateManager>.Instance.TimeGateRewardMailReceived(a_msg))
                {
                    return new EverMailFactory.EverTimeGateRewardMessage(a_msg);
                }
                return null;
            case ACTION_GUILD_REWARD:
                newMessageData = new EverMailFactory.EverGuildEventRewardMessage(a_msg);
                break;
            case ACTION_PREMIUM_AVATAR:
                // The avatar unlock itself happens in the constructor; Collect is invoked right
                // away instead of waiting for the player.
                newMessageData = new EverMailFactory.EverPremiumAvatarMessage(a_msg);
                if (newMessageData != null) 
                {
                    newMessageData.Collect();
                }
                break;
            case ACTION_UPDATE_REQUEST:
                newMessageData = new EverMailFactory.EverUpdateRequestMessage(a_msg);
                break;
            default:
                Logger.LogError("MAILBOX", string.Format("Unknown Message Action '{0}'", attachment.Action));
                break;
            }
        }

        // Fallback: offline-category mail is also added to the manager's offline list; anything
        // else becomes a plain reward mail.
        if (newMessageData == null)
        {
            if (a_msg.Category == "ec_offline")
            {
                newMessageData = new EverOfflineMailMessage(a_msg);
                EverMailboxManager.Instance.AddOfflineMessage((EverOfflineMailMessage)newMessageData);
            }
            else
            {
                newMessageData = new EverMailFactory.EverMailMessage(a_msg);
            }
        }

        return newMessageData;
    }

    /// <summary>
    /// Maps the four currency SKUs to their gift types; any other non-empty SKU counts as items,
    /// and null or empty gives NONE. For example "KI-EVER-RESOURCE-10" gives SKILLPOINTS, while an
    /// unlisted SKU gives ITEMS.
    /// </summary>
    public static Gift GetGiftTypeFromSKU(string a_sku)
    {
        if (string.IsNullOrEmpty(a_sku))
        {
            return Gift.NONE;
        }

        switch (a_sku)
        {
            case "KI-EVER-GOLD":
                return Gift.GOLD;
            case "KI-EVER-RESOURCE-1":
                return Gift.ESSENCES;
            case "KI-EVER-PREMIUM-1":
                return Gift.GEMS;
            case "KI-EVER-RESOURCE-10":
                return Gift.SKILLPOINTS;
            default:
                return Gift.ITEMS;
        }
    }

    /// <summary>
    /// EverMailMessage represents any mail message that wishes
    /// to give a reward to the player.  These will have Gift 
    /// attachments and be "delivered" to different parts of
    /// the game depending on what is contained in the message
    /// and where the message is delivered.
    /// </summary>
    public class EverMailMessage : MailFactory.OnlineMessage
    {
        public string Category { get; set; }
        /// <summary>
        /// Amount and ID describe the first gift found across all attachments; Type is that gift's
        /// type.
        /// </summary>
        public int Amount { get; set; }
        public Gift Type { get; set; }
        public MailboxGiftData Gifts { get; set; }
        public string ID { get; set; }
        
        /// <summary>
        /// Raw expiration time copied from the server message.
        /// </summary>
        public ulong ExpirationTimeULong { get; set; }
        /// <summary>
        /// Read state lives in EverMailboxManager's viewed set, not in this object; setting false
        /// marks the message viewed, true marks it unviewed.
        /// </summary>
        public bool Unread
        {
            get
            {
                return !EverMailboxManager.Instance.IsViewed(this);
            }
            set
            {
                if (!value)
                {
                    EverMailboxManager.Instance.MarkAsViewed(this);
                }
                else
                {
                    EverMailboxManager.Instance.MarkAsUnViewed(this);
                }
            }
        }
        /// <summary>
        /// Optional JSON consumed by DoExtraFieldProcessing when the mail is deleted.
        /// </summary>
        public JObject Extra { get; set; }

        public delegate void MailDeletedDelegate(bool a_success, EverMailFactory.EverMailMessage a_messageData);
        /// <summary>
        /// Raised by OnMailDeleted with the success flag and this message.
        /// </summary>
        public event MailDeletedDelegate MailDeletedEvent;

       public EverMailMessage(Platform.Mailbox.Message a_msg) : base(a_msg)
       {
            // Looked up before this object is registered anywhere, so OnEverMailAdded below fires
            // only for keys the mailbox does not hold yet; re-parsing known mail stays silent.
            MailFactory.MessageData existingData = EverMailboxManager.Instance.Mail.Find(m => m.Key.Equals(a_msg.Key));

            string firstGiftId = string.Empty;
            int firstGiftAmount = 0;
            Gift giftType = Gift.NONE;
            List<GiftData> gifts = new List<GiftData>();

            if (a_msg.Attachments != null)
            {
                foreach (Attachment attachment in a_msg.Attachments)
                {
                    foreach (JObject jsonGift in attachment.JSON)
                    {
                        // Each gift object is classified by its first property's name. A currency
                        // SKU means every property is a SKU-to-amount pair. Anything else means
                        // the first value is the item SKU and the second property, by position,
                        // holds the quantity.
                        JProperty property = jsonGift.Properties().FirstOrDefault();

                        if (property == null)
                        {
                            continue;
                        }

                        if (property.Name == "KI-EVER-GOLD" ||
                            property.Name == "KI-EVER-RESOURCE-1" ||
                            property.Name == "KI-EVER-PREMIUM-1" ||
                            property.Name == "KI-EVER-RESOURCE-10")
                        {
                            foreach (JProperty currencyProp in jsonGift.Properties())
                            {
                                string id = currencyProp.Name;

                                int amount = 1;
                                // The amount arrives as a string. If it fails to parse, TryParse
                                // sets amount to 0, not 1. Example: {"KI-EVER-GOLD":"500"} yields
                                // sku KI-EVER-GOLD, quantity 500, type GOLD.
                                int.TryParse(currencyProp.Value.Convert<JToken, string>(), out amount);

                                GiftData gift = new GiftData() { sku = id, quantity = amount };
                                gifts.Add(gift);

                                // Only the first gift across all attachments fills the summary
                                // fields; later gifts just join the list.
                                if (string.IsNullOrEmpty(firstGiftId))
                                {
                                    firstGiftId = id;
                                    firstGiftAmount = amount;
                                    giftType = GetGiftTypeFromSKU(id);
                                }
                            }
                        }
                        else
                        {
                            // Example: an object whose first value is "X" and whose second value
                            // is 3 yields sku "X" with quantity 3; with a single property the
                            // quantity stays 1.
                            string id = property.Value.Convert<JToken, string>();

                            int amount = 1;

                            if (jsonGift.Properties().Count() > 1)
                            {
                                JProperty amountProp = jsonGift.Properties().ElementAt(1);
                                amount = amountProp.Value.Convert<JToken, int>();
                            } 

                            GiftData gift = new GiftData() { sku = id, quantity = amount };
                            gifts.Add(gift);

                            if (string.IsNullOrEmpty(firstGiftId))
                            {
                                firstGiftId = id;
                                firstGiftAmount = amount;
                                giftType = Gift.ITEMS;
                            }
                        }
                    }
                }
            }

            Category = a_msg.Category;
            ExpirationTimeULong = a_msg.ExpirationTime;
            Amount = firstGiftAmount;
            Type = giftType;
            // Gifts mirrors the summary fields plus the full list; CollectItems reads only its
            // type and list.
            Gifts = new MailboxGiftData();
            Gifts.m_amount = firstGiftAmount;
            Gifts.m_giftCount = gifts.Count;
            Gifts.m_gifts = gifts;
            Gifts.m_giftType = giftType;
            Gifts.m_id = firstGiftId;
            ID = firstGiftId;

            Extra = a_msg.Extra;

            // Raised last, so listeners see a fully populated message.
            if (existingData == null && OnEverMailAdded != null)
            {
                OnEverMailAdded(this);
            }
        }

        /// <summary>
        /// Applies the actions listed in Extra: summon spirits, add or remove items, add stars,
        /// unlock avatars. Each section is independent and skipped when its key is absent or empty.
        /// Called from OnDelete.
        /// </summary>
        protected void DoExtraFieldProcessing()
        {
            if (Extra == null)
            {
                return;
            }

            // Give Spirit
            JArray givenSpirits = Extra.Value<JArray>(CSR_GIVE_SPIRITS_MARKER);

            if (!givenSpirits.IsNullOrEmpty())
            {
                foreach (JToken spiritData in givenSpirits)
                {
                    string spiritName = spiritData.Value<string>(CSR_GIVE_SPIRITS_NAME_MARKER);

                    if (!string.IsNullOrEmpty(spiritName))
                    {
                        SpiritTemplateAsset givenSpirit = string.IsNullOrEmpty(spiritName) ? null : Game.instance.SpiritProgression.GetSpirit(spiritName);

                        // Unknown names and spirits already summoned are skipped, so processing
                        // the same Extra twice does not summon twice.
                        if (givenSpirit == null || Game.instance.SpiritProgression.SpiritInventory.IsSummoned(givenSpirit.UTID))
                        {
                            continue;
                        }

                        Game.instance.SpiritProgression.SummonSpirit(givenSpirit, true);
                    }
                }
            }

            // Add Item to inventory
            JArray addItemsRequest = Extra.Value<JArray>(CSR_ADD_ITEMS_MARKER);

            if (!addItemsRequest.IsNullOrEmpty())
            {
                foreach (JToken addItemData in addItemsRequest)
                {
                    int itemId = addItemData.Value<int>(CSR_ADD_ITEMS_ID_MARKER);

                    int itemCount = addItemData.Value<int>(CSR_ADD_ITEMS_COUNT_MARKER);

                    // Null ids and zero counts are ignored. A positive count adds items; a
                    // negative count removes its absolute value, so a count of -3 subtracts 3 of
                    // that item.
                    if (tid.IsNull(itemId) || itemCount == 0)
                    {
                        continue;
                    }
                    else if (itemCount > 0)
                    {
                        InventoryManager.AddItem(itemId, itemCount, true, new PurchaseInfo(Ledger.Reason.CSR), true);
                    }
                    else // negative values: id + (count < 0)
                    {
                        InventoryManager.SubtractItem(itemId, -1 * itemCount, true, new PurchaseInfo(Ledger.Reason.CSR));
                    }
                }

                // Inventory is persisted once after the whole batch, not per item.
                InventoryManager.WriteToPersistence();
            }

            // Add Stars
            JObject stars = Extra.Value<JObject>(CSR_ADD_STARS_MARKER);

            if (stars != null)
            {
                int starCount = stars.Value<int>(CSR_ADD_STARS_COUNT_MARKER);

                // Global stats are persisted right after the stars are added.
                CSRCommands.AddStarsToProgression(starCount);

                GlobalStats.Container.WriteToPersistence();
            }

            // Premium Avatar
            JObject premiumAvatars = Extra.Value<JObject>(CSR_PREMIUM_AVATAR_MARKER);

            if (premiumAvatars != null)
            {
                string premiumAvatarPaths = premiumAvatars.Value<string>(CSR_ADD_PREMIUM_AVATAR_MARKER);

                // The paths arrive as one comma-separated string; "a,b" unlocks "a" and then "b".
                string[] paths = premiumAvatarPaths.Split(',');

                foreach (string path in paths)
                {
                    MonoSingleton<PremiumAvatarManager>.Instance.UnlockPremiumAvatar(path);
                }
            }
        }

        /// <summary>
        /// Turns each gift into rewards through the store creator registered for its SKU, then
        /// shows them. Item packs and single items are gathered as item assets. Other creators
        /// contribute display data whose quantity is replaced with the gift quantity. Gifts with no
        /// creator, or whose creation has an unexpected type, are logged and skipped. Nothing
        /// happens when the gift type is NONE.
        /// </summary>
        public void CollectItems()
        {
            if (Gifts != null &&
                Gifts.m_giftType != Gift.NONE &&
                Gifts.m_gifts != null)
            {
                List<CommonDisplayData> displayData = new List<CommonDisplayData>();
                List<ItemAsset> itemAssets = new List<ItemAsset>();

                foreach (GiftData gift in Gifts.m_gifts)
                {
                    EverStoreCreator creator = EverStoreManager.GetCreator(gift.sku);

                    if (creator != null)
                    {
                        // Creation runs before the creator type is checked, so every matched
                        // creator creates its reward even when the result is later rejected.
                        object returnCreation = creator.Create(new Store.Creator.StoreCreateParams(gift.quantity));

                        if (creator is ItemPackCreator)
                        {
                            ItemPackCreator itemPackCreator = creator as ItemPackCreator;
                            List<int> uTID_list = returnCreation as List<int>;
                            if (uTID_list == null)
                            {
                                Logger.LogError("MailboxItem", "CollectItems - Expected ItemPackCreator object type of List<int> - " + returnCreation);
                                continue;
                            }
                            List<ItemAsset> new_item_assets = itemPackCreator.ConvertTIDListToItemAssetList(uTID_list);
                            itemAssets.AddRange(new_item_assets);

                        }
                        else if (creator is ItemCreator)
                        {
                            ItemAsset itemAsset = returnCreation as ItemAsset;

                            if (itemAsset == null)
                            {
                                Logger.LogError("MailboxItem", "CreateReward - Expected ItemCreator object type of ItemAsset - " + returnCreation);
                                continue;
                            }
                            itemAssets.Add(itemAsset);
                        }
                        else
                        {
                            List<CommonDisplayData> dataList = creator.GetDisplayData(null);
                            foreach (CommonDisplayData data in dataList)
                            {
                                data.m_quantity = gift.quantity;
                            }
                            displayData.AddRange(dataList);
                        }
                    }
                    else
                    {
                        Logger.LogError("MailboxDisplay", "CollectItems - Unable to GetCreator using SKU - " + gift.sku);
                    }
                }

                // Display data and item assets each get their own mailbox popup, so mixed mail
                // opens two popups.
                if (displayData.Count > 0)
                {
                    RandomItemPackPopUp popup = RandomItemPackPopUp.Create(RandomItemPackPopUp.PopupType.MAILBOX);

                    if (popup != null)
                    {
                        popup.Init(displayData);
                    }
                }

                if (itemAssets.Count > 0)
                {
                    RandomItemPackPopUp popup = RandomItemPackPopUp.Create(RandomItemPackPopUp.PopupType.MAILBOX);

                    if (popup != null)
                    {
                        popup.Init(itemAssets);
                    }
                }
            }
        }

        /// <summary>
        /// Called once the delete result is known; relays it to MailDeletedEvent subscribers.
        /// </summary>
        public void OnMailDeleted(bool a_success)
        {
            if (MailDeletedEvent != null)
            {
                MailDeletedEvent(a_success, this);
            }
        }

        /// <summary>
        /// Collect shows the rewards, while OnDelete applies the Extra actions, so Extra takes
        /// effect only when the mail is deleted.
        /// </summary>
        public override void Collect()
        {
            CollectItems();
        }

        public override void OnDelete()
        {
            DoExtraFieldProcessing();
        }
    }

    /// <summary>
    /// Offline mail keeps a Platform Message so it can be serialized with GetFullJSON; its read
    /// state is kept by EverMailboxManager, as with online mail.
    /// </summary>
    public class EverOfflineMailMessage : MailFactory.OfflineMessage
    {
        /// <summary>
        /// Wrapped message: the server copy, or one built locally by the second constructor.
        /// </summary>
        private Platform.Mailbox.Message m_message;

        public EverOfflineMailMessage(Platform.Mailbox.Message a_msg) : base(a_msg.Key, a_msg.Sender, a_msg.Subject)
        {
            this.m_message = a_msg;
            this.Body = a_msg.Body;
        }

        /// <summary>
        /// Rebuilds an offline message from stored fields. It creates a local Message with category
        /// "ec_offline", so ExtractMessageData would turn it back into an offline message. Its
        /// expiration fields are zero and its create time is now.
        /// </summary>
        public EverOfflineMailMessage(string a_sender, string a_subject, string a_body, string a_key, bool a_isUnread) : base(a_key, a_sender, a_subject)
        {
            this.Body = a_body;
            this.Unread = a_isUnread;

            this.m_message = new Message();
            this.m_message.Body = this.Body;
            this.m_message.Key = a_key;
            this.m_message.Subject = a_subject;
            this.m_message.Sender = a_sender;
            this.m_message.Category = "ec_offline";
            this.m_message.CreateTime = DateTime.Now.ToString();
            this.m_message.DaysUntilExpiration = 0;
            this.m_message.DeleteMode = (int)MessageDeleteMode.SELF_AND_SERVER;
            this.m_message.ExpirationTime = 0;
        }

        public string Body { get; set; }
        public bool Unread { get { return !EverMailboxManager.Instance.IsViewed(this); } set { if (!value) { EverMailboxManager.Instance.MarkAsViewed(this); } else { EverMailboxManager.Instance.MarkAsUnViewed(this); } } }

        /// <summary>
        /// Offline mail carries no reward, so collecting does nothing; deleting drops it from the
        /// manager's offline list.
        /// </summary>
        public override void Collect() { }
        public override void OnDelete()
        {
            EverMailboxManager.Instance.RemoveOfflineMessage(this);
        }

        /// <summary>
        /// Serializes the wrapped message, which the local constructor fills only with the fields
        /// it sets.
        /// </summary>
        public string GetFullJSON()
        {
            return m_message.GetFullJSON(); 
        }
    }

    /// <summary>
    /// EverTimeGateInviteMessage represents a mail message 
    /// containing a Timegate invite for guild.  The Invite
    /// will be viewable from the mailbox and when a user
    /// selects to collect the invite, the invite will be
    /// transferred to the timegate invites and handled
    /// appropriately.
    /// </summary>
    public class EverTimeGateInviteMessage : EverMailFactory.EverMailMessage
    {
        /// <summary>
        /// The base constructor runs first and parses the gifts. Then the invite is stored under
        /// its Key, replacing any earlier copy, and the event fires only when the key was new.
        /// </summary>
        public EverTimeGateInviteMessage(Platform.Mailbox.Message a_msg) : base(a_msg)
        {
            // Null when the attachment can't be parsed; the invite is still registered.
            TimeGate = ProcessingForTimeGateRef(a_msg);
            bool alreadyHad = EverMailboxManager.Instance.TimeGateInviteMessages.ContainsKey(this.Key);

            EverMailboxManager.Instance.TimeGateInviteMessages[Key] = this;

            // Only fire the event when it's the first time receiving this invite msg
            if (!alreadyHad && OnTimeGateInviteAdded != null)
            {
                OnTimeGateInviteAdded(this);
            }
        }

        public ZenvaTor.TimeGateRef TimeGate { get; set; }

        /// <summary>
        /// Reads the first attachment's first JSON property and deserializes its value as a
        /// TimeGateRef. Logs and returns null when attachments or properties are missing or
        /// deserialization gives null.
        /// </summary>
        private ZenvaTor.TimeGateRef ProcessingForTimeGateRef(Message a_source)
        {
            if (a_source == null || a_source.Attachments.IsNullOrEmpty())
            {
                Logger.LogError(SUBSYSTEM, "CreateTimeGateInvite - Fail because there are no attachments");
                return null;
            }

            Attachment attachment = a_source.Attachments[0];
            
            if (attachment.JSON.IsNullOrEmpty() || attachment.JSON.Properties() == null ||
                attachment.JSON.Properties().IsNullOrEmpty())
            {
                Logger.LogError(SUBSYSTEM, "CreateTimeGateInvite - JSON does not have valid properties");
                return null;
            }

            JProperty jsonProp = attachment.JSON.Properties().ElementAt(0);

            ZenvaTor.TimeGateRef timeGateRef = JsonConvert.DeserializeObject<ZenvaTor.TimeGateRef>(jsonProp.Value.ToString());
            
            if (timeGateRef == null)
            {
                Logger.LogError(SUBSYSTEM, "CreateTimeGateInvite - Unable to Deserialized a TimeGateRef - " + jsonProp);
            }

            return timeGateRef;
        }

        /// <summary>
        /// Hands the whole message, not just TimeGate, to TimeGateManager.
        /// </summary>
        public override void Collect()
        {
            MonoSingleton<TimeGateManager>.Instance.CreateTimeGateInstance(this);
        }
        /// <summary>
        /// Hidden from the mailbox list.
        /// </summary>
        public override bool IsHidden() { return true; }

        /// <summary>
        /// Removes the invite from the manager's dictionary by Key.
        /// </summary>
        public override void OnDelete()
        {
            EverMailboxManager.Instance.TimeGateInviteMessages.Remove(Key);
        }
    }

    /// <summary>
    /// EverTimeGateRewardMessage represents a mail message
    /// containing a Timegate reward.  These will be automatically
    /// applied and never make it to the UI for the mailbox.
    /// </summary>
    public class EverTimeGateRewardMessage : MailFactory.AutomaticMessage
    {
        /// <summary>
        /// Built only after TimeGateManager accepted the reward in ExtractMessageData; Collect does
        /// nothing here.
        /// </summary>
        public EverTimeGateRewardMessage(Message a_msg) : base (a_msg)
        {
        }

        public override void Collect() { }
    }

    /// <summary>
    /// EverGuildEventRewardMessage represents a mail message 
    /// containing a Guild reward for guild events.  These 
    /// rewards messages are not viewable since they're 
    /// automatically applied.
    /// </summary>
    public class EverGuildEventRewardMessage : EverMailFactory.EverMailMessage
    {
        /// <summary>
        /// Stays 0 when the message has no attachments or no valid JSON property.
        /// </summary>
        public int Score;

        public EverGuildEventRewardMessage(Platform.Mailbox.Message a_msg)
            : base(a_msg)
        {
            // The base constructor has already run; with no attachments the message is neither
            // scored nor registered.
            if (a_msg == null || a_msg.Attachments.IsNullOrEmpty())
            {
                Logger.LogError(SUBSYSTEM, "CreateGuildEventReward - Fail because there are no attachments");
                return;
            }

            Score = ProcessingForGuildScore(a_msg);
            // Same registration as invites: replace by Key, and fire the event only for a new key.
            var alreadyHad = EverMailboxManager.Instance.GuildEventRewardMessages.ContainsKey(Key);

            EverMailboxManager.Instance.GuildEventRewardMessages[Key] = this;

            // Only fire the event when it's the first time receiving this reward msg
            if (!alreadyHad && OnGuildEventRewardAdded != null)
            {
                OnGuildEventRewardAdded();
            }
        }

        /// <summary>
        /// Deserializes the first JSON property's value as an int, so a value of 1200 gives a score
        /// of 1200. Expects non-empty attachments, which the constructor checks.
        /// </summary>
        private int ProcessingForGuildScore(Message a_source)
        {
            Attachment attachment = a_source.Attachments[0];

            if (attachment.JSON.IsNullOrEmpty() || attachment.JSON.Properties() == null ||
                attachment.JSON.Properties().IsNullOrEmpty())
            {
                Logger.LogError(SUBSYSTEM, "CreateGuildEventReward - JSON does not have valid properties");
                return 0;
            }

            JProperty jsonProp = attachment.JSON.Properties().ElementAt(0);

            int score = JsonConvert.DeserializeObject<int>(jsonProp.Value.ToString());

            return score;
        }

        /// <summary>
        /// Hidden and not collectable from the UI; OnDelete drops it from the manager's dictionary.
        /// </summary>
        public override void Collect() { }
        public override bool IsHidden() { return true; }

        public override void OnDelete()
        {
            EverMailboxManager.Instance.GuildEventRewardMessages.Remove(Key);
        }
    }

    /// <summary>
    /// Orders guild rewards by ExpirationTime ascending, so a sort puts the soonest-expiring first.
    /// </summary>
    public class GuildRewardComparer : IComparer<EverGuildEventRewardMessage>
    {
        public int Compare(EverGuildEventRewardMessage lhs, EverGuildEventRewardMessage rhs)
        {
            return lhs.ExpirationTime.CompareTo(rhs.ExpirationTime);
        }
    }

    public class EverPremiumAvatarMessage : EverMailFactory.EverMailMessage
    {
        /// <summary>
        /// Unlocks the avatar during construction, but only when the mailbox does not already hold
        /// this key, so reprocessing known mail does not unlock it again.
        /// </summary>
        public EverPremiumAvatarMessage(Platform.Mailbox.Message a_msg) : base(a_msg)
        {
            if (a_msg == null || a_msg.Attachments.IsNullOrEmpty())
            {
                Logger.LogError(SUBSYSTEM, "CreatePremiumAvatarMessage - Fail because there are no attachments");
                return;
            }

            // Check to see if this message already exists
            MessageData existingData = EverMailboxManager.Instance.Mail.Find(m => m.Key.Equals(a_msg.Key));

            if (existingData == null)
            {
                Platform.Mailbox.Attachment attachment = a_msg.Attachments[0];

                if (attachment.JSON.IsNullOrEmpty() || attachment.JSON.Properties() == null ||
                attachment.JSON.Properties().IsNullOrEmpty())
                {
                    Logger.LogError(SUBSYSTEM, "CreatePremiumAvatarMessage - JSON does not have valid properties");
                    return;
                }

                JProperty jsonProp = attachment.JSON.Properties().ElementAt(0);

                // The property value is itself a JSON string; deserializing it strips the quotes
                // to give the avatar path.
                string premiumAvatarPath = JsonConvert.DeserializeObject<string>(jsonProp.Value.ToString());
                MonoSingleton<PremiumAvatarManager>.Instance.UnlockPremiumAvatar(premiumAvatarPath);
            }
        }

        public override void Collect() {}
    }

    /// <summary>
    /// Adds no parsing or collect behavior beyond the base reward mail.
    /// </summary>
    public class EverUpdateRequestMessage : EverMailFactory.EverMailMessage
    {
        public EverUpdateRequestMessage(Platform.Mailbox.Message a_msg) : base(a_msg) { }
        public override void Collect() { }
    }
}
