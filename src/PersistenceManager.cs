using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;

public class PersistenceManager : Singleton<PersistenceManager>, IPersistManager
{
    public delegate void OnReadyHandler();

    public delegate void ServerConnectionCallback(PingService a_ping, ReachabilityStatus a_status);

    // -------------------------------------------------------------------
    //    Subsystem tag for logging
    // -------------------------------------------------------------------
    public const string SUBSYSTEM = "PERSIST";
    

    // Classes ==========================

    [Serializable]
    public class DataStub
    {
    }

    private bool m_ready;
    /// <summary>
    /// Set while a web flush is in flight and cleared by its callback.
    /// </summary>
    private bool m_flushingData;
    private string m_currentPID = string.Empty;
    private string m_currentCID = string.Empty;
    /// <summary>
    /// Once CSRClearAllData turns this off, nothing turns it back on, so every later SaveObject
    /// does nothing.
    /// </summary>
    private bool m_allowWrites = true;

    // Members
    private Dictionary<string, object> m_localObjects = new Dictionary<string, object>();
    /// <summary>
    /// Every object id seen, kept so ClearAllObjects and LoadPlayerData can visit them all. The
    /// bool value is never read.
    /// </summary>
    private Dictionary<string, bool> m_objectKeys = new Dictionary<string, bool>();

    // Events ===========================

    // This event fires as soon as a player has data available
    // This is different from the LoginManager event which is for metrics
    private event OnReadyHandler m_onReady;

    public event OnReadyHandler OnReady
    {
        add { m_onReady += value; }
        remove { m_onReady -= value; }
    }

    // Methods ==========================

    public bool Ready
    {
        get { return m_ready; }
    }

    public bool IsFlushingData
    {
        get { return m_flushingData; }
    }

    public void StartPersistence(bool a_forceInit)
    {
        if (!LoginManager.Instance.LoggedIn)
        {
            Logger.LogError(SUBSYSTEM, "LoginManager must be initialized before the PersistenceManager");
            return;
        }

        string currentPid = LoginManager.Instance.CurrentPID;
        string currentCid = LoginManager.Instance.CurrentCID;

        // Full initialisation only on first start or when the player or client id has changed.
        // Otherwise loaded data is reused and hooks run again.
        if (!m_ready || m_currentPID != currentPid || m_currentCID != currentCid)
        {
            // Local objects belong to the previous user and must not leak into the new one.
            m_localObjects.Clear();

            m_currentPID = currentPid;
            m_currentCID = currentCid;

            Logger.LogStatus(SUBSYSTEM, "Starting Persistence");

            m_ready = false;

            PersistClient.InitializationArgs args = GetInitArgs(a_forceInit);
            PersistClient.Instance().Initialize(OnPersistenceInitialized, args);
        }
        else
        {
            LoadPlayerData();
        }
    }

    public bool HasUserChanged()
    {
        string currentPid = LoginManager.Instance.CurrentPID;
        string currentCid = LoginManager.Instance.CurrentCID;
        return (m_currentPID != currentPid || m_currentCID != currentCid);
    }

    public bool HasObject<T>(string a_objectID = null) where T : class, new()
    {
        if (!Ready)
        {
            Logger.LogError(SUBSYSTEM, "PersistenceManager must be initialized before objects can be queried");
            return false;
        }

        if (string.IsNullOrEmpty(a_objectID))
        {
            a_objectID = typeof (T).FullName;
        }

        // keep track of all the object keys we're using so we can clear them all if a hard reset
        // is being called
        AddObjectKey(a_objectID);

        // Objects known to the client take priority over local ones.
        T obj = PersistClient.Instance().GetObject(a_objectID) as T;
        if (obj != null)
        {
            return true;
        }

        return m_localObjects.ContainsKey(a_objectID);
    }

