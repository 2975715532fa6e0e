using UnityEngine;
using System.Collections.Generic;
using System;
using ServerShared;

//An action that is currently running.
public class GameActionContext
{
    //Time that this context started running.
    protected float m_fStartTime = 0f;

    //Current time in the course of this action.  Used to calculate
    //what keyframes/actions we need to run this frame.
    protected float m_currentActionTime = 0f;

    //Keeps track of the last action time this action ran.
    //Used by reverse actions to ensure they only run the correct bundles of actions.
    protected float m_lastActionTime = -1f;

    //What action we actually using.
    protected GameAction m_pCurrentAction = null;

    //What keyframe is our final stop point, if we have one.
    protected KeyFrame m_pTargetKeyFrame = null;

    //What is the source of the current Action
    protected GameObject               m_sourceObject;

    //Other non-GameObject sourced data.  Used mainly for Command Actions.
    protected List<CommandActionData>  m_data = new List<CommandActionData>();

    //Extended to allow for variable state data to be stored and tracked independent of all other Instances.
    protected Dictionary<int, ExtendedContextData> m_extendedData = new Dictionary<int, ExtendedContextData>();

    /// <summary>
    /// The fields m_nPriorityLevel and m_fDurationScale default to 0 and 1, i.e. lowest priority
    /// number and no scaling.
    /// </summary>
    protected int m_nPriorityLevel = 0;

    protected bool m_bActive = true;
    
    /// <summary>
    /// An atomic context jumps straight to the action's last keyframe time instead of following
    /// wall time.
    /// </summary>
    protected bool m_bAtomic = false;

    protected float m_fDurationScale = 1.0f;

    /// <summary>
    /// When false, Stop skips the action's Stop and the buffered commands' Stop calls, but the
    /// buffer is still cleared.
    /// </summary>
    protected bool m_bStopAction = true;

    public delegate void Del(GameActionContext a_pActionContext);
    /// <summary>
    /// Called at most once. CallDelegate nulls it after invoking, so it does not fire again on both
    /// finish and Stop.
    /// </summary>
    Del m_pCallback = null;

    //A list of any commands that ran but couldn't complete in one frame.
    protected Dictionary<KeyFrame, List<KeyFrameAction>> m_commandBuffer = new Dictionary<KeyFrame, List<KeyFrameAction>>();
    public GameActionContext()
    {

    }

    public GameActionContext( GameObject a_pSource, GameAction a_pAction, CommandActionData a_pData = null, Del a_pCallBack = null )
    {
        m_sourceObject = a_pSource;

        if( a_pCallBack != null )
            m_pCallback = a_pCallBack;

        if( a_pData != null )
            AddData(a_pData, null);

        m_pCurrentAction = a_pAction;
    }

    public virtual GameAction Action
    {
        get { return m_pCurrentAction; }
    }

    public virtual bool Atomic
    {
        get { return m_bAtomic; }
        set { m_bAtomic = value; }
    }

    public virtual GameObject SourceGameObject
    {
        get { return m_sourceObject; }
    }

    public float LastActionTime
    {
        get { return m_lastActionTime;  }
        set { m_lastActionTime = value; }
    }

    public float CurrentActionTime
    {
        get { return m_currentActionTime; }
    }
    // Free any data we allocated for mainting the context
    public void CleanUp()
    {
        // Clears each entry and then empties the map. ClearExtendedData only clears the entries
        // and keeps the keys.
        foreach( KeyValuePair<int, ExtendedContextData> dataPair in m_extendedData )
        {
            dataPair.Value.Clear();
        }
        m_extendedData.Clear();
    }

    public void AddCommandToBuffer( KeyFrame a_keyFrame, KeyFrameAction a_action )
    {
        if( a_keyFrame == null || a_action == null )
        {
            return;
        }

        List<KeyFrameAction> bufferList; 
        if( m_commandBuffer.ContainsKey(a_keyFrame) == false)
        {
            bufferList = new List<KeyFrameAction>();
            m_commandBuffer.Add(a_keyFrame, bufferList);
        }
        else
        {
            bufferList = m_commandBuffer[ a_keyFrame ];
        }
        bufferList.Add( a_action );
    }
    public void AddData( CommandActionData a_pData, KeyFrameAction a_pOwner = null )
    {
        // An owner of null registers the data as shared; GetDataByType with a non-null owner can
        // be filtered by it.
        a_pData.SetOwner(a_pOwner);
        m_data.Add( a_pData );
    }

    public void CallDelegate()
    {
        if( m_pCallback != null )
        {
            m_pCallback( this );
            m_pCallback = null;
        }
    }

    public List<CommandActionData> GetCommandDataList()
    {
        return m_data;
    }

    public GameAction GetAction()
    {
        return m_pCurrentAction;
    }

