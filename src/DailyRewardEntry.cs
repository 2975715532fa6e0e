/*
 * Fills one day's tile in the daily reward ladder in one of two layouts. The active layout shows
 * the real icon and count and hides the collected overlay. The base layout shows the mystery
 * sprite or the real icon and shows the collected overlay only for days already claimed.
 * Quantities of 1 or less show no count text.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardEntry : MonoBehaviour
{
    #region Vars
    [SerializeField]
    private Transform m_baseIconParent;
    [SerializeField]
    private Image m_baseIcon;
    [SerializeField]
    private Text m_baseCount;
    [SerializeField]
    private Transform m_alreadyCollectedParent;
    [SerializeField]
    private Transform m_activeIconParent;
    [SerializeField]
    private Image m_activeIcon;
    [SerializeField]
    private Text m_activeCount;
    [SerializeField]
    private Sprite m_mysteryImage;
    #endregion

    #region Functions
    public void SetReward(DailyRewardManager.RewardDisplayData a_rewardData, bool a_alreadyCollected, bool a_active)
    {
        if (a_rewardData == null)
        {
            return;
        }

        // The two parents are toggled opposite each other, so exactly one icon layout is visible.
        if (a_active)
        {
            // currently active, hide base icon/count
            m_baseIconParent.gameObject.SetActive(false);
            m_activeIconParent.gameObject.SetActive(true);

            m_alreadyCollectedParent.gameObject.SetActive(false);

            m_activeIcon.sprite = a_rewardData.m_displayData.GetIcon();
            // Quantity 3 shows "3"; quantity 1 or 0 shows an empty label.
            m_activeCount.text = a_rewardData.m_displayData.Quantity <= 1 ? string.Empty : a_rewardData.m_displayData.Quantity.ToString();
        }
        else
        {
            // a entry that is not active so show our base icon/count info
            m_baseIconParent.gameObject.SetActive(true);
            m_activeIconParent.gameObject.SetActive(false);

            // Drawn over the base icon only for days before the current one.
            m_alreadyCollectedParent.gameObject.SetActive(a_alreadyCollected);

            Sprite iconSprite;
            // a reward we're suppose to hide (show mysterious box)
            if (a_rewardData.m_useMysteryImage)
            {
                iconSprite = m_mysteryImage;
            }
            else
            {
                iconSprite = a_rewardData.m_displayData.GetIcon();
            }

            m_baseIcon.sprite = iconSprite;
            m_baseCount.text = a_rewardData.m_displayData.Quantity <= 1 ? string.Empty : a_rewardData.m_displayData.Quantity.ToString();
        }
    }
    #endregion
}
