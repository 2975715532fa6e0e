/*
 * Shows a daily reward popup and closes it. Show activates the popup and fills the localized
 * reward line for the given 1-based day from the ladder. It then creates one entry from the prefab
 * per ladder item, marking earlier days collected and the current day active. Hide raises
 * m_closeCallback and then deactivates the object. A back-button event registered in Start and
 * removed in OnDestroy calls Hide while the popup is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Logger = Platform.Logging.Logger;

public class DailyRewardDisplay : MonoBehaviour
{
    public delegate void Callback();
    /// <summary>
    /// Raised by Hide before the popup is deactivated.
    /// </summary>
    public event Callback m_closeCallback;

    #region Vars
    [SerializeField]
    private GameObject m_dailyRewardEntryPrefab;
    [SerializeField]
    private Transform m_dailyRewardEntryParent;
    [SerializeField]
    private LocalizedText m_rewardText;
    #endregion

    #region Functions
    public void Show(int a_day, List<DailyRewardManager.RewardDisplayData> a_ladder)
    {
        gameObject.SetActive(true);

        if (a_ladder == null)
        {
            return;
        }

        // a_day is 1-based and must be between 1 and the ladder's Count or the indexer throws; day
        // 3 reads index 2.
        int dayIndex = a_day - 1;
        DailyRewardManager.RewardDisplayData rewardData = a_ladder[dayIndex];
        if (rewardData != null && rewardData.m_displayData != null)
        {
            m_rewardText.m_madLibs.AddArg("Day", a_day);
            // A quantity of 5 gives the reward text "5 " followed by the name; a quantity of 1 or
            // less gives the name alone.
            if (rewardData.m_displayData.Quantity > 1)
            {
                m_rewardText.m_madLibs.AddArg("Reward", rewardData.m_displayData.Quantity + " " + rewardData.m_displayData.Name);
            }
            else
            {
                m_rewardText.m_madLibs.AddArg("Reward", rewardData.m_displayData.Name);
            }
            m_rewardText.RefreshText();
        }

        if (m_dailyRewardEntryPrefab == null)
        {
            Logger.LogError("DailyRewardDisplay", "Daily Reward Entry Prefab is null");
            return;
        }

        // Entries are appended under m_dailyRewardEntryParent; existing children there are not
        // removed here.
        for (int i = 0; i < a_ladder.Count; ++i)
        {
            GameObject entryObj = Instantiate(m_dailyRewardEntryPrefab);
            if (entryObj == null)
            {
                Logger.LogError("DailyRewardDisplay", "Unable to create object using - " + m_dailyRewardEntryPrefab);
                // break stops building the rest of the ladder after the first failure.
                break;
            }

            DailyRewardEntry entry = entryObj.GetComponent<DailyRewardEntry>();
            if (entry == null)
            {
                Logger.LogError("DailyRewardDisplay", "Unable to get DailyRewardEntry on - " + entryObj);
                Destroy(entryObj);
                break;
            }

            EverUIUtils.SetParent(entry.GetComponent<RectTransform>(), m_dailyRewardEntryParent, -1, true);

            DailyRewardManager.RewardDisplayData displayData = a_ladder[i];
            // For day 3, indexes 0 and 1 are collected, index 2 is active and later indexes are
            // neither.
            bool bCollected = i < dayIndex;
            bool bActive = i == dayIndex;

            entry.SetReward(displayData, bCollected, bActive);
        }
    }

    public void Hide()
    {
        if (m_closeCallback != null)
        {
            m_closeCallback();
        }

        gameObject.SetActive(false);
    }
    #endregion

    #region Events

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Only a shown popup reacts; while hidden it leaves the event data untouched.
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            // Marks the back-button event as handled before closing.
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }

        Hide();
    }

    #endregion

    #region Unity Interface
    private void OnDestroy()
    {
        if (GameClient.HasInstance)
        {
            // Guarded by HasInstance, unlike a direct Instance access.
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    private void Start()
    {
        if (GameClient.HasInstance)
        {
            GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }
    #endregion
}
