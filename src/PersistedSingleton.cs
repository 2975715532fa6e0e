/*
 * Gives each subclass T one lazily created shared instance, loaded from the PersistenceManager. If
 * persistence is not ready yet, a fresh T is used and marked as a stub, and Save skips stubs.
 * PostLoad replaces the static with the loaded object and clears the stub flag. Clear drops the
 * instance, so the next Instance() call creates it again.
 */
using System;
using Platform.Logging;
using UnityEngine;

[Serializable]
public class PersistedSingleton<T> : PersistDataHooks where T : PersistedSingleton<T>, new()
{
    /// <summary>
    /// Static per closed generic type, so each subclass T has its own instance and stub flag.
    /// </summary>
    private static T m_instance;
    private static bool m_isStub;

    public PersistedSingleton()
    {
    }

    public static T Instance()
    {
        if (m_instance == null)
        {
            Create();
        }

        return m_instance;
    }

    protected static void Save()
    {
        // A stub holds only default values, so saving it would write those defaults under T's key.
        if (m_instance != null && !m_isStub)
        {
            PersistenceManager.Instance().SaveObject(m_instance);
        }
    }

    public override PersistDataHooks Clear()
    {
        m_instance = null;
        // Push to the base class to return its default instance
        return null;
    }

    private static void Create()
    {
        if (PersistenceManager.Instance().Ready)
        {
            m_instance = PersistenceManager.Instance().GetObject<T>();
            m_isStub = false;
        }
        else
        {
            m_instance = new T();
            m_isStub = true;
            Logger.LogError("Persist",
                string.Format("Persisted Singleton {0} has been accessed before persistence has been loaded.",
                    typeof (T).FullName));
        }
    }

    public override void PostLoad()
    {
        m_instance = this as T;
        m_isStub = false;
    }
}
