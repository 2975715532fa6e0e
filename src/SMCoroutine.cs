/*
 * Runs a state's work as a Unity coroutine on the shared Runnable singleton. When the work
 * finishes, the owning machine gets the success event; when it throws, it gets the failure event.
 * OnEnter starts the driver routine, and OnPause and OnResume only toggle a flag that the driver
 * checks each frame. OnExit stops the coroutine and clears the references that FinishRoutine
 * tests.
 */
using UnityEngine;
using System.Collections;

using Platform.Logging;
using Platform.Utility;

public class SMCoroutine : SMState
{
    public SMEvent m_successEvent = null;
    public SMEvent m_failureEvent = null;
    
    private StateCoroutineEntryPoint m_spawnCoroutine = null;
    private IEnumerator m_enumerator = null;
    private Coroutine m_coroutine = null;
    /// <summary>
    /// While false, the driver yields null each frame without advancing the work's enumerator, so
    /// the work is suspended but the Unity coroutine stays alive.
    /// </summary>
    private bool m_running = false;

    public SMCoroutine(SMKey a_id, StateCoroutineEntryPoint a_entry, SMEvent a_onSuccess = null, SMEvent a_onFailure = null) : base(a_id)
    {
        m_spawnCoroutine = a_entry;
        m_successEvent = a_onSuccess;
        m_failureEvent = a_onFailure;
    }

    public override void OnEnter(StateMachine a_sm)
    {
        m_running = true;
        // StartCoroutine runs the driver up to its first yield before returning. The driver always
        // yields before it can finish, so m_coroutine is already set when FinishRoutine checks it.
        m_coroutine = MonoSingleton<Runnable>.Instance.StartCoroutine(InternalRoutine(a_sm));
    }

    public override void OnPause(StateMachine a_sm)
    {
        m_running = false;
    }

    public override void OnResume(StateMachine a_sm)
    {
        m_running = true;
    }

    public override void OnExit(StateMachine a_sm)
    {
        if (m_coroutine != null)
        {
            Platform.Utility.MonoSingleton<Runnable>.Instance.StopCoroutine(m_coroutine);
            m_enumerator = null;
            m_coroutine = null;
        }
    }

    public override void BuildDebugName()
    {
        m_ID.m_debugID = m_spawnCoroutine.Method.Name;
    }

    private IEnumerator InternalRoutine(StateMachine a_sm)
    {
        m_enumerator = m_spawnCoroutine();
        yield return m_enumerator.Current;
        SMEvent eventToPost = m_successEvent;
        bool errorOccurred = false;

        while (true)
        {        
            if (!m_running)
            {
                yield return null;
            }
            else
            {
                try
                {
                    if (!m_enumerator.MoveNext())
                    {
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    // An exception ends the loop and selects the failure event. It is logged with
                    // its stack trace and also passed to Unity's console as an exception.
                    Logger.LogError("SMCoroutine", "State " + m_ID + " Coroutine " + m_spawnCoroutine.Method.Name + " threw an exception" + e.StackTrace);
                    
                    Debug.LogException(e);
                    eventToPost = m_failureEvent;
                    errorOccurred = true;
                    break;
                }

                // If the enumerator reference is null here, a fresh one is made from the entry
                // point, so the work starts again from its beginning.
                if (m_enumerator == null)
                {
                    Logger.LogError("SMCoroutine", "State " + m_ID + " Coroutine " + m_spawnCoroutine.Method.Name + " has a null enumerator");
                    m_enumerator = m_spawnCoroutine();
                    yield return m_enumerator.Current;
                }

                // Yielding the work's Current hands its yield instruction to Unity, so the driver
                // resumes when that instruction completes.
                yield return m_enumerator.Current;
            }
        }

        FinishRoutine(a_sm, eventToPost, errorOccurred);
    }

    private void FinishRoutine(StateMachine a_sm, SMEvent a_eventToPost, bool a_errorOccurred)
    {
        // Does nothing once OnExit has cleared m_coroutine, so a state that was already left posts
        // no event.
        if (m_coroutine != null)
        {
            m_coroutine = null;
            m_enumerator = null;

            // Posts only when no transition is already pending, so a transition requested by the
            // work itself takes precedence over the automatic event.
            if (a_sm.GetNextState() == null)
            {
                if (a_eventToPost == null)
                {
                    if (a_errorOccurred) {
                        Logger.LogError("SMCoroutine", "State " + m_ID + " failed and no failure event has been defined");
                    }
                    else {
                        Logger.LogError("SMCoroutine", "State " + m_ID + " succeeded and no success event has been defined");
                    }
                }
                else
                {
                    a_sm.Post(a_eventToPost, a_sm.GetEventData(), true);
                }
            }
        }
    }
}


public class SMCoroutine<TEvent, TKey> : SMCoroutine
{
    public SMCoroutine(TKey a_id, StateCoroutineEntryPoint a_entry, SMEvent a_onSuccess = null, SMEvent a_onFailure = null) : base(new SMKey<TKey>(a_id), a_entry, a_onSuccess, a_onFailure) {}

    public void Add(TEvent a_event, TKey a_key)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key));
    }

    public void Add(TEvent a_event, TKey a_key, System.Action a_onTrigger)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key), a_onTrigger);
    }
}
