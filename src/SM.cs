/*
 * Runs an ordered list of states as one state of an outer machine, using a private inner machine
 * whose states are keyed 0, 1, 2 in the order they are added. Each add wires the previous state's
 * success event to the new state, so a success moves the chain one step on. Events reach the inner
 * machine only through ProcessEvent. Entering, updating, pausing, resuming and exiting the chain
 * are forwarded to the inner machine.
 */
using UnityEngine;

public class SMChain : SMState
{
    public SMChain(SMKey a_id) : base(a_id) {}
}

public class SMChain<TEvent, TKey> : SMChain
{
    private class SM : StateMachine<TEvent, int>
    {
        public SM() {}
    }

    /// <summary>
    /// Next integer key to hand out; it always equals the number of states added so far.
    /// </summary>
    private int m_stateID = 0;
    /// <summary>
    /// One shared instance, passed to every inner coroutine state as its success event and used as
    /// the event of each step-to-step transition.
    /// </summary>
    private SMEvent<TEvent> m_successEvent;
    private SM m_sm = new SM();

    public SMChain(TKey a_id, TEvent a_onSuccess) : base(new SMKey<TKey>(a_id))
    {
        m_successEvent = new SMEvent<TEvent>(a_onSuccess);
    }

    public SMChain<TEvent, TKey> Add(TEvent a_event, TKey a_key)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key));
        return this;
    }

    public SMChain<TEvent, TKey> Add(TEvent a_event, TKey a_key, System.Action a_onTrigger)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key), a_onTrigger);
        return this;
    }

    public SMChain<TEvent, TKey> Add(StateCoroutineEntryPoint a_entryPoint, TEvent a_failureEvent)
    {
        AddState(new SM.Coroutine(m_stateID, a_entryPoint, m_successEvent, new SMEvent<TEvent>(a_failureEvent)));
        return this;
    }

    public SMChain<TEvent, TKey> Add(StateDelegate a_onEnter, StateDelegate a_onUpdate = null, StateDelegate a_onExit = null)
    {
        AddState(new SM.Delegates(m_stateID, a_onEnter, a_onUpdate, a_onExit));
        return this;
    }

    private void AddState(SMState s)
    {
        s.BuildDebugName();

        // For example, the third add runs with m_stateID 2, so state 1 gains a transition from the
        // success event to key 2; the first add has no previous state and skips this.
        int previousID = m_stateID - 1;
        if (previousID >= 0)
        {
            m_sm.Get(previousID).Add(m_successEvent, new SMKey<int>(m_stateID));
        }

        m_sm.Add(s);
        ++m_stateID;
    }

    public override bool ProcessEvent(SMEvent a_event, object a_eventData, bool a_update)
    {
        // Forwards only when the inner machine has a non-default status and its current state maps
        // the event. The last step's success event has no inner transition, so it returns false
        // here.
        if (m_sm.GetStatus() != default(SMStatus) && m_sm.GetCurrentState().Get(a_event) != null)
        {
            return m_sm.Post(a_event, a_eventData, a_update);
        }

        return false;
    }

    public override bool GetEventData(out object a_eventData)
    {
        if (m_sm.GetStatus() != default(SMStatus))
        {
            a_eventData = m_sm.GetEventData();
            return true;
        }

        a_eventData = null;
        return false;
    }

    public override void OnEnter(StateMachine a_sm)
    {
        if (string.IsNullOrEmpty(a_sm.LoggingKey))
        {
            m_sm.LoggingKey = string.Empty;
        }
        else
        {
            m_sm.LoggingKey = a_sm.LoggingKey + "_" + m_ID;
        }

        m_sm.LogStateTiming = a_sm.LogStateTiming;
        // Every entry restarts the chain at state 0 and hands it the outer machine's event data.
        m_sm.SetState(0, a_sm.GetEventData());
    }

    public override void OnUpdate(StateMachine a_sm)
    {
        m_sm.Update();
    }

    public override void OnPause(StateMachine a_sm)
    {
        m_sm.Pause();
    }

    public override void OnResume(StateMachine a_sm)
    {
        m_sm.Resume();
    }

    public override void OnExit(StateMachine a_sm)
    {
        m_sm.SetDone();
    }
}
