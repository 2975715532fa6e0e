/*
 * Moves the hero between fights by turning the current world model, and keeps a queue of enemy
 * slots that starts at the current fight. It also loads worlds from bundles and runs camera-faded
 * level changes, world transitions, the time devourer visual and time gate portals. A full load
 * runs in this order: LoadLevel, then CheckForCameraTransition, LoadLevelInternal,
 * CheckForWorldPatching, LoadCurrentWorld, OnCurrentWorldLoaded and LevelLoadComplete, which
 * raises OnWorldLoaded. Advance records start and target angles, and Update calls UpdateRotation
 * every frame to ease the world and the nearest enemy toward them. Position, m_slots, CurrentWorld
 * and Worlds are shared by all of these paths, and Init runs its one-time setup on the first call
 * only.
 */
using UnityEngine;
using System.Collections;
using Platform;
using Platform.Logging;
using Platform.Utility;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using Logger = Platform.Logging.Logger;

[System.Serializable]
public class PlanetController : MonoBehaviour
{
	#region Inspector Variables

	/// <summary>
	/// UpdateRotation multiplies HeroSpeedScaler by this to get the skybox animation speed; with
	/// 0.5, a scaler of 0.8 gives a sky speed of 0.4.
	/// </summary>
	[SerializeField] private float m_heroSpeedToSkyboxPercent = 0.5f;

    /// <summary>
    /// Index i here matches index i in m_worldBundles, and the worlds of each bundle are
    /// concatenated in this order, so this order fixes every world number.
    /// </summary>
    [SerializeField][Tooltip( "List of world bundles, the first will be included in the initial patch" )] private List<WorldBundleInfo> m_worldBundleRefs;
	/// <summary>
	/// LoadBundles loads this prefab only when m_worldBundles has more than one entry.
	/// </summary>
	[SerializeField][AssetRef.Set( new int[] { 1 } )] private AssetRef m_timeDevourerWorldRef;
	/// <summary>
	/// Evaluated at the normalized rotation time t for both the world angle and the enemy slerps;
	/// the world stops exactly on m_targetRotationDeg only if this curve returns 1 at t = 1.
	/// </summary>
	[SerializeField] private AnimationCurve easeInOut;
	/// <summary>
	/// Its value at t, divided by the rotation duration, becomes HeroSpeedScaler while a rotation
	/// runs.
	/// </summary>
	[SerializeField] private AnimationCurve heroSpeed;
	/// <summary>
	/// Initialized once in Init and started by TriggerWorldTransition; when it finishes it calls
	/// OnWorldTransitionComplete.
	/// </summary>
	[SerializeField] private GameAction m_WorldTransitionAction = new GameAction();

	#endregion

	#region Private Variables

	/// <summary>
	/// Stays index-aligned with m_worldBundleRefs; an entry is null when its bundle failed to load.
	/// </summary>
	List<WorldBundle> m_worldBundles = new List<WorldBundle>(); // Array list of bundles - loaded in at runtime
	/// <summary>
	/// Slots sit at consecutive positions, starting at or after Position, because Advance drops
	/// passed slots from the front and RestoreSlots refills it after backward moves.
	/// </summary>
	LinkedList<EnemySlot> m_slots = new LinkedList<EnemySlot>();

	/// <summary>
	/// Filled by LoadBundles; the TimeDevourerWorld getter turns it into a pooled instance held in
	/// the next field, and UnloadTimeDevourerWorld returns that instance to the pool.
	/// </summary>
	TimeDevourerVisual m_timeDevourerWorldPrefab = null;
	TimeDevourerVisual m_timeDevourerWorldInstance = null;

	/// <summary>
	/// Built anew for each world transition by TriggerWorldTransition.
	/// </summary>
	GameActionContext m_context;
	GameActionBehavior m_GABehavior;
	
	/// <summary>
	/// Stored by InvokeWorldTransition and copied into Position by SetWorldTransition.
	/// </summary>
	CombatPosition m_nextWorldPos;

	/// <summary>
	/// Direction of the last nonzero Advance. UpdateRotation uses it to animate the first slot in
	/// when moving forward or the second slot out when moving back, and Advance uses it to decide
	/// whether to call RestoreSlots.
	/// </summary>
	bool m_movingFwd = true;

    //Smoothly rotate the level towards the new direction
    float m_startRotationDeg;
    /// <summary>
    /// Angles that UpdateRotation eases between, in degrees, with no wrap at 360.
    /// </summary>
    float m_targetRotationDeg;
	/// <summary>
	/// Share of a forward rotation over which the incoming enemy blends from its buffered path onto
	/// its plain path; with 0.15 the ratio is 0.5 at t = 0.075 and 1 from t = 0.15 on.
	/// </summary>
	[SerializeField] float m_nextEnemyBufferT = 0.15f;
	/// <summary>
	/// Identity rotation: the enemy's rotation at the fight spot.
	/// </summary>
	Quaternion m_targetEnemyRotationQuat = new Quaternion( 0, 0, 0, 1 );
	/// <summary>
	/// Refreshed from Game.instance.m_NextEnemyRotation on every Init call, including calls after
	/// the first.
	/// </summary>
	Quaternion m_nextEnemyRotationQuat = new Quaternion();
	/// <summary>
	/// Scales one fight's wedge angle to get a slot's buffered position; 2.0 parks the waiting
	/// enemy two wedges around the world instead of one.
	/// </summary>
	float m_nextEnemyBuffer = 2.0f;
	/// <summary>
	/// Backward blend share: ratio = (1 - t) / 0.5, so the ratio stays 1 until t = 0.5 and then
	/// falls to 0 at t = 1.
	/// </summary>
	float m_nextEnemyBufferTReverse = 0.5f;

	/// <summary>
	/// Stays -1 until the first Advance; UpdateRotation replaces any value at or below 0.01 with
	/// the normal duration.
	/// </summary>
	float m_activeRotationDuration = -1f;

	#endregion

	#region Public Variables

	public delegate void OnWorldLoadedHandler();

	#endregion

	#region Properties

    /// <summary>
    /// The time to start rotating from the first point to the second
    /// </summary>
    float RotationStartTime { get; set; }

	/// <summary>
	/// LoadBundles sets its first element to a provider over every bundle world. PushWorldProvider
	/// and PopWorldProvider add and remove layers and then reload, and the stack is indexed by
	/// Position.World.
	/// </summary>
	WorldProviderStack Worlds { get; set; }

