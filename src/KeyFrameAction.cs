/*
 * Base command run by a KeyFrame. By default it finishes at once, lasts zero time, and does
 * nothing on Stop or Reset, so subclasses override these. The parent keyframe set by
 * InitializeAction supplies the frame and action names used in log lines.
 */
using System;

using UnityEngine;

[System.Serializable]
public class KeyFrameAction : ClickerAbility
{
    //The parent KeyFrame this Action belongs to for logging purposes.
    [PropertyFlagsAttribute(PropertyFlags.PF_NONE)]
    protected KeyFrame m_parent;

    protected static string SUBSYSTEM = "KeyFrameAction";

    public override ClickerAbility Clone()
    {
        // Only the ability fields are copied. The parent is left unset until InitializeAction runs
        // on the clone.
        ClickerAbility retAction = new KeyFrameAction();
        retAction.m_abilityVar = m_abilityVar;
        retAction.AbilityVarDataType = AbilityVarDataType;
        retAction.AbilityValue = AbilityValue;
        return retAction;
    }

    public KeyFrame Parent
    {
        get { return m_parent; }
    }

    protected string KeyframeName
    {
        get { return m_parent != null ? m_parent.GetName() : string.Empty; }
    }

    protected string ActionName
    {
        get { return m_parent != null && m_parent.Parent != null ? m_parent.Parent.GetName() : string.Empty; }
    }

    /// <summary>
    /// Returning false means not finished yet. KeyFrame.ExecuteCommands then buffers this command,
    /// and the context calls it again on every update until it returns true.
    /// </summary>
    public virtual bool RunCommand( GameActionContext a_pContext)
    {
        return true;
    }

    public virtual void Stop( GameActionContext a_pContext)
    {
        
    }

    public virtual float GetDuration( GameActionContext a_pContext)
    {
        return 0f;
    }

    public virtual void Reset ()
    {
        
    }

    public virtual void InitializeAction( GameObject a_owner, KeyFrame a_parent)
    {
        m_parent = a_parent;
    }

    void Update()
    {
        
    }

    protected virtual void LogAction( GameActionContext a_context, Platform.Logging.LogLevel a_logLevel, object a_sLogData )
    {
        float fAtTime = -1f;
        string sOwner = string.Empty;
        string sType = this.GetType().ToString();

        if (a_context != null)
        {
            fAtTime = a_context.CurrentActionTime;
            // The bool conversion is Unity's object test, which is false for a destroyed object as
            // well as for null.
            if( (bool)a_context.SourceGameObject)
                sOwner = a_context.SourceGameObject.name;
        }

        // The format indices are out of argument order. The time is printed with three decimals,
        // so 1.5 appears as 1.500.
        string logMsg = string.Format("Owner:{4}|Frame:{0}|Action:{1}|Time:{2}|Type:{5}|Data:{3}", KeyframeName, ActionName, fAtTime.ToString("n3"), a_sLogData.ToString(), sOwner, sType );

        Platform.Logging.Logger.LogMessage( SUBSYSTEM, a_logLevel, logMsg);
    }
}
