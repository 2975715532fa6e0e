/*
 * Singleton component that holds one GuildPersistData object and moves it to and from
 * PersistenceManager. LoadFromPersistence replaces the held object with what PersistenceManager
 * returns, and WriteToPersistence saves the current one. Both calls do nothing when no
 * PersistenceManager instance exists. GuildData has no value until a load has run with a
 * PersistenceManager present, so callers must load before they read or change it.
 */
using System;
using System.Collections.Generic;
using Platform.Utility;

/// <summary>
/// Manages the persistence of guild data
/// You are responsible for how this data is used. This class just simplifies the persistence of such data
/// </summary>
public class GuildPersistManager : MonoSingleton<GuildPersistManager>
{
	/// <summary>
	/// Every stored field is marked PF_SAVE, and the public properties wrap these fields.
	/// </summary>
	[Serializable]
	public class GuildPersistData
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		private string m_cachedGuildID = string.Empty;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		private List<int> m_seenChatMessages = new List<int>();

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		private bool m_seenGuildMenu = false;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		private bool m_seenGuildLeaderboardHelp = false;

		/// <summary>
		/// Returns the live list, so callers add seen message IDs to it directly; those changes are
		/// held only in memory until WriteToPersistence runs.
		/// </summary>
		public List<int> SeenChatMessages
		{
			get { return m_seenChatMessages; }
		}

		public string CachedGuildID
		{
			get { return m_cachedGuildID; }
			set { m_cachedGuildID = value;}
		}

		public bool SeenGuildMenu
		{
			get { return m_seenGuildMenu; }
			set { m_seenGuildMenu = value; }
		}

		public bool SeenGuildLeaderboardHelp
		{
			get { return m_seenGuildLeaderboardHelp; }
			set { m_seenGuildLeaderboardHelp = value; }
		}
	}

	private GuildPersistData m_guildPersistData;

	protected override bool DestroyGameObjectOnQuit
	{
		get { return true; }
	}

	public GuildPersistData GuildData
	{
		get { return m_guildPersistData; }
	}

	public void WriteToPersistence()
	{
		// Without a PersistenceManager instance the save silently does nothing.
		if (Singleton<PersistenceManager>.HasInstance)
		{
			Singleton<PersistenceManager>.Instance().SaveObject<GuildPersistData>(GuildData);
		}
	}

	public void LoadFromPersistence()
	{
		if (Singleton<PersistenceManager>.HasInstance)
		{
			// The reference is replaced outright, so any unsaved changes in the previous object
			// are lost.
			m_guildPersistData = Singleton<PersistenceManager>.Instance().GetObject<GuildPersistData>();
		}
	}
}