    public float GetDurationScale()
    {
        return m_fDurationScale;
    }

    //Get a data instance by type (can be blocked by a KeyFrameAction "owner")
    public T GetDataByType<T>( KeyFrameAction a_pOwner = null ) where T : CommandActionData
    {
        for( int i = 0; i < m_data.Count; i++ )
        {
            T dataType = m_data[i] as T;
            if( dataType != null )
            { 
                if(dataType.IsOwner( a_pOwner ) )
                    return dataType;
            }
        }
        return null;
    }

    //Get all instances of a data type (can also be be blocked by the associated KeyFrameAction "owner")
    public void GetDataByType<T>( List<T> pResults, KeyFrameAction a_pOwner) where T : CommandActionData
    {
        for( int i = 0; i < m_data.Count; i++ )
        {
            T dataType = m_data[i] as T;
            if( dataType != null )
            { 
                if(dataType.IsOwner( a_pOwner ) )
                    pResults.Add( dataType );
            }
        }
    }

    /// <summary>
    /// Looks up data with no owner filter and creates and attaches a default instance when none
    /// exists, so the result is never null.
    /// </summary>
    public T GetRequiredDataByType<T>() where T : CommandActionData, new()
    {
        T res = GetDataByType<T>(null);

        if (res == null)
        {
            res = new T();
            AddData(res, null);
        }

        return res;
    }
    public void AddExtendedData( int a_ID, ExtendedContextData a_data )
    {
        if( a_data == null )
            return;
        // The same instance is re-owned by this context, and any earlier entry with the same ID is
        // replaced.
        a_data.Owner = this;
        a_data.ID = a_ID;
        if( m_extendedData.ContainsKey( a_ID ))
        {
            m_extendedData[a_ID] = a_data;
        }
        else
        {
            m_extendedData.Add( a_ID, a_data );
        }
    }

    public void AddExtendedData( string a_ID, ExtendedContextData a_data )
    {
        AddExtendedData( ExtendedContextData.GenerateID( a_ID ), a_data );
    }

    public T GetExtendedDataByType<T>( int a_ID ) where T:ExtendedContextData
    {
        T extendedData = null;
        ExtendedContextData outData;
        if( m_extendedData.TryGetValue( a_ID, out outData ) )
        {
            if( outData is T )
            {
                extendedData = outData as T;
            }
        }
        return extendedData;
    }

    public void ClearExtendedData()
    {
        foreach( KeyValuePair<int, ExtendedContextData> dataPair in m_extendedData )
        {
            dataPair.Value.Clear();
        }
    }

    public KeyFrame GetTargetKeyFrame()
    {
        return m_pTargetKeyFrame;
    }

    public bool IsActive()
    {
        return m_bActive;
    }

    public void RemoveData( CommandActionData a_pData )
    {
        m_data.Remove( a_pData );
    }

    public bool RemoveDataByType<T>() where T:EventData
    {
        foreach( CommandActionData data in m_data )
        {
            // Matches the exact type only, not subclasses. It removes the first match and returns
            // right away, so removing while enumerating does not throw.
            if( data.GetType() == typeof(T) )
            {
                m_data.Remove( data );
                return true;
            }
        }
        return false;
    }

    public void SetAction( GameAction a_Action )
    {
        m_pCurrentAction = a_Action;
    }

    // Note: if we override any keyframes in the game action
    // the wind and time offsets may change.  To counter this
    // will should either dynamically calculate global offsets from
    // the Time() and check to see if it's overriden whn adding
    // currentaction time, OR, call SetActive to reset them when
    // the GameActionReferrer node becomes activated.
    public void SetActive( KeyFrame a_pKeyFrame, bool a_bActive )
    {
        if (m_bActive == a_bActive)
        {
            return;
        }

        m_bActive = a_bActive;
        // a_pKeyFrame is dereferenced only when the active state actually changes. Start time is
        // set back so that elapsed time resumes from the keyframe, for example keyframe 2.0 at
        // level time 10.0 gives start time 8.0.
        m_currentActionTime = a_pKeyFrame.GetTime();
        m_fStartTime = CurrentTime() - m_currentActionTime;
    }

    public void SetCallback( Del a_pCallback )
    {
        m_pCallback = a_pCallback;
    }

    public void SetData( List<CommandActionData> a_data )
    {
        m_data = a_data;
    }

    public void SetDurationScale( float a_fScale )
    {
        m_fDurationScale = a_fScale;
    }

    public void SetSourceGameObject( GameObject a_source )
    {
        m_sourceObject = a_source;
    }

    public void SetStopValue( bool a_bShouldStop )
    {
        m_bStopAction = a_bShouldStop;
    }