    /// <summary>
    /// An object the client does not have is created locally and cached until its first save. The
    /// default id is the type's full name.
    /// </summary>
    public T GetObject<T>(string a_objectID = null, bool a_allowCreate = true) where T : class, new()
    {
        if (!Ready)
        {
            Logger.LogError(SUBSYSTEM, "PersistenceManager must be initialized before objects can be loaded");
            return null;
        }

        if (string.IsNullOrEmpty(a_objectID))
        {
            a_objectID = typeof (T).FullName;
        }

        // keep track of all the object keys we're using so we can clear them all if a hard reset
        // is being called
        AddObjectKey(a_objectID);

        // If we are ready then GetObject will return our object once loading is done.
        T obj = PersistClient.Instance().GetObject(a_objectID) as T;
        if (obj == null)
        {
            // check if we have a local copy
            if (m_localObjects.ContainsKey(a_objectID))
            {
                obj = m_localObjects[a_objectID] as T;
            }
            else if (a_allowCreate)
            {
                obj = new T();
                m_localObjects.Add(a_objectID, obj);
            }
        }


        return obj;
    }

    /// Saves an an object to DBL and Web(if Web is turned on for the client)
    public void SaveObject<T>(T a_object, string a_objectID = null) where T : class
    {
        // Checked before readiness so a cleared account logs no error.
        if (!m_allowWrites)
        {
            return;
        }

        if (!Ready)
        {
            Logger.LogError(SUBSYSTEM, "PersistenceManager must be initialized before objects can be stored");
            return;
        }

        if (string.IsNullOrEmpty(a_objectID))
        {
            a_objectID = typeof (T).FullName;
        }

        // keep track of all the object keys we're using so we can clear them all if a hard reset
        // is being called
        AddObjectKey(a_objectID);

        // Before writeback occurs call the persisted object's PreSave function if it exists
        var persistData = a_object as PersistDataHooks;
        if (persistData != null)
        {
            // Runs before the client save so that the saved state includes pending changes, for
            // example the store rebuilding its list.
            persistData.PreSave();
        }

        if (PersistClient.HasInstance)
        {
            PersistClient.Instance().SaveObject(a_object, a_objectID);
        }
        else
        {
            Logger.LogError(SUBSYSTEM, "PersistClient is null");
        }

        //clear out local cache for this object
        if (m_localObjects.ContainsKey(a_objectID))
        {
            m_localObjects.Remove(a_objectID);
        }
    }

    /// <summary>
    /// Resets every known object: the object's own Clear result is saved when it returns one,
    /// otherwise an empty stub.
    /// </summary>
    public void ClearAllObjects()
    {
        //we cannot clear the objects if the persistence is still loading
        if (!Ready)
        {
            return;
        }

        DataStub save = new DataStub();
        foreach (KeyValuePair<string, bool> keyPair in m_objectKeys)
        {
            PersistDataHooks hooks = GetPersistData(keyPair.Key);

            // first attempt to soft reset this object by clearing it (if the ability exists), otherwise
            // perform a hard reset by saving it as a DataStub (though i believe we are currently guaranteed
            // that they have implemented the hook)
            if (hooks != null)
            {
                hooks = hooks.Clear();
                if (hooks != null)
                {
                    PersistClient.Instance().SaveObject(hooks, keyPair.Key);
                }
                else
                {
                    PersistClient.Instance().SaveObject(save, keyPair.Key);
                }
            }
            else
            {
                PersistClient.Instance().SaveObject(save, keyPair.Key);
            }
        }

        m_localObjects.Clear();
    }

    public void Flush()
    {
        if (!Ready)
        {
            Logger.LogError(SUBSYSTEM, "PersistenceManager must be initialized before data can be flushed");
            return;
        }

        m_flushingData = true;
        PersistClient.Instance().FlushWeb(OnFlushComplete);
    }

    private void OnFlushComplete()
    {
        m_flushingData = false;
    }

    /// <summary>
    /// Turns off writes before the readiness check, so writes stop even when nothing is deleted.
    /// </summary>
    public void CSRClearAllData()
    {
        m_allowWrites = false;
        if (!Ready)
        {
            return;
        }

        PersistClient.Instance().DeleteAllLocalObjects();
        m_localObjects.Clear();
    }

    private PersistDataHooks GetPersistData(string a_objectID)
    {
        if (!Ready)
        {
            Logger.LogError(SUBSYSTEM, "PersistenceManager must be initialized before objects can be loaded");
            return null;
        }

        PersistDataHooks persistData = PersistClient.Instance().GetObject(a_objectID) as PersistDataHooks;
        if (persistData == null && m_localObjects.ContainsKey(a_objectID))
        {
            persistData = m_localObjects[a_objectID] as PersistDataHooks;
        }

        return persistData;
    }

