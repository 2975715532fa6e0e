/*
 * Keeps game objects saved as local files and, when remote storage is on, syncs them with a web
 * service. The in-memory map, the saved ID list and the files all use the same key, built from the
 * login PID, a context and an object ID. SaveObject writes locally at once and marks the object
 * dirty. SaveObjectWeb later sends dirty objects in bulk, either on a timer or right away. A web
 * save first requires one full web load, where each object keeps whichever of the local or server
 * copy has the later update time. A small state field lets only one load or save run at a time.
 * Initialize must run first and decides what to do when the local data belongs to a different PID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Analytics;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

public class PersistClient : MonoSingleton<PersistClient>
{
	// =============================================================================================
	// 	CONSTANTS

	//Static Data
	public const string SAVED_OBJECT_LIST_FILE = "SavedObjectList";

	/// <summary>
	/// Also used as the Runnable group name, so Runnable.Stop(SUBSYSTEM) cancels the flush timer
	/// and any web saves and loads started here; deletes and pending-data requests run under other
	/// names and are not stopped.
	/// </summary>
	private const string SUBSYSTEM = "PersistClient";

	//=============================================================================================
	// VARIABLES
	//Not static, never going to want more than one of this class
	private PersistSerializer m_serializer;
	/// <summary>
	/// Cleared by Initialize when the local data belongs to another PID, which stops all web saving
	/// until it is turned on again.
	/// </summary>
	private bool m_enableRemoteStorage;
	/// <summary>
	/// Set only after a successful web load of all objects (no object ID). SaveObjectWeb refuses to
	/// push until it is true, so local data cannot overwrite server data it has not yet been
	/// compared with.
	/// </summary>
	private bool m_loadedFromWeb;
	private string m_serverBaseURL;
	/// <summary>
	/// Seconds between timed flushes. Zero or less means no timer, and SaveObject starts a web save
	/// on every call instead.
	/// </summary>
	private int m_remoteSaveTimer;
	private bool m_flushTimerRunning;

	/// <summary>
	/// Null before Initialize and after DeleteAllLocalObjects; saves and loads log an error and
	/// stop while it is null.
	/// </summary>
	private SavedObjectList m_savedObjectList;
	/// <summary>
	/// Keyed by full ID (for example "123-inv-sword"), the same string used as the file name and in
	/// the saved ID list.
	/// </summary>
	private Dictionary<string, PersistObjectWrap> m_objectMap = new Dictionary<string, PersistObjectWrap>();

	public delegate void InitializedCallback(bool a_userConflict);
	public delegate void LoadDone(bool a_success, bool a_remoteLoaded, string a_error, List<PersistObjectWrap> a_objects);

	/// <summary>
	/// Wraps a payload before it is serialized for the web, and the same wrapper is expected when
	/// decoding, so encode and decode stay symmetric. Failure reporting also unwraps it to log the
	/// inner type.
	/// </summary>
	private class TypeTaggedObject
	{
		public object Obj { get; set; }
		public TypeTaggedObject(object a_obj)
		{
			Obj = a_obj;
		}
	}

	/// <summary>
	/// Persisted index of every object file written locally, plus the PID that owns them. Dirty is
	/// JSON-ignored, so it only tracks unsaved changes in memory.
	/// </summary>
	public class SavedObjectList
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)] private string m_pid;
		[PropertyFlags(PropertyFlags.PF_SAVE)] private List<string> m_objectIDs = new List<string>();
		public List<string> StoredObjectIDs { get { return m_objectIDs; } }
		public string PID { get { return m_pid; } set { m_pid = value; } }

		[JsonIgnore]
		public bool Dirty { get; set; }

		/// <summary>
		/// Duplicates are ignored and do not set Dirty, so re-saving an existing object does not
		/// rewrite the list file.
		/// </summary>
		public void AddObjectId(string a_objectID)
		{
			if (!m_objectIDs.Contains(a_objectID))
			{
				Dirty = true;
				m_objectIDs.Add(a_objectID);
			}
		}
		public void DeleteObjectId(string a_objectID)
		{
			if (m_objectIDs.Contains(a_objectID))
			{
				Dirty = true;
				m_objectIDs.Remove(a_objectID);
			}
		}
		/// <summary>
		/// Sets Dirty even when the list was already empty.
		/// </summary>
		public void ClearList()
		{
			m_objectIDs.Clear(); 
			Dirty = true;
		}
	}

	public class InitializationArgs
	{
		public bool compressStorage = true;
		public bool enableCrypto = true;
		public bool enableRemoteStorage = true;
		public bool forceInit;
		public bool allowTransfer;
		/// <summary>
		/// Not read anywhere in this class.
		/// </summary>
		public int loadRemoteTimeout;
		/// <summary>
		/// In seconds; see m_remoteSaveTimer for what zero or less does.
		/// </summary>
		public int remoteSaveTimer = 60;

		public override string ToString()
		{
			return $"InitializationArgs[compressStorage: {compressStorage}, enableCrypto: {enableCrypto}, enableRemoteStorage: {enableRemoteStorage}, forceInit: {forceInit}, allowTransfer: {allowTransfer}, loadRemoteTimeout: {loadRemoteTimeout}, remoteSaveTimer: {remoteSaveTimer}]";
		}
	}

	/// <summary>
	/// Only one of Initializing, Loading or Saving can be active. Coroutines spin a frame at a time
	/// until AttemptStateTransition moves them out of Default.
	/// </summary>
	private enum State
	{
		Default,
		Initializing,
		Loading,
		Saving
	}	

	private State m_state = State.Default;

	// =============================================================================================
	// PUBLIC METHODS

	public static PersistClient Instance()
	{
		return Singleton<PersistClient>.Instance();
	}

	protected override bool DestroyGameObjectOnQuit { get { return true; } }

	public bool OfflineOnly { get; set; }

	/// <summary>
	/// Must run before any save, load or get. It rebuilds all state from the saved list file and
	/// the current login PID, then calls the callback synchronously before starting the flush
	/// timer. The in-memory map is emptied, so objects have to be reloaded with LoadObject.
	/// </summary>
	public void Initialize(InitializedCallback a_initializedCallback,
							InitializationArgs a_args)
	{
		m_state = State.Initializing;

		//Stop any existing flush timer
		Runnable.Stop(SUBSYSTEM);
		// The stopped timer can no longer reset this flag itself, so it is cleared here to let
		// StartFlushTimer start a new one.
		m_flushTimerRunning = false;

		//Only need to initialize these vars once
		m_serializer = new PersistSerializer(a_args.compressStorage, a_args.enableCrypto);
		m_enableRemoteStorage = a_args.enableRemoteStorage;
		m_serverBaseURL = ClientConfig.Instance().Get<string>("PersistURL");
		m_remoteSaveTimer = a_args.remoteSaveTimer;

		m_loadedFromWeb = false;
		bool local_userConflict = false;
		string l_FBID = LoginIDs.PID;

		m_objectMap.Clear();
		m_savedObjectList = null;

		// A missing or unreadable list file falls back to a fresh list owned by the current PID.
		if (File.Exists(m_serializer.GetFullPath(SAVED_OBJECT_LIST_FILE)))
		{
			m_savedObjectList = m_serializer.DeserializeFile<SavedObjectList>(SAVED_OBJECT_LIST_FILE);
		}

		if (m_savedObjectList == null)
		{
			m_savedObjectList = new SavedObjectList();
			m_savedObjectList.PID = l_FBID;
		}

		// Adopts the current PID when the stored list has none, re-keying its objects. A list that
		// already names a PID is left alone here.
		ChangeLocalDataPID(l_FBID, false);

		// The stored data belongs to another PID. allowTransfer re-keys it to the current PID,
		// forceInit wipes it, and otherwise the conflict is reported and remote storage is turned
		// off so the other account's data is never pushed.
		if (m_savedObjectList.PID != null && !IsDataForPID(l_FBID))
		{
			if (a_args.allowTransfer)
			{
				ChangeLocalDataPID(l_FBID, true);
			}
			else if (a_args.forceInit)
			{
				DeleteAllLocalObjects();
				m_savedObjectList = new SavedObjectList();
				m_savedObjectList.PID = l_FBID;
			}
			else
			{
				local_userConflict = true;
				m_enableRemoteStorage = false;
			}
		}

		SetDefaultState();

		if (a_initializedCallback != null)
		{
			a_initializedCallback(local_userConflict);
		}

		StartFlushTimer();
	}

	/// <summary>
	/// Re-enabling starts the timer if it is not running. Disabling lets the running timer loop end
	/// after its current wait.
	/// </summary>
	public void EnableRemoteStorage(bool a_enabled)
	{
		if (a_enabled == m_enableRemoteStorage) { return; }
		m_enableRemoteStorage = a_enabled;
		StartFlushTimer();
	}

	/// <summary>
	/// With nothing loaded or remote storage off, the callback runs immediately. Otherwise it runs
	/// after the web save, whether or not the save succeeded, because the success flag is dropped.
	/// </summary>
	public void FlushWeb(System.Action OnFlushComplete = null)
	{
		if (m_enableRemoteStorage && m_objectMap != null && m_objectMap.Count > 0)
		{
			System.Action<bool> SaveCompleteCallback = null;
			if (OnFlushComplete != null)
			{
				SaveCompleteCallback = delegate(bool a_success)
				{
					OnFlushComplete();
				};
			}
			Runnable.Run(SaveObjectWeb(SaveCompleteCallback), SUBSYSTEM);
		}
		else
		{
			if (OnFlushComplete != null)
			{
				OnFlushComplete();
			}
		}
	}

	/// <summary>
	/// Waits on the remote and loaded-from-web condition before the first flush. After that it
	/// flushes every m_remoteSaveTimer real-time seconds, which ignores Time.timeScale, for as long
	/// as remote storage stays enabled.
	/// </summary>
	private IEnumerator FlushTimer()
	{
		yield return While.True(() => m_enableRemoteStorage && !m_loadedFromWeb);
		while (m_enableRemoteStorage)
		{
			yield return new WaitForSecondsRealtime(m_remoteSaveTimer);
			FlushWeb();
		}
		// Lets StartFlushTimer start a fresh timer after the loop ends.
		m_flushTimerRunning = false;
	}

	/// <summary>
	/// m_flushTimerRunning stops a second timer starting. It is reset when the timer ends and in
	/// Initialize, which also stops the Runnable group first.
	/// </summary>
	private void StartFlushTimer()
	{
		if (m_enableRemoteStorage && m_remoteSaveTimer > 0 && !m_flushTimerRunning)
		{
			m_flushTimerRunning = true;
			Runnable.Run(FlushTimer(), SUBSYSTEM);
		}
	}

	/// <summary>
	/// Writes the object to its local file and the saved list at once, and marks it dirty for the
	/// next web save. LocalOnly comes from the first save of an ID; later saves only replace the
	/// payload.
	/// </summary>
	public void SaveObject(object a_object, string a_objectID, string a_contextID = null, bool a_localOnly = false)
	{
		if (a_contextID != null && a_contextID.Contains("-"))
		{
			Logger.LogError(SUBSYSTEM, "Persist Context ID cannot contain a '-'");
			// For example, "my-ctx" becomes "my_ctx", since '-' separates the parts of a full ID.
			a_contextID = a_contextID.Replace('-','_');
		}

		if (m_savedObjectList == null)
		{
			Logger.LogError(SUBSYSTEM, "PersistClient error: Initialize function was not ran before trying to save an object");
			return;
		}

		PersistObjectWrap objectWrap;
		string fullID = GetFullID(a_contextID, a_objectID);
		if (m_objectMap.ContainsKey(fullID))
		{
			objectWrap = m_objectMap[fullID];
			objectWrap.Object = a_object;
		}
		else
		{
			objectWrap = new PersistObjectWrap(a_contextID, a_objectID, 0, a_object, a_localOnly);
		}

		// Local update time in Unix milliseconds. LoadObjectWeb compares it with the server's
		// updateTime to choose the newer copy.
		objectWrap.UpdateTimeString = ((long)DateTime.UtcNow.ToUnixMS()).ToString();
		objectWrap.Dirty = true;

		SaveObjectLocal(objectWrap);

		if (m_enableRemoteStorage && m_remoteSaveTimer <= 0)
		{
			Runnable.Run(SaveObjectWeb(), SUBSYSTEM);
		}
	}

	/// <summary>
	/// Also called after web saves and loads to store server times or server copies, and from
	/// ChangeLocalDataPID to re-key objects under the current PID.
	/// </summary>
	private void SaveObjectLocal(PersistObjectWrap a_objectWrap)
	{
		string fullID = GetFullID(a_objectWrap);
		SerializeToFile(fullID, a_objectWrap);
		m_objectMap[fullID] = a_objectWrap;
		m_savedObjectList.AddObjectId(fullID);

		// Writes the list file only when the ID was new.
		SaveObjectList();
	}

	private void SaveObjectList()
	{
		if (m_savedObjectList.Dirty)
		{
			SerializeToFile(SAVED_OBJECT_LIST_FILE, m_savedObjectList);
			m_savedObjectList.Dirty = false;
		}
	}

	private void SerializeToFile(string a_fileTitle, object a_obj)
	{
		m_serializer.SerializeToFile(a_fileTitle, a_obj, OnSaveObjectLocalFailed);
	}

	private void OnSaveObjectLocalFailed(object a_object, string a_reason)
	{
		OnSaveObjectFailed("LOCAL", a_object, a_reason);
	}

	private void OnSaveObjectWebFailed(object a_object, string a_reason)
	{
		OnSaveObjectFailed("REMOTE", a_object, a_reason);
	}

	/// <summary>
	/// Reports the type of the wrapped payload rather than the wrapper, or "none" when no object is
	/// given, as in every web failure raised by this class.
	/// </summary>
	private void OnSaveObjectFailed(string a_type, object a_object, string a_reason)
	{
		string objectType = "none";
		if (a_object != null)
		{
			objectType = a_object.GetType().Name;

			PersistObjectWrap wrap = a_object as PersistObjectWrap;
			if (wrap != null)
			{
				objectType = wrap.Object.GetType().Name;
			}
			else
			{
				TypeTaggedObject taggedObject = a_object as TypeTaggedObject;
				if (taggedObject != null)
				{
					objectType = taggedObject.Obj.GetType().Name;
				}
			}
		}
		Singleton<Analytics>.Instance().LogEvent("SAVEOBJECTFAILED",
		                             a_type,
		                             objectType,
		                             a_reason);
	}

	/// <summary>
	/// Runs in two phases. If no full web load has happened yet, it waits for the idle state and
	/// runs one inline. If that load brought in newer or unknown server data, it aborts and raises
	/// DataMismatchEvent, because the caller's in-memory objects may be stale. Otherwise it takes
	/// the Saving state and posts all dirty, non-local objects in one bulkSave request.
	/// </summary>
	private IEnumerator SaveObjectWeb(System.Action<bool> OnSaveComplete = null)
	{
		if (!m_loadedFromWeb)
		{
			// A load already in progress may set m_loadedFromWeb itself, so the flag is checked
			// again after waiting.
			while (m_state != State.Default)
			{
				yield return null;
			}
			if (!m_loadedFromWeb)
			{
				bool alreadyLoaded = true;
				IEnumerator loadRoutine = LoadObjectInternal((bool a_success, bool a_alreadyLoaded, string a_error, List<PersistObjectWrap> a_objects) =>
						{
							alreadyLoaded = a_alreadyLoaded;
						});
				while (loadRoutine.MoveNext())
				{
					yield return loadRoutine.Current;
				}
				SetDefaultState();
				// alreadyLoaded is false when the load replaced or added any local object, as in
				// LoadObjectWeb.
				if (m_loadedFromWeb && !alreadyLoaded)
				{
					string reason = "SaveObjectWeb: LoadObjectWeb loaded new data, we cannot progress with saving";
					OnSaveObjectWebFailed(null, reason);
					if (DataMismatchEvent != null)
					{
						DataMismatchEvent();
					}
					if (OnSaveComplete != null)
					{
						OnSaveComplete(false);
					}

					yield break;
				}
				if (!m_loadedFromWeb)
				{
					string reason = "SaveObjectWeb: Couldn't save to web because LoadObjectWeb hasn't successfully completed";
					OnSaveObjectWebFailed(null, reason);
					if (OnSaveComplete != null)
					{
						OnSaveComplete(false);
					}
					yield break;
				}
			}
		}

		while ( !AttemptStateTransition(State.Saving) )
		{
			yield return null;
		}

		List<PersistObjectWrap> objectsToSave = new List<PersistObjectWrap>();

		JArray jArray = new JArray();
		// Dirty flags are cleared before the request so changes made while it is in flight set
		// them again. LocalOnly objects are just cleared and never sent.
		foreach ( PersistObjectWrap objectWrap in m_objectMap.Values )
		{
			if (!objectWrap.Dirty)
			{
				continue;
			}
			if (objectWrap.LocalOnly)
			{
				objectWrap.Dirty = false;
				continue;
			}
			objectsToSave.Add(objectWrap);
			objectWrap.Dirty = false;

			JObject objectJson = EncodeForWeb(objectWrap);
			jArray.Add(objectJson);
		}

		if (jArray.Count == 0)
		{
			Logger.LogStatus(SUBSYSTEM, "SaveObjectWeb: Exiting coroutine, no Dirty objects remain to save");
			SetDefaultState();

			if (OnSaveComplete != null)
			{
				OnSaveComplete(true);
			}

			yield break;
		}

		string sURL = m_serverBaseURL + "bulkSave";
		WWWForm data = new WWWForm();

		//Properties of transaction form
		string cid = LoginIDs.CID;
		data.AddField("cid", cid);

		JObject arrayObject = new JObject();
		arrayObject.Add(new JProperty("objects", jArray));
		data.AddField("data", JsonConvert.SerializeObject(arrayObject));

		OBMELIO.Request pRequest = OBMELIO.RequestContentsWithTransaction(sURL,
														   cid,
														   data);
		while (!pRequest.isDone)
		{
			yield return null;
		}

		bool success = false;
		// Success requires a transport success, a parsed response, status 0 and a result array.
		// Anything else leaves success false.
		if (pRequest.Status == OBMELIO.Status.Success)
		{
			JObject responseJson = pRequest.json;
			if (responseJson != null)
			{
				int status = responseJson.Value<int>("status");
				if (status != 0)
				{
					string error = responseJson.Value<string>("statusMessage");
					string reason = $"SaveObjectWeb() failed, error: ({status}) {error}";
					Logger.LogError(SUBSYSTEM, reason);
					OnSaveObjectWebFailed(null, reason);
				}
				else
				{
					JArray results = responseJson.Value<JArray>("result");
					if (results != null)
					{
						success = true;

						foreach (var jToken in results.Children())
						{
							// Each returned entry gives the server updateTime, which replaces the
							// local time and is written back to the object's file.
							var jObj = (JObject)jToken;
							string serverContextID = jObj.Value<string>("contextId");
							string contextID = DecodeServerContextID(serverContextID);
							string objectId = jObj.Value<string>("objectId");
							string updateTime = jObj.Value<string>("updateTime");
							string fullID = GetFullID(contextID, objectId);

							if (m_objectMap.ContainsKey(fullID))
							{
								PersistObjectWrap objectWrap = m_objectMap[fullID];
								objectWrap.UpdateTimeString = updateTime;
								SaveObjectLocal(objectWrap);
							}
							else
							{
								string reason = $"Server returned the object ID {fullID} which is not in the local object map";
								Logger.LogError(SUBSYSTEM, reason);
								OnSaveObjectWebFailed(null, reason);
							}
						}
					}
				}
			}
			else
			{
				string reason = $"SaveObjectWeb() failed to parse response: {pRequest.text}";
				Logger.LogError(SUBSYSTEM, reason);
				OnSaveObjectWebFailed(null, reason);
			}
		}
		else
		{
			string reason = $"SaveObjectWeb() failed, status: {pRequest.Status.ToString()}";
			Logger.LogError(SUBSYSTEM, reason);
			OnSaveObjectWebFailed(null, reason);
		}

		// Re-marks the sent objects so the next flush retries them.
		if (!success)
		{
			foreach (PersistObjectWrap objectWrap in objectsToSave)
			{
				objectWrap.Dirty = true;
			}
		}

		SetDefaultState();

		if (OnSaveComplete != null)
		{
			OnSaveComplete(success);
		}

		yield break;
	}

	private JObject EncodeForWeb(PersistObjectWrap a_objWrap)
	{
		JObject jObj = new JObject();

		// The contextId sent to the server is "PID-context", for example "123-inv", or "123-0"
		// with no context.
		jObj.Add(new JProperty("contextId", GetServerContextID(a_objWrap.ContextID)));
		jObj.Add(new JProperty("objectId", a_objWrap.ObjectID));
		jObj.Add(new JProperty("dataType", "JSON"));
		jObj.Add(new JProperty("data", m_serializer.SerializeToJObject(new TypeTaggedObject(a_objWrap.Object), OnSaveObjectWebFailed)));
		jObj.Add(new JProperty("version", a_objWrap.Version));
		jObj.Add(new JProperty("type", a_objWrap.Object.GetType().FullName));

		return jObj;
	}

	/// <summary>
	/// Returns null on any exception, including a missing or non-object data field. LoadObjectWeb
	/// skips such entries.
	/// </summary>
	private PersistObjectWrap DecodeFromWeb(JObject a_jsonObj)
	{
		try
		{
			PersistObjectWrap objWrap = new PersistObjectWrap();

			objWrap.ContextID = DecodeServerContextID(a_jsonObj.Value<string>("contextId"));
			objWrap.ObjectID = a_jsonObj.Value<string>("objectId");

			TypeTaggedObject value = m_serializer.DeserializeJObject<TypeTaggedObject>(a_jsonObj["data"] as JObject);
			if(value != null)
			{
				objWrap.Object = value.Obj;
			}

			objWrap.UpdateTimeString = a_jsonObj.Value<string>("updateTime");
			objWrap.Version = a_jsonObj.Value<int>("version");
			objWrap.Dirty = false;

			return objWrap;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Starts the load as a coroutine. The callback receives the objects and whether everything
	/// asked for was already in memory and unchanged.
	/// </summary>
	public void LoadObject(LoadDone a_callback, string a_contextID = null, string a_objectID = null, bool a_localOnly = false)
	{
		Runnable.Run(LoadObjectInternal(a_callback, a_contextID, a_objectID, a_localOnly), SUBSYSTEM);
	}

	/// <summary>
	/// With an object ID it reads that one file only if the object is not already in memory.
	/// Without one it re-reads every file in the saved list. alreadyLoaded is true only when every
	/// listed ID was already in the map, so an empty list gives false. Objects read from disk
	/// replace map entries, and a web load follows unless remote storage is off or a_localOnly is
	/// set.
	/// </summary>
	public IEnumerator LoadObjectInternal(LoadDone a_callback, string a_contextID = null, string a_objectID = null, bool a_localOnly = false)
	{
		if (a_contextID != null && a_contextID.Contains("-"))
		{
			Logger.LogError(SUBSYSTEM, "Persist Context ID cannot contain a '-'");
			a_contextID = a_contextID.Replace('-','_');
		}

		// Waits for any running load or save, so the map is not changed under them.
		while ( !AttemptStateTransition(State.Loading) )
		{
			yield return null;
		}

		if (m_savedObjectList == null)
		{
			Logger.LogError(SUBSYSTEM, "PersistClient error: Initialize function was not ran before trying to load an object");
			SetDefaultState();
			a_callback(false, false, "PersistClient is not initialized", new List<PersistObjectWrap>());
			yield break;
		}

		List<PersistObjectWrap> objectList = new List<PersistObjectWrap>();
		bool alreadyLoaded = false;
		if (!String.IsNullOrEmpty(a_objectID))
		{
			string fullObjectID = GetFullID(a_contextID, a_objectID);

			if (!m_objectMap.ContainsKey(fullObjectID))
			{
				PersistObjectWrap objectWrap = m_serializer.DeserializeFile<PersistObjectWrap>(fullObjectID);
				if (objectWrap != null)
				{
					objectList.Add(objectWrap);
				}
			}
			else
			{
				alreadyLoaded = true;
			}
		}
		else if( m_savedObjectList != null && m_savedObjectList.StoredObjectIDs != null)
		{
			if(m_savedObjectList.StoredObjectIDs.Count > 0)
			{
				alreadyLoaded = true;
			}
			foreach ( string fileId in m_savedObjectList.StoredObjectIDs )
			{
				PersistObjectWrap objectWrap = m_serializer.DeserializeFile<PersistObjectWrap>(fileId);
				if (objectWrap != null)
				{
					objectList.Add(objectWrap);
				}

				if (!m_objectMap.ContainsKey(fileId))
				{
					alreadyLoaded = false;
				}
			}
		}

		foreach ( PersistObjectWrap objectWrap in objectList )
		{
			m_objectMap[GetFullID(objectWrap)] = objectWrap;
		}

		if(m_enableRemoteStorage && !a_localOnly)
		{
			IEnumerator webRoutine = LoadObjectWeb(a_callback, alreadyLoaded, a_contextID, a_objectID);
			while (webRoutine.MoveNext())
			{
				yield return webRoutine.Current;
			}
		}
		else
		{
			SetDefaultState();
			a_callback(true, alreadyLoaded, null, objectList);
		}
	}

	/// <summary>
	/// Fetches a context, or one object, from the server and merges it into the map. For each
	/// object the copy with the strictly later update time wins, and a tie keeps the local copy.
	/// Server-only objects are saved locally. Local objects the server lacks are marked dirty so
	/// the next flush uploads them. On any failure the callback still reports success, but with
	/// every in-memory object and the error text if one came back.
	/// </summary>
	private IEnumerator LoadObjectWeb(LoadDone a_callback, bool a_alreadyLoaded, string a_contextID = null, string a_objectID = null)
	{
		List<PersistObjectWrap> callbackList = new List<PersistObjectWrap>();

		string sURL = m_serverBaseURL + "load";
		WWWForm data = new WWWForm();

		//Properties of transaction form
		string cid = LoginIDs.CID;
		data.AddField("cid", cid);
		data.AddField("appId", ClientConfig.Instance().Get<string>("AppID"));
		data.AddField("contextId", GetServerContextID(a_contextID));
		if ( a_objectID != null )
		{
			data.AddField("objectId", a_objectID);
		}
		data.AddField("addDataToJsonStructure", "true");

		OBMELIO.Request pRequest = OBMELIO.RequestContentsWithTransaction(sURL,
			cid,
			data);
		while (!pRequest.isDone)
		{
			yield return null;
		}

		bool loadedRemote = false;
		string error = null;
		if (pRequest.Status == OBMELIO.Status.Success)
		{
			JObject responseJson = pRequest.json;
			if (responseJson != null)
			{
				int status = responseJson.Value<int>("status");
				if (status != 0)
				{
					error = responseJson.Value<string>("statusMessage");
					Logger.LogError(SUBSYSTEM, "LoadObjectWeb() failed, error: (" + status + ") " + error);
				}
				else
				{
					// Only a full-context load counts as having seen the server's data.
					if (a_objectID == null)
					{
						m_loadedFromWeb = true;
					}

					loadedRemote = true;

					Dictionary<string, PersistObjectWrap> serverMap = new Dictionary<string, PersistObjectWrap>();
					JArray results = responseJson.Value<JArray>("result");
					if (results != null)
					{
						foreach (var jToken in results.Children())
						{
							var jObj = (JObject)jToken;
							PersistObjectWrap objectWrap = DecodeFromWeb(jObj);

							if (objectWrap != null && !objectWrap.LocalOnly)
							{
								string fullObjectID = GetFullID(objectWrap);
								serverMap.Add(fullObjectID, objectWrap);
								if (m_objectMap.ContainsKey(fullObjectID))
								{
									PersistObjectWrap localWrap = m_objectMap[fullObjectID];

									// A time that fails to parse counts as 0, so an unparsable
									// local time loses to any valid server time.
									long localWrapUpdateTime = 0;
									long objectWrapUpdateTime = 0;
									try
									{
										localWrapUpdateTime = long.Parse(localWrap.UpdateTimeString);
									}
									catch (Exception)
									{
										Logger.LogError(SUBSYSTEM, "localwrap.UpdateTimeString is not parsable");
									}

									try
									{
										objectWrapUpdateTime = long.Parse(objectWrap.UpdateTimeString);
									}
									catch (Exception)
									{
										Logger.LogError(SUBSYSTEM, "objectWrap.UpdateTimeString is not parsable");
									}

									// For example, local "1000" and server "2000" takes the server
									// copy and clears a_alreadyLoaded. Equal times keep the local
									// copy.
									if (localWrapUpdateTime < objectWrapUpdateTime)
									{
										SaveObjectLocal(objectWrap);
										a_alreadyLoaded = false;
										callbackList.Add(objectWrap);
									}
									else
									{
										callbackList.Add(localWrap);
									}
								}
								else
								{
									SaveObjectLocal(objectWrap);
									a_alreadyLoaded = false;
									callbackList.Add(objectWrap);
								}
							}
						}
					}

					//Data can be pushed even if it already exists in the wrong order
					//In order to do this, this code ensures that data is push to the server even if the client does not have a
					//snapshot of that 'Object'
					string pid = LoginIDs.PID;
					// With a context the prefix is the full server context plus '-', for example
					// "123-inv-". With none it is the bare PID, for example "123", which matches
					// keys in every context for that PID.
					string scopePrefix = a_contextID != null ? GetServerContextID(a_contextID) + "-" : pid;
					// Objects in the loaded scope under the current PID that the server lacks are
					// marked dirty, so the next flush pushes them. Keys from other PIDs are skipped.
					foreach (KeyValuePair<string, PersistObjectWrap> pair in m_objectMap)
					{
						if (!serverMap.ContainsKey(pair.Key))
						{
							if (a_objectID == null && pair.Key.StartsWith(scopePrefix)) //Only do this for objects that are still available to save
							{
								PersistObjectWrap objectWrap = pair.Value;
								
								if ( !objectWrap.LocalOnly )
								{
									objectWrap.Dirty = true;
								}
								callbackList.Add(objectWrap);
							}
						}
					}
				}
			}
		}
		else
		{
			Logger.LogError(SUBSYSTEM, "LoadObjectWeb() failed, status:" + pRequest.Status.ToString());
		}

		// After a failed request, the callback still receives everything already in memory.
		if ( !loadedRemote )
		{
			callbackList.AddRange(m_objectMap.Values);
		}
		SetDefaultState();
		a_callback(true, a_alreadyLoaded, error, callbackList);
	}

	/// <summary>
	/// Local removal happens at once. The server delete runs as its own coroutine outside the state
	/// machine, and OnDeleted fires after it whatever the result.
	/// </summary>
	public void DeleteObject(string a_objectID, string a_contextID = null, bool a_localOnly = false, System.Action OnDeleted = null)
	{
		if (a_contextID != null && a_contextID.Contains("-"))
		{
			Logger.LogError(SUBSYSTEM, "Persist Context ID cannot contain a '-'");
			a_contextID = a_contextID.Replace('-','_');
		}

		DeleteObjectLocal(GetFullID(a_contextID, a_objectID));

		if (!a_localOnly)
		{
			Runnable.Run(DeleteObjectWeb(a_objectID, a_contextID, OnDeleted), "DeleteObjectWeb");
		}
		else if (OnDeleted != null)
		{
			OnDeleted();
		}
	}

	/// <summary>
	/// Removes the file, then the list entry, then the map entry. The list file is rewritten only
	/// if the ID was listed.
	/// </summary>
	private void DeleteObjectLocal(string a_fullObjectId)
	{
		string fullPath = m_serializer.GetFullPath(a_fullObjectId);
		if (File.Exists(fullPath))
		{
			File.Delete(fullPath);
		}

		m_savedObjectList.DeleteObjectId(a_fullObjectId);
		SaveObjectList();
		m_objectMap.Remove(a_fullObjectId);
	}

	[System.Diagnostics.Conditional("DEBUG_PERSISTCLIENT")]
	private void DeleteUncompressedVersion(string a_fullObjectId)
	{
	}

	/// <summary>
	/// Failures are only logged, and the caller is still told the delete finished.
	/// </summary>
	private IEnumerator DeleteObjectWeb(string a_objectID = null, string a_contextID = null, System.Action OnDeleted = null)
	{
		string sURL = m_serverBaseURL + "delete";
		WWWForm data = new WWWForm();

		//Properties of transaction form
		string cid = LoginIDs.CID;
		data.AddField("cid", cid);
		data.AddField("appId", ClientConfig.Instance().Get<string>("AppID"));
		data.AddField("contextId", GetServerContextID(a_contextID));
		if (a_objectID != null)
		{
			data.AddField("objectId", a_objectID);
		}

		OBMELIO.Request pRequest = OBMELIO.RequestContentsWithTransaction(sURL,
			cid,
			data);
		while (!pRequest.isDone)
		{
			yield return null;
		}

		if (pRequest.Status == OBMELIO.Status.Success)
		{
			JObject responseJson = pRequest.json;
			if (responseJson != null)
			{
				int status = responseJson.Value<int>("status");
				if (status != 0)
				{
					string responseError = responseJson.Value<string>("statusMessage");
					Logger.LogError(SUBSYSTEM, "DeleteObjectWeb() failed, error:" + responseError);
				}
			}
		}
		else
		{
			Logger.LogError(SUBSYSTEM, "DeleteObjectWeb() failed, status:" + pRequest.Status.ToString());
		}

		if (OnDeleted != null)
		{
			OnDeleted();
		}
	}

	/// <summary>
	/// Copies the IDs first because DeleteObjectLocal removes entries from the list being read.
	/// Afterwards the list is null, so saves and loads fail until Initialize runs again.
	/// </summary>
	public void DeleteAllLocalObjects()
	{
		if (m_savedObjectList != null)
		{
			List<string> objectIDs = new List<string>();
			objectIDs.AddRange(m_savedObjectList.StoredObjectIDs);
			foreach(string objectID in objectIDs)
			{
				DeleteObjectLocal(objectID);
			}

			string filePath = m_serializer.GetFullPath(SAVED_OBJECT_LIST_FILE);
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
			m_savedObjectList = null;
		}
	}

	public void DeleteMatchingObjects(string a_substring, string a_contextID = null, System.Action OnDeleted = null)
	{
		Runnable.Run(WaitForDeleteMatchingObjects(a_substring, a_contextID, OnDeleted), "WaitForDeleteMatchingObjects");
	}

	/// <summary>
	/// Matches on the last '-' segment of each stored full ID, for example "123-inv-sword_1" gives
	/// "sword_1". It deletes them one after another under a_contextID, not the context stored in
	/// the key, waiting for each server delete to report before starting the next.
	/// </summary>
	private IEnumerator WaitForDeleteMatchingObjects(string a_substring, string a_contextID = null, System.Action OnDeleted = null)
	{
		if (m_savedObjectList != null)
		{
			List<string> deleteIDs = new List<string>();
			foreach (string fullID in m_savedObjectList.StoredObjectIDs)
			{
				string[] segments = fullID.Split('-');
				string objectID = segments[segments.Length - 1];
				if (objectID.Contains(a_substring))
				{
					deleteIDs.Add(objectID);
				}
			}

			foreach (string objectID in deleteIDs)
			{
				bool deleting = true;
				System.Action Deleted = () =>
				{
					deleting = false;
				};
				DeleteObject(objectID, a_contextID, false, Deleted);
				while ( deleting )
				{
					yield return null;
				}
			}

		}
		if (OnDeleted != null)
		{
			OnDeleted();
		}

	}

	public void AcceptPendingData(string a_cid)
	{
		Runnable.Run(ProcessPendingData(a_cid, true), "AcceptPendingData");
	}

	public void RejectPendingData(string a_cid)
	{
		Runnable.Run(ProcessPendingData(a_cid, false), "RejectPendingData");
	}

	private IEnumerator ProcessPendingData(string a_cid, bool a_accept)
	{
		string method = a_accept ? "acceptGameState" : "rejectGameState";
		// Falls back to the configured URL so this works before Initialize has set
		// m_serverBaseURL.
		string url = (m_serverBaseURL ?? ClientConfig.Instance().Get<string>("PersistURL")) + method;

		WWWForm data = new WWWForm();
		data.AddField("cid", a_cid);

		OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(url, a_cid, data);
		while(!request.isDone) { yield return null; }

		if(request.Status == OBMELIO.Status.Success)
		{
			JObject response = request.json;
			if(response != null)
			{
				int status = response.Value<int>("status");
				if(status != 0)
				{
					string error = response.Value<string>("statusMessage");
					Logger.LogError(SUBSYSTEM, $"{method} failed, error: {error}");
				}
			}
		}
		else
		{
			Logger.LogError(SUBSYSTEM, $"{method} failed, status: {request.Status.ToString()}");
		}
	}

	/// <summary>
	/// An empty PID becomes "0" and a null context becomes "0". For example, PID "123" with context
	/// "inv" gives "123-inv", and a null PID with a null context gives "0-0".
	/// </summary>
	private string GetServerContextID(string a_contextID)
	{
		//Every call to persist needs to have a contextID, so that the server knows which table to put it into
		//These conversions make that happen

		string ret = string.Empty;
		string pid = LoginIDs.PID;
		if (string.IsNullOrEmpty(pid))
		{
			ret = ret + "0" + "-";
		}
		else
		{
			ret = ret + pid + "-";
		}

		if (a_contextID == null)
		{
			ret = ret + "0";
		}
		else
		{
			ret = ret + a_contextID;
		}

		return ret;
	}

	/// <summary>
	/// Reverses GetServerContextID. It takes the second '-' segment and maps "0" back to null, so
	/// "123-inv" gives "inv". Three segments are also accepted, and the third is ignored. Any other
	/// count is logged and gives null.
	/// </summary>
	private string DecodeServerContextID(string a_serverContextID)
	{
		//Every call to persist needs to have a contextID, so that the server knows which table to put it into
		//These conversions make that happen

		string[] segments = a_serverContextID.Split('-');
		if (segments.Length != 2 &&
			segments.Length != 3)
		{
			Logger.LogError(SUBSYSTEM, "Malformed ServerContextID. Expected 2 or 3 segments. Received " + segments.Length);
			return null;
		}

		if (segments[1] == "0")
		{
			return null;
		}
		return segments[1];
	}

	private string GetFullID(PersistObjectWrap a_objectWrap)
	{
		return GetFullID(a_objectWrap.ContextID, a_objectWrap.ObjectID);
	}

	/// <summary>
	/// For example, context "inv" and object "sword" with PID "123" give "123-inv-sword". An empty
	/// or null object ID becomes "0".
	/// </summary>
	private string GetFullID(string a_contextID, string a_objectID)
	{
		if (string.IsNullOrEmpty(a_objectID))
		{
			a_objectID = "0";
		}

		return GetServerContextID(a_contextID) + "-" + a_objectID;
	}

	/// <summary>
	/// Reads only from memory, so the object must have been saved or loaded since Initialize.
	/// Returns null when the local data belongs to a different PID or the list is gone.
	/// </summary>
	public object GetObject(string a_objectID, string a_contextID = null)
	{
		if (a_contextID != null && a_contextID.Contains("-"))
		{
			Logger.LogError(SUBSYSTEM, "Persist Context ID cannot contain a '-'");
			a_contextID = a_contextID.Replace('-','_');
		}

		if ( !IsDataForPID(LoginIDs.PID))
		{
			Logger.LogError(SUBSYSTEM, "Attempt to get persist object from stale cache");
			return null;			
		}

		string fullID = GetFullID(a_contextID, a_objectID);
		PersistObjectWrap objectWrap;
		m_objectMap.TryGetValue(fullID, out objectWrap);

		return objectWrap != null ? objectWrap.Object : null;
	}

	/// <summary>
	/// Drops only the in-memory copy. The file and list entry stay, so a later LoadObject can bring
	/// it back.
	/// </summary>
	public object ClearObjectCache(string a_objectID, string a_contextID = null)
	{
		if (a_contextID != null && a_contextID.Contains("-"))
		{
			Logger.LogError(SUBSYSTEM, "Persist Context ID cannot contain a '-'");
			a_contextID = a_contextID.Replace('-','_');
		}

		string fullID = GetFullID(a_contextID, a_objectID);
		PersistObjectWrap objectWrap;
		if (m_objectMap.TryGetValue(fullID, out objectWrap))
		{
			m_objectMap.Remove(fullID);
		}

		return objectWrap != null ? objectWrap.Object : null;
	}

	public bool IsDataForPID(string a_pid)
	{
		return m_savedObjectList != null && a_pid == m_savedObjectList.PID;
	}

	/// <summary>
	/// Scans the in-memory map and reports true as soon as any object is dirty; false for an empty
	/// map.
	/// </summary>
	private bool HasDirtyData()
	{
		if (m_objectMap != null && m_objectMap.Count > 0)
		{
			foreach (PersistObjectWrap objectWrap in m_objectMap.Values)
			{
				if (objectWrap.Dirty)
				{
					return true;
				}	
			}
		}
		return false;
	}

	/// <summary>
	/// Moves every listed object under keys built from the current login PID, which is what
	/// GetFullID uses. For example, "0-inv-sword" becomes "123-inv-sword" after login. It runs only
	/// when the stored list has no PID or a_overwriteExisting is set, and does nothing for an empty
	/// a_pid. Objects whose files cannot be read are lost in the move.
	/// </summary>
	private void ChangeLocalDataPID(string a_pid, bool a_overwriteExisting)
	{
		if (m_savedObjectList != null)
		{
			if(String.IsNullOrEmpty(m_savedObjectList.PID) ||
				a_overwriteExisting)
			{
				//If there's a pid loaded from cache then it means that somehow we logged into another account and did not
				//properly initialize PersistClient with the new information. At this point, it equates to some bit
				//of the codebase doing something wrong, and losing the data isn't the worst thing in the world

				//If we're being asked for a new account info, then we'll keep any information that exists as not all
				//logic is set in stone as to what to do in this kind of situation

				if(!String.IsNullOrEmpty(a_pid))
				{
					//Copy out all the old objects
					List<PersistObjectWrap> objectWrapList = new List<PersistObjectWrap>();
					foreach ( string objectId in m_savedObjectList.StoredObjectIDs )
					{
						PersistObjectWrap objectWrap = m_serializer.DeserializeFile<PersistObjectWrap>(objectId);
						if (objectWrap != null)
						{
							objectWrapList.Add(objectWrap);
						}
					}

					//Delete all the remaining data
					DeleteAllLocalObjects();

					//Reinitialize the saved object list
					m_savedObjectList = new SavedObjectList();
					m_savedObjectList.PID = a_pid;

					//Save all the old objects with new keys
					foreach ( PersistObjectWrap objectWrap in objectWrapList )
					{
						SaveObjectLocal(objectWrap);
					}
				}
			}
		}
	}

	/// <summary>
	/// Succeeds only from Default. Callers loop a frame at a time until it returns true, and every
	/// exit path must call SetDefaultState or all later loads and saves would wait forever.
	/// </summary>
	private bool AttemptStateTransition(State a_state)
	{
		if ( m_state != State.Default )
		{
			return false;
		}
		m_state = a_state;
		return true;
	}
	private void SetDefaultState()
	{
		m_state = State.Default;
	}
	
	/// <summary>
	/// Calls to this are removed at compile time unless DEBUG_PERSISTCLIENT is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG_PERSISTCLIENT")]
	private void InternalLogStatus(string a_log)
	{
		Logger.LogStatus(SUBSYSTEM, a_log);
	}

	/// <summary>
	/// Called when a programmer error causes PersistClient to lose track of a pointer
	/// </summary>
	public event System.Action DataMismatchEvent;

}
