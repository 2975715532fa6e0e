/*
 * Builds and maintains the guild roster view. A member request fills a dictionary and three culled
 * lists, split by role, and their nodes hold pooled GuildMemberPanel instances. Promote, demote
 * and remove requests arrive from the panels' static events. Each handler stores the panel in
 * m_entryToModify, freezes panel buttons through OnFreezeEntries, and calls EverGuildManager. Role
 * changes finish in a response callback, while a removal finishes when
 * GuildManager.OnGuildMemberRemoved fires and reads m_entryToModify, so the freeze is what stops a
 * second request from overwriting it first.
 */
using Core.Client;
using Core.Common;
using Platform;
using Platform.Login.AuthV1;
using Platform.UI;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = Platform.Logging.Logger;

// Group for containing all of the Members
public class EverGuildMembersGroup : EverGuildGroup
{
    /// <summary>
    /// Callback for when the membership list is in the process of having its members temporarily
    /// disabled and re-enabled, such as due to a membership change being processed locally.
    /// </summary>
    public static Action<bool> OnFreezeEntries;

    /// <summary>
    /// Callback for when membership has loaded from the server.
    /// </summary>
    public static Action<List<GuildMemberInfo>> OnMembersLoaded;

//==============================================================================

    #region Properties

    [SerializeField]
    protected GuildMemberPanel  m_guildMemberPanelPrefab;

    /// <summary>
    /// Labels showing each role's count against its limit; Start hides them and RefreshTexts fills
    /// and shows them after a successful load.
    /// </summary>
    [SerializeField]
    protected LocalizedText m_totalLeadersText;
    [SerializeField]
    protected LocalizedText m_totalOfficersText;
    [SerializeField]
    protected LocalizedText m_totalMembersText;

    [SerializeField]
    private LocalizedText m_guildNameText;
    
    /// <summary>
    /// One culled list per role; while the roster is built each member node is added to exactly one
    /// of these, chosen by its role.
    /// </summary>
    [SerializeField]
    private CullToRect m_leaderEntryList;
    
    [SerializeField]
    private CullToRect m_officersEntryList;
    
    [SerializeField]
    private CullToRect m_membersEntryList;

    /// <summary>
    /// Pool of panel instances shared by all three lists, created in Awake from the panel prefab
    /// (or from null when no prefab is set) and cleared in OnDestroy.
    /// </summary>
    protected CullGameObjectPool m_entryPool;

    /// <summary>
    /// The panel whose promote, demote or remove request is pending, and the role a promote or
    /// demote asked for; the response handlers read both, so they must stay unchanged until the
    /// request completes.
    /// </summary>
    protected GuildMemberPanel m_entryToModify;
    protected GuildMemberRole m_changedToRole;

    #endregion Properties


    #region Entry Management

    /// <summary>
    /// Orders nodes by the members' PlayerHandle CompareTo; only the officer and member lists are
    /// sorted with it, so leaders keep the order they were received in.
    /// </summary>
    public class GuildMemberComparer : IComparer<MemberCullNodeData>
    {
        public int Compare(MemberCullNodeData lhs, MemberCullNodeData rhs)
        {
            return lhs.Data.PlayerHandle.CompareTo(rhs.Data.PlayerHandle);
        }
    }

    /// <summary>
    /// Culling node for one member: it keeps the member data for its whole life but holds a panel
    /// only between GetPoolInstance and ReleasePoolInstance, binding the data when it gets one and
    /// clearing the panel when it gives it back.
    /// </summary>
    public class MemberCullNodeData : PoolCullNodeData
    {
        protected EverGuildMemberInfo   m_data;
        protected EverGuildMembersGroup m_parent;

        public MemberCullNodeData(EverGuildMemberInfo a_data, EverGuildMembersGroup a_parent, CullGameObjectPool a_pool) : base(a_pool)
        {
            m_data = a_data;
            m_parent = a_parent;
        }

        public EverGuildMemberInfo Data { get { return m_data; } }
        public GuildMemberPanel Entry { get; protected set; }

        /// <summary>
        /// Reference comparison between the stored member object and the argument, so an equal but
        /// distinct info object does not match.
        /// </summary>
        public override bool Contains(object a_data)
        {
            return m_data == a_data;
        }

