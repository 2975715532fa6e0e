/*
 * Draws one achievement row and handles its clicks. Create instantiates the cached prefab and
 * registers it with the culling parent. Init stores the mission arc, and UpdatePanel then sets the
 * text, icons, progress bar, materials and button label for one of three states: reward pending,
 * completed or ongoing. Clicking the button collects a pending reward, shows a reward popup and
 * calls DataChange so the owning list rebuilds; other clicks open the achievement detail popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Platform.MissionSystem;

public class AchievementsPanel : MonoBehaviour{
    #region variables
    
    [Header("Internal References")]
    [SerializeField]
    private Button m_button;

    [SerializeField]
    private Text m_nameText;
    [SerializeField]
    private Text m_amountText;
    [SerializeField]
    private Text m_buttonText;

    [SerializeField]
    private Image m_achievementImage;
    [SerializeField]
    private Image m_rewardImage;
    [SerializeField]
    private Image m_checkIcon;
    [SerializeField]
    private Image m_percentFillImage;
    [SerializeField]
    private Image m_backgroundImage;
    
    [Header("External")]
    [SerializeField]
    private Material m_buttonActiveMaterial;
    [SerializeField]
    private Material m_buttonInactiveMaterial;
    [SerializeField]
    private Material m_backgroundCompleteMaterial;
    [SerializeField]
    private Material m_backgroundOngoingMaterial;
    [SerializeField]
    private Material m_backgroundCollectMaterial;

    [SerializeField]
    private LocalizationText m_buttonCollectText;
    [SerializeField]
    private LocalizationText m_buttonOngoingText;
    [SerializeField]
    private LocalizationText m_buttonCompleteText;
    
    [SerializeField]
    private GameObject m_buttonCompleteAnchor;
    
    [SerializeField]
    private LocalizationText m_rewardAmountText;
    
    public SpecificSoundGroup m_CollectSound;
    public SpecificSoundGroup m_OngoingSound;

    public Action DataChange;

    [NonSerialized]
    private EverClickerMissionInstance m_achievementData;

    #endregion

    #region methods
    
    public static AchievementsPanel Create(CullToRect parent, GameObject a_panelPrefabCache){
        GameObject go = Instantiate(a_panelPrefabCache);
        AchievementsPanel achievementPanel = go.GetComponent<AchievementsPanel>();
        // The panel is not parented directly; it is handed to the CullToRect as a cull node built
        // around the new instance.
        ObjectCullNodeData cullData = new ObjectCullNodeData(go);
        cullData.SetCullState(true);
        parent.AddCullNode(cullData);
        return achievementPanel;
    }

    public void Init(EverClickerMissionInstance a_achievementData){
        // Init must run before any click handler, since every handler reads m_achievementData.
        m_achievementData = a_achievementData;
        UpdatePanel();
    }

    void UpdatePanel(){
        if (m_nameText != null){
            m_nameText.text = m_achievementData.ActiveMissionProgress.mission.displayName.Text;
        }
        
        if (m_achievementImage != null){
            m_achievementImage.sprite = m_achievementData.missionArc.m_pAsset.icon;
        }
        
        // A pending reward takes priority over completion: an arc that is complete but still holds
        // its reward counts as collectable, not completed, so at most one of the two flags is
        // true.
        bool completed = m_achievementData.IsCompleted() && !m_achievementData.AchievementAwardPending;
        bool isCollectable = m_achievementData.AchievementAwardPending;
        
        if (completed){
            // Completed rows show the arc's name, overwriting the mission name set above.
            m_nameText.text = m_achievementData.missionArc.m_pAsset.displayName.Text;
            if (m_buttonCompleteAnchor != null){
                m_buttonCompleteAnchor.SetActive(true);
            }
        }else{
            if (m_buttonCompleteAnchor != null){
                m_buttonCompleteAnchor.SetActive(false);
            }
        }

        if (m_rewardImage != null){
            if (completed){
                m_rewardImage.enabled = false;
            }else{
                m_rewardImage.enabled = true;
                m_rewardImage.sprite = m_achievementData.ActiveMissionProgress.mission.icon;
            }
        }

        if (m_amountText != null){
            if (completed){
                m_amountText.enabled = false;
            }else{
                m_amountText.enabled = true;
                // The active mission is cast to EverClickerMission here and in Collect to read
                // RewardCount and m_RewardSuffix.
                EverClickerMission mission = (EverClickerMission)m_achievementData.ActiveMissionProgress.mission;
                L10N.MadlibBlock madlib = new L10N.MadlibBlock();
                madlib.AddArg("COUNT", mission.RewardCount);
                madlib.AddArg("SUFFIX", mission.m_RewardSuffix);
                m_amountText.text = m_rewardAmountText.GetStringWithFormat(madlib);
            }
        }

        // progress fill bar
        float percent = !completed && !isCollectable? m_achievementData.PercentComplete : 1;
        
        m_percentFillImage.fillAmount = percent;
        // The colour runs from red to yellow over the first half and from yellow to green over the
        // second. So 0.25 is halfway between red and yellow, 0.75 is halfway between yellow and
        // green, and 1 is full green.
        if (percent > 0.5f){
            m_percentFillImage.color = Color.Lerp(Color.yellow, Color.green, (percent - 0.5f)*2);
        }else{
            m_percentFillImage.color = Color.Lerp(Color.red, Color.yellow, percent*2);
        }
        
        if (m_checkIcon != null){
            m_checkIcon.enabled = completed;
        }
        
        if (m_backgroundImage != null){
            if (completed){
                m_backgroundImage.material = m_backgroundCompleteMaterial;    
            }else if (isCollectable){
                m_backgroundImage.material = m_backgroundCollectMaterial;
            }else{
                m_backgroundImage.material = m_backgroundOngoingMaterial;
            }
        }
        
        // Both collectable and completed rows get the active button material, although only a
        // pending reward makes the button collect.
        if (m_button != null && m_button.image != null){
            if (completed || isCollectable){
                m_button.image.material = m_buttonActiveMaterial;
            }else{
                m_button.image.material = m_buttonInactiveMaterial;
            }
        }
        if(m_buttonText != null){
            if (completed){
                m_buttonText.text = m_buttonCompleteText.Text;
                // Only the complete label is recentred; the other states keep the text's authored
                // position.
                m_buttonText.rectTransform.anchoredPosition = Vector2.zero;
            }else if (isCollectable){
                m_buttonText.text = m_buttonCollectText.Text;
            }else{
                m_buttonText.text = m_buttonOngoingText.Text;
            }
        }
    }
    
    private void Collect(){
        // Re-checks the pending flag, so a click on a row that no longer holds a reward does
        // nothing.
        if (m_achievementData.AchievementAwardPending){
            if (m_CollectSound != null){
                m_CollectSound.Play();
            }
            // The exit button stays disabled until the reward popup's OK button runs
            // SetExitButtonInteractable.
            Achievements.Instance.SetExitButtonNonInteractive();
            L10N.MadlibBlock block = new L10N.MadlibBlock();
            EverClickerMission mission = (EverClickerMission)m_achievementData.ActiveMissionProgress.mission;
            block.AddArg("COUNT", mission.RewardCount);
            block.AddArg("SUFFIX", mission.m_RewardSuffix);
            GenericPopupControl.DisplayWindow(
                null,
                mission.RewardDescription.GetStringWithFormat(block),
                GenericPopupControl.ButtonType.OK,
                SetExitButtonInteractable
                ); 
            // The reward is collected and the list rebuilt right after the popup opens, not when
            // the popup is dismissed.
            m_achievementData.CollectReward();
            DataChange();
        }
    }

    public void SetExitButtonInteractable(){
        Achievements.Instance.SetExitButtonInteractive();
    }
    
    private void ShowAchievementPopup(){
        if (Achievements.Instance != null){
            if (m_OngoingSound != null){
                m_OngoingSound.Play();
            }
            // The popup is parented beside the achievements screen and then initialised through
            // its own singleton.
            AchievementPopup.Create(Achievements.Instance.transform.parent);
            AchievementPopup.Instance.Init(m_achievementData);    
        }
    }
    
    public void OnButtonClick(){
        if (m_achievementData.AchievementAwardPending){
            Collect();
        }else{
            ShowAchievementPopup();
        }
    }
    
    public void OnBackgroundClick(){
        ShowAchievementPopup();
    }

    void OnDestroy(){
        // Clearing the callback releases this panel's reference to the owning screen's
        // OnDataChange.
        DataChange = null;
    }

    #endregion
}