    private void AddObjectKey(string a_key)
    {
        if (!m_objectKeys.ContainsKey(a_key))
        {
            m_objectKeys.Add(a_key, true);
        }
    }

    /// <summary>
    /// On an account conflict the loading screen is removed so the player can answer. Yes forces a
    /// fresh start; No logs off and goes back to the previous ids.
    /// </summary>
    private void OnPersistenceInitialized(bool a_userConflict)
    {
        Logger.LogStatus(SUBSYSTEM, "Persistence Initialized: UserConflict=" + a_userConflict);
        if (a_userConflict)
        {
            LoadingScreen.Kill();
            GenericPopupControl.DisplayWindow(
                null,
                CoreGameData.Instance.MessageUserConflict.Text,
                GenericPopupControl.ButtonType.YES_NO,
                OnUserConflictYes,
                OnUserConflictNo);
        }
        else
        {
            PersistClient.Instance().LoadObject(OnObjectLoaded);
        }
    }

    private void OnUserConflictYes()
    {
        if (!LoadingScreen.HasInstance)
        {
            LoadingScreen.CreateLoadingScreen(null);
        }

        if (Game.instance != null && Game.instance.Combat != null)
        {
            Game.instance.Combat.LogoffCleanup();
        }

        PersistClient.InitializationArgs args = GetInitArgs(true);
        // A forced start runs this callback again, which then loads objects unless another
        // conflict is reported.
        PersistClient.Instance().Initialize(OnPersistenceInitialized, args);
    }

    private void OnUserConflictNo()
    {
        if (!LoadingScreen.HasInstance)
        {
            LoadingScreen.CreateLoadingScreen(null);
        }

        LoginManager.LoginData loginData = new LoginManager.LoginData();
        loginData.m_useUnsubscribed = LoginManager.Instance.WasUnsubscribed;
        loginData.m_usePreviousIDs = true;

        if (!GameClient.AttemptGameLogoff(loginData))
        {
            Logger.LogError(SUBSYSTEM, "OnUserConflictNo - Unable to AttemptGameLogOff");
        }
    }

    private void OnObjectLoaded(
        bool a_success,
        bool a_alreadyLoaded,
        string a_error,
        List<PersistObjectWrap> a_objects)
    {
        Runnable.Run(OnObjectLoadedCR(a_success, a_alreadyLoaded, a_error, a_objects), "OnObjectLoadedCR");
    }

    private IEnumerator OnObjectLoadedCR(
        bool a_success,
        bool a_alreadyLoaded,
        string a_error,
        List<PersistObjectWrap> a_objects)
    {
        // A frame delay is required to confirm DBL is in sync and valid with server state
        yield return null;

        if (!a_success)
        {
            Logger.LogError(SUBSYSTEM, "Root Persistence Data failed to load: " + a_error);
            yield break;
        }

        Logger.LogStatus(SUBSYSTEM, "Root Persistence Data Loaded");

        // The key set is rebuilt from what was loaded, so ids from an earlier session are dropped.
        m_objectKeys.Clear();
        foreach (PersistObjectWrap wrapper in a_objects)
        {
            AddObjectKey(wrapper.ObjectID);
        }

        LoadPlayerData();
    }

    private void LoadPlayerData()
    {
        // Set before the hooks run because GetPersistData and GetObject return nothing while not
        // ready.
        m_ready = true;

        foreach (KeyValuePair<string, bool> keyPair in m_objectKeys)
        {
            PersistDataHooks persistData = GetPersistData(keyPair.Key);
            if (persistData != null)
            {
                persistData.PostLoad();
            }
        }

        if (m_onReady != null)
        {
            m_onReady();
        }
    }

    private PersistClient.InitializationArgs GetInitArgs(bool a_forceInit)
    {
        PersistClient.InitializationArgs args = new PersistClient.InitializationArgs();
        // these two are off
        args.compressStorage = false;
        args.enableCrypto = false;

        // This is the switch to enable server sync. If things are getting stressful
        // Before Launch, you can turn this to off for local debugging.
        args.enableRemoteStorage = true;

        args.forceInit = a_forceInit;

        // Shifting player data between platforms is not supported.
        args.allowTransfer = false;

        return args;
    }
}
