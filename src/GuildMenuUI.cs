/*
 * Runs the guild menu panel, in which each inspector entry pairs a tab with a view prefab.
 * Clicking a tab goes through HandleMenuTabClicked to SetSelectedMenu, which builds that view on
 * first use, hides the previous entry and shows the new one. Initialize, called after
 * instantiation, pauses the game through a modal popup event, registers for the back button and
 * selects the first entry. Leaving the guild, the guild system being disabled, chat disconnecting
 * or the back button all end in OnClose. OnClose resumes play, raises OnGuildMenuClosed and
 * destroys the panel.
 */
using UnityEngine;
using Core.Common;
using System;
using System.Collections.Generic;
using Platform.Utility;

/// <summary>
/// For the new guild menu panel
/// </summary>
public class GuildMenuUI : MonoBehaviour 
{
    /// <summary>
    /// Inspector pairing of a view template id, the tab that selects it and the parent transform
    /// the view is built under.
    /// </summary>
    [Serializable]
    public class MenuViewEntry
    {
        #region Inspector Variables
        [TemplateIDField(typeof(GuildMenuView), "GuildMenuView", "Menu View to use for this info")]
        [SerializeField]
        private int m_menuViewTID;

        [Tooltip("Menu Tab to use for this info")]
        [SerializeField] 
        private GuildMenuTab m_menuTab;

        [SerializeField]
        private Transform m_parent;
        #endregion

        #region Member Variables
        private GuildMenuView m_menuView;
        #endregion

        public GuildMenuView View
        {
            get
            {
                // The view is built lazily: the prefab is fetched and instantiated only on first
                // access, so entries that are never selected cost nothing. If the prefab is
                // missing this returns null and tries again on the next access.
                if (m_menuView == null)
                {
                    GuildMenuView prefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildMenuView>(m_menuViewTID, 1, AssetCacher.FlushMethod.Remove);
                    if (prefab != null)
                    {
                        m_menuView = GameObject.Instantiate(prefab);
                        if (m_menuView != null)
                        {
                            // Passing false keeps the prefab's local layout instead of its world
                            // position, and moving it to the last sibling draws it above the
                            // parent's other children.
                            m_menuView.transform.SetParent(m_parent, false);
                            m_menuView.transform.SetAsLastSibling();
                        }
                    }
                }
                return m_menuView;
            }
        }

        public GuildMenuTab Tab
        {
            get
            {
                return m_menuTab;
            }
        }

        public void SetSelected(bool a_enabled)
        {
            // Reading View here instantiates the view if it does not exist yet.
            UIUtils.SetActive(View, a_enabled);
            if (Tab != null)
            {
                Tab.SetSelected(a_enabled);
            }
        }
    }

#region Inspector Variables
    [Header("Menu View Settings")]
    [SerializeField]
    [Tooltip("Menu View Entries to show in the menu")]
    private List<MenuViewEntry> m_menuViewEntries = new List<MenuViewEntry>();
#endregion
#region Events
    public static Action OnGuildMenuClosed;
#endregion

#region member
    /// <summary>
    /// The entry currently shown; it stays null until Initialize selects the first entry.
    /// </summary>
    private MenuViewEntry m_selectedMenu = null;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null whenever no panel exists.
    /// </summary>
    private static GuildMenuUI sm_instance = null;
#endregion

#region Properties
    public bool IsPlayerLeader
    {
        get {return false;}
    }
    public bool IsPlayerOfficer
    {
        get {return false;}
    }
    public bool IsPlayerMember
    {
        // Both role checks return false as written, so this evaluates true.
        get { return !IsPlayerLeader && !IsPlayerOfficer; }
    }

    public MenuViewEntry SelectedMenu
    {
        get { return m_selectedMenu; }
    }

    public static GuildMenuUI Instance
    {
        get { return sm_instance; }
    }
#endregion

    private void Awake()
    {
        GuildMenuUI.sm_instance = this;

        // Each of these subscriptions closes the panel, and OnDestroy removes all three.
        GuildMenuMembersUI.OnLeaveGuild += OnClose;
        Core.Client.GuildManager.OnGuildSystemDisabled += OnClose;
        EverChat.OnDisconnectedFromChat += OnDisconnectFromChat;
    }

