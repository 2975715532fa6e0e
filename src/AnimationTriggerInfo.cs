/*
 * Describes one serialized Animator parameter change: the parameter type, its name, and a value
 * for int, float or bool. SetAnimationTrigger picks the UIUtils setter that matches the type and
 * reads only the matching value field.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationTriggerInfo
{
	public enum VariableType
	{
		/// <summary>
		/// None is the default for a new instance, and SetAnimationTrigger has no case for it, so
		/// it does nothing.
		/// </summary>
		None,
		Trigger,
		Int,
		Float,
		Bool
	}

	[SerializeField]
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	private VariableType m_varType;

	[SerializeField]
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	private string m_varName;

	[SerializeField]
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	private int m_intVarValue;

	[SerializeField]
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	private float m_floatVarValue;

	[SerializeField]
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	private bool m_boolVarValue;

	public AnimationTriggerInfo()
	{
	}

	/// <summary>
	/// Copies every field one by one; a null a_copy throws.
	/// </summary>
	public AnimationTriggerInfo( AnimationTriggerInfo a_copy )
	{
		m_varType       = a_copy.m_varType;
		m_varName       = a_copy.m_varName;
		m_intVarValue   = a_copy.m_intVarValue;
		m_floatVarValue = a_copy.m_floatVarValue;
		m_boolVarValue  = a_copy.m_boolVarValue;
	}

    public VariableType VarType { get { return m_varType; } }
    public string VarName { get { return m_varName; } }
    public int IntVarValue { get { return m_intVarValue; } }
    public float FloatVarValue { get { return m_floatVarValue; } }
    public bool BoolVarValue { get { return m_boolVarValue; } }

	public static void SetAnimationTrigger( AnimationTriggerInfo a_triggerInfo, Animator a_animator )
	{
		// A null info is ignored; the animator is passed to UIUtils as it is.
		if ( a_triggerInfo == null )
		{
			return;
		}

		switch ( a_triggerInfo.VarType )
		{
			case VariableType.Trigger:
				UIUtils.SetTrigger( a_animator, a_triggerInfo.VarName );
				break;
			case VariableType.Bool:
				UIUtils.SetBool( a_animator, a_triggerInfo.VarName, a_triggerInfo.BoolVarValue );
				break;
			case VariableType.Int:
				UIUtils.SetInteger( a_animator, a_triggerInfo.VarName, a_triggerInfo.IntVarValue );
				break;
			case VariableType.Float:
				UIUtils.SetFloat( a_animator, a_triggerInfo.VarName, a_triggerInfo.FloatVarValue );
				break;
		}
	}
}