        /// <summary>
        /// Rebinds the node and refreshes its panel at once; it reads m_instance directly, so it
        /// expects the node to currently hold a pooled instance.
        /// </summary>
        public void SetData(EverGuildMemberInfo a_data, EverGuildMembersGroup a_parent)
        {
            m_data = a_data;
            m_parent = a_parent;

            Entry = m_instance.GetComponent<GuildMemberPanel>();

            if (Entry != null)
            {
                Entry.RefreshView(m_data, m_parent);
            }
        }

        /// <summary>
        /// Once the base has fetched an instance, its panel is bound to this node's member so a
        /// recycled panel shows the right player.
        /// </summary>
        protected override void GetPoolInstance()
        {
            base.GetPoolInstance();

            if (m_instance != null)
            {
                Entry = m_instance.GetComponent<GuildMemberPanel>();

                if (Entry != null)
                {
                    Entry.RefreshView(m_data, m_parent);
                }
            }
        }

        /// <summary>
        /// The panel is cleared and its buttons hidden before the base returns it to the pool, so a
        /// reused instance does not keep this member's view.
        /// </summary>
        protected override void ReleasePoolInstance()
        {
            if (Entry != null)
            {
                Entry.ClearPanel();
                Entry = null;
            }

            base.ReleasePoolInstance();
        }
    }

    /// <summary>
    /// Maps each member info to its node; used to skip duplicates while building and to find a
    /// member's node on removal.
    /// </summary>
    protected Dictionary<EverGuildMemberInfo, MemberCullNodeData>   m_entries = new Dictionary<EverGuildMemberInfo, MemberCullNodeData>();
    protected GuildMemberComparer m_comparer                                = new GuildMemberComparer();

    /// <summary>
    /// False while showing another guild; panels require it to be true for every management button.
    /// </summary>
    protected bool m_viewingLocalGuild  = true;
    public bool ViewingLocalGuild { get { return m_viewingLocalGuild; } }
    
    /// <summary>
    /// Freeze flag that panels copy in RefreshButtons, so a panel bound during a pending request
    /// comes up frozen too.
    /// </summary>
    private       bool          m_entryButtonsInteractable  = true;
    public  bool EntryButtonsInteractable { get { return m_entryButtonsInteractable; } }

    /// <summary>
    /// Total nodes across all three lists, e.g. 1 + 3 + 10 = 14; panels show demote only when this
    /// is above 1.
    /// </summary>
    public int                  MemberCount { get { return m_membersEntryList.CullNodes.Count() + m_officersEntryList.CullNodes.Count() + m_leaderEntryList.CullNodes.Count(); } }

    #endregion Entry Management

    //=====================================Function Area=========================================================
    
    #region Mono

    protected override void Awake()
    {
        // The panel events are static, so this group handles requests raised by any
        // GuildMemberPanel; the pool is built before base.Awake runs.
        GuildMemberPanel.OnMemberPromoted += OnMemberPromoted;
        GuildMemberPanel.OnMemberDemoted += OnMemberDemoted;
        GuildMemberPanel.OnRemove += OnMemberRemoved;
        GuildManager.OnGuildMemberRemoved += OnGuildMemberRemoved;

        m_entryPool = new CullGameObjectPool(m_guildMemberPanelPrefab != null ? m_guildMemberPanelPrefab.gameObject : null, transform);

        base.Awake();
    }

    private void Start()
    {
        // Counts stay hidden until RefreshTexts runs after the first successful load.
        EnableTexts(false);
    }

    protected override void OnDestroy()
    {
        // Unsubscribing matters because the static events would otherwise keep calling into this
        // destroyed component.
        GuildMemberPanel.OnMemberPromoted -= OnMemberPromoted;
        GuildMemberPanel.OnMemberDemoted -= OnMemberDemoted;
        GuildMemberPanel.OnRemove -= OnMemberRemoved;
        GuildManager.OnGuildMemberRemoved -= OnGuildMemberRemoved;
        
        if (m_entryPool != null)
        {
            m_entryPool.Clear();
        }

        base.OnDestroy();
    }

    #endregion Mono

    /// <summary>
    /// Called when the Guild Members Menu is shown
    /// Refresh the menu with the information for the guild that the menu is going to be displaying
    /// </summary>
    public void Refresh(GuildInfo a_info, bool a_localGuild)
    {
        // Stored before the request so panels bound from the reply know whether to offer
        // management buttons.
        m_viewingLocalGuild = a_localGuild;

        if (m_guildNameText != null)
        {
            m_guildNameText.MadLibs.AddArg("NameofGuild", a_info.Name);
        }

        // Asynchronous; the lists are rebuilt in OnRefreshMembers when the reply arrives.
        EverGuildManager.Instance().GetMembers(a_info.GuildID, OnRefreshMembers);
    }
    
