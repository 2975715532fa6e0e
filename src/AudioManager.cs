using DarkTonic.MasterAudio;

using Platform;

using Platform.Logging;
using Platform.Utility;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//! Main interface of audio subsystem.
[AddComponentMenu("Audio/Audio Manager")]
public class AudioManager : MonoSingleton<AudioManager> {
	#region Type Definitions

	/// <summary>
	/// These flags combine. MANAGE_LISTENER together with FIXED_ORIENTATION_LISTENER gives 4 | 2 =
	/// 6.
	/// </summary>
	[BitEnumAttribute]
	[Flags]
	public enum ListenerFlags {
		NONE						= 0,
		DONT_ATTACH_TO_CAMERA		= 1 << 0,
		FIXED_ORIENTATION_LISTENER	= 1 << 1,
		MANAGE_LISTENER				= 1 << 2,
	}

	#endregion

	#region Types

	public delegate void ClipFinishedCallback(GameObject a_object, string a_group);

	#endregion

	#region Class Members

	private const string	BUTTON_EVENT_HANDLER	= "ButtonClicker";

	public const string		SUBSYSTEM				= "AUDIO";

	#endregion

	#region Members

	//! Listener.
	private AudioListener m_listener;
	
	//! Settings.
	private AudioSystemSettings m_settings;

	//! True if app paused.
	private bool					m_appPaused		= false;

	//! True if initial setup is complete.
	private bool					m_initialSetup	= false;

	//! Parented MasterAudio instance.
	private GameObject				m_globalBank	= null;

	//! List of mapping typeID->bank.
	private Dictionary<int, DynamicSoundGroupCreator>	m_soundBanks	= new Dictionary<int, DynamicSoundGroupCreator>();
	
	//! Sounds requested this frame.
	private List<SoundRequest>		m_frameSounds	= new List<SoundRequest>();

	//! Sound requests before initial setup.
	private List<SoundRequest>		m_pendingSounds	= new List<SoundRequest>();
	
	//! Buses added for non-preloaded sound banks.
	private List<string>			m_busesToRemove	= new List<string>();

	//! Groups added for non-preloaded sound banks.
	private List<Transform>			m_groupsToRemove	= new List<Transform>();

	#endregion

	#region Interface

	//! Returns true if subsystem should destroy game object when quitting.
	/*!
	Do we live in Dontroyable when game quits? Yes.
	*/
	override protected bool DestroyGameObjectOnQuit {
		get {
			return true;
		}
	}

	//! Get listener associated with manager.
	public AudioListener Listener {
		get {
			// The listener is created or found on first access, and in managed mode it is attached
			// to the camera.
			CreateListener(true);

			return m_listener;
		}
	}

	//! Setter/Getter for mute music.
	public bool MuteMusic {
		get {
			return MasterAudio.SafeInstance != null && MasterAudio.PlaylistsMuted;
		}

		set {
			PersistentAudioSettings.MusicMuted = value;
		}
	}

	//! Setter/Getter for mute sounds.
	public bool MuteSound {
		get {
			return MasterAudio.SafeInstance != null && MasterAudio.MixerMuted;
		}

		set {
			PersistentAudioSettings.MixerMuted = value;
		}
	}

	//! Setter/Getter for music volume.
	public float MusicVolume {
		get {
			if (MasterAudio.SafeInstance != null) {
				return MasterAudio.PlaylistMasterVolume;
			}

			return 0.0f;
		}

		set {
			 PersistentAudioSettings.MusicVolume = value;
		}
	}

	//! Setter/Getter for sound volume.
	public float SoundVolume {
		get {
			if (MasterAudio.SafeInstance != null) {
				return MasterAudio.MasterVolumeLevel;
			}

			return 0.0f;
		}

		set {
			PersistentAudioSettings.MixerVolume = value;
		}
	}

#pragma warning restore 618 // Remove obsolete warning

	//! Called when the application goes into or resumes from a paused state.
	/*!
	\param a_paused True if app should be paused, false if resuming.
	*/
	void OnApplicationPause(bool a_paused) {
		m_appPaused = a_paused;

		if (a_paused) {
#pragma warning disable 618 // Disable obsolete warning
			if (MasterAudio.SafeInstance != null) {
				// The mute state is stored only if no value is stored yet. A second pause in a row
				// therefore does not overwrite the user's setting with the muted state forced by
				// MuteEverything. RestoreMasterSettings applies the stored values again on resume.
				if (PersistentAudioSettings.MixerMuted == null) {
					PersistentAudioSettings.MixerMuted = MuteSound;
				}

				if (PersistentAudioSettings.MusicMuted == null) {
					PersistentAudioSettings.MusicMuted = MuteMusic;
				}

				MasterAudio.MuteEverything();
			}
		} else {
			PersistentAudioSettings.RestoreMasterSettings();

#pragma warning restore 618 // Re-enable obsolete warning
		}
	}

