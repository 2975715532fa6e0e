// Stands in for the Master Audio plug-in (DarkTonic.MasterAudio): its sound groups, buses, custom events, mixer
// and playlist settings. It keeps which sounds are playing and for how long, so the game can ask, and plays nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		public enum AudioLocation
		{
			Clip
		}

		public enum CustomEventReceiveMode
		{
			Always
		}

		[Serializable]
		public class Playlist
		{
			public string playlistName;
			public List<MusicSetting> MusicSettings = new List<MusicSetting>();
		}

		private class PlayingSound
		{
			public string Group;
			public Transform Follow;
			public float EndTime;
		}

		public bool persistBetweenScenes;
		public bool disableLogging;

		private static MasterAudio sm_instance;

		private readonly Dictionary<string, MasterAudioGroup> m_groups = new Dictionary<string, MasterAudioGroup>();
		private readonly HashSet<string> m_buses = new HashSet<string>();
		private readonly HashSet<string> m_customEvents = new HashSet<string>();
		private readonly List<Playlist> m_playlists = new List<Playlist>();
		private readonly List<PlayingSound> m_playing = new List<PlayingSound>();
		private static readonly List<EventSounds> sm_receivers = new List<EventSounds>();

		private bool m_mixerMuted;
		private bool m_mixerPaused;
		private bool m_playlistsMuted;
		private float m_masterVolume = 1f;
		private float m_playlistMasterVolume = 1f;

		#region Instance

		public static MasterAudio SafeInstance { get { return sm_instance; } }

		// Finds the scene's MasterAudio when none has woken yet.
		public static MasterAudio Instance
		{
			get
			{
				if (sm_instance == null)
					sm_instance = FindObjectOfType<MasterAudio>();
				return sm_instance;
			}
		}

		public static bool SoundsReady { get { return sm_instance != null; } }

		private void Awake()
		{
			if (sm_instance != null && sm_instance != this)
			{
				Destroy(gameObject);
				return;
			}

			sm_instance = this;
			if (persistBetweenScenes)
				DontDestroyOnLoad(gameObject);

			PersistentAudioSettings.RestoreMasterSettings();
		}

		private void OnDestroy()
		{
			if (sm_instance == this)
				sm_instance = null;
		}

		private void Log(string a_message)
		{
			if (!disableLogging)
				Debug.Log("[MasterAudio] " + a_message);
		}

		#endregion

		#region Mixer

		public static bool MixerMuted
		{
			get { return Instance != null && Instance.m_mixerMuted; }
			// Setting this only stores a flag that reads back, and sounds are still recorded as
			// playing; in Master Audio a muted mixer silences every sound group.
			set { if (Instance != null) Instance.m_mixerMuted = value; }
		}

		public static bool PlaylistsMuted
		{
			get { return Instance != null && Instance.m_playlistsMuted; }
			set { if (Instance != null) Instance.m_playlistsMuted = value; }
		}

		public static float MasterVolumeLevel
		{
			get { return Instance != null ? Instance.m_masterVolume : 0f; }
			// Only the stored level changes, clamped to 0..1; Master Audio also applies the new
			// master level to the sounds it is playing.
			set { if (Instance != null) Instance.m_masterVolume = Mathf.Clamp01(value); }
		}

		public static float PlaylistMasterVolume
		{
			get { return Instance != null ? Instance.m_playlistMasterVolume : 0f; }
			set { if (Instance != null) Instance.m_playlistMasterVolume = Mathf.Clamp01(value); }
		}

		public static void MuteEverything()
		{
			MixerMuted = true;
			PlaylistsMuted = true;
		}

		// A paused mixer holds its sounds: their remaining time does not run down.
		public static void PauseMixer()
		{
			if (Instance == null || Instance.m_mixerPaused)
				return;

			Instance.m_mixerPaused = true;
			foreach (PlayingSound sound in Instance.m_playing)
				sound.EndTime -= Time.unscaledTime;
		}

		public static void UnpauseMixer()
		{
			if (Instance == null || !Instance.m_mixerPaused)
				return;

			Instance.m_mixerPaused = false;
			foreach (PlayingSound sound in Instance.m_playing)
				sound.EndTime += Time.unscaledTime;
		}

		// Nothing is heard, so nothing needs ducking under these groups.
		public static void AddSoundGroupToDuckList(string a_groupName, float a_riseVolStart, float a_duckedVolMult)
		{
		}

		#endregion

		#region Groups and buses

		public static IEnumerable<string> RuntimeSoundGroupNames
		{
			get { return Instance != null ? Instance.m_groups.Keys.ToList() : new List<string>(); }
		}

		public static bool SoundGroupExists(string a_groupName)
		{
			return Instance != null && Instance.m_groups.ContainsKey(a_groupName);
		}

		public static MasterAudioGroup GrabGroup(string a_groupName)
		{
			MasterAudioGroup group = null;
			if (Instance != null && !Instance.m_groups.TryGetValue(a_groupName, out group))
				Instance.Log("No sound group named " + a_groupName);
			return group;
		}

		// Makes a group under MasterAudio from a bank's group: each audio source under it is a variation.
		internal static Transform CreateSoundGroup(DynamicSoundGroup a_config)
		{
			MasterAudio ma = Instance;
			if (ma == null || ma.m_groups.ContainsKey(a_config.name))
				return null;

			GameObject groupObject = new GameObject(a_config.name);
			groupObject.transform.SetParent(ma.transform, false);
			MasterAudioGroup group = groupObject.AddComponent<MasterAudioGroup>();
			foreach (AudioSource source in a_config.GetComponentsInChildren<AudioSource>(true))
			{
				GameObject variationObject = new GameObject(source.name);
				variationObject.transform.SetParent(groupObject.transform, false);
				SoundGroupVariation variation = variationObject.AddComponent<SoundGroupVariation>();
				variation.VarAudio = source;
				group.groupVariations.Add(variation);
			}

			ma.m_groups[a_config.name] = group;
			return groupObject.transform;
		}

		public static void RemoveSoundGroup(Transform a_groupTransform)
		{
			if (Instance == null || a_groupTransform == null)
				return;

			string groupName = a_groupTransform.name;
			MasterAudioGroup group;
			if (!Instance.m_groups.TryGetValue(groupName, out group) || group.transform != a_groupTransform)
				return;

			StopAllOfSound(groupName);
			Instance.m_groups.Remove(groupName);
			Destroy(a_groupTransform.gameObject);
		}

		internal static bool BusExists(string a_busName)
		{
			return Instance != null && Instance.m_buses.Contains(a_busName);
		}

		internal static void CreateBus(string a_busName)
		{
			if (Instance != null)
				Instance.m_buses.Add(a_busName);
		}

		public static void DeleteBusByName(string a_busName)
		{
			if (Instance != null)
				Instance.m_buses.Remove(a_busName);
		}

		#endregion

		#region Playing sounds

		public static void PlaySoundAndForget(string a_groupName, float a_volume = 1f, float? a_pitch = null)
		{
			StartSound(a_groupName, null, a_volume, a_pitch);
		}

		public static void PlaySound3DFollowTransformAndForget(string a_groupName, Transform a_follow, float a_volume = 1f, float? a_pitch = null)
		{
			StartSound(a_groupName, a_follow, a_volume, a_pitch);
		}

		public static IEnumerator PlaySoundAndWaitUntilFinished(string a_groupName, float a_volume = 1f, float? a_pitch = null)
		{
			return WaitUntilFinished(StartSound(a_groupName, null, a_volume, a_pitch));
		}

		public static IEnumerator PlaySound3DFollowTransformAndWaitUntilFinished(string a_groupName, Transform a_follow, float a_volume = 1f, float? a_pitch = null)
		{
			return WaitUntilFinished(StartSound(a_groupName, a_follow, a_volume, a_pitch));
		}

		// A sound lasts as long as its variation's clip at the pitch it is played with.
		private static PlayingSound StartSound(string a_groupName, Transform a_follow, float a_volume, float? a_pitch)
		{
			MasterAudioGroup group = GrabGroup(a_groupName);
			if (group == null)
				return null;

			List<SoundGroupVariation> playable = group.groupVariations.FindAll(v => v.VarAudio != null && v.VarAudio.clip != null);
			if (playable.Count == 0)
				return null;

			// The volume is only logged and the pitch only changes the computed length, whereas
			// Master Audio plays the chosen variation's clip at that volume and pitch; a pitch of
			// zero gives a length of zero here, so the sound counts as ended at once.
			AudioSource source = playable[UnityEngine.Random.Range(0, playable.Count)].VarAudio;
			float pitch = Mathf.Abs(a_pitch ?? source.pitch);
			float length = pitch > 0f ? source.clip.length / pitch : 0f;

			MasterAudio ma = Instance;
			ma.Prune();
			PlayingSound sound = new PlayingSound { Group = a_groupName, Follow = a_follow, EndTime = (ma.m_mixerPaused ? 0f : Time.unscaledTime) + length };
			ma.m_playing.Add(sound);
			ma.Log(string.Format("Play {0} ({1:0.00} s, volume {2:0.00})", a_groupName, length, a_volume));
			return sound;
		}

		private static IEnumerator WaitUntilFinished(PlayingSound a_sound)
		{
			while (a_sound != null && Instance != null && Instance.m_playing.Contains(a_sound) && (Instance.m_mixerPaused || Time.unscaledTime < a_sound.EndTime))
				yield return null;

			if (a_sound != null && Instance != null)
				Instance.m_playing.Remove(a_sound);
		}

		private void Prune()
		{
			if (!m_mixerPaused)
				m_playing.RemoveAll(s => Time.unscaledTime >= s.EndTime);
		}

		private static void Stop(Predicate<PlayingSound> a_match)
		{
			if (Instance != null)
				Instance.m_playing.RemoveAll(a_match);
		}

		public static void StopAllOfSound(string a_groupName)
		{
			Stop(s => s.Group == a_groupName);
		}

		public static void StopAllSoundsOfTransform(Transform a_follow)
		{
			Stop(s => s.Follow == a_follow);
		}

		public static void StopSoundGroupOfTransform(Transform a_follow, string a_groupName)
		{
			Stop(s => s.Follow == a_follow && s.Group == a_groupName);
		}

		// A fade ends the sound when the fade time is up, unless it ends sooner.
		private static void FadeOut(Predicate<PlayingSound> a_match, float a_fadeTime)
		{
			if (Instance == null)
				return;

			// No volume is lowered: Master Audio ramps the matching sounds down over the fade
			// time, while this stub only moves their end time earlier.
			float fadeEnd = (Instance.m_mixerPaused ? 0f : Time.unscaledTime) + Mathf.Max(a_fadeTime, 0f);
			foreach (PlayingSound sound in Instance.m_playing)
			{
				if (a_match(sound))
					sound.EndTime = Mathf.Min(sound.EndTime, fadeEnd);
			}
		}

		public static void FadeOutAllOfSound(string a_groupName, float a_fadeTime)
		{
			FadeOut(s => s.Group == a_groupName, a_fadeTime);
		}

		public static void FadeOutSoundGroupOfTransform(Transform a_follow, string a_groupName, float a_fadeTime)
		{
			FadeOut(s => s.Follow == a_follow && s.Group == a_groupName, a_fadeTime);
		}

		#endregion

		#region Custom events

		internal static void AddReceiver(EventSounds a_receiver)
		{
			sm_receivers.Add(a_receiver);
		}

		internal static void RemoveReceiver(EventSounds a_receiver)
		{
			sm_receivers.Remove(a_receiver);
		}

		public static bool CustomEventExists(string a_eventName)
		{
			return Instance != null && Instance.m_customEvents.Contains(a_eventName);
		}

		/// <summary>
		/// The receive mode, distance and temporary flag are ignored and only the name is kept;
		/// Master Audio stores them with the event and uses the mode and distance to decide which
		/// receivers hear a fired event.
		/// </summary>
		public static void CreateCustomEvent(string a_eventName, CustomEventReceiveMode a_receiveMode, float a_distance, bool a_isTemporary)
		{
			if (Instance != null)
				Instance.m_customEvents.Add(a_eventName);
		}

		// Every event-sounds receiver hears the event (receive mode Always).
		public static void FireCustomEvent(string a_eventName, Vector3 a_origin)
		{
			if (!CustomEventExists(a_eventName))
			{
				if (Instance != null)
					Instance.Log("No custom event named " + a_eventName);
				return;
			}

			foreach (EventSounds receiver in sm_receivers.ToArray())
				receiver.ReceiveEvent(a_eventName, a_origin);
		}

		#endregion

		#region Playlists

		public static List<Playlist> MusicPlaylists
		{
			get { return Instance != null ? Instance.m_playlists : new List<Playlist>(); }
		}

		internal static void AddPlaylists(IEnumerable<Playlist> a_playlists)
		{
			if (Instance == null)
				return;

			foreach (Playlist playlist in a_playlists)
			{
				if (GrabPlaylist(playlist.playlistName) == null)
					Instance.m_playlists.Add(playlist);
			}
		}

		internal static void RemovePlaylists(IEnumerable<Playlist> a_playlists)
		{
			if (Instance != null)
				Instance.m_playlists.RemoveAll(a_playlists.Contains);
		}

		public static Playlist GrabPlaylist(string a_playlistName)
		{
			return MusicPlaylists.Find(p => p.playlistName == a_playlistName);
		}

		public static PlaylistController OnlyPlaylistController
		{
			get { return PlaylistController.Instances.Count > 0 ? PlaylistController.Instances[0] : null; }
		}

		public static void ChangePlaylistByName(string a_playlistName, bool a_playFirstClip = true)
		{
			PlaylistController controller = OnlyPlaylistController;
			if (controller != null)
				controller.ChangePlaylist(a_playlistName, a_playFirstClip);
		}

		public static void StopPlaylist(string a_controllerName)
		{
			PlaylistController controller = PlaylistController.InstanceByName(a_controllerName);
			if (controller != null)
				controller.StopPlaylist();
		}

		public static void StopAllPlaylists()
		{
			PlaylistController.Instances.ForEach(c => c.StopPlaylist());
		}

		public static void PauseAllPlaylists()
		{
			PlaylistController.Instances.ForEach(c => c.PausePlaylist());
		}

		public static void ResumeAllPlaylists()
		{
			PlaylistController.Instances.ForEach(c => c.UnpausePlaylist());
		}

		public static void FadeAllPlaylistsToVolume(float a_volume, float a_fadeTime)
		{
			PlaylistController.Instances.ForEach(c => c.FadeToVolume(a_volume, a_fadeTime, null));
		}

		#endregion
	}

	public class MasterAudioGroup : MonoBehaviour
	{
		public List<SoundGroupVariation> groupVariations = new List<SoundGroupVariation>();
	}

	public class SoundGroupVariation : MonoBehaviour
	{
		public MasterAudio.AudioLocation audLocation = MasterAudio.AudioLocation.Clip;
		public AudioSource VarAudio;
	}

	[Serializable]
	public class MusicSetting
	{
		public AudioClip clip;
		public string songName;
		public bool isLoop;

		internal string Name { get { return !string.IsNullOrEmpty(songName) ? songName : (clip != null ? clip.name : string.Empty); } }
	}

	// The player's mixer and music settings, kept in PlayerPrefs; RestoreMasterSettings applies them to MasterAudio.
	public static class PersistentAudioSettings
	{
		private const string MIXER_MUTED = "MA_mixerMuted";
		private const string MUSIC_MUTED = "MA_musicMuted";
		private const string MIXER_VOLUME = "MA_mixerVolume";
		private const string MUSIC_VOLUME = "MA_musicVolume";

		public static bool? MixerMuted
		{
			get { return PlayerPrefs.HasKey(MIXER_MUTED) ? PlayerPrefs.GetInt(MIXER_MUTED) != 0 : (bool?)null; }
			set { SetInt(MIXER_MUTED, value.HasValue ? (value.Value ? 1 : 0) : (int?)null); }
		}

		public static bool? MusicMuted
		{
			get { return PlayerPrefs.HasKey(MUSIC_MUTED) ? PlayerPrefs.GetInt(MUSIC_MUTED) != 0 : (bool?)null; }
			set { SetInt(MUSIC_MUTED, value.HasValue ? (value.Value ? 1 : 0) : (int?)null); }
		}

		public static float? MixerVolume
		{
			get { return PlayerPrefs.HasKey(MIXER_VOLUME) ? PlayerPrefs.GetFloat(MIXER_VOLUME) : (float?)null; }
			set { SetFloat(MIXER_VOLUME, value); }
		}

		public static float? MusicVolume
		{
			get { return PlayerPrefs.HasKey(MUSIC_VOLUME) ? PlayerPrefs.GetFloat(MUSIC_VOLUME) : (float?)null; }
			set { SetFloat(MUSIC_VOLUME, value); }
		}

		public static void RestoreMasterSettings()
		{
			if (MasterAudio.SafeInstance == null)
				return;

			if (MixerMuted.HasValue)
				MasterAudio.MixerMuted = MixerMuted.Value;
			if (MusicMuted.HasValue)
				MasterAudio.PlaylistsMuted = MusicMuted.Value;
			if (MixerVolume.HasValue)
				MasterAudio.MasterVolumeLevel = MixerVolume.Value;
			if (MusicVolume.HasValue)
				MasterAudio.PlaylistMasterVolume = MusicVolume.Value;
		}

		// A setting set is kept and applied to the mixer at once, so the mixer's state reads back what was set.
		private static void SetInt(string a_key, int? a_value)
		{
			if (a_value.HasValue)
				PlayerPrefs.SetInt(a_key, a_value.Value);
			else
				PlayerPrefs.DeleteKey(a_key);
			RestoreMasterSettings();
		}

		private static void SetFloat(string a_key, float? a_value)
		{
			if (a_value.HasValue)
				PlayerPrefs.SetFloat(a_key, a_value.Value);
			else
				PlayerPrefs.DeleteKey(a_key);
			RestoreMasterSettings();
		}
	}
}