    public float ActiveRotationDuration { get { return m_activeRotationDuration; } }

	/// <summary>
	/// Advance replaces it with a clone rather than changing it in place; ReloadWorlds briefly sets
	/// a dummy value in it before LoadLevel.
	/// </summary>
	public CombatPosition Position { get; private set; }

	/// <summary>
	/// Cleared by the full-reload path of LoadLevel and set again in LevelLoadComplete; an in-world
	/// advance through TryAdvanceTo leaves it as it was.
	/// </summary>
	public bool WorldLoaded { get; private set; }

	public World CurrentWorld { get; private set; } // Current Level object instance

	/// <summary>
	/// True from InvokeWorldTransition until the transition action completes or SetWorldTransition
	/// is called with false.
	/// </summary>
	public bool WorldTransition { get; private set; }

	// Used by Game.cs to adjust the Hero walk speed so he doesn't look like he's sliding backward during world rotation.
	// The value can range from [0,1], where 1 is a full hero running pace.
	public float HeroSpeedScaler { get; private set; }

	// Used by Game.cs to know when to adjust the HeroSpeedScaler
	public bool IsRotating { get; private set; }

	/// <summary>
	/// SetWorldTransition adds WorldTranslationLoaded here, and that handler removes itself after
	/// one call.
	/// </summary>
	public OnWorldLoadedHandler OnWorldLoaded { get; set; } // If set will be called when the new level is loaded

	/// <summary>
	/// Raised on the frame UpdateRotation reaches t &gt;= 1, after the final world angle and enemy
	/// positions are applied.
	/// </summary>
	public System.Action OnRotationComplete { get; set; } // If set will be called when the current rotation is complete

	public System.Action OnTransitionStarted { get; set; }
	public System.Action OnTransitionComplete { get; set; }

	/// <summary>
	/// Creates the pooled instance on first use and calls Init on it once per creation. Returns
	/// null when no prefab is loaded or the pool gives nothing; the next access tries again in that
	/// case.
	/// </summary>
	public TimeDevourerVisual TimeDevourerWorld
	{
		get 
		{
			if( m_timeDevourerWorldInstance == null )
			{
				if( m_timeDevourerWorldPrefab == null )
				{
					return null;
				}
				GameObject obj = GameClient.Instance.PoolManager.RequestObject( (int)m_timeDevourerWorldPrefab.GetComponent<TemplateID>(), null );
				m_timeDevourerWorldInstance = obj != null ? obj.GetComponent<TimeDevourerVisual>() : null; 

				if( m_timeDevourerWorldInstance != null )
				{
					m_timeDevourerWorldInstance.Init( this );
				}
			}

			return m_timeDevourerWorldInstance;
		}
	}

	#endregion

	/// <summary>
	/// Releases the time devourer instance, unloads the current world and destroys the skybox;
	/// m_slots and Position are left as they are.
	/// </summary>
	public void Cleanup()
	{
		UnloadTimeDevourerWorld();

		if (CurrentWorld != null)
		{ 
			CurrentWorld.UnloadWorld();
			CurrentWorld = null;
		}
	
		// If the skybox reference exists, destroy before quitting
		if (Game.instance.currentSkybox != null)
		{
			GameObject.DestroyImmediate(Game.instance.currentSkybox);
			Game.instance.currentSkybox = null;
		}
	}

	/// <summary>
	/// <para>Prepares for an enemy at a specified level.</para>
	/// <para>NOTE: The fight will preview the CombatPosition!</para>
	/// </summary>
	/// <param name="a_fight">The fight to prepare.</param>
	public bool PlaceEnemy(FightData a_fight)
	{
		// A fight behind the current position is refused; a fight at the current position is
		// accepted.
		if( a_fight.Position < Position )
		{
			return false;
		}

		// Reuses the slot at this position if one exists; otherwise the list is extended with
		// contiguous slots up to it.
		EnemySlot slot = null;
		foreach( EnemySlot s in m_slots )
		{
			if( s.Position == a_fight.Position )
			{
				slot = s;
				break;
			}
		}

		if( slot == null )
		{
			slot = CreateSlotsTo( a_fight.Position );
		}

		// Any data already in the slot is replaced.
		slot.Data = new EnemyData();
		slot.Data.Enemy = a_fight.EnemyObject;
		slot.Data.MobData = a_fight.MobData;
		slot.Data.Fight = a_fight;

		a_fight.EnemyObject.SetActive( true );

		bool currentPosition = slot.Position == Position;

		InitEnemyVisual(a_fight);

		// An enemy at the current fight goes straight to the fight spot. That does not happen
		// during a forward rotation, where UpdateRotation moves it in, or for a boss, which
		// ShowBoss places. All other enemies wait at the buffered spot.
		if (currentPosition && (!IsRotating || !m_movingFwd) && !a_fight.Boss)
		{
			a_fight.EnemyObject.transform.localPosition = Game.instance.m_enemyPosition;
		}
		else
		{
			if (a_fight.MiniBoss)
			{
				// Adding the vector to itself doubles it, so a mini boss waits twice as far from
				// the local origin as the buffered spot.
				a_fight.EnemyObject.transform.localPosition = slot.BufferedWorldPos + slot.BufferedWorldPos;
			}
			else
			{	
				a_fight.EnemyObject.transform.localPosition = slot.BufferedWorldPos;
			}
		}

		return true;
	}

	/// <summary>
	/// Only clears the data, so the slot stays and the queue remains contiguous.
	/// </summary>
	public bool RemoveEnemy( CombatPosition a_position )
	{
		foreach( EnemySlot s in m_slots )
		{
			if( s.Position == a_position )
			{
				// A slot that holds data is cleared and counts as removed; an already empty slot
				// stops the search and returns false.
				if( s.Data != null )
				{
					s.Data = null;
					return true;
				}
				break;
			}
		}

		return false;
	}

	/// <summary>
	/// Starts one past the last slot, or at Position when the queue is empty, so new slots always
	/// continue the existing sequence.
	/// </summary>
	private EnemySlot CreateSlotsTo( CombatPosition a_targetPosition )
	{
		CombatPosition position = null;

		if( m_slots.Count > 0 )
		{
			position = m_slots.Last.Value.Position.CloneAndAdvance(1);
		}
		else
		{
			position = Position.Clone();
		}

		EnemySlot slot = null;
		// Slots are appended until the position is one fight past the target, so the last created
		// slot is the one at the target. If the next position is already one past the target the
		// loop never runs and null is returned.
		while( !position.Equals( a_targetPosition, 1 ) )
		{
			slot = new EnemySlot();
			slot.Position = position.Clone();
			
			InitSlotPositions( slot );

			m_slots.AddLast( slot );

			position.Advance(1);
		}

		return slot;
	}

