/*
 * Each class overrides the base's update hook to write one Animator parameter named
 * m_variableName, or to fire a trigger. The int, float and random classes first record the
 * parameter's value so the restore hook can write it back. Int and float write a fixed saved
 * value. Random writes a random integer as a float. The two trigger classes fire either the named
 * trigger or one picked at random from a list.
 */
using UnityEngine;
using System.Collections.Generic;  

public class SetAnimationIntAction : SetAnimationValueBase
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_value = 0;
    public int m_origValue = 0;

    protected override void UpdateAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        // The original is captured on every update, so a second update before restore replaces the
        // captured value with m_value.
        m_origValue = a_animator.GetInteger(m_variableName);
        a_animator.SetInteger(m_variableName, m_value);
    }

    protected override void RestoreAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        a_animator.SetInteger(m_variableName, m_origValue);
    }
}

public class SetAnimationFloatAction : SetAnimationValueBase
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_value = 0.0f;
    public float m_origValue = 0;

    protected override void UpdateAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        m_origValue = a_animator.GetFloat(m_variableName);
        a_animator.SetFloat(m_variableName, m_value);
    }

    protected override void RestoreAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        a_animator.SetFloat(m_variableName, m_origValue);
    }
}

public class SetAnimationRandomAction : SetAnimationValueBase
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_minValueInc = 0;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_maxValueExc = 1;
    public float m_origValue = 0;

    protected override void UpdateAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        m_origValue = a_animator.GetFloat(m_variableName);
        // Random.Range with ints leaves out its upper bound, so the +1 keeps m_maxValueExc in
        // range: the defaults 0 and 1 call Range(0, 2) and write 0 or 1 as a float.
        a_animator.SetFloat(m_variableName, Random.Range(m_minValueInc, m_maxValueExc + 1));
    }

    protected override void RestoreAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        a_animator.SetFloat(m_variableName, m_origValue);
    }
}

public class SetAnimationTriggerAction : SetAnimationValueBase
{
    protected override void UpdateAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        // Only the two trigger classes check for a null animator.
        if (a_animator != null)
        {
            a_animator.SetTrigger(m_variableName);
        }
    }
}

public class SetRandomAnimationTriggerAction : SetAnimationValueBase
{
    [Tooltip("List of triggers defined within the animator that can be set via this action")]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<string> m_triggerList = new List<string> {
        "GetHit_01",
        "GetHit_02",
        "GetHit_03"
    };

    protected override void UpdateAnimationValue(GameActionContext a_context, Animator a_animator)
    {
        if (m_triggerList.Count > 0 && a_animator != null)
        {
            // The upper bound is left out, so any index from 0 to Count-1 can be picked; each of
            // the three default triggers is equally likely.
            a_animator.SetTrigger(m_triggerList[Random.Range(0, m_triggerList.Count)]);
        }
    }
}
