using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Component that owns the running and queued GameActionContexts and moves them between the two
/// once per frame.
/// </summary>
public class GameActionBehavior : MonoBehaviour {

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool             m_bBypassScheduler = false;

    /// <summary>
    /// Count of running contexts already placed in the reaper set this frame; IsRunningMaxActions
    /// subtracts it so that a context about to be removed frees its slot straight away.
    /// </summary>
    protected int                        m_currentBeingRemoved = 0;

    //Caps the numbers of actions that can be run at a time.  Should be 
    //dependent on the number of available threads.
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int              m_nMaxActions = 1;
    
    protected List<GameActionContext>   m_currentContextList = new List<GameActionContext>(); 
    /// <summary>
    /// Contexts to drop from both lists at the start of the next RunUpdate. Being a set, a context
    /// added twice is counted only once.
    /// </summary>
    protected HashSet<GameActionContext>m_reaperList = new HashSet<GameActionContext>();
    
    //Using a linked list because it's faster at removal
    //and in this case we don't need random access.
    LinkedList<GameActionContext>        m_queuedContextList = new LinkedList<GameActionContext>();
     
    public int MaxActions
    {
        get; set;
    }
    
    public bool BypassScheduler
    {
        get; set;
    }

	// Use this for initialization
	void Start () {
        // The properties are only copied from the serialized fields here. RunUpdate and
        // IsRunningMaxActions still read m_nMaxActions, so setting MaxActions afterwards does not
        // change the cap.
        MaxActions = m_nMaxActions;
        BypassScheduler = m_bBypassScheduler;
	}

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }
	
	// Update is called once per frame
	public void Update () {
        RunUpdate();
	}
     
    public List<GameActionContext> GetCurrentActions()
    {
        return m_currentContextList;
    }

    /// <summary>
    /// Replaces the running list by reference. The reaper set and m_currentBeingRemoved are not
    /// adjusted, so they can point at contexts that are no longer in the list.
    /// </summary>
    public void SetActionContextList( List<GameActionContext> a_newActionContextList )
    {
        m_currentContextList = a_newActionContextList;
    }

    public bool StartAction ( GameAction a_action, GameObject a_source, CommandActionData a_data, bool a_bQueueContext = false )
    {
        GameActionContext actionContext = new GameActionContext( a_source, a_action, a_data, null );
        return StartAction( actionContext, a_bQueueContext );
    }
    /*
     * Determines if an action should run immediately or be queued
     * based on the available threads on the device and the Action's
     * priority level.
     */
    public bool StartAction( GameActionContext a_context, bool a_bQueueContext = false )
    {
        if (a_context == null)
        {
            return false;
        }
        
        // A forced context goes to the front of the queue and skips the cap check. RunUpdate
        // starts it on the next frame even when the cap is reached.
        if( a_context.GetAction().m_bForceRunImmediately == true )
        {
            m_queuedContextList.AddFirst( a_context );
            return true;
        }

        //If too many actions are running,
        //choose the lowest priority running action to stop.  If the new
        //action is higher priority, queue that new action, else ignore it.
        if( IsRunningMaxActions() == true )
        {
            // Returns a_context itself when no running context has a PriorityLevel strictly
            // greater than it, so ties keep the running action.
            GameActionContext lowContext = GetLowerPriorityContext( a_context );
            if (lowContext != a_context)
            {
                // Stop only marks the lower-priority context for reaping. The new context is still
                // queued below and starts in a later frame once the slot has been freed.
                Stop( lowContext );
            }
            else 
            {
                // The new context lost on priority, so it is queued only when the caller asked for
                // that. The result is true either way.
                if( a_bQueueContext == true )
                    m_queuedContextList.AddLast( a_context );
                return true;
            }
        }

        //Either we weren't running too many actions or
        //we need to queue the context to be run later.
        m_queuedContextList.AddLast( a_context );
        return true;
    }

    public void Stop( GameActionContext a_context, bool a_bStopContext = true)
    {
        if (a_context == null || m_currentContextList.Count <= 0)
        {
            return;
        }

        if( m_currentContextList.Contains( a_context) )
        {
            // The Add guard keeps a context already marked for removal from being stopped or
            // counted a second time.
            if( m_reaperList.Add( a_context ) )
            {
                if( a_bStopContext )
                    a_context.Stop();
                ++m_currentBeingRemoved;
            }
        }
    }

    public void Stop()
    {
        // Unlike Stop(context), this stops and clears everything immediately instead of waiting
        // for RunUpdate, and it also discards queued contexts that never started.
        foreach (GameActionContext context in m_currentContextList)
        {
            context.Stop();            
            context.ClearExtendedData();
        }
        m_currentContextList.Clear();

        foreach (GameActionContext context in m_queuedContextList)
        {
            context.Stop();
            context.ClearExtendedData();
        }
        m_queuedContextList.Clear();

        m_reaperList.Clear();
        m_currentBeingRemoved = 0;
    }

    public void RunUpdate()
    {
        // Reaping comes first so that slots freed by Stop or by last frame's finished contexts
        // count toward the cap check below.
        if (m_reaperList.Count > 0)
        {
            foreach (GameActionContext reap in m_reaperList)
            {
                m_currentContextList.Remove(reap);
                m_queuedContextList.Remove(reap);
            }
            m_currentBeingRemoved = 0;
            m_reaperList.Clear();
        }

        //If there's room to start a new action, get the next
        //action and try to start it.
        if ( m_currentContextList.Count < m_nMaxActions
            && m_queuedContextList.Count > 0 )
        {
            // A context whose Start fails has already been removed from the queue. It is put in
            // the reaper set only so that it is also removed from any list it might still be in.
            GameActionContext nextAction = GetNextContext();
            if( nextAction != null && nextAction.Start() == true )
                m_currentContextList.Add( nextAction );
            else if( nextAction != null)
                m_reaperList.Add( nextAction );
        }

        // A second dequeue per frame, used only when the head of the queue is forced. It ignores
        // the cap, so a forced action can run above m_nMaxActions.
        if (m_queuedContextList.Count > 0 && m_queuedContextList.First.Value.GetAction().m_bForceRunImmediately == true)
        {
            GameActionContext nextAction = GetNextContext();
            if (nextAction != null && nextAction.Start())
            {
                m_currentContextList.Add(nextAction);
            }
            else if (nextAction != null)
            {
                m_reaperList.Add(nextAction);
            }
        }

        if (m_currentContextList.Count > 0)
        {
            //Update each command list.  If update returns true,
            //then mark it for be removed
            foreach (GameActionContext context in m_currentContextList)
            {
                // A context that reports finished stays in the running list until the next
                // RunUpdate reaps it.
                if (context != null && context.Update() == true)
                {
                    if (m_reaperList.Add(context) == true)
                        ++m_currentBeingRemoved;
                }
            }
        }
    }
    public bool IsRunningAction( GameAction a_action )
    {
        foreach (GameActionContext context in m_currentContextList)
        {
            if (context.Action == a_action)
                return true;
        }
        return false;
    }
    public bool IsActionQueued( GameAction a_action )
    {
        foreach (GameActionContext context in m_queuedContextList)
        {
            if( context.Action == a_action )
                return true;
        }
        return false;
    }
    /// <summary>
    /// Returns true when the running list is empty and false when anything is running.
    /// </summary>
    public bool IsRunningAction()
    {
        if (m_currentContextList.Count > 0)
            return false;
        return true;
    }

    public bool IsRunningMaxActions()
    {
        if (((m_currentContextList.Count - m_currentBeingRemoved) >= m_nMaxActions))
            return true;
        return false;
    }

    protected GameActionContext GetLowerPriorityContext( GameActionContext a_context )
    {
        if (a_context == null || a_context.GetAction() == null)
        {
            return null;
        }
        GameActionContext lowestContext = a_context;
        foreach( GameActionContext context in m_currentContextList )
        {
            // A higher PriorityLevel number is treated as lower priority. For example, running
            // actions at levels 2 and 5 against a new one at 3 give back the level-5 context.
            if (context.GetAction().PriorityLevel > lowestContext.GetAction().PriorityLevel)
            {
                lowestContext = context;
            }
        }
        return lowestContext;
    }
    /* 
     * Get the next context in the queue and remove it from
     * the running queue.
     * If the queue is empty, return null.
     */
    public GameActionContext GetNextContext()
    {
        if( m_queuedContextList.Count <= 0)
            return null;
        GameActionContext context = m_queuedContextList.First.Value;
        m_queuedContextList.RemoveFirst();
        return context;
    }
}
