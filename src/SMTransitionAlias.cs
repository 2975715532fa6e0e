/*
 * Holds a reusable set of event-to-key transitions. Adding an event value that is already present
 * throws, because events compare by value.
 */
using UnityEngine;
using System.Collections.Generic;

public class SMTransitionAlias : Dictionary<SMEvent, SMKey>
{
    public SMTransitionAlias() {}
}

public class SMTransitionAlias<TEvent, TKey> : SMTransitionAlias
{
    public SMTransitionAlias() { }
    
    public void Add(TEvent a_event, TKey a_key)
    {
        base.Add(new SMEvent<TEvent>(a_event), new SMKey<TKey>(a_key));
    }
}