	//! Called when application exits to quit.
	override protected void OnApplicationQuit() {
#pragma warning disable 618 // Disable obsolete warning

		if (MasterAudio.SafeInstance != null) {
			MasterAudio.MuteEverything();
		}

		base.OnApplicationQuit();
	}

	//! Called by System.Scene event.
	/*!
	\param a_scene Scene that is loaded.
	\param a_mode Scene loading mode.
	*/
	void OnSceneLoaded(Scene a_scene, LoadSceneMode a_mode) {
		OnLevelLoaded();
	}

	//! Called by Unity before first Update call.
	void Start() {
		if (!m_initialSetup) {
			// Original load didn't perform OnLevelLoaded. Do so now.
			OnLevelLoaded();
		}
	}

	//! Called by Unity after each frame update to update sound subsystem.
	void Update() {
		// Want to clear out sounds requested this frame.
		m_frameSounds.Clear();

		// Want to make sure all audio resumes if app was paused.
		if (m_appPaused) {
			m_appPaused				= false;
			// Resuming from a pause also clears Unity's global listener pause. This is done once,
			// on the first Update after the resume.
			AudioListener.pause	= false;
		}
	}

	//! Dynamically attach the main audio listener.
	public void AttachListener(GameObject a_parent) {
		if (MasterAudio.Instance == null) {
			return;
		}

		CreateListener(false);

		if (m_listener == null) {
			return;
		}

		Transform l_listenerTransform = m_listener.gameObject.transform;

		if (a_parent != null) {
			l_listenerTransform.position	= a_parent.transform.position;
			l_listenerTransform.parent		= a_parent.transform;
		} else {
			Camera l_camera = null;
			// With DONT_ATTACH_TO_CAMERA set, or when no camera exists, the listener is detached
			// and placed at the world origin.
			if ((m_settings.m_listenerMode & ListenerFlags.DONT_ATTACH_TO_CAMERA) == 0) {
				// Camera.main is used if there is one. Otherwise the first camera found in the
				// scene is used.
				l_camera = Camera.main ?? UnityEngine.Object.FindObjectOfType(typeof(Camera)) as Camera;
			}

			if (l_camera != null) {
				l_listenerTransform.position	= l_camera.transform.position;
				l_listenerTransform.parent		= l_camera.transform;
			} else {
				l_listenerTransform.position	= Vector3.zero;
				l_listenerTransform.parent		= null;
			}
		}
	}

	//! Fade out all sounds and music.
	/*!
	\param a_fadeTimeInSecs Fade delay in seconds.
	*/
	public void FadeOutEverything(float a_fadeTimeInSecs = 1.0f) {
		if (MasterAudio.Instance == null) {
			return;
		}

		// Stop sounds.
		foreach (string l_group in MasterAudio.RuntimeSoundGroupNames) {
			MasterAudio.FadeOutAllOfSound(l_group, a_fadeTimeInSecs);
		}

		// Quieten music.
		MasterAudio.FadeAllPlaylistsToVolume(0.0f, a_fadeTimeInSecs);
	}

	//! Fire event.
	/*!
	\param a_event Event string to fire.
	*/
	public void FireEvent(string a_event) {
		FireEvent(a_event, Vector3.zero);
	}
	//! Fire event.
	/*!
	\param a_event Event string to fire.
	\param a_origin Source of the event.
	*/
	public void FireEvent(string a_event, Vector3 a_origin) {
		if (MasterAudio.Instance == null) {
			return;
		}

		if (string.IsNullOrEmpty(a_event)) {
			return;
		}

		if (!MasterAudio.CustomEventExists(a_event)) {
			// Unknown event names are registered as custom events on first use, so firing any
			// non-empty name never fails for lack of registration.
			MasterAudio.CreateCustomEvent(a_event, MasterAudio.CustomEventReceiveMode.Always, 0, true);
		}

		MasterAudio.FireCustomEvent(a_event, a_origin);
	}

