/*
 * Object list that keeps a serialized copy of its contents in one of three embedded forms: XML
 * text, a string array, or JSON text. Each mutating member calls LoadList to rebuild m_Objects
 * from whichever stored form is present, changes the list, then calls SaveList to regenerate the
 * stored form; read-only members only call LoadList. SaveList does nothing while the application
 * is playing, so changes made at runtime live only in m_Objects. The element type is kept both as
 * a Type and as its full name so it can be recovered after deserialization. The nested struct
 * iterators walk m_Objects forward or backward, casting each entry to T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class SerializedListBridge : IEnumerable, IList, ICollection
{
    /// <summary>
    /// The JsonIgnore fields are skipped by Json.NET; m_Objects is the list that goes into JSON,
    /// through its JsonProperty attribute.
    /// </summary>
    [JsonIgnore]
    public object m_pListOwner;
    [JsonIgnore]
    public string m_sListType;
    /// <summary>
    /// SaveList fills at most one of m_sListData (XML), m_pListCache (array) and m_sJson, clearing
    /// the other two; LoadList reads them in that order and uses the first non-empty one.
    /// </summary>
    [JsonIgnore]
    public string m_sListData;
    [JsonIgnore]
    public string[] m_pListCache;
    [JsonIgnore]
    public string m_sJson;

    /// <summary>
    /// Stays null until LoadList first runs; LoadList rebuilds only while it is null, so once
    /// loaded the stored forms are not read again.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [JsonProperty]
    private List<object> m_Objects;

    private SerializerBridgeFormat     m_format        = SerializerBridgeFormat.JSON;
    private Type                       m_pListType     = typeof(object);

    public SerializedListBridge()
    {
        m_format        = SerializerBridgeFormat.JSON;
        m_pListType     = typeof(object);
    }

    public SerializedListBridge(Type a_pType, SerializerBridgeFormat a_format = SerializerBridgeFormat.JSON)
    {
        m_format        = a_format;
        m_pListType     = a_pType;
    }

    public SerializerBridgeFormat GetEmbeddedFormat()       { return m_format; }
    /// <summary>
    /// Loads through the old format before switching, so data stored in the old form is carried
    /// over and rewritten in the new one.
    /// </summary>
    public void SetEmbeddedFormat(SerializerBridgeFormat a_format)
    {
        LoadList();
        m_format = a_format;
        SaveList();
    }

    public Type GetListType()                               { return m_pListType; }
    public void SetListType(Type a_pType)                  { m_pListType = a_pType; }

    public object GetListOwner()                            { return m_pListOwner; }
    public void SetListOwner(object a_pObject)              { m_pListOwner = a_pObject; }

    /// <summary>
    /// Rewrites the stored form from m_Objects; LoadList runs first so an unloaded list is not
    /// saved as empty.
    /// </summary>
    public void SaveList()
    {
        if( SerializerBridge.IsPlaying() )
        {
            return;
        }

        LoadList();
        if (m_Objects == null)
        {
            return;
        }

        // All three forms are cleared first, so an empty list leaves every form empty and a later
        // LoadList starts from a new empty list.
        m_sListData = string.Empty;
        m_pListCache = null;

        m_sJson = string.Empty;

        if (m_Objects.Count > 0)
        {
            switch( m_format )
            {
            case SerializerBridgeFormat.SERIALIZER_XML:
                // The XML form holds the whole bridge, not just m_Objects, which is why LoadList
                // takes m_Objects out of the loaded bridge.
                m_sListData = SerializerBridge.ToXML( this );
                break;
            case SerializerBridgeFormat.SERIALIZER_ARRAY:
                m_pListCache = SerializerBridge.ToArray( m_Objects );
                break;
            case SerializerBridgeFormat.JSON:
                // Save the Json only
                m_sJson = SerializerBridge.ToJson(m_Objects);
                break;
            }
        }

        // Recorded so LoadList can recover the element type from its name.
        m_sListType = m_pListType.FullName;
    }

    public void LoadList()
    {
        if (m_Objects == null)
        {
            // The type is recovered only while it is still the default object type. Type.GetType
            // with a bare full name searches only the calling assembly and mscorlib, so
            // FindListType scans every loaded assembly as a fallback.
            if (m_pListType == typeof(object))
            {
                if (string.IsNullOrEmpty(m_sListType) == false)
                {
                    m_pListType = Type.GetType(m_sListType) ?? FindListType(m_sListType);
                }
            }

            if (string.IsNullOrEmpty(m_sListData) == false)
            {
                SerializedListBridge loadedList = SerializerBridge.FromXML(m_sListData, m_pListOwner) as SerializedListBridge;
                if (loadedList != null)
                {
                    m_Objects = loadedList.m_Objects;
                }
            }
            else if( m_pListCache != null && m_pListCache.Length > 0 )
            {
                List<object> loadedList = SerializerBridge.FromArray( m_pListCache, typeof(List<object>), m_pListOwner ) as List<object>;
                if( loadedList != null )
                {
                    m_Objects = loadedList;
                }
            }
            else if (string.IsNullOrEmpty(m_sJson) == false)
            {
                var loadedList = SerializerBridge.FromJson(m_sJson) as List<object>;
                if(loadedList != null)
                {
                    m_Objects = loadedList;
                }
            }

            // Falls back to an empty list, so callers can use m_Objects without null checks.
            if (m_Objects == null)
            {
                m_Objects = new List<object>();
            }
        }
    }

    /// <summary>
    /// Returns the first match in load order, or object when no loaded assembly defines the name.
    /// </summary>
    private static Type FindListType(string a_sTypeName)
    {
        foreach (var pAssembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type pType = pAssembly.GetType(a_sTypeName);
            if (pType != null)
            {
                return pType;
            }
        }
        return typeof(object);
    }

    /// <summary>
    /// Runs before a serializer writes this object, so m_Objects is loaded and its contents get
    /// written.
    /// </summary>
    [OnSerializing]
    private void OnSerializingMethod(StreamingContext a_context)
    {
        OnPreSave();
    }

    private void OnPreSave()
    {
        LoadList();
    }

    /// <summary>
    /// Creates an instance through its parameterless constructor and adds it; returns null and
    /// leaves the list unchanged when a_pType is not assignable to the list's element type.
    /// </summary>
    public object Add(System.Type a_pType)
    {
        if (!m_pListType.IsAssignableFrom(a_pType))
        {
            return null;
        }

        LoadList();
        object newObject = Activator.CreateInstance(a_pType);
        m_Objects.Add(newObject);
        SaveList();
        return newObject;
    }
    
    public int Add(object value)
    {
        LoadList();
        m_Objects.Add(value);
        SaveList();
        return m_Objects.Count - 1;
    }

    /// <summary>
    /// Returns the index of the last item, e.g. two existing items plus three added returns 4; it
    /// returns -1 when the list is still empty.
    /// </summary>
    public int AddRange(List<object> values)
    {
        LoadList();
        for (var i = 0; i < values.Count; ++i )
        {
            m_Objects.Add(values[i]);
        }
        SaveList();
        return m_Objects.Count - 1;
    }

    public int AddRange(SerializedListBridge a_values)
    {
        LoadList();
        // a_values.Count and the indexer each call LoadList on a_values; after the first call
        // these are no-ops.
        for (var i = 0; i < a_values.Count; ++i)
        {
            m_Objects.Add(a_values[i]);
        }
        SaveList();
        return m_Objects.Count - 1;
    }

    public void Clear()
    {
        LoadList();
        if (m_Objects != null)
        {
            m_Objects.Clear();
        }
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
        get { return false; }
    }

    public bool IsReadOnly
    {
        get { return false; }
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

    /// <summary>
    /// Only the setter saves; the getter just loads.
    /// </summary>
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

    public Iterator<T> GetIterator<T>() where T : class
    {
        return new Iterator<T>(this, 0, 1);
    }

    /// <summary>
    /// Call MoveNext before reading Item; entries that are not T come back as null Items.
    /// </summary>
    public struct Iterator<T> where T : class
    {
        private T m_item;
        private bool m_isBOL;
        private bool m_isEOL;
        private int m_index;
        private readonly IList<object> m_items;
        private readonly int m_limit;
        private readonly int m_incrementer;

        public Iterator(SerializedListBridge list, int start, int incrementer)
        {
            if (incrementer <= 0)
            {
                throw new Exception("Iterator incrementer has to be a positive, non-zero number.");
            }
            else if (start < 0)
            {
                throw new Exception("Iterator start has to be a positive number.");
            }

            m_item              = null;
            m_isBOL             = true;

            list.LoadList();
            
            m_items             = list.m_Objects;
            m_incrementer       = incrementer;
            // Starts one step before start, so the first MoveNext lands on start; e.g. start 0,
            // incrementer 1 gives -1, then 0.
            m_index             = -m_incrementer + start;
            m_isEOL             = m_items.Count <= 0;
            // The count is taken at construction, so items appended afterwards are not visited.
            m_limit             = m_items.Count;
        }

        public bool IsBOL                                   { get { return m_isBOL; } }
        public bool IsEOL                                   { get { return m_isEOL; } }
        public int Index                                    { get { return m_index; } }

        public T Item                                       { get { return m_item; } }

        public bool MoveNext()
        {
            m_isBOL = false;

            if (m_isEOL)
            {
                return false;
            }

            m_index += m_incrementer;
            if (m_index >= m_limit)
            {
                // Once the end is reached MoveNext keeps returning false, and Item keeps the last
                // value read.
                m_isEOL = true;
                return false;
            }

            m_item = m_items[m_index] as T;
            return true;
        }

        /// <summary>
        /// Skips null entries and entries that are not of type T.
        /// </summary>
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

    public struct ReverseIterator<T> where T : class
    {
        private T m_item;
        private bool m_isBOL;
        private bool m_isEOL;
        private int m_index;
        private readonly IList<object> m_items;
        private readonly int m_decrementer;

        public ReverseIterator(SerializedListBridge list, int start, int decrementer)
        {
            if (decrementer <= 0)
            {
                throw new Exception("Iterator decrementer has to be a positive, non-zero number.");
            }
            else if (start < 0)
            {
                throw new Exception("Iterator start has to be a positive number.");
            }

            m_item = null;
            m_isBOL = true;

            list.LoadList();

            m_items = list.m_Objects;
            m_decrementer = decrementer;
            // Start counts back from the end: with 5 items, start 0 and decrementer 1 this is 5,
            // and the first MoveNext reads index 4; with decrementer 2 it is 6, also reaching 4
            // first.
            m_index = m_items.Count - start + m_decrementer - 1;
            m_isEOL = m_items.Count <= 0;
        }

        public bool IsBOL { get { return m_isBOL; } }
        public bool IsEOL { get { return m_isEOL; } }
        public int Index { get { return m_index; } }

        public T Item { get { return m_item; } }

        public bool MoveNext()
        {
            m_isBOL = false;

            if (m_isEOL)
            {
                return false;
            }

            m_index -= m_decrementer;
            // Stops before index 0 would be passed, e.g. 5 items stepping by 2 read 4, 2, 0, then
            // end.
            if (m_index < 0)
            {
                m_isEOL = true;
                return false;
            }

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

    public void CopyTo(Array array, int index)
    {
        LoadList();
        if (m_Objects != null)
        {
            // The target array must be castable to object[].
            m_Objects.CopyTo((object[])array, index);
        }
    }

    public int Count
    {
        get { LoadList(); return m_Objects.Count; }
    }

    public bool IsSynchronized
    {
        get { return false; }
    }

    public object SyncRoot
    {
        // The bridge itself serves as the lock object.
        get { return this; }
    }

    public IEnumerator GetEnumerator()
    {
        LoadList();
        return m_Objects.GetEnumerator();
    }

    public object[] ToArray()
    {
        LoadList();
        return m_Objects.ToArray();
    }
}; // class SerializedListBridge