	/// <summary>
	/// After a backward Advance, the first slot is at or after Position because earlier slots were
	/// removed. This adds slots one position back at a time until the first one equals Position;
	/// for example, with the first slot at fight 5 and Position at 3, it adds 4 and then 3.
	/// </summary>
	private void RestoreSlots()
	{
		if( m_slots.Count == 0 )
		{
			return;
		}

		while( m_slots.First.Value.Position != Position )
		{
			EnemySlot slot = new EnemySlot();
			slot.Position = m_slots.First.Value.Position.CloneAndAdvance(-1);

			InitSlotPositions( slot );

			m_slots.AddFirst( slot );
		}
	}

	/// <summary>
	/// A slot in another world keeps zero vectors. Otherwise both positions come only from the
	/// width of that slot's own fight wedge, not from how far ahead the slot is.
	/// </summary>
	private void InitSlotPositions( EnemySlot a_slot )
	{
		if( a_slot.Position.World != Position.World )
		{
			return;
		}

		float rotationStart = CurrentWorld.GetFightRotation( (int)a_slot.Position.WorldFight );
		float rotationEnd	= CurrentWorld.GetFightRotation( (int)a_slot.Position.WorldFight + 1 );

		// Handles the wrap at 360: a start of 350 and an end of 10 becomes 350 to 370, a width of
		// 20 degrees.
		if( rotationEnd < rotationStart )
		{
			rotationEnd += 360.0f;
		}

		float rotationDifference = rotationEnd - rotationStart;
		
		Vector3 position = Game.instance.m_enemyPosition - CurrentWorld.WorldObject.position;

		// Turns the fight spot about the world centre on the x axis: by one wedge for WorldPos,
		// and by wedge times m_nextEnemyBuffer for BufferedWorldPos, so 20 becomes 40 with a
		// buffer of 2.
		a_slot.WorldPos = Quaternion.Euler( rotationDifference, 0, 0 ) * position + CurrentWorld.WorldObject.position;
		a_slot.BufferedWorldPos = Quaternion.Euler( rotationDifference * m_nextEnemyBuffer, 0, 0 ) * position + CurrentWorld.WorldObject.position;
	}

	public void ClearSlots()
	{
		m_slots.Clear();
	}

	
	/// <summary>
	/// Called to clear and restart the level.
	/// </summary>
	/// <param name="a_pos">The position to start at.</param>
	/// <param name="a_skipAdvance">Don't try to simply advance within the current world</param>
	public void LoadLevel( CombatPosition a_pos, bool a_skipAdvance = false )
	{
		// Makes sure bundles are loaded, and refreshes the next-enemy rotation each time.
		Init();

		// Leaving a time devourer position drops its instance; at the very start of the run
		// (absolute fight 0 or less) the current world is shown again with the "Fade Out"
		// environment.
		if (m_timeDevourerWorldInstance != null && !a_pos.TimeDevourer)
		{
			UnloadTimeDevourerWorld();
			
			if (CurrentWorld != null && a_pos.AbsoluteFightNumber <= 0)
			{
				CurrentWorld.Show();
				CurrentWorld.SetWorldEnvironment("Fade Out");
			}
		}

        // A hop inside the loaded world is done by rotating; a_skipAdvance forces the full reload
        // below.
        if (!a_skipAdvance && TryAdvanceTo(a_pos))
			return;

		// Full reload: the old slots no longer match, and when a world is on screen the camera
		// fade is waited for before unloading it.
		ClearSlots();

		Position = a_pos;
		WorldLoaded = false;

		if( CurrentWorld != null )
		{
			CheckForCameraTransition();
		}
		else
		{
			LoadLevelInternal();
		}
	}

	/// <summary>
	/// Checks every 0.1 s until the camera's transitions layer is in state "Off", then triggers
	/// "FadeOut" and loads after 1 s. It loads at once when there is no camera animator or no layer
	/// whose name contains "Transitions".
	/// </summary>
	private void CheckForCameraTransition()
	{
		if (Game.instance.IsCurrentCameraAnimatorNull())
		{
			LoadLevelInternal();
			return;
		}

		// Search for the layer with the fade transitions
		int layerIndex = -1;

		int layerCount = Game.instance.GetCurrentCameraLayerCount();

		for( int index = 0; index < layerCount; index++ )
		{
			string name = Game.instance.GetCurrentCameraLayerName( index );
		
			if( name.Contains("Transitions") )
			{
				layerIndex = index;
				break;
			}
		}

		// If no state layer with the FadeOut exists, simply load the next level
		if (layerIndex == -1)
		{
			LoadLevelInternal();
			return;
		}

		AnimatorStateInfo camState = Game.instance.GetCurrentCameraAnimationStateInfo( layerIndex );

		if (!camState.IsName("Off"))
		{	
			// Wait for the camera to finish transitioning
			GameUtils.AddTimer(CheckForCameraTransition, "CheckForCameraTransition", 0.1f);
			return;
		}
		// We're running at 0, start the fade
		else
		{
			Game.instance.SetTriggerOnCurrentCamera( "FadeOut" );

			MonoSingleton<AudioManager>.Instance.FireEvent( "LevelWarpStart" );
			GameUtils.AddTimer(LoadLevelInternal, "LoadLevelInternal", 1.0f);
		}
	}

	private void LoadLevelInternal()
	{
		// Recorded so that OnCurrentWorldLoaded adds the warp-end sound and a 1 s delay only when
		// a world was swapped out.
		m_replacedWorld = false;
		if (CurrentWorld != null)
		{
			m_replacedWorld = true;
			
			// must do this before unloading the world or else we'll
			// unload the never-to-touch-again world twice
			CurrentWorld.ResetCallbacks();

			CurrentWorld.UnloadWorld();

			CurrentWorld = null;
		}

		CheckForWorldPatching();
	}