	//! Get clip length.
	/*!
	\param a_group Group which contains clip.
	\param a_bankTemplateID
	\return Length of clip.
	*/
	public float GetClipLength(string a_group, int a_bankTemplateID = 0) {
		if (MasterAudio.Instance == null) {
			return 0.0f;
		}

		// Load resource
		Preload(a_group, a_bankTemplateID);

		// Find group
		MasterAudioGroup l_group = MasterAudio.GrabGroup(a_group);
		if (l_group == null) {
			return 0.0f;
		}

		// Find variations
		if (l_group.groupVariations.IsNullOrEmpty()) {
			return 0.0f;
		}

		// We're only interested in non-peripherals
		SoundGroupVariation l_var = l_group.groupVariations.Find(
			delegate(SoundGroupVariation a_variation) {
				return a_variation.audLocation == MasterAudio.AudioLocation.Clip;
			}
		);
		if (l_var == null) {
			return 0.0f;
		}

		// Find source
		AudioSource l_source = l_var.VarAudio;
		if (l_source == null) {
			return 0.0f;
		}

		// The clip length is scaled by the playback speed, using its absolute value. A 3 s clip at
		// pitch 1.5 gives 2 s, and at pitch -0.5 it gives 6 s. Zero pitch returns 0 rather than
		// dividing by zero.
		float l_pitch	= Mathf.Abs(l_source.pitch);
		if (l_pitch == 0.0f) {
			return 0.0f;
		}

		// Find clip.
		AudioClip l_clip = l_source.clip;
		if (l_clip == null) {
			return 0.0f;
		}

		return l_clip.length / l_pitch;
	}

	//! Log sound event.
	/*!
	\param a_level Logging level.
	\param a_msg Message to log.
	\param a_forceLogging If true, forces logging regardless of setting.
	*/
	[Conditional("VERBOSE_LOGGING")]
	public void LogSoundEvent(LogLevel a_level, string a_msg, bool a_forceLogging = false) {
		if (a_forceLogging || m_settings.m_logAllSoundEvents) {
			Logger.LogMessage(SUBSYSTEM, a_level, a_msg);
		}
	}

	//! Pause manager.
	/*!
	\param a_sounds Pause sounds.
	\param a_music Pause music.
	*/
	public void Pause(bool a_sounds, bool a_music) {
		if (MasterAudio.Instance == null) {
			return;
		}

		if (a_sounds) {
			MasterAudio.PauseMixer();
		}

		if (a_music) {
			MasterAudio.PauseAllPlaylists();
		}
	}

	//! Play sound at 3D location.
	/*!
	\param a_group Group to play.
	\param a_bankTemplateID
	\param a_position World position.
	\param a_volume Volume to play the sound at.
	\param a_pitch Pitch to play the sound at.
	\param OnClipFinished Delegate to invoke when clip finishes. Must be non-static e.g. a class method to avoid GC issue.
	*/
	public void Play(string a_group, int a_bankTemplateID = 0, float a_volume = 1.0f, float? a_pitch = null, ClipFinishedCallback OnClipFinished = null) {
		PlayInternal(null, a_group, a_bankTemplateID, a_volume, a_pitch, OnClipFinished);
	}
	//! Play sound attached to component.
	/*!
	\param a_host Component to attach sound to.
	\param a_group Group to play.
	\param a_bankTemplateID
	\param a_volume Volume to play the sound at.
	\param a_pitch Pitch to play the sound at.
	\param OnClipFinished Delegate to invoke when clip finishes. Must be non-static e.g. a class method to avoid GC issue.
	*/
	public void Play(Component a_host, string a_group, int a_bankTemplateID = 0, float a_volume = 1.0f, float? a_pitch = null, ClipFinishedCallback OnClipFinished = null) {
		if (a_host == null) {
			Logger.LogError(SUBSYSTEM, "Attempt to Play sound with NULL Component.");
			return;
		}

		PlayInternal(a_host.gameObject, a_group, a_bankTemplateID, a_volume, a_pitch, OnClipFinished);
	}
	//! Play sound attached to game object.
	/*!
	\param a_object Game object to attach sound to.
	\param a_group Group to play.
	\param a_bankTemplateID
	\param a_volume Volume to play the sound at.
	\param a_pitch Pitch to play the sound at.
	\param OnClipFinished Delegate to invoke when clip finishes. Must be non-static e.g. a class method to avoid GC issue.
	*/
	public void Play(GameObject a_object, string a_group, int a_bankTemplateID = 0, float a_volume = 1.0f, float? a_pitch = null, ClipFinishedCallback OnClipFinished = null) {
		if (a_object == null) {
			Logger.LogError(SUBSYSTEM, "Attempt to Play sound with NULL GameObject.");
			return;
		}

		PlayInternal(a_object, a_group, a_bankTemplateID, a_volume, a_pitch, OnClipFinished);
	}