    private void OnDestroy()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        GuildMenuMembersUI.OnLeaveGuild -= OnClose;
        Core.Client.GuildManager.OnGuildSystemDisabled -= OnClose;
        EverChat.OnDisconnectedFromChat -= OnDisconnectFromChat;
        GuildMenuUI.sm_instance = null;
    }

	public void Initialize()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        //Pause the game
        if (Game.instance != null)
        {
            // Posting MODAL_POPUP pauses the game; OnClose undoes it through ModalPopupClosed.
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        }

        // The seen flag is saved to persistence only the first time, so later opens skip the
        // write.
        if (!MonoSingleton<GuildPersistManager>.Instance.GuildData.SeenGuildMenu)
        {
            MonoSingleton<GuildPersistManager>.Instance.GuildData.SeenGuildMenu = true;
            MonoSingleton<GuildPersistManager>.Instance.WriteToPersistence();
        }

        InitTabs();
        // A null or empty entry list leaves nothing selected.
        if (m_menuViewEntries.CountOrZero() > 0)
        {
            SetSelectedMenu(m_menuViewEntries[0]);
        }
	}

    private void InitTabs()
    {
        foreach (var entry in m_menuViewEntries)
        {
            if (entry.Tab != null)
            {
                entry.Tab.OnTabClicked += HandleMenuTabClicked;
            }
        }
    }

    private void InitMenuEntry(MenuViewEntry a_menu)
    {
        // A view that is already initialized is not initialized again when its tab is revisited.
        if (a_menu == null || a_menu.View.Initialized)
        {
             return;
        }

        if (a_menu.View != null)
        {
             a_menu.View.Initialize(this);
        }
        // The entry starts hidden; SetSelectedMenu shows it right after.
        a_menu.SetSelected(false);
    }

    /// <summary>
    /// Undoes the tab subscriptions made by InitTabs.
    /// </summary>
    private void Clear()
    {
        foreach (var entry in m_menuViewEntries)
        {
            if (entry != null && entry.Tab != null)
            {
                entry.Tab.OnTabClicked -= HandleMenuTabClicked;
            }
        }
    }

    private void SetSelectedMenu(MenuViewEntry a_menu)
    {
        // Clicking the tab that is already selected does nothing.
        if (a_menu == null || m_selectedMenu == a_menu)
        {
            return;
        }
        
        // The new entry is initialized first, then the old one is hidden and the new one shown, so
        // only one view is visible at a time.
        InitMenuEntry(a_menu);
        if (m_selectedMenu != null)
        {
            m_selectedMenu.SetSelected(false);
        }
        m_selectedMenu = a_menu;
        m_selectedMenu.SetSelected(true);
    }

    public void HandleMenuTabClicked(GuildMenuTab a_menuTab)
    {
        MenuViewEntry selectedMenu = null;
        // The first entry whose tab matches wins, and a tab not listed in the entries is ignored.
        foreach (var entry in m_menuViewEntries)
        {
            if (entry != null && entry.Tab == a_menuTab)
            {
                selectedMenu = entry;
                break;
            }
        }

        if (selectedMenu == null)
        {
            return;
        }
        SetSelectedMenu(selectedMenu);
    }

    public void OnOptionsButton()
    {
        GameScreen.Instance.ShowSettings();
    }

    public void OnAchievementsButton()
    {
        GameScreen.Instance.ShowAchievments();
    }

    public void OnFriendsButton()
    {
        GameScreen.Instance.OpenSocial();
    }

    public void OnMailButton()
    {
        GameScreen.Instance.ShowMailbox();
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        OnClose();
    }

    private void OnDisconnectFromChat()
    {
        OnClose();
    }

    public void OnClose()
    {
        if (Game.instance != null)
        {
            Game.instance.ModalPopupClosed(true);
        }

        // Listeners are raised before the panel is destroyed; OnDestroy then removes the
        // subscriptions and clears Instance.
        if (GuildMenuUI.OnGuildMenuClosed != null)
        {
            GuildMenuUI.OnGuildMenuClosed();
        }

        GameObject.Destroy(this.gameObject);
    }
}
