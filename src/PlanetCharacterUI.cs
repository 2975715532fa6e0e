/*
 * Shows the hero portrait attached to a planet on the homeworld map. The owning PlanetUI creates
 * it through CreatePlanetCharacterUI, which parents it under the planet and passes in the planet
 * and its side. Each PlanetUI.UpdatePlanet call runs UpdateUI, which switches between a locked
 * silhouette and the hero's portrait and, for unsaved planets, fills the tooltip from the matching
 * zodiac entry. Clicking a saved portrait fires the open-planet event, opens the hero unlock
 * display, and fires the close-planet event when that display is dismissed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

public class PlanetCharacterUI : MonoBehaviour 
{
    #region Static Variables

    private const int PLANET_CHARACTER_UI_TID = 869814249;

    #endregion

    #region Serialized Variables

    [SerializeField]
    private Image m_characterImage;

    [SerializeField]
    private GameObject m_mysteryHeroObject;

    [SerializeField]
    private GameObject m_unlockedHeroObject;

    [SerializeField]
    private TooltipControl m_tooltipControl;

    #endregion

    #region Member Variables

    /// <summary>
    /// Owning planet; Init must set it before UpdateUI or OnPortraitClicked run, since both read
    /// its saved state and hero.
    /// </summary>
    private PlanetUI m_planetParent;
    /// <summary>
    /// Side of the map the planet sits on; it decides which way the tooltip opens.
    /// </summary>
    private bool m_leftSide;

    #endregion
    
    public void Init(PlanetUI a_parent, bool a_left)
    {
        m_planetParent = a_parent;
        m_leftSide = a_left;
    }

    /// <summary>
    /// Both the mystery and unlocked objects are toggled from the planet's IsSaved state, so
    /// exactly one of them is active when both are assigned.
    /// </summary>
    public void UpdateUI()
    {
        HomeworldMapData constants = MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData;

        bool isSaved = m_planetParent.IsSaved;
        HeroTemplateAsset heroTemplate = m_planetParent.UnlockableHero;

        if ( m_mysteryHeroObject != null )
        {
            m_mysteryHeroObject.SetActive( !isSaved );
        }

        if( m_unlockedHeroObject != null)
        {
            m_unlockedHeroObject.SetActive( isSaved );
        }

        if( m_characterImage != null )
        {
            if(!isSaved)
            {
                // Set the silhouette for our unsaved hero 
                SpriteDisplayData planetData = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(constants.LockedHeroSpriteTID, 1, AssetCacher.FlushMethod.Remove);
                if(planetData != null)
                {
                    m_characterImage.sprite = planetData.UISprite;
                }
            }
            else
            {
                // Set the portrait for our saved hero
                m_characterImage.sprite = heroTemplate.PortraitIcon;
            }
        }

        // The tooltip is updated only while the planet is unsaved; whether this is the next planet
        // to save comes from the map data's own lookup.
        if ( m_tooltipControl != null && !isSaved)
        {
            SetMysteryPortraitDescription(heroTemplate.TID, constants.GetNextUnsavedPlanet() == m_planetParent.PlanetData);
        }    
    }

    /// <summary>
    /// Uses the first zodiac whose hero template matches and then stops; with no match the tooltip
    /// is left unchanged. Left-side planets open toward the top-right corner, right-side ones
    /// toward the top-left. A top pivot applies only for the next unsaved planet whose
    /// TotalStarCount is not 1; every other case uses a middle pivot.
    /// </summary>
    public void SetMysteryPortraitDescription(int a_heroTID, bool a_nextUnsavedPlanet)
    {
        for(int i = 0; i < Game.instance.ZodiacProgression.Zodiacs.Count; i++)
        {
            Zodiac zodiac = Game.instance.ZodiacProgression.Zodiacs[i];
            if( zodiac.HeroTemplateID == a_heroTID)
            {
                m_tooltipControl.ToolTipInfo.SetDescription( zodiac.Description );
                if(a_nextUnsavedPlanet && m_planetParent.PlanetData.TotalStarCount != 1)
                {
                    m_tooltipControl.ToolTipInfo.DisplayCorner = m_leftSide ? RectTransform_Extension.Corner.TopRight : RectTransform_Extension.Corner.TopLeft;
                    m_tooltipControl.ToolTipInfo.PivotLocation = m_leftSide ? RectTransform_Extension.Pivot.TopRight : RectTransform_Extension.Pivot.TopLeft;
                }
                else
                {
                    m_tooltipControl.ToolTipInfo.DisplayCorner = m_leftSide ? RectTransform_Extension.Corner.TopRight : RectTransform_Extension.Corner.TopLeft;
                    m_tooltipControl.ToolTipInfo.PivotLocation = m_leftSide ? RectTransform_Extension.Pivot.MiddleRight : RectTransform_Extension.Pivot.MiddleLeft;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Unsaved portraits ignore clicks. The open-planet event reaches every PlanetUI registered for
    /// it, which move their particles off the UI layer while the hero display is up.
    /// </summary>
    public void OnPortraitClicked()
    {
        if(m_planetParent.IsSaved)
        {
            // Display zoomed portrait with hero info
            MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_OPEN_PLANET, null);
            HeroInstance heroInstance = Game.instance.HeroProgressionData.GetHeroInstanceByTemplate(m_planetParent.UnlockableHero);
            NewGameHeroUnlockedControl.DisplayHeroUnlock(heroInstance, OnPortraitClosed);
        }
    }

    /// <summary>
    /// Callback from the hero unlock display; the close-planet event lets planets move their
    /// particles back onto the UI layer.
    /// </summary>
    public void OnPortraitClosed()
    {
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_CLOSE_PLANET, null);
    }

    /// <summary>
    /// Returns null if the prefab cannot be loaded or instantiated. SetParent with false keeps the
    /// prefab's local offset, which PlanetUI.Init then mirrors for left-side planets.
    /// </summary>
    public static PlanetCharacterUI CreatePlanetCharacterUI(PlanetUI a_parent, bool a_left)
    {
        PlanetCharacterUI characterUI = MonoSingleton<AssetCacher>.Instance.CacheAsset<PlanetCharacterUI>(PLANET_CHARACTER_UI_TID, 1, AssetCacher.FlushMethod.Remove);
        if(characterUI != null)
        {
            PlanetCharacterUI characterUIGO = GameObject.Instantiate(characterUI);
            if(characterUIGO != null)
            {
                characterUIGO.transform.SetParent(a_parent.transform, false);
                characterUIGO.Init(a_parent, a_left);

                return characterUIGO;
            }
        }

        return null;
    }
}
