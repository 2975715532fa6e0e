/*
 * Keyframe command that evaluates a condition list against the context and runs either the pass or
 * the fail command block. The outcome is stored in a CommandConditionalData owned by this command
 * inside the context, so Stop can stop the block that actually ran. Conditions are evaluated again
 * on every RunCommand call, including buffered reruns. The chosen branch can therefore change
 * between frames.
 */
using System;

using UnityEngine;

[System.Serializable]
public class KeyFrameActionConditional : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public ActionConditionList m_pConditions = new ActionConditionList();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public ActionCommandBlock m_pPassCommandBlock = new ActionCommandBlock();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public ActionCommandBlock m_pFailCommandBlock = new ActionCommandBlock();

    public void AddCondition(ActionCondition a_pCondition)
    {
        m_pConditions.AddCondition(a_pCondition);
    }

    public override float GetDuration( GameActionContext a_pContext)
    {
        float fDur = 0f;

        GameObject pGameObject = a_pContext.SourceGameObject;
        // A missing or destroyed source yields zero duration, and the conditions are not
        // evaluated.
        if (!pGameObject)
        {
            return fDur;
        }

        // The duration follows the conditions as they stand now, which may differ from the branch
        // taken when the command runs.
        if( m_pConditions.Evaluate( a_pContext ) )
        {
            return m_pPassCommandBlock.GetDuration( a_pContext );
        }
        
        return m_pFailCommandBlock.GetDuration( a_pContext );
    }

    public override bool RunCommand( GameActionContext a_pContext )
    {
        if (a_pContext == null)
        {
            return true;
        }

        GameObject pGameObject = a_pContext.SourceGameObject;
        if (!pGameObject)
        {
            //Object has been deleted...  erase all data
            //and don't run any more commands.
            return true;
        }

        if( m_pConditions == null )
            return true;

        bool bFinished = true;

        // The lookup is keyed by this command as owner, so several conditionals sharing one
        // context each keep their own record. The record is created on the first run and reused on
        // reruns.
        CommandConditionalData data = a_pContext.GetDataByType<CommandConditionalData>( this );
        if( data == null )
        {
            data = new CommandConditionalData();
            a_pContext.AddData( data, this );
        }


        data.SetPassed( m_pConditions.Evaluate( a_pContext ) );
        if( data.IsPassed() )
        {
            // If the chosen block reports not finished, this command returns false and stays in
            // the context's buffer.
            bFinished &= m_pPassCommandBlock.ExecuteCommands( a_pContext, a_pContext.GetAction(), pGameObject );
        }
        else
        {
            bFinished &= m_pFailCommandBlock.ExecuteCommands( a_pContext, a_pContext.GetAction(), pGameObject );
        }

        return bFinished;
    }

    public override void Stop( GameActionContext a_pContext )
    {
        if( a_pContext == null )
            return;

        // No record means this command never ran in this context, so there is no block to stop.
        CommandConditionalData data = a_pContext.GetDataByType<CommandConditionalData>( this );
        if( data == null )
            return;

        if (data.IsPassed())
        {
            m_pPassCommandBlock.Stop(a_pContext);
        }
        else
        {
            m_pFailCommandBlock.Stop(a_pContext);
        }
    }

    public override void InitializeAction( GameObject a_owner, KeyFrame a_parent )
    {
        base.InitializeAction( a_owner, a_parent );

        // Both blocks get the same owner and parent keyframe as this command. The conditions are
        // initialized after the blocks.
        if (m_pPassCommandBlock != null)
            m_pPassCommandBlock.InitializeAction( a_owner, a_parent );

        if( m_pFailCommandBlock != null )
            m_pFailCommandBlock.InitializeAction( a_owner, a_parent );

        if( m_pConditions != null )
            m_pConditions.Initialize();
    }
}
