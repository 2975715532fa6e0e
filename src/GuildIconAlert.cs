using UnityEngine;

/// <summary>
/// Shows the guild icon badge when any of these is true: the guild menu is unseen, chat has unseen
/// messages, there are event rewards, or there are join requests to act on.
/// </summary>
public class GuildIconAlert : MonoBehaviour
{
	[Tooltip("Anchor of the alert")]
	[SerializeField]
	private GameObject m_alertAnchor;

	private int m_pendingRequestsCount = 0;

	public void EnableAlert(bool a_enable)
	{
		UIUtils.SetActive (m_alertAnchor, a_enable);
	}

	/// <summary>
	/// Every subscription here is removed in OnDestroy. Both lists must stay in step.
	/// </summary>
	private void Start()
	{
		ChatManager.OnUpdatedMessages += OnUpdatedMessages;
		GuildMenuUI.OnGuildMenuClosed += OnUpdatedMessages;

		EverMailFactory.OnGuildEventRewardAdded += OnGuildReward;
		Core.Client.GuildManager.OnPendingRequestsRemaining += OnPendingRequests;
		EverGuildInviteGroup.OnRemainingInvites += OnPendingRequests;

		GuildSetupUI.OnGuildSetupOpened += CheckAlertStatus;
		CheckAlertStatus ();
	}

	private void OnDestroy()
	{
		ChatManager.OnUpdatedMessages -= OnUpdatedMessages;
		GuildMenuUI.OnGuildMenuClosed -= OnUpdatedMessages;
		
		EverMailFactory.OnGuildEventRewardAdded -= OnGuildReward;
		Core.Client.GuildManager.OnPendingRequestsRemaining -= OnPendingRequests;
		EverGuildInviteGroup.OnRemainingInvites -= OnPendingRequests;

		GuildSetupUI.OnGuildSetupOpened -= CheckAlertStatus;
	}

	// Main function
	private void CheckAlertStatus()
	{
		bool hasUnseenMessages = false;

		// unseen guild menu
		hasUnseenMessages |= GuildPersistManager.Instance.GuildData != null && !GuildPersistManager.Instance.GuildData.SeenGuildMenu;

		// unseen chat messages
		if (ChatManager.HasInstance)
		{
			hasUnseenMessages |= ChatManager.Instance.UnseenMesages > 0;
		}

		// event rewards
		hasUnseenMessages |= (EverMailboxManager.Instance.GuildEventRewardMessages.Count > 0);

		// pending requests
		hasUnseenMessages |= (m_pendingRequestsCount > 0);

		EnableAlert(hasUnseenMessages);
	}

	private void OnUpdatedMessages()
	{
		CheckAlertStatus ();
	}

	private void OnGuildReward()
	{
		CheckAlertStatus ();
	}

	private void OnPendingRequests(int a_count)
	{
		// Refreshes are deferred in the pending-join branch until the member list comes back.
		bool refreshed = true;

		// Having a member info determines if we are actively in a guild or only pending join.
		// If we are not actively in a guild (having our pending join request),
		// then zero pending requests as we cannot accept them anyways.
		m_pendingRequestsCount = 0;
		if (EverGuildManager.Instance().LocalPlayerInfo != null)
		{
			// we are an officer or master so we will see the number of pending requests which we can act upon
			if (EverGuildManager.Instance().LocalPlayerInfo.Role != Core.Common.GuildMemberRole.MEMBER)
			{
				m_pendingRequestsCount = a_count;
			}
		}

		// Only display alert if we are pending join to a guild.
		// We need to determine if it was refused or we are accepted as a member.
		else if (EverGuildManager.Instance().LocalGuildInfo != null)
		{
			refreshed = false;

			m_pendingRequestsCount = a_count;
			// Fetching members updates LocalPlayerInfo, which shows whether this player's own
			// request was accepted or refused.
			EverGuildManager.Instance().GetMembers
			(
				EverGuildManager.Instance().LocalGuildInfo.GuildID,
				OnReceiveMembers
			);
		}

		if (refreshed)
			CheckAlertStatus();
	}

	private void OnReceiveMembers(Core.Common.GuildErrorCode a_code, System.Collections.Generic.List<GuildMemberInfo> a_members)
	{
		// we are a plain member so there are no pending requests we can act upon
		if (EverGuildManager.Instance().LocalPlayerInfo != null &&
			EverGuildManager.Instance().LocalPlayerInfo.Role == Core.Common.GuildMemberRole.MEMBER)
		{
			// Once the player is accepted as a plain member, the request count is cleared.
			m_pendingRequestsCount = 0;
		}

		CheckAlertStatus();
	}
}
