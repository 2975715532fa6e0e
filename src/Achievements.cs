/*
 * Shows the achievements screen as a singleton popup: one panel per mission arc from
 * AchievementsManger, plus the overall percent complete and the DPS, click damage and gold bonus
 * percentages. Create reuses or instantiates the screen, parents it and enters the modal popup
 * state. Start caches the panel prefab, refreshes mission data, subscribes to mission updates and
 * back-button events, then builds panels over several frames. Panels call OnDataChange to rebuild
 * the list, and ClickExit leaves the modal state and destroys the object, whose OnDestroy removes
 * the subscriptions.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using Platform.Utility;

public class Achievements : MonoBehaviour{
    #region variables

    private const int ACHEIVEMENT_UI_TID = 1002069773;

    private const int ACHEIVEMENT_PANEL_TID = 1044037514;

    // The panel holding all of the achievement panels.
    [SerializeField]
    protected CullToRect m_achievementsRoot;

    // text displaying the percentage of arcs complete
    [SerializeField]
    protected UnityEngine.UI.Text m_PercentComplete;
    // text string containing the localization block for percent complete text.
    [SerializeField]
    protected LocalizationText m_completetionText;
    // text string containing the localization block for DPS buff percent text.
    [SerializeField]
    protected LocalizedText m_dpsBuffText;
    // text string containing the localization block for click damage buff percent text.
    [SerializeField]
    protected LocalizedText m_clickDmgBuffText;
    // text string containing the localization block for gold percent buff text.
    [SerializeField]
    protected LocalizedText m_goldBuffText;

    // Button to exit.
    [SerializeField]
    protected Button m_exitButton;

    // the singleton
    private static Achievements m_instance;
    // the singleton getter
    public static Achievements Instance{ get{ return m_instance; } }

    // the cached achievement panel prefab.
    GameObject m_acheivementPanelCache;

    // the running panel fill coroutine, if any.
    Coroutine m_panelFillRoutine;
    
    #endregion

    #region methods

    void Start(){
        // The prefab must be cached before AsyncPanelFill starts below, because every panel is
        // instantiated from m_acheivementPanelCache.
        m_acheivementPanelCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(ACHEIVEMENT_PANEL_TID, 1, AssetCacher.FlushMethod.Remove);
        // check for updates.
        AchievementsManger.Instance().CheckForNewUnstartedMissions();
        // Mission state is refreshed before the first fill and the stats display, so both read
        // current arc data.
        AchievementsManger.Instance().UpdateCurrentlyActiveMissions();
        // register events
        AchievementsManger.Instance().OnActiveMissionsUpdated += UpdateStatsDisplay;
        // The back-button handler is registered only when a GameClient exists, and OnDestroy
        // unregisters it under the same check.
        if(MonoSingleton<GameClient>.HasInstance){
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        m_panelFillRoutine = StartCoroutine(AsyncPanelFill());
        UpdateStatsDisplay();
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event){
        // Sets Complete on any attached BackButtonEventData, then closes through the same path as
        // the exit button.
        if(a_participant.GetDataByType<BackButtonEventData>() != null){
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;    
        }
        ClickExit();
    }

    void OnDestroy(){
        // unregister events
        if (AchievementsManger.HasInstance){
            // Removing the handler stops the manager from calling UpdateStatsDisplay on this
            // destroyed screen.
            AchievementsManger.Instance().OnActiveMissionsUpdated -= UpdateStatsDisplay;
        }
        if(MonoSingleton<GameClient>.HasInstance){
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    public static void Create(Transform parent){
        // Reuses the live screen if there is one and otherwise instantiates it from its asset id;
        // either way it is reparented without keeping its world position.
        if (m_instance == null){
            m_instance = AssetFactory.Instance().InstantiateComponent<Achievements>(ACHEIVEMENT_UI_TID);
        }
        m_instance.GetComponent<RectTransform>().SetParent(parent, false);
        // Enters the modal popup state except in the feast hall. ClickExit leaves that state under
        // the same condition, so the two checks must stay matched.
        if(Game.instance != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL)){
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        }
    }

    public void UpdateStatsDisplay(){
        if (m_PercentComplete != null){
            L10N.MadlibBlock block = new L10N.MadlibBlock();
            // PercentProgress is scaled to a percentage, so 0.35 becomes 35 for the Value
            // argument.
            block.AddArg("Value", AchievementsManger.Instance().PercentProgress() * 100f);
            m_PercentComplete.text = m_completetionText.GetStringWithFormat(block);
        }
        if(m_dpsBuffText != null){
            // Arguments are cleared before Amount is added again, because this method reruns on
            // every OnActiveMissionsUpdated event.
            m_dpsBuffText.m_madLibs.Clear();
            m_dpsBuffText.m_madLibs.AddArg("Amount", GlobalStats.AchievementBonusPercentDPS.ToString());
            m_dpsBuffText.RefreshText();
        }
        if(m_clickDmgBuffText != null){
            m_clickDmgBuffText.m_madLibs.Clear();
            m_clickDmgBuffText.m_madLibs.AddArg("Amount", GlobalStats.AchievementBonusPercentClickDamage.ToString());
            m_clickDmgBuffText.RefreshText();
        }
        if(m_goldBuffText != null){
            m_goldBuffText.m_madLibs.Clear();
            m_goldBuffText.m_madLibs.AddArg("Amount", GlobalStats.AchievementBonusPercentGold.ToString());
            m_goldBuffText.RefreshText();
        }
    }

    public void ClickExit(){
        if(Game.instance != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL)){
            Game.instance.ModalPopupClosed(false);
        }
        Destroy(gameObject);
    }

    public void OnDataChange(){
        // re-fill the panel.
        if (m_panelFillRoutine != null){
            // Stopping the running fill and clearing the root before restarting keeps a
            // half-finished fill from adding panels alongside the new one.
            StopCoroutine(m_panelFillRoutine);
        }
        if (m_achievementsRoot != null){
            m_achievementsRoot.Clear();
        }
        m_panelFillRoutine = StartCoroutine(AsyncPanelFill());
    }
    
    /*
     * For a clean ordering of achievements.
     * 
     * Fill the achievement panel.
     * - With achievements whose reward can be collected.
     * - With active achievements.
     * - With completed achievements.
     * 
     */
    public IEnumerator AsyncPanelFill(int pagesize = 10){
        // count runs across all three groups, so the first pagesize panels are built in one frame
        // and each later panel waits a frame. With the default of 10 and 25 arcs, 10 panels appear
        // at once and the other 15 follow one per frame.
        int count = 0;
        // We add achievements with a pending reward.
        foreach (EverClickerMissionInstance achievement in AchievementsManger.Instance().MissionArcInstances){
            // The three conditions split arcs into reward pending, unfinished without a pending
            // reward, and completed without a pending reward, so each arc gets exactly one panel.
            if(achievement.AchievementAwardPending){
                count++;
                AchievementsPanel panel = AchievementsPanel.Create(m_achievementsRoot, m_acheivementPanelCache);
                panel.Init(achievement);
                // DataChange lets the panel ask for a rebuild after it collects a reward; the
                // completed panels in the third group are not given it.
                panel.DataChange = OnDataChange;
                if (count > pagesize){
                    yield return null;
                }
            }
        }
        // We add currently active achievements.
        foreach (EverClickerMissionInstance achievement in AchievementsManger.Instance().MissionArcInstances){
            if(!achievement.IsCompleted() && !achievement.AchievementAwardPending){
                count++;
                AchievementsPanel panel = AchievementsPanel.Create(m_achievementsRoot, m_acheivementPanelCache);
                panel.Init(achievement);
                panel.DataChange = OnDataChange;
                if (count > pagesize){
                    yield return null;
                }
            }
        }
        // We add currently completed achievements.
        foreach (EverClickerMissionInstance achievement in AchievementsManger.Instance().MissionArcInstances){
            if(!achievement.AchievementAwardPending && achievement.IsCompleted()){
                count++;
                AchievementsPanel panel = AchievementsPanel.Create(m_achievementsRoot, m_acheivementPanelCache);
                panel.Init(achievement);
                if (count > pagesize){
                    yield return null;
                }
            }
        }
    }

    public void SetExitButtonInteractive(){
        // Checks the current state first, so repeated calls change nothing. AchievementsPanel
        // disables the button while a reward popup is open.
        if (m_exitButton != null && !m_exitButton.interactable){
            m_exitButton.interactable = true;
        }
    }
    
    public void SetExitButtonNonInteractive(){
        if (m_exitButton != null && m_exitButton.interactable){
            m_exitButton.interactable = false;
        }
    }
    
    public void ClickStatisticsButton(){
        // The statistics display is placed under this screen's parent instead of inside it.
        TrackedStatsDisplay.Create(gameObject.transform.parent);
    }
    
    #endregion
}
