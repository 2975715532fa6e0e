/*
 * A single popup window for summoning the Time Devourer early by paying gold. DisplayWindow
 * creates it from a prefab at most once and parents it under the game screen. Outside the feast
 * hall it posts a modal popup event, and it then fills the texts. Close undoes the modal state,
 * clears the shared instance and destroys the window. A summon click pays only when HasSummonCost
 * and CanSummon both pass, then summons and closes; the back button also closes the window.
 */
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class TimeDevourerEarlySummonControl : MonoBehaviour
{
    private const int EARLY_SUMMON_TID = 1132695116;
    public const string SUBSYSTEM = "TimeDevourer";

    public Text m_summonTextUI;
    public Text m_summonTextInactiveUI;
    public Text m_summonCostTextUI;
    public Text m_summonCostTextInactiveUI;
    public Text m_essenceTextUI;
    public Text m_essenceInactiveTextUI;
    public LocalizedText m_spawnsAtStageText;

    public RectTransform m_buttonActiveParent;
    public RectTransform m_buttonInactiveParent;
    public ConditionalSounds m_conditionalSounds;

    #region localization
    // Localization
    public LocalizationText m_titleTextLoc;

    [LocalizedTextArgumentAttribute("CURRENTLEVEL", true)]
    public LocalizationText m_bodyTextLoc;

    public LocalizationText m_summonTextLoc;

    [LocalizedTextArgumentAttribute("Amount", true)]
    public LocalizationText m_spawnsAtStageTextLoc;
    #endregion localization


    /// <summary>
    /// The open window, set by a successful DisplayWindow and cleared by Close, so repeated calls
    /// return the same window instead of stacking copies.
    /// </summary>
    static TimeDevourerEarlySummonControl m_instance;


    // Static
    public static TimeDevourerEarlySummonControl DisplayWindow()
    {
        if (m_instance != null)
        {
            return m_instance;
        }

        // On failure m_instance stays null, so a later call tries again.
        m_instance = AssetFactory.Instance().InstantiateComponent<TimeDevourerEarlySummonControl>(EARLY_SUMMON_TID);

        if (m_instance == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Unable to create TimeDevourerEarlySummonControl window using prefab path - " + EARLY_SUMMON_TID);
            return null;
        }

        RectTransform _rect = m_instance.GetComponent<RectTransform>();
        EverUIUtils.SetParent(_rect, GameScreen.Instance.transform);

        if (Game.instance != null && Game.instance.StateMachine != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
        {
            // Disable guidance while player is making this decision.
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
        }

        m_instance.Init();
        return m_instance;
    }

    private void Start()
    {
        // Note - The BackButtonController needs to be created before this works correctly with working as the back button.
        //        If users press the button too fast things could be messed up.
        if (MonoSingleton<GameClient>.HasInstance)
        {
            // Registration is skipped without a GameClient, and the back button then does not
            // close this window.
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    private void OnDestroy()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    private void Init()
    {
        // Sets the early summon stat to 1 each time a window opens; TimeDevourerButton listens for
        // changes to this stat and rechecks itself.
        GlobalStats.TimeDevourerEarlySummon.Set(1);

        // Set Time Devourer Summon Text to UI
        m_summonTextUI.text = m_summonTextLoc.Text;
        // Both button variants get the same label and cost, so either one can be shown by
        // SetButtonActive.
        m_summonTextInactiveUI.text = m_summonTextUI.text;

        // Set Time Devourer Cost to UI
        m_summonCostTextUI.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(GlobalStats.TimeDevourerSummonCost.Value);
        m_summonCostTextInactiveUI.text = m_summonCostTextUI.text;

        // Set Essence Summon Reward to UI
        BigInteger _essenceReward = GlobalStats.NewGameEssenceSummonReward.Value;
        // A positive essence reward shows its value in the active text. At zero or below, the
        // inactive text is shown instead and no value is written.
        if (_essenceReward > 0)
        {
            m_essenceInactiveTextUI.gameObject.SetActive(false);
            m_essenceTextUI.gameObject.SetActive(true);
            m_essenceTextUI.text = _essenceReward.ToDisplayString();
        }
        else
        {
            m_essenceInactiveTextUI.gameObject.SetActive(true);
            m_essenceTextUI.gameObject.SetActive(false);
        }

        // Set spawn level to TD (Note - Before summoning TD, setting the early summon while the time devourer spawn level was low enough
        // to have it would keep having it spawn before the next chapter boss. Causing people to get free TD earlier and farther into the zone then they should.)
        m_spawnsAtStageText.m_text = m_spawnsAtStageTextLoc;
        // Cleared first, so Amount is the only argument and holds the current spawn level.
        m_spawnsAtStageText.m_madLibs.Clear();
        m_spawnsAtStageText.m_madLibs.AddArg("Amount", GlobalStats.TimeDevourerSpawnLevel.Value);
    }
    
    public void Close()
    {
        // Uses the same condition under which DisplayWindow posted MODAL_POPUP.
        if (Game.instance != null && Game.instance.StateMachine != null && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL))
        {
            Game.instance.ModalPopupClosed();
        }

        // Cleared before destroying, so the next DisplayWindow builds a new window rather than
        // returning this one.
        m_instance = null;
        Destroy(gameObject);
    }

    private void SetButtonActive(bool a_active)
    {
        // Exactly one of the two button variants is visible.
        m_buttonActiveParent.gameObject.SetActive(a_active);
        m_buttonInactiveParent.gameObject.SetActive(!a_active);
    }


    public bool HasSummonCost()
    {
        // A missing game or client, or unloaded stats, count as not affordable. Otherwise, gold
        // equal to the cost is enough.
        if (Game.instance == null || !MonoSingleton<GameClient>.HasInstance || !GlobalStats.Loaded || MonoSingleton<GameClient>.Instance.CurrentGold < GlobalStats.TimeDevourerSummonCost.Value)
        {
            return false;
        }

        return true;
    }


    public static bool CanSummon()
    {
        if (Game.instance == null)
        {
            return false;
        }

        CombatManager _combat = Game.instance.Combat;

        if (_combat == null)
        {
            return false;
        }

        FightData _fightData = _combat.CurrentFight;

        if (_fightData == null)
        {
            return false;
        }

        //check if we are already in a time devourer fight, if so return false
        //also, make sure we aren't spawning immediately after a boss
        if (_fightData.TimeDevourer || (_fightData.Position.Level % 10) == 1 || _combat.Planet.WorldTransition || !Game.instance.StateMachine.IsInState(Game.Keys.RUNNING))
        {
            return false;
        }

        return true;
    }


    public void OnSummonButtonClicked()
    {
        if (HasSummonCost() && CanSummon())
        {
            // SpendGold can still fail after the checks. The window then stays open and the
            // failure is logged with the cost, the current gold and the CanSummon result.
            if (!MonoSingleton<GameClient>.Instance.SpendGold(GlobalStats.TimeDevourerSummonCost.Value))
            {
                if (m_conditionalSounds)
                {
                    Game.PlaySoundByName(m_conditionalSounds.m_failureSound, m_conditionalSounds.m_failureSoundGroupID);
                }

                Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Early TD Summon Fail - SpendGold failed Cost[{0}] CurrentGold[{1}] ValidState[{2}]", GlobalStats.TimeDevourerSummonCost.Value, MonoSingleton<GameClient>.Instance.CurrentGold, CanSummon()));
                return;
            }

            // The summon happens only after the gold was spent, and Close then ends the modal
            // state.
            Game.instance.SummonTimeDevourer();
            Close();
        }
        else
        {
            if (m_conditionalSounds)
            {
                Game.PlaySoundByName(m_conditionalSounds.m_failureSound, m_conditionalSounds.m_failureSoundGroupID);
            }

            // Failing the checks is logged as status, while a failed SpendGold above is logged as
            // an error.
            Platform.Logging.Logger.LogStatus(SUBSYSTEM, string.Format("Early TD Summon Fail - CanSummonFailed() - SummonCost[{0}] CurrentGold[{1}] ValidState[{2}]", GlobalStats.TimeDevourerSummonCost.Value, MonoSingleton<GameClient>.Instance.CurrentGold, CanSummon()));
        }
    }

    void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            // Marks the back-button event as handled before closing.
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }

        Close();
    }
}