	//! Preload bank.
	/*!
	\param a_group Name of group of which to preload.
	\param a_bankTemplateID Preload bank which has sound named by a_group in it.		
	*/
	public void Preload(string a_group, int a_bankTemplateID) {
		// Nothing is done when the group already exists in MasterAudio. The bank is looked up only
		// to create a missing group.
		if (!MasterAudio.SoundGroupExists(a_group)) {
			if (tid.IsNull(a_bankTemplateID)) {
				Logger.LogWarning(SUBSYSTEM, string.Format("Attempting to play non-existent sound '{0}'!", a_group));
				return;
			}

			DynamicSoundGroupCreator isg = null;

			// One DynamicSoundGroupCreator is cached per bank ID. Buses are created when the
			// bank is first loaded, either here or by WaitForSoundBanks.
			if (!m_soundBanks.TryGetValue(a_bankTemplateID, out isg)) {
				GameObject bankTemplateObj = AssetFactory.Instance().LoadAsset<GameObject>(a_bankTemplateID);
				if (bankTemplateObj == null) {
					Logger.LogError(SUBSYSTEM, string.Format("SoundBank with ID {0} does not exist in AssetFactory!", a_bankTemplateID));
					return;
				}

				isg = bankTemplateObj.GetComponent<DynamicSoundGroupCreator>();
				if (isg == null) {
					Logger.LogError(SUBSYSTEM, string.Format("SoundBank '{0}' has no DynamicSoundGroupCreator!", bankTemplateObj.name));
					return;
				}

				AddSoundBank(a_bankTemplateID, isg);
			} else if (isg == null) {
				// ERROR: Bank is in dictionary but is NULL!
				Logger.LogError(SUBSYSTEM, string.Format("SoundBank with ID {0} is missing from m_soundBanks!", a_bankTemplateID));
				return;
			}

			// Find group and create it
			bool l_groupFound = false;
			foreach (DynamicSoundGroup l_cfg in isg.GroupsToCreate) {
				if (a_group == l_cfg.transform.name) {
					Transform l_groupTransform = isg.CreateAndConfigureSoundGroup(l_cfg);
					if (l_groupTransform != null) {
						l_groupFound = true;
						// The created group is recorded so that PurgeSoundBanks can remove it on
						// the next level load.
						m_groupsToRemove.Add(l_groupTransform);
					}

					// Music ducking is registered only for the group being created, using the
					// bank's settings.
					foreach (DuckGroupInfo l_duck in isg.musicDuckingSounds) {
						if (a_group == l_duck.soundType) {
							MasterAudio.AddSoundGroupToDuckList(l_duck.soundType, l_duck.riseVolStart, l_duck.duckedVolumeMultiplier);
							break;
						}
					}

					break;
				}
			}

			if (!l_groupFound) {
				Logger.LogWarning(SUBSYSTEM, string.Format("Sound '{0}' does not exist in SoundBank '{1}'!", a_group, isg.name));
				return;
			}
		}
	}

	//! Preload sound banks.
	/*!
	\param a_bankTemplateIDs
			Sound banks to preload.
	*/
	public void PreloadSoundBanks(params int[] a_bankTemplateIDs) {
		PreloadSoundBanks(null, a_bankTemplateIDs);
	}

	//! Preload sound banks.
	/*!
	\param OnPreloadFinished
			Supplied delegate will be called when the preload finishes.
	\param a_bankTemplateIDs
			Sound banks to preload.
	*/
	public void PreloadSoundBanks(Action OnPreloadFinished, params int[] a_bankTemplateIDs) {
		StartCoroutine(WaitForSoundBanks(OnPreloadFinished, a_bankTemplateIDs));
	}

	//! Delete preloaded sound banks.
	public void PurgeSoundBanks() {
		foreach (Transform l_group in m_groupsToRemove) {
			MasterAudio.RemoveSoundGroup(l_group);
		}
		foreach (string l_bus in m_busesToRemove) {
			MasterAudio.DeleteBusByName(l_bus);
		}
		m_groupsToRemove.Clear();
		m_busesToRemove.Clear();
		m_soundBanks.Clear();
	}

