/*
 * Holds one timed step of a GameAction: a serialized list of KeyFrameAction commands that run
 * together when the action reaches this keyframe's time. OnPostLoad restores the command list.
 * Initialize binds each command to the owner and to the parent action. ExecuteCommands runs each
 * command against a GameActionContext. Any command that reports it is not finished is passed to
 * that context's command buffer, which reruns it on later updates. GetDuration, Reset and Stop
 * forward to every non-null command.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class KeyFrame
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_sName;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_fTime;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public SerializedList m_gameObjectCommands = new SerializedList(typeof(KeyFrameAction));

    List<KeyFrameAction>  m_commandInstances;

    protected GameAction m_parent;

    public GameAction Parent
    {
        get { return m_parent; }
    }

    public void OnPostLoad()
    {
        // The list type is set before LoadList so that loaded entries are read back as
        // KeyFrameAction.
        m_gameObjectCommands.SetListType( typeof(KeyFrameAction) );
        m_gameObjectCommands.LoadList();

    }
    public string GetName()
    {
        return m_sName;
    }

    public float GetTime()
    {
        return m_fTime;
    }

    public float GetDuration( GameActionContext a_context )
    {
        float fDur = 0f;

        // Durations are summed, so commands count as running one after another; two commands of
        // 0.5 and 1.2 give 1.7. Null entries are skipped.
        SerializedList.Iterator<KeyFrameAction> iter = m_gameObjectCommands.GetIterator<KeyFrameAction>();
        while (iter.MoveNextNotNull())
        {
            fDur += iter.Item.GetDuration( a_context );
        }

        return fDur;
    }
    
    public void Initialize( GameObject a_owner, GameAction a_parentAction )
    {
        // Clearing rather than appending keeps a second Initialize from listing the same commands
        // twice.
        if( m_commandInstances != null )
        {
            m_commandInstances.Clear();
        }
        else
        {
            m_commandInstances = new List<KeyFrameAction>();
        }

        m_parent = a_parentAction;

        SerializedList.Iterator<KeyFrameAction> iter = m_gameObjectCommands.GetIterator<KeyFrameAction>();
        while (iter.MoveNextNotNull())
        {
            // Each command is given this keyframe as its parent, which its log messages read for
            // the frame and action names.
            iter.Item.InitializeAction( a_owner, this );
            m_commandInstances.Add( iter.Item );
        }
    }

    public bool ExecuteCommands( GameActionContext a_context )
    {
        if (a_context == null)
        {
            Platform.Logging.Logger.LogError("KeyFrame", "ExecuteCommands called with an invalid context");
            // Invalid input returns true just like success, so the result never signals an error.
            return true;
        }

        if (Parent == null)
        {
            Platform.Logging.Logger.LogError("KeyFrame", string.Format("Parent GameAction is NULL for action being run by {0}.  Context's action name:  {1}", a_context.SourceGameObject != null ? a_context.SourceGameObject.name : string.Empty, a_context.GetAction() != null ? a_context.GetAction().GetName() : string.Empty ) );
            return true;
        }

        // MaxRunTime only grows. If it is 2.0 and this keyframe sits at 3.5, it becomes 3.5; a
        // keyframe at 1.0 leaves it unchanged.
        if( m_fTime > Parent.MaxRunTime )
            Parent.MaxRunTime = m_fTime;

        if( m_gameObjectCommands != null )
        {
            SerializedList.Iterator<KeyFrameAction> iter = m_gameObjectCommands.GetIterator<KeyFrameAction>();
            // MoveNext, not MoveNextNotNull, is used here so that null entries reach the error log
            // with their index.
            while (iter.MoveNext())
            {
                // The context becomes inactive when it is stopped or through SetActive, possibly
                // by an earlier command in this loop. The remaining commands of this keyframe are
                // then skipped.
                if (!a_context.IsActive())
                {
                    break;
                }

                KeyFrameAction pCommand = iter.Item;
                if (pCommand == null)
                {
                    Platform.Logging.Logger.LogError("KeyFrame", string.Format("m_gameObjectCommands[{0}] is invalid", iter.Index));
                    continue;
                }
                

                if( pCommand.RunCommand( a_context ) == false )
                {
                    // An unfinished command is buffered under this keyframe. The context's Update
                    // calls RunCommand on it again each frame until it returns true, and the
                    // context's Stop calls its Stop.
                    a_context.AddCommandToBuffer( this, pCommand );
                }
            }
        }

        return true;
    }
    
    public void Reset()
    {
        SerializedList.Iterator<KeyFrameAction> iter = m_gameObjectCommands.GetIterator<KeyFrameAction>();
        while (iter.MoveNextNotNull())
        {
            iter.Item.Reset();
        }
    }

    public void Stop( GameActionContext a_context )
    {
        SerializedList.Iterator<KeyFrameAction> iter = m_gameObjectCommands.GetIterator<KeyFrameAction>();
        while (iter.MoveNextNotNull())
        {
            iter.Item.Stop( a_context );
        }
    }
}
