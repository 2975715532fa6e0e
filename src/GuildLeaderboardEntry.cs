/*
 * Leaderboard row showing a guild member's earned guild points and avatar, with an optional rank
 * number.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildLeaderboardEntry : PlayerAvatarItem
{
	[SerializeField]
	private Text m_rankPositionText;

	[SerializeField]
	private Text m_playerPointsText;

	private EverGuildMemberInfo m_member;

	public void RefreshView(EverGuildMemberInfo a_member)
	{
		m_member = a_member;

		if (m_playerPointsText != null)
		{
			m_playerPointsText.text = m_member.PlayerData.EarnedGuildPoints.ToString();
		}

		// Rank stays hidden after each refresh until SetRankPosition is called for this row.
		UIUtils.SetActive(m_rankPositionText, false);

		InitializeAvatarItem(m_member.PlayerID);
	}

	public void SetRankPosition(int a_rank)
	{
		if (m_rankPositionText != null)
		{
			m_rankPositionText.text = a_rank.ToString();
		}
		
		UIUtils.SetActive(m_rankPositionText, true);
	}
}
