/*
 * Implements a state whose enter, update and exit hooks call optional no-argument delegates,
 * skipping any that are null. It builds a debug name from those delegates' method names. The
 * generic subclass wraps raw event and key values so transitions can be added in a chain.
 */
using System;

public class SMDelegates : SMState
{
    public StateDelegate m_onEnter = null;
    public StateDelegate m_onUpdate = null;
    public StateDelegate m_onExit = null;

    public SMDelegates(SMKey a_id, StateDelegate a_onEnter, StateDelegate a_onUpdate = null, StateDelegate a_onExit = null) : base(a_id)
    {
        m_onEnter = a_onEnter;
        m_onUpdate = a_onUpdate;
        m_onExit = a_onExit;
    }
    
    public override void OnEnter(StateMachine a_sm)
    {
        if (m_onEnter != null)
        {
            m_onEnter();
        }
    }

    public override void OnUpdate(StateMachine a_sm)
    {
        if (m_onUpdate != null)
        {
            m_onUpdate();
        }
    }

    public override void OnExit(StateMachine a_sm)
    {
        if (m_onExit != null)
        {
            m_onExit();
        }
    }

    public override void BuildDebugName()
    {
        // Reset first, so repeated calls rebuild the name instead of appending to the old one.
        m_ID.m_debugID = string.Empty;

        AppendDebugFunctionName(m_onEnter);
        AppendDebugFunctionName(m_onUpdate);
        AppendDebugFunctionName(m_onExit);
    }

    private void AppendDebugFunctionName(StateDelegate a_delegate)
    {
        if (a_delegate == null)
        {
            return;
        }

        // Names are joined with ", " in enter, update, exit order. For example, enter Open, no
        // update and exit Close give "Open, Close".
        if (m_ID.m_debugID.Length > 0)
        {
            m_ID.m_debugID += ", ";
        }

        m_ID.m_debugID += a_delegate.Method.Name;
    }
}

public class SMDelegates<TEvent, TKey> : SMDelegates
{
    public SMDelegates(TKey a_id, StateDelegate a_onEnter, StateDelegate a_onUpdate = null, StateDelegate a_onExit = null) : base(new SMKey<TKey>(a_id), a_onEnter, a_onUpdate, a_onExit) {}
    
    public SMDelegates<TEvent, TKey> Add(TEvent a_event, TKey a_key)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key));
        return this;
    }

    public SMDelegates<TEvent, TKey> Add(TEvent a_event, TKey a_key, System.Action a_onTrigger)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key), a_onTrigger);
        return this;
    }
}
