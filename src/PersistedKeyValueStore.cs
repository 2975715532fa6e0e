using System;
using System.Collections.Generic;
using System.Linq;
using Platform;
using Platform.Logging;
using Platform.Security;
using Platform.Utility;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Key-value store persisted under PersistID. Each change schedules a delayed write instead of
/// saving at once, so a burst of Set calls costs one save.
/// </summary>
[Serializable]
public class PersistedKeyValueStore : PersistDataHooks
{
    /// <summary>
    /// Seconds to wait before writing after a change, when a write happened within the last 20
    /// seconds (twice this value).
    /// </summary>
    private const float PersistWriteDelay = 10.0f;
    /// <summary>
    /// Seconds to wait when no write happened in the last 20 seconds, so the first change after a
    /// quiet spell saves almost at once.
    /// </summary>
    private const float PersistQuickWriteDelay = 0.5f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string PersistID;

    /// <summary>
    /// Runtime lookup. Only m_entryList is saved; PreSave and PostLoad copy between the two.
    /// </summary>
    private Dictionary<string, Entry> m_entries = new Dictionary<string, Entry>();
    /// <summary>
    /// Real time of the last successful write. Zero at start, so the first change takes the quick
    /// delay once 20 seconds have passed since startup.
    /// </summary>
    private double m_lastPersistWrite = 0;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [JsonProperty]
    private List<Entry> m_entryList = new List<Entry>();

    [NonSerialized]
    private string m_timerID;

    [Serializable]
    public class Entry
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public string m_key;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public object m_value;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public string m_boxedValue;

        /// <summary>
        /// Chooses the storage slot by the static type T, not the runtime type of the value.
        /// </summary>
        public void Set<T>(T a_value)
        {
            if (typeof(T) == typeof(byte[]))
            {
                m_boxedValue = null;
            }

            // Big numbers are stored as their ToString text. Get parses that text back through the
            // matching string constructor.
            if (typeof(T) == BigInteger.BigIntegerType || typeof(T) == BigFloat.BigFloatType)
            {
                m_boxedValue = a_value.ToString();
                m_value = null;
            }
            else if (Serializer.CanCastToString(typeof(T)))
            {
                m_boxedValue = Serializer.CastPropertyToString(a_value);
                m_value = null;
            }
            else
            {
                // m_boxedValue is left as it was here. A byte array clears it above, so Get reads
                // m_value rather than stale text.
                m_value = a_value;
            }
        }

        public T Get<T>()
        {
            T val;
            Get(out val);
            return val;
        }