    private void OnRefreshMembers(GuildErrorCode a_errorCode, List<GuildMemberInfo> a_members)
    {
        // Unity's overloaded == is true for a destroyed object, so a reply arriving after the menu
        // is gone is ignored.
        if (this == null)
        {
            return;
        }

        // On any error the previous roster stays as it was.
        if (a_errorCode != GuildErrorCode.None)
        {
            return;
        }

        // Rebuilds from scratch; resetting the freeze flag here means panels bound from now on are
        // interactable.
        m_entries.Clear();
        m_leaderEntryList.Clear();
        m_officersEntryList.Clear();
        m_membersEntryList.Clear();
        m_entryButtonsInteractable = true;
        MemberCullNodeData data = null;

        for (int i = 0; i < a_members.Count; ++i)
        {
            EverGuildMemberInfo member_info = a_members[i] as EverGuildMemberInfo;

            // A member already in the dictionary is skipped, so a duplicate in the reply keeps the
            // first node.
            if (m_entries.TryGetValue(member_info, out data) && data != null)
            {
                continue;
            }

            data = new MemberCullNodeData(member_info, this, m_entryPool);
            m_entries.Add(member_info, data);

            // MASTER goes to the leader list, OFFICER to the officer list, and any other role to
            // the members list.
            if (member_info.Role == GuildMemberRole.MASTER)
            {
                m_leaderEntryList.AddCullNode(data);
            }
            else if(member_info.Role == GuildMemberRole.OFFICER)
            {
                m_officersEntryList.AddCullNode(data);
            }
            else
            {
                m_membersEntryList.AddCullNode(data);
            }
        }
        
        // The leader list is not sorted and keeps received order.
        m_officersEntryList.SortNodes(m_comparer);
        m_membersEntryList.SortNodes(m_comparer);
        
        RefreshTexts();

        // Listeners get the unfiltered server list, including any duplicates skipped above.
        if (OnMembersLoaded != null)
        {
            OnMembersLoaded(a_members);
        }

        StartCoroutine(ScrollToTopCR());
    }

    private void RefreshTexts()
    {
        // The total passed for members counts all roles: 1 leader, 3 officers and 10 members give
        // 14 against MAX_GUILD_MEMBERS, while leaders and officers are set against their own
        // client limits.
        int leader_count = m_leaderEntryList.CullNodes.Count();
        int officer_count = m_officersEntryList.CullNodes.Count();
        int member_count = m_membersEntryList.CullNodes.Count();

        SetCountText(m_totalLeadersText, leader_count, GameClient.Instance.ClientConstants.MaxGuildLeaders);
        SetCountText(m_totalOfficersText, officer_count, GameClient.Instance.ClientConstants.MaxGuildOfficers);
        SetCountText(m_totalMembersText, leader_count + officer_count + member_count, EverGuildManager.MAX_GUILD_MEMBERS);

        EnableTexts(true);
    }

    private void EnableTexts(bool a_enable)
    {
        UIUtils.SetActive(m_totalLeadersText, a_enable);
        UIUtils.SetActive(m_totalOfficersText, a_enable);
        UIUtils.SetActive(m_totalMembersText, a_enable);
    }

    /// <summary>
    /// Stores the flag first so panels that refresh later copy it, then tells every subscribed
    /// panel at once through the static event.
    /// </summary>
    private void SetAllEntriesInteractable(bool a_interact)
    {
        m_entryButtonsInteractable = a_interact;

        if (OnFreezeEntries != null)
        {
            OnFreezeEntries(m_entryButtonsInteractable);
        }
    }

    public void OnMemberPromoted(GuildMemberPanel a_entry)
    {
        m_entryToModify = a_entry;

        SetAllEntriesInteractable(false);
        
        // MEMBER becomes OFFICER and any other role becomes MASTER; the panel's button rules never
        // show promote on a leader.
        if (m_entryToModify.Member.Role == GuildMemberRole.MEMBER)
            m_changedToRole = GuildMemberRole.OFFICER;
        else
            m_changedToRole = GuildMemberRole.MASTER;
        // The request always targets the local guild; the chosen role stays in m_changedToRole for
        // the chat message built in the response.
        EverGuildManager.Instance().SetGuildMemberRole(EverGuildManager.Instance().LocalGuildInfo.GuildID, a_entry.Member.PlayerID, m_changedToRole, OnGuildMemberRolePromoted);
    }

