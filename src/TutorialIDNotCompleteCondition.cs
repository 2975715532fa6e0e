/*
 * Passes while the configured tutorial ID is not yet complete, the inverse of TutorialIDCondition.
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
public class TutorialIDNotCompleteCondition : Instruction.PopupCondition
{
    public int m_tutorialIDNotCompleted;

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }

    public override bool IsSatisfied()
    {
        // An ID of 0 fails here too, so an unset ID never counts as incomplete.
        if( m_tutorialIDNotCompleted == 0 )
        {
            return false;
        }

        return !EverClickerTutorialManager.Instance.IsTutorialComplete( m_tutorialIDNotCompleted );
    }
}