	/// <summary>
	/// Loads straight away when Position.World is already covered. Otherwise it unlocks bundles
	/// from index m_worldBundles.Count onward until the predicted count covers the world. For
	/// example, with 10 worlds, Position.World 12 and a next bundle of 4, the prediction reaches 14
	/// and only that bundle's code is requested. Codes repeated across refs are requested once.
	/// </summary>
	private void CheckForWorldPatching()
	{
		//patch if we don't have any more cached worlds for this level
		if( Position.World < Worlds.Count )
		{
			LoadCurrentWorld();
			return;
		}

        // count how many worlds we'll have after the next patch
        int predictedWorldsAfterPatch = Worlds.Count;
        List<string> worldBundlesToPatch = new List<string>();
        for( int i = m_worldBundles.Count; i < m_worldBundleRefs.Count; ++i )
        {
            predictedWorldsAfterPatch += m_worldBundleRefs[i].NumberOfWorlds;
            if( !worldBundlesToPatch.Contains( m_worldBundleRefs[i].UnlockCode) )
            {
                worldBundlesToPatch.Add( m_worldBundleRefs[i].UnlockCode );
            }

            // we've patched all our worlds we plan on caching
            if( Position.World < predictedWorldsAfterPatch )
            {
                break;
            }
        }

        EverUnlockManager.EverInstance.Unlock(worldBundlesToPatch.ToArray(),
			new UIPatching.PatchingFinishedEvent(OnWorldBundlePatchingFinished));
	}

    /// <summary>
    /// Rebuilds the world list from the newly available bundles and reapplies the sound before
    /// loading.
    /// </summary>
    void OnWorldBundlePatchingFinished()
    {
        LoadBundles(true);

        LoadCurrentWorld();
    }

    /// <summary>
    /// Subscribes to OnReady before calling LoadWorld, so the handler is in place whenever the
    /// world reports ready.
    /// </summary>
    void LoadCurrentWorld()
    {
        CurrentWorld = Worlds[Position.World];
        CurrentWorld.OnReady += OnCurrentWorldLoaded;
        CurrentWorld.LoadWorld( Position );
	}

	/// <summary>
	/// A world that is no longer current is logged and ignored. When this is called from
	/// TryAdvanceTo, JumpToFight ends the rotation Advance has just started, so the world snaps to
	/// the fight.
	/// </summary>
	void OnCurrentWorldLoaded( World a_world )
	{
		a_world.ResetCallbacks();

		if( CurrentWorld != a_world )
		{
			Logger.LogError(SUBSYSTEM, "Loading sequence broken.");
			return;
		}

        CurrentWorld.Show();
		CurrentWorld.SetWorldEnvironment( "Fade In" );
        
		JumpToFight( Position.WorldFight );
		SetSound( Position );

		if (m_replacedWorld)
		{
			m_replacedWorld = false;
			StopLevelChangeEffect();
			GameUtils.AddTimer(LevelLoadComplete, "LevelLoadComplete", 1.0f);
		}
		else
		{
			LevelLoadComplete();
		}
	}

	private void LevelLoadComplete()
	{
		// Processes the marketing triggers only when the loaded level is the highest one reached.
		if (CombatHelpers.IsCurrentLevelHighest())
			MonoSingleton<MarketingManager>.Instance.ProcessAllDMTriggers();

		WorldLoaded = true;

		if (OnWorldLoaded != null)
			OnWorldLoaded();
	}

	/// <summary>
	/// Position is set before reloading so ReloadWorlds keeps it as the real target.
	/// </summary>
	public void PushWorldProvider( WorldProvider a_provider, CombatPosition a_pos )
	{
        Worlds.AddLayer(a_provider);

        Position = a_pos;
        ReloadWorlds();
    }

    public void PopWorldProvider( CombatPosition a_pos )
	{
        Worlds.PopLayer();

        Position = a_pos;
        ReloadWorlds();
    }

    /// <summary>
    /// Moves a clone of Position forward by 100 fights at a time until its world differs.
    /// TryAdvanceTo then sees different worlds and returns false, so LoadLevel takes the full
    /// reload to the saved position.
    /// </summary>
    public void ReloadWorlds()
	{
        // decide a dummy position for loadLevel to figure if we just advance or restart from the beginning
		CombatPosition curPos = Position;
		Position = curPos.Clone();
        while( Position.World == curPos.World )
        {
            Position.Advance( 100 );
        }

        LoadLevel( curPos, false );
    }

	/// <summary>
	/// One time initialization
	/// </summary>
	private void Init()
	{
        if( Game.instance )
		    m_nextEnemyRotationQuat.eulerAngles = Game.instance.m_NextEnemyRotation;

		if (m_initialized)
			return;

		m_initialized = true;
		
		if (m_WorldTransitionAction != null)
			m_WorldTransitionAction.Initialize(gameObject);
		
		// Batch load the bundles
		LoadBundles( false );
		if( Worlds.Count == 0 )
		{
			return;
		}

		m_GABehavior = gameObject.GetComponent<GameActionBehavior>();
	}

    /// <summary>
    /// Fills only missing bundle entries, then rebuilds the flat world list. For example, bundles
    /// of 3 and 5 worlds give world indices 0 to 2 and 3 to 7, with null entries skipped.
    /// </summary>
    void LoadBundles( bool a_updateSounds )
	{
		// Batch load the bundles
        for( int i = 0; i < m_worldBundleRefs.Count; i++ )
		{
            // Bundles already loaded keep their index; only missing entries are loaded, and a
            // failed load keeps an empty entry and is retried on the next call.
            if( m_worldBundles.Count > i && m_worldBundles[i] != null )
            {
                continue;
            }

            WorldBundle bundle = AssetFactory.Instance().LoadAssetByRef<WorldBundle>(m_worldBundleRefs[i].WorldBundleRef.ID);
			if (!bundle)
			{
				// Adds a null placeholder so later bundles keep their index; an existing null
				// entry simply stays null.
				if( m_worldBundles.Count == i )
					m_worldBundles.Add( null );
				continue;
			}

            // The list length is never below i here, so Insert at i appends.
            if( m_worldBundles.Count > i )
                m_worldBundles[i] = bundle;
            else
                m_worldBundles.Insert( i, bundle ); // the first world created here is the starting world when the game starts
        }

        int totalWorldCount = 0;
        for( int i = 0; i < m_worldBundles.Count; i++ )
        {
            if (m_worldBundles[i] == null)
                continue;
            totalWorldCount += m_worldBundles[i].Worlds.Count;
        }

		// The count includes null entries, so a failed second bundle still triggers this load.
		if( m_worldBundles.Count > 1 )
		{
			m_timeDevourerWorldPrefab = AssetFactory.Instance().LoadAssetByRef<TimeDevourerVisual>(m_timeDevourerWorldRef.ID);
		}

        // combine all worlds in the world bundles
        World[] allWorlds = new World[totalWorldCount]; 
        int worldIndex = 0;
        for( int i = 0; i < m_worldBundles.Count; i++ )
        {
            if (m_worldBundles[i] == null)
                continue;
            for( int j = 0; j < m_worldBundles[i].Worlds.Count; j++ )
            {
                allWorlds[worldIndex] = m_worldBundles[i].Worlds[j];
                worldIndex++;
            }
        }

        if( Worlds == null )
        {
            Worlds = new WorldProviderStack();
        }
        Worlds.SetFirstElement(new WorldProvider(allWorlds));

        if( a_updateSounds )
        {
            ReloadSound();
        }
    }

