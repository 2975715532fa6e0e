/*
 * Passes once the configured tutorial ID is marked complete by EverClickerTutorialManager.
 * CanConditionStart uses the same test.
 */
using System;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using UnityEngine.UI;

[Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class TutorialIDCondition : Instruction.PopupCondition
{
    public int m_tutorialIDCompleted;

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }

    public override bool IsSatisfied()
    {
        // An ID of 0 is treated as unset and never passes, without asking the manager.
        if( m_tutorialIDCompleted == 0 )
        {
            return false;
        }

        return EverClickerTutorialManager.Instance.IsTutorialComplete( m_tutorialIDCompleted );
    }
}