    public void SetTargetKeyFrame( KeyFrame a_pKeyFrame )
    {
        m_pTargetKeyFrame = a_pKeyFrame;
        if( a_pKeyFrame != null )
        {
            // Pins both times to the keyframe so that later Updates measure from there rather than
            // from the original start.
            m_currentActionTime = m_lastActionTime = m_pTargetKeyFrame.GetTime();
            m_fStartTime = CurrentTime() - m_currentActionTime;
        }
    }

    public bool Start()
    {
        if( m_pCurrentAction == null)
        {
            return false;
        }

        // A negative start time tells Update to latch the current level time on the first frame of
        // the run.
        m_fStartTime = -1f;
        m_lastActionTime = -1f;

        m_pCurrentAction.Reset();
        // An atomic action runs its whole update at once during Start.
        if( m_bAtomic == true )
            Update();

        return true;
    }

    public bool Stop()
    {
        if( m_pCurrentAction != null && m_bStopAction == true )
        {
            // The action's Stop receives the time reached, so it can handle only the keyframes
            // that were already run.
            m_pCurrentAction.Stop( this, m_currentActionTime );
        }

        if( m_commandBuffer.Count > 0 )
        {
            if( m_bStopAction == true )
            {
                foreach( KeyValuePair<KeyFrame, List<KeyFrameAction>> action in m_commandBuffer )
                {
                    List<KeyFrameAction> actionList = action.Value;
                    foreach( KeyFrameAction frameAction in actionList )
                    {
                        frameAction.Stop( this );
                    }
                    actionList.Clear();
                }
            }

            m_commandBuffer.Clear();
        }

        m_bActive = false;
        CallDelegate();


        // Clearing the action makes any later Update return true at once, so the scheduler reaps
        // the context.
        m_pCurrentAction = null;
        CleanUp();
        return true;
    }

    public bool Update()
    {
        if( m_pCurrentAction == null )
        {
            return true;
        }

        //NOTE:  Even if the action itself is not completed, it's possible that
        // not all commands are finished, so make sure we run at least run them
        // until we are actually done, if any are left.

        bool bFinished = UpdateCommandBuffer();

        if( m_bActive == true )
        {
            if( m_bAtomic == true )
            {
                m_currentActionTime = m_pCurrentAction.GetLastKeyFrameTime();
            }
            else
            {
                if( m_fStartTime < 0f )
                {
                    m_fStartTime = CurrentTime();
                }

                // Elapsed time since the first active frame, in level time, so a level reload
                // resets the clock.
                m_currentActionTime = CurrentTime() - m_fStartTime;
            }
        }

        if( m_bActive == true )
        {
            if( m_pCurrentAction.UpdateAction( this ) == false || m_commandBuffer.Count != 0 )
            {
                bFinished = false;
            }

            // A target keyframe holds the context at that keyframe's time each frame and keeps it
            // from finishing.
            if( m_pTargetKeyFrame != null )
            {
                bFinished = false;
                m_currentActionTime = m_lastActionTime = m_pTargetKeyFrame.GetTime(); //prevents the current Time() from being added to the start time offset.
                m_fStartTime = CurrentTime() - m_currentActionTime;
            }
            else
            {
                m_lastActionTime = m_currentActionTime;
            }
        }

        if( bFinished == true )
        {
            CallDelegate();
            CleanUp();
        }

        return bFinished;
    }


    public bool UpdateCommandBuffer()
    {
        if( m_commandBuffer.Count == 0 )
        {
            return true;
        }

        // Emptied keys are collected and removed after the loop, because the dictionary cannot
        // change while it is enumerated.
        List<KeyFrame>                       framesToRemove = new List<KeyFrame>();
        foreach( KeyValuePair<KeyFrame, List<KeyFrameAction>> action in m_commandBuffer )
        {
            List<KeyFrameAction> actionList           = action.Value;
            List<KeyFrameAction> commandsFinishedList = new List<KeyFrameAction>();
            foreach( KeyFrameAction frameAction in actionList )
            {
                // RunCommand returns true when the command has finished. Unfinished commands stay
                // buffered and run again next frame.
                if( frameAction.RunCommand( this ) == true )
                {
                    commandsFinishedList.Add( frameAction );
                }
            }

            foreach( KeyFrameAction frameAction in commandsFinishedList )
            {
                actionList.Remove( frameAction );
            }
            commandsFinishedList.Clear();

            if( actionList.Count == 0 )
            {
                framesToRemove.Add( action.Key );
            }
        }

        if( framesToRemove.Count > 0 )
        {
            foreach( KeyFrame key in framesToRemove )
            {
                m_commandBuffer.Remove( key );
            }
        }

        return m_commandBuffer.Count == 0;
    }

    protected float CurrentTime()
    {
        // Level-relative time, so context times restart when a level loads.
        return Time.timeSinceLevelLoad;
    }
}
