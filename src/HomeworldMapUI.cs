/*
 * Builds and runs the scrollable homeworld map as a single live instance held in a static field.
 * CreateHomeworldMapUI either instantiates the map prefab and calls Init or re-shows a hidden
 * instance. Init lays out tiled backgrounds and alternating left/right PlanetUI objects from the
 * client's map data, then calls Show. Show registers the back-button handler, swaps audio, posts a
 * modal-popup event, refreshes every planet and scrolls toward the first planet not yet saved.
 * Hide reverses these steps, destroys the object and clears the static instance so the next
 * CreateHomeworldMapUI builds a fresh map. A planet counts as saved once the global star total
 * reaches its TotalStarCount.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform.Utility;
using Platform.Logging;
using UnityEngine.UI;

public class HomeworldMapUI : MonoBehaviour
{

    #region Static Variables

    private const int HOMEWORLD_MAP_UI_TID = 1421936840;
    private const string SUBSYSTEM = "HomeworldMapUI";
    /// <summary>
    /// The live map, set in Init and cleared in Hide; CreateHomeworldMapUI and Init both check it
    /// to keep a single map.
    /// </summary>
    private static HomeworldMapUI sm_instance;
    /// <summary>
    /// Anchor point at the parent's centre, applied as both anchorMin and anchorMax of each
    /// background.
    /// </summary>
    private static Vector2 HALF_VECTOR = new Vector2 (0.5f, 0.5f);

    #endregion

    #region Serialized variables

    [Header("UI Components")]
    [SerializeField]
    private ScrollRect m_scrollRect;

    [SerializeField]
    private CullToRect m_mapSectionParent;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "BackgroundPrefab", "Background Prefab")]
    private int m_backgroundPrefabTID;

    [SerializeField]
    private int m_numberOfBackgrounds = 8;

    [SerializeField]
    [TemplateIDField(typeof(PlanetUI), "LeftPlanetPrefab", "Left Planet Prefab")]
    private int m_leftPlanetPrefabTID;

    [TemplateIDField(typeof(PlanetUI), "RightPlanetPrefab", "Right Planet Prefab")]
    [SerializeField]
    private int m_rightPlanetPrefabTID;

    [SerializeField]
    private Transform m_planetParent;

    [SerializeField]
    private Text m_skillPointText;

    /// <summary>
    /// Horizontal offset of planets; left-side planets take this value and right-side planets its
    /// negation.
    /// </summary>
    [SerializeField]
    private int m_startingPlanetXPos;

    [SerializeField]
    private int m_startingPlanetYPos;

    /// <summary>
    /// Vertical step between consecutive planets; planet i sits at m_startingPlanetYPos + i *
    /// m_PlanetYPosSpacing.
    /// </summary>
    [SerializeField]
    private int m_PlanetYPosSpacing;

    /// <summary>
    /// Upper limit for the scroll rect's vertical normalized position, where 1 is the top of the
    /// content; OnScrollValueChanged pulls anything above it back down.
    /// </summary>
    [SerializeField]
    private float m_topScrollClampValue;
    #endregion

    #region Member Variables

    /// <summary>
    /// Planets in map-data order; GetNextUnsavedPlanet and GetMostRecentlySavedPlanet depend on
    /// this order.
    /// </summary>
    private List<PlanetUI> m_planets = new List<PlanetUI>();
    /// <summary>
    /// Set through PlanetOpened; while true the back button leaves the map open.
    /// </summary>
    private bool m_planetOpened;

    #endregion

    #region Properties

    public static HomeworldMapUI Instance { get { return sm_instance; } }
    public ScrollRect ScrollRect { get { return m_scrollRect; } }
    public List<PlanetUI> Planets { get { return m_planets; } }
    public bool IsShowing { get { return gameObject.activeInHierarchy; } }

    #endregion

    /// <summary>
    /// Must run once on a freshly instantiated map before it is used; a second map arriving while
    /// one is live re-shows the existing map and destroys itself instead.
    /// </summary>
    public void Init()
    {
        // clean up old map if it exists
        if(sm_instance != null)
        {
            sm_instance.Show();
            Logger.LogError( SUBSYSTEM, "Instance is not null!" );
            GameObject.Destroy(gameObject);
            return;
        }

        // store static instance
        sm_instance = this;

        // Map data comes from the client constants; its PlanetsData count decides how many planets
        // are built.
        HomeworldMapData mapData = MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData;

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENTER_HOMEWORLD);

        // One prefab is loaded and cloned m_numberOfBackgrounds times; each clone is registered
        // with the cull parent in its culled state and centred at the origin.
        GameObject background = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_backgroundPrefabTID, 1, AssetCacher.FlushMethod.Remove);
        for ( int i = 0; i < m_numberOfBackgrounds; i++ )
        {
            GameObject newBackground = GameObject.Instantiate( background );
            ObjectCullNodeData data = new ObjectCullNodeData( newBackground );
            data.SetCullState( true );
            m_mapSectionParent.AddCullNode(data);

            RectTransform rectTransform = newBackground.transform as RectTransform;
            rectTransform.anchorMax = HALF_VECTOR;
            rectTransform.anchorMin = HALF_VECTOR;
            rectTransform.localPosition = Vector2.zero;
        }

        // Sides alternate by index, starting on the left, and the flag flips even when an
        // instantiate returns null. Example with X 200, Y 100, spacing 400: planet 0 at (200, 100)
        // on the left, planet 1 at (-200, 500) on the right.
        bool leftSide = true;
        PlanetUI leftPlanetPrefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<PlanetUI>(m_leftPlanetPrefabTID, 1, AssetCacher.FlushMethod.Remove);
        PlanetUI rightPlanetPrefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<PlanetUI>(m_rightPlanetPrefabTID, 1, AssetCacher.FlushMethod.Remove);

        for(int i = 0; i < mapData.PlanetsData.Count; i++)
        {
            PlanetUI planetUI = GameObject.Instantiate(leftSide ? leftPlanetPrefab : rightPlanetPrefab);
            if(planetUI != null)
            {
                HomeworldMapData.PlanetData planetData = mapData.PlanetsData[i];

                // SetParent with false keeps the prefab's local values, so the localPosition set
                // next is relative to m_planetParent.
                planetUI.transform.SetParent(m_planetParent, false);
                planetUI.transform.localPosition = new Vector2(leftSide ? m_startingPlanetXPos : -m_startingPlanetXPos, m_startingPlanetYPos + (m_PlanetYPosSpacing * i));
                // PlanetUI.Init registers its event handlers and may create a character portrait;
                // the planet's visuals are only filled in later by UpdateUI from Show.
                planetUI.Init(planetData, leftSide);

                m_planets.Add(planetUI);
            }
            leftSide = !leftSide;
        }

        // Create the popup for the final anomaly planet.
        mapData.CreateFinalAnomalyFX(m_mapSectionParent.transform);

        // always on top
        m_planetParent.SetAsLastSibling();

        // Show also refreshes all planets and starts the centring coroutine, so it must follow the
        // planet loop.
        Show();

        // When the client must shut down, every planet's particle FX is moved off the UI layer.
        if ( MonoSingleton<LoginManager>.Instance.ClientMustShutDown )
        {
            EnableFX( false );
        }
    }

    /// <summary>
    /// Runs from Show; the one-frame wait lets the layout settle so the planet positions used for
    /// centring are current.
    /// </summary>
    private IEnumerator CenterToUnsavedPlanetCR()
    {
        // wait one frame for the content to update
        yield return null;

        PlanetUI unsavedPlanet = GetNextUnsavedPlanet();

        if(unsavedPlanet != null)
        {
            // get the scroll rect to center on the planet.
            RectTransform rectTrans = unsavedPlanet.transform as RectTransform;
            UIUtils.CenterScrollRectToItem(m_scrollRect, rectTrans );
        }
        else
        {
            // No unsaved planets - show the top of the map
            m_scrollRect.verticalNormalizedPosition = 1.0f;
        }
    }

    /// <summary>
    /// Returns the first planet in list order whose TotalStarCount is above the current star total,
    /// or null when every planet is saved or the list is empty. Example: totals 1, 3, 6 with 3
    /// stars returns the planet needing 6.
    /// </summary>
    public PlanetUI GetNextUnsavedPlanet()
    {
        PlanetUI nextPlanet = null;
        long currentStars = GlobalStats.TotalStars.Value;
        for(int i = 0; i < m_planets.Count; i++)
        {
            nextPlanet = m_planets[i];
            if(nextPlanet.PlanetData.TotalStarCount > currentStars)
            {
                // we found our first unsaved planet
                return nextPlanet;
            }
        }

        return null;
    }

    /// <summary>
    /// Scans from the end for the last planet in list order whose TotalStarCount the current stars
    /// cover. A nonzero offset moves from that index, but only to an index above 0 and below Count;
    /// otherwise the found planet is returned. Example: five planets, found at 2, offset 1 returns
    /// index 3; offset -2 gives 0 and returns index 2. Returns null if none is saved.
    /// </summary>
    public PlanetUI GetMostRecentlySavedPlanet(int a_indexOffset = 0)
    {
        PlanetUI nextPlanet = null;
        long currentStars = GlobalStats.TotalStars.Value;
        for(int i = m_planets.Count - 1; i >= 0; i--)
        {
            nextPlanet = m_planets[i];
            if(nextPlanet.PlanetData.TotalStarCount <= currentStars)
            {
                // we found our most recent planet
                if(a_indexOffset != 0)
                {
                    int index = i + a_indexOffset;
                    if ( index < m_planets.Count && index > 0)
                    {
                        return m_planets[index];
                    }
                }

                return nextPlanet;
            }
        }

        return null;
    }

    /// <summary>
    /// Refreshes the skill point label and asks each planet to redraw its saved, next or locked
    /// state against the current star total.
    /// </summary>
    public void UpdateUI()
    {
        if (m_skillPointText != null)
        {
            m_skillPointText.text = MonoSingleton<GameClient>.Instance.CurrentSkillPoints.ToDisplayString();
        }

        for(int i = 0; i < m_planets.Count; i++)
        {
            m_planets[i].UpdatePlanet();
        }
    }

    /// <summary>
    /// The planet handlers take event-style parameters but ignore them, so a null participant and
    /// EVENT_NONE are passed.
    /// </summary>
    public void EnableFX(bool a_enable)
    {
        for(int i = 0; i < m_planets.Count; i++) 
        {
            PlanetUI planet = m_planets[i];
            if(a_enable)
            {
                planet.EnableFX(null, ClickerEvents.EVENT_NONE);
            }
            else
            {
                planet.DisableFX(null, ClickerEvents.EVENT_NONE);
            }
        }
    }
    
    /// <summary>
    /// Only the top edge is limited. Example: with a clamp of 0.95, a scroll to 0.98 is set back to
    /// 0.95, while 0.5 is left alone.
    /// </summary>
    public void OnScrollValueChanged(Vector2 a_position)
    {
        if(m_scrollRect.verticalNormalizedPosition > m_topScrollClampValue)
        {
            m_scrollRect.verticalNormalizedPosition = m_topScrollClampValue; 
        }
    }

    #region Internal

    /// <summary>
    /// Used both for first display and for re-showing a hidden map; it activates the object and
    /// draws it over its siblings before registering input and audio.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        
        // always on top
        transform.SetAsLastSibling();

        Logger.LogStatus( SUBSYSTEM, "Opening homeworld map" );
        // Paired with the UnregisterEvent in Hide, so the back button closes the map only while it
        // is shown.
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);

        MonoSingleton<AudioManager>.Instance.FireEvent("StopCurrentWorldSounds");
        MonoSingleton<AudioManager>.Instance.FireEvent("PlayWorldMap");
        if ( !MonoSingleton<AudioManager>.Instance.MuteMusic )
        {
            // StopBeds fires only when music is not muted.
            MonoSingleton<AudioManager>.Instance.FireEvent( "StopBeds" );
        }

        if(Game.instance != null)
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        }

        UpdateUI();
        StartCoroutine(CenterToUnsavedPlanetCR());
    }

    /// <summary>
    /// Tears the map down completely instead of deactivating it: the object is destroyed and the
    /// static instance cleared, so CreateHomeworldMapUI will build a new map next time.
    /// </summary>
    public void Hide()
    {
        if(Game.instance != null)
        {
            Game.instance.ModalPopupClosed(false);
        }

        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);

        MonoSingleton<AudioManager>.Instance.FireEvent("StopWorldMap");
        if(Game.instance != null)
        {
            Game.instance.Combat.Planet.ReloadSound();
        }

        GameObject.Destroy(gameObject);
        sm_instance = null;
        Logger.LogStatus( SUBSYSTEM, "Closing homeworld map" );

        // Clears the whole AssetCacher cache, not only the assets this map loaded.
        MonoSingleton<AssetCacher>.Instance.ClearCache();

        if(SystemProfile.LowMemory)
        {
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Handler for the back-button close-popup event registered in Show.
    /// </summary>
    private void OnBackButton(EventParticipant a_participant,ClickerEvents a_event)
    {
        if (EverClickerTutorialManager.Instance != null && EverClickerTutorialManager.Instance.TutorialPopupActive())
        {
            // currently in middle of a tutorial - ignore back button
            return;
        }

        if(m_planetOpened)
        {
            // we don't want the back button to close this planet when a planet zoom is open
            return;
        }

        // Marks the back-button event as handled when it carries BackButtonEventData, then closes
        // the map.
        BackButtonEventData eventData = a_participant.GetDataByType<BackButtonEventData>();
        if(eventData != null)
        {
            eventData.Complete = true;
        }

        Hide();
    }

    /// <summary>
    /// Flag read by OnBackButton; it only stores the value and does not change any visuals.
    /// </summary>
    public void PlanetOpened(bool a_open)
    {
        m_planetOpened = a_open;
    }

    /// <summary>
    /// Entry point for opening the map. With no instance it loads and instantiates the prefab and
    /// runs Init; with a hidden instance it calls Show; with an instance already showing it does
    /// nothing.
    /// </summary>
    public static void CreateHomeworldMapUI()
    {
        if(Instance == null)
        {
            // If the prefab fails to load or instantiate, no map is created and Instance stays
            // null.
            HomeworldMapUI mapUI = MonoSingleton<AssetCacher>.Instance.CacheAsset<HomeworldMapUI>(HOMEWORLD_MAP_UI_TID, 1, AssetCacher.FlushMethod.Remove);
            if(mapUI != null)
            {
                HomeworldMapUI newMapUI = GameObject.Instantiate(mapUI);
                if(newMapUI != null)
                {
                    // this puts the map behind the Blinker prefab, but still in front of GameScreen.UIHolder.
                    // trying to put it as a child of UIHolder has problems with our UIPauser.
                    newMapUI.transform.SetParent(GameScreen.Instance.transform.parent, false);
                    newMapUI.Init();
                }
            }
        }
        else if(!Instance.gameObject.activeInHierarchy)
        {
            Instance.Show();
        }
    }

    #endregion
}