    public void OnMemberDemoted(GuildMemberPanel a_entry)
    {
        m_entryToModify = a_entry;

        SetAllEntriesInteractable(false);
        
        // OFFICER drops to MEMBER and any other role drops to OFFICER; since the panel hides
        // demote on plain members, that other case is a leader.
        if (m_entryToModify.Member.Role == GuildMemberRole.OFFICER)
            m_changedToRole = GuildMemberRole.MEMBER;
        else
            m_changedToRole = GuildMemberRole.OFFICER;
        EverGuildManager.Instance().SetGuildMemberRole(EverGuildManager.Instance().LocalGuildInfo.GuildID, a_entry.Member.PlayerID, m_changedToRole, OnGuildMemberRoleSet);
    }

    /// <summary>
    /// DisplayError returning false is taken as success. On success the buttons stay frozen and the
    /// menu is refreshed; on failure they are unfrozen so the player can try again.
    /// </summary>
    private void OnGuildMemberRolePromoted(KIServiceClient.ServiceResponse a_response)
    {
        if (!EverGuildManager.Instance().DisplayError(EverGuildManager.GetErrorCode(a_response, GuildErrorCode.None)))
        {
            Logger.LogStatus(SUBSYSTEM, "OnGuildMemberRolePromoted successful");
            
            // Localizes the new rank from the GuildRanks table by the role's enum name, e.g.
            // OFFICER, for the promotion message posted to the guild chat channel.
            LocalizationText role_name = new LocalizationText("GuildRanks", m_changedToRole.ToString());
            role_name.GenerateText();

            EverChat.SendMemberPromotedMessage(EverGuildManager.Instance().LocalGuildInfo.MemberChatChannel, m_entryToModify.Member.PlayerHandle, role_name.Text);

            // Cleared only after the member's handle has been read for the message above.
            m_entryToModify = null;

            GuildMenuMembersUI.Instance.Refresh();
        }
        else
        {
            SetAllEntriesInteractable(true);
        }
    }

    /// <summary>
    /// Same flow as the promotion handler, without a chat message.
    /// </summary>
    private void OnGuildMemberRoleSet(KIServiceClient.ServiceResponse a_response)
    {
        if (!EverGuildManager.Instance().DisplayError(EverGuildManager.GetErrorCode(a_response, GuildErrorCode.None)))
        {
            Logger.LogStatus(SUBSYSTEM, "OnGuildMemberRoleSet successful");
            m_entryToModify = null;

            GuildMenuMembersUI.Instance.Refresh();
        }
        else
        {
            SetAllEntriesInteractable(true);
        }
    }

    public void OnMemberRemoved(GuildMemberPanel a_entry)
    {
        m_entryToModify = a_entry;

        SetAllEntriesInteractable(false);

        Logger.LogStatus(SUBSYSTEM, "Removing guild member " + a_entry.Member.PlayerHandle);

        // No callback is passed; completion arrives through GuildManager.OnGuildMemberRemoved,
        // handled below, which needs m_entryToModify still set.
        EverGuildManager.Instance().RemoveGuildMember(EverGuildManager.Instance().LocalGuildInfo.GuildID, a_entry.Member.PlayerID, false, false, false, false, false, false);
    }

    private void OnGuildMemberRemoved()
    {
        // Relies on m_entryToModify from OnMemberRemoved and on that member still being in
        // m_entries; the node is taken out of the list matching the member's current role.
        MemberCullNodeData data = m_entries[m_entryToModify.Member];

        if (m_entryToModify.IsLeader)
        {
            // Leaders are not expected here, and for them only an error is logged.
            Logger.LogError(SUBSYSTEM, "Trying to remove leader!");
        }
        else if (m_entryToModify.IsOfficer)
        {
            m_officersEntryList.RemoveCullNode(data);
        }
        else
        {
            m_membersEntryList.RemoveCullNode(data);
        }

        m_entries.Remove(m_entryToModify.Member);
        m_entryToModify = null;

        // Counts are recomputed straight away from the remaining nodes, before the menu refresh.
        RefreshTexts();

        GuildMenuMembersUI.Instance.Refresh();
    }
}
