using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

#region SERIALIZED LIST

/// <summary>
/// Object list that can be serialized into a scene, and stored cleanly in the editor.
/// </summary>
[System.Serializable]
public class SerializedList : System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection
{
	// ------------------------------------------------------------------------
	// Internal data
	[System.NonSerialized]					private		GameObject					m_pListOwner;
	[UnityEngine.SerializeField]			[UnityEngine.HideInInspector]
											private		string						m_sListData;
	[UnityEngine.HideInInspector]			[UnityEngine.SerializeField]
											private		string						m_sListType;

	/// <summary>
	/// This is not serialized, so it starts as null after loading a scene. Every member calls
	/// LoadList before touching it.
	/// </summary>
	[System.NonSerialized]					[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
											private		List<object>				m_Objects;
	[UnityEngine.HideInInspector]			[UnityEngine.SerializeField]
											private 	string[]					m_pListCache;
	[System.NonSerialized]					private		Type						m_pListType = typeof(object);

	public SerializedList()
	{
		m_pListType = typeof(object);
	}
	
	public SerializedList(Type a_pType)
	{
		m_pListType = a_pType;
	}

	public Type GetListType()
	{
		return m_pListType;
	}

	public void SetListType(Type a_pType)
	{
		m_pListType = a_pType;
	}

	public GameObject GetListOwner()
	{
		return m_pListOwner;
	}

	public void SetListOwner(GameObject a_pObject)
	{
		m_pListOwner = a_pObject;
	}


	// ------------------------------------------------------------------------
	// Saving & Loading
	/// <summary>
	/// Saves this object list into the scene/prefab that owns it. 
	/// </summary>
	public void SaveList()
	{
		// Editor only!
		if(Application.isPlaying)
			return;

		// Ensure we are loaded.
		LoadList();

		// If we have any objects, save them.
		if(m_Objects != null)
		{
			// If we have elements...
			if(m_Objects.Count == 0)
			{
				// Empty list.
				m_sListData  = string.Empty;
				m_pListCache = SerializerArray.EMPTY_CACHE_LIST;
			}
			else
			{
                SerializerArray.Save(m_Objects, ref m_pListCache);
                m_sListData = string.Empty;
			}

			// Save the list storage type.
			m_sListType = m_pListType.FullName; 
		}
	}

	/// <summary>
	/// Loads this object list from the scene/prefab that owns it. 
	/// </summary>
	public void LoadList()
	{
		// Don't reload data if it's already loaded.
		if(m_Objects != null)
			return;

		// If we have a type we need to instantiate, we need to do it now.
		if(m_pListType == typeof(object) && !string.IsNullOrEmpty(m_sListType))
		{
			m_pListType = Type.GetType(m_sListType);
		}

		// In playmode we never store in XML.
		if(m_pListCache != null && m_pListCache.Length > 0)
		{
			// The owner is passed in here, so SetListOwner must be called before the first load.
			List<object> pObjects = SerializerArray.Instantiate(m_pListOwner, typeof(List<object>), null, m_pListCache) as List<object>;
			if(pObjects != null)
			{
				m_Objects = pObjects;
			}
		}
		else if(!string.IsNullOrEmpty(m_sListData))
		{
			SerializerXML pXML = new SerializerXML();
			pXML.ParseXML(m_sListData);
		    pXML.SetGameObject( m_pListOwner );
			SerializedList pObjects = pXML.Load() as SerializedList;
			if(pObjects != null)
			{
				m_Objects = pObjects.m_Objects;
			}
		}
		
		// Construct any missing list.
		if(m_Objects == null)
			m_Objects = new List<object>();
	}
	

	// ------------------------------------------------------------------------
	// Regular List API.
	public object Add(Type a_pType)
	{
        // Only the list type and its subclasses pass; any other type returns null and adds
        // nothing.
        if( !m_pListType.IsAssignableFrom( a_pType ) )
            return null;

		LoadList();
        object pObject      = Activator.CreateInstance(a_pType);
        m_Objects.Add( pObject );
		// SaveList returns early in play mode, so changes made then stay only in memory.
		SaveList();
		return pObject;
	}
	
	public int Add(object value)
	{
		LoadList();
		m_Objects.Add(value);
		SaveList();
		
		return m_Objects.Count - 1;
	}

	public int AddRange(List<object> values)
	{
		LoadList();
		
		for(int i = 0; i < values.Count; i++)
		{
			m_Objects.Add(values[i]);
		}
		
		SaveList();

		// This is the index of the last item after the append. It is -1 when both lists are empty.
		return m_Objects.Count - 1;
	}

	public int AddRange(SerializedList a_values)
	{
		LoadList();
		
		for(int i = 0; i < a_values.Count; i++)
		{
			m_Objects.Add(a_values[i]);
		}
		
		SaveList();

		return m_Objects.Count - 1;
	}

	public void Clear()
	{
		LoadList();
		if(m_Objects != null)
			m_Objects.Clear();
		SaveList();
	}
	
	public bool Contains(object value)
	{
		LoadList();
		return m_Objects.Contains(value);
	}

	public int IndexOf(object value)
	{
		LoadList();
		return m_Objects.IndexOf(value);
	}

	public void Insert(int index, object value)
	{
		LoadList();
		m_Objects.Insert(index, value);
		SaveList();
	}

	public bool IsFixedSize
	{
		get{ return false; }
	}

	public bool IsReadOnly
	{
		get{ return false; }
	}

	public void Remove(object value)
	{
		LoadList();
		m_Objects.Remove(value);
		SaveList();
	}

	public void RemoveAt(int index)
	{
		LoadList();
		m_Objects.RemoveAt(index);
		SaveList();
	}

	public object this[int index]
	{
		get 
		{ 
			LoadList();
			return m_Objects[index]; 
		}
		
		set 
		{ 
			LoadList();
			m_Objects[index] = value; 
			SaveList();
		}
	}

	// ------------------------------------------------------------------------
	// Special iterator to help in movement through the list.

	/// <summary>
	/// Helper iterator struct to move through the list easier.
	/// </summary>
	public struct Iterator<T> where T : class
	{
		private T          	m_item;
		private bool       	m_isBOL;
		private bool       	m_isEOL;
		private int        	m_index;

		private readonly IList<object>  m_items;
		private readonly int          m_limit;
		private readonly int          m_incrementer;

		/// <summary>
		/// Create a new entity iterator for this entity list. 
		/// </summary>
		/// <param name="start">The 0 based offset for the iterator (+1 to force a skip).</param>
		/// <param name="incrementer">How much distance should be skipped per MoveNext().</param>
		public Iterator(SerializedList list, int start, int incrementer)
		{
			// A zero step would never advance, and a negative one would walk backwards past the
			// start.
			if (incrementer <= 0) throw new Exception("Iterator incrementer has to be a positive, non-zero number.");
			if (start < 0) throw new Exception("Iterator start has to be a positive number.");

			m_item       	= null;
			m_isBOL      	= true;

			list.LoadList();
			m_items      	= list.m_Objects;
			m_incrementer  	= incrementer;
			// The first MoveNext adds the incrementer back, so the first visited index is start.
			// For example, start 2 and incrementer 3 give -1 here, then 2, 5, 8 and so on.
			m_index      	= -m_incrementer + start;
			// An empty list starts at EOL, so the first MoveNext returns false.
			m_isEOL      	= m_items.Count <= 0;
			// The limit is the count at construction. m_items is the list's own storage, so items
			// added later are not visited.
			m_limit      	= m_items.Count;
		}

		/// <summary>
		/// Are we at the beginning of the list?
		/// </summary>
		public bool IsBOL
		{
			get { return m_isBOL; }
		}

		/// <summary>
		/// Are we at the end of the list?
		/// </summary>
		public bool IsEOL
		{
			get { return m_isEOL; }
		}

		/// <summary>
		/// Returns the current index of the iterator.
		/// </summary>
		public int Index
		{
			get { return m_index; }
		}
		
		/// <summary>
		/// Returns the current entity of the iterator.
		/// </summary>
		public T Item
		{
			get { return m_item; }
		}
		
		/// <summary>
		/// Moves the iterator to the next entity.
		/// </summary>
		public bool MoveNext()
		{
			// Flag that we are no longer at the beginning.
			m_isBOL = false;
			
			// Return early if we're already at the end.
			if (m_isEOL)
				return false;

			// Move forward an index.
			m_index += m_incrementer;

			// If we're at the limit, return false.
			if (m_index >= m_limit)
			{
				m_isEOL = true;
				return false;
			}
			
			// Set the entity.
			m_item = m_items[m_index] as T;
			return true;
		}

		public bool MoveNextNotNull()
		{
			while (MoveNext()) 
			{
				if (Item != null)
				{
					return true;
				}
			}
			return false;
		}
	}

	public Iterator<T> GetIterator<T>() where T : class
	{
		return new Iterator<T>(this, 0, 1);
	}

	public struct ReverseIterator<T> where T : class
	{
		private T          	m_item;
		private bool       	m_isBOL;
		private bool       	m_isEOL;
		private int        	m_index;
		
		private readonly IList<object>  m_items;
		private readonly int          m_decrementer;
		
		/// <summary>
		/// Create a new entity iterator for this entity list. 
		/// </summary>
		/// <param name="start">The 0 based offset for the iterator (+1 to force a skip).</param>
		/// <param name="decrementer">How much distance should be skipped per MoveNext().</param>
		public ReverseIterator(SerializedList list, int start, int decrementer)
		{
			if (decrementer <= 0) throw new Exception("Iterator decrementer has to be a positive, non-zero number.");
			if (start < 0) throw new Exception("Iterator start has to be a positive number.");
			
			m_item       	= null;
			m_isBOL      	= true;
			
			list.LoadList();
			m_items      	= list.m_Objects;
			m_decrementer  	= decrementer;
			// The first MoveNext subtracts the decrementer, so the first visited index is Count -
			// 1 - start. For example, Count 5, start 0 and decrementer 2 give 6 here, then 4, 2,
			// 0, and -2 ends the walk.
			m_index      	= m_items.Count - start + m_decrementer - 1;
			m_isEOL      	= m_items.Count <= 0;
		}
		
		/// <summary>
		/// Are we at the beginning of the list?
		/// </summary>
		public bool IsBOL
		{
			get { return m_isBOL; }
		}
		
		/// <summary>
		/// Are we at the end of the list?
		/// </summary>
		public bool IsEOL
		{
			get { return m_isEOL; }
		}
		
		/// <summary>
		/// Returns the current index of the iterator.
		/// </summary>
		public int Index
		{
			get { return m_index; }
		}
		
		/// <summary>
		/// Returns the current entity of the iterator.
		/// </summary>
		public T Item
		{
			get { return m_item; }
		}
		
		/// <summary>
		/// Moves the iterator to the next entity.
		/// </summary>
		public bool MoveNext()
		{
			// Flag that we are no longer at the beginning.
			m_isBOL = false;
			
			// Return early if we're already at the end.
			if (m_isEOL)
				return false;
			
			// Move back an index.
			m_index -= m_decrementer;
			
			// If we're at the limit, return false.
			if (m_index < 0)
			{
				m_isEOL = true;
				return false;
			}
			
			// Set the entity.
			m_item = m_items[m_index] as T;
			return true;
		}
		
		public bool MoveNextNotNull()
		{
			while (MoveNext()) 
			{
				if (Item != null)
				{
					return true;
				}
			}
			return false;
		}
	}

	public ReverseIterator<T> GetReverseIterator<T>() where T : class
	{
		return new ReverseIterator<T>(this, 0, 1);
	}
	
	public void CopyTo(System.Array array, int index)
	{
		LoadList();

		if(m_Objects != null)
			m_Objects.CopyTo((object[])array, index);
	}
	
	public int Count 
	{ 
		get
		{
			LoadList();
			return m_Objects.Count;
		}
	}
	
	public bool IsSynchronized 
	{ 
		get{ return false; }
	}
	
	public object SyncRoot
	{
		get{ return this; }
	}
	
	public IEnumerator GetEnumerator()
	{
		LoadList();
		// This enumerates the live list. Adding or removing during the loop makes the next
		// MoveNext throw.
		return m_Objects.GetEnumerator();
	}

	
	public object[] ToArray()
	{
		LoadList();

		return m_Objects.ToArray();
	}

	public ReadOnlyCollection<object> AsReadOnly()
	{
		LoadList();

		return m_Objects.AsReadOnly();
	}

	public ReadOnlyCollection<T> AsReadOnly<T>()
	{
		LoadList();

		// Cast throws if any element is not a T. The result is a snapshot copy, unlike
		// AsReadOnly(), which wraps the live list.
		return m_Objects.Cast<T>().ToList().AsReadOnly();
	}
}

#endregion // SERIALIZED LIST
