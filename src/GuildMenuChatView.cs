/*
 * Shows the local guild's header (name, message of the day, banner) and its chat feed inside the
 * guild menu, and lets non-member roles edit the header. Each chat Message from ChatManager is
 * wrapped in a ChatCullNodeData kept in m_entries and in the culling list, which sorts nodes by
 * creation time, then text. A node takes a GuildMenuChatEntry from the player pool or the
 * game-event pool when it gets a pool instance, and measures that entry's height over a few
 * frames. Awake subscribes to chat and guild events and OnDestroy removes those subscriptions;
 * Initialize sets the chat channel and refresh rate, and destroys the view if the player has no
 * guild. Messages the player submits appear at once as temporary entries, which are dropped on the
 * next chat update or on a send failure.
 */
using Core.Common;
using static KIServiceClient;
using Platform.Chat;
using static Platform.Chat.Client;
using Platform.Logging;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuildMenuChatView : GuildMenuView
{
    public class ChatComparer : IComparer<ChatCullNodeData>
    {
        /// <summary>
        /// Orders by CreateTime and falls back to Text's CompareTo on a tie, so two messages
        /// created at the same instant, "abc" and "abd", always sort with "abc" first.
        /// </summary>
        public int Compare(ChatCullNodeData lhs, ChatCullNodeData rhs)
        {
            if (lhs.Data.CreateTime.CompareTo(rhs.Data.CreateTime) == 0)
            {
                return lhs.Data.Text.CompareTo(rhs.Data.Text);
            }
            return lhs.Data.CreateTime.CompareTo(rhs.Data.CreateTime);
        }
    }

    public class ChatCullNodeData : PoolCullNodeData
    {
        protected Message m_data;

        /// <summary>
        /// Set on the first height measurement, so only the first run of SetHeightCR hides the
        /// entry off-screen while it is measured.
        /// </summary>
        private bool m_seen;

        /// <summary>
        /// Handle of the pending measurement, kept so a new SetData or GetPoolInstance can stop it
        /// before starting another one.
        /// </summary>
        private Coroutine m_setHeightCR;

        public Message Data
        {
            get
            {
                return m_data;
            }
        }

        public GuildMenuChatEntry Entry { get; protected set; }

        public ChatCullNodeData(Message a_data, CullGameObjectPool a_pool)
            : base(a_pool)
        {
            m_data = a_data;
        }

        /// <summary>
        /// Lets the cull list find this node by its Message, which is how RemoveCullNode(entry.Key)
        /// locates it.
        /// </summary>
        public override bool Contains(object a_data)
        {
            return m_data == a_data;
        }

        /// <summary>
        /// Unlike GetPoolInstance, this does not check m_instance, so it expects the node to
        /// already hold a pool instance.
        /// </summary>
        public void SetData(Message a_data)
        {
            m_data = a_data;
            Entry = m_instance.GetComponent<GuildMenuChatEntry>();
            if (Entry != null)
            {
                Entry.RefreshView(m_data);
                if (m_setHeightCR != null)
                {
                    Game.instance.StopCoroutine(m_setHeightCR);
                }
                m_setHeightCR = Game.instance.StartCoroutine(SetHeightCR());
            }
        }

        /// <summary>
        /// Hides the entry the first time, waits for layout, then copies the entry's sizeDelta.y
        /// into the node's LayoutElement.preferredHeight so the list reserves that height; an entry
        /// that lays out 84 units tall gives a preferredHeight of 84.
        /// </summary>
        private IEnumerator SetHeightCR()
        {
            if (!m_seen && Entry != null)
            {
                Entry.transform.localPosition = GuildMenuChatView.OFFSCREEN_POS;
                m_seen = true;
            }
            // Two frames pass so the entry's layout, such as wrapped text, has updated its size
            // before it is read.
            yield return null;
            yield return null;
            if (Entry != null && RectTransform != null)
            {
                RectTransform rectTrans = Entry.GetComponent<RectTransform>();
                if (rectTrans != null)
                {
                    float height = rectTrans.sizeDelta.y;
                    LayoutElement layout = RectTransform.GetComponent<LayoutElement>();
                    if (layout != null)
                    {
                        layout.preferredHeight = height;
                    }
                }
                // One more frame lets the new preferred height apply before the entry is moved
                // back into view.
                yield return null;
                if (Entry != null)
                {
                    // Runs on every measurement, so any entry is returned to the origin even when
                    // this run did not move it off-screen.
                    Entry.transform.localPosition = new Vector2(0f, 0f);
                }
            }
            m_setHeightCR = null;
        }

        /// <summary>
        /// Only nodes that currently hold a pooled entry refresh their timestamp; the others have
        /// nothing to draw.
        /// </summary>
        public void UpdateData()
        {
            if (m_instance != null && Entry != null)
            {
                Entry.UpdateTimeStamp();
            }
        }

        /// <summary>
        /// Same refresh and measurement as SetData, but guarded against the base call leaving no
        /// instance.
        /// </summary>
        protected override void GetPoolInstance()
        {
            base.GetPoolInstance();
            if (m_instance != null)
            {
                Entry = m_instance.GetComponent<GuildMenuChatEntry>();
                if (Entry != null)
                {
                    Entry.RefreshView(m_data);
                    if (m_setHeightCR != null)
                    {
                        Game.instance.StopCoroutine(m_setHeightCR);
                    }
                    m_setHeightCR = Game.instance.StartCoroutine(SetHeightCR());
                }
            }
        }

        /// <summary>
        /// Clears the entry before the base call returns it to the pool, so a recycled entry does
        /// not show this message; Entry becomes null, so UpdateData and OnLocalGuildUpdated skip
        /// this node afterwards.
        /// </summary>
        protected override void ReleasePoolInstance()
        {
            if (Entry != null)
            {
                Entry.ClearChatEntry();
                Entry = null;
            }
            base.ReleasePoolInstance();
        }
    }

    private const string SUBSYSTEM = "GuildMenuChatView";

    [SerializeField]
    [Header("Top Message Settings")]
    private Text m_guildNameText;

    [SerializeField]
    private Text m_guildNotificationText;

    [SerializeField]
    private RawImage m_guildIcon;

    [SerializeField]
    private Image m_bannerImage;

    [SerializeField]
    private Button m_motdEditButton;

    [SerializeField]
    private Text m_motdText;

    [SerializeField]
    [TemplateIDField(typeof(GuildMenuMembersUI), "GuildMenuMembersUI", "GuildMenuMembersUI", new Type[] { })]
    private int m_membersUITID;

    [SerializeField]
    private GameObject m_membersButtonAlert;

    [SerializeField]
    [TemplateIDField(typeof(GuildChangeBannerUI), "GuildChangeBannerUI", "GuildChangeBannerUI", new Type[] { })]
    private int m_changeBannerUITID;

    [SerializeField]
    private Button m_guildIconButton;

    [SerializeField]
    [Header("Chat View Settings")]
    private GuildMenuChatEntry m_playerChatEntryPrefab;

    [SerializeField]
    private GuildMenuChatEntry m_gameChatEntryPrefab;

    [SerializeField]
    private CullToRect m_entryList;

    [SerializeField]
    private ScrollRect m_scrollRect;

    [SerializeField]
    [TemplateIDField(typeof(EnterChatPopup), "EnterChatPopup", "EnterChatPopup", new Type[] { })]
    [Header("Chat Entry Settings")]
    private int m_enterChatPopupTID;

    [SerializeField]
    private LocalizationText m_noCurrentGuildMaster;

    private CullGameObjectPool m_playerChatEntryPool;

    private CullGameObjectPool m_gameChatEntryPool;

    /// <summary>
    /// One node per Message; AddChatMessage updates a message that is already present instead of
    /// adding it again.
    /// </summary>
    private Dictionary<Message, ChatCullNodeData> m_entries = new Dictionary<Message, ChatCullNodeData>();

    private float m_refreshTimer;

    /// <summary>
    /// Scratch list, needed because m_entries cannot be changed while it is being enumerated.
    /// </summary>
    private List<Message> m_removeList = new List<Message>();

    private ChatComparer m_comparer = new ChatComparer();

    /// <summary>
    /// Kept until the edit response arrives, and shown only if that response reports no error.
    /// </summary>
    private string m_submittedMotD;

    /// <summary>
    /// Non-null while WaitForLocalPlayerInfoCR runs; OnLocalPlayerUpdated checks it so only one
    /// wait runs at a time.
    /// </summary>
    private Coroutine m_waitInfoCR;

    /// <summary>
    /// Messages the player submitted that are shown before the server returns them.
    /// </summary>
    private List<Message> m_tempLocalMessages = new List<Message>();

    /// <summary>
    /// verticalNormalizedPosition is 0 at the bottom, so with 0.1 a view at 0.05 follows new
    /// messages and one at 0.5 stays put.
    /// </summary>
    [SerializeField]
    private float m_minScrollToBottomPercent = 0.1f;

    /// <summary>
    /// Seconds between timestamp refreshes in Update.
    /// </summary>
    [SerializeField]
    private float m_timeStampUpdateTime = 60f;

    private static Vector2 OFFSCREEN_POS = new Vector2(10000f, 10000f);

    /// <summary>
    /// Both pools are parented to this view's transform; a missing prefab is passed to the pool as
    /// null.
    /// </summary>
    private void Awake()
    {
        m_playerChatEntryPool = new CullGameObjectPool((m_playerChatEntryPrefab == null) ? null : m_playerChatEntryPrefab.gameObject, base.transform);
        m_gameChatEntryPool = new CullGameObjectPool((m_gameChatEntryPrefab == null) ? null : m_gameChatEntryPrefab.gameObject, base.transform);
        ChatManager.OnUpdatedMessages += UpdateChatMessages;
        // Delegate.Combine on these fields works as += does; OnDestroy removes each subscription
        // with Delegate.Remove.
        Core.Client.GuildManager.OnLocalGuildUpdated = (Action)Delegate.Combine(Core.Client.GuildManager.OnLocalGuildUpdated, new Action(OnLocalGuildUpdated));
        Core.Client.GuildManager.OnLocalPlayerUpdated = (Action)Delegate.Combine(Core.Client.GuildManager.OnLocalPlayerUpdated, new Action(OnLocalPlayerUpdated));
        GuildChangeBannerUI.OnBannerChanged += OnBannerChanged;
        EverChat.OnMessageSendFailed += OnMessageSendFailed;
        EverGuildInviteGroup.OnRemainingInvites += UpdateRequestAlert;
    }

    private void Start()
    {
        // true makes the wait also check pending join requests once player info is present.
        m_waitInfoCR = StartCoroutine(WaitForLocalPlayerInfoCR(true));
        StartCoroutine(ScrollToBottomCR());
    }

    private void OnDestroy()
    {
        ChatManager.OnUpdatedMessages -= UpdateChatMessages;
        Core.Client.GuildManager.OnLocalGuildUpdated = (Action)Delegate.Remove(Core.Client.GuildManager.OnLocalGuildUpdated, new Action(OnLocalGuildUpdated));
        Core.Client.GuildManager.OnLocalPlayerUpdated = (Action)Delegate.Remove(Core.Client.GuildManager.OnLocalPlayerUpdated, new Action(OnLocalPlayerUpdated));
        GuildChangeBannerUI.OnBannerChanged -= OnBannerChanged;
        EverChat.OnMessageSendFailed -= OnMessageSendFailed;
        EverGuildInviteGroup.OnRemainingInvites -= UpdateRequestAlert;
        // When the view closes, chat polling falls back to the closed-chat refresh time, replacing
        // the open time set in Initialize.
        if (Platform.Utility.MonoSingleton<ChatManager>.HasInstance)
        {
            Platform.Utility.MonoSingleton<ChatManager>.Instance.SetRefreshTime(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.RefreshChatClosedTime);
        }
        if (m_playerChatEntryPool != null)
        {
            m_playerChatEntryPool.Clear();
        }
        if (m_gameChatEntryPrefab != null)
        {
            m_gameChatEntryPrefab.ClearChatEntry();
        }
    }

    private void Update()
    {
        // The timer is reset to zero rather than reduced, so time left over past the interval is
        // dropped.
        m_refreshTimer += Time.deltaTime;
        if (m_refreshTimer >= m_timeStampUpdateTime)
        {
            UpdateTimeStamps();
            m_refreshTimer = 0f;
        }
    }

    public override void Initialize(GuildMenuUI a_menuUI)
    {
        base.Initialize(a_menuUI);
        // Without guild membership the view cannot fill itself, so it logs, destroys itself and
        // closes the menu.
        if (!EverGuildManager.Instance().LocalPlayerIsGuildMember)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "No local guild info found!");
            UnityEngine.Object.Destroy(base.gameObject);
            a_menuUI.OnClose();
            return;
        }
        Platform.Utility.MonoSingleton<ChatManager>.Instance.SetRefreshTime(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.RefreshChatOpenTime);
        Platform.Utility.MonoSingleton<ChatManager>.Instance.SetChatChannel(EverGuildManager.Instance().GuildMemberChatChannel);
        // Requests the member list; WaitForLocalPlayerInfoCR re-requests it every second until
        // local player info is present.
        EverGuildManager.Instance().GetMembers(EverGuildManager.Instance().LocalGuildInfo.GuildID, null);
        UIUtils.SetActive(m_membersButtonAlert, false);
        EverGuildManager.Instance().GetPlayerGuild(null);
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();
        if (m_guildNameText != null)
        {
            m_guildNameText.text = EverGuildManager.Instance().LocalGuildInfo.Name;
        }
        if (m_guildNotificationText != null)
        {
            m_guildNotificationText.text = EverGuildManager.Instance().LocalGuildInfo.MotD;
        }
        // The edit button and the icon button are offered only when player info is present and the
        // role is not MEMBER.
        UIUtils.SetActive(m_motdEditButton, EverGuildManager.Instance().HasLocalPlayerInfo && EverGuildManager.Instance().LocalPlayerInfo.Role != Core.Common.GuildMemberRole.MEMBER);
        if (m_motdText != null)
        {
            m_motdText.text = EverGuildManager.Instance().LocalGuildInfo.MotD;
        }
        if (m_guildIconButton != null)
        {
            m_guildIconButton.interactable = (EverGuildManager.Instance().HasLocalPlayerInfo && EverGuildManager.Instance().LocalPlayerInfo.Role != Core.Common.GuildMemberRole.MEMBER);
        }
        // The icon stays hidden until OnImageLoaded receives the texture.
        UIUtils.SetActive(m_guildIcon, false);
        UpdateBanner(EverGuildManager.Instance().LocalGuildInfo.BannerImageUrl);
        // Shows the messages already held before asking the server for new ones.
        UpdateChatMessages();
        Platform.Utility.MonoSingleton<ChatManager>.Instance.RetrieveMessages(true);
    }

    private void OnImageLoaded(Texture2D a_texture)
    {
        if (m_guildIcon != null)
        {
            m_guildIcon.texture = a_texture;
            UIUtils.SetActive(m_guildIcon, true);
        }
    }

    /// <summary>
    /// Waits a frame, then polls every frame until local player info appears, re-requesting members
    /// each time a second passes, then applies the role-based controls and, if asked, checks join
    /// requests.
    /// </summary>
    private IEnumerator WaitForLocalPlayerInfoCR(bool a_checkForRequests)
    {
        yield return null;
        float timer = 0f;
        while (!EverGuildManager.Instance().HasLocalPlayerInfo)
        {
            yield return null;
            timer += Time.deltaTime;
            if (timer >= 1f)
            {
                EverGuildManager.Instance().GetMembers(EverGuildManager.Instance().LocalGuildInfo.GuildID, null);
                timer = 0f;
            }
        }
        UIUtils.SetActive(m_motdEditButton, EverGuildManager.Instance().LocalPlayerInfo.Role != Core.Common.GuildMemberRole.MEMBER);
        if (m_guildIconButton != null)
        {
            m_guildIconButton.interactable = (EverGuildManager.Instance().LocalPlayerInfo.Role != Core.Common.GuildMemberRole.MEMBER);
        }
        if (a_checkForRequests)
        {
            EverGuildManager.Instance().GetGuildRequests(EverGuildManager.Instance().LocalGuildInfo.GuildID, OnPendingRequests);
        }
        m_waitInfoCR = null;
    }

    private void NoGuildMasterSeizeControl()
    {
        // Requests the master role for the local guild; the reply goes to
        // OnSeizeGuildMasterResponse.
        EverGuildManager.Instance().SeizeGuildMaster(EverGuildManager.Instance().LocalGuildID, OnSeizeGuildMasterResponse);
    }

    private void OnSeizeGuildMasterResponse(ServiceResponse a_response)
    {
        GuildErrorCode errorCode = EverGuildManager.GetErrorCode(a_response, GuildErrorCode.None);
        // DisplayError returns true here when it shows an error, and in that case AskedToSeize is
        // reset.
        if (EverGuildManager.Instance().DisplayError(errorCode))
        {
            EverGuildManager.Instance().AskedToSeize = false;
        }
    }

    private void UpdateChatMessages()
    {
        // Temporary local messages are dropped first, so the server's copies replace them.
        ClearLocalMessages();
        bool added = false;
        List<Message> currentMessages = ChatManager.Instance.CurrentMessages;
        for (int i = 0; i < currentMessages.Count; i++)
        {
            Message message = currentMessages[i];
            // added is overwritten on each pass, so it ends up true only if the last message in
            // the list was new.
            added = AddChatMessage(message);
        }
        // Pruning runs only over the cap, and it removes just the entries that are no longer in
        // currentMessages; with a cap of 50, 55 entries and 5 of them gone from the list, 50
        // remain.
        if (m_entries.Count > GameClient.Instance.ClientConstants.MaxChatMessagesShown)
        {
            foreach (KeyValuePair<Message, ChatCullNodeData> entry in m_entries)
            {
                if (!currentMessages.Contains(entry.Key))
                {
                    m_removeList.Add(entry.Key);
                    m_entryList.RemoveCullNode(entry.Key);
                }
            }
            for (int j = 0; j < m_removeList.Count; j++)
            {
                m_entries.Remove(m_removeList[j]);
            }
            m_removeList.Clear();
        }
        m_entryList.SortNodes(m_comparer);
        ChatManager.Instance.SeenMessages();
        // Auto-scroll happens only when the view is near the bottom, active, and a message was
        // added.
        if (m_scrollRect != null && m_scrollRect.verticalNormalizedPosition <= m_minScrollToBottomPercent && base.gameObject.activeInHierarchy && added)
        {
            StartCoroutine(ScrollToBottomCR());
        }
        UpdateTimeStamps();
    }

    /// <summary>
    /// Removes each temporary message from both the cull list and m_entries, so neither keeps a
    /// stale node.
    /// </summary>
    private void ClearLocalMessages()
    {
        for (int i = 0; i < m_tempLocalMessages.Count; i++)
        {
            Message key = m_tempLocalMessages[i];
            m_entryList.RemoveCullNode(key);
            m_entries.Remove(key);
        }
        m_tempLocalMessages.Clear();
        Platform.Logging.Logger.LogStatus("GuildMenuChatView", "Clearing local messages");
    }

    private void UpdateTimeStamps()
    {
        Dictionary<Message, ChatCullNodeData>.Enumerator enumerator = m_entries.GetEnumerator();
        while (enumerator.MoveNext())
        {
            KeyValuePair<Message, ChatCullNodeData> current = enumerator.Current;
            current.Value.UpdateData();
        }
    }

    /// <summary>
    /// Returns true only when a new node was created, and false when an existing one was refreshed.
    /// </summary>
    private bool AddChatMessage(Message a_msg)
    {
        bool result = false;
        ChatCullNodeData node = null;
        if (m_entries.TryGetValue(a_msg, out node) && node != null)
        {
            node.UpdateData();
        }
        else
        {
            CullGameObjectPool pool = m_playerChatEntryPool;
            // Game events, and messages without an author id, use the game entry pool; everything
            // else uses the player pool.
            if (a_msg is EverChat.GameEventMessage || a_msg.Author == null || string.IsNullOrEmpty(a_msg.Author.id))
            {
                pool = m_gameChatEntryPool;
            }
            node = new ChatCullNodeData(a_msg, pool);
            m_entries.Add(a_msg, node);
            m_entryList.AddCullNode(node);
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Waits four frames, longer than SetHeightCR's three, so heights measured by nodes started in
    /// the same frame are applied before scrolling to 0, which is the bottom.
    /// </summary>
    private IEnumerator ScrollToBottomCR()
    {
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        if (m_scrollRect != null)
        {
            m_scrollRect.verticalNormalizedPosition = 0f;
        }
    }

    private void UpdateRequestAlert(int a_inviteCount)
    {
        // The alert shows only when invites are above zero and the local role is not MEMBER.
        bool showAlert = a_inviteCount > 0;
        showAlert = (showAlert && EverGuildManager.Instance().HasLocalPlayerInfo && EverGuildManager.Instance().LocalPlayerInfo.Role != Core.Common.GuildMemberRole.MEMBER);
        UIUtils.SetActive(m_membersButtonAlert, showAlert);
    }

    public void OnMembersButton()
    {
        // The asset comes from AssetCacher by template id; a null prefab leaves the button doing
        // nothing.
        GuildMenuMembersUI membersPrefab = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildMenuMembersUI>(m_membersUITID, 1, AssetCacher.FlushMethod.Remove);
        if (membersPrefab != null)
        {
            GuildMenuMembersUI membersUI = UnityEngine.Object.Instantiate(membersPrefab);
            if (membersUI != null)
            {
                membersUI.InitLocal(m_menuUI, EverGuildManager.Instance().LocalGuildInfo);
                // false keeps the popup's local layout instead of its world position when it is
                // parented under the menu.
                membersUI.transform.SetParent(m_menuUI.transform, false);
            }
        }
    }

    private void OnPendingRequests(GuildErrorCode a_errorCode, List<GuildPendingJoinInfo> a_requests)
    {
        // The alert needs a code other than NoRequests, a non-empty list, and a non-MEMBER role.
        bool showAlert = a_errorCode != GuildErrorCode.NoRequests;
        showAlert = (showAlert && a_requests != null && a_requests.Count > 0);
        showAlert = (showAlert && EverGuildManager.Instance().HasLocalPlayerInfo && EverGuildManager.Instance().LocalPlayerInfo.Role != Core.Common.GuildMemberRole.MEMBER);
        UIUtils.SetActive(m_membersButtonAlert, showAlert);
    }

    public void OnChatButton()
    {
        EnterChatPopup popupPrefab = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<EnterChatPopup>(m_enterChatPopupTID, 1, AssetCacher.FlushMethod.Remove);
        if (popupPrefab != null)
        {
            EnterChatPopup popup = UnityEngine.Object.Instantiate(popupPrefab);
            if (popup != null)
            {
                popup.Init(OnSubmitMessage);
                popup.transform.SetParent(m_menuUI.transform, false);
            }
        }
    }

    private void OnSubmitMessage(string a_message)
    {
        // Empty input sends nothing, but the view still scrolls to the bottom below.
        if (!string.IsNullOrEmpty(a_message))
        {
            if (EverChat.CurrentlyPollingChannels)
            {
                Platform.Logging.Logger.LogStatus("GuildMenuChatView", "User submitted message: " + a_message);
                ChatManager.Instance.SendChatMessage(a_message);
                // A temporary copy with the current UTC time and the local player's handle is
                // shown at once; it is tracked in m_tempLocalMessages, so the next update or a
                // send failure removes it.
                Message message = new Message();
                message.Text = a_message;
                message.ChannelName = string.Empty;
                message.CreateTime = DateTime.UtcNow;
                message.ExternalID = string.Empty;
                message.Author = Platform.Utility.MonoSingleton<EverUserManager>.Instance.LocalPlayerHandle;
                m_tempLocalMessages.Add(message);
                AddChatMessage(message);
            }
            else
            {
                // When chat channels are not being polled, the DISABLED error text with its id is
                // shown instead of sending.
                L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
                madlibBlock.AddArg("ERRID", (int)ChatError.DISABLED);
                LocalizationText localizationTextForError = EverChat.GetLocalizationTextForError(ChatError.DISABLED);
                GenericPopupControl.DisplayWindow(null, localizationTextForError.GetStringWithFormat(madlibBlock), GenericPopupControl.ButtonType.OK);
            }
        }
        StartCoroutine(ScrollToBottomCR());
    }

    private void OnMessageSendFailed()
    {
        ClearLocalMessages();
    }

    public void OnEditMOTDButton()
    {
        // The same popup as chat, but its submitted text goes to OnSubmitMotD.
        EnterChatPopup popupPrefab = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<EnterChatPopup>(m_enterChatPopupTID, 1, AssetCacher.FlushMethod.Remove);
        if (popupPrefab != null)
        {
            EnterChatPopup popup = UnityEngine.Object.Instantiate(popupPrefab);
            if (popup != null)
            {
                popup.Init(OnSubmitMotD);
                popup.transform.SetParent(m_menuUI.transform, false);
            }
        }
    }

    private void OnSubmitMotD(string a_motd)
    {
        m_submittedMotD = a_motd;
        GuildInfo localGuildInfo = EverGuildManager.Instance().LocalGuildInfo;
        // Only MASTER and OFFICER send an edit, each through its own call, passing only the new
        // text with the other arguments empty or null; any other role, or missing player info,
        // sends nothing.
        if (EverGuildManager.Instance().HasLocalPlayerInfo)
        {
            if (EverGuildManager.Instance().LocalPlayerInfo.Role == Core.Common.GuildMemberRole.MASTER)
            {
                EverGuildManager.Instance().MasterEditGuild(localGuildInfo.GuildID, OnEditGuildResponse, string.Empty, null, string.Empty, a_motd, null);
            }
            else if (EverGuildManager.Instance().LocalPlayerInfo.Role == Core.Common.GuildMemberRole.OFFICER)
            {
                EverGuildManager.Instance().OfficerEditGuild(localGuildInfo.GuildID, OnEditGuildResponse, string.Empty, null, string.Empty, a_motd);
            }
        }
    }

    private void OnEditGuildResponse(ServiceResponse a_response)
    {
        // No error was displayed here, so the edit succeeded and the submitted text is shown.
        if (!EverGuildManager.Instance().DisplayError(EverGuildManager.GetErrorCode(a_response, GuildErrorCode.None)))
        {
            Platform.Logging.Logger.LogStatus("GuildMenuChatView", "Edit message of the day successful");
            if (m_motdText != null)
            {
                m_motdText.text = m_submittedMotD;
            }
        }
    }

    private void OnBannerChanged(string a_bannerURL)
    {
        UpdateBanner(a_bannerURL);
        // Re-fetches the player's guild after the banner change.
        EverGuildManager.Instance().GetPlayerGuild(null);
    }

    private void UpdateBanner(string a_bannerURL)
    {
        // The icon texture arrives later through OnImageLoaded, while the banner material is
        // chosen at once from the same URL.
        EverGuildManager.Instance().LoadBannerImage(a_bannerURL, OnImageLoaded);
        if (m_bannerImage != null)
        {
            m_bannerImage.material = GameClient.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(a_bannerURL);
        }
    }

    public void OnChangeGuildIcon()
    {
        GuildChangeBannerUI bannerPrefab = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildChangeBannerUI>(m_changeBannerUITID, 1, AssetCacher.FlushMethod.Remove);
        if (bannerPrefab != null)
        {
            GuildChangeBannerUI bannerUI = UnityEngine.Object.Instantiate(bannerPrefab);
            if (bannerUI != null)
            {
                bannerUI.transform.SetParent(m_menuUI.transform, false);
            }
        }
    }

    private void OnLocalGuildUpdated()
    {
        if (EverGuildManager.Instance().LocalPlayerIsGuildMember)
        {
            GuildInfo localGuildInfo = EverGuildManager.Instance().LocalGuildInfo;
            if (m_motdText != null)
            {
                m_motdText.text = localGuildInfo.MotD;
            }
            UpdateBanner(EverGuildManager.Instance().LocalGuildInfo.BannerImageUrl);
            // Re-renders every node that currently holds an entry, so the entries show the updated
            // guild data.
            Dictionary<Message, ChatCullNodeData>.Enumerator enumerator = m_entries.GetEnumerator();
            while (enumerator.MoveNext())
            {
                KeyValuePair<Message, ChatCullNodeData> current = enumerator.Current;
                if (current.Value.Entry != null)
                {
                    current.Value.Entry.RefreshView(current.Key);
                }
            }
        }
    }

    private void OnLocalPlayerUpdated()
    {
        // Starts a wait without the join-request check, and only if info is present, the view is
        // active and no wait is running.
        if (EverGuildManager.Instance().HasLocalPlayerInfo && base.gameObject.activeInHierarchy && m_waitInfoCR == null)
        {
            m_waitInfoCR = StartCoroutine(WaitForLocalPlayerInfoCR(false));
        }
    }
}