	//! Queue song to play.
	/*!
	\param a_songPath Path to song.
	\param a_loop Should the song loop.
	*/
	public void QueueSong(string a_songPath, bool a_loop) {
		if (MasterAudio.Instance == null || PlaylistController.Instances.Count == 0) {
			return;
		}

		PlaylistController l_frontend = MasterAudio.OnlyPlaylistController;
		if (l_frontend == null) {
			return;
		}

		l_frontend.isAutoAdvance = true;

		// Check if song already exists
		AssetPath l_songPath = new AssetPath(a_songPath);
		string	l_songName = l_songPath.FileNameWithoutExtension;

		// For now loops are always allowed, so need to search the entirety of the playlist 
		foreach (MasterAudio.Playlist l_playlist in MasterAudio.MusicPlaylists) {
			foreach (MusicSetting l_musicSetting in l_playlist.MusicSettings) {
				// Songs are matched by clip name against the path's file name without its
				// extension. A song with that name in any playlist is reused instead of being
				// loaded again.
				if (l_musicSetting.clip.name == l_songName) {
					// Switch to playlist which the clip is in
					if (l_playlist != l_frontend.CurrentPlaylist) {
						// The clip may live in a playlist other than the current one. Changing to
						// that playlist first lets the queued clip be found.
						l_frontend.ChangePlaylist(l_playlist.playlistName, false);
					}

					l_frontend.QueuePlaylistClip(l_songName);

					// Enable loop for clip.
					l_musicSetting.isLoop = a_loop;

					return;
				}
			}
		}

		// Doesn't exist, create it
		AudioClip l_clip = AssetFactory.Instance().LoadAsset<AudioClip>(l_songPath);
		if (l_clip != null) {
			MusicSetting l_song = new MusicSetting();
			l_song.clip		= l_clip;
			l_song.isLoop	= a_loop;
			// A song that is not in any playlist is loaded and appended to the current playlist.
			l_frontend.CurrentPlaylist.MusicSettings.Add(l_song);
			l_frontend.QueuePlaylistClip(l_clip.name);
		}
	}

	//! Resume manager.
	/*!
	\param a_sounds Resume sounds.
	\param a_music Resume music.
	*/
	public void Resume(bool a_sounds, bool a_music) {
		if (MasterAudio.Instance == null) {
			return;
		}

		if (a_sounds) {
			MasterAudio.UnpauseMixer();
		}

		if (a_music) {
			MasterAudio.ResumeAllPlaylists();
		}
	}

	//! Start playing music.
	/*!
	\param a_playlistName Playlist name.
	\param a_playlistControllerName Playlist frontend name.
	\param a_startPlaying If true, frontend starts playing.
	Start playing a playlist.
	*/
	public void StartMusic(string a_playlistName = null, string a_playlistControllerName = null, bool a_startPlaying = true) {
		PlaylistController l_frontend = string.IsNullOrEmpty(a_playlistControllerName) ? MasterAudio.OnlyPlaylistController : PlaylistController.InstanceByName(a_playlistControllerName);
		if (l_frontend == null) {
			return;
		}

		// Check if wants to change current playlist
		if (!string.IsNullOrEmpty(a_playlistName) && l_frontend.PlaylistName != a_playlistName) {
			// Check if playlist exists
			if (MasterAudio.GrabPlaylist(a_playlistName) == null) {
				return;
			}

			l_frontend.ChangePlaylist(a_playlistName);
		}

		// A playlist that is already playing or paused is left as it is. Only a stopped controller
		// is started, and only when a_startPlaying is true.
		if (l_frontend.PlaylistState != PlaylistController.PlaylistStates.Stopped) {
			return;
		}

		if (a_startPlaying) {
			l_frontend.PlayNextSong();
		}
	}

	//! Stop play of object.
	/*!
	\param a_object
			Object which to stop.
	\param a_group
			Group which to stop. If null or empty, all groups will be stopped.
	\param a_fadeTimeInSecs Fade out time. If 0, clip is cut off.
	*/
	public void Stop(GameObject a_object, string a_group, float a_fadeTimeInSecs = 1.0f) {
		if (m_pendingSounds.Count > 0) {
			// A request still waiting for audio setup is cancelled by removing it from the queue.
			// It never reached MasterAudio, so there is nothing to stop. Matching needs both the
			// same object and the same group string, so a null or empty a_group only matches
			// queued requests that had that same group.
			if (m_pendingSounds.RemoveAll(a_req => a_req.m_object == a_object && a_req.m_group == a_group) > 0) {
				return;
			}
		}

		if (MasterAudio.Instance == null) {
			return;
		}

		// Check if sound group is in frame sounds
		if (a_fadeTimeInSecs > 0.0f && m_frameSounds.Count > 0) {
			foreach (SoundRequest l_req in m_frameSounds) {
				if (a_object == l_req.m_object && a_group == l_req.m_group) {
					// No wait, can't fade out this frame's sound!
					a_fadeTimeInSecs = 0.0f;
					break;
				}
			}
		}

		// Do the stop
		if (a_fadeTimeInSecs > 0.0f && !string.IsNullOrEmpty(a_group)) {
		 	if (a_object == null) {
				MasterAudio.FadeOutAllOfSound(a_group, a_fadeTimeInSecs);
			} else {
				MasterAudio.FadeOutSoundGroupOfTransform(a_object.transform, a_group, a_fadeTimeInSecs);
			}
		} else if (a_object == null) {
			if (string.IsNullOrEmpty(a_group)) {
				return;
			}

			MasterAudio.StopAllOfSound(a_group);
		} else {
			if (string.IsNullOrEmpty(a_group)) {
				MasterAudio.StopAllSoundsOfTransform(a_object.transform);
			} else {
				MasterAudio.StopSoundGroupOfTransform(a_object.transform, a_group);
			}
		}
	}

