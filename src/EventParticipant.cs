/*
 * Keeps a participant's list of EventData objects and finds them by exact runtime type, so a
 * subclass of T never matches a search for T. Entries keep insertion order and the first match
 * wins. GetRequiredDataByType creates and appends a missing entry. Clone and CloneDataByType use
 * EventData.Clone and fall back to the same instance when it returns null.
 */
using System.Collections.Generic;
using ServerShared;

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class EventParticipant
{
	protected List<EventData> m_eventData;

	public EventParticipant()
	{
		m_eventData = new List<EventData>();
	}

	public EventParticipant( EventParticipant a_copy )
	{
		// Shallow copy: the new list holds the same EventData references as the source.
		m_eventData = new List<EventData>( a_copy.m_eventData );
	}

	public virtual EventParticipant Clone()
	{
		EventParticipant returnVal = new EventParticipant();
		foreach( EventData data in m_eventData )
		{
			EventData clonedData = data.Clone();
			if( clonedData == null )
			{
				returnVal.AddData( data );
			}
			else
			{
				returnVal.AddData( clonedData );
			}
		}

		return( returnVal );
	}

	public void AddData( EventData a_pData )
	{
		m_eventData.Add ( a_pData );
	}

	public void ClearAllData()
	{
		m_eventData.Clear();
	}

	public T GetDataByType<T>() where T : EventData
	{
		foreach( EventData data in m_eventData )
		{
			if( data == null )
			{
				continue;
			}

			if( data.GetType () == typeof( T ) )
			{
				return( data as T );
			}
		}

		return( null );
	}

	public T GetRequiredDataByType<T>() where T : EventData, new()
	{
		T data = GetDataByType<T>();
		if( data == null )
		{
			data = new T();
			AddData( data );
		}

		return( data );
	}

	public bool RemoveDataByType<T>() where T : EventData
	{
		foreach( EventData data in m_eventData )
		{
			if( data.GetType () == typeof( T ) )
			{
				// Removing inside the foreach works here only because the method returns at once,
				// before the enumerator advances again.
				m_eventData.Remove( data );
				return( true );
			}
		}

		return( false );
	}

	public T CloneDataByType<T>(bool a_bCreate) where T : EventData, new()
	{
		foreach( EventData data in m_eventData )
		{
			if( data.GetType () == typeof( T ) )
			{
				return( ( data.Clone () ?? data ) as T );
			}
		}

		if( a_bCreate == true )
		{
			T newData = new T();
			AddData( newData );

			return( newData );
		}

		return( null );
	}
}
