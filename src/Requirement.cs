using System;

[System.Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class Requirement
{
	/// <summary>
	/// When set, the owning list inverts the TestRequirement result; ValidateRequirement is not
	/// inverted.
	/// </summary>
	public bool m_applyNOT = false;
	/// <summary>
	/// Joins this requirement to the next one in a RequirementList, not to the previous one.
	/// </summary>
	public Operator m_operator = Operator.ROP_AND;

	public enum Operator
	{
		ROP_AND,
		ROP_OR
	}

	public Requirement()
	{}

	public Requirement( Requirement a_copy )
	{
		m_applyNOT = a_copy.m_applyNOT;
		m_operator = a_copy.m_operator;
	}

	public virtual Requirement Clone()
	{
		return( new Requirement( this ) );
	}

	public virtual bool ValidateRequirement( EventParticipant a_participant )
	{
		/*
			Nullable data returns this to avoid any required data failures
			This function should be overriden by All Implementation types.
		*/
		return( true );
	}

	public virtual bool TestRequirement( EventParticipant a_participant )
	{
		/* 
			Nullable data returns this to avoid any required data failures
			This function should be overriden by All Implementation types.
		*/
		return( true );
	}

	/// <summary>
	/// Appends to the caller's list; the base adds nothing.
	/// </summary>
	public virtual void GetDisplayInfo( EventParticipant a_participant, ref System.Collections.Generic.List< Platform.DisplayInfo > a_inOutList )
	{
	}

	public void SetApplyNOT( bool a_val )
	{
		m_applyNOT = a_val;
	}

	public bool GetApplyNOT()
	{
		return( m_applyNOT );
	}

	public void SetOperator( Operator a_op )
	{
		m_operator = a_op;
	}

	public Operator GetOperator()
	{
		return( m_operator );
	}

}
