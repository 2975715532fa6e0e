using Platform.Logging;
using Platform.Utility;
using DarkTonic.MasterAudio;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


using Logger = Platform.Logging.Logger;

public class EndOfGameManager : MonoSingleton<EndOfGameManager>
{
    public const string SUBSYSTEM = "EndOfGameManager";
    // Prefab TIDs
    private const int EOGM_TID = 75476900;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Complete Star FX TID")]
    protected int m_completeStarFXTID;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Essence FX TID")]
    protected int m_essenceFXTID;

    [SerializeField]
    [Header("UI")]
    [TemplateIDField(typeof(GameObject), "UI Background Prefab", "Background ui to display throughout the end of game sequence")]
    protected int m_uiBackgroundID;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "UI Star Twinkle Prefab", "UI FX that displays during Star UI screens")]
    protected int m_fxStarTwinkleID;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "UI Reward Confetti Prefab", "Confetti FX that displays during Rewards UI")]
    protected int m_fxConfettiID;

    [Header("Sounds")]
    [SerializeField]
    protected GlobalSoundGroup m_starAppearSound;

    [SerializeField]
    protected GlobalSoundGroup m_starTwinklingSound;

    [SerializeField]
    protected GlobalSoundGroup m_screenCloseSound;

    [SerializeField]
    protected GlobalSoundGroup m_essenceFlowSound;

    [SerializeField]
    protected GlobalSoundGroup m_heroTokenSound;

    [SerializeField]
    protected AudioEventSelector m_audioEventSound;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Sound Playlist", "Sounds to load for this world")]
    protected int m_playlistID;

    // Playback Data
    protected Game.EndOfGameContext m_data;

    // Return value
    protected Action m_callback;

    // Event instances
    protected GameObject m_starFXInstance;                                  // Star FX instance in the skybox
    protected GameObject m_essenceFlowFXInstance;                           // Essence Flow FX instance on the world
    protected GameObject m_uiBackground;                                    // UI for the background of the UI portion
    protected GameObject m_firstWorldWedge;                                 // First world surface, to open up the view
    protected GameObject m_firstWorldSkybox;                                // First world skybox, to open up the view
    protected GameObject m_timeDevourerInstance;                            // Time Devourer that displays at the end of the sequence
    protected GameObject m_starTwinkleFXInstance;                           // FX for when the star achieved or essence acquired is twinkling
    protected GameObject m_confettiFXInstance;                              // FX for when the rewards are being displayed
    protected EndingBackgroundUI m_endingBackgroundUI;                      // UI Background elements
    protected bool m_soundPlaylistLoaded;

    protected List<GameObject> m_tokenInstances = new List<GameObject>();

    // Time related
    [SerializeField]
    protected Vector3 m_timeDevourerPosition = new Vector3(0f, 110f, 10);   // Position of the devourer from the camera

    [SerializeField]
    [Tooltip("Time to wait before creating all the objects. (full screen white)")]
    [Header("Timings")]
    protected float m_dataSetupStartWait = 3f;

    [SerializeField]
    [Tooltip("Remaining time to wait for the full screen camera white to finish")]
    protected float m_dataSetupEndWait = 6.0f;

    [SerializeField]
    protected float m_closeStartWait = 3f;

    [SerializeField]
    protected float m_essenceFlowTotalTime = 10f;                           // Essence FX total time

    [SerializeField]
    protected float m_essenceFlowTokenFirstWaitTime = 0.5f;

    [SerializeField]
    protected float m_essenceFlowTokenTime = 2f;

    [SerializeField]
    protected float m_closeDevourerWait = 5f;                               // Time after seeing the devourer

    [SerializeField]
    protected float m_closeScreenTearWait = 3f;                             // Time taken to do the close screen swipe effect

    [SerializeField]
    protected float m_starTwinklingSoundFadeout = 2f;

    // Public Properties
    public bool EndOfGameAnimationRunning
    {
        get;
        private set;
    }

    private string CloseSequenceRunnableID
    {
        get;
        set;
    }

    private string DataSetupSequenceRunnableID
    {
        get;
        set;
    }

    private string PlayHeroTokenFXRunnableID
    {
        get;
        set;
    }

    private string DisplayStarAcquiredRunnableID
    {
        get;
        set;
    }

    private string DisplayEssenceAcquiredRunnableID
    {
        get;
        set;
    }

    #region MonoSinleton Interface

    /// <summary>
    /// The singleton's GameObject is destroyed on quit as well as at the end of CloseSequence.
    /// </summary>
    protected override bool DestroyGameObjectOnQuit
    {
        get
        {
            return true;
        }
    }

    protected static EndOfGameManager CreateSingleton()
    {
        // Only one manager may exist. A second create attempt logs an error and returns null
        // instead of replacing the current one.
        if (MonoSingleton<EndOfGameManager>.HasInstance)
        {
            Logger.LogError(SUBSYSTEM, "Attempt to CreateFromPrefab when EndOfGameManager already exists");
            return null;
        }

        // Create the singleton
        EndOfGameManager instance = AssetFactory.Instance().InstantiateComponent<EndOfGameManager>(EOGM_TID);
        if (instance == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to create EndOfGameManager using AssetPath - " + EOGM_TID);
            return null;
        }

        return instance;
    }

    private HideFlags GetSingletonHideFlags()
    {
        return HideFlags.None;
    }

    #endregion

    #region Public API

    ////////////////////////////////////////
    // Command related
    ////////////////////////////////////////

    /// <summary>
    /// Start the end of game sequence with the given data
    /// </summary>
    /// <param name="a_endOfGameContext"></param>
    /// <param name="a_callback"></param>
    public void StartSequence(Game.EndOfGameContext a_endOfGameContext, Action a_callback)
    {
        if (a_endOfGameContext == null)
        {
            Logger.LogError(SUBSYSTEM, "StartSequence - Cannot start because EndOfGameContext is null");
            return;
        }

        // Don't allow pause now
        EndOfGameAnimationRunning = true;

        // Cancel existing stuff
        CancelRunnables();

        // Store the data
        m_data = a_endOfGameContext;

        // Store for the callback
        m_callback = a_callback;

        // Start the sequence
        DataSetupSequenceRunnableID = GameUtils.AddRunnable(DataSetupSequence(), "DataSetupSequence", true);
    }

    /// <summary>
    /// Play the end game music
    /// </summary>
    private void PlayEndGameMusic()
    {
        // Load the playlist
        if (!m_soundPlaylistLoaded)
        {
            DynamicPlaylistManager.Instance.Load(m_playlistID);
            m_soundPlaylistLoaded = true;
        }

        // Unload the world music if any
        PlanetController planet;
        // Each world playlist is unloaded only if that world exists, so the end music does not
        // compete with them.
        if (Game.instance != null && Game.instance.Combat != null && Game.instance.Combat.Planet != null)
        {
            planet = Game.instance.Combat.Planet;
            if (planet.CurrentWorld != null)
            {
                planet.CurrentWorld.UnloadWorldPlaylist();
            }

            if (planet.GetTimeDevourerWorld() != null)
            {
                planet.GetTimeDevourerWorld().UnloadWorldPlaylist();
            }
        }

        // Stop all the other sound going on right now
        AudioManager.Instance.FireEvent("StopCurrentWorldSounds");

        // Start playing the music
        m_audioEventSound.Invoke();
        // Invoking the audio event is expected to switch the current playlist. If no playlist is
        // active afterwards, the music is not started.
        PlaylistController playlistController = (Game.instance != null) ? Game.instance.PLController : null;
        if (playlistController == null)
        {
            Logger.LogError(SUBSYSTEM, "There is no active Playlist Controller - " + this);
            return;
        }
        else if (playlistController.CurrentPlaylist == null)
        {
            Logger.LogError(SUBSYSTEM, "Event " + m_audioEventSound.m_eventName + " did not trigger the playlist to change. Ensure MasterAudio has a playlist defined and a Custom Event has been setup to catch " + m_audioEventSound.m_eventName);
            return;
        }

        // Play the playlist
        Game.TriggerClip(playlistController.CurrentPlaylist.playlistName);
        Game.instance.PLController.PlaylistVolume = 1f;

        // Stop any remaining bed sounds
        if (!AudioManager.Instance.MuteMusic)
        {
            AudioManager.Instance.FireEvent("StopBeds");
        }
    }

    /// <summary>
    /// Stop the end game music
    /// </summary>
    private void StopEndGameMusic()
    {
        // Unload the playlist
        if (m_soundPlaylistLoaded)
        {
            DynamicPlaylistManager.Instance.Unload(m_playlistID);
            m_soundPlaylistLoaded = false;
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Change the callback to avoid shutdown pausing
    /// </summary>
    /// <param name="a_callback"></param>
    public void BypassCallbackForShutdownPause(Action a_callback)
    {
        // This replaces whatever callback StartSequence stored. Only the last one set is invoked
        // when CloseSequence ends.
        m_callback = a_callback;
    }

    #endregion

    #region Sequence

    private IEnumerator DataSetupSequence()
    {
        // Wait before starting
        yield return new WaitForSeconds(m_dataSetupStartWait);

        //=================================
        // Start Creating the objects

        // Preload all needed objects
        GameClient.Instance.PoolObject(m_fxStarTwinkleID);
        GameClient.Instance.PoolObject(m_uiBackgroundID);
        GameClient.Instance.PoolObject(m_fxConfettiID);
        GameClient.Instance.PoolObject(m_completeStarFXTID);
        GameClient.Instance.PoolObject(m_essenceFXTID);

        // Preload the valid Tokens
        foreach (HeroTemplateAsset hero in m_data.m_validHeroes)
        {
            // Heroes without a token prefab are skipped here and again in PlayHeroTokenFX, so they
            // never get a token.
            if (hero == null || hero.TokenPrefabID == tid.NULL)
            {
                continue;
            }

            TextureRenderRequester.Instance().IssueTextureRequest(hero.TokenPrefabID);
        }

        // Preload the Hero Unlocked UI, if its unlocked
        NewGameEssenceAcquiredControl.Preload();
        if (m_data.m_heroUnlocked != null)
        {
            NewGameHeroUnlockedControl.Preload(m_data.m_heroUnlocked);
        }
        NewGameRewardsControl.Preload();
        NewGameStarAcquiredControl.Preload();

        // Remove camera effect and destroy World objects
        if (Game.instance != null)
        {
            Game.instance.ToggleDefaultMaskOnCurrentCamera();
            Game.instance.RemoveGameEffects();
        }

        // Create the UI Background
        CreateUIBackground();

        // Wait for the objects to get created
        while (!TextureRenderRequester.Instance().HasCompletedAllRequests)
        {
            yield return null;
        }

        // Remove the Gameplay UI
        if (GameScreen.Instance != null)
        {
            // The gameplay UI is destroyed only once the background and textures are ready, so the
            // screen is never left empty.
            Destroy(GameScreen.Instance.gameObject);
        }

        // Wait before starting the fx animation
        yield return new WaitForSeconds(m_dataSetupEndWait);

        // Trigger the FX, depending on stars
        if (m_data.m_starEarned)
        {
            DisplayStarFXSequence();
        }
        else
        {
            DisplayEssenceFXSequence();
        }

        // Each sequence clears its own id when it finishes, so a later CancelRunnables does not
        // cancel a runnable that has already completed.
        DataSetupSequenceRunnableID = null;
    }

    /// <summary>
    /// This sequence displays the Star Acquired
    /// 1. Create the FX sequence by starting from the lower left of the screen
    /// 2. Wait for the nebula to appeal
    /// 3. Fade the background back in and display the star acquired
    /// </summary>
    /// <param name="a_completeCallback"></param>
    /// <returns></returns>
    private IEnumerator PlayStarSequence(Action a_completeCallback)
    {
        // Create the entry FX
        CreateNebulaEntryFX();
        m_starAppearSound.Play();

        // Need to delay spawn the star fx
        CreateStarWorldFX();

        // Wait for the nebula expansion to finish
        yield return new WaitForSeconds(2.0f);

        // Remove the star fx
        RemoveStarWorldFX();

        // Display the UI for this screen
        DisplayUIBackground();

        // call the callback to start the next screen
        if (a_completeCallback != null)
        {
            a_completeCallback();
        }

        DisplayStarAcquiredRunnableID = null;
    }

    /// <summary>
    /// This sequence displays the Essence Acquired
    /// 1. Remove the Background
    /// 2. Play the essence fx through the world
    /// 3. Once done, Bring back the Background
    /// </summary>
    /// <param name="a_completeCallback"></param>
    /// <returns></returns>
    private IEnumerator PlayEssenceSequence(Action a_completeCallback)
    {
        // Remove the UI as we do the FX
        CloseUIBackground();

        // Needed to wait just a bit for the background to close
        yield return new WaitForSeconds(0.5f);

        // Display the effect
        CreateEssenceWorldFX();

        // Display the tokens
        PlayHeroTokenFXRunnableID = GameUtils.AddRunnable(PlayHeroTokenFX(), "PlayHeroTokenFX", true);

        // Wait till the full time has passed
        yield return new WaitForSeconds(m_essenceFlowTotalTime);

        // Remove the End sequence object
        RemoveEssenceWorldFX();
        // The token list is cleared after destroying, so repeated calls never touch already
        // destroyed instances.
        RemoveHeroTokenFx();

        // Display the UI for this screen
        DisplayUIBackground();

        // call the callback to start the next screen
        if (a_completeCallback != null)
        {
            a_completeCallback();
        }

        DisplayEssenceAcquiredRunnableID = null;
    }

    /// <summary>
    /// This sequence closes the application sort of
    /// 1. Motion back time by showing a time devourer
    /// 2. Show the first zone again with a fast forward fx pass
    /// 3. Ending Fade Sequence
    /// 4. Call the callback to finish the close of application
    /// </summary>
    /// <returns></returns>
    private IEnumerator CloseSequence()
    {
        //=================================
        // Start Playing the objects
        // Wait before returning home
        yield return new WaitForSeconds(m_closeStartWait);

        // Display the time devourer
        DisplayTimeDevourer();

        // Wait for him to linger
        yield return new WaitForSeconds(m_closeDevourerWait);

        // Prepare the first world to lerp out
        SetupCloseWorld(true, true);

        // Actually start the screen turning around
        StartScreenClose();

        // Wait for the screen ending effect to finish, but factor in the next screens load time
        yield return new WaitForSeconds(m_closeScreenTearWait - 0.75f);

        // Display a loading screen to cover the final load and hides any transitions
        LoadingScreen.CreateLoadingScreen();

        // Do a wait for the full close animation
        yield return new WaitForSeconds(0.75f);

        //=================================
        // Remove the things stacked up

        // Remove the time devourer
        RemoveTimeDevourer();

        // Remove the close world
        RemoveCloseWorld();

        // Stop and remove the star twinkles
        RemoveStarTwinkleFX();

        // Stop and remove the reward confetti
        RemoveRewardConfettiFX();

        // Remove UI instances
        RemoveUIBackground();

        // Remove the end music
        StopEndGameMusic();

        // Done
        CloseSequenceRunnableID = null;

        // Can pause now
        EndOfGameAnimationRunning = false;

        // Trigger the callback method
        if (m_callback != null)
        {
            m_callback();
        }

        // Don't leave any events in the world
        Destroy(gameObject);
    }

    #endregion

    #region Effects Helper Methods

    private void DisplayStarFXSequence()
    {
        DisplayStarAcquiredRunnableID = GameUtils.AddRunnable(PlayStarSequence(DisplayStarAcquired), "DisplayStarAcquired", true);
    }

    private void DisplayEssenceFXSequence()
    {
        DisplayEssenceAcquiredRunnableID = GameUtils.AddRunnable(PlayEssenceSequence(DisplayEssenceAcquired), "DisplayEssenceAcquired", true);
    }

    /// <summary>
    /// We take the time devourer from the game, but use it for the presentation time
    /// </summary>
    private void DisplayTimeDevourer()
    {
        // Verify the prefab TID
        int timeDevPrefabID = GameClient.Instance.PlanetController.GetTimeDevourerEnemyPrefab();
        if (tid.IsNull(timeDevPrefabID))
        {
            Logger.LogError(SUBSYSTEM, "DisplayTimeDevourer - TimeDevPrefabID is null!");
            return;
        }

        // Verify a valid prefab
        GameObject timeDevourerPrefab = AssetCacher.Instance.CacheAsset<GameObject>(timeDevPrefabID);
        if (timeDevourerPrefab == null)
        {
            Logger.LogError(SUBSYSTEM, "DisplayTimeDevourer - Cannot load TimeDevPrefab using ID - " + timeDevPrefabID);
            return;
        }

        // Create the prefab instance
        m_timeDevourerInstance = Instantiate(timeDevourerPrefab, m_timeDevourerPosition, Quaternion.identity) as GameObject;
        if (m_timeDevourerInstance == null)
        {
            Logger.LogError(SUBSYSTEM, "DisplayTimeDevourer - Unable to create TimeDevourer using prefab - " + timeDevourerPrefab);
            return;
        }

        // Make sure the appropriate layers are set
        m_timeDevourerInstance.SetActive(true);
        // The layer is applied to every child, so the whole devourer renders with the Devourer
        // layer.
        m_timeDevourerInstance.SetLayerRecursive(LayerMask.NameToLayer("Devourer"));

        // Play the animation, located on the controller
        EnemyVisual enemyVisual = m_timeDevourerInstance.GetComponent<EnemyVisual>();
        if (enemyVisual == null)
        {
            Logger.LogError(SUBSYSTEM, "No EnemyVisual found on the time devourer. - " + m_timeDevourerInstance);
        }
        else
        {
            enemyVisual.PlayRandomRespawn();
            // The respawn animation is started first. The visual component is then turned off so
            // its own logic does not drive the devourer during the presentation.
            enemyVisual.enabled = false;
        }
        GameObjectEnabler gameObjectEnabler = m_timeDevourerInstance.GetComponent<GameObjectEnabler>();
        if (gameObjectEnabler == null)
        {
            Logger.LogError(SUBSYSTEM, "No GameObjectEnabler found on the time devourer. Needed to turn off effects. - " + m_timeDevourerInstance);
        }
        else
        {
            // This turns off the effects the GameObjectEnabler controls, leaving only the body and
            // animation.
            gameObjectEnabler.Disable();
        }
    }

    private void RemoveTimeDevourer()
    {
        if (m_timeDevourerInstance != null)
        {
            Destroy(m_timeDevourerInstance);
        }
    }

    private void SetupCloseWorld(bool a_createWedge, bool a_createSkybox)
    {
        World firstWorld = GameClient.Instance.PlanetController.GetFirstWorld();
        // The variant data is loaded on demand, since the wedge and skybox below read from it.
        if (!firstWorld.WorldVariantLoaded)
        {
            firstWorld.LoadWorldVariantData();
        }

        if (a_createWedge)
        {
            // Only the first sorted wedge and the skybox for wedge 0 are built, to show the
            // opening zone.
            WedgeDataSet.WedgeDataObject wedgeDataObject = firstWorld.WorldVariant.WedgeSet.SortedWedgePrefabs[0];
            m_firstWorldWedge = AssetFactory.Instance().InstantiateAsset(wedgeDataObject.WedgePrefabID);
            m_firstWorldWedge.transform.localRotation = Quaternion.Euler(40f, 0f, 0f); // This is the standard starter angle
        }

        if (a_createSkybox)
        {
            GameObject skyboxPrefab = firstWorld.WorldVariant.GetSkyboxForWedge(0);
            m_firstWorldSkybox = GameObject.Instantiate(skyboxPrefab);
            Animator skyboxAnimator = m_firstWorldSkybox.GetComponent<Animator>();
            // The skybox animator is turned off so the skybox stays still during the close.
            skyboxAnimator.enabled = false;
        }
    }

    private void RemoveCloseWorld()
    {
        if (m_firstWorldWedge != null)
        {
            Destroy(m_firstWorldWedge);
            m_firstWorldWedge = null;
        }
        if (m_firstWorldSkybox != null)
        {
            Destroy(m_firstWorldSkybox);
            m_firstWorldSkybox = null;
        }
    }

    private void StartScreenClose()
    {
        // Verify the instance
        if (Game.instance == null || Game.instance.Combat == null || Game.instance.Combat.Planet == null)
        {
            Logger.LogError(SUBSYSTEM, "Cannot Play Screen Close - Unable to get PlanetController");
            return;
        }

        // Make the devourer go away now
        Game.instance.Combat.Planet.TimeDevourerWorld.DevourerEnd();

        // Play the sound
        m_screenCloseSound.Play();
    }

    private void CreateNebulaEntryFX()
    {
        // Verify the instance and also the skybox
        if (Game.instance == null || Game.instance.currentSkybox == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to Play EntryFX because skybox is null");
            return;
        }

        // Get the asset using a name
        string nebulaEffectName = "fx_endGame_nebulaEntry_01";
        // The nebula effect already exists inside the current skybox and is found by name. It is
        // only switched on here, not created.
        Transform effectTransform = Game.instance.currentSkybox.GetComponentWithName<Transform>(nebulaEffectName);
        if (effectTransform == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to get EntryFX object by name - " + nebulaEffectName);
            return;
        }

        // Make it active to start sequence
        effectTransform.gameObject.SetActive(true);
    }

    // Can't pool since active for some reason will break the sequence
    private void CreateStarWorldFX()
    {
        // The field is cleared first, so a failed instantiate leaves null rather than an older
        // instance.
        m_starFXInstance = null;
        m_starFXInstance = MonoSingleton<AssetCacher>.Instance.InstantiateGameObject(m_completeStarFXTID);
        if (m_starFXInstance == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to CreateStarWorldFX using fxPrefab - " + m_completeStarFXTID);
            return;
        }
    }

    private void RemoveStarWorldFX()
    {
        if (m_starFXInstance != null)
        {
            Destroy(m_starFXInstance);
            m_starFXInstance = null;
        }
    }

    // Can't pool since active for some reason will break the sequence
    private void CreateEssenceWorldFX()
    {
        // The field is cleared first, so a failed instantiate leaves null. The flow sound then
        // never plays.
        m_essenceFlowFXInstance = null;
        m_essenceFlowFXInstance = MonoSingleton<AssetCacher>.Instance.InstantiateGameObject(m_essenceFXTID);
        if (m_essenceFlowFXInstance == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to CreateEssenceWorldFX using fxPrefab - " + m_essenceFXTID);
            return;
        }
        m_essenceFlowSound.Play();
    }

    private void RemoveEssenceWorldFX()
    {
        if (m_essenceFlowFXInstance != null)
        {
            Destroy(m_essenceFlowFXInstance);
            m_essenceFlowFXInstance = null;
        }
    }

    /// <summary>
    /// Animate the tokens from this world into the world
    /// </summary>
    /// <returns></returns>
    private IEnumerator PlayHeroTokenFX()
    {
        float timeBetweenTokens = 1f;
        if (m_data.m_validHeroes.Count > 0)
        {
            // Spread the tokens over the part of the essence flow left after the first wait and
            // after the last token's own flight time. The available time never goes below 1s. With
            // the defaults, 10 - 0.5 - 2 = 7.5s, so 5 heroes arrive 1.5s apart. With no heroes,
            // the loop never runs and the 1s default is only logged.
            float availableTokenTime = Mathf.Max(m_essenceFlowTotalTime - m_essenceFlowTokenFirstWaitTime - m_essenceFlowTokenTime, 1f);
            timeBetweenTokens = availableTokenTime / m_data.m_validHeroes.Count;
        }

        Logger.LogStatus(SUBSYSTEM, string.Format("PlayHeroTokenFX - TotalValidHeroes[{0}] TimeBetweenTokens[{1}]", m_data.m_validHeroes.Count, timeBetweenTokens));

        // Wait a time for the rings to move closer inwards before moving towards them
        yield return new WaitForSeconds(m_essenceFlowTokenFirstWaitTime);

        for (int i = 0; i < m_data.m_validHeroes.Count; i++)
        {
            HeroTemplateAsset hero = m_data.m_validHeroes[i];
            if (hero == null || hero.TokenPrefabID == tid.NULL)
            {
                continue;
            }

            GameObject tokenInstance = GameClient.Instance.PoolManager.RequestObject(hero.TokenPrefabID, null);
            if (tokenInstance == null)
            {
                Logger.LogError(SUBSYSTEM, "PlayHeroTokenFX - Unable to create TokenFX using prefabID - " + hero.TokenPrefabID);
            }
            else
            {
                m_tokenInstances.Add(tokenInstance);
                m_heroTokenSound.Play();
                // The delay follows only a token that was actually spawned. Skipped or failed
                // heroes take no time, so later tokens move up instead of leaving a gap.
                yield return new WaitForSeconds(timeBetweenTokens);
            }
        }

        // Done
        PlayHeroTokenFXRunnableID = null;
    }

    private void RemoveHeroTokenFx()
    {
        if (m_tokenInstances != null)
        {
            for (int i = 0; i < m_tokenInstances.Count; i++)
            {
                GameObject tokenInstance = m_tokenInstances[i];
                if (tokenInstance != null)
                {
                    Destroy(tokenInstance);
                }
            }
            m_tokenInstances.Clear();
        }
    }

    private void CreateUIBackground()
    {
        // We can start the animation now
        m_uiBackground = GameClient.Instance.PoolManager.RequestObject(m_uiBackgroundID, null);
        if (m_uiBackground == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to create EndOfGame rewards background with id - " + m_uiBackgroundID);
            return;
        }
        m_endingBackgroundUI = m_uiBackground.GetComponent<EndingBackgroundUI>();

        // Parent this to the canvas.
        Transform parent;
        if (Game.instance != null && Game.instance.uiManager != null)
        {
            parent = Game.instance.uiManager.Canvas.transform;
        }
        else
        {
            // Without a UI manager, the first Canvas in the scene is used as the parent.
            parent = (FindObjectOfType(typeof(Canvas)) as Canvas).transform; // for endgamemanager prefabbed in scene
        }

        // The local transform is kept, then centred on the canvas.
        m_uiBackground.transform.SetParent(parent, false);
        m_uiBackground.transform.localPosition = Vector3.zero;
    }

    private void DisplayUIBackground()
    {
        if (m_uiBackground == null)
        {
            return;
        }
        Animator uiBackgroundAnimator = m_uiBackground.GetComponentInChildren<Animator>();
        if (uiBackgroundAnimator != null)
        {
            uiBackgroundAnimator.SetTrigger("Open");
        }
    }

    private void CloseUIBackground()
    {
        if (m_uiBackground == null)
        {
            return;
        }

        Animator uiBackgroundAnimator = m_uiBackground.GetComponentInChildren<Animator>();
        if (uiBackgroundAnimator != null)
        {
            uiBackgroundAnimator.SetTrigger("Close");
        }
    }

    private void RemoveUIBackground()
    {
        if (m_uiBackground != null)
        {
            Destroy(m_uiBackground);
            m_uiBackground = null;
        }
    }

    /// <summary>
    /// Calling this again while an instance exists does nothing, so one twinkle effect and sound
    /// plays at a time.
    /// </summary>
    public void CreateStarTwinkleFX()
    {
        // Already exists
        if (m_starTwinkleFXInstance != null)
        {
            return;
        }

        // Create the twinkle effect
        m_starTwinkleFXInstance = GameClient.Instance.PoolManager.RequestObject(m_fxStarTwinkleID, null);

        if (m_starTwinkleFXInstance == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to create EndOfGame Star Twinkle FX with id - " + m_fxStarTwinkleID);
            return;
        }

        // Parent this to the canvas.
        Transform parent;
        if (Game.instance != null && Game.instance.uiManager != null)
        {
            parent = Game.instance.uiManager.Canvas.transform;
        }
        else
        {
            parent = (FindObjectOfType(typeof(Canvas)) as Canvas).transform; // for endgamemanager prefabbed in scene
        }
        EverUIUtils.SetParent(m_starTwinkleFXInstance.GetComponent<RectTransform>(), parent);

        // Play sound
        m_starTwinklingSound.Play(this);
    }

    public void StopStarTwinkleFX()
    {
        // Already doesn't exist for some reason
        if (m_starTwinkleFXInstance != null)
        {
            ParticleSystem[] particleSystems = m_starTwinkleFXInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                if (particleSystem != null)
                {
                    particleSystem.Stop();
                }
            }
        }

        // Stop sound
        m_starTwinklingSound.Stop(this, m_starTwinklingSoundFadeout);
    }

    private void RemoveStarTwinkleFX()
    {
        if (m_starTwinkleFXInstance != null)
        {
            Destroy(m_starTwinkleFXInstance);
            m_starTwinkleFXInstance = null;
        }
    }

    public void CreateRewardConfettiFX()
    {
        // Already exists
        if (m_confettiFXInstance != null)
        {
            return;
        }

        // Create the confetti effect
        m_confettiFXInstance = GameClient.Instance.PoolManager.RequestObject(m_fxConfettiID, null);

        if (m_confettiFXInstance == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to create EndOfGame Confetti FX with id - " + m_fxConfettiID);
            return;
        }

        // Parent this to the canvas.
        Transform parent;
        if (Game.instance != null && Game.instance.uiManager != null)
        {
            parent = Game.instance.uiManager.Canvas.transform;
        }
        else
        {
            parent = (FindObjectOfType(typeof(Canvas)) as Canvas).transform; // for endgamemanager prefabbed in scene
        }
        EverUIUtils.SetParent(m_confettiFXInstance.GetComponent<RectTransform>(), parent);

        // Play sound
        m_starTwinklingSound.Play(this);
    }

    public void StopRewardConfettiFX()
    {
        // Already doesn't exist for some reason
        if (m_confettiFXInstance != null)
        {
            ParticleSystem[] particleSystems = m_confettiFXInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                if (particleSystem != null)
                {
                    particleSystem.Stop();
                }
            }
        }

        // Stop sound
        m_starTwinklingSound.Stop(this, m_starTwinklingSoundFadeout);
    }

    private void RemoveRewardConfettiFX()
    {
        if (m_confettiFXInstance != null)
        {
            Destroy(m_confettiFXInstance);
            m_confettiFXInstance = null;
        }
    }

    #endregion

    #region Web Service Method Transition

    /// <summary>
    /// Cancel the states of the runnable to avoid interference with other states
    /// </summary>
    private void CancelRunnables()
    {
        // Closing ending sequence runnable
        if (!string.IsNullOrEmpty(CloseSequenceRunnableID))
        {
            Runnable.Cancel(CloseSequenceRunnableID);
        }
        CloseSequenceRunnableID = null;

        // Close world runnable
        if (!string.IsNullOrEmpty(DataSetupSequenceRunnableID))
        {
            Runnable.Cancel(DataSetupSequenceRunnableID);
        }
        DataSetupSequenceRunnableID = null;

        // Heroes needing tokens runnable
        if (!string.IsNullOrEmpty(PlayHeroTokenFXRunnableID))
        {
            Runnable.Cancel(PlayHeroTokenFXRunnableID);
        }
        PlayHeroTokenFXRunnableID = null;

        // Star Acquired runnable
        if (!string.IsNullOrEmpty(DisplayStarAcquiredRunnableID))
        {
            Runnable.Cancel(DisplayStarAcquiredRunnableID);
        }
        DisplayStarAcquiredRunnableID = null;

        // Essence Acquired runnable
        if (!string.IsNullOrEmpty(DisplayEssenceAcquiredRunnableID))
        {
            Runnable.Cancel(DisplayEssenceAcquiredRunnableID);
        }
        DisplayEssenceAcquiredRunnableID = null;
    }

    ////////////////////////////////////////
    // Canvas UI
    ////////////////////////////////////////

    private void DisplayStarAcquired()
    {
        CreateStarTwinkleFX();

        // The star screen receives 1 or 0 stars earned, never more, along with the running total.
        long starsEarned = (m_data.m_starEarned) ? 1 : 0;
        NewGameStarAcquiredControl.DisplayStarAcquired(starsEarned, m_data.m_totalStars, HandleStarAcquiredClosed);
    }

    private void HandleStarAcquiredClosed()
    {
        CloseUIBackground();

        // Special Case - handle zodiac rewards with hero
        if (m_data.m_currentZodiac != null && m_data.m_currentZodiacStars >= m_data.m_currentZodiac.StarAmount && m_data.m_currentZodiac.ZodiacTypeReward == Zodiac.ZodiacType.Hero)
        {
            DisplayHeroUnlocked();
        }
        else
        {
            StartEssenceFXSequence();
        }
    }

    private void DisplayHeroUnlocked()
    {
        HeroInstance hero = GameClient.Instance.GetHeroInstanceByTID(m_data.m_heroUnlocked.TID);
        // The hero-unlock screen hands on to StartEssenceFXSequence when it closes, so both
        // branches of HandleStarAcquiredClosed rejoin in the same place.
        NewGameHeroUnlockedControl.DisplayHeroUnlock(hero, StartEssenceFXSequence);
    }

    private void StartEssenceFXSequence()
    {
        StopStarTwinkleFX();

        // This stays null when the background failed to spawn or lacks EndingBackgroundUI. The
        // planet calls are then skipped.
        if (m_endingBackgroundUI != null)
        {
            // The planet is shown for exactly as long as the essence flow lasts, so both end
            // together.
            m_endingBackgroundUI.ShowPlanet(m_essenceFlowTotalTime);
        }

        DisplayEssenceFXSequence();
    }

    private void DisplayEssenceAcquired()
    {
        if (m_endingBackgroundUI != null)
        {
            // The planet is hidden before the essence screen opens, since that screen uses the
            // background again.
            m_endingBackgroundUI.HidePlanet();
        }

        NewGameEssenceAcquiredControl.DisplayEssenceAcquired(m_data.m_essenceCompleteReward, m_data.m_totalEssence, HandleEssenceAcquiredClosed);
    }

    private void HandleEssenceAcquiredClosed()
    {
        DisplayRewards();
    }

    private void DisplayRewards()
    {
        CreateRewardConfettiFX();

        NewGameRewardsControl.DisplayRewards(m_data.m_starEarned, m_data.m_essenceCompleteReward, m_data.m_skillPointsCompleteReward, m_data.m_guildPointsCompleteReward, m_data.m_heroUnlocked, m_data.m_firstGameCompletion, m_data.m_itemsToReward, HandleRewardsClosed);
    }

    private void HandleRewardsClosed()
    {
        // The background closes before the close sequence's first wait, so the devourer appears on
        // an empty screen.
        CloseUIBackground();

        // Start the close sequence
        CloseSequenceRunnableID = GameUtils.AddRunnable(CloseSequence(), "CloseSequence", true);
    }

    #endregion
}