    /// <summary>
    /// Creates empty positions before Init so Position is not null when LoadLevel first reads it.
    /// </summary>
    void Start()
    {
        m_nextWorldPos = new CombatPosition();
        Position = new CombatPosition();
        Init();
    }

	bool m_initialized;

	#region Update Loop

	void Update()
	{
		UpdateRotation();
	}

	/// <summary>
	/// Zero fights does nothing. Otherwise it replaces Position, drops passed slots, refills the
	/// front when moving back, and starts a timed rotation from the world's current angle.
	/// </summary>
	public void Advance( long a_fightsToAdvance )
	{
		if( a_fightsToAdvance == 0 )
		{
			return;
		}

		m_movingFwd = a_fightsToAdvance > 0;

		// Increment the fight number
		Position = Position.CloneAndAdvance( a_fightsToAdvance );

		while( m_slots.Count > 0 && m_slots.First.Value.Position < Position )
		{
			m_slots.RemoveFirst();
		}

		if( !m_movingFwd )
		{
			RestoreSlots();
		}

		// If the time devourer world is still there, don't update, because the animation will
		// supply the rotation.
		if( m_timeDevourerWorldInstance != null && m_timeDevourerWorldInstance.HasDevourerSpawned )
		{
			if( !m_movingFwd )
			{
				UnloadTimeDevourerWorld();
				ShowCurrentWorld("TD Lose Add");
				
			}
			else
			{
				return;
			}
		}

		RotationStartTime = Time.timeSinceLevelLoad;
		m_startRotationDeg = CurrentWorld.GetRotation();
		m_targetRotationDeg = CurrentWorld.GetFightRotation( Position.WorldFight );
		IsRotating = true;
		
		// A main boss uses the boss duration; absolute fight 0 overrides either choice with the
		// tutorial wedge duration.
		m_activeRotationDuration = Position.MainBoss ? 
			GameClient.Instance.ClientConstants.BossRotationDuration : 
			Game.instance.Combat.NormalDynamicRotationDuration;

		if (Position.AbsoluteFightNumber == 0)
			m_activeRotationDuration = GameClient.Instance.ClientConstants.TutorialWedgeDuration;
		
		// The marketing triggers run again on reaching the first fight of the highest level.
		bool firstFightOfMainLevel = Position.Fight == 0 && CombatHelpers.IsHighestLevel(Position.Level);
		if (firstFightOfMainLevel)
		{
			MonoSingleton<MarketingManager>.Instance.ProcessAllDMTriggers();
		}
	}

    /// <summary>
    /// Called on every frame to controller rotation position.
    /// </summary>
    void UpdateRotation()
    {
        if( !IsRotating )
        {
            return;
        }

        // Lerp the current level (y-axis) degree around.
        // we don't know when the animation will start, so get the activeRotationDuration on the fly

        if( m_activeRotationDuration <= .01f ) // small number escape (instead of zero) for instant animations
        {
            m_activeRotationDuration = Game.instance.Combat.NormalDynamicRotationDuration;
        }

        // convert the time to a float between 0-1 based on the rotation interval
        float t = ( (Time.timeSinceLevelLoad - RotationStartTime) / m_activeRotationDuration);

        if (t >= 1.0f) // done
        {
            t = 1.0f;
            IsRotating = false;

            if (CurrentWorld != null)
            {
                CurrentWorld.StopSkyboxAnim();
            }

            HeroSpeedScaler = 0.0f;
        }
        else // update
        {
            // Lerp and clamp the hero's running
            HeroSpeedScaler = (heroSpeed.Evaluate( t ) / m_activeRotationDuration);

            float skySpeed = HeroSpeedScaler * m_heroSpeedToSkyboxPercent;

            if (CurrentWorld != null)
            {
                CurrentWorld.PlaySkyboxAnim(skySpeed);
            }
            
        }


        // Using eased Hermite curve to set the world rotation
        // Rotation looks "non-skating" when the hero is running

        if (CurrentWorld != null)
        {
            // Plain linear interpolation in degrees, weighted by the eased t.
            CurrentWorld.SetRotation(m_startRotationDeg + (m_targetRotationDeg - m_startRotationDeg) * this.easeInOut.Evaluate(t));
        }
        

		if( m_movingFwd )
		{
			// Moving forward, the first slot is now the current fight and its enemy slides in to
			// the fight spot; bosses are left to ShowBoss.
			if( m_slots.Count > 0 && m_slots.First.Value.Data != null  && !m_slots.First.Value.Data.Fight.Boss)
			{
			
				EnemySlot firstEnemy = m_slots.First.Value;
					
				Vector3 bufferedPos = Vector3.Slerp( firstEnemy.BufferedWorldPos, Game.instance.m_enemyPosition, easeInOut.Evaluate( t ) );
				Vector3 pos			= Vector3.Slerp( firstEnemy.WorldPos, Game.instance.m_enemyPosition, easeInOut.Evaluate( t ) );
				// Blends from the buffered path to the plain path: with 0.15, t = 0.03 gives ratio
				// 0.2, mostly buffered, and from t = 0.15 on it follows the plain path only.
				float ratio = t / m_nextEnemyBufferT;
				
				if( ratio > 1.0f )
				{
					ratio = 1.0f;
				}

				firstEnemy.Data.Enemy.transform.localPosition = (1.0f - ratio) * bufferedPos + ratio * pos;
			
				firstEnemy.Data.Enemy.transform.localRotation = Quaternion.Slerp( m_nextEnemyRotationQuat, m_targetEnemyRotationQuat, easeInOut.Evaluate( t ) );
			}
		}
		else
		{
			// Moving back, the second slot is the fight just left, and its enemy slides out from
			// the fight spot toward its waiting positions.
			if( m_slots.Count > 1 &&				
				m_slots.First.Next.Value.Data != null)
			{
				EnemySlot secondEnemy = m_slots.First.Next.Value;

				Vector3 bufferedPos = Vector3.Slerp( Game.instance.m_enemyPosition, secondEnemy.BufferedWorldPos, easeInOut.Evaluate( t ) );
				Vector3 pos			= Vector3.Slerp( Game.instance.m_enemyPosition, secondEnemy.WorldPos, easeInOut.Evaluate( t ) );
				// The ratio stays 1, the plain path, while t is at or below 0.5; at t = 0.75 it is
				// 0.5, and at t = 1 the enemy ends on its buffered spot.
				float ratio = (1.0f - t) / m_nextEnemyBufferTReverse;

				if( ratio > 1.0f )
				{
					ratio = 1.0f;
				}

				secondEnemy.Data.Enemy.transform.localPosition = (1.0f - ratio) * bufferedPos + ratio * pos;

				secondEnemy.Data.Enemy.transform.localRotation = Quaternion.Slerp( m_targetEnemyRotationQuat, m_nextEnemyRotationQuat, easeInOut.Evaluate( t ) );
			}
		}

		if( !IsRotating && OnRotationComplete != null )
		{
			OnRotationComplete();
		}
	}

