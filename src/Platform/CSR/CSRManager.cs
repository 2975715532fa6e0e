using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Platform;
using Platform.Logging;
using Platform.Security;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

namespace Platform.CSR
{
	/// <summary>
	/// CSRManager. See CSR doc for usage instructions.
	/// </summary>
	public class CSRManager : MonoSingleton<CSRManager>
	{
		/// <summary>
		/// The name of the CSR config file; the one that is used.
		/// </summary>
		public const string CSR_CONFIG_FILE_NAME = "CSRConfig.xml";

		/// <summary>
		/// The name of the CSR editor config file; the one that's edited.
		/// </summary>
		public const string CSR_EDITOR_CONFIG_FILE_NAME = "Assets/Platform/KIClientCSR/Editor/CSRConfig.xml";

		/// <summary>
		/// CSR Config file.
		/// </summary>
		/// <value>If the CSR Config indicates that CSR is enabled.</value>
		public static bool CSREnabled { get; protected set; }

		/// <summary>
		/// Prefab that is instantiated to show csr; should inherit from CSRGui class.
		/// </summary>
		[SerializeField]
		[Tooltip("Prefab containing the CSR UI that inherits from CSRGui class.")]
		private GameObject m_csrUIPrefab = null;

		/// <summary>
		/// Gets a value indicating whether this instance's game object quits when application quits.
		/// </summary>
		/// <value>If the instance destroys on quit.</value>
		protected override bool DestroyGameObjectOnQuit {
			get { return true; }
		}

		/// <summary>
		/// is the CSR menu is on currently
		/// </summary>
		/// <value>If csr menu is on.</value>
		public bool CSRMenuIsOn { get { return CsrMenu; } }

		/// <summary>
		/// The Clone of the CSR menu
		/// </summary>
		/// <value>game object instance of the menu.</value>
		GameObject CsrMenu { get; set; }

		/// <summary>
		/// GameObject that is instantiated to when csr doc menu closed.
		/// </summary>
		GameObject m_csrButton;

		/// <summary>
		/// Cache of instantiated gui prefab.
		/// </summary>
		CSRGui m_guiBehavior;

		/// <summary>
		/// If log messages need to be polled by csr gui
		/// </summary>
		List<string> m_newMessages = new List<string>();

		/// <summary>
		/// How CSRManager captures logs from Logger.
		/// </summary>
		static CSRLogReactor m_csrLogReactor;

		/// <summary>
		/// Sync object to prevent concurrent access of internal list.
		/// </summary>
		static object sm_syncObject = new object();


