using Platform.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Component to facilitate shuffled playlist songs.
/// </summary>
public class PlaylistShuffler : MonoBehaviour
{
	/// <summary>
	/// PropertyAttribute for a PlaylistName
	/// </summary>
	public class PlaylistNameAttribute : PropertyAttribute
	{
	}

	/// <summary>
	/// Contains a reference to a playlist by name.
	/// </summary>
	[Serializable]
	public class PlaylistName
	{
		/// <summary>
		/// The name of the playlist.
		/// </summary>
		[Tooltip( "Name of playlist" )]
		[PlaylistNameAttribute]
		public string m_name;
	}

	/// <summary>
	/// List of playlists included in the shuffle.
	/// </summary>
	[Tooltip( "List of playlists included in the shuffle." )]
	[SerializeField]
	private List<PlaylistName> m_playlists;

	/// <summary>
	/// Shuffled list of playlists included in the shuffle.
	/// </summary>
	private List<string> m_shuffled;

	/// <summary>
	/// Shuffles in Awake so the deck exists before Start subscribes and before any song can end.
	/// </summary>
	private void Awake()
	{
		Reshuffle();
	}

	private void Start()
	{
		var controller = MasterAudio.OnlyPlaylistController;
		if (controller == null) { return; }

		controller.SongEnded += OnSongEnded;
	}

	private void OnDestroy()
	{
		// Checks for remaining controller instances before touching OnlyPlaylistController during
		// teardown.
		if (PlaylistController.Instances.Count == 0) { return; }

		var controller = MasterAudio.OnlyPlaylistController;
		if (controller == null) { return; }

		controller.SongEnded -= OnSongEnded;
	}

	/// <summary>
	/// Shuffle the playlist list.
	/// </summary>
	/// <param name="a_currentSelection">Current selection.</param>
	protected void Reshuffle( string a_currentSelection = null )
	{
		// With no playlists, m_shuffled is left as it was, so ShuffleToNextPlaylist does nothing.
		if (m_playlists.IsNullOrEmpty()) { return; }

		// Copy values to shuffled
		m_shuffled = new List<string>();
		foreach (var pl in m_playlists)
		{
			m_shuffled.Add( pl.m_name );
		}

		// Shuffle the list
		for (int i = 0; i < m_shuffled.Count - 1; ++i)
		{
			// Each step swaps with any index in the list. The last slot is never visited as i, but
			// it can still be swapped into.
			var swapInd = UnityEngine.Random.Range( 0, m_shuffled.Count );

			if (swapInd == i) { continue; }

			m_shuffled = m_shuffled.Swap( i, swapInd );
		}

		// Make sure the shuffle does not start on the same selected playlist. Otherwise the playlist will repeat if the controller
		// has changed playlists before this code is executed.
		if (m_shuffled.Count > 1 && m_shuffled.Last<string>() == a_currentSelection)
		{
			// The deck is consumed from its end. Swapping here keeps the just-played playlist from
			// coming straight back. For example, [A,B,C] with C current becomes [C,B,A], so A
			// plays next.
			m_shuffled = m_shuffled.Swap( 0, m_shuffled.Count - 1 );
		}
	}

	/// <summary>
	/// Shuffle the playlist from the deck and play the song.
	/// </summary>
	public void ShuffleToNextPlaylist()
	{
		if (m_shuffled.IsNullOrEmpty())
		{
			return;
		}

		// The last element is the next playlist. Removing from the end avoids shifting the list.
		var newPlaylist = m_shuffled.Last<string>();
		MasterAudio.ChangePlaylistByName( newPlaylist, true );

		// Remove the last playlist and reshuffle if the deck is empty.
		m_shuffled.RemoveAt( m_shuffled.Count - 1 );
		if (m_shuffled.Count == 0)
		{
			// Passes the name just played so the new deck does not begin with it.
			Reshuffle( newPlaylist );
		}
	}

	/// <summary>
	/// Handler for when song has ended, then shuffle to the next playlist.
	/// </summary>
	/// <param name="a_song">The song that has ended.</param>
	private void OnSongEnded( string a_song )
	{
		if (PlaylistController.Instances.Count == 0) { return; }

		var controller = MasterAudio.OnlyPlaylistController;
		if (controller == null) { return; }

		foreach (var pl in m_playlists)
		{
			var currentPlaylist = controller.CurrentPlaylist;
			if (currentPlaylist != null && currentPlaylist.playlistName == pl.m_name)
			{
				// Only the end of the final track advances the shuffle. Earlier tracks ending
				// leave the current playlist running.
				var lastSong = currentPlaylist.MusicSettings.Last<MusicSetting>();
				if (lastSong.songName == a_song)
				{
					// The track that just ended is the last track of the currently-selected playlist, so change to the next playlist
					ShuffleToNextPlaylist();
				}

				// Stops at the first listed name that matches the current playlist.
				return;
			}
		}
	}
}
