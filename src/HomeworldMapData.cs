/*
 * Holds the homeworld map settings: an ordered list of planets, each with a hero template ID, a
 * sprite template ID and a star threshold, plus shared template IDs, a material, localized prompts
 * and socket cost values. The two lookup methods compare the current GlobalStats.TotalStars
 * against each planet's threshold, scanning forward for the first planet not yet reached and
 * backward for the last one reached. The two FX methods load a prefab by template ID through the
 * AssetCacher singleton, instantiate it, and parent it under the given transform, returning null
 * if the cached prefab is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HomeworldMapData : TemplateObject
{
    [System.Serializable]
    public class PlanetData
    {
        [TemplateIDField(typeof(HeroTemplateAsset), "Hero Template", "Hero Template")]
        [SerializeField]
        private int m_heroTemplateTID;

        [TemplateIDField(typeof(SpriteDisplayData), "Planet Image", "Planet Image")]
        [SerializeField]
        private int m_planetSpriteTID;

        /// <summary>
        /// A threshold of 0, the default, means the planet counts as reached whenever the star
        /// total is zero or more.
        /// </summary>
        [Tooltip("Total stars required to unlock this planet")]
        [SerializeField]
        private int m_totalStarCount = 0;

        public int HeroTemplateTID { get { return m_heroTemplateTID; } }
        public int PlanetSpriteTID { get { return m_planetSpriteTID; } }
        public int TotalStarCount { get { return m_totalStarCount; } }
    }

    [Header("Settings")]
    [Tooltip("Cost of resetting sockets for the planet")]
    [SerializeField]
    private int m_resetSocketsCost = 0;

    [TemplateIDField(typeof(SpriteDisplayData), "Locked Planet Image", "Locked Planet Image")]
    [SerializeField]
    private int m_lockedPlanetSpriteTID;

    [TemplateIDField(typeof(SpriteDisplayData), "Locked Hero Image", "Locked Hero Image")]
    [SerializeField]
    private int m_lockedHeroSpriteTID;

    [TemplateIDField(typeof(GameObject), "Blocked Planet object", "Blocked Planet object")]
    [SerializeField]
    private int m_blockedPlanetFXTID;

    [TemplateIDField(typeof(GameObject), "Final Anomaly object", "Final Anomaly object")]
    [SerializeField]
    private int m_finalAnomalyFXTID;

    [Tooltip("Sprite of the grey planet")]
    [SerializeField]
    private Material m_planetUnsavedMaterial;

    [Header("Text")]
    [Tooltip("Asks the player if they really want to reset their sockets for the planet")]
    [SerializeField]
    private LocalizationText m_confirmResetText = null;

    [Tooltip("Not enough gems for resetting the sockets")]
    [SerializeField]
    protected LocalizationText m_notEnoughGemsText = null;

    [Tooltip("Not enough skill points for socketing the skill")]
    [SerializeField]
    protected LocalizationText m_notEnoughSkillPointsText = null;

    [Tooltip("Verifies that the player wants to socket the skill selected")]
    [SerializeField]
    private LocalizationText m_confirmSocketText = null;

    [Tooltip("Refund button text")]
    [SerializeField]
    private LocalizationText m_refundSkillPointsBtnText = null;

    /// <summary>
    /// Defaults to 1.
    /// </summary>
    [Tooltip("How much a skill cost increases per skill already socketed")]
    [SerializeField]
    private int m_additionalSkillCostPerSocket = 1;

    /// <summary>
    /// Both lookups return the first match in list order, so they give the nearest threshold only
    /// when this list is in ascending TotalStarCount.
    /// </summary>
    [Header("Planets Data")]
    [SerializeField]
    private List<PlanetData> m_planetData = new List<PlanetData>();

    public List<PlanetData> PlanetsData{get { return m_planetData; }}
    public Material PlanetUnsavedMaterial { get { return m_planetUnsavedMaterial; } }

    public int LockedPlanetSpriteTID { get { return m_lockedPlanetSpriteTID; } }
    public int LockedHeroSpriteTID { get { return m_lockedHeroSpriteTID; } }
    public int ResetSocketsCost { get { return m_resetSocketsCost; } }

    public LocalizationText ConfirmResetText { get { return m_confirmResetText; } }
    public LocalizationText NotEnoughGemsText { get { return m_notEnoughGemsText; } }
    public LocalizationText NotEnoughSkillPointsText { get { return m_notEnoughSkillPointsText; } }
    public LocalizationText ConfirmSocketText { get { return m_confirmSocketText; } }
    public LocalizationText RefundSkillPointsBtnText { get { return m_refundSkillPointsBtnText; } }
    public int AdditionalSkillCostPerSocket { get { return m_additionalSkillCostPerSocket; } }

    /// <summary>
    /// Returns the first planet whose threshold is above the star total. With thresholds 0, 10 and
    /// 25 and 12 stars, this returns the 25 planet. It returns null when the list is empty or every
    /// threshold has been reached.
    /// </summary>
    public PlanetData GetNextUnsavedPlanet()
    {
        PlanetData curPlanet = null;
        // The star total is read once, so every planet in the scan is compared against the same
        // value.
        long currentStarCount = GlobalStats.TotalStars.Value;

        for(int i = 0; i < m_planetData.Count; ++i)
        {
            curPlanet = m_planetData[i];
            if (curPlanet.TotalStarCount > currentStarCount)
            {
                return curPlanet;
            }
        }

        return null;
    }

    /// <summary>
    /// Scans from the end and returns the first planet whose threshold is at or below the star
    /// total. With thresholds 0, 10 and 25 and 12 stars, this returns the 10 planet. It returns
    /// null when the list is empty or the total is below every threshold.
    /// </summary>
    public PlanetData GetMostRecentlySavedPlanet()
    {
        PlanetData curPlanet = null;
        long currentStarCount = GlobalStats.TotalStars.Value;

        for (int i = m_planetData.Count - 1; i >= 0; --i)
        {
            curPlanet = m_planetData[i];

            if(curPlanet.TotalStarCount <= currentStarCount)
            {
                return curPlanet;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when the cached prefab is null. Otherwise it returns a new instance that the
    /// caller owns and must destroy.
    /// </summary>
    public GameObject CreateBlockedPlanetFX(Transform a_parent)
    {
        GameObject newBlockedPlanetFX = null;
        GameObject blockedPlanetFXRef = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_blockedPlanetFXTID, 1, AssetCacher.FlushMethod.Remove);

        if(blockedPlanetFXRef != null)
        {
            newBlockedPlanetFX = GameObject.Instantiate(blockedPlanetFXRef);

            if(newBlockedPlanetFX != null)
            {
                // Passing false keeps the prefab's local position, rotation and scale, so they
                // apply relative to the parent rather than to the world.
                newBlockedPlanetFX.transform.SetParent(a_parent, false);
            }
        }

        return newBlockedPlanetFX;
    }

    /// <summary>
    /// Follows the same load, instantiate and parent steps as CreateBlockedPlanetFX, using the
    /// final anomaly template ID, and returns null when the cached prefab is null.
    /// </summary>
    public GameObject CreateFinalAnomalyFX(Transform a_parent)
    {
        GameObject newAnomalyFX = null;
        GameObject newAnomalyFXRef = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_finalAnomalyFXTID, 1, AssetCacher.FlushMethod.Remove);

        if(newAnomalyFXRef != null)
        {
            newAnomalyFX = GameObject.Instantiate(newAnomalyFXRef);

            if(newAnomalyFX != null)
            {
                newAnomalyFX.transform.SetParent(a_parent, false);
            }
        }

        return newAnomalyFX;
    }
}
