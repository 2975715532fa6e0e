using System;
using UnityEngine;

using Platform;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Set animation bool action.
/// </summary>
[Serializable]
public class SetAnimationBoolAction : SetAnimationValueBase
{
    protected bool m_origValue = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_value;

    /// <summary>
    /// Constructor
    /// </summary>
    public SetAnimationBoolAction() {}

    /// <summary>
    /// Update the specified animation value. implmented in child classes
    /// </summary>
    /// <param name="a_context">Action context.</param>
    /// <param name="a_animator">Animator.</param>
    protected override void UpdateAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        // The current value is saved just before overwriting it, so Stop restores the state from
        // the most recent run.
        m_origValue = a_animator.GetBool(m_variableName);
        a_animator.SetBool(m_variableName, m_value);
    }

	protected override void RestoreAnimationValue(GameActionContext a_context, Animator a_animator)
	{
        // Restores the value saved by the last update; if the action never ran, this writes false.
        a_animator.SetBool(m_variableName, m_origValue);
	}
};
