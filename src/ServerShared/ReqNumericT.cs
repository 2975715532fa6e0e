/*
 * Compares a value read from an EventParticipant against a right operand with the stored operator,
 * via IComparable.CompareTo. The operator is checked first: an unset one logs an error and fails
 * before any argument is fetched. GetNumericArgument supplies the left value and can clear the
 * valid flag. GetRightValue supplies the right value, m_numericValue by default, so a subclass can
 * compare against a value derived from the participant.
 */
using System;

namespace ServerShared
{
	[System.Serializable]
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public class ReqNumericT<T> : Requirement where T:IComparable
	{
		public T m_numericValue = default( T );
		public OPERATOR_TYPE m_operatorType = OPERATOR_TYPE.OPERATOR_UNKNOWN;

		public ReqNumericT(){}
		public ReqNumericT( OPERATOR_TYPE a_eOperator, T a_Value )
		{
			m_operatorType	= a_eOperator;
			m_numericValue	= a_Value;
		}

		public ReqNumericT( ReqNumericT<T> a_copy ) : base( a_copy )
		{
			m_numericValue	= a_copy.m_numericValue;
			m_operatorType	= a_copy.m_operatorType;
		}

		public override Requirement Clone()
		{
			// This always builds a ReqNumericT<T>, so a subclass that keeps this override is
			// cloned as the generic type.
			return( new ReqNumericT<T>( this ) );
		}

		public override bool TestRequirement( EventParticipant a_participant )
		{
			return( TestNumeric( a_participant ) );
		}
		
		protected virtual bool TestNumeric( EventParticipant a_participant )
		{
			if( m_operatorType == OPERATOR_TYPE.OPERATOR_UNKNOWN )
			{
				Platform.Logging.Logger.LogError( "ReqNumericT.TestNumeric", "operator type needs to be set" );
				return( false );
			}

			bool valid = true;

			T val = GetNumericArgument( a_participant, ref valid );
			if( valid == false )
			{
				return( false );
			}

			// Example: OPERATOR_LESS_THAN_EQ with a right value of 3 passes for an argument of 3
			// or 2 and fails for 4.
			T rightVal = GetRightValue( a_participant );

			switch( m_operatorType )
			{
				case OPERATOR_TYPE.OPERATOR_EQUALS:
				{
					if(  val.CompareTo( rightVal ) == 0 )
					{
						return( true );
					}
				}
				break;
				case OPERATOR_TYPE.OPERATOR_GREATER_THAN:
				{
					if(  val.CompareTo( rightVal ) > 0 )
					{
						return( true );
					}
				}
				break;
				case OPERATOR_TYPE.OPERATOR_LESS_THAN:
				{
					if(  val.CompareTo( rightVal ) < 0 )
					{
						return( true );
					}
				}
				break;
				case OPERATOR_TYPE.OPERATOR_GREATER_THAN_EQ:
				{
					if(  val.CompareTo( rightVal ) >= 0 )
					{
						return( true );
					}
				}
				break;
				case OPERATOR_TYPE.OPERATOR_LESS_THAN_EQ:
				{
					if(  val.CompareTo( rightVal ) <= 0 )
					{
						return( true );
					}
				}
				break;
			}

			return( false );
		}

		protected virtual T GetNumericArgument( EventParticipant a_participant, ref bool a_valid )
		{
			return( default( T ) );
		}

		protected virtual T GetRightValue( EventParticipant a_participant )
		{
			return( m_numericValue );
		}

		protected void DetermineOperator()
		{
			
		}
	}
	public class ReqNumeric : ReqNumericT<float> {}
}
