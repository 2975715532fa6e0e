/*
 * Shows the local guild's pending join requests as culled, pooled rows and handles accepting or
 * rejecting them. Refresh asks the guild manager for requests, and its callback rebuilds the
 * request-to-node dictionary and the cull list, keeps only the newest entries up to the cap, sorts
 * them by handle and reports the count. Accept or reject clicks from row panels store the row in
 * m_entryToRemove, broadcast a freeze through OnFreezeEntries and send a membership update. The
 * update's callback either unfreezes on error or removes that row and reports the new count.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;
using Core.Common;
using Core.Client;
using static KIServiceClient;
using Platform.Logging;

public class EverGuildInviteGroup : EverGuildGroup
{
	public static Action<bool> OnFreezeEntries;
	public static Action<int> OnRemainingInvites;

	[SerializeField]
	protected LocalizedText m_totalInviteText;

	[SerializeField]
	private CullToRect m_inviteEntryList;

	[SerializeField]
	protected GuildPendingMemberPanel m_guildPendingMemberPrefab;

	protected CullGameObjectPool m_entryPool;
	/// <summary>
	/// Set when a membership update is sent, read by its response callback, then cleared by
	/// RemoveInvite.
	/// </summary>
	protected GuildPendingMemberPanel m_entryToRemove;

	// Base data to hold our requests with a cull node
	public class PendingMemberCullNodeData : PoolCullNodeData
	{
		protected EverGuildPendingJoinInfo m_data;
		protected EverGuildInviteGroup m_parent;

		// Pending join request displayed in the cull node
		public EverGuildPendingJoinInfo Data { get { return m_data; } }
		public GuildPendingMemberPanel Entry { get; protected set; }

		/// <summary>
		/// Only stores the data; the panel is bound later, when the pool hands out an instance.
		/// </summary>
		public PendingMemberCullNodeData(EverGuildPendingJoinInfo a_data, EverGuildInviteGroup a_parent, CullGameObjectPool a_pool) : base(a_pool)
		{
			m_data = a_data;
			m_parent = a_parent;
		}

		public override bool Contains(object a_data)
		{
			// One side is typed as object, so this is reference equality with the stored request.
			return m_data == a_data;
		}

		public void SetData(EverGuildPendingJoinInfo a_data, EverGuildInviteGroup a_parent)
		{
			m_data = a_data;
			m_parent = a_parent;
			
			Entry = m_instance.GetComponent<GuildPendingMemberPanel>();
			if (Entry != null)
			{
				Entry.RefreshView(m_data, m_parent);
			}
		}

		protected override void GetPoolInstance()
		{
			base.GetPoolInstance();

			// Binds the pooled panel to this request each time the node gets an instance back from
			// the pool.
			if (m_instance != null)
			{
				Entry = m_instance.GetComponent<GuildPendingMemberPanel>();
				if (Entry != null)
				{
					Entry.RefreshView(m_data, m_parent);
				}
			}
		}

		protected override void ReleasePoolInstance()
		{
			// Clears the panel before the instance goes back to the pool so a reused row shows no
			// stale request.
			if (Entry != null)
			{
				Entry.ClearPanel();
				Entry = null;
			}

			base.ReleasePoolInstance();
		}
	}

	// Compares two pending member entries by player handle
	public class GuildMemberComparer : IComparer<PendingMemberCullNodeData>
	{
		public GuildMemberComparer() { }

		public int Compare(PendingMemberCullNodeData lhs, PendingMemberCullNodeData rhs)
		{
			return lhs.Data.PlayerHandle.CompareTo(rhs.Data.PlayerHandle);
		}
	}

	/// <summary>
	/// Keyed by request object; used to skip duplicates while building and to drop a row on
	/// removal.
	/// </summary>
	protected Dictionary<EverGuildPendingJoinInfo, PendingMemberCullNodeData> m_entries = new Dictionary<EverGuildPendingJoinInfo, PendingMemberCullNodeData>();
	protected GuildMemberComparer m_comparer = new GuildMemberComparer();

	bool m_entryButtonsInteractable = true;
	public bool EntryButtonsInteractable { get { return m_entryButtonsInteractable; } }

	protected override void Awake()
	{
		GuildPendingMemberPanel.OnInviteAccepted += OnAcceptInvite;
		GuildPendingMemberPanel.OnRemove += OnInviteRemoved;
		// The pool is parented to this transform; a missing prefab passes null instead of failing
		// here.
		m_entryPool = new CullGameObjectPool(m_guildPendingMemberPrefab != null ? m_guildPendingMemberPrefab.gameObject : null, transform);

		EnableTexts(false);

		base.Awake();
	}

	protected override void OnDestroy()
	{
		GuildPendingMemberPanel.OnInviteAccepted -= OnAcceptInvite;
		GuildPendingMemberPanel.OnRemove -= OnInviteRemoved;

		if (m_entryPool != null)
		{
			m_entryPool.Clear();
		}

		base.OnDestroy();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		StartCoroutine(ScrollToTopCR());
	}

	#region Methods
	public void Refresh()
	{
		RefreshTexts();
		// Texts are refreshed first with the current rows; the list is rebuilt when the request
		// callback arrives.
		EverGuildManager.Instance().GetGuildRequests
		(
			EverGuildManager.Instance().LocalGuildInfo.GuildID,
			RefreshRequests
		);
	}

	private void RefreshRequests(Core.Common.GuildErrorCode a_errorCode, List<GuildPendingJoinInfo> a_requests)
	{
		// NoRequests is handled as an empty list, so the existing list and count are cleared.
		if (a_errorCode == GuildErrorCode.NoRequests)
		{
			a_requests = new List<GuildPendingJoinInfo>();
		}

		// Rows and dictionary are cleared and buttons unfrozen for every response, including
		// errors and a null list.
		m_entries.Clear();
		m_inviteEntryList.Clear();

		// Allow clicking on our entry buttons
		m_entryButtonsInteractable = true;

		// A null list returns here, so the label and OnRemainingInvites keep their previous
		// values.
		if (a_requests == null)
		{
			return;
		}

		// We populate the list with the latest non-removed requests found
		// We will take the last 10 entries available
		bool hasHundredRequests = (a_requests.Count > EverGuildManager.MAX_MEMBER_REQUESTS);
		// Keeps the tail: with MAX_MEMBER_REQUESTS + 3 requests, GetRange starts at index 3 and
		// takes MAX_MEMBER_REQUESTS items, dropping the first three; otherwise the whole list is
		// kept.
		a_requests = a_requests.GetRange(hasHundredRequests ? a_requests.Count - EverGuildManager.MAX_MEMBER_REQUESTS : 0, hasHundredRequests ? EverGuildManager.MAX_MEMBER_REQUESTS : a_requests.Count);

		PendingMemberCullNodeData cullData = null;
		for (int i = 0; i < a_requests.Count; ++i)
		{
			EverGuildPendingJoinInfo info = a_requests[i] as EverGuildPendingJoinInfo;

			// if the node info already exists, skip it
			if (m_entries.TryGetValue(info, out cullData) && cullData != null)
			{
				continue;
			}

			cullData = new PendingMemberCullNodeData(info, this, m_entryPool);
			m_entries.Add(info, cullData);
			m_inviteEntryList.AddCullNode(cullData);
		}

		// Sort by handles
		m_inviteEntryList.SortNodes<PendingMemberCullNodeData>(m_comparer);

		if (OnRemainingInvites != null)
		{
			OnRemainingInvites(m_inviteEntryList.CullNodes.Count());
		}
		RefreshTexts();
	}

	private void RefreshTexts()
	{
		SetCountText(m_totalInviteText, m_inviteEntryList.CullNodes.Count(), EverGuildManager.MAX_MEMBER_REQUESTS);
		EnableTexts(true);
	}

	private void EnableTexts(bool a_enable)
	{
		UIUtils.SetActive(m_totalInviteText, a_enable);
	}

	private void SetAllEntriesInteractable(bool a_interact)
	{
		m_entryButtonsInteractable = a_interact;
		if(OnFreezeEntries != null)
			OnFreezeEntries(m_entryButtonsInteractable);
	}
	#endregion

	#region Callbacks
	/// <summary>
	/// Stores the row and broadcasts a freeze before sending the accept; the freeze lasts until the
	/// response is handled.
	/// </summary>
	public void OnAcceptInvite(GuildPendingMemberPanel a_entryPanel)
	{
		m_entryToRemove = a_entryPanel;
		SetAllEntriesInteractable(false);
		EverGuildManager.Instance().UpdateMembershipRequest
		(
			EverGuildManager.Instance().LocalGuildInfo.GuildID,
			a_entryPanel.Member.PlayerID,
			Core.Common.GuildMembershipAction.ACCEPT,
			OnUpdateMembershipAccept
		);
	}

	private void OnUpdateMembershipAccept(ServiceResponse a_response)
	{
		GuildErrorCode errorCode = EverGuildManager.GetErrorCode(a_response);
		if (EverGuildManager.Instance().DisplayError(errorCode))
		{
			// After AlreadyInGuild, a reject is sent for the same row to clear the request, and
			// rows stay frozen through that second request.
			if (errorCode == GuildErrorCode.AlreadyInGuild)
			{
				OnInviteRemoved(m_entryToRemove);
			}
			else
			{
				SetAllEntriesInteractable(true);
			}
			return;
		}

		Logger.LogStatus(SUBSYSTEM, "UpdateMembershipRequestAccept successful");

		// Send member joined message.
		EverChat.SendMemberJoinedMessage(EverGuildManager.Instance().LocalGuildInfo.MemberChatChannel, m_entryToRemove.Member.PlayerHandle);
		RemoveInvite();
	}

	public void OnInviteRemoved(GuildPendingMemberPanel a_entry)
	{
		m_entryToRemove = a_entry;
		SetAllEntriesInteractable(false);
		EverGuildManager.Instance().UpdateMembershipRequest
		(
			EverGuildManager.Instance().LocalGuildInfo.GuildID,
			a_entry.Member.PlayerID,
			Core.Common.GuildMembershipAction.REJECT,
			OnUpdateMembershipReject
		);
	}

	private void OnUpdateMembershipReject(ServiceResponse a_response)
	{
		// On error the rows are unfrozen and the row stays listed.
		if (EverGuildManager.Instance().DisplayError(EverGuildManager.GetErrorCode(a_response)))
		{
			SetAllEntriesInteractable(true);
			return;
		}

		Logger.LogStatus(SUBSYSTEM, "UpdateMembershipRequestReject successful");

		RemoveInvite();
	}

	void RemoveInvite()
	{
		// Removes the row from the dictionary and the cull list by its Member, then updates the
		// label, the listeners and the member menu.
		m_entries.Remove(m_entryToRemove.Member);
		m_inviteEntryList.RemoveCullNode(m_entryToRemove.Member);
		m_entryToRemove = null;
		RefreshTexts();

		if (OnRemainingInvites != null)
		{
			OnRemainingInvites(m_inviteEntryList.CullNodes.Count());
		}

		GuildMenuMembersUI.Instance.Refresh();
	}
	#endregion

	/// <summary>
	/// Builds a_number default requests and runs them through RefreshRequests as a success, so the
	/// cap, sort and count reporting all apply.
	/// </summary>
	public void CreateFakeRequests(int a_number)
	{
		var requests = new List<GuildPendingJoinInfo>();
		for(int i = 0; i < a_number; ++i)
		{
			var fake = new EverGuildPendingJoinInfo();
			requests.Add(fake);
		}

		RefreshRequests(GuildErrorCode.None, requests);
	}
}