	//! Stop playing music.
	/*!
	\param a_playlistControllerName Playlist frontend name.
	Stop a playlist.
	*/
	public void StopMusic(string a_playlistControllerName = null) {
		if (string.IsNullOrEmpty(a_playlistControllerName)) {
			MasterAudio.StopAllPlaylists();
		} else {
			MasterAudio.StopPlaylist(a_playlistControllerName);
		}
	}

	#endregion

	#region Class Methods

	//! Get button event handler.
	/*!
	\param a_obj Object that has item.
	\return Handler behaviour.
	*/
	static public Behaviour GetButtonEventHandler(GameObject a_obj) {
		// The handler is looked up by component type name, so it is found without a compile-time
		// reference to its type.
		return a_obj != null ? a_obj.GetComponent(BUTTON_EVENT_HANDLER) as Behaviour : null;
	}

	//! Disable button event handler.
	/*!
	\param a_obj Object that has item.
	\param a_enable True if want to enable, false otherwise.
	*/
	static public void EnableButtonEventHandler(GameObject a_obj, bool a_enable) {
		Behaviour l_behaviour = GetButtonEventHandler(a_obj);
		if (l_behaviour != null) {
			l_behaviour.enabled = a_enable;
		}
	}

	#endregion

	#region Implementation

	private class SoundRequest {
		public ClipFinishedCallback		OnClipFinished	= null;

		public float?					m_pitch			= null;
		public float					m_volume		= 0.0f;

		public GameObject				m_object		= null;
		public int						m_bankTemplateID= 0;

		public string					m_group			= null;

	}

	//! Create audio listener (if it's needed).
	/*!
	\param a_attach Attach listener to scene?
	*/
	private void CreateListener(bool a_attach) {
		// Find listeners
		if (m_listener == null) {
			AudioListener[] l_listeners = UnityEngine.Object.FindObjectsOfType(typeof(AudioListener)) as AudioListener[];

			// In managed mode every enabled listener in the scene is destroyed, and a new
			// "Listener" object is created to be the only one.
			if ((m_settings.m_listenerMode & ListenerFlags.MANAGE_LISTENER) != 0) {
				// Disable and destroy old listeners
				foreach (AudioListener l_listener in l_listeners) {
					if (l_listener.enabled) {
						UnityEngine.Object.DestroyImmediate(l_listener);
						Logger.LogError(SUBSYSTEM, "Found an AudioListener in the scene. Destroying it and creating a managed AudioListener.");
					}
				}

				GameObject l_object = new GameObject("Listener");
				m_listener = l_object.AddComponent<AudioListener>();

				// Handle fixed orientation for listener
				if ((m_settings.m_listenerMode & ListenerFlags.FIXED_ORIENTATION_LISTENER) != 0) {
					FixedOrientationListenerController l_fixedOrientation = l_object.AddComponent<FixedOrientationListenerController>();
					if (l_fixedOrientation != null) {
						l_fixedOrientation.SetFixedOrientation(m_settings.m_fixedListenerOrientation);
					}
				}

				// AttachListener calls back into this method with a_attach false. That call
				// returns early because m_listener is already set, so the two methods do not
				// recurse.
				if (a_attach) {
					AttachListener(null);
				}
			} else {
				// Find enabled listener in scene
				foreach (AudioListener l_listener in l_listeners) {
					if (l_listener.enabled) {
						m_listener = l_listener;
						return;
					}
				}

				Logger.LogError(SUBSYSTEM, "Failed to find enabled listener!");
			}
		}
	}

