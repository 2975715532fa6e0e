using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ZenvaTor;

/// <summary> A panel showing a reward tier: its icon, the reward amount
/// and the kills required to earn it. </summary>
public class TimeGateRewardTier : MonoBehaviour
{    
    public const string SUBSYSTEM = "TimeGateRewardTier";
    #region PUBLIC_VARS
    
    #endregion //PUBLIC_VARS

    #region PRIVATE_VARS
    
    [SerializeField] private Image m_Image;
    [SerializeField] private Text m_amount;
    [SerializeField] private Text m_killsRequired;
    [SerializeField] private GameObject m_checkMark;
    [SerializeField] private GameObject m_collectFrame;
    [SerializeField] private GameObject m_failedFrame;

    public System.Action<TimeGateRewardTier> OnRewardClickedEvent;
    
    private TimeGateInstance m_timeGate;
    private TimeGateRewardData.RewardProgress m_rewardProgress;
    #endregion //PRIVATE_VARS

    #region PROPERTIES

    public TimeGateRewardData.RewardProgress RewardProgress { get { return m_rewardProgress; } }
    #endregion //PROPERTIES
    
    #region MONOBEHAVIOUR_METHODS       

    /// <summary> Creates the TimeGateRewardTier object from the given prefab. </summary>
    /// <param name="parent"></param>
    /// <param name="a_prefab"></param>
    /// <returns></returns>
    public static TimeGateRewardTier Create(Transform parent, GameObject a_prefab)
    {
        GameObject obj = Instantiate(a_prefab);
        TimeGateRewardTier panel = obj.GetComponent<TimeGateRewardTier>();
        EverUIUtils.SetParent(panel.GetComponent<RectTransform>(), parent);
        return panel;
    }
    
    void OnDestroy()
    {

    }    
    #endregion //MONOBEHAVIOUR_METHODS

    /// <summary>
    /// Updates the text within a localized text object by a specified string key
    /// </summary>
    /// <param name="a_field">The localized text field to be updated</param>
    /// <param name="a_key">The key for the madlib of the localized text field to update</param>
    /// <param name="a_text">The string to insert into the madlib for this localized text field</param>
    private void UpdateLocalizedText(LocalizedText a_field, string a_key, string a_text)
    {
        a_field.m_madLibs.AddArg(a_key, a_text);
        a_field.RefreshText();
    }
    
    public void Init(TimeGateRewardData.RewardProgress rp, TimeGateInstance a_timeGate, bool a_collect)
    {
        m_timeGate = a_timeGate;
        m_rewardProgress = rp;
        // Only the first display entry is used, so the list must hold at least one entry.
        List<CommonDisplayData> display = m_timeGate.GetRewardDisplayData(rp.m_reward);
        m_Image.sprite = display[0].GetIcon();
        m_amount.text = rp.m_reward.m_quantity.ToString();
        m_killsRequired.text = rp.m_killsRequired.ToString();
        // A reward is earned once kills reach the requirement; with a requirement of 50, 50 kills
        // earns it and 49 does not.
        if (a_timeGate.TotalKillsAcquired >= rp.m_killsRequired)
        {
            // When collecting, earned tiers show the collect frame and unearned ones the failed
            // frame; otherwise only earned tiers get a check mark.
            if (a_collect)
                m_collectFrame.SetActive(true);
            else
                m_checkMark.SetActive(true);
        }
        else if (a_collect)
        {
            m_failedFrame.SetActive(true);
        }
    }

    public void OnRewardClicked()
    {
        if (OnRewardClickedEvent != null)
            OnRewardClickedEvent(this);
    }
}
