/*
 * Displays one guild member in a pooled row: avatar, star count, highest level, an activity label,
 * and promote, demote and remove buttons whose visibility depends on the viewer's and the member's
 * roles. RefreshView binds the member and the owning group and must run before Refresh, since the
 * role properties and button rules read both. Each button opens a confirmation popup, and
 * confirming raises a static event carrying this panel, which EverGuildMembersGroup handles. The
 * group's static OnFreezeEntries event toggles button interactability on every panel that has run
 * Awake while a request is pending.
 */
using Core.Client;
using Core.Common;
using Platform.Login.AuthV1;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuildMemberPanel : PlayerAvatarItem
{
    public const string SUBSYSTEM = "GuildMemberPanel";

    /// <summary>
    /// Static so the group subscribes once for all panels; each passes the panel itself, whose
    /// Member the group reads.
    /// </summary>
    public static Action<GuildMemberPanel> OnMemberPromoted;
    public static Action<GuildMemberPanel> OnMemberDemoted;
    public static Action<GuildMemberPanel> OnRemove;
    
    #region Attributes

    [SerializeField]
    [Header("Ever Guild Member Info")]
    protected Text  m_totalStarsText;
    
    [SerializeField]
    protected Text m_currentLevelText;

    [SerializeField]
    [Header("Button Groups")]
    [Tooltip("Button to turn on if the member can be removed")]
    protected Button m_removeButton;
    
    [SerializeField]
    [Tooltip("Button to promote a guild member")]
    private Button m_promoteObject;
    
    [SerializeField]
    [Tooltip("Button to demote a guild member")]
    private Button m_demoteObject;

	[SerializeField]
    [Header("Status")]
    [Tooltip("Text field to populate with text describing how active the user is")]
	protected LocalizedText m_statusActivity;

    [SerializeField]
    [Header("Messages")]
    [Tooltip("Message to display to confirm the removal of a member")]
    protected LocalizationText m_messageConfirmDelete;

    [SerializeField]
    private LocalizationText m_promoteTitleText;
    
    [SerializeField]
    private LocalizationText m_promoteBodyText;
    
    [SerializeField]
    private LocalizationText m_demoteTitleText;
    
    [SerializeField]
    private LocalizationText m_demoteBodyText;
    
    private EverGuildMemberInfo     m_member;
    private EverGuildMembersGroup   m_parent;
    #endregion Attributes

    /// <summary>
    /// These dereference m_parent and m_member, so they are valid only after RefreshView.
    /// </summary>
    public bool     IsLocalGuild { get { return m_parent.ViewingLocalGuild; } }
    public bool     IsLeader { get { return m_member.Role == GuildMemberRole.MASTER; } }
    public bool     IsOfficer { get { return m_member.Role == GuildMemberRole.OFFICER; } }
    public bool     IsMember { get { return m_member.Role == GuildMemberRole.MEMBER; } }
    public EverGuildMemberInfo Member { get { return m_member; } }

    private void Awake()
    {
        EverGuildMembersGroup.OnFreezeEntries += SetButtonsInteractable;
    }

    private void OnDestroy()
    {
        EverGuildMembersGroup.OnFreezeEntries -= SetButtonsInteractable;
    }

    /// <summary>
    /// Update the panel to reflect the guild information provided
    /// </summary>
    public void RefreshView(EverGuildMemberInfo a_member, EverGuildMembersGroup a_parent)
    {
        m_member = a_member;
        m_parent = a_parent;

        // The avatar gets a null id when no member is given; Refresh then rebuilds portrait,
        // buttons, level texts and status.
        InitializeAvatarItem(m_member == null ? null : m_member.PlayerID);

        Refresh();
    }

    /// <summary>
    /// Called when the pooled instance is released; hiding the buttons keeps a reused panel from
    /// showing the previous member's options until RefreshButtons runs again.
    /// </summary>
    public void ClearPanel()
    {
        Clear();
        EnableAllButtons(false);
    }

    /// <summary>
    /// Handles updating Portraits and Buttons.  Members cannot be removed if they are the player or leader
    /// </summary>
    public void Refresh()
    {
        RefreshPortrait();
        RefreshButtons();
        RefreshLevelData();
        RefreshStatus();
    }

    /// <summary>
    /// Handles updating the buttons for removing, promoting/demoting
    /// </summary>
    private void RefreshButtons()
    {
        // The viewer's role defaults to MEMBER when there is no local player info, which hides all
        // three buttons below, since each needs a MASTER or OFFICER viewer. In the promote rule &&
        // binds tighter than ||, so a leader sees promote on any officer but on a plain member
        // only while LocalGuildOfficerCount is below MaxGuildOfficers: with a limit of 5 and 5
        // officers, it shows on officers only.
        GuildMemberRole role = GuildMemberRole.MEMBER;
        
        if (EverGuildManager.Instance().HasLocalPlayerInfo)
        {
            role = EverGuildManager.Instance().LocalPlayerInfo.Role;
        }

        // You can only remove a member of your own guild, and they aren't the leader, and not yourself, and you aren't a member
        UIUtils.SetActive(m_removeButton, IsLocalGuild && !IsLeader && EverGuildManager.Instance().LocalPlayerInfo.PlayerID != m_member.PlayerID && (role == GuildMemberRole.MASTER || role == GuildMemberRole.OFFICER));

        // A leader can promote a Guild Member to an officer, or promote an officer to the leader
        // An Officer can promote a Guild Member to an Officier
        // They are a member of Your guild and not the leader
        UIUtils.SetActive(m_promoteObject, IsLocalGuild && !IsLeader &&
            (role == GuildMemberRole.MASTER && (IsOfficer || IsMember && EverGuildManager.Instance().LocalGuildOfficerCount < GameClient.Instance.ClientConstants.MaxGuildOfficers) ||
            role == GuildMemberRole.OFFICER && IsMember));

        // They are a member of your guild and not a base member
        // A Leader can demote Officers and Leaders
        // An Officer can demote Officers but not the leader
        UIUtils.SetActive(m_demoteObject, IsLocalGuild && m_parent.MemberCount > 1 && !IsMember && (role == GuildMemberRole.MASTER || role == GuildMemberRole.OFFICER && !IsLeader));

        // Re-applies the group's freeze flag, so a panel bound while a request is pending comes up
        // frozen.
        SetButtonsInteractable(m_parent.EntryButtonsInteractable);
    }

    /// <summary>
    /// Changes visibility only; interactability is set separately.
    /// </summary>
    public void EnableAllButtons(bool a_enable)
    {
        UIUtils.SetActive(m_promoteObject, a_enable);
        UIUtils.SetActive(m_demoteObject, a_enable);
        UIUtils.SetActive(m_removeButton, a_enable);
    }

    /// <summary>
    /// Handler for the static OnFreezeEntries event; it sets all three buttons, hidden ones
    /// included.
    /// </summary>
    public void SetButtonsInteractable(bool a_interact)
    {
        m_promoteObject.interactable = a_interact;
        m_demoteObject.interactable = a_interact;
        m_removeButton.interactable = a_interact;
    }

    private void RefreshLevelData()
    {
        // Without a member or player data the level texts keep whatever they showed before.
        if (Member == null || Member.PlayerData == null)
        {
            return;
        }

        if (m_totalStarsText != null)
        {
            m_totalStarsText.text = Member.PlayerData.StarCount.ToString();
        }
        if (m_currentLevelText != null)
        {
            m_currentLevelText.text = Member.PlayerData.HighestLevel.ToString();
        }
    }
	
	/// <summary>
	/// Handles updating status
	/// </summary>
	private void RefreshStatus()
	{
        if (m_statusActivity != null)
        {
            LocalizationText tier_text = null;

            if (Member != null)
            {
                // Days since last activity as a fraction, e.g. 36 hours gives 1.5.
                double days = (DateTime.UtcNow - Member.LastActivityTime.TryParseUTC()).TotalDays;

		        IList<ClientConstants.FriendActivityTier> tiers = GameClient.Instance.ClientConstants.FriendActivityTiers;
		        // Tiers are checked in list order and the first whose DayCutoff exceeds the days
		        // wins, so they must be ordered by rising cutoff, and the last tier is taken
		        // regardless. With cutoffs 1, 7 and 30, 3 days picks the second tier and 100 days
		        // falls through to the last. An empty list, or no member, leaves the label text
		        // null.
		        for (int _t = 0; _t < tiers.Count; ++_t)
		        {
			        ClientConstants.FriendActivityTier tier = tiers[_t];

                    if ((long)(_t) == tiers.Count - 1 || days < tier.DayCutoff)
                    {
				        tier_text = tier.TierText;
				        break;
                    }
                }
			}
			// Assigning the text and then calling RefreshText is what updates the label.
			m_statusActivity.m_text = tier_text;
            m_statusActivity.RefreshText();
        }
	}

    public void OnPromote()
    {
        // The rank named in the dialog mirrors the group's promotion rule: MEMBER goes to OFFICER,
        // any other role to MASTER.
        L10N.MadlibBlock args = new L10N.MadlibBlock();
        args.AddArg("NAME", Member.PlayerHandle);

        LocalizationText role_name;

        if (Member.Role == GuildMemberRole.MEMBER)
            role_name = new LocalizationText("GuildRanks", GuildMemberRole.OFFICER.ToString());
        else
            role_name = new LocalizationText("GuildRanks", GuildMemberRole.MASTER.ToString());

        args.AddArg("RANK", role_name.Text);

        // The request is raised only from the YES callback; declining does nothing.
        GenericPopupControl.DisplayWindow(   m_promoteTitleText.Text,
                                        m_promoteBodyText.GetStringWithFormat(args),
                                        GenericPopupControl.ButtonType.YES_NO,
                                        ConfirmPromote,
                                        null, 
                                        true);
    }
    
    /// <summary>
    /// Raises the static event with this panel; the group then freezes the buttons and sends the
    /// role change.
    /// </summary>
    private void ConfirmPromote()
    {
        if (OnMemberPromoted != null)
        {
            OnMemberPromoted(this);
        }
    }

    public void OnDemote()
    {
        L10N.MadlibBlock args = new L10N.MadlibBlock();
        args.AddArg("NAME", Member.PlayerHandle);
        
        LocalizationText role_name;

        // Any non-leader is described as dropping to MEMBER and a leader as dropping to OFFICER,
        // which matches the group for the officers and leaders the demote button appears on.
        if (Member.Role != GuildMemberRole.MASTER)
            role_name = new LocalizationText("GuildRanks", GuildMemberRole.MEMBER.ToString());
        else
            role_name = new LocalizationText("GuildRanks", GuildMemberRole.OFFICER.ToString());

        args.AddArg("RANK", role_name.Text);

        GenericPopupControl.DisplayWindow(   m_demoteTitleText.Text,
                                        m_demoteBodyText.GetStringWithFormat(args),
                                        GenericPopupControl.ButtonType.YES_NO,
                                        ConfirmDemote,
                                        null, 
                                        true);
    }

    private void ConfirmDemote()
    {
        if (OnMemberDemoted != null)
        {
            OnMemberDemoted(this);
        }
    }

    public void OnClickRemove()
    {
		// The remove flow stops silently when the local user has no valid player handle.
		KIWrapLocalUser local_user = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (local_user.playerHandle == null || !local_user.playerHandle.isValidHandle)
        {
            return;
        }

        // The message for confirming removing a guild member
        L10N.MadlibBlock args = new L10N.MadlibBlock();
        args.AddArg("NAME", Member.PlayerHandle);
        // Whether OnRemove has listeners is checked when OK is pressed, not when the dialog opens.
        GenericPopupControl.DisplayWindow(  null,
                                       m_messageConfirmDelete.GetStringWithFormat(args),
                                       GenericPopupControl.ButtonType.OK_CANCEL,
                                       delegate
                                       {
                                           if (OnRemove != null)
                                           {
                                               OnRemove(this);
                                           }
                                       },
                                       null, 
                                       true);
    }
}
