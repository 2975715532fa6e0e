/*
 * Holds an ordered, serializable list of Result objects. RunResults tests each result's conditions
 * for a participant and runs the ones that pass, in list order, ignoring RunResult's return value.
 * OnPostLoad restores the element type and then strips nulls. The index accessors return null or
 * do nothing for out-of-range indices instead of throwing.
 */
using System;

[System.Serializable]
public class ResultList
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public SerializedList m_results = new SerializedList( typeof( Result ) );

	public ResultList()
	{}

	public ResultList( ResultList a_copy )
	{
		for( int i = 0, iCount = a_copy.m_results.Count; i < iCount; i++ )
		{
			// The as cast skips non-Result entries as well as nulls, and null clones are dropped
			// too, so a copy can be shorter than its source.
			Result reqResult = a_copy.m_results [i] as Result;
			if( reqResult == null )
			{
				continue;
			}
			
			Result clone = reqResult.Clone();
			if( clone != null )
			{
				m_results.Add( clone );
			}
		}
	}

	public virtual ResultList Clone()
	{
		return( new ResultList( this ) );
	}

	public bool AuditResults()
	{
		bool bChanged = false;
		// Walks backwards so RemoveAt does not shift entries still to check; returns true only
		// when nothing was removed.
		for( int i = m_results.Count - 1; i >= 0; i-- )
		{
			if( m_results[ i ] == null )
			{
				m_results.RemoveAt( i );
				bChanged = true;
			}
		}

		return( !bChanged );
	}

	public bool IsBlocking()
	{
		// The first blocking result makes the whole list block.
		foreach( Result result in m_results )
		{
			if( result.IsBlocking() == true )
			{
				return( true );
			}
		}

		return( false );
	}

	public virtual void Initialize()
	{
		m_results.SetListType( typeof( Result ) );
		m_results.LoadList();
	}

	public virtual void OnPostLoad()
	{
		if( m_results.GetListType() == typeof( object ) )
		{
			m_results.SetListType( typeof( Result ) );
		}

		AuditResults();
	}

	public virtual void RunResults( EventParticipant a_participant )
	{
		foreach( Result result in m_results )
		{
			if( result.TestConditions( a_participant ) == true )
			{
				result.RunResult( a_participant );
			}
		}
	}

	public virtual void AddResult( Result a_result )
	{
		m_results.Add( a_result );
	}

	public virtual void RemoveResultAt(int a_index)
	{
		if( a_index < 0 || a_index > m_results.Count - 1 )
		{
			return;
		}

		m_results.RemoveAt( a_index );
	}

	public int GetResultCount()
	{
		// Also covers a list replaced by SetList(null).
		if( m_results == null )
		{
			return( 0 );
		}

		return( m_results.Count );
	}

	public Result GetResult( int a_resultIndex )
	{
		if( a_resultIndex >= GetResultCount() || a_resultIndex < 0 )
		{
			return( null );
		}

		return( m_results[a_resultIndex] as Result );
	}

	public SerializedList GetResults()
	{
		return( m_results );
	}

	public void SetList( SerializedList a_resultList )
	{
		m_results = a_resultList;
	}

	public void CacheGameObjects()
	{
		if( m_results != null && m_results.Count > 0 )
		{
			for( int i = 0; i < m_results.Count; ++i )
			{
				Result result = m_results[ i ] as Result;
				if( result != null )
				{
					result.CacheGameObjects();
				}
			}
		}
	}

	public void GetDisplayInfo( EventParticipant a_participant, ref System.Collections.Generic.List< Platform.DisplayInfo > a_inOutList )
	{
		foreach( Result result in m_results )
		{
			if( result == null )
				continue;
		
			result.GetDisplayInfo( a_participant, ref a_inOutList );
		}
	}
}
