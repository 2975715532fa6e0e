/*
 * Guild browser: Init pauses the game, registers for the back button and tutorial events, and
 * starts the first list request. Refresh clears the list and asks EverGuildManager to browse or,
 * when filter text is set, to search. The answer is shuffled, and each new guild becomes a culled
 * list node that borrows a GuildSetupEntry from a pool only while it is visible. Selecting a row
 * opens the members window, and creating a guild replaces this screen with the guild menu. Update
 * re-enables the refresh button once a cooldown has passed since the last answer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using Core.Common;
using Platform.Utility;
using Platform.Logging;

public class GuildSetupUI : MonoBehaviour
{
    /// <summary>
    /// List node for one guild that CullToRect shows or hides. The guild is held here, and a pooled
    /// row is attached only while the node is in view.
    /// </summary>
    public class GuildCullNodeData : PoolCullNodeData
    {
        public GuildCullNodeData(EverGuildInfo a_data, CullGameObjectPool a_pool) : base(a_pool)
        {
            m_data = a_data;
        }
        protected EverGuildInfo m_data;

        public GuildSetupEntry Entry { get; protected set;}

        public override bool Contains(object a_data)
        {
            // Compares by reference, since a_data is typed as object.
            return m_data == a_data;
        }

        public void SetData(EverGuildInfo a_data)
        {
            m_data = a_data;
            // Rebinds the node to another guild and redraws the attached row.
            Entry = m_instance.GetComponent<GuildSetupEntry>();
            if (Entry != null)
            {
                Entry.RefreshView(m_data);
            }
        }

        protected override void GetPoolInstance()
        {
            // When the base hands out a pooled row, it is redrawn for this node's guild, because a
            // recycled row may still show another guild.
            base.GetPoolInstance();

            if (m_instance != null)
            {
                Entry = m_instance.GetComponent<GuildSetupEntry>();
                if (Entry != null)
                {
                    Entry.RefreshView(m_data);
                }
            }
        }

        protected override void ReleasePoolInstance()
        {
            // Clearing before the row goes back to the pool stops its banner load and hides its
            // icon, so the next node to borrow it starts blank.
            if (Entry != null)
            {
                Entry.Clear();
                Entry = null;
            }
            base.ReleasePoolInstance();
        }
    }

    #region constants
    const string SUBSYSTEM = "GuildSetupUI";
    #endregion

    #region Events
    public static Action OnGuildSetupOpened;
    #endregion

    #region Inspector Variables
    [TemplateIDField(typeof(CreateGuildUI), "GuildCreateUI", "GuildCreateUI")]
    [SerializeField]
    private int m_guildCreateUITID;

    [TemplateIDField(typeof(GuildMenuMembersUI), "GuildMenuMembersUI", "GuildMenuMembersUI")]
    [SerializeField]
    private int m_guildMembersUI;

    [TemplateIDField(typeof(GuildMenuUI), "GuildMenuUI", "GuildMenuUI")]
    [SerializeField]
    private int m_guildMenuUITID;

    [SerializeField]
    private GuildSetupEntry m_setupEntryPrefab;

    [SerializeField]
    private CullToRect m_entryList;

    [SerializeField]
    private ScrollRect m_scrollRect;

    [SerializeField]
    private GameObject m_loadingObject;

    [SerializeField]
    private Button m_refreshButton;

    [SerializeField]
    private Button m_searchButton;

    [SerializeField]
    private LocalizationText m_noSearchMatchFoundText;
    #endregion

    #region members
    private CullGameObjectPool m_entryPool;
    /// <summary>
    /// Maps guilds to their nodes so one answer cannot add the same guild twice; it is cleared on
    /// each Refresh.
    /// </summary>
    private Dictionary<EverGuildInfo, GuildCullNodeData> m_entries = new Dictionary<EverGuildInfo, GuildCullNodeData>();
    private string m_guildFilterText = string.Empty;
    /// <summary>
    /// Starts true so Update does not count the cooldown before the first answer arrives.
    /// </summary>
    bool m_refreshing = true;

    /// <summary>
    /// Time since the last answer; once it reaches RefreshGuildListCooldown, the refresh button
    /// turns on.
    /// </summary>
    private float m_refreshTimer = 0.0f;
    /// <summary>
    /// Incremented for each request; Refresh's callback compares against it.
    /// </summary>
    private int m_requestId = 0;
    #endregion
    private void Awake()
    {
        // A missing entry prefab gives the pool a null template.
        m_entryPool = new CullGameObjectPool(m_setupEntryPrefab != null ? m_setupEntryPrefab.gameObject : null, transform);

        CreateGuildUI.OnGuildCreated += OnGuildCreated;
        GuildSetupEntry.OnSetupEntrySelected += OnEntrySelected;
    }

    private void OnDestroy()
    {
        CreateGuildUI.OnGuildCreated -= OnGuildCreated;
        GuildSetupEntry.OnSetupEntrySelected -= OnEntrySelected;
        if (m_entryPool != null)
        {
            m_entryPool.Clear();
        }
    }

    private void Update()
    {
        if (m_refreshing == false)
        {
            // Counts only while no request is pending. After the cooldown, the button is enabled
            // again every frame until the next Refresh.
            m_refreshTimer += Time.deltaTime;
            if (m_refreshTimer >= MonoSingleton<GameClient>.Instance.ClientConstants.RefreshGuildListCooldown)
            {
                SetRefreshEnabled(true);
            }
        }
    }

    public void Init()
    {
        //Pause the game
        if (Game.instance != null)
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        }
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_TUTORIAL_STOPPED, OnTutorialStopped);
        }
        if (!MonoSingleton<GuildPersistManager>.Instance.GuildData.SeenGuildMenu)
        {
            MonoSingleton<GuildPersistManager>.Instance.GuildData.SeenGuildMenu = true;
            MonoSingleton<GuildPersistManager>.Instance.WriteToPersistence();
        }

        SetSearchEnabled(false);
        Refresh();
        // Refresh has just reset the timer to zero. Setting it to the full cooldown here means the
        // first Update after the initial answer enables refresh at once, so with a 10 second
        // cooldown the button does not wait 10 seconds after opening.
        m_refreshTimer = MonoSingleton<GameClient>.Instance.ClientConstants.RefreshGuildListCooldown;

        if (OnGuildSetupOpened != null) OnGuildSetupOpened();
    }

    private void Refresh()
    {
        // Old nodes are dropped before the request, so the list stays empty with the loading
        // object shown until the answer arrives.
        m_entries.Clear();
        m_entryList.Clear();
        SetRefreshEnabled(false);

        m_refreshTimer = 0.0f;
        m_refreshing = true;
        UIUtils.SetActive(m_loadingObject, true);
        int requestId = ++m_requestId;
        // Only the latest request's answer is shown; an earlier browse or search that answers
        // later is dropped.
        Action<GuildErrorCode, List<EverGuildInfo>> onGuildList = (e, g) => { if (requestId == m_requestId) UpdateGuildList(e, g); };

        if (string.IsNullOrEmpty(m_guildFilterText))
        {
            // An empty filter browses up to MaxShownGuilds guilds and also passes
            // MAX_GUILD_MEMBERS; any filter text searches by that text instead.
            EverGuildManager.Instance().BrowseGuilds<EverGuildInfo>(MonoSingleton<GameClient>.Instance.ClientConstants.MaxShownGuilds, EverGuildManager.MAX_GUILD_MEMBERS, onGuildList);
        }
        else
        {
            EverGuildManager.Instance().SearchGuilds<EverGuildInfo>(m_guildFilterText, MonoSingleton<GameClient>.Instance.ClientConstants.MaxShownGuilds, onGuildList);
        }
    }

    private void UpdateGuildList(GuildErrorCode a_errorCode, List<EverGuildInfo> a_guilds)
    {
        // The list is shuffled before the error check, and ShuffleList accepts a null list.
        ShuffleList(a_guilds);
        if (a_errorCode == GuildErrorCode.SUCCESS)
        {
            for (int i = 0; i < a_guilds.Count; i++)
            {
                EverGuildInfo guild = a_guilds[i];
                GuildCullNodeData item = null;
                // A guild already added in this refresh is skipped, so a duplicate in the answer
                // still gives one row.
                if (m_entries.TryGetValue(guild, out item) && item != null)
                    continue;

                item = new GuildCullNodeData(guild, m_entryPool);
                m_entries.Add(guild, item);
                m_entryList.AddCullNode(item);
            }

            if (m_scrollRect != null)
            {
                // Waits one frame so the new nodes are laid out before the scroll jumps to the
                // top.
                StartCoroutine(ScrollToTopCR());
            }

            m_refreshing = false;
            UIUtils.SetActive(m_loadingObject, false);
        }
        else
        {
            OnGuildRetrieveError(a_errorCode);
        }
    }

    public void ShuffleList(List<EverGuildInfo> a_list)
    {
        if (a_list == null) return;
        // Fisher–Yates shuffle: n walks down from Count-1, and each slot swaps with a random index
        // from 0 to n inclusive, because Range's integer maximum is exclusive. With three guilds,
        // n=2 picks k in 0..2, then n=1 picks k in 0..1. Lists of zero or one item are left
        // unchanged.
        int n = a_list.Count;
        while (n > 1)
        {
            n--;
            int k = UnityEngine.Random.Range(0, n + 1);
            EverGuildInfo value = a_list[k];
            a_list[k] = a_list[n];
            a_list[n] = value;
        }
    }

    private IEnumerator ScrollToTopCR()
    {
        yield return null;
        //force the scrollrect to the top
        if (m_scrollRect != null)
        {
            m_scrollRect.verticalNormalizedPosition = 1.0f;
        }
    }

    private void SetSearchEnabled(bool a_enabled)
    {
        if (m_searchButton != null)
        {
            m_searchButton.interactable = a_enabled;
        }
    }

    private void SetRefreshEnabled(bool a_enabled)
    {
        if (m_refreshButton != null)
        {
            m_refreshButton.interactable = a_enabled;
        }
    }

    public void OnCreateGuildButton()
    {
        CreateGuildUI prefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<CreateGuildUI>(m_guildCreateUITID, 1, AssetCacher.FlushMethod.Remove);
        if (prefab != null)
        {
            CreateGuildUI window = GameObject.Instantiate(prefab);

            if (window != null)
            {
                window.transform.SetParent(transform, false);
            }
        }
    }

    /// <summary>
    /// Any GuildSetupEntry that raises the static event opens a members window for its guild,
    /// parented under this screen.
    /// </summary>
    private void OnEntrySelected(GuildSetupEntry a_entry)
    {
        GuildMenuMembersUI prefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildMenuMembersUI>(m_guildMembersUI, 1, AssetCacher.FlushMethod.Remove);
        if (prefab != null)
        {
            GuildMenuMembersUI window = GameObject.Instantiate(prefab);
            if (window != null)
            {
                window.Init(a_entry.GuildInfo);
                window.transform.SetParent(transform, false);
            }
        }
    }

    public void OnSearchTextChanged(string a_text)
    {
        // The search button turns on whenever the text differs from the stored filter. The filter
        // is stored either way, so a later refresh also uses the typed text even if search is
        // never pressed.
        if (a_text != m_guildFilterText)
        {
            SetSearchEnabled(true);
        }
        m_guildFilterText = a_text;
    }

    private void OnGuildCreated()
    {
        if (Game.instance != null)
        {
            // This screen's modal is released before the guild menu opens, and
            // GuildMenuUI.Initialize posts its own modal popup. The menu is parented under
            // GameScreen because this screen is destroyed next.
            Game.instance.ModalPopupClosed(false);
        }

        GuildMenuUI prefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildMenuUI>(m_guildMenuUITID, 1, AssetCacher.FlushMethod.Remove);
        if (prefab != null)
        {
            GuildMenuUI window = GameObject.Instantiate(prefab);

            if (window != null)
            {
                window.Initialize();
                window.transform.SetParent(GameScreen.Instance.transform, false);
            }
        }
        Destroy();
    }

    private void OnGuildRetrieveError(GuildErrorCode a_errorCode)
    {
        UIUtils.SetActive(m_loadingObject, false);
        m_refreshing = false;
        // SearchFail shows the localized no-match text, and every other code goes to
        // EverGuildManager.DisplayError.
        if (a_errorCode == GuildErrorCode.SearchFail)
        {
            GenericPopupControl.DisplayWindow(null, m_noSearchMatchFoundText.Text, GenericPopupControl.ButtonType.OK);
        }
        else
        {
            EverGuildManager.Instance().DisplayError(a_errorCode);
        }
    }

    public void OnSearchButton()
    {
        SetSearchEnabled(false);
        Refresh();
    }

    /// <summary>
    /// Refresh reads the current filter text, so with text typed this runs the search again.
    /// </summary>
    public void OnRefreshButton()
    {
        Refresh();
    }

    /// <summary>
    /// Posts the modal popup again so the game is paused after a tutorial stops while this screen
    /// is open.
    /// </summary>
    private void OnTutorialStopped(EventParticipant a_participant, ClickerEvents a_event)
    {
        //Pause the game
        if (Game.instance != null)
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        }
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        OnClose();
    }

    public void OnClose()
    {
        if (Game.instance != null)
        {
            Game.instance.ModalPopupClosed(false);
        }
        Destroy();
    }

    /// <summary>
    /// The back button and tutorial registrations made in Init are released here and not in
    /// OnDestroy, so every close path goes through this method before the object is destroyed.
    /// </summary>
    private void Destroy()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_TUTORIAL_STOPPED, OnTutorialStopped);
        }
        GameObject.Destroy(this.gameObject);
    }
}
