// Stands in for Master Audio's DynamicSoundGroupCreator (DarkTonic.MasterAudio): a sound bank of groups, buses and
// playlists that it adds to MasterAudio while it is alive; the game may also create its groups one at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	[Serializable]
	public class GroupBus
	{
		public string busName;
		public bool isExisting;
	}

	[Serializable]
	public class DuckGroupInfo
	{
		public string soundType;
		public float riseVolStart = 0.5f;
		public float duckedVolumeMultiplier = 0.4f;
	}

	// A group of the bank: the audio sources under it are its variations.
	public class DynamicSoundGroup : MonoBehaviour
	{
	}

	public class DynamicSoundGroupCreator : MonoBehaviour
	{
		public bool removeGroupsOnSceneChange = true;
		public List<GroupBus> groupBuses = new List<GroupBus>();
		public List<DuckGroupInfo> musicDuckingSounds = new List<DuckGroupInfo>();
		public List<MasterAudio.Playlist> musicPlaylists = new List<MasterAudio.Playlist>();

		private readonly List<Transform> m_created = new List<Transform>();

		public List<DynamicSoundGroup> GroupsToCreate { get; private set; } = new List<DynamicSoundGroup>();

		private void Awake()
		{
			PopulateGroupData();
			CreateBuses();
			foreach (DynamicSoundGroup config in GroupsToCreate)
			{
				Transform group = CreateAndConfigureSoundGroup(config);
				if (group != null)
					m_created.Add(group);
			}

			MasterAudio.AddPlaylists(musicPlaylists);
		}

		// Groups and playlists go with the bank, unless it keeps its groups across scene changes.
		private void OnDestroy()
		{
			MasterAudio.RemovePlaylists(musicPlaylists);
			if (removeGroupsOnSceneChange)
				m_created.ForEach(MasterAudio.RemoveSoundGroup);
			m_created.Clear();
		}

		public void PopulateGroupData()
		{
			GroupsToCreate = GetComponentsInChildren<DynamicSoundGroup>(true).ToList();
		}

		// A bus that MasterAudio already had is marked existing, so whoever removes the bank's buses leaves it.
		public void CreateBuses()
		{
			foreach (GroupBus bus in groupBuses)
			{
				bus.isExisting = MasterAudio.BusExists(bus.busName);
				if (!bus.isExisting)
					MasterAudio.CreateBus(bus.busName);
			}
		}

		public Transform CreateAndConfigureSoundGroup(DynamicSoundGroup a_config)
		{
			return MasterAudio.CreateSoundGroup(a_config);
		}
	}
}
