/*
 * Combines child requirements into one test that is evaluated left to right with no precedence;
 * each child's own operator decides how the next child joins the running result. A child passes
 * when ValidateRequirement is true and its TestRequirement, XORed with its NOT flag, is true. Null
 * children are skipped here, and AuditRequirements can strip them.
 */
using System;

[System.Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class RequirementList : Requirement
{
	public SerializedList	m_requirements = new SerializedList( typeof( Requirement ) );

	public RequirementList()
	{}

	/// <summary>
	/// Null entries are dropped; the base fields (NOT flag, operator) are copied.
	/// </summary>
	public RequirementList( RequirementList a_copy ) : base( a_copy )
	{
		foreach( Requirement req in a_copy.m_requirements )
		{
			if( req == null )
			{
				continue;
			}

			m_requirements.Add( req.Clone() );
		}
	}

	public virtual void Initialize()
	{
		m_requirements.SetListType( typeof( Requirement ) );
		m_requirements.LoadList();
	}

	public virtual void OnPostLoad()
	{
		// Restores the element type when the list reads back as object.
		if( m_requirements.GetListType() == typeof( object ) )
		{
			m_requirements.SetListType( typeof( Requirement ) );
		}
	}

	public override Requirement Clone()
	{
		return( new RequirementList( this ) );
	}

	public override bool ValidateRequirement( EventParticipant a_participant )
	{
		foreach( Requirement req in m_requirements )
		{
			if( req == null )
			{
				continue;
			}

			if( req.ValidateRequirement( a_participant ) == false )
			{
				return( false );
			}
		}

		return( true );
	}

	public override bool TestRequirement( EventParticipant a_participant )
	{
		// An empty list passes, and so does one holding only nulls, since bResult starts true.
		if( m_requirements.Count == 0 )
		{
			return( true );
		}

		// Initial value is this operator
		Operator	op = Operator.ROP_AND;
		bool		bResult = true;

		foreach(Requirement requirement in m_requirements)
		{
			if( requirement == null )
			{
				continue;
			}

			// Example with A (OR), B (AND), C: A false sets false, OR lets B run and B true sets
			// true, then AND lets C decide, giving (A or B) and C. An AND after false or an OR
			// after true skips the child entirely.
			switch(op)
			{
				case Operator.ROP_AND:
					if( bResult == true )
					{
						bResult = requirement.ValidateRequirement( a_participant ) &&
						( requirement.GetApplyNOT() ^ requirement.TestRequirement( a_participant ) );
					}
				break;
				case Operator.ROP_OR:
					if( bResult == false )
					{
						bResult = requirement.ValidateRequirement( a_participant ) &&
						( requirement.GetApplyNOT() ^ requirement.TestRequirement( a_participant ) );
					}
				break;
			}

			// Cache the operator for our next pass through.
			op = requirement.GetOperator();
		}

		return( bResult );
	}

	public void AddRequirement( Requirement a_newReq )
	{
		m_requirements.Add( a_newReq );
	}

	public SerializedList GetRequirements()
	{
		return( m_requirements );
	}

	protected bool AuditRequirements()
	{
		bool bChanged = false;
		// Walks backwards so RemoveAt does not shift entries still to check; returns true only
		// when nothing was removed.
		for( int i = m_requirements.Count - 1; i >= 0; i-- )
		{
			if( m_requirements[ i ] == null )
			{
				m_requirements.RemoveAt( i );
				bChanged = true;
			}
		}

		return( !bChanged );
	}

	public override void GetDisplayInfo( EventParticipant a_participant, ref System.Collections.Generic.List< Platform.DisplayInfo > a_inOutList )
	{
		foreach( Requirement requirement in m_requirements )
		{
			if( requirement == null )
				continue;

			requirement.GetDisplayInfo( a_participant, ref a_inOutList );
		}
	}
}
