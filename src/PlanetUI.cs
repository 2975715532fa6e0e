/*
 * Draws and updates one planet on the homeworld map, placed and initialised by HomeworldMapUI.
 * Each planet is compared with the global star total in one of three states: saved, next to save,
 * or locked. UpdatePlanet picks sprites, sizes, material, frame, sockets and FX for that state.
 * Hero unlocks are matched by adding up zodiac StarAmount values in order until the sum equals the
 * planet's TotalStarCount. Init registers handlers for the open/close-planet events and OnDestroy
 * removes them; these handlers move the FX objects between the UI and Default layers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class PlanetUI : MonoBehaviour
{
    #region Static Variables

    private const string SUBSYSTEM = "PlanetUI";
    private const string SLASH = "/";

    #endregion
    #region Serialized Variables

    [SerializeField]
    private Vector2 m_lockedPlanetSize = new Vector2(300f, 300f);

    [SerializeField]
    private Vector2 m_unlockedPlanetSize = new Vector2(500f, 500f);

    [Header("UI Components")]
    [SerializeField]
    private Image m_planetImage;

    [SerializeField]
    private GameObject m_planetFrame;

    [SerializeField]
    private GameObject m_currentPlanetFXObject;

    [SerializeField]
    private GameObject m_savedPlanetFXObject;

    [SerializeField]
    [Tooltip("Fx to play only once when the planet has just been saved")]
    private GameObject m_recentlySavedPlanetFXObject;

    [SerializeField]
    private Animator m_animator;

    /// <summary>
    /// Entry i is shown when the saved planet's hero has skill i active; each entry's parent acts
    /// as the socket background.
    /// </summary>
    [SerializeField]
    private List<GameObject> m_socketSlotImages = new List<GameObject>();

    [SerializeField]
    private LocalizedText m_unlockAmountText;

    [SerializeField]
    private SpecificSoundGroup m_restorationSound;

    [SerializeField]
    private SpecificSoundGroup m_planetSelectedSound;

    #endregion

    #region Member Variables

    private HomeworldMapData.PlanetData m_planetData;
    private HeroTemplateAsset m_heroTemplate;
    private PlanetCharacterUI m_characterUI;
    /// <summary>
    /// Created lazily by UpdatePlanet the first time the tornado FX is needed, then only toggled.
    /// </summary>
    private GameObject m_blockedPlanetFX;

    #endregion

    #region Properties

    public HomeworldMapData.PlanetData PlanetData { get { return m_planetData; } }
    public HeroTemplateAsset HeroTemplate { get { return m_heroTemplate; } }
    public PlanetCharacterUI CharacterUI { get { return m_characterUI; } }
    /// <summary>
    /// True once the global star total reaches this planet's TotalStarCount; for example, a planet
    /// needing 6 is saved at 6 stars or more.
    /// </summary>
    public bool IsSaved { get { return m_planetData.TotalStarCount <= GlobalStats.TotalStars.Value; } }
    /// <summary>
    /// Running sum of zodiac StarAmount values; true if any prefix sum equals this planet's
    /// TotalStarCount. Example: amounts 3 and 5 give sums 3 and 8, so only planets needing 3 or 8
    /// stars qualify.
    /// </summary>
    public bool HasUnlockableHero
    {
        get
        {
            int totalStarCount = 0;
            for(int i = 0; i < Game.instance.ZodiacProgression.Zodiacs.Count; i++)
            {
                Zodiac zodiac = Game.instance.ZodiacProgression.Zodiacs[i];
                totalStarCount += zodiac.StarAmount;
                if(totalStarCount == m_planetData.TotalStarCount)
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Uses the same prefix-sum match as HasUnlockableHero and loads the matched zodiac's hero
    /// template; null when no sum matches.
    /// </summary>
    public HeroTemplateAsset UnlockableHero
    {
        get
        {
            int totalStarCount = 0;
            for(int i = 0; i < Game.instance.ZodiacProgression.Zodiacs.Count; i++)
            {
                Zodiac zodiac = Game.instance.ZodiacProgression.Zodiacs[i];
                totalStarCount += zodiac.StarAmount;
                if(totalStarCount == m_planetData.TotalStarCount)
                {
                    HeroTemplateAsset heroAsset = MonoSingleton<AssetCacher>.Instance.CacheAsset<HeroTemplateAsset>(zodiac.HeroTemplateID, 1, AssetCacher.FlushMethod.Remove);
                    return heroAsset;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// True when this planet needs more than one star beyond the previous planet. Example: previous
    /// 4 and this 7 gives a gap of 3, so true. Always false for the first planet.
    /// </summary>
    public bool RequiresMultipleStars
    {
        get
        {
            bool hasMultipleStars = false;
            HomeworldMapData.PlanetData previousPlanet = GetPreviousPlanet();
            if (previousPlanet != null)
            {
                int prevTotalStarCount = previousPlanet.TotalStarCount;
                hasMultipleStars = m_planetData.TotalStarCount - prevTotalStarCount > 1;
            }

            return hasMultipleStars;
        }
    }

    #endregion

    /// <summary>
    /// The event handlers are registered before any data is set; the hero template loaded here is
    /// what UpdatePlanet requires before it draws anything.
    /// </summary>
    public void Init(HomeworldMapData.PlanetData a_data, bool a_leftSide)
    {
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_OPEN_PLANET, DisableFX);
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CLOSE_PLANET, EnableFX);

        m_planetData = a_data;
        m_heroTemplate = MonoSingleton<AssetCacher>.Instance.CacheAsset<HeroTemplateAsset>(m_planetData.HeroTemplateTID, 1, AssetCacher.FlushMethod.Remove);

        if ( HasUnlockableHero)
        {
            m_characterUI = PlanetCharacterUI.CreatePlanetCharacterUI( this, a_leftSide );

            // if we're on the left side, reverse the position x offset
            if(a_leftSide)
            {
                RectTransform rectTrans = m_characterUI.transform as RectTransform;
                // The prefab's horizontal offset is negated so that left-side planets place the
                // portrait on the opposite side.
                rectTrans.anchoredPosition = new Vector2( rectTrans.anchoredPosition.x * -1, rectTrans.anchoredPosition.y);
            }
        }

        gameObject.name = "Planet_" + m_heroTemplate.DebugName;
        if(m_planetImage != null)
        {
            m_planetImage.gameObject.name = "PlanetImage_" + m_heroTemplate.DebugName;
        }
    }

    public void OnDestroy()
    {
        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_OPEN_PLANET, DisableFX);
        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CLOSE_PLANET, EnableFX);
    }

    /// <summary>
    /// Redraws everything from current star totals and is called for each planet by
    /// HomeworldMapUI.UpdateUI.
    /// </summary>
    public void UpdatePlanet()
    {
        if(m_heroTemplate == null)
        {
            // Data isn't properly set up yet - try again on next update
            return;
        }
        HomeworldMapData constants = MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData;
        bool requiresMultipleStars = RequiresMultipleStars;

        HomeworldMapData.PlanetData previousPlanet = GetPreviousPlanet();
        int previousTotalStar = 0;
        if (previousPlanet != null && m_unlockAmountText != null)
        {
            // need to make sure this is a valid plane
            // update the remaining stars required for planet unlock text as we progress
            if ( requiresMultipleStars )
            {
                previousTotalStar = previousPlanet.TotalStarCount;
                L10N.MadlibBlock mb = new L10N.MadlibBlock();
                // Progress toward this planet counts from the previous planet's total. Example:
                // previous 4, this 7, current 5 gives CURRENT 1 and MAXIMUM 2.
                mb.AddArg("CURRENT", (int)(GlobalStats.TotalStars.Value - previousTotalStar));
                mb.AddArg("MAXIMUM", m_planetData.TotalStarCount - previousTotalStar - 1);
                m_unlockAmountText.m_madLibs = mb;
                m_unlockAmountText.RefreshText();
            }
        }

        bool nextUnsaved = constants.GetNextUnsavedPlanet() == m_planetData;
        bool isBlocked = false;
        if(m_planetImage != null)
        {
            bool playPlanetAnimatiom = false;
            Sprite sprite = null;
            if(IsSaved)
            {
                SpriteDisplayData planetData = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(m_planetData.PlanetSpriteTID, 1, AssetCacher.FlushMethod.Remove);
                if(planetData != null)
                {
                    sprite = planetData.UISprite;
                }

                // Need to reset the material if it's not null
                m_planetImage.material = null;

                // Keep planet mask around edges of unlocked planets.
                m_planetImage.rectTransform.sizeDelta = m_unlockedPlanetSize;

                // The unlock animation is a one-shot: the stored flag is reset to 0 as soon as the
                // most recently saved planet, per the map data, picks it up, so later refreshes
                // skip the FX and sound.
                if(GlobalStats.ShowPlanetUnlockAnimation.Value != 0 && m_planetData == constants.GetMostRecentlySavedPlanet())
                {
                    GlobalStats.ShowPlanetUnlockAnimation.Set(0);
                    playPlanetAnimatiom = true;

                    if ( m_restorationSound != null )
                    {
                        m_restorationSound.Play( null );
                    }
                }
            }
            else if(nextUnsaved)
            {
                // Next unsaved planet should have a full planet mask
                SpriteDisplayData planetData = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(m_planetData.PlanetSpriteTID, 1, AssetCacher.FlushMethod.Remove);
                if(planetData != null)
                {
                    sprite = planetData.UISprite;
                }
                m_planetImage.material = constants.PlanetUnsavedMaterial;
                m_planetImage.rectTransform.sizeDelta = m_unlockedPlanetSize;
                // Only the next unsaved planet counts as blocked, which enables its animator.
                isBlocked = true;
            }
            else
            {
                // Remove planet mask around edges of locked planets to reveal the whole silhouette
                m_planetImage.rectTransform.sizeDelta = m_lockedPlanetSize;

                // Set silhouette sprite for locked planets
                SpriteDisplayData planetData = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(constants.LockedPlanetSpriteTID, 1, AssetCacher.FlushMethod.Remove);
                if(planetData != null)
                {
                    sprite = planetData.UISprite;
                }
            }

            m_planetImage.sprite = sprite;
            if ( m_animator != null )
            {
                m_animator.enabled = isBlocked;
            }
            
            if ( m_recentlySavedPlanetFXObject != null )
            {
                m_recentlySavedPlanetFXObject.SetActive(playPlanetAnimatiom);
            }
        }
        if ( m_characterUI != null)
        {
            m_characterUI.gameObject.SetActive(true);
            m_characterUI.UpdateUI();
        }
        if( m_planetFrame != null )
        {
            m_planetFrame.SetActive(IsSaved);
        }

        // Don't turn on tornado fx if we don't need multiple stars
        bool showTornadoFX = requiresMultipleStars && nextUnsaved && m_planetData.TotalStarCount > GlobalStats.TotalStars.Value + 1;
        if(m_currentPlanetFXObject != null)
        {
            m_currentPlanetFXObject.SetActive(nextUnsaved && !showTornadoFX);
        }
        if(m_savedPlanetFXObject != null)
        {
            // Saved FX is left off for the last planet in PlanetsData even once it is saved.
            m_savedPlanetFXObject.SetActive(IsSaved && m_planetData != constants.PlanetsData[constants.PlanetsData.Count - 1]);
        }

        if(m_unlockAmountText != null)
        {
            // The unlock text's parent is toggled, so its background follows the tornado too.
            m_unlockAmountText.transform.parent.gameObject.SetActive(showTornadoFX);
        }
        
        // Need to create fx here because it needs the click target from the combat planet, which is not yet created when the constants planetsdata is created in the login sequence
        if (showTornadoFX && m_blockedPlanetFX == null)
        {
            m_blockedPlanetFX = constants.CreateBlockedPlanetFX(m_animator.transform);
        }
        if (m_blockedPlanetFX != null)
        {
            m_blockedPlanetFX.SetActive(showTornadoFX);
        }

        for(int i = 0; i < m_socketSlotImages.Count; i++)
        {
            GameObject socketImage = m_socketSlotImages[i];
            HeroInstance heroInstance = Game.instance.HeroProgressionData.GetHeroInstanceByTemplate(m_heroTemplate);
            // The hero instance is looked up once for each socket; the background stays on for
            // every saved planet even when the skill image is hidden.
            socketImage.SetActive(IsSaved && heroInstance.IsSkillActive(i));

            // Don't turn off background socket, just image
            socketImage.transform.parent.gameObject.SetActive(IsSaved);
        }
    }

    /// <summary>
    /// Direct toggles with no stored state; the next UpdatePlanet resets these objects from the
    /// star totals.
    /// </summary>
    public void EnableTearFX(bool a_enable)
    {
        if(m_currentPlanetFXObject != null)
        {
            m_currentPlanetFXObject.SetActive(a_enable);
        }
    }

    public void EnableBlockedFX(bool a_enable)
    {
        if(m_blockedPlanetFX != null)
        {
            m_blockedPlanetFX.SetActive(a_enable);
        }
    }

    public void EnableSavedFX(bool a_enable)
    {
        if(m_savedPlanetFXObject != null)
        {
            m_savedPlanetFXObject.SetActive(a_enable);
        }
    }

    /// <summary>
    /// Finds this planet by reference in the map data list and returns the entry before it; null
    /// for the first planet or when it is not in the list.
    /// </summary>
    private HomeworldMapData.PlanetData GetPreviousPlanet()
    {
        for(int i = 0; i < MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData.PlanetsData.Count; i++)
        {
            HomeworldMapData.PlanetData planetData = MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData.PlanetsData[i];
            if ( planetData == m_planetData )
            {
                if(i != 0)
                    return MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData.PlanetsData[i-1];
                else
                    return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Only saved planets with a loaded hero template open the zoom view.
    /// </summary>
    public void OnPlanetSelected()
    {
        if(m_heroTemplate != null && IsSaved)
        {
            Logger.LogStatus( SUBSYSTEM, "Opening planet zoom ui with hero: " + m_heroTemplate.DebugName );
            PlanetZoomUI.CreatePlanetZoomUI( this, m_heroTemplate );

            if ( m_planetSelectedSound != null )
            {
                m_planetSelectedSound.Play(null);
            }
        }
    }

    public void DisableFX(EventParticipant a_participant, ClickerEvents a_event)
    {
        ShowFX(false);
    }

    public void EnableFX(EventParticipant a_participant, ClickerEvents a_event)
    {
        ShowFX(true);
    }

    /// <summary>
    /// Moves the FX trees between the "UI" layer and "Default" instead of deactivating them, so
    /// their active state from UpdatePlanet is kept. The recently-saved FX object is not included.
    /// </summary>
    private void ShowFX(bool a_show)
    {
        string showParticlesLayer = "UI";
        string hideParticlesLayer = "Default";
        if(m_savedPlanetFXObject != null)
        {
            SetLayer(m_savedPlanetFXObject.transform, a_show ? showParticlesLayer : hideParticlesLayer);
        }
        if(m_currentPlanetFXObject != null)
        {
            SetLayer(m_currentPlanetFXObject.transform, a_show ? showParticlesLayer : hideParticlesLayer);
        }

        if(m_blockedPlanetFX != null)
        {
            SetLayer(m_blockedPlanetFX.transform, a_show ? showParticlesLayer : hideParticlesLayer);
        }
    }

    /// <summary>
    /// Hides Particles until needed: Code added to recursively set a child and its children to a layer, used to hide particles behind characters on the homeworld
    /// </summary>
    private void SetLayer(Transform child, string a_layerName)
    {
        // Children are handled before the node itself, so a whole subtree ends up on the named
        // layer.
        if(child == null)
        {
            return;
        }
        foreach(Transform item in child)
        {
            SetLayer(item, a_layerName);
        }
        child.gameObject.layer = LayerMask.NameToLayer(a_layerName);
    }
}
