// Stands in for Master Audio's PlaylistController (DarkTonic.MasterAudio): it steps through a playlist's songs,
// each for its clip's length, with a song queue, fades and the song-ended event; nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public enum PlaylistStates
		{
			Stopped,
			Playing,
			Paused
		}

		public static readonly List<PlaylistController> Instances = new List<PlaylistController>();

		public bool isAutoAdvance = true;

		public event Action<string> SongEnded;

		private readonly List<MusicSetting> m_queue = new List<MusicSetting>();
		private MusicSetting m_song;
		private int m_songIndex = -1;
		private int m_songsStarted;
		private float m_songEnd;
		private float m_volume = 1f;
		private float m_fadeFrom;
		private float m_fadeTo;
		private float m_fadeStart;
		private float m_fadeTime = -1f;
		private Action m_fadeDone;

		public static PlaylistController InstanceByName(string a_name)
		{
			return Instances.Find(c => c.name == a_name);
		}

		public MasterAudio.Playlist CurrentPlaylist { get; private set; }

		public string PlaylistName { get { return CurrentPlaylist != null ? CurrentPlaylist.playlistName : string.Empty; } }

		public PlaylistStates PlaylistState { get; private set; }

		public AudioClip CurrentPlaylistClip { get { return m_song != null ? m_song.clip : null; } }

		public float PlaylistVolume
		{
			get { return m_volume; }
			set { m_volume = Mathf.Clamp01(value); }
		}

		private void Awake()
		{
			Instances.Add(this);
		}

		private void OnDestroy()
		{
			Instances.Remove(this);
		}

		private void Update()
		{
			float now = Time.unscaledTime;
			if (m_fadeTime >= 0f)
			{
				float t = m_fadeTime > 0f ? Mathf.Clamp01((now - m_fadeStart) / m_fadeTime) : 1f;
				m_volume = Mathf.Lerp(m_fadeFrom, m_fadeTo, t);
				if (t >= 1f)
				{
					Action done = m_fadeDone;
					m_fadeTime = -1f;
					m_fadeDone = null;
					if (done != null)
						done();
				}
			}

			if (PlaylistState == PlaylistStates.Playing && now >= m_songEnd)
				EndSong();
		}

		public void ChangePlaylist(string a_playlistName, bool a_playFirstClip = true)
		{
			MasterAudio.Playlist playlist = MasterAudio.GrabPlaylist(a_playlistName);
			if (playlist == null)
			{
				Debug.LogWarning("[MasterAudio] No playlist named " + a_playlistName);
				return;
			}

			CurrentPlaylist = playlist;
			m_songIndex = -1;
			m_queue.Clear();
			if (a_playFirstClip)
				PlayNextSong();
		}

		public void PlayNextSong()
		{
			if (m_queue.Count > 0)
			{
				MusicSetting queued = m_queue[0];
				m_queue.RemoveAt(0);
				Play(queued);
				return;
			}

			if (CurrentPlaylist == null || CurrentPlaylist.MusicSettings.Count == 0)
			{
				StopPlaylist();
				return;
			}

			m_songIndex = (m_songIndex + 1) % CurrentPlaylist.MusicSettings.Count;
			Play(CurrentPlaylist.MusicSettings[m_songIndex]);
		}

		public bool TriggerPlaylistClip(string a_clipName)
		{
			MusicSetting song = FindSong(a_clipName);
			if (song == null)
				return false;

			Play(song);
			return true;
		}

		// A clip queued while nothing plays starts at once; otherwise it follows the current song.
		public void QueuePlaylistClip(string a_clipName)
		{
			MusicSetting song = FindSong(a_clipName);
			if (song == null)
				return;

			if (PlaylistState == PlaylistStates.Stopped)
				Play(song);
			else
				m_queue.Add(song);
		}

		public void ClearQueue()
		{
			m_queue.Clear();
		}

		/// <summary>
		/// Only the stored volume number moves toward the target, stepped in Update; Master Audio
		/// fades the audio sources that play the music.
		/// </summary>
		public void FadeToVolume(float a_volume, float a_fadeTime, Action a_onComplete = null)
		{
			m_fadeFrom = m_volume;
			m_fadeTo = Mathf.Clamp01(a_volume);
			m_fadeStart = Time.unscaledTime;
			m_fadeTime = Mathf.Max(a_fadeTime, 0f);
			m_fadeDone = a_onComplete;
		}

		internal void StopPlaylist()
		{
			PlaylistState = PlaylistStates.Stopped;
			m_song = null;
		}

		internal void PausePlaylist()
		{
			if (PlaylistState != PlaylistStates.Playing)
				return;

			PlaylistState = PlaylistStates.Paused;
			m_songEnd -= Time.unscaledTime;
		}

		internal void UnpausePlaylist()
		{
			if (PlaylistState != PlaylistStates.Paused)
				return;

			PlaylistState = PlaylistStates.Playing;
			m_songEnd += Time.unscaledTime;
		}

		private MusicSetting FindSong(string a_name)
		{
			return CurrentPlaylist != null ? CurrentPlaylist.MusicSettings.Find(s => s.Name == a_name) : null;
		}

		private void Play(MusicSetting a_song)
		{
			if (a_song.clip == null)
			{
				Debug.LogWarning("[MasterAudio] Song without a clip: " + a_song.Name);
				StopPlaylist();
				return;
			}

			int index = CurrentPlaylist != null ? CurrentPlaylist.MusicSettings.IndexOf(a_song) : -1;
			if (index >= 0)
				m_songIndex = index;

			m_song = a_song;
			m_songsStarted++;
			// A song simply ends its clip's length from now, with no crossfade into the next one,
			// whereas Master Audio can crossfade between songs on its audio sources.
			m_songEnd = Time.unscaledTime + a_song.clip.length;
			PlaylistState = PlaylistStates.Playing;
		}

		// The song-ended handlers may start another song; only if none did does the controller go on.
		private void EndSong()
		{
			MusicSetting ended = m_song;
			int started = m_songsStarted;
			if (SongEnded != null)
				SongEnded(ended.Name);

			if (started != m_songsStarted || PlaylistState != PlaylistStates.Playing)
				return;

			if (m_queue.Count == 0 && ended.isLoop)
				Play(ended);
			else if (m_queue.Count > 0 || isAutoAdvance)
				PlayNextSong();
			else
				StopPlaylist();
		}
	}
}