	//! Do a play.
	/*!
	\param a_object
			Object which to play at. Can be null.
	\param a_group
			Group to play.
	\param a_bankTemplateID
	\param a_volume
			Volume level.
	\param a_pitch
			Pitch.
	\param OnClipFinished
			Delegate to invoke when clip finishes. Must be non-static e.g. a class method to avoid GC issue.
	*/
	private void PlayInternal(GameObject a_object, string a_group, int a_bankTemplateID, float a_volume, float? a_pitch, ClipFinishedCallback OnClipFinished) {
		if (string.IsNullOrEmpty(a_group)) {
			return;
		}

		// Queue the sound to wait if not initialized
		if (!MasterAudio.SoundsReady || !m_initialSetup) {
			Logger.LogStatus(SUBSYSTEM, string.Format("Audio system ready={0}, MasterAudio ready={1}; queueing sound '{2}'", m_initialSetup, MasterAudio.SoundsReady, a_group));
			m_pendingSounds.Add(new SoundRequest {
				OnClipFinished		= OnClipFinished,
				m_pitch				= a_pitch,
				m_volume			= a_volume,
				m_object			= a_object,
				m_bankTemplateID	= a_bankTemplateID,
				m_group				= a_group
			});
			return;
		}

		// Preload bank
		Preload(a_group, a_bankTemplateID);

		// Play it
		if (OnClipFinished == null) {
			if (a_object == null) {
				MasterAudio.PlaySoundAndForget(a_group, a_volume, a_pitch);
			} else {
				MasterAudio.PlaySound3DFollowTransformAndForget(a_group, a_object.transform, a_volume, a_pitch);
			}
		} else {
			StartCoroutine(PlaySoundWait(a_object, a_group, a_volume, a_pitch, OnClipFinished));
		}

		// Keep track of frame sounds
		m_frameSounds.Add(new SoundRequest {
			OnClipFinished		= OnClipFinished,
			m_pitch				= a_pitch,
			m_volume			= a_volume,
			m_object			= a_object,
			m_bankTemplateID	= a_bankTemplateID,
			m_group				= a_group
		});
	}

	//! Prepare a loaded bank's group data and buses, and cache it under its ID.
	private void AddSoundBank(int a_bankTemplateID, DynamicSoundGroupCreator a_isg) {
		a_isg.PopulateGroupData();
		a_isg.CreateBuses();

		// Remove added buses later
		m_busesToRemove.AddRange(
			from bus in a_isg.groupBuses
			where !bus.isExisting
			select bus.busName
		);

		m_soundBanks[a_bankTemplateID] = a_isg;
	}

	//! Verify settings of MasterAudio.
	private void VerifyMasterAudio() {
		if (MasterAudio.Instance != null) {
			MasterAudio.Instance.disableLogging = true;
		}
	}

	//! Play sound and wait by coroutine.
	/*!
	\param a_object
			GameObject which we'll play on.
	\param a_group
			Group which to play.
	\param a_volume
			Volume level.
	\param a_pitch
			Pitch.
	\param OnClipFinished
			Callback to call when done.
	\return Coroutine.
	*/
	private IEnumerator PlaySoundWait(GameObject a_object, string a_group, float a_volume, float? a_pitch, ClipFinishedCallback OnClipFinished) {
		if (a_object == null) {
			yield return StartCoroutine(MasterAudio.PlaySoundAndWaitUntilFinished(a_group, a_volume, a_pitch));
		} else {
			yield return StartCoroutine(MasterAudio.PlaySound3DFollowTransformAndWaitUntilFinished(a_group, a_object.transform, a_volume, a_pitch));
		}

		// The callback gets the object and group the sound was played with. The object may be null
		// for non-positional sounds.
		if (OnClipFinished != null) {
			OnClipFinished(a_object, a_group);
		}
	}

	//! Coroutine to load sound banks.
	/*!
	\param OnPreloadFinished
			Routine to call when preload is finished.
	\param a_bankTemplateIDs
			Banks to preload.
	\return Coroutine.
	*/
	private IEnumerator WaitForSoundBanks(Action OnPreloadFinished, int[] a_bankTemplateIDs) {
		if (!a_bankTemplateIDs.IsNullOrEmpty()) {
			// Preload sound banks
			foreach (int bankID in a_bankTemplateIDs) {
				DynamicSoundGroupCreator isg	= null;
				// Banks that are already cached are skipped. A bank that fails to load, or that
				// has no creator, is logged and skipped, so the callback still runs after the
				// rest.
				if (m_soundBanks.TryGetValue(bankID, out isg)) {
					continue;
				}

				GameObject			bank		= null;
				AssetFactory.LoadDelegate	OnLoaded	= delegate(object a_object) {
					// Asset loaded
					bank	= a_object as GameObject;
				};

				// The coroutine waits for the asynchronous load. OnLoaded sets bank before this
				// line continues, and bank stays null if nothing was loaded.
				yield return StartCoroutine(AssetFactory.Instance().AsyncLoadAsset<GameObject>(bankID, OnLoaded));
				if (bank == null) {
					Logger.LogError(SUBSYSTEM, string.Format("SoundBank with ID {0} does not exist in AssetFactory!", bankID));
					continue;
				}

				isg = bank.GetComponent<DynamicSoundGroupCreator>();
				if (isg == null) {
					Logger.LogError(SUBSYSTEM, string.Format("SoundBank '{0}' has no DynamicSoundGroupCreator!", bank.name));
					continue;
				}

				// Group data and buses are prepared here. Groups are created later, in
				// Preload, when a sound from the bank is first requested.
				AddSoundBank(bankID, isg);
			}
		}

		// Done
		if (OnPreloadFinished != null) {
			OnPreloadFinished();
		}
	}

