/*
 * Implements a finite state machine. States are registered by key, and an event posted to the
 * current state is either handled by that state or schedules a transition, which Update applies
 * before ticking the current state. A transition runs the old state's OnExit, the entry's
 * OnTrigger and the new state's OnEnter in that order, while pausing and resuming call OnPause and
 * OnResume. SMTransitionMap maps events to transition entries, and StateMachine<TEvent, TKey>
 * wraps plain event and key values into SMEvent and SMKey objects for the base machine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Platform.Logging;

/// <summary>
/// Keyed by event; a second Add for the same event throws, as Dictionary.Add does.
/// </summary>
public class SMTransitionMap : Dictionary<SMEvent, SMTransitionEntry>
{
    public SMTransitionMap() { }

    public SMTransitionEntry Get(SMEvent a_event)
    {
        // A missing event gives null rather than the KeyNotFoundException the indexer would throw.
        if (ContainsKey(a_event))
        {
            return this[a_event];
        }

        return null;
    }

    public void Add(SMEvent a_event, SMKey a_key)
    {
        Add(a_event, new SMTransitionEntry(a_key, null));
    }

    public void Add(SMEvent a_event, SMKey a_key, Action a_onTrigger)
    {
        Add(a_event, new SMTransitionEntry(a_key, a_onTrigger));
    }
}

/// <summary>
/// Class to handle a simple finite state machine.
/// </summary>
public class StateMachine
{
    /// <summary>
    /// m_current, m_eventData and m_event describe the active state and the event that entered it;
    /// the m_next fields hold one pending transition, set by Post and consumed by Update.
    /// </summary>
    private SMState m_current;
    private object m_eventData;
    private SMEvent m_event;
    private SMState m_next;
    private object m_nextEventData;
    private SMEvent m_nextEvent;
    private SMTransitionEntry m_nextTransition;
    private Dictionary<SMKey, SMState> m_states = new Dictionary<SMKey, SMState>();
    private SMStatus m_status;
    private Stopwatch m_timer = new Stopwatch();
    /// <summary>
    /// Set while Update runs, so nested Update calls from state callbacks return at once and the
    /// outer loop applies anything they scheduled.
    /// </summary>
    private bool m_updating;

    /// <summary>
    /// Key that can be used to call Logger.
    /// </summary>
    public string LoggingKey { get; set; }
    public bool LogStateTiming { get; set; }

    ~StateMachine()
    {
        // A machine collected with an active state still runs that state's exit callbacks.
        if (m_current != null)
        {
            SetDone();
        }
    }

    /// <summary>
    /// Adds a state to the machine.
    /// </summary>
    /// <param name="a_state">State to add</param>
    /// <returns>true if state was added to the machine</returns>
    public bool Add(SMState a_state)
    {
        // A duplicate ID is rejected without attaching the state, so the first registered state
        // stays.
        if (m_states.ContainsKey(a_state.m_ID))
        {
            return false;
        }

        m_states.Add(a_state.m_ID, a_state);
        a_state.OnAttached(this);
        return true;
    }

    public SMState Get(SMKey a_id)
    {
        if (!m_states.ContainsKey(a_id))
        {
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                Logger.LogError(LoggingKey, "State Machine does not have a state with the ID " + a_id);
            }
            return null;
        }

        return m_states[a_id];
    }

    /// <summary>
    /// Sets the current state
    /// </summary>
    /// <param name="a_key">Key of the state to set as current</param>
    /// <param name="a_eventData">Data for the current state</param>
    /// <returns>true if the current state has been set</returns>
    public bool SetState(SMKey a_key, object a_eventData = null)
    {
        if (!m_states.ContainsKey(a_key))
        {
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                Logger.LogError(LoggingKey, "State " + a_key + " does not exist");
            }
            return false;
        }

        if (m_current != null)
        {
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                GameLogging.Log(LoggingKey, "Leaving " + m_current.m_ID);
            }

            // A paused state gets OnResume before OnExit, so every pause is matched by a resume.
            if (m_status == SMStatus.PAUSED)
            {
                ResumeState();
            }
            ExitState();
        }
        else
        {
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                GameLogging.Log(LoggingKey, "Current State is (null)");
            }
        }

        // Any pending transition is dropped and the machine is set RUNNING even if it was paused
        // or done, so SetState also restarts a finished machine.
        m_current = m_states[a_key];
        m_eventData = a_eventData;
        m_event = null;
        m_next = null;
        m_nextEventData = null;
        m_nextEvent = null;
        m_nextTransition = null;
        m_status = SMStatus.RUNNING;
        EnterState();
        // The new state is ticked at once, unless this call came from inside Update, where the
        // running loop ticks it instead.
        Update();

        return true;
    }

    /// <summary>
    /// Returns the current state.
    /// </summary>
    /// <returns>Current state (null if not set)</returns>
    public SMState GetCurrentState()
    {
        return m_current;
    }

    public SMEvent GetEventObject()
    {
        return m_event;
    }

    /// <summary>
    /// Gets the next state.
    /// </summary>
    /// <returns>Next state (null if no next state exists)</returns>
    public SMState GetNextState()
    {
        return m_next;
    }

    public SMEvent GetNextEventObject()
    {
        return m_nextEvent;
    }

    public object GetEventData()
    {
        object data = m_eventData;
        // The current state may supply its own data; when it returns false, the out parameter has
        // still been overwritten, so the stored event data is put back.
        if (m_current != null && !m_current.GetEventData(out data))
        {
            data = m_eventData;
        }
        return data;
    }

    public bool IsInState(SMKey a_key)
    {
        if (m_current == null || a_key == null)
        {
            return false;
        }

        // Keys are compared with Equals, so matching depends on how the key type implements
        // equality.
        return m_current.m_ID.Equals(a_key);
    }

    public bool Post(SMEvent a_event, object a_eventData = null, bool a_update = true)
    {
        if (m_current == null)
        {
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                Logger.LogError(LoggingKey, "No active state to post the event " + a_event);
            }
            return false;
        }

        // A state that handles the event itself returns true, and no transition is scheduled.
        if (m_current.ProcessEvent(a_event, a_eventData, a_update))
        {
            return true;
        }

        SMTransitionEntry transEntry = m_current.Get(a_event);
        if (transEntry == null)
        {
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                Logger.LogWarning(LoggingKey, "State " + m_current.m_ID + " does not handle the event " + a_event);
            }
            return false;
        }

        if (!m_states.ContainsKey(transEntry.m_ID))
        {
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                Logger.LogError(LoggingKey, "State " + transEntry + " does not exist");
            }
            return false;
        }

        if (!string.IsNullOrEmpty(LoggingKey))
        {
            if (m_next != null)
            {
                GameLogging.Log(LoggingKey, m_next.m_ID + " (next) replaced by " + transEntry);
            }
            GameLogging.Log(LoggingKey, m_current.m_ID + " scheduling transition to " + transEntry);
        }

        // Only one transition can be pending: a second Post before Update replaces the first,
        // along with its data and event.
        m_next = m_states[transEntry.m_ID];
        m_nextEventData = a_eventData;
        m_nextEvent = a_event;
        m_nextTransition = transEntry;
        // With a_update false, the transition waits for the next Update call.
        if (a_update)
        {
            Update();
        }

        return true;
    }

    public bool Pause()
    {
        if (m_status == SMStatus.RUNNING)
        {
            m_status = SMStatus.PAUSED;
            PauseState();
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                GameLogging.Log(LoggingKey, "Machine paused");
            }
        }
        // True when the machine ends up paused, including when it already was; a done machine is
        // left as it is and gives false.
        return (m_status == SMStatus.PAUSED);
    }

    public bool Resume()
    {
        if (m_status == SMStatus.PAUSED)
        {
            m_status = SMStatus.RUNNING;
            if (!string.IsNullOrEmpty(LoggingKey))
            {
                GameLogging.Log(LoggingKey, "Machine resumed");
            }
            ResumeState();
        }

        // Mirrors Pause: true if running afterwards, false if the machine is done.
        return (m_status == SMStatus.RUNNING);
    }

    /// <summary>
    /// A live state is resumed if paused and then exited, so it gets its OnResume/OnExit here.
    /// </summary>
    public void SetDone()
    {
        if (m_current != null)
        {
            if (m_status == SMStatus.PAUSED)
            {
                ResumeState();
            }
            ExitState();
        }
        // Status becomes DONE even when there was no current state.
        m_status = SMStatus.DONE;

        m_current = null;
        m_eventData = null;
        m_event = null;
        m_next = null;
        m_nextEventData = null;
        m_nextEvent = null;
        m_nextTransition = null;
        if (!string.IsNullOrEmpty(LoggingKey))
        {
            GameLogging.Log(LoggingKey, "Machine is DONE");
        }
    }

    public SMStatus GetStatus()
    {
        if (m_current == null)
        {
            // Without a current state the machine reports DONE, whatever m_status holds.
            return SMStatus.DONE;
        }
        return m_status;
    }

    public SMStatus Update()
    {
        if (m_updating)
        {
            return m_status;
        }

        if (m_status != SMStatus.RUNNING)
        {
            return m_status;
        }

        if (m_current == null)
        {
            return SMStatus.DONE;
        }

        m_updating = true;
        // Example: A's OnUpdate posts an event leading to B, and B's OnEnter posts one leading to
        // C; the inner loop applies A to B and then B to C, C is ticked once, and the outer loop
        // repeats only if that tick scheduled another transition.
        do
        {
            while (m_next != null)
            {
                if (!string.IsNullOrEmpty(LoggingKey))
                {
                    GameLogging.Log(LoggingKey, "Transition to " + m_next.m_ID);
                }
                ExitState();

                // OnTrigger runs between the old state's exit and the new state's entry, while
                // m_current still points at the old state.
                if (m_nextTransition.OnTrigger != null)
                {
                    m_nextTransition.OnTrigger();
                }

                m_current = m_next;
                m_eventData = m_nextEventData;
                m_event = m_nextEvent;
                m_next = null;
                m_nextEventData = null;
                m_nextEvent = null;
                m_nextTransition = null;
                EnterState();

                // OnEnter may pause or finish the machine; the loop then stops without ticking or
                // applying further transitions.
                if (m_status != SMStatus.RUNNING)
                {
                    break;
                }
            }

            if (m_status != SMStatus.RUNNING)
            {
                break;
            }

            // Each pass ticks the current state once; a transition posted during this tick is
            // applied in the next pass.
            m_current.OnUpdate(this);

        } while (m_next != null && m_status == SMStatus.RUNNING);

        m_updating = false;
        return m_status;
    }

    private void EnterState()
    {
        if (m_current == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(LoggingKey) && LogStateTiming)
        {
            // When a LoggingKey is set and LogStateTiming is on, the stopwatch restarts at each
            // enter, pause, resume and exit, so it measures time since the latest of these.
            m_timer.Reset();
            m_timer.Start();
        }

        m_current.OnEnter(this);
    }

    private void PauseState()
    {
        if (m_current == null)
        {
            return;
        }

        m_current.OnPause(this);
        if (!string.IsNullOrEmpty(LoggingKey) && LogStateTiming)
        {
            m_timer.Stop();
            m_timer.Reset();
            m_timer.Start();
        }
    }

    private void ResumeState()
    {
        if (m_current == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(LoggingKey) && LogStateTiming)
        {
            m_timer.Stop();
            m_timer.Reset();
            m_timer.Start();
        }

        m_current.OnResume(this);
    }

    private void ExitState()
    {
        if (m_current == null)
        {
            return;
        }

        m_current.OnExit(this);

        if (!string.IsNullOrEmpty(LoggingKey) && LogStateTiming)
        {
            m_timer.Stop();
            m_timer.Reset();
            m_timer.Start();
        }
    }
}

/// <summary>
/// Class to handle a simple finite state machine.
/// </summary>
public class StateMachine<TEvent, TKey> : StateMachine
{
    public StateMachine() { }

    /// <summary>
    /// Each call wraps the key in a new SMKey&lt;TKey&gt;, so finding a registered state relies on
    /// that type's equality rather than on reference identity.
    /// </summary>
    public SMState Get(TKey a_id)
    {
        return base.Get(new SMKey<TKey>(a_id));
    }

    /// <summary>
    /// Sets the current state
    /// </summary>
    /// <param name="a_key">Key of the state to set as current</param>
    /// <param name="a_eventData">Data for the current state</param>
    /// <returns>true if the current state has been set</returns>
    public bool SetState(TKey a_key, object a_eventData = null)
    {
        return base.SetState(new SMKey<TKey>(a_key), a_eventData);
    }

    public bool IsInState(TKey a_key)
    {
        return base.IsInState(new SMKey<TKey>(a_key));
    }

    public TEvent GetEvent()
    {
        // After SetState the event is null, so this returns default(TEvent); the same happens if
        // the event was posted as a different event type.
        SMEvent<TEvent> value = GetEventObject() as SMEvent<TEvent>;
        if (value == null)
        {
            return default(TEvent);
        }
        return value.m_value;
    }

    public TEvent GetNextEvent()
    {
        SMEvent<TEvent> value = GetNextEventObject() as SMEvent<TEvent>;
        if (value == null)
        {
            return default(TEvent);
        }
        return value.m_value;
    }

    public bool Post(TEvent a_event, object a_eventData = null, bool a_update = true)
    {
        // The plain value is wrapped in SMEvent<TEvent>, the type that GetEvent and GetNextEvent
        // unwrap.
        return base.Post(new SMEvent<TEvent>(a_event), a_eventData, a_update);
    }

    /// <summary>
    /// These nested types bind the machine's TEvent and TKey into the generic state classes, so
    /// callers do not repeat the type arguments.
    /// </summary>
    public class State : SMState<TEvent, TKey>
    {
        public State(TKey a_id) : base(a_id) { }
    }

    public class Delegates : SMDelegates<TEvent, TKey>
    {
        public Delegates(TKey a_id, StateDelegate a_onEnter, StateDelegate a_onUpdate = null, StateDelegate a_onExit = null) :
            base(a_id, a_onEnter, a_onUpdate, a_onExit) { }
    }

    public class Coroutine : SMCoroutine<TEvent, TKey>
    {
        public Coroutine(TKey a_id, StateCoroutineEntryPoint a_entry, SMEvent a_onSuccess = null, SMEvent a_onFailure = null) :
            base(a_id, a_entry, a_onSuccess, a_onFailure) { }
    }

    public class Chain : SMChain<TEvent, TKey>
    {
        public Chain(TKey a_id, TEvent a_onSuccess) : base(a_id, a_onSuccess) { }
    }

    public class TransitionAlias : SMTransitionAlias<TEvent, TKey>
    {
        public TransitionAlias() : base() { }
    }
}
