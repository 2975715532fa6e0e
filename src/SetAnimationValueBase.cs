using System;
using UnityEngine;
using Platform;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Base class for set animation value actions.
/// </summary>
[Serializable]
public class SetAnimationValueBase : KeyFrameAction
{
    /// <summary>
    /// Timeline Id which the action will target for running the command
    /// rather than the game object itself.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;

    /// <summary>
    /// Hashed previous timeline id.
    /// </summary>
    protected int m_hashedTimelineID = 0;

    /// <summary>
    /// Variable name to modify.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_variableName = null;

    /// <summary>
    /// Constructor
    /// </summary>
    public SetAnimationValueBase() {}

    /// <summary>
    /// Update the specified animation value. implmented in child classes
    /// </summary>
    /// <param name="a_context">Action context.</param>
    /// <param name="a_animator">Animator.</param>
    protected virtual void UpdateAnimationValue(GameActionContext a_context, Animator a_animator)
    {
    }

	/// <summary>
	/// Undoes UpdateAnimationValue when the action is stopped; the base implementation does
	/// nothing.
	/// </summary>
	protected virtual void RestoreAnimationValue(GameActionContext a_context, Animator a_animator) {}

    /// <summary>
    /// Gets the animator.
    /// </summary>
    /// <returns>The animator.</returns>
    /// <param name="a_context">Action context.</param>
    protected Animator GetAnimator(GameActionContext a_context)
    {
        Animator animator = null;

        if (a_context != null)
        {
            // A hash of 0 means no timeline id was given, so the animator is looked up under the
            // source object.
            if (m_hashedTimelineID == 0)
            {
                if (a_context.SourceGameObject)
                {
                    animator = a_context.SourceGameObject.GetComponentInChildren<Animator>();
                }
            }
            else
            {
                // Otherwise the animator is taken from the context object registered under the
                // hashed timeline id.
                GameObjectContextData data = a_context.GetExtendedDataByType<GameObjectContextData>(m_hashedTimelineID);
                if (data != null && data.GameObject != null)
                {
                    animator = data.GameObject.GetComponentInChildren<Animator>();
                }
            }
        }

        return animator;
    }

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);
		if(!string.IsNullOrEmpty(m_timelineID))
		{
			// The string id is hashed once and then cleared, so after initialization
			// m_hashedTimelineID is the only record of it and calling InitializeAction again keeps
			// the hash.
			m_hashedTimelineID = ExtendedContextData.GenerateID(m_timelineID);
			m_timelineID = null;
		}
	}
    
    public override bool RunCommand(GameActionContext a_context)
    {
        Animator animator = GetAnimator(a_context);
        if (animator != null)
        {
            UpdateAnimationValue(a_context, animator);
        }

        return true;
    }

    public override void Stop(GameActionContext a_context)
    {
        Animator animator = GetAnimator(a_context);
        if (animator != null)
        {
            RestoreAnimationValue(a_context, animator);
        }
    }
};