    /// <summary>
    /// Acts only when the first slot holds a boss. It snaps the boss to the fight spot and
    /// rotation, starts the devourer for time devourer fights (which creates the pooled instance
    /// through the getter), then plays the spawn.
    /// </summary>
    public void ShowBoss()
    {
		GameScreen.Instance.ShowGameTransitionButtons(false);

        if( m_slots.Count > 0 )
        {
            EnemyData boss = m_slots.First.Value.Data;
            if (boss != null && boss.Fight.Boss)
            {
                boss.Enemy.transform.localPosition = Game.instance.m_enemyPosition;
				boss.Enemy.transform.localRotation = m_targetEnemyRotationQuat;

                if (boss.Fight.TimeDevourer)
                {
                    this.TimeDevourerWorld.TriggerTimeDevourer();
                }

                boss.Fight.Visual.PlaySpawn();
            }
        }
    }

	/// <summary>
	/// Occassionally the fade clip ends after the level/state is loaded - this will reload the sounds.
	/// </summary>
	public void ReloadSound()
	{
		// While a time gate is active, its audio event is replayed instead of the world sound.
		if( Game.instance.Combat != null && Game.instance.Combat.TimeGateActive )
		{
			m_timeGateAudioEvent.Invoke();
			return;
		}

		SetSound( Position );
	}

    /// <summary>
    /// Time devourer positions go to the devourer visual and are skipped when none can be made; all
    /// other positions use the world at a_pos.World. For a main boss, if a boss battle clip is
    /// already playing or the intro can be triggered, the battle loop is queued; otherwise the loop
    /// starts directly.
    /// </summary>
    public void SetSound( CombatPosition a_pos )
    {
        // If it hasn't loaded yet don't register the sound yet
        if( a_pos == null )
        {
            return;
        }

    	if( a_pos.TimeDevourer )
        {
            if( TimeDevourerWorld != null ) // the boss sound will be handled in the visual once the time devourer spawns
            {
                TimeDevourerWorld.SetSound( a_pos );
            }
        }
        else
        {
            Worlds[a_pos.World].SetSound( a_pos ); 
        }

		if (!a_pos.MainBoss)
			return;

		PlaylistController plController = Game.instance.PLController;

		if (plController == null || plController.CurrentPlaylist == null)
        {
            Logger.LogError("PlanetController", "SetSound - Invalid PlaylistController/CurrentPlaylist - CombatPosition - " + a_pos);
			return;
		}

        bool alreadyPlaying = plController.CurrentPlaylistClip.name.Contains("_Boss_Battle");

		if (alreadyPlaying || Game.TriggerClip(plController.CurrentPlaylist.playlistName + "_Boss_Battle_Intro", 0.8f))
			Game.QueueNextClip(plController.CurrentPlaylist.playlistName + "_Boss_Battle");
		else
			Game.TriggerClip(plController.CurrentPlaylist.playlistName + "_Boss_Battle", 0.8f);
	}

	public void ResetCamera()
	{
		if (CurrentWorld)
			CurrentWorld.ResetWorldCamera("Fade In");
	}

	public void HideCurrentWorld()
	{
        CurrentWorld.Hide();
	}

    public void ShowCurrentWorld(string a_camStartState = "Fade In")
    {
		CurrentWorld.Show();
        CurrentWorld.SetWorldEnvironment( a_camStartState );
        CurrentWorld.SetSound( Position );
	}

	/// <summary>
	/// Reads the prefab, which LoadBundles loads only when there is more than one bundle entry.
	/// </summary>
	public World GetTimeDevourerWorld()
	{
		return m_timeDevourerWorldPrefab.World;
    }

	/// <summary>
	/// Returns 0 after logging when any link from the prefab's world to the main boss prefab ID is
	/// missing.
	/// </summary>
	public int GetTimeDevourerEnemyPrefab()
	{
		if (m_timeDevourerWorldPrefab.World == null
			|| m_timeDevourerWorldPrefab.World.WorldBossData == null
			|| m_timeDevourerWorldPrefab.World.WorldBossData.MainBoss == null
            || m_timeDevourerWorldPrefab.World.WorldBossData.MainBoss.prefabID == tid.NULL)
		{
			Logger.LogError(SUBSYSTEM, "GetTimeDevourerEnemyPrefab - Unable to get prefab from time devourer world - " + m_timeDevourerWorldPrefab);
			return 0;
		}

		return m_timeDevourerWorldPrefab.World.WorldBossData.MainBoss.prefabID;
	}

	public World GetWorldForLevel( long a_level )
	{
        return Worlds[CombatHelpers.LevelToWorld(a_level)];
    }

  

    /// <summary>
    /// A short despawn is used only for a non-boss fight at the current position; the extra scale
    /// stays null unless the world turns it on.
    /// </summary>
    private void InitEnemyVisual(FightData a_fight)
    {
        bool shortDespawn = a_fight.Position == Position && !a_fight.Boss;

		float? additionalScale = null;
		if (CurrentWorld.ApplyMobAdditiveScale)
			additionalScale = CurrentWorld.MobAdditiveScale;

        a_fight.Visual.Init(a_fight, shortDespawn, additionalScale);
	}

