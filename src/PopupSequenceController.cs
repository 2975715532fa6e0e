/*
 * Runs one tutorial as a state machine over the steps in PopupSequenceParams, advancing each time
 * UpdateSequence is called. State starts as Dormant, the enum's default, where UpdateSequence does
 * nothing until BeginInitialization. The sequence then waits in Initializing until every start
 * condition can start, and in WaitingToStart until all are satisfied. In Started it opens one
 * popup per step, sometimes after a DelayingNextPopup pause, and ends in Completed or Cancelled.
 * Each popup's close callback moves to the next step, and OnCancel jumps past the last one. Step
 * flags can lock scene buttons or show a click blocker, and OnTutorialFinished undoes both.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Platform.Utility;
using Instruction;
using Platform.Logging;

[System.Serializable]
public class PopupSequenceController
{
    public delegate void Cleanup();
    /// <summary>
    /// Single callback slot; RegisterCleanupCallback replaces any earlier one.
    /// </summary>
    Cleanup m_cleanupCallback;

    public enum SequeunceState
    {
        Dormant,
        Initializing,
        WaitingToStart,
        Started,
        DelayingNextPopup,
        CloseConditionsNotMet,
        Completed,
        Cancelled,
    }

    /// <summary>
    /// Time.time value at or after which a delayed step's popup opens.
    /// </summary>
    public float OpenPopupStartTime { get; set; }
    public Transform PopupParentTransform 
    {
        // An assigned override wins; otherwise the TutorialManager's default parent is asked for
        // on every read.
        get { return m_popupParentTransformOverride ?? TutorialManager.Instance.GetDefaultPopupParentTransform(); }
        set { m_popupParentTransformOverride = value; }
    }
    public int ID => m_sequenceParams.ID;
    public int CurrentStep => m_currentStep;

    public SequeunceState State { get; set; }

    public PopupSequenceParams m_sequenceParams;

    private List<Instruction.Popup> m_activePopups = new List<Instruction.Popup>();
    /// <summary>
    /// Only buttons this controller disabled, so unlocking never re-enables buttons that were off
    /// for other reasons.
    /// </summary>
    private List<Button> m_lockedButtons = new List<Button>();
    private int m_currentStep;
    private Instruction.Popup m_popup;
    private PopupParams m_currentParamStep;
    private Transform m_popupParentTransformOverride;
    private GameObject m_clickBlocker;

    public PopupSequenceController(PopupSequenceParams a_sequenceParams)
    {
        m_sequenceParams = a_sequenceParams;
    }

    public void BeginInitialization()
    {
        State = SequeunceState.Initializing;
    }

    public bool ShouldShowTutorial()
    {
        return m_sequenceParams.ID == 0 || !TutorialManager.Instance.IsTutorialComplete(m_sequenceParams.ID);
    }

    public bool CanCompleteInitialization()
    {
        foreach (PopupCondition condition in m_sequenceParams.StartConditions)
        {
            if (!condition.CanConditionStart())
                return false;
        }

        return true;
    }

    public void UpdateSequence()
    {
        if (State == SequeunceState.Initializing)
        {
            // If initialization moves the state to WaitingToStart, the start check below runs in
            // the same call rather than waiting for the next one.
            UpdateSequenceInitialization();
            if (State == SequeunceState.Initializing)
                return;
        }

        if (State == SequeunceState.WaitingToStart)
        {
            // Every start condition must be satisfied; an empty list starts the tutorial on the
            // first check.
            foreach (PopupCondition condition in m_sequenceParams.StartConditions)
            {
                if (!condition.IsSatisfied())
                    return;
            }

            StartTutorial();

            // Conditions are cleaned up only after StartTutorial has opened or scheduled the first
            // step.
            foreach (PopupCondition condition in m_sequenceParams.StartConditions)
            {
                condition.Cleanup();
            }
        }
        else
        {
            // With DelayBeforeOpening 2 set at Time.time 10, the popup opens on the first update
            // at or after time 12.
            if (State == SequeunceState.DelayingNextPopup && OpenPopupStartTime <= Time.time)
            {
                OpenPopup();
            }

            if(State == SequeunceState.CloseConditionsNotMet)
            {
                // Set by OpenPopup for a final Result step that has close conditions; it is
                // switched back to Started here, so the game transition fires once.
                State = SequeunceState.Started;
                EverClickerTutorialManager.Instance.TransitionToGame();
            }

            if (IsRunning() && m_popup != null )
            {
                if (m_activePopups.Count > 1)
                {
                    foreach (Popup popup in m_activePopups)
                    {
                        popup.UpdatePopup();
                    }
                }

                    m_popup.UpdatePopup();
            }
        }
    }

    /// <summary>
    /// If the tutorial is already complete, the sequence goes straight to Completed without opening
    /// anything, and no cleanup callback runs on this path.
    /// </summary>
    void UpdateSequenceInitialization()
    {
        if (CanCompleteInitialization())
        {
            if (ShouldShowTutorial())
            {
                //Do not attach event listeners until the resources are available
                InitStartConditions();
            }
            else
            {
                if (m_popup != null)
                    m_popup.enabled = false;

                State = SequeunceState.Completed;
            }
        }
    }

    void InitStartConditions()
    {
        State = SequeunceState.WaitingToStart;
        foreach (PopupCondition condition in m_sequenceParams.StartConditions)
        {
            condition.Start();
        }
    }

    protected virtual void StartTutorial()
    {
        State = SequeunceState.Started;
        NextStep();
    }

    void NextStep()
    {
        if (m_currentStep < m_sequenceParams.Steps.Count)
        {
            m_currentParamStep = m_sequenceParams.Steps[m_currentStep];

            // Completion is recorded when the step begins, before its popup opens and even if that
            // opening is delayed.
            if (m_currentParamStep.m_markTutorialAsComplete)
            {
                TutorialManager.Instance.MarkTutorialComplete(m_sequenceParams.ID);
            }

            if (m_currentParamStep.DelayBeforeOpening > 0)
            {
                State = SequeunceState.DelayingNextPopup;
                OpenPopupStartTime = Time.time + m_currentParamStep.DelayBeforeOpening;
            }
            else
            {
                OpenPopup();
            }
        }
        else
        {
            State = SequeunceState.Completed;
            OnTutorialFinished();
        }
    }

    void OpenPopup()
    {
        // Stops a delayed step from opening after the sequence was cancelled or finished during
        // the wait.
        if (!IsRunning())
        {
            return;
        }

        State = SequeunceState.Started;

        // The popup receives HandlePopupClosed and OnCancel as its callbacks, which is how closing
        // it advances or ends the sequence.
        m_popup = Instruction.Popup.Open(m_currentParamStep, PopupParentTransform, m_sequenceParams.DialogPopupPrefab,
            m_sequenceParams.HandPopupPrefab, HandlePopupClosed, OnCancel);

        // Runs after the popup is opened. The lock and blocker checks also undo the previous
        // step's locks or blocker when this step does not ask for them.
        LockButtonsCheck();
        ForceUIFullscreenCheck();
        CloseOpenPopupsCheck();
        ClickBlockerCheck();

        // close the homeworld if necessary //
        CloseHomeworldMap();

        if(m_currentParamStep.GetPopupType() == PopupType.Result)
        {
            if(m_currentParamStep.closeConditions.Count > 0)
            {
                // With 3 steps and current step 2, nextStep is 3, which equals Count, so only the
                // last step can enter CloseConditionsNotMet.
                int nextStep = m_currentStep + 1;
                if(nextStep == m_sequenceParams.Steps.Count)
                {
                    State = SequeunceState.CloseConditionsNotMet;
                }
            }
        }
    }

    /// <summary>
    /// The cleanup callback fires only when the sequence reaches Completed. Its target is checked
    /// first: a static method has a null target and is skipped, and a destroyed Unity object
    /// compares equal to null.
    /// </summary>
    public void HandlePopupClosed()
    {
        m_currentStep++;
        NextStep();

        if (State == SequeunceState.Completed && m_cleanupCallback != null)
        {
            if (m_cleanupCallback.Target != null &&
                (!(m_cleanupCallback.Target is UnityEngine.Object) || !m_cleanupCallback.Target.Equals(null)))
            { 
                m_cleanupCallback();
            }
        }
    }

    public void ForceKill()
    {
        // Buttons are unlocked and the blocker removed first. The popup is then closed with true,
        // or, when none is open, the sequence is cancelled directly.
        OnTutorialFinished();
        if (m_popup != null)
        {
            m_popup.CloseWindow(true);
        }
        else
        {
            OnCancel();
        }
    }

    public void OnCancel()
    {
        // Moving the step to Count makes any later NextStep take the completion branch.
        m_currentStep = m_sequenceParams.Steps.Count;
        State = SequeunceState.Cancelled;

        if (m_cleanupCallback != null)
        {
            if (m_cleanupCallback.Target != null &&
                (!(m_cleanupCallback.Target is UnityEngine.Object) || !m_cleanupCallback.Target.Equals(null)))
            {
                m_cleanupCallback();
            }
        }
    }

    public bool IsRunning()
    {
        return (State == SequeunceState.Started || State == SequeunceState.DelayingNextPopup);
    }

    public bool HasStarted()
    {
        // True for every state except Dormant, Initializing, WaitingToStart and
        // CloseConditionsNotMet.
        return (IsRunning() || State == SequeunceState.Completed || State == SequeunceState.Cancelled);
    }

    public void RegisterCleanupCallback(Cleanup a_callback)
    {
        m_cleanupCallback = a_callback;
    }

    /// <summary>
    /// Not bounds-checked; a value at or beyond the step count makes the next NextStep complete the
    /// sequence.
    /// </summary>
    public void SetCurrentStep(int a_step)
    {
        m_currentStep = a_step;
    }

    private void CloseHomeworldMap()
    {
        if (m_currentParamStep != null && m_currentParamStep.m_closeHomeworldMap)
        {
            if (HomeworldMapUI.Instance != null)
            {
                HomeworldMapUI.Instance.Hide();
            }
        }
    }

    /// <summary>
    /// Locks when the step asks for it directly or when any close condition is a
    /// ButtonPressedCondition with m_lockOtherButtons set; otherwise it releases earlier locks.
    /// </summary>
    private void LockButtonsCheck()
    {
        bool keepLocked = false;

        if (m_currentParamStep != null)
        {
            foreach (PopupCondition condition in m_currentParamStep.closeConditions)
            {
                ButtonPressedCondition buttonCondition = condition as ButtonPressedCondition;

                if (buttonCondition != null && buttonCondition.m_lockOtherButtons)
                {
                    keepLocked = true;
                }
            }
        }

        if (m_currentParamStep != null && (m_currentParamStep.m_lockAllButtons || keepLocked))
        {
            LockAllButtons();
        }
        else
        {
            UnlockAllButtons();
        }
    }

    private void ForceUIFullscreenCheck()
    {
        if (m_currentParamStep != null && m_currentParamStep.m_forceUIToFullScreen)
        {
            GameScreen.Instance.SetFullScreen(false, false);
        }
    }

    private void CloseOpenPopupsCheck()
    {
        if (m_currentParamStep != null && m_currentParamStep.m_closeOpenPopups)
        {
            Game.instance.CloseOpenPopups();
        }
    }

    private void LockAllButtons()
    {
        // FindObjectsOfType returns only active objects, so buttons activated later in the step
        // stay clickable.
        Button[] buttons = UnityEngine.Object.FindObjectsOfType<Button>();

        foreach (Button button in buttons)
        {
            if (button != null)
            {
                // The Contains check keeps one entry per button across repeated locking steps.
                if (!m_lockedButtons.Contains(button))
                {
                    m_lockedButtons.Add(button);
                }

                button.enabled = false;
            }
        }
    }

    private void UnlockAllButtons()
    {
        foreach (Button button in m_lockedButtons)
        {
            if (button != null)
            {
                button.enabled = true;
            }
        }

        m_lockedButtons.Clear();
    }

    private void ClickBlockerCheck()
    {
        if (m_currentParamStep != null && m_currentParamStep.m_useClickBlocker)
        {
            EnableClickBlocker();
        }
        else
        {
            DisableClickBlocker();
        }
    }

    private void EnableClickBlocker()
    {
        // The blocker is created once and reused; later steps only toggle its active state.
        if (m_clickBlocker == null)
        {
            if (m_sequenceParams?.ClickBlockerPrefab == null)
            {
                Platform.Logging.Logger.LogError("Tutorial", "ClickBlockerPrefab is null");
                return;
            }

            m_clickBlocker = UnityEngine.Object.Instantiate(m_sequenceParams.ClickBlockerPrefab);

            // Placed under the popup parent's own parent, with the popup parent's sibling index
            // passed as the position.
            EverUIUtils.SetParent(m_clickBlocker.GetComponent<RectTransform>(), PopupParentTransform.parent, PopupParentTransform.GetSiblingIndex(), true);
        }

        // Still null when the prefab was missing, so there is nothing to show.
        if(m_clickBlocker == null)
        {
            return;
        }

        m_clickBlocker.SetActive(true);
    }

    private void DisableClickBlocker()
    {
        if (m_clickBlocker != null)
        {
            m_clickBlocker.SetActive(false);
        }
    }

    private void RemoveClickBlocker()
    {
        // Unity's overloaded null check treats the destroyed blocker as null, so a later
        // EnableClickBlocker builds a new one.
        if (m_clickBlocker != null)
        {
            UnityEngine.Object.Destroy(m_clickBlocker);
        }
    }

    /// <summary>
    /// called when the tutorial is done either by completion or cancellation 
    /// or being killed
    /// </summary>
    private void OnTutorialFinished()
    {
        // Runs on completion, and from ForceKill before the popup closes; undoes the click blocker
        // and the button locks.
        RemoveClickBlocker();
        UnlockAllButtons();
    }
}
