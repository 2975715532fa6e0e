/*
 * Shows an alert marker on the leaderboard tab while the mailbox holds guild event reward
 * messages. It rechecks when a guild event reward is added and hides when the leaderboard tab
 * opens. Both static event handlers are detached on destroy.
 */
using UnityEngine;

public class LeaderboardTabAlert : MonoBehaviour
{
    [Tooltip("Anchor of the alert")]
    [SerializeField] private GameObject m_alertAnchor;

    public void EnableAlert(bool a_enable)
    {
        UIUtils.SetActive(m_alertAnchor, a_enable);
    }

    void Start()
    {
        EverMailFactory.OnGuildEventRewardAdded += OnGuildReward;
        GuildMenuLeaderboardView.OnLeaderboardTabOpened += DisableAlert;

        CheckAlertStatus();
    }

    void OnDestroy()
    {
        // The events are static, so unsubscribing stops them from calling this component after it
        // is destroyed.
        EverMailFactory.OnGuildEventRewardAdded -= OnGuildReward;
        GuildMenuLeaderboardView.OnLeaderboardTabOpened -= DisableAlert;
    }

    private void CheckAlertStatus()
    {
        bool enable = false;
        enable |= EverMailboxManager.Instance.GuildEventRewardMessages.Count > 0;

        EnableAlert(enable);
    }

    private void DisableAlert()
    {
        EnableAlert(false);
    }

    private void OnGuildReward()
    {
        CheckAlertStatus();
    }
}