    /// <summary>
    /// The target is stored now and applied later by SetWorldTransition.
    /// </summary>
    public void InvokeWorldTransition( CombatPosition a_nextPos )
    {
		m_nextWorldPos = a_nextPos;
		WorldTransition = true;
		
		TriggerWorldTransition();
	}

	/// <summary>
	/// Does nothing when there is no action. Otherwise it fades the playlist, hides the buttons,
	/// raises OnTransitionStarted, starts the action, and then clears cached assets and unloads
	/// unused ones.
	/// </summary>
	private void TriggerWorldTransition()
	{
        if ( m_WorldTransitionAction != null )
		{
			if (CurrentWorld != null)
				CurrentWorld.FadeCurrentPLaylist();

			if (GameScreen.Instance != null)
				GameScreen.Instance.ShowGameTransitionButtons(false);
			if(OnTransitionStarted != null)
				OnTransitionStarted();

            m_context = new GameActionContext(
                gameObject,
                m_WorldTransitionAction, null, OnWorldTransitionComplete 
                );

            if( m_GABehavior )
                m_GABehavior.StartAction(m_context, m_WorldTransitionAction.QueueAction );

			// Clear any assets loaded directly to the asset cacher
			MonoSingleton<AssetCacher>.Instance.ClearCache();
			Resources.UnloadUnusedAssets();
		}

	}

	#endregion

	/// <summary>
	/// Applies the stored position and reloads, with a one-time handler on the load that follows.
	/// </summary>
	public void SetWorldTransition( bool a_worldTransition )
	{
		WorldTransition = a_worldTransition;

		if (m_timeDevourerWorldInstance != null)
		{
			UnloadTimeDevourerWorld();
		}
		
		Position = m_nextWorldPos;
		
		OnWorldLoaded += WorldTranslationLoaded;
       
        ReloadWorlds();
    }

	/// <summary>
	/// Together with OnWorldTransitionComplete, this runs the final step once both the action has
	/// finished and the world has loaded, in whichever order they happen.
	/// </summary>
	private void WorldTranslationLoaded()
	{
		OnWorldLoaded -= WorldTranslationLoaded;
   
        if (!WorldTransition)
            OnWorldTransitionActuallyComplete();
    }

	/// <summary>
	/// If the world is still loading, WorldTranslationLoaded finishes the transition later.
	/// </summary>
	private void OnWorldTransitionComplete( GameActionContext a_context )
	{
		WorldTransition = false;   
  
        if (WorldLoaded)
            OnWorldTransitionActuallyComplete();
    }

	private void OnWorldTransitionActuallyComplete()
	{
		if(OnTransitionComplete != null)
			OnTransitionComplete();

		if (GameScreen.Instance != null)
		{
   			GameScreen.Instance.ShowGameTransitionButtons( true );
			GameScreen.Instance.OnLevelReady();
			Game.instance.AttemptMarketingPause(true, true, true);
    }

    }

    //*************************************************************
    // Time Gates 
    //*************************************************************

    [TemplateIDFieldAttribute( typeof( GameObject ), "TimeGate Camera", "Camera to use for TimeGates" )]
	[SerializeField][Header( "Time Gates" )]
    private int m_timeGateCameraID;
    [TemplateIDFieldAttribute( typeof( GameObject ), "TimeGate Open FX", "Open FX to use for TimeGates" )]
	[SerializeField]
    private int m_timeGateOpenFXID;
    [SerializeField][Tooltip("One shot sound to play on FX Open")]
    private GenericSoundGroup m_timeGateOpenSound;
    [SerializeField][Tooltip("One shot sound to play on FX Close")]
    private GenericSoundGroup m_timeGateCloseSound;
    [Tooltip( "Audio Event to play for TimeGates" )][SerializeField]
    private AudioEventSelector m_timeGateAudioEvent;
    [TemplateIDFieldAttribute( typeof( GameObject ), "TimeGate Sound Playlist", "Sounds to load for the TimeGate" )]
	[SerializeField]
    private int m_timeGatePlaylistID;

    /// <summary>
    /// Records that the time gate camera replaced the game camera, so closing resets the
    /// environment.
    /// </summary>
    private bool m_timeGateCameraSet = false;
    /// <summary>
    /// Pairs each playlist Load with exactly one Unload.
    /// </summary>
    private bool m_timeGatePlaylistLoaded = false;

    /// <summary>
    /// Prefabs are cached after their first async load.
    /// </summary>
    private GameObject m_timeGateOpenFXPrefab;
    private GameObject m_timeGateCloseFXPrefab;
    private GameObject m_timeGateCameraPrefab;

    /// <summary>
    /// Live effect instances, destroyed when the gate closes.
    /// </summary>
    private GameObject m_timeGateOpenFX;
    private GameObject m_timeGateCloseFX;

    public void StartTimeGatePortal()
    {
        StartCoroutine( StartTimeGateRoutine() );
    }

    public void CloseTimeGatePortal()
    {
        StartCoroutine( CloseTimeGateRoutine() );
    }

    /// <summary>
    /// Loads the prefabs once, spawns the open effect, and starts the time gate playlist and audio.
    /// It waits 2 s, switches to the gate camera, removes the skybox and applies the camera's
    /// render settings, then hides the world.
    /// </summary>
    IEnumerator StartTimeGateRoutine()
    {
        if( m_timeGateOpenFXPrefab == null )
        {
            yield return StartCoroutine( AssetFactory.Instance().AsyncLoadAsset<GameObject>( m_timeGateOpenFXID, delegate ( object a_object )
            {
                m_timeGateOpenFXPrefab = a_object as GameObject;
            } ) );
        }

        if( m_timeGateCameraPrefab == null )
        {
            yield return StartCoroutine( AssetFactory.Instance().AsyncLoadAsset<GameObject>( m_timeGateCameraID, delegate ( object a_object )
            {
                m_timeGateCameraPrefab = a_object as GameObject;
            } ) );
        }

        m_timeGateOpenFX = Instantiate( m_timeGateOpenFXPrefab );

        m_timeGateOpenSound.Play();

        if( !m_timeGatePlaylistLoaded )
        {
			MonoSingleton<DynamicPlaylistManager>.Instance.Load( m_timeGatePlaylistID );
            m_timeGatePlaylistLoaded = true;
        }

        // stop current world sounds
		// will wait 2 seconds before the camera appear
		MonoSingleton<AudioManager>.Instance.FireEvent( "StopCurrentWorldSounds" );
        m_timeGateAudioEvent.Invoke();

        yield return new WaitForSeconds( 2.0f );
        
        GameObject timeGateCameraObj = Instantiate( m_timeGateCameraPrefab );

        if( timeGateCameraObj != null )
        {
            Camera timeGateCamera = timeGateCameraObj.GetComponent<Camera>();

            if( timeGateCamera != null )
            {
                m_timeGateCameraSet = true;

                Game.instance.SetGameCamera( timeGateCamera );

                CurrentWorld.RemoveSkybox();

                // Must set the environment AFTER the camera is set
                WorldRenderSettings renderSettings = timeGateCamera.GetComponent<WorldRenderSettings>();

                if( renderSettings != null )
                {
                    renderSettings.SetRenderSettings();
                }

            }
        }

        HideCurrentWorld();
    }

