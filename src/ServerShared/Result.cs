using System;

namespace ServerShared
{
	[System.Serializable]
	public class Result
	{
		public int				m_priority;
		[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
		public RequirementList	m_ResultRequirements = new RequirementList();

		public Result()
		{}

		/// <summary>
		/// Adds this result to the list only when its conditions pass now.
		/// </summary>
		public virtual void AddToResultList( EventParticipant a_participant, ResultList a_list )
		{
			if( TestConditions( a_participant ) == true )
			{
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

		/// <summary>
		/// A result with no requirement list always passes.
		/// </summary>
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
	}
}