        /// <summary>
        /// Returns false with default(T) when the value is missing or cannot be read as T. It
        /// throws only when the text fails to parse.
        /// </summary>
        public bool Get<T>(out T val)
        {
            if (typeof(T) == BigInteger.BigIntegerType)
            {
                // With no text, the value is taken as encoded bytes in m_value and decoded through
                // the Secure wrapper.
                if (string.IsNullOrEmpty(m_boxedValue))
                {
                    try
                    {
                        byte[] data = (byte[])m_value;

                        SecureBigInteger securedVal = new SecureBigInteger();
                        securedVal.EncodedData = data;

                        val = (T)(object)securedVal.Data;
                    }
                    catch (InvalidCastException)
                    {
                        // Note: I am special casing invalid cast exceptions here as this can occur reading data from save
                        // files that got bad data due to a bug with the java converter
                        val = default(T);
                        return false;
                    }
                }
                else
                {
                    val = (T)(object)new BigInteger(m_boxedValue);
                }
            }
            else if (typeof(T) == BigFloat.BigFloatType)
            {
                if (string.IsNullOrEmpty(m_boxedValue))
                {
                    try
                    {
                        byte[] data = (byte[])m_value;

                        SecureBigFloat securedVal = new SecureBigFloat();
                        securedVal.EncodedData = data;

                        val = (T)(object)securedVal.Data;
                    }
                    catch (InvalidCastException)
                    {
                        // Note: I am special casing invalid cast exceptions here as this can occur reading data from save
                        // files that got bad data due to a bug with the java converter
                        val = default(T);
                        return false;
                    }                    
                }
                else
                {
                    val = (T) (object) (new BigFloat(m_boxedValue));
                }
            }
            else if (typeof(T) == typeof(byte[]) && m_value == null)
            {
                val = default(T);
                return false;
            }
            else if (Serializer.CanCastToString(typeof(T)))
            {
                // With no text, only long and double can be decoded from bytes. Any other
                // string-castable type reports false.
                if (string.IsNullOrEmpty(m_boxedValue))
                {
                    try
                    {
                        byte[] data = (byte[])m_value;

                        if (typeof(T) == BasicTypes.LongType)
                        {
                            SecureLong securedVal = new SecureLong();
                            securedVal.EncodedData = data;

                            val = (T)(object)securedVal.Data;
                        }
                        else if (typeof (T) == BasicTypes.DoubleType)
                        {
                            SecureDouble securedVal = new SecureDouble();
                            securedVal.EncodedData = data;

                            val = (T) (object) securedVal.Data;
                        }
                        else
                        {
                            val = default(T);
                            return false;
                        }
                    }
                    catch (InvalidCastException)
                    {
                        // Note: I am special casing invalid cast exceptions here as this can occur reading data from save
                        // files that got bad data due to a bug with the java converter
                        val = default(T);
                        return false;
                    }
                }
                else
                {
                    // Serializer will return null if it can't cast, assume we allow this as there are some types we intentionally don't support
                    // like Enums and Lists.
                    object boxedField = Serializer.CastPropertyToType(typeof(T), m_boxedValue);
                    if (boxedField == null)
                    {
                        val = default(T);
                        return false;
                    }
                    val = (T)boxedField;
                }
            }
            else
            {
                try
                {
                    val = (T)m_value;
                }
                catch (InvalidCastException)
                {
                    // Note: I am special casing invalid cast exceptions here as this can occur reading data from save
                    // files that got bad data due to a bug with the java converter
                    val = default(T);
                    return false;
                }
            }

            return true;
        }
    }

    public PersistedKeyValueStore()
    {
    }

    /// <summary>
    /// Adds the key or overwrites its value, then schedules a save.
    /// </summary>
    public void Set<T>(string a_key, T a_value)
    {
        Entry entry;
        if (!m_entries.ContainsKey(a_key))
        {
            entry = new Entry();
            entry.m_key = a_key;
            m_entries.Add(a_key, entry);
        }
        else
        {
            entry = m_entries[a_key];
        }

        entry.Set(a_value);
        Dirty();
    }

    public bool ContainsKey(string a_key)
    {
        return m_entries.ContainsKey(a_key);
    }

    public T Get<T>(string a_key)
    {
        T val;
        Get(a_key, out val);
        return val;
    }

    /// <summary>
    /// False, with default(T), when the key is missing or the stored value cannot be read as T.
    /// </summary>
    public bool Get<T>(string a_key, out T a_value)
    {
        if (!m_entries.ContainsKey(a_key))
        {
            a_value = default(T);
            return false;
        }

        Entry entry = m_entries[a_key];
        return entry.Get(out a_value);
    }

    public bool Remove(string a_key)
    {
        if (m_entries.Remove(a_key))
        {
            Dirty();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Schedules a save even when the store was already empty.
    /// </summary>
    public void RemoveAll()
    {
        m_entries.Clear();
        Dirty();
    }

    /// <summary>
    /// Cancels any pending timer first, so a direct call replaces the scheduled write. Returns
    /// false, and saves nothing, when there is no PersistID or persistence is not ready.
    /// </summary>
    public bool WriteToPersistence()
    {
        PopTimer();

        if (String.IsNullOrEmpty(PersistID))
        {
            return false;
        }

        if (Singleton<PersistenceManager>.HasInstance == false || Singleton<PersistenceManager>.Instance().Ready == false)
        {
            return false;
        }

        Singleton<PersistenceManager>.Instance().SaveObject(this, PersistID);
        // Recorded only after a save is handed off, so failed attempts do not slow down the next
        // Dirty.
        m_lastPersistWrite = Time.realtimeSinceStartup;
        return true;
    }

    public override void PostLoad()
    {
        m_entries.Clear();
        // ToDictionary throws on duplicate keys, so a saved list with a repeated key fails to
        // load.
        m_entries = m_entryList.ToDictionary(x => x.m_key, x => x);
    }

    public override void PreSave()
    {
        // These should stay in sync all the time, but this little bit of code gives us insurance that u will in fact save our dict
        // regardless of the behavior of this Persistence proc.
        m_entryList.Clear();
        // Rebuilt from the dictionary so that changes since the last save are included.
        m_entryList = m_entries.Values.ToList();
    }

    public override PersistDataHooks Clear()
    {
        // Push to the base class to return its default instance
        return null;
    }

    private bool TimerRunning
    {
        get { return !String.IsNullOrEmpty(m_timerID); }
    }

    /// <summary>
    /// Schedules at most one write at a time; later changes ride on the pending timer. Without a
    /// PersistID nothing is scheduled.
    /// </summary>
    private void Dirty()
    {
        if (String.IsNullOrEmpty(PersistID))
        {
            return;
        }
        else if (TimerRunning)
        {
            return;
        }
        else if (Time.realtimeSinceStartup - m_lastPersistWrite >= PersistWriteDelay * 2.0f)
        {
            m_timerID = GameUtils.AddTimer(PersistWrite, "PersistedKeyValueStore", PersistQuickWriteDelay);
        }
        else
        {
            m_timerID = GameUtils.AddTimer(PersistWrite, "PersistedKeyValueStore", PersistWriteDelay);
        }
    }

    private void PersistWrite()
    {
        WriteToPersistence();
    }

    private void PopTimer()
    {
        if (TimerRunning)
        {
            Runnable.Cancel(m_timerID);
            m_timerID = null;
        }
    }
}
