/*
 * Template data for one variant of a world: its wedge set, encounter mobs, camera, render
 * settings, skyboxes, navigation icon, start audio event, sound playlist and how many wedges stay
 * visible ahead. LoadEncounter fetches the encounter asset through the asset cacher, Unload
 * forgets it, and EncounterLoaded reports which state it is in. ApplyWorldRenderSettings pushes
 * the render settings into the scene, and GetSkyboxForWedge picks the skybox for a given wedge
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using Platform;
using Platform.Utility;
using Platform.Logging;

public class WorldVariantData : TemplateObject
{
	public const string SUBSYSTEM = "WorldVariantData";

	[SerializeField, Header("Wedge")]
	[Tooltip("Reference to wedge prefab data list to be used when showing this world")]
	protected WedgeDataSet m_wedgeSet;

	/// <summary>
	/// Holds the template ID of the encounter asset; the loaded asset itself goes in
	/// m_encounterMobsInstance, which is not serialized.
	/// </summary>
	[SerializeField, TemplateIDField(typeof(EncounterAsset), "Encounter Mobs", "Random mobs to be used in the Fights for the world (minus bosses)"),Header("Encounter")]
	protected int m_encounterMobs;
	private EncounterAsset m_encounterMobsInstance;
	
	[SerializeField,Tooltip("Camera prefab to be used with this world"), Header("Camera")]
	protected Camera m_worldCameraPrefab;

	[Tooltip("Render settings that changes things like light settings and fog.")]
	[SerializeField] protected WorldRenderSettings m_renderSettings;

	[SerializeField,Tooltip("Main skybox prefab to be used"),Header("Skybox")]
	protected GameObject m_skyboxPrefab;
	[Tooltip("Custom skybox settings only to be used if we need to change the skybox mid world")]
	[SerializeField] protected List<SkyboxSettings> m_customSkyboxSettings;

	[Header("Icon"), SerializeField, Tooltip("Icon used in the navigation button")]
	protected Sprite m_navButtonIcon;

	[Tooltip("Audio event to fire off when we start this world")]
	[Header("Audio"), SerializeField] protected AudioEventSelector m_startAudioEvent;
	/// <summary>
	/// This field is public, so Unity serializes it without SerializeField; the same value is also
	/// readable through PlaylistID.
	/// </summary>
	[TemplateIDField(typeof(GameObject), "Sound Playlist", "Sounds to load for this world")]
	public int m_playlistID;

	[SerializeField,Tooltip("Number of wedges to be visible after the current wedge")]
	protected int m_wedgesAfterCurrent = 1;

	protected EncounterAsset EncounterMobs { get { return m_encounterMobsInstance; } }
	public WedgeDataSet WedgeSet { get { return m_wedgeSet; } }
	public int WedgesAfterCurrent { get { return m_wedgesAfterCurrent; } }
	public EncounterAsset Encounter { get { return EncounterMobs; } }
	public bool EncounterLoaded { get { return m_encounterMobsInstance != null; } }
	public Camera WorldCameraPrefab { get { return m_worldCameraPrefab; } }
	public string GradientName 
	{ 
		// Returns null when no render settings are assigned, so callers get no palette name rather
		// than an exception.
		get { return m_renderSettings != null ? m_renderSettings.Palette : null; } 
	}

	public GameObject SkyboxPrefab { get { return m_skyboxPrefab; } }
	public List<SkyboxSettings> CustomSkyboxSettings { get { return m_customSkyboxSettings; } }

	public Sprite NavButtonIcon { get { return m_navButtonIcon; } }
	public AudioEventSelector StartAudioEvent { get { return m_startAudioEvent; } }
	public int PlaylistID { get { return m_playlistID; } }

	public void LoadEncounter()
	{
		// Fetches only once: the call is skipped when an instance is already held or the ID is
		// tid.NULL, so repeated calls return at once.
		if( m_encounterMobsInstance == null && m_encounterMobs != tid.NULL )
			m_encounterMobsInstance = MonoSingleton<AssetCacher>.Instance.CacheAsset<EncounterAsset>( m_encounterMobs, 1, AssetCacher.FlushMethod.Remove );
	}

	public void ApplyWorldRenderSettings()
	{
		if(m_renderSettings == null){
			Logger.LogError( SUBSYSTEM, "ApplyWorldRenderSettings - RenderSettings is null. - " + this);
			return;
		}

		m_renderSettings.SetRenderSettings();
	}

	/// <summary>
	/// The first custom entry whose inclusive Begin..End range holds the index wins; otherwise the
	/// main prefab is used. E.g. with entries for 3..5 and 5..8, wedge 5 gets the first entry and
	/// wedge 9 gets the main prefab.
	/// </summary>
	public GameObject GetSkyboxForWedge(int a_wedgeIndex)
	{
		GameObject skyboxToReturn = m_skyboxPrefab;
		foreach( SkyboxSettings customSkybox in m_customSkyboxSettings )
		{
			if( customSkybox.BeginWedgeIndex <= a_wedgeIndex && customSkybox.EndWedgeIndex >= a_wedgeIndex )
			{
				skyboxToReturn = customSkybox.SkyboxObject;
				break;
			}
		}
		return skyboxToReturn;
	}

	public override string ToString()
	{
		return string.Format(string.Format("WorldVariantData - Name[{0}] WedgeSet[{1}] Camera[{2}] Skybox[{3}]", name, m_wedgeSet, m_worldCameraPrefab, m_skyboxPrefab));
	}

	public void Unload()
	{
		// Only drops this object's reference; nothing is released through the cacher here, and a
		// later LoadEncounter fetches the asset again.
		m_encounterMobsInstance = null;
	}

	[System.Serializable]
	public class SkyboxSettings
	{
		[Tooltip("The skybox object to be used in between the desired wedges.")]
        [SerializeField] private GameObject m_skyboxObject;
		[SerializeField, Tooltip("The index of the wedge that triggers this skybox to be switched in as the player is running toward it from the previous wedge.")]
		private int m_beginWedgeIndex;   
		[SerializeField, Tooltip("The index of the wedge that triggers this skybox to be switched out as the player starts running past it.")]
		private int m_endWedgeIndex;

		public int BeginWedgeIndex { get { return m_beginWedgeIndex; } }
		public int EndWedgeIndex { get { return m_endWedgeIndex; } }
		public GameObject SkyboxObject { get { return m_skyboxObject; } }
	}
}