    /// <summary>
    /// Shows the world and resets its environment if the gate camera was used. It swaps the open
    /// effect for the close effect, unloads the playlist, restores the world sound, and removes the
    /// close effect after 2 s.
    /// </summary>
    IEnumerator CloseTimeGateRoutine()
    {
        if( m_timeGateCloseFXPrefab == null )
        {
            yield return StartCoroutine( AssetFactory.Instance().AsyncLoadAsset<GameObject>( TIMEGATE_CLOSE_FX_TID, delegate ( object a_object )
            {
                m_timeGateCloseFXPrefab = a_object as GameObject;
            } ) );
        }

        ShowCurrentWorld("Fade In");

        if( m_timeGateCameraSet )
        {
            m_timeGateCameraSet = false;
            
            // Blank string for default camera
            CurrentWorld.SetWorldEnvironment( null );
        }

        if( m_timeGateOpenFX != null )
        {
            DestroyImmediate( m_timeGateOpenFX );
            m_timeGateOpenFX = null;
        }

        m_timeGateCloseFX = Instantiate( m_timeGateCloseFXPrefab );

        m_timeGateCloseSound.Play();

        if( m_timeGatePlaylistLoaded )
        {
			MonoSingleton<DynamicPlaylistManager>.Instance.Unload( m_timeGatePlaylistID );
            m_timeGatePlaylistLoaded = false;
        }

        // restart original sound
        CurrentWorld.SetSound( Position );

        yield return new WaitForSeconds( 2.0f );
        
        if( m_timeGateCloseFX != null )
        {
            DestroyImmediate( m_timeGateCloseFX );
            m_timeGateCloseFX = null;
        }
    }

	bool m_replacedWorld;

    #region TimeGate Gimmicks
    /// <summary>
    /// Works only when the requested world is the one loaded and it can run to the fight; for
    /// example, moving from WorldFight 2 to 5 calls Advance(3).
    /// </summary>
    bool TryAdvanceTo(CombatPosition a_pos)
    {
        // only try if our world is loaded
        if (CurrentWorld == null)
            return false;
    
        if (a_pos.World != Position.World || CurrentWorld.name != Worlds[Position.World].name)
            return false;
    
        if (!CurrentWorld.CanRunToFight(a_pos.WorldFight))
            return false;
    
        Advance(a_pos.WorldFight - Position.WorldFight);
        OnCurrentWorldLoaded(CurrentWorld);
            
        return true;
    }

    void StopLevelChangeEffect()
	{
		MonoSingleton<AudioManager>.Instance.FireEvent( "LevelWarpEnd" );
    }

    /// <summary>
    /// Cancels any running rotation and sets the fight's angle directly.
    /// </summary>
    void JumpToFight( long a_fight )
    {
        if( IsRotating )
        {
            IsRotating = false;
            CurrentWorld.StopSkyboxAnim();
            HeroSpeedScaler = 0.0f;
        }
        CurrentWorld.SetRotation( CurrentWorld.GetFightRotation( a_fight ) );
    }
    #endregion

    #region Time Devourer Management
    /// <summary>
    /// True only while a pooled instance is held.
    /// </summary>
    public bool TimeDevourerWorldLoaded
	{
		get { return m_timeDevourerWorldInstance != null; }
    }

	/// <summary>
	/// Clears the reference, so the TimeDevourerWorld getter creates a fresh instance next time.
	/// </summary>
	private void UnloadTimeDevourerWorld()
	{
		if( m_timeDevourerWorldInstance == null )
		{
			return;
		}

		m_timeDevourerWorldInstance.DespawnDevourer();
		GameClient.Instance.PoolManager.ReturnObject( m_timeDevourerWorldInstance.gameObject );
		m_timeDevourerWorldInstance = null;
    }
    #endregion

    #region Time Warp / World Provider Calls
    public World GetRandomWorld()
	{
        // The int Range excludes its maximum, so the index is between 0 and Count - 1.
        int index = UnityEngine.Random.Range( 0, Worlds.Count );
        return Worlds[index];
    }

    public World GetFirstWorld()
	{
        return Worlds[0];
    }

    public int GetTotalWorldCount()
	{
        return Worlds.Count;
    }

    public World GetWorldAtIndex(int a_index)
	{
        return Worlds[a_index];
    }
    #endregion

    #region helpers & variables
    private const int TIMEGATE_CLOSE_FX_TID = 1303330991; // this is the FX for closing the generic timegate in the world assets! if it is changed, update here.
    /// <summary>
    /// Tag used for this class's error logs.
    /// </summary>
    private static string SUBSYSTEM = "Planet";

    /// <summary>
    /// WorldPos and BufferedWorldPos are where an enemy comes in from on a forward rotation and
    /// goes back to on a backward one; Data is null while the slot is empty.
    /// </summary>
    public class EnemySlot
    {
        public CombatPosition Position { get; set; }
        public Vector3 WorldPos { get; set; }
        public Vector3 BufferedWorldPos { get; set; }
        public EnemyData Data { get; set; }
    }

    /// <summary>
    /// Ties the enemy object to its mob entry and the fight that placed it.
    /// </summary>
    public class EnemyData
    {
        public GameObject Enemy { get; set; }
        public EncounterAsset.Mob MobData { get; set; }
        public FightData Fight { get; set; }
    }
    #endregion
}
