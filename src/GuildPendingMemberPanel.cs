/*
 * Row for a player's pending request to join the guild, showing avatar, star count, highest level
 * and an activity label. Accept and remove buttons appear only when the local player's role is
 * above plain member. Pressing them raises the static OnInviteAccepted or OnRemove events with
 * this panel, and removal waits for a confirmation popup. All panels follow
 * EverGuildInviteGroup.OnFreezeEntries to switch button interactivity together. RefreshView must
 * run before Refresh, since the button logic reads the parent group it stores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Platform.Login.AuthV1;

public class GuildPendingMemberPanel : PlayerAvatarItem 
{
    public const string SUBSYSTEM = "GuildPendingMemberPanel";

    public static System.Action<GuildPendingMemberPanel> OnInviteAccepted;
    public static System.Action<GuildPendingMemberPanel> OnRemove;
        
    [SerializeField, Header("Ever Guild Member Info")]
    protected Text m_totalStarsText;
    [SerializeField]
    protected Text m_currentLevelText;

    [Header("Button Groups")]
    [SerializeField, Tooltip("Button to turn on if the member has sent an invite to the local user")]
    protected Button m_acceptButton;
    [SerializeField, Tooltip("Button to turn on if the member can be removed")]
    protected Button m_removeButton;
    
    [SerializeField, Tooltip("Text field to populate with text describing how active the user is"), Header("Status")]
    protected LocalizedText m_statusActivity;

    [Header("Messages")]
    [SerializeField, Tooltip("Message to display to confirm the removal of a member")]
    protected LocalizationText m_messageConfirmDelete;

    private EverGuildPendingJoinInfo m_member;
    private KIWrapUser m_user;
    private EverGuildInviteGroup m_parent;

    public EverGuildPendingJoinInfo Member
    {
        get { return m_member; }
    }

    void Awake()
    {
        // Subscribed for the panel's whole lifetime and removed in OnDestroy.
        EverGuildInviteGroup.OnFreezeEntries += SetButtonsInteractable;
    }

    void OnDestroy()
    {
        EverGuildInviteGroup.OnFreezeEntries -= SetButtonsInteractable;
    }

    public void RefreshView(EverGuildPendingJoinInfo a_member, EverGuildInviteGroup a_parent)
    {
        m_member = a_member; 
        m_parent = a_parent;

        // A null request clears the avatar but still runs the refresh below.
        InitializeAvatarItem(m_member == null ? null : m_member.PlayerID);

        Refresh();
    }

    public void ClearPanel()
    {
        Clear();
        EnableAllButtons(false);
    }

    public void Refresh()
    {
        RefreshPortrait();
        
        RefreshButtons();
        RefreshLevelData();
        RefreshStatus();
    }

    private void RefreshButtons()
    {
        // Defaults to MEMBER when local player info has not loaded yet, which hides both buttons.
        Core.Common.GuildMemberRole localRole = Core.Common.GuildMemberRole.MEMBER;
        if (EverGuildManager.Instance().HasLocalPlayerInfo)
        {
            localRole = EverGuildManager.Instance().LocalPlayerInfo.Role;
        }
        
        UIUtils.SetActive(m_acceptButton,   localRole != Core.Common.GuildMemberRole.MEMBER);
        UIUtils.SetActive(m_removeButton,   localRole != Core.Common.GuildMemberRole.MEMBER);

        // Follows the parent's current freeze state, so a panel refreshed during a freeze starts
        // out frozen too.
        SetButtonsInteractable(m_parent.EntryButtonsInteractable);
    }

    public void EnableAllButtons(bool a_enable)
    {
        UIUtils.SetActive(m_acceptButton, a_enable);
        UIUtils.SetActive(m_removeButton, a_enable);
    }
    
    public void SetButtonsInteractable(bool a_interact)
    {
        m_acceptButton.interactable = a_interact;
        m_removeButton.interactable = a_interact;
    }

    private void RefreshLevelData()
    {
        if (Member != null)
        {
            if (m_totalStarsText != null && Member.PlayerData != null)
            {
                m_totalStarsText.text = Member.PlayerData.StarCount.ToString();
            }

            if (m_currentLevelText != null && Member.PlayerData != null)
            {
                m_currentLevelText.text = Member.PlayerData.HighestLevel.ToString();
            }
        }
    }

    private void RefreshStatus()
    {
        if (m_statusActivity != null)
        {
            LocalizationText textToDisplay = null;

            if(Member != null)
            {
                // Age of the last activity in fractional days, measured against UTC now.
                double timeSinceLastActivity = (System.DateTime.UtcNow - Member.LastActivityTime.TryParseUTC()).TotalDays;
                IList<ClientConstants.FriendActivityTier> activityTiers = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.FriendActivityTiers;
                // Tiers are checked in list order, and the first whose DayCutoff exceeds the age
                // wins; the last tier catches anything older. With cutoffs of, say, 1, 7 and 30,
                // an age of 3.5 days picks the second tier and 45 days the last. An empty list or
                // a null member leaves the text null.
                for (int i = 0; i < activityTiers.Count; ++i)
                {
                    ClientConstants.FriendActivityTier tier = activityTiers[i];
                    if (i == activityTiers.Count - 1 || timeSinceLastActivity < tier.DayCutoff)
                    {
                        textToDisplay = tier.TierText;
                        break;
                    }
                }
            }

            m_statusActivity.m_text = textToDisplay;
            m_statusActivity.RefreshText();
        }
    }

    public void OnAcceptInvite()
    {
        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Player accepted request for player " + m_member.PlayerHandle);

        if (GuildPendingMemberPanel.OnInviteAccepted != null)
        {
            GuildPendingMemberPanel.OnInviteAccepted(this);
        }
    }

    public void OnClickRemove()
    {
        KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        // Returns silently when the local user has no valid player handle.
        if (localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
            return;

        L10N.MadlibBlock block = new L10N.MadlibBlock();
        block.AddArg<string>("NAME", Member.PlayerHandle);
        // The player handle fills the NAME argument of the confirmation text. The removal log and
        // the OnRemove event run from the callback handed to the popup, not at the click itself.
        GenericPopupControl.DisplayWindow(null, m_messageConfirmDelete.GetStringWithFormat(block), GenericPopupControl.ButtonType.OK_CANCEL, () =>
        {
            Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Player rejected request for player " + m_member.PlayerHandle);

            if (GuildPendingMemberPanel.OnRemove != null)
            {
                GuildPendingMemberPanel.OnRemove(this);
            }

        }, null, true);
    }
}
