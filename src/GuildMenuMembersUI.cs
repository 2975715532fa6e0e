/*
 * Window listing a guild's members, in one of two modes. For the local player's own guild it shows
 * a leave button and, for roles above member, an invite group; for another guild it shows a join
 * button. InitLocal or Init picks the mode, then InitCommon registers the back button, loads the
 * banner and starts a timer in Update that calls Refresh every RefreshMemberListTime seconds.
 * Static events from the guild manager and the member group drive later updates: a loaded member
 * list enables joining when the guild has room, and a joined event shows a popup that closes the
 * window. The live instance is exposed through Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class GuildMenuMembersUI : MonoBehaviour
{
    public static System.Action OnLeaveGuild;

    [SerializeField]
    private LocalizationText m_confirmLeaveGuild;
    [SerializeField]
    private LocalizationText m_requestSentText;
    [SerializeField]
    private LocalizationText m_alreadyRequestingText;
    [SerializeField]
    private Button m_leaveButton;
    [SerializeField]
    private Button m_joinButton;
    [SerializeField]
    private RawImage m_guildIcon;
    [SerializeField]
    private Image m_bannerImage;
    [SerializeField]
    private EverGuildMembersGroup m_memberGroup;
    [SerializeField]
    private EverGuildInviteGroup m_inviteGroup;

    private GuildMenuUI m_menuUI;
    private GuildInfo m_guildInfo;
    private bool m_localView = true;
    private float m_refreshTimer;
    private bool m_initialized;
    private List<GuildMemberInfo> m_members;

    private static GuildMenuMembersUI sm_instance;
    public static GuildMenuMembersUI Instance
    {
        get { return sm_instance; }
    }

    /// <summary>
    /// A second instance destroys its own game object and returns before subscribing, so it
    /// registers no event handlers.
    /// </summary>
    private void Awake()
    {
        if (sm_instance != null)
        {
            sm_instance = null;
            Destroy(gameObject);
            return;
        }
        sm_instance = this;
        Core.Client.GuildManager.OnGuildJoined += OnGuildJoined;
        EverGuildMembersGroup.OnMembersLoaded += OnMembersLoaded;
        Core.Client.GuildManager.OnLocalPlayerUpdated += OnLocalPlayerUpdated;
    }
    
    /// <summary>
    /// Undoes the subscriptions made in Awake and the back-button registration from InitCommon; the
    /// event manager is only touched while the GameClient singleton still exists.
    /// </summary>
    private void OnDestroy()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        Core.Client.GuildManager.OnGuildJoined -= OnGuildJoined;
        Core.Client.GuildManager.OnLocalPlayerUpdated -= OnLocalPlayerUpdated;

        sm_instance = null;
        EverGuildMembersGroup.OnMembersLoaded -= OnMembersLoaded;
    }

    private void Update()
    {
        // The timer stays idle until InitCommon has run, so no refresh happens before the guild
        // info is set.
        if (m_initialized)
        {
            m_refreshTimer += Time.deltaTime;
            if (m_refreshTimer >= Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.RefreshMemberListTime)
            {
                Refresh();
            }
        }
    }

    public void InitLocal(GuildMenuUI a_menuUI, GuildInfo a_info)
    {
        m_localView = true;
        m_menuUI = a_menuUI;
        m_guildInfo = a_info;

        EnableLocalGuildDisplay(true);
        Refresh();
        InitCommon();
    }

    public void Init(GuildInfo a_info)
    {
        m_localView = false;
        m_guildInfo = a_info;

        EnableLocalGuildDisplay(false);
        Refresh();
        InitCommon();
    }

    private void InitCommon()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        // The icon stays hidden until OnImageLoaded receives the banner texture.
        UIUtils.SetActive(m_guildIcon, false);
        if (m_bannerImage != null)
            m_bannerImage.material = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(m_guildInfo.BannerImageUrl);
        EverGuildManager.Instance().LoadBannerImage(m_guildInfo.BannerImageUrl, OnImageLoaded);

        m_initialized = true;
    }

    /// <summary>
    /// The invite group refreshes only in the local view. Resetting the timer at the end means a
    /// manual call postpones the next automatic refresh.
    /// </summary>
    public void Refresh()
    {
        if (m_localView && m_inviteGroup != null)
        {
            m_inviteGroup.Refresh();
        }

        if (m_memberGroup != null)
        {
            m_memberGroup.Refresh(m_guildInfo, m_localView);
        }
        
        m_refreshTimer = 0;
    }

    private void OnImageLoaded(Texture2D a_texture)
    {
        if (m_guildIcon != null)
        {
            m_guildIcon.texture = a_texture;
            UIUtils.SetActive(m_guildIcon, true);
        }
    }

    #region Local Guild Display
    
    /// <summary>
    /// Both modes start with the invite group hidden and the join button disabled. The local view
    /// later reveals the invite group once the local player's info is available; the remote view
    /// enables joining from OnMembersLoaded.
    /// </summary>
    private void EnableLocalGuildDisplay(bool a_enable)
    {
        UIUtils.SetActive(m_joinButton, !a_enable);
        UIUtils.SetActive(m_leaveButton, a_enable);

        UIUtils.SetActive(m_inviteGroup, false);
        if (m_joinButton != null)
        {
            m_joinButton.interactable = false;
        }

        if (a_enable)
        {
            StartCoroutine(WaitForMemberLoadCR());
        }
    }
    

    /// <summary>
    /// Polls once per frame until the guild manager reports local player info, because the role
    /// check needs it.
    /// </summary>
    private System.Collections.IEnumerator WaitForMemberLoadCR()
    {
        while(!EverGuildManager.Instance().HasLocalPlayerInfo)
        {
            yield return null;
        }

        UpdateInviteGroupVisibility();
    }

    private void UpdateInviteGroupVisibility()
    {
        // Players with the MEMBER role never see the invite group; any other role does.
        UIUtils.SetActive(m_inviteGroup, EverGuildManager.Instance().HasLocalPlayerInfo && EverGuildManager.Instance().LocalPlayerInfo.Role != Core.Common.GuildMemberRole.MEMBER);
    }

    public void OnLeftGuild()
    {
        GenericPopupControl.DisplayWindow(null, m_confirmLeaveGuild.Text, GenericPopupControl.ButtonType.YES_NO, ConfirmLeaveGuild, null, true);
    }
    /// <summary>
    /// Does nothing unless InitLocal supplied the menu. The leave call is skipped if the player is
    /// no longer a member, but chat polling is stopped and OnLeaveGuild is raised either way.
    /// </summary>
    private void ConfirmLeaveGuild()
    {
        if (m_menuUI != null)
        {
            if( EverGuildManager.Instance().LocalPlayerIsGuildMember )
            {
                EverGuildManager.Instance().LeaveGuild( EverGuildManager.Instance().LocalGuildInfo.GuildID );
            }
            Platform.Utility.MonoSingleton<ChatManager>.Instance.StopPollingChannel(true);

            if(OnLeaveGuild != null)
            {
                OnLeaveGuild();
            }
        }
    }
    #endregion

    #region Remote Guild Display
    
    private void OnMembersLoaded(List<GuildMemberInfo> a_members)
    {
        m_members = a_members;
        RefreshJoinButtonInteractableState();
    }

    private void RefreshJoinButtonInteractableState()
    {
        if (m_joinButton != null)
        {
            // Stays disabled until a member list has arrived, and also once the count reaches
            // MAX_GUILD_MEMBERS, so a full guild cannot be joined.
            m_joinButton.interactable = m_members != null && m_members.Count < EverGuildManager.MAX_GUILD_MEMBERS;
        }
    }

    private void OnLocalPlayerUpdated()
    {
        UpdateInviteGroupVisibility();
    }

    public void OnJoinGuild()
    {
        EverGuildManager.Instance().GetPlayerRequests(OnGetPlayerRequests);
        // Disabled while the request check is pending, which stops repeated clicks from sending
        // duplicate requests; it stays disabled after a request is sent.
        m_joinButton.interactable = false;
    }

    private void OnGetPlayerRequests(Core.Common.GuildErrorCode a_errorCode, List<GuildInfo> a_guildList)
    {
        // NoRequests is not treated as a failure. Any other code that the manager displays as an
        // error re-enables joining according to the member count and stops here.
        if (a_errorCode != Core.Common.GuildErrorCode.NoRequests && EverGuildManager.Instance().DisplayError(a_errorCode))
        {
            RefreshJoinButtonInteractableState();
            return;
        }

        // If this guild already appears among the player's pending requests, a popup says so
        // instead of requesting again.
        GuildInfo guildInfo = a_guildList == null ? null : a_guildList.Find(x => x.GuildID == m_guildInfo.GuildID);
        if (guildInfo != null)
        {
            GenericPopupControl.DisplayWindow(null, m_alreadyRequestingText.Text, GenericPopupControl.ButtonType.OK, null, null, false);
            RefreshJoinButtonInteractableState();
            return;
        }
        
        EverGuildManager.Instance().RequestMembership(m_guildInfo.GuildID, false, false, false, false);
    }

    private void OnGuildJoined()
    {
        GenericPopupControl.DisplayWindow(null, m_requestSentText.Text, GenericPopupControl.ButtonType.OK, OnClose, null, false);
    }

    #endregion

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // When the event carries back-button data, that data is marked complete before the window
        // closes.
        if(a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        OnClose();
    }

    public void OnClose()
    {
        Destroy(gameObject);
    }
}
