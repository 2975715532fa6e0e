/*
 * Fills one leaderboard row from a score: the rank, highest level and star count as text. A
 * highlight appears only when the score's player handle equals the local player's. The avatar
 * comes from the score's user through the base class.
 */
using Platform;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

internal class LeaderBoardPlayerEntry : PlayerAvatarItem
{
    [SerializeField] private Text m_rankText;
    [SerializeField] private Text m_ascensionText;
    [SerializeField] private Text m_stageText;

    [SerializeField] private GameObject m_localPlayerHighlight;

    public void Initialize(EverLeaderboardScore a_score)
    {
        m_rankText.text = a_score.Rank.ToString();
        m_stageText.text = a_score.HighestLevel.ToString();
        m_ascensionText.text = a_score.Stars.ToString();

        if (MonoSingleton<EverUserManager>.Instance.LocalPlayerHandle == a_score.PlayerHandle)
        {
            m_localPlayerHighlight.SetActive(true);
        }
        else
        {
            m_localPlayerHighlight.SetActive(false);
        }

        InitializeAvatarItem(a_score == null ? null : a_score.KIWrapUser);
    }
}