	//! Setup the manager. Called after first initialization of manager.
	protected void OnCreateInstance() {
		m_listener	= null;

		GameObject l_managerSettings = Resources.Load("Audio/AudioSystemSettings") as GameObject;
		// Without a settings prefab in Resources, a component with default settings is used. The
		// object is hidden and kept across scenes.
		GameObject l_object = l_managerSettings != null ? Instantiate(l_managerSettings) : new GameObject("AudioSystemSettings");
		l_object.hideFlags	= HideFlags.HideAndDontSave;

		m_settings	= l_object.GetComponent<AudioSystemSettings>() ?? l_object.AddComponent<AudioSystemSettings>();

		l_object.DontDestroyOnLoad();

		// Each later scene load reruns OnLevelLoaded. The first one runs from Start if it has not
		// run yet.
		SceneManager.sceneLoaded += OnSceneLoaded;

		// Start().OnLevelLoaded(); Called manually from Start
#pragma warning restore 618 // Re-enable obsolete warning
	}

	//! Called when transition level is completed.
	private void OnLevelLoaded() {
		VerifyMasterAudio();

		CreateListener(true);
		// Every level load drops the banks, groups and buses that were added on demand. Later Play
		// or Preload calls load them again from AssetFactory.
		PurgeSoundBanks();

		// Create global sound bank
		if (!string.IsNullOrEmpty(m_settings.m_pathGlobalSoundBank)) {
			// The global bank is instantiated on the first setup. After that it is rebuilt on
			// every scene load only when MasterAudio does not persist between scenes. A persistent
			// MasterAudio keeps the bank that was already loaded.
			if (!m_initialSetup || MasterAudio.Instance == null || !MasterAudio.Instance.persistBetweenScenes) {
				GameObject globalBank = AssetFactory.Instance().LoadAsset<GameObject>(m_settings.m_pathGlobalSoundBank);
				if (globalBank == null) {
					Logger.LogError(SUBSYSTEM, "SoundBank_Global Prefab is missing");
				} else {
					if (m_globalBank != null) {
						UnityEngine.Object.Destroy(m_globalBank);
						m_globalBank = null;
					}

					m_globalBank = Instantiate(globalBank);
					if (m_globalBank == null) {
						Logger.LogError(SUBSYSTEM, "Failed to instantiate SoundBank_Global Prefab");
					} else {
						m_globalBank.hideFlags = HideFlags.HideInHierarchy;

						if (MasterAudio.Instance != null && MasterAudio.Instance.persistBetweenScenes) {
							m_globalBank.DontDestroyOnLoad();
						}

						DynamicSoundGroupCreator globalSounds = m_globalBank.GetComponent<DynamicSoundGroupCreator>();
						if (globalSounds == null) {
							Logger.LogError(SUBSYSTEM, "SoundBank_Global Prefab is missing DynamicSoundGroupCreator component");
						} else {
							// Keeps the global groups alive across scene changes. Per-scene banks
							// are removed instead, through PurgeSoundBanks.
							globalSounds.removeGroupsOnSceneChange = false;
						}
					}
				}
			}
		}

		// Set only after the listener, purge and global bank steps have run. Until then
		// PlayInternal keeps queueing every request into m_pendingSounds.
		m_initialSetup = true;

		// Process pending sounds
		List<SoundRequest> l_pending = new List<SoundRequest>(m_pendingSounds);
		m_pendingSounds.Clear();
		foreach (SoundRequest l_req in l_pending) {
			PlayInternal(l_req.m_object, l_req.m_group, l_req.m_bankTemplateID, l_req.m_volume, l_req.m_pitch, l_req.OnClipFinished);
		}
	}

	#endregion
}
