/*
 * A key-frame action whose run does nothing and reports success.
 */
using UnityEngine;

public class ApplyWorldTransitionAction : KeyFrameAction
{
    public ApplyWorldTransitionAction()
    {
    }

    public override bool RunCommand(GameActionContext a_context)
    {
        return true;
    }
};