		/// <summary>
		/// Called when destroyed; stops listening to the log and destroys the CSR menu.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (m_csrLogReactor != null) {
				// The reactor is static and outlives this instance, so the handler must be removed
				// here or the reactor keeps a reference to a destroyed manager.
				m_csrLogReactor.m_onLogMessage -= OnLogMessage;
			}
			//set stored instance variables to null
			m_csrButton = null;
			m_guiBehavior = null;
			//Destroy the CSR GameObject as well
			if(CsrMenu != null)
			{
				// Destroy is deferred to the end of the frame, so CsrMenu still reads as non-null
				// for the rest of this frame.
				Destroy(CsrMenu );
			}
		}


		/// <summary>
		/// called each frame to update the listweb view.
		/// </summary>
		void Update()
		{
			//We don't need to do the stuff below if we aren't enabled anyway, so return
			if (!CSREnabled) {
				return;
			}
			// Process cached log messages
			if (m_newMessages.Count > 0) {
				// Count is read outside the lock as a cheap check. A message added after the check
				// is picked up on a later frame, because the list is only cleared under the lock.
				lock (sm_syncObject) {
					// Propagate
					if (m_guiBehavior != null) {
						// Messages are dropped when no GUI is cached, because the list is cleared
						// below either way.
						foreach (string message in this.m_newMessages) {
							m_guiBehavior.OnNewMessage(message);
						}
					}

					// Flush
					this.m_newMessages.Clear();
				}
			}
		}


		/// <summary>
		///     Just have hard coded path for CSR.
		/// </summary>
		private static CSRManager CreateSingleton()
		{
			if(CSRManager.HasInstance)
			{
				Logger.LogError("CSR", "Attempt to create CSRManager that already exists");
				return null;
			}
			var obj = Resources.Load<GameObject>("CSRManager");
			if (obj == null)
				return null;

			var instance = Instantiate(obj);
			if(instance == null)
				return null;

			CSRManager moduleInstance = instance.GetComponent<CSRManager>();
			if(moduleInstance!=null)
			{
				//CSRConfig is loaded here which will in turn init the CSRManager sequence
				moduleInstance.LoadCSRConfig();
			}
			return moduleInstance;
		}

		/// <summary>
		/// called when a new message has occured.
		/// </summary>
		/// <param name="a_msg">A message.</param>
		void OnLogMessage(string a_msg)
		{
			//avoid pointless action if not enabled
			if (!CSREnabled || object.ReferenceEquals(CsrMenu, null) || object.ReferenceEquals(m_guiBehavior, null)) {
				return;
			}
			lock (sm_syncObject) {
				m_newMessages.Add (a_msg);
			}
		}


		/// <summary>
		/// try to disk load or http load the csr config.
		/// </summary>
		void LoadCSRConfig()
		{
			string path = Path.Combine (Application.streamingAssetsPath, CSR_CONFIG_FILE_NAME);
			byte[] fileData = null;

			// Paths containing "://" cannot be read with File APIs, so they are fetched with WWW
			// instead.
			if (path.Contains("://")) {
				// Stream it using UnityWWW - Android
				WWW www = new WWW(path);
				// This busy-waits on the main thread until the request completes, so loading
				// blocks the frame.
				while (!www.isDone) {
					// wait until the download has finished
				}
				if (string.IsNullOrEmpty (www.error)) {
					fileData = www.bytes;
				}
			} else {
				try {
					if (File.Exists (path)) {
						fileData = File.ReadAllBytes (path);
					}
				} catch (Exception e) {
					Logger.LogError ("CSR", "Cannot successfully read file at path[" + path + "] Exception - "+e.Message);
				}

			}



			if (fileData != null) {
				//check if CSRConfig is encoded
				if (SecureFile.IsEncrypted (fileData)) {
					fileData = SecureFile.Decode (fileData);
				}

				try {
					//use helper utility class to parse the xml
					var serializer = new XmlSerializer (typeof(CSRConfig));
					var config = (CSRConfig)serializer.Deserialize (new StringReader(Encoding.UTF8.GetString(fileData)));
					// CSREnabled stays false when the file is missing, unreadable or fails to
					// parse.
					CSREnabled = config.m_enabled; //use the CSR config to toggle CSR
				} catch (Exception e) {
					Logger.LogError ("CSR", "SerializerXML Exception reading File[CSRConfig.xml] - "+e.Message);
					if (e.InnerException != null) {
						Logger.LogError ("CSR", "SerializerXML Exception reading File[CSRConfig.xml] - "+e.InnerException.Message);
					}
				}
			}

			// The command count is logged only when enabled, because disabled loads unregister all
			// commands afterwards.
			int count = (CSREnabled ? CSRCommandProcessor.CommandMap.Count : 0);
			Logger.LogStatus("CSR", "CSRConfig finished - CSRFileExists[" + (fileData == null ? "No" : "Yes") + "] CSREnabled[" + CSREnabled + "] CommandCount[" + count + "]");

			// Notify listeners
			this.OnCSRLoaded();
		}


		/// <summary>
		/// Called when the CSR config file has loaded.
		/// </summary>
		protected virtual void OnCSRLoaded()
		{
			// When disabled, the object is deactivated before it is destroyed, so Update never
			// runs in between.
			gameObject.SetActive (CSREnabled);

			if (CSREnabled) {
				// Get the CSR button if one exists (the first child)
				Transform child = (this.transform.childCount > 0 ? this.transform.GetChild(0) : null);
				this.m_csrButton = (child != null ? child.gameObject : null);

				// Create and install a log watcher if don't have one yet
				if (CSRManager.m_csrLogReactor == null) {
					CSRManager.m_csrLogReactor = new CSRLogReactor(250, "LogCSR", Platform.Logging.LogLevel.None);
					Logger.InstallReactor(CSRManager.m_csrLogReactor);
				}
				if (CSRManager.m_csrLogReactor != null) {
					CSRManager.m_csrLogReactor.m_onLogMessage += this.OnLogMessage;
				}
			} else {
				// Unregister all commands
				CSRCommandProcessor.UnregisterAllCommands();

				//The CSR game object does not need to be dragged to a scene game object
				//list under the canvas for the module to run, we can actually destroy when done.
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Shows the CSR menu.
		/// </summary>
		public void ShowCSRMenu()
		{
			// Guarding on CsrMenu prevents a second menu from being instantiated while one is
			// open.
			if (!CSREnabled || this.CsrMenu != null || this.m_csrUIPrefab == null) {
				return;
			}

			this.CsrMenu = UnityEngine.Object.Instantiate(this.m_csrUIPrefab);
			if (this.CsrMenu == null) {
				Logger.LogError ("CSR", "Cannot load csrUIPrefab " + this.m_csrUIPrefab.name);
				return;
			}

			// Cache gui instance
			m_guiBehavior = this.CsrMenu.GetComponentInChildren<CSRGui>();
			if (m_guiBehavior == null) {
				Logger.LogError ("CSR", "No CSRGuiBehavior found on csr gui prefab");
				return;
			}
			// Set close delegate
			m_guiBehavior.OnClose = OnCSRMenuClosed;
			if (m_csrLogReactor != null) {
				this.m_guiBehavior.PopulateCSRLogs(m_csrLogReactor.m_csrLogs);
			}
		}

		/// <summary>
		/// Releases the reference to the CSR menu. Called when CSR menu closed.
		/// </summary>
		public void OnCSRMenuClosed()
		{
			if (this.CsrMenu == null) {
				return;
			}

			// CsrMenu is not set to null here. Because it is a Unity object, it compares equal to
			// null once destruction completes, and CSRMenuIsOn relies on that.
			Destroy(CsrMenu);
			this.m_guiBehavior = null;
		}

		/// <summary>
		/// Toggles the CSR menu visibility.
		/// </summary>
		public void ToggleCSRMenu()
		{
			if (!this.CSRMenuIsOn) {
				this.ShowCSRMenu ();
			} else {
				this.OnCSRMenuClosed ();
			}
		}

		/// <summary>
		/// Shows the CSR button.
		/// </summary>
		/// <param name="a_show">If true, show.</param>
		public void ShowCSRButton(bool a_show)
		{
			if (!CSREnabled || m_csrButton == null) {
				return;
			}

			m_csrButton.SetActive (a_show);
		}

		/// <summary>
		/// Contents of the CSR config file.
		/// </summary>
		[Serializable]
		[XmlRoot("Config")]
		public class CSRConfig
		{
			/// <summary>
			/// If CSR is enabled.
			/// </summary>
			[XmlElement("Enabled")]
			public bool m_enabled;
		}
	}
}
