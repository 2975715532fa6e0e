/*
 * Shows one guild point reward tier: the icon, points needed, reward quantity, a completed marker
 * and tooltip text, all taken from the tier passed to RefreshView.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildPointRewardEntry : MonoBehaviour 
{
    [SerializeField]
    private Text m_pointText;

    [SerializeField]
    private Text m_rewardAmountText;

    [SerializeField]
    private RawImage m_rewardAvatar;

    [SerializeField]
    private GameObject m_completedObject;

    [SerializeField]
    private TooltipControl m_toolip;

    private GuildPointTemplate.RewardTier m_data;

    public void RefreshView(GuildPointTemplate.RewardTier a_data)
    {
        m_data = a_data;
        RefreshView();
    }

    /// <summary>
    /// Redraws from the stored tier, so it needs an earlier RefreshView(tier) call to have supplied
    /// one.
    /// </summary>
    public void RefreshView()
    {
        if (m_rewardAvatar != null)
        {
            m_rewardAvatar.texture = m_data.Reward.DisplayIcon;
        }

        if (m_pointText != null)
        {
            m_pointText.text = m_data.PointsNeeded.ToString();
        }

        if (m_rewardAmountText != null)
        {
            m_rewardAmountText.text = m_data.Reward.Quantity.ToString();
        }

        // The marker shows once the local guild's score reaches the tier. With PointsNeeded 500, a
        // score of 500 shows it and a score of 499 hides it.
        UIUtils.SetActive(m_completedObject, (EverGuildManager.Instance().LocalGuildInfo.Score >= m_data.PointsNeeded));
    }

    public void SetTooltipInfo(bool a_left)
    {
        if (m_toolip != null)
        {
            m_toolip.ToolTipInfo.SetDescription(m_data.RewardDescription);
            // Left pairs a bottom-left display corner with a bottom-right pivot, and right uses
            // the mirrored pair.
            m_toolip.ToolTipInfo.DisplayCorner = (a_left) ? RectTransform_Extension.Corner.BottomLeft : RectTransform_Extension.Corner.BottomRight;
            m_toolip.ToolTipInfo.PivotLocation = (a_left) ? RectTransform_Extension.Pivot.BottomRight : RectTransform_Extension.Pivot.BottomLeft;
        }
    }

    private void ImageLoaded(Texture2D a_image)
    {
        if (m_rewardAvatar != null)
        {
            m_rewardAvatar.enabled = true;
            m_rewardAvatar.texture = a_image;
        }
    }
}
