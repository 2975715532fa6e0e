using UnityEngine;

/// <summary>
/// Apply Hero Transform Action.
/// 
/// DO NOT USE... SEE GAMEPLAY
/// </summary>
public class ApplyHeroTransformAction : KeyFrameAction
{
    public ApplyHeroTransformAction()
    {
    }

    /// <summary>
    /// The action has no effect and always succeeds.
    /// </summary>
    public override bool RunCommand(GameActionContext a_context)
    {
        return true;
    }

    public override void Stop(GameActionContext a_pContext)
    {
    }
};
