/*
 * Combines child requirements, kept in a JSON-format SerializedListBridge, into one test evaluated
 * left to right with no precedence. Each child's own operator says how the next child joins the
 * running result. A child passes when ValidateRequirement is true and its TestRequirement, XORed
 * with its NOT flag, is true. GetRequirementOfType and GetAllRequirementsOfType match the exact
 * runtime type, so subclasses of T are not returned.
 */
using System;

namespace ServerShared
{
	[System.Serializable]
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public class RequirementList : Requirement
	{
		public SerializedListBridge m_requirements = new SerializedListBridge( typeof( Requirement ), SerializerBridgeFormat.JSON );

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
				if( req.ValidateRequirement( a_participant ) == false )
				{
					return( false );
				}
			}

			return( true );
		}

		public override bool TestRequirement( EventParticipant a_participant )
		{
			// An empty list passes without calling any child.
			if( m_requirements.Count == 0 )
			{
				return( true );
			}

			// Initial value is this operator
			Operator op = Operator.ROP_AND;
			// The first child always sets the result, since AND with true evaluates it. The last
			// child's operator is never used.
			bool bResult = true;

			foreach( Requirement requirement in m_requirements )
			{
				// Example with A (OR), B (AND), C: A false sets false, OR lets B run and B true
				// sets true, then AND lets C decide, giving (A or B) and C. An AND after false or
				// an OR after true skips the child entirely.
				switch( op )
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

		public SerializedListBridge GetRequirements()
		{
			return( m_requirements );
		}

		protected bool AuditRequirements()
		{
			bool bChanged = false;
			foreach( Requirement requirement in m_requirements )
			{
				if( requirement == null )
				{
					m_requirements.Remove( requirement );
					bChanged = true;
				}
			}

			// True means no null entry was found.
			return( !bChanged );
		}

		public T GetRequirementOfType<T>() where T : Requirement
		{
			foreach( Requirement req in m_requirements )
			{
				if( req == null )
				{
					continue;
				}
				else
				{
					if( req.GetType () == typeof( T ) )
					{
						return( req as T );
					}
				}
			}

			return( null );
		}

		public System.Collections.Generic.List<T> GetAllRequirementsOfType<T>() where T : Requirement
		{
			// A fresh list on each call, empty when nothing matches.
			System.Collections.Generic.List<T> returnList = new System.Collections.Generic.List<T>();

			foreach( Requirement req in m_requirements )
			{
				if( req == null )
				{
					continue;
				}
				else
				{
					if( req.GetType () == typeof( T ) )
					{
						returnList.Add( req as T );
					}
				}
			}

			return( returnList );
		}
	}
}
