/*
 * A result applied only when its requirement list passes for a participant. In this base class
 * RunResult does nothing and returns true, IsBlocking is false, and a null requirement list counts
 * as passing. Priority is stored and returned as is.
 */
using System;

[System.Serializable]
public class Result
{
	public int				m_priority;
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public RequirementList	m_ResultRequirements = new RequirementList();

	public Result()
	{}

	public Result( Result a_copy )
	{
		// Deep-copies the requirements. If Clone yields something other than a RequirementList,
		// the new empty list from the field initializer stays.
		RequirementList requirements = ( a_copy.m_ResultRequirements.Clone () as RequirementList );
		if( requirements != null )
		{
			m_ResultRequirements = requirements;
		}
		m_priority = a_copy.m_priority; 
	}

	public virtual Result Clone()
	{
		return( new Result( this ) );
	}

	public virtual void AddToResultList( EventParticipant a_participant, ResultList a_list )
	{
		if( TestConditions( a_participant ) == true )
		{
			// Adds this same instance, not a copy.
			a_list.AddResult( this );
		}
	}

	public virtual bool IsBlocking()
	{
		return( false );
	}

	public virtual bool RunResult( EventParticipant a_participant )
	{
		return( true );
	}

	public virtual bool TestConditions( EventParticipant a_participant )
	{
		/*
			This implementation returns true as it represents a
			nullable reference and shouldn't fail on a null pointer.
			This function should be overriden by All Implementation types.
		*/
		if( m_ResultRequirements == null )
		{
			return( true );
		}

		return( m_ResultRequirements.TestRequirement( a_participant ) );
	}

	public virtual int GetPriority()
	{
		return( m_priority );
	}

	public virtual void CacheGameObjects()
	{}

	public virtual void GetDisplayInfo( EventParticipant a_participant, ref System.Collections.Generic.List< Platform.DisplayInfo > a_inOutList )
	{}
}
