/*
 * Compares a value taken from an EventParticipant against m_numericValue with the stored operator,
 * using IComparable.CompareTo. The base GetNumericArgument returns default(T) and leaves the valid
 * flag true. A subclass overrides it to supply the left operand and may clear the flag to fail the
 * test. An unknown operator always fails. ReqNumeric fixes T to float.
 */
using System;
using ServerShared;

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
		// This always builds a ReqNumericT<T>, so a subclass that keeps this override is cloned as
		// the generic type.
		return( new ReqNumericT<T>( this ) );
	}

	public override bool TestRequirement( EventParticipant a_participant )
	{
		return( TestNumeric( a_participant ) );
	}
	
	protected virtual bool TestNumeric( EventParticipant a_participant )
	{
		bool valid = true;

		T val = GetNumericArgument( a_participant, ref valid );
		if( valid == false )
		{
			return( false );
		}

		if( m_operatorType == OPERATOR_TYPE.OPERATOR_UNKNOWN )
		{
			return( false );
		}

		// Example for greater than with m_numericValue 5: an argument of 7 gives 7.CompareTo(5) >
		// 0 and passes, while 5 gives 0 and fails.
		switch( m_operatorType )
		{
			case OPERATOR_TYPE.OPERATOR_EQUALS:
			{
				if(  val.CompareTo( m_numericValue ) == 0 )
				{
					return( true );
				}
			}
			break;
			case OPERATOR_TYPE.OPERATOR_GREATER_THAN:
			{
				if(  val.CompareTo( m_numericValue ) > 0 )
				{
					return( true );
				}
			}
			break;
			case OPERATOR_TYPE.OPERATOR_LESS_THAN:
			{
				if(  val.CompareTo( m_numericValue ) < 0 )
				{
					return( true );
				}
			}
			break;
			case OPERATOR_TYPE.OPERATOR_GREATER_THAN_EQ:
			{
				if(  val.CompareTo( m_numericValue ) >= 0 )
				{
					return( true );
				}
			}
			break;
			case OPERATOR_TYPE.OPERATOR_LESS_THAN_EQ:
			{
				if(  val.CompareTo( m_numericValue ) <= 0 )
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

	protected void DetermineOperator()
	{
		
	}
}
public class ReqNumeric : ReqNumericT<float> {}
