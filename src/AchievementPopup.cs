/*
 * Shows one mission's details in a popup: name, description, progress as abbreviated
 * complete/total, reward amount and icon. Create keeps a single static instance, making one from
 * the asset factory only when none exists, and reparents it; Init fills the assigned fields from a
 * mission instance. The popup closes by destroying itself, either on the exit click or on the
 * back-button event it listens for between Start and OnDestroy.
 */
using Platform.MissionSystem;
using UnityEngine;
using UnityEngine.UI;

public class AchievementPopup : MonoBehaviour
{
    const int ACHEIVEMENT_POPUP_TID = 431551329;

    [SerializeField] protected Text m_name;
    [SerializeField] protected Text m_description;
    [SerializeField] protected Text m_progress;
    [SerializeField] protected Text m_reward;
    [SerializeField] protected Text m_rewardAmount;
    [SerializeField] protected Image m_rewardIcon;
    [SerializeField] protected Button m_exitButton;

    /// <summary>
    /// Shared instance from Create; once the popup is destroyed, Unity's null comparison treats it
    /// as null, so the next Create builds a new one.
    /// </summary>
    static AchievementPopup m_instance;

    public static AchievementPopup Instance
    {
        get
        {
            return m_instance;
        }
    }

    //we do this so that we don't IFDEF in a public prefab (or ommit a prefab reference)
    //which is cleaner in this regard, though it is inconvienct when eg, teh instantiating class is avaiable in the inspector
    public static void Create( Transform parent )
    {
        //default case: someone hasn't already called this in thsi realm, so we assume that m_instance is null.
        if(null == m_instance )
            m_instance = AssetFactory.Instance().InstantiateComponent<AchievementPopup>(ACHEIVEMENT_POPUP_TID);

        // Runs on every call, so an existing popup is moved under the new parent; false keeps its
        // local layout values.
        m_instance.GetComponent<RectTransform>().SetParent(parent, false);
    }

    /// <summary>
    /// Every UI field is optional and filled only when assigned in the prefab.
    /// </summary>
    public void Init(EverClickerMissionInstance a_achievementData)
    {
        if (m_name)
        {
            m_name.text = a_achievementData.ActiveMissionProgress.mission.displayName.Text;
        }
        if (m_description)
        {
            m_description.text = a_achievementData.ActiveMissionProgress.mission.description.Text.ToString();
        }
        if (m_progress)
        {
            // Refreshes the requirement state so the progress numbers read below are current.
            a_achievementData.ForceRequirementCheck();

            // Progress at or beyond the total shows the total on both sides, so 1500 of 1000 reads
            // as 1000/1000 after abbreviation. With a total of zero this branch already matches
            // any complete value of zero or more, so the empty text below is reached only for a
            // negative complete value.
            if (a_achievementData.ProgressComplete >= a_achievementData.ProgressTotal)
            {
                string cumulativeString = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(a_achievementData.ProgressTotal);
                m_progress.text = cumulativeString + "/" + cumulativeString;
            }
            else if (a_achievementData.ProgressTotal != 0)
            {
                string cumulativeString = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(a_achievementData.ProgressTotal);
                string progInStr = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(a_achievementData.ProgressComplete);
                m_progress.text = progInStr + "/" + cumulativeString;
            }
            else
            {
                m_progress.text = string.Empty;
            }
        }
        if (m_rewardAmount)
        {
            L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
            // Reward count and suffix come from the concrete mission type, so this cast requires
            // the mission to be an EverClickerMission.
            EverClickerMission mission = (EverClickerMission)a_achievementData.ActiveMissionProgress.mission;
            madlibBlock.AddArg("COUNT", mission.RewardCount);
            madlibBlock.AddArg("SUFFIX", mission.m_RewardSuffix);

            m_rewardAmount.text = mission.RewardDescription.GetStringWithFormat(madlibBlock);
        }
        if (m_rewardIcon)
        {
            m_rewardIcon.sprite = a_achievementData.ActiveMissionProgress.mission.icon;
        }
    }

    public void ClickExit()
    {
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Marks the back-button event as handled when it carries data, then closes the popup.
    /// </summary>
    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        ClickExit();
    }

    /// <summary>
    /// Unregisters only if the client singleton still exists, matching the guard in Start.
    /// </summary>
    private void OnDestroy()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    private void Start()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }
}
