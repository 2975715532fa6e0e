/*
 * Builds and drives a rotating ring world assembled from wedge prefabs. LoadWorld tears down any
 * previous world, loads variant data, builds the wedge list and the fight rotations, then loads
 * the wedges around the start fight asynchronously. Once those wedges and the encounter are ready,
 * it sets WorldReady and fires OnReady. During play, SetRotation turns the world object; when the
 * rotation crosses into a neighbouring wedge, SetActiveWedge slides the window of loaded wedges by
 * one. Fight IDs map to absolute rotations, and those rotations map to wedges through their
 * RotationRange.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DarkTonic.MasterAudio;
using Platform;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Logger = Platform.Logging.Logger;
using Random = UnityEngine.Random;

public partial class World : MonoBehaviour
{
	public const string SUBSYSTEM = "World";

	/////////////////////////////////////////////////////////////////////////////////////
	/// @group Data
	/////////////////////////////////////////////////////////////////////////////////////

	[SerializeField, TemplateIDField(typeof(WorldVariantData), "World Variant", "World variant/tint to use. The world cannot run without this")]
	protected int m_worldVariant;
	[Tooltip("Debug name to be used for debug purposes such as logging")]
	[SerializeField]
	protected string m_debugName;
	[SerializeField, Tooltip("Localized name for the world")]
	protected LocalizationText m_worldName;

	/////////////////////////////////////////////////////////////////////////////////////
	/// @group Encounter
	/////////////////////////////////////////////////////////////////////////////////////

	[Header("Encounter")]
	[SerializeField, Tooltip("Flag that determines if we apply a scale to mobs")]
	protected bool m_applyMobAdditiveScale;
	[SerializeField, Tooltip("Scale applied to all mobs in the world that multiplies their current scale")]
	protected float m_mobAdditiveScale = 1.0f;
	[Tooltip("Bosses used in this world. The world cannot run with this")]
	[SerializeField]
	protected EncounterAsset.BossData m_bossData;

	/////////////////////////////////////////////////////////////////////////////////////
	/// @group WedgeStructure
	/////////////////////////////////////////////////////////////////////////////////////

	private Dictionary<long, FightParams> m_fightRotation = new Dictionary<long,FightParams>();
	private WedgeParams m_mainBossWedge;
	private WedgeParams m_miniBossWedge;
	private WedgeParams m_firstWedge;
	private WedgeParams m_currentWedge;
	/// <summary>
	/// Unrolled rotation in degrees, on the same scale as RotationRange rather than the wrapped
	/// mesh rotation.
	/// </summary>
	private float m_currentRotation;
	private WorldClipper m_clipper = new WorldClipper();

	/// <summary>
	/// Process-wide switches read by every WedgeParams; DisableWedgeDecorations skips decoration
	/// sorting and clipping and hides WedgePainter objects.
	/// </summary>
	public static bool DisableWedgeDecorations;
	public static bool DisableWedgeShadows;
	public static bool DebugHiddenObjects;

	/////////////////////////////////////////////////////////////////////////////////////
	/// @group  Initialization
	/////////////////////////////////////////////////////////////////////////////////////

	private bool m_worldReady;
	private Stopwatch m_loadTimer = new Stopwatch();
	private bool m_worldPlaylistLoaded;
	private Animator m_skyboxAnim;
	private WorldVariantData m_worldVariantTemplate;
	/// <summary>
	/// Static, so it is shared by all World instances and lets UpdateSkybox skip re-instantiating
	/// the same prefab across worlds.
	/// </summary>
	private static GameObject m_currentSkyboxPrefab;
	private LoadingParams m_loadingParams;

	public static bool HasCompletedInitialSoundFadeIn { get; set; }

	public Transform WorldObject { get; private set; }

	public bool WorldReady
	{
		get { return m_worldReady; }
	}

	public string DebugName
	{
		get { return m_debugName; }
	}

	public string WorldName
	{
		get { return m_worldName.Text; }
	}

	/////////////////////////////////////////////////////////////////////////////////////
	/// @group  Encounter
	/////////////////////////////////////////////////////////////////////////////////////

	public bool ApplyMobAdditiveScale
	{
		get { return m_applyMobAdditiveScale; }
	}

	public float MobAdditiveScale
	{
		get { return m_mobAdditiveScale; }
	}

	public EncounterAsset.BossData WorldBossData
	{
		get { return m_bossData; }
	}

	/// <summary>
	/// Lazily loads the variant on first access, so reading this property can trigger an asset
	/// load.
	/// </summary>
	public WorldVariantData WorldVariant
	{
		get
		{
			if (m_worldVariantTemplate == null)
			{
				LoadWorldVariantData();
			}
			return m_worldVariantTemplate;
		}
	}

	public bool WorldVariantLoaded
	{
		get { return m_worldVariantTemplate != null; }
	}

	public void LoadWorldVariantData()
	{
		m_worldVariantTemplate = AssetCacher.Instance.CacheAsset<WorldVariantData>(m_worldVariant, 1, AssetCacher.FlushMethod.Remove);
	}

	/////////////////////////////////////////////////////////////////////////////////////
	// @group  Loading
	/////////////////////////////////////////////////////////////////////////////////////
	public void ResetCallbacks()
	{
		m_onReady = null;
	}

	/// <summary>
	/// Handlers added after the world is ready run at once, so a subscriber gets the call whether
	/// it subscribes before or after loading finishes.
	/// </summary>
	public event OnReadyHandler OnReady
	{
		add
		{
			m_onReady += value;
			if (WorldReady)
			{
				value(this);
			}
		}
		remove
		{
			m_onReady -= value;
		}
	}

	private event OnReadyHandler m_onReady;

	public delegate void OnReadyHandler (World a_world);

	/// <summary>
	/// Steps run in a fixed order. BuildParams must create the list before MapFights reads the boss
	/// wedges. AddTutorialWedge must follow MapFights, so that its -1 key is not counted when
	/// MapFights uses Count for keys and to find the last fight. Returns before creating the world
	/// object when the variant, the wedge set or the encounter is missing.
	/// </summary>
	public void LoadWorld(CombatPosition a_startPosition)
	{
		UnloadWorld();

		LoadWorldVariantData();

		if (WorldVariant == null)
		{
			Logger.LogError(SUBSYSTEM, "World does not have WorldVariant assigned! - " + this);
			return;
		}

		if (WorldVariant.WedgeSet == null)
		{
			Logger.LogError(SUBSYSTEM, "LoadWorld does not have WedgeSet assigned! - " + this);
			return;
		}

		LoadEncounterData();

		// Logs an error; loading stops only when the encounter itself is missing.
		if (WorldVariant.Encounter == null || WorldVariant.Encounter.RandomMobsCount == 0)
		{
			Logger.LogError(SUBSYSTEM, "World contains no encounter information");
			if (WorldVariant.Encounter == null)
			{
				return;
			}
		}

		m_clipper.UpdatePlanes();
		m_loadingParams = new LoadingParams();
		m_loadingParams.m_startPosition = a_startPosition;

		// -1 is the no-gradient marker; WedgeParams.Preload skips texture configuration for it.
		m_loadingParams.m_gradientID = -1;
		if (TextureBaker.instance != null && !string.IsNullOrEmpty(WorldVariant.GradientName))
		{
			m_loadingParams.m_gradientID = -1;
			if (TextureBaker.instance.GradientSetsData != null)
			{
				m_loadingParams.m_gradientID = TextureBaker.instance.GradientSetsData.FindGradientSetIndex(WorldVariant.GradientName);
			}
			if (m_loadingParams.m_gradientID == -1)
			{
				Logger.LogError(SUBSYSTEM, string.Format("LoadWorld - Unable to find TextureBaker gradient set id using Name[{0}] for {1}", WorldVariant.GradientName, WorldVariant));
			}
		}

		GameUtils.PreloadStringTableSection(m_bossData.MainBoss.m_nameOverride.Section);
		GameUtils.PreloadStringTableSection(m_bossData.MiniBoss.m_nameOverride.Section);

		m_worldReady = false;

		GameObject obj = new GameObject();
		WorldObject = obj.transform;
		WorldObject.name = !String.IsNullOrEmpty(DebugName) ? DebugName : name;

		TextureBaker.instance.ClearCache();
		// The cache holds one entry per random mob plus 20 more; e.g. 30 mobs give 50.
		TextureBaker.instance.SetCacheSize(WorldVariant.Encounter.RandomMobsCount + 20);

		m_loadTimer.Start();
		BuildParams();
		MapFights();
		AddTutorialWedge();
		m_loadTimer.Stop();

		Logger.LogStatus(SUBSYSTEM, "Wedge Config: " + m_loadTimer.Elapsed.TotalSeconds);
		m_loadTimer.Reset();

		LoadInitialWedges();
		Show();
	}

	/// <summary>
	/// Lays wedges out 45 degrees apart: Location grows without bound while Rotation wraps into
	/// 0..360. With 10 wedge prefabs, the mini boss sits at index (10-2)/2 = 4 and the main boss at
	/// 9, and wedge 8 gets a Location start of 360 but a Rotation of 0. A throwaway head node
	/// simplifies linking and is detached at the end.
	/// </summary>
	private void BuildParams()
	{
		int wedgeCnt = WorldVariant.WedgeSet.SortedWedgePrefabs.Count;
		int miniBossRotationIndex = (wedgeCnt - 2) / 2;
		int mainBossRotationIndex = wedgeCnt - 1;

		float startRotaion = 0f;
		float rotation = 0f;
		int wedgeIndex = 0;

		WedgeParams first = new WedgeParams();
		WedgeParams current = first;
		foreach (WedgeDataSet.WedgeDataObject obj in WorldVariant.WedgeSet.SortedWedgePrefabs)
		{
			WedgeParams wedge = new WedgeParams();
			wedge.Location = new RotationRange(startRotaion);
			wedge.Rotation = rotation;
			wedge.TemplateID = (uint)obj.WedgePrefabID;
			wedge.WorldName = DebugName;
			wedge.GradientID = m_loadingParams.m_gradientID;
			wedge.WedgeIndex = wedgeIndex;

			current.Next = wedge;
			wedge.Prev = current;
			current = wedge;

			if (wedgeIndex == miniBossRotationIndex)
			{
				wedge.MiniBoss = true;
				m_miniBossWedge = wedge;
			}
			else if (wedgeIndex == mainBossRotationIndex)
			{
				wedge.MainBoss = true;
				m_mainBossWedge = wedge;
			}

			const int TILE_WIDTH = 45;
			startRotaion += TILE_WIDTH;
			rotation += TILE_WIDTH;
			while (rotation >= 360)
			{
				rotation -= 360;
			}
			wedgeIndex++;
		}

		m_firstWedge = first.Next;
		m_firstWedge.Prev = null;
		first.Next = null;
	}

	/// <summary>
	/// Spreads regular fights over every wedge before the main boss, and two boss fights inside the
	/// main boss wedge. With 10 wedges, the first call covers 0..405 and the second covers
	/// 405..450, placing the boss fights at 420 and 435. The last key, Count-1, is the second boss
	/// fight; it is pushed 22.5 degrees on, to 457.5, past EndRotation 450.
	/// GetWedgeFromAbsoluteRotation still returns the main boss wedge because that wedge is the
	/// last node.
	/// </summary>
	private void MapFights()
	{
		const int NUMBER_OF_BOSS_FIGHTS = 2;

		int numberOfFights = (int)CombatHelpers.NumberOfFightsPerLevel * 4;

		// Places numberOfFights*2+1 regular fights, where numberOfFights is four times the
		// per-level fight count.
		AddFights(m_firstWedge.Location.StartRotation, m_mainBossWedge.Location.StartRotation - m_firstWedge.Location.StartRotation, numberOfFights * 2 + 1);
		AddFights(m_mainBossWedge.Location.StartRotation, m_mainBossWedge.Location.EndRotation - m_mainBossWedge.Location.StartRotation, NUMBER_OF_BOSS_FIGHTS);

		// Preference assignment of main boss fight
		m_fightRotation[m_fightRotation.Count - 1].AbsoluteRotation += 22.5f;
	}

	/// <summary>
	/// Divides the range into fightCount+1 equal gaps so that no fight lands on either edge; e.g.
	/// range 45 with 2 fights gives spacing 15 and fights at start+15 and start+30. Keys continue
	/// from the current dictionary count, so they stay sequential from 0.
	/// </summary>
	private void AddFights(float a_rotationStart, float a_rotationRange, int fightCount)
	{
		float fightSpacing = a_rotationRange / (fightCount + 1);
		float fightRotation = a_rotationStart + fightSpacing;
		for (int i = 0; i < fightCount; ++i)
		{
			FightParams fight = new FightParams();
			fight.AbsoluteRotation = fightRotation;
			fightRotation += fightSpacing;
			m_fightRotation.Add(m_fightRotation.Count, fight);
		}
	}

	/// <summary>
	/// Runs only for a start position with WorldFight -1. It prepends a wedge covering -45..0 that
	/// reuses the first template and has WedgeIndex -1, and adds fight -1 at -15 degrees.
	/// </summary>
	private void AddTutorialWedge()
	{
		if (m_loadingParams.m_startPosition.WorldFight != -1)
		{
			return;
		}

		WedgeParams wedge = new WedgeParams();
		wedge.Location = new RotationRange(m_firstWedge.Location.StartRotation - 45);
		wedge.Rotation = wedge.Location.StartRotation;
		wedge.TemplateID = m_firstWedge.TemplateID;
		wedge.WorldName = DebugName;
		wedge.GradientID = m_loadingParams.m_gradientID;
		wedge.WedgeIndex = -1;
		m_firstWedge.Prev = wedge;
		wedge.Next = m_firstWedge;
		m_firstWedge = wedge;

		FightParams fight = new FightParams();
		fight.AbsoluteRotation = wedge.Location.EndRotation - 15;
		m_fightRotation.Add(-1, fight);
	}

	/// <summary>
	/// Starts the walk at the mini boss or main boss wedge when the rotation is past their start,
	/// which shortens the list scan; otherwise it walks from the head.
	/// </summary>
	private WedgeParams GetWedgeFromAbsoluteRotation(float a_absoluteRotation)
	{
		WedgeParams node = m_firstWedge;

		if (a_absoluteRotation >= m_miniBossWedge.Location.StartRotation)
		{
			if (a_absoluteRotation >= m_mainBossWedge.Location.StartRotation)
			{
				node = m_mainBossWedge;
			}
			else
			{
				node = m_miniBossWedge;
			}
		}
		// A rotation outside every range stops at the last wedge of the list.
		while (!node.Location.Contains(a_absoluteRotation) && node.Next != null)
		{
			node = node.Next;
		}

		return node;
	}

	/// <summary>
	/// An unknown fight ID yields 0, which lands in the wedge whose range starts at 0.
	/// </summary>
	private float GetFightAbsoluteRotation(long a_worldFight)
	{
		FightParams fight = null;
		m_fightRotation.TryGetValue(a_worldFight, out fight);
		if (fight != null)
		{
			return fight.AbsoluteRotation;
		}

		return 0;
	}

	private float GetFightAbsoluteRotation(CombatPosition a_position)
	{
		return GetFightAbsoluteRotation(a_position.WorldFight);
	}

	private WedgeParams GetWedge(CombatPosition a_position)
	{
		return GetWedgeFromAbsoluteRotation(GetFightAbsoluteRotation(a_position));
	}

	/// <summary>
	/// Collects the current wedge, its predecessor and up to WedgesAfterCurrent following wedges,
	/// and starts a preload for each. The next wedge beyond that window is remembered and preloaded
	/// only after the rest are in place.
	/// </summary>
	private void LoadInitialWedges()
	{
		m_loadTimer.Start();

		m_currentRotation = GetFightAbsoluteRotation(m_loadingParams.m_startPosition.WorldFight);
		m_currentWedge = GetWedgeFromAbsoluteRotation(m_currentRotation);
		// The negative X rotation turns the world back by the fight's rotation; SetRotation
		// applies the same formula.
		WorldObject.rotation = Quaternion.Euler(new Vector3(-m_currentRotation, 0, 0));

		// When starting in a fight load rotation surrounding current wedge
		m_loadingParams.m_loadingWedges.Add(m_currentWedge);
		if (m_currentWedge.Prev != null)
		{
			m_loadingParams.m_loadingWedges.Add(m_currentWedge.Prev);
		}

		// Load all wedges between start and end. Last wedge gets preloaded.
		WedgeParams next = m_currentWedge.Next;
		int wedgeCount = 0;
		while (wedgeCount < WorldVariant.WedgesAfterCurrent && next != null)
		{
			m_loadingParams.m_loadingWedges.Add(next);
            next = next.Next;
			wedgeCount++;
		}

		if (next != null)
		{
			m_loadingParams.m_startPrelolading = next;
		}

		foreach (WedgeParams wedge in m_loadingParams.m_loadingWedges)
		{
			wedge.Preload();
			if (!wedge.Loader.Loaded)
			{
				// Only wedges still loading subscribe; the direct call below handles those already
				// loaded.
				wedge.Loader.OnLoaded += OnInitialWedgeLoaded;
			}
		}

		OnInitialWedgeLoaded();
	}

	/// <summary>
	/// Runs once directly and again on each loader completion. Each call loads every finished
	/// wedge, unsubscribes it and removes it from the list. idx is not advanced after a removal
	/// because the next item shifts into its slot. The initial load completes once the list is
	/// empty.
	/// </summary>
	private void OnInitialWedgeLoaded()
	{
		int idx = 0;
		while (idx < m_loadingParams.m_loadingWedges.Count)
		{
			if (m_loadingParams.m_loadingWedges[idx].Loader.Loaded)
			{
				m_loadingParams.m_loadingWedges[idx].Load(WorldObject.gameObject, m_clipper);
				m_loadingParams.m_loadingWedges[idx].Loader.OnLoaded -= OnInitialWedgeLoaded;
				m_loadingParams.m_loadingWedges.RemoveAt(idx);
			}
			else
			{
				++idx;
			}
		}

		if (m_loadingParams.m_loadingWedges.Count == 0)
		{
			OnInitialLoadComplete();
		}
	}

	/// <summary>
	/// The wedge beyond the loaded window starts preloading only after the initial set is loaded;
	/// the encounter load begins next.
	/// </summary>
	private void OnInitialLoadComplete()
	{
		if (m_loadingParams.m_startPrelolading != null)
		{
			m_loadingParams.m_startPrelolading.Preload();
			m_loadingParams.m_startPrelolading = null;
		}

		m_loadTimer.Stop();
		Logger.LogStatus(SUBSYSTEM, "World Load: " + m_loadTimer.Elapsed.TotalSeconds);
		m_loadTimer.Reset();

		LoadEncounter();
	}

	private void LoadEncounterData()
	{
		WorldVariant.LoadEncounter();
		if (WorldVariant.Encounter)
		{
			WorldVariant.Encounter.Initialize(m_bossData);
		}
	}

	/// <summary>
	/// Waits on the encounter's OnReady while it is not ready, otherwise continues at once;
	/// OnEncounterReady unsubscribes in both cases.
	/// </summary>
	private void LoadEncounter()
	{
		m_loadTimer.Start();

		if (!WorldVariant.Encounter.EncounterReady)
		{
			WorldVariant.Encounter.OnReady += OnEncounterReady;
		}
		else
		{
			OnEncounterReady();
		}
	}

	private void OnEncounterReady()
	{
		m_loadTimer.Stop();
		Logger.LogStatus(SUBSYSTEM, "Encounter Load: " + m_loadTimer.Elapsed.TotalSeconds);
		m_loadTimer.Reset();

		WorldVariant.Encounter.OnReady -= OnEncounterReady;

		OnFullyLoaded();
	}

	/// <summary>
	/// Final load step: drops the loading state, frees memory and broadcasts the world-loaded
	/// event, then marks the world ready and notifies subscribers.
	/// </summary>
	private void OnFullyLoaded()
	{
		m_loadingParams = null;

		MemoryCleanup();
		MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_WORLD_LOADED);

		m_worldReady = true;
		if (m_onReady != null)
		{
			m_onReady(this);
		}
	}

	public void Show()
	{
		if (WorldObject != null)
		{
			WorldObject.gameObject.SetActive(true);
		}
	}

	public void Hide()
	{
		if (WorldObject != null)
		{
			WorldObject.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Each step checks its own state, so parts that were never loaded are skipped, while the pool
	/// cache clear and memory cleanup run every time. Destroying the head wedge cascades through
	/// the whole list via Next.
	/// </summary>
	public void UnloadWorld()
	{
		if (m_firstWedge != null)
		{
			m_firstWedge.Destroy();
			m_firstWedge = null;
			m_miniBossWedge = null;
			m_mainBossWedge = null;
			m_currentWedge = null;
			m_fightRotation.Clear();
		}
		m_loadingParams = null;

		// The playlist and encounter are released while m_worldVariantTemplate is still set; once
		// it is cleared, reading WorldVariant would load the variant again.
		if (WorldVariantLoaded)
		{
			UnloadWorldPlaylist();

			if (WorldVariant.EncounterLoaded)
			{
				WorldVariant.Encounter.Unload();
			}

			WorldVariant.Unload();
			m_worldVariantTemplate = null;
		}

		if (WorldObject != null)
		{
			GameObject.Destroy(WorldObject.gameObject);
			WorldObject = null;
		}

		m_worldReady = false;

		if (m_skyboxAnim != null)
		{
			m_skyboxAnim.StopPlayback();
			DestroyImmediate(m_skyboxAnim);
			m_skyboxAnim = null;
		}

		if (GameClient.HasInstance && GameClient.Instance.PoolManager != null)
		{
			GameClient.Instance.PoolManager.ClearCache();
		}

		MemoryCleanup();
	}

	public void UnloadWorldPlaylist()
	{
		if (m_worldPlaylistLoaded)
		{
			if (DynamicPlaylistManager.Instance != null && WorldVariantLoaded)
			{
				DynamicPlaylistManager.Instance.Unload(WorldVariant.PlaylistID);
			}
			m_worldPlaylistLoaded = false;
		}
	}

	/// <summary>
	/// Purges sound banks, forces a full blocking garbage collection, then calls
	/// MemoryDisplay.FreeImmediate; it runs at the end of both loading and unloading.
	/// </summary>
	public void MemoryCleanup()
	{
		AudioManager.Instance.PurgeSoundBanks();
		GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
		MemoryDisplay.FreeImmediate();
	}

	/////////////////////////////////////////////////////////////////////////////////////
	// @group  Wedge Rotation
	/////////////////////////////////////////////////////////////////////////////////////

	public float GetFightRotation(long a_worldFight)
	{
		return GetFightAbsoluteRotation(a_worldFight);
	}

	public float GetRotation()
	{
		return m_currentRotation;
	}

	/// <summary>
	/// The world object always turns, but the loaded window shifts only by one wedge at a time in
	/// SetActiveWedge; a jump spanning more wedges is logged there and leaves the window unchanged.
	/// </summary>
	public void SetRotation(float a_absoluteRotation)
	{
		m_currentRotation = a_absoluteRotation;
		if (WorldObject == null)
		{
			return;
		}

		WorldObject.localRotation = Quaternion.Euler(new Vector3(-m_currentRotation, 0, 0));
		WedgeParams wedge = GetWedgeFromAbsoluteRotation(m_currentRotation);
		if (wedge != m_currentWedge)
		{
			SetActiveWedge(wedge);
		}
		FixRotations();
		ClipDecorations();
	}

	/// <summary>
	/// True only for a non-negative fight whose wedge is loaded and within one index of the current
	/// wedge; e.g. with current wedge 3, fights in wedges 2, 3 and 4 qualify if those wedges are
	/// loaded.
	/// </summary>
	public bool CanRunToFight(long a_worldFight)
	{
		if (m_currentWedge == null || a_worldFight < 0)
		{
			return false;
		}

		WedgeParams wedge = GetWedgeFromAbsoluteRotation(GetFightAbsoluteRotation(a_worldFight));
		if (!wedge.Loaded)
		{
			return false;
		}

		if (Math.Abs(wedge.WedgeIndex - m_currentWedge.WedgeIndex) > 1)
		{
			return false;
		}

		return true;
	}

	public void ResetHiddenObjects()
	{
		// Covers the current wedge and every wedge after it, loaded or not; unloaded ones return
		// early inside AddHiddenObjectsDebug.
		for (WedgeParams wedge = m_currentWedge; wedge != null; wedge = wedge.Next)
		{
			wedge.AddHiddenObjectsDebug(DebugHiddenObjects);
		}
	}

	/// <summary>
	/// Moves the loaded window by one wedge. Moving forward unloads the wedge behind the old
	/// current, loads up to WedgesAfterCurrent wedges after the new current and preloads the one
	/// past them. Moving backward unloads the wedge WedgesAfterCurrent+1 after the old current,
	/// loads the new current, and preloads its predecessor, loading it when ready. With
	/// WedgesAfterCurrent 3, moving from 5 to 6 unloads 4, loads 7..9 and preloads 10; moving from
	/// 6 to 5 unloads 10.
	/// </summary>
	private void SetActiveWedge(WedgeParams a_node)
	{
		int delta = a_node.WedgeIndex - m_currentWedge.WedgeIndex;
		if (Math.Abs(delta) != 1)
		{
			Logger.LogError(SUBSYSTEM, "Cannot shift the active wedge by more than one wedge. delta = " + delta);
			return;
		}

		if (a_node.WedgeIndex >= 0) // Update skybox on all wedges execpt tutorial wedge
		{
			UpdateSkybox(a_node.WedgeIndex);
		}

		if (delta > 0)
		{
			if (m_currentWedge.Prev != null)
			{
				m_currentWedge.Prev.Unload();
			}

			m_currentWedge = a_node;
			int wedgeCnt = WorldVariant.WedgesAfterCurrent;
			WedgeParams next = m_currentWedge.Next;
			while (wedgeCnt > 0 && next != null)
			{
				next.Load(WorldObject.gameObject, m_clipper);
				next.AddHiddenObjects();
				next = next.Next;
				--wedgeCnt;
			}
			if (next != null)
			{
				next.Preload();
			}
		}
		else
		{
			int wedgeCnt = WorldVariant.WedgesAfterCurrent;
			WedgeParams next = m_currentWedge.Next;
			while (wedgeCnt > 0 && next != null)
			{
				next = next.Next;
				--wedgeCnt;
			}
			if (next != null)
			{
				next.Unload();
			}

			m_currentWedge = a_node;
			m_currentWedge.Load(WorldObject.gameObject, m_clipper);
			if (m_currentWedge.Prev != null)
			{
				m_currentWedge.Prev.Preload();
				if (!m_currentWedge.Prev.Loaded)
				{
					m_currentWedge.Prev.Loader.OnLoaded += OnPrevWedgeLoaded;
				}
			}
		}
	}

	/// <summary>
	/// Loads whatever is the active wedge's predecessor at the time the callback fires, and returns
	/// without unsubscribing when the active wedge has none.
	/// </summary>
	private void OnPrevWedgeLoaded()
	{
		if (m_currentWedge.Prev == null)
		{
			return;
		}
		m_currentWedge.Prev.Loader.OnLoaded -= OnPrevWedgeLoaded;
		m_currentWedge.Prev.Load(WorldObject.gameObject, m_clipper);
	}

	/// <summary>
	/// Finds the first wedge of the contiguous loaded run around the current wedge, then walks
	/// forward through that run. Each wedge's direct children get a local position and rotation of
	/// identity. The walk stops at the first unloaded wedge.
	/// </summary>
	public void FixRotations()
	{
		WedgeParams start = m_currentWedge;
		while (start.Prev != null && start.Prev.Loaded)
		{
			start = start.Prev;
		}

		while (start != null && start.Loaded)
		{
			GameObject wedge = start.Wedge;
			foreach (Transform t in wedge.transform)
			{
				t.localPosition = default(Vector3);
				t.localRotation = new Quaternion(0, 0, 0, 1);
			}
			start = start.Next;
		}
	}

	/// <summary>
	/// Covers the same contiguous loaded span as FixRotations and reapplies the clipper to each
	/// wedge's stored decoration state after the world turns.
	/// </summary>
	private void ClipDecorations()
	{
		WedgeParams start = m_currentWedge;
		while (start.Prev != null && start.Prev.Loaded)
		{
			start = start.Prev;
		}

		while (start != null && start.Loaded)
		{
			start.Clip(m_clipper);
			start = start.Next;
		}
	}

	/////////////////////////////////////////////////////////////////////////////////////
	// @group  Environmental Animations
	/////////////////////////////////////////////////////////////////////////////////////

	public void PlaySkyboxAnim(float a_animSpeed)
	{
		// UpdateSkybox starts skybox animators paused at speed 0; setting a speed here resumes
		// them.
		if (m_skyboxAnim != null)
		{
			m_skyboxAnim.speed = a_animSpeed;
		}
	}

	public void StopSkyboxAnim()
	{
		if (m_skyboxAnim != null)
		{
			m_skyboxAnim.speed = 0;
		}
	}

	/////////////////////////////////////////////////////////////////////////////////////
	// @group  Environmental Setup
	/////////////////////////////////////////////////////////////////////////////////////

	public void SetWorldEnvironment(string a_cameraStartState = "Fade In")
	{
		ResetWorldCamera(a_cameraStartState);
		UpdateSkybox();
		WorldVariant.ApplyWorldRenderSettings();
	}

	/// <summary>
	/// Instantiates a fresh camera from the variant prefab on each call; when the camera has an
	/// Animator, it plays the start state from normalized time 0.1.
	/// </summary>
	public void ResetWorldCamera(string a_cameraStartState)
	{
		if (!WorldVariantLoaded)
		{
			LoadWorldVariantData();
		}

		Camera camera = Instantiate(WorldVariant.WorldCameraPrefab);
		Game.instance.SetGameCamera(camera);

		if (!string.IsNullOrEmpty(a_cameraStartState))
		{
			Animator animator = camera.GetComponent<Animator>();
			if (animator != null)
			{
				animator.Play(a_cameraStartState, -1, 0.1f);
			}
		}
	}

	public void FadeCurrentPLaylist()
	{
		Game.instance.PLController.FadeToVolume(0f, 2f, null);
	}

	/// <summary>
	/// Loads the world playlist once, until UnloadWorldPlaylist clears the flag, then fires the
	/// start audio event. For positions that are neither Boss nor TimeDevourer, a current clip not
	/// named after the playlist is replaced. The playlist clip is triggered at once, or queued when
	/// a clip named with the playlist name plus "_Intro" is playing.
	/// </summary>
	public void SetSound(CombatPosition a_pos)
	{
		if (WorldVariant == null)
		{
			return;
		}

		if (!m_worldPlaylistLoaded)
		{
			AudioManager.Instance.FireEvent("StopCurrentWorldSounds");
			DynamicPlaylistManager.Instance.Load(WorldVariant.PlaylistID);
			m_worldPlaylistLoaded = true;
		}

		WorldVariant.StartAudioEvent.Invoke();
	
		PlaylistController controller = Game.instance.PLController;
		bool playlistChanged = false;

		if (controller == null)
		{
			Logger.LogWarning(SUBSYSTEM, "There is no active Playlist Controller - " + this);
		}
		else if (controller.CurrentPlaylist == null)
		{
			Logger.LogError(SUBSYSTEM, "Event " + WorldVariant.StartAudioEvent.m_eventName + " did not trigger the playlist to change. Ensure MasterAudio has a playlist defined and a Custom Event has been setup to catch " + WorldVariant.StartAudioEvent.m_eventName);
		}
		else if (!a_pos.Boss && !a_pos.TimeDevourer)
		{
			if (controller.CurrentPlaylistClip == null || controller.CurrentPlaylist.playlistName != controller.CurrentPlaylistClip.name)
			{
				if (controller.CurrentPlaylistClip == null || !controller.CurrentPlaylistClip.name.Contains(controller.CurrentPlaylist.playlistName + "_Intro"))
				{
					Game.TriggerClip(controller.CurrentPlaylist.playlistName);
					playlistChanged = true;
				}
				else
				{
					Game.QueueNextClip(controller.CurrentPlaylist.playlistName);
					playlistChanged = true;
				}
			}
		}

		if (playlistChanged)
		{
			// The first playlist change of the session fades the volume up from 0 over the
			// configured time; later changes set full volume immediately.
			if (!HasCompletedInitialSoundFadeIn)
			{
				Game.instance.PLController.PlaylistVolume = 0f;
				Game.instance.PLController.FadeToVolume(1f, GameClient.Instance.ClientConstants.WorldVolumeFadeInTime, null);
				HasCompletedInitialSoundFadeIn = true;
			}
			else
			{
				Game.instance.PLController.PlaylistVolume = 1f;
			}
		}

		if (!AudioManager.Instance.MuteMusic)
		{
			AudioManager.Instance.FireEvent("StopBeds");
		}
	}

	/// <summary>
	/// SetWorldEnvironment uses the default index 0. A prefab equal to the last one does nothing; a
	/// null prefab removes the current skybox and leaves none. A new skybox is parented to Game's
	/// transform, and its Animator is paused until PlaySkyboxAnim.
	/// </summary>
	private void UpdateSkybox(int a_wedgeIndex = 0)
	{
		GameObject newSkybox = WorldVariant.GetSkyboxForWedge(a_wedgeIndex);
		if (m_currentSkyboxPrefab == newSkybox)
		{
			return;
		}
		m_currentSkyboxPrefab = newSkybox;

		if (Game.instance.currentSkybox != null)
		{
			Destroy(Game.instance.currentSkybox);
		}

		if (m_currentSkyboxPrefab == null)
		{
			return;
		}

		Game.instance.currentSkybox = Instantiate(newSkybox);
		if (Game.instance.currentSkybox == null)
		{
			Logger.LogError(SUBSYSTEM, "Unable to instantiate skybox " + newSkybox.name);
			return;
		}
		Game.instance.currentSkybox.transform.parent = Game.instance.Trans;

		m_skyboxAnim = Game.instance.currentSkybox.GetComponent<Animator>();
		if (m_skyboxAnim != null)
		{
			m_skyboxAnim.speed = 0.0f;
		}
	}

	/// <summary>
	/// Clearing the static prefab reference forces the next UpdateSkybox to instantiate a skybox
	/// even if the prefab is the same.
	/// </summary>
	public void RemoveSkybox()
	{
		if (Game.instance.currentSkybox != null)
		{
			DestroyImmediate(Game.instance.currentSkybox);
			Game.instance.currentSkybox = null;
		}
		m_currentSkyboxPrefab = null;
	}

	public override string ToString()
	{
		return String.Format("World - PrefabName[{0}] DebugName[{1}] Variant[{2}]", name, m_debugName, WorldVariant);
	}
}
