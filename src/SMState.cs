/*
 * Base state: holds the state's key, inherits its transition map and provides empty lifecycle
 * hooks. Its default ProcessEvent and GetEventData decline, returning false with null data, for
 * subclasses to override. The generic subclass wraps raw event and key values for chained Add
 * calls.
 */
using System;
using UnityEngine;

public class SMState : SMTransitionMap
{
    public SMKey m_ID;

    public SMState(SMKey a_id)
    {
        m_ID = a_id;
    }

    public virtual bool ProcessEvent(SMEvent a_event, object a_eventData, bool a_update)
    {
        return false;
    }

    public virtual bool GetEventData(out object a_eventData)
    {
        a_eventData = null;
        return false;
    }

    public virtual void OnAttached(StateMachine a_sm) {}
    public virtual void OnEnter(StateMachine a_sm) {}
    public virtual void OnUpdate(StateMachine a_sm) {}
    public virtual void OnPause(StateMachine a_sm) {}
    public virtual void OnResume(StateMachine a_sm) {}
    public virtual void OnExit(StateMachine a_sm) {}

    public virtual void BuildDebugName() {}

    public override string ToString()
    {
        return m_ID.ToString();
    }

    public void Add(SMTransitionAlias a_alias)
    {
        // Copies every event-to-key pair of the alias into this state's transitions, so one alias
        // can give several states the same set of exits.
        foreach (var pair in a_alias)
        {
            Add(pair.Key, pair.Value);
        }
    }

    public void Add(SMTransitionAlias a_alias, System.Action a_onTrigger)
    {
        foreach (var pair in a_alias)
        {
            // The same trigger action is attached to every transition copied from the alias.
            Add(pair.Key, pair.Value, a_onTrigger);
        }
    }
}

public class SMState<TEvent, TKey> : SMState
{
    public SMState(TKey a_id) : base(new SMKey<TKey>(a_id)) {}

    public SMState<TEvent, TKey> Add(TEvent a_event, TKey a_key)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key));
        return this;
    }
    
    public SMState<TEvent, TKey> Add(TEvent a_event, TKey a_key, System.Action a_onTrigger)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key), a_onTrigger);
        return this;
    }
}
