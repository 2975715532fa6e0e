using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using Platform;
using Platform.Logging;
using Platform.Utility;


/// <summary>
/// This singleton is a wrapper for the DarkTonic AudioManagers vastly different playlist management system.
/// Instead of searching the existing scene for playlists created by designers it instead instantiates a prefab
/// with a playlist defined thanks to our data connectors.
/// </summary>
public class DynamicPlaylistManager : MonoSingleton<DynamicPlaylistManager>
{
	private const string SUBSYSTEM = "DynamicPlaylist";
	
	/// <summary>
	/// A wrapper for the prefab containing a specific playlist, along with a reference count and a token
	/// for the runnable responsible for freeining memory automatically after a reference count hits zero.
	/// </summary>
	private class Node
	{
		public int Refs;
		public string TimerID;
		public DynamicSoundGroupCreator Wrapper;
	}
	
	/// <summary>
	/// All of our currently loaded playlists indexed by their asset ID.
	/// </summary>
	private Dictionary<int, Node> m_nodes = new Dictionary<int, Node>();
	
	protected override bool DestroyGameObjectOnQuit
	{
		get { return true; }
	}
	
	public bool GetSingletonDestroyOnLoad()
	{
		//Keep us around between scenes.
		return false;
	}
	
	public HideFlags GetSingletonHideFlags()
	{
		return HideFlags.DontSave;
	}
	
	/// <summary>
	/// Acquire a reference to a given playlist defined via asset tweaker, loading it if needed.
	/// </summary>
	/// <param name="a_playlistID">The ID of the playlist to load, or zero to load the default.</param>
	public void Load(int a_playlistID)
	{
		// An ID of zero is ignored and takes no reference.
		if(a_playlistID == tid.NULL)
		{
			return;
		}
		
		Node node;
		
		//Get the existing node or instantiate a new one.
		if(m_nodes.TryGetValue(a_playlistID, out node))
		{
			//See if there is a rmeoval operation pending for the playlist.
			if(node.Refs == 0)
			{
				Runnable.Cancel(node.TimerID);
				node.TimerID = null;
			}
			node.Refs++;
		}
		else
		{
			DynamicSoundGroupCreator playlist = AssetFactory.Instance().InstantiateComponent<DynamicSoundGroupCreator>(a_playlistID);
			
			// A failed instantiate adds no node, so a later Unload of this ID returns early.
			if(playlist == null)
			{
				Platform.Logging.Logger.LogError(SUBSYSTEM, "Failed to find a playlist with the ID: " + a_playlistID);
				
				return;
			}
			
			//Add, set parent and instanitate the playlist and it's child audio sources.
			PoolUtility.SetObjectParent(playlist.gameObject, gameObject);
			
			node = new Node();
			node.Refs = 1;
			node.Wrapper = playlist;
			
			m_nodes.Add(a_playlistID, node);
		}
	}
	
	/// <summary>
	/// Release a reference to a given playlist. When refs hits zero the memory used by that playlist instance is freed.
	/// </summary>
	/// <param name="a_playlistID"></param>
	public void Unload(int a_playlistID)
	{
		Node node;
		if(!m_nodes.TryGetValue(a_playlistID, out node))
		{
			//This playlist doesn't exist. It doesn't matter if we crashed here, or if we were 
			//	actually able to find it. Either way something has gone wrong, and the game is already
			//	playing audio impeccibly, so just bail.
			return;
		}
		
		
		// Guards against refs going negative from extra Unload calls.
		if(node.Refs == 0)
		{
			//We are being asked to de-ref a playlist which is currently loaded with zero refs.
			return;
		}
	
		node.Refs--;
		if(node.Refs == 0)
		{
			//Queue a timer to free the playlist, to allow for transitions between playlists (screens) to load normally.
			node.TimerID = GameUtils.AddTimerWithArgument<int>(PurgePlaylist, "PurgePlaylist", a_playlistID, 5f);
		}
	}
	
	private void PurgePlaylist(int a_tid)
	{
		Node node;
		if(!m_nodes.TryGetValue(a_tid, out node))
		{
			//It doesn't matter if we crashed here or not. Something has gone terribly wrong at this point,
			//and we are already playing our audio inpeccibly, so just bail.
			Platform.Logging.Logger.LogError(SUBSYSTEM, "Attempted to purge an untracked playlist: "+ a_tid);
			return;
		}
		
		//Ask the playlist controller if the playlist we're about to purge is active.
		if(Game.instance && Game.instance.PLController)
		{
			PlaylistController controller = Game.instance.PLController;
			
			foreach(MasterAudio.Playlist info in node.Wrapper.musicPlaylists)
			{
				// A playlist that is still playing is never destroyed; the check is retried every
				// 2.5 seconds until it stops.
				if(controller.CurrentPlaylist == info)
				{
					//The playlist is active. Reqeue this purge with a different delay.
					Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Playlist " + info.playlistName + " is still active. Deferring purge");
					node.TimerID = GameUtils.AddTimerWithArgument<int>(PurgePlaylist, "PurgePlaylist", a_tid, 2.5f);
					return;
				}
			}
		}
		
		//It is safe to remove the playlist.
		m_nodes.Remove(a_tid);
		
		DestroyImmediate(node.Wrapper.gameObject);
		node.Wrapper = null;
		
		// A full collection follows so the freed audio memory is reclaimed at once.
		GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
	}
}
