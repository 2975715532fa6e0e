/*
 * Defines item templates: icon, localized texts, per-level weights, type and ingredient category,
 * star and new-game counts, and an experience value scaled by global cauldron buffs. ItemAsset
 * data is read through property getters. LevelWeight pairs a level with a weight, and SortWeights
 * orders them by level once per instance.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelWeight
{
    public int m_level;
    public int m_weight;

    public int Level { get { return m_level; } }
    public int Weight { get { return m_weight; } }
}

public class ItemAsset : TemplateObject
{
    // Property
    [SerializeField] protected bool m_isUnique;
    [SerializeField][TemplateIDField(typeof(SpriteDisplayData), "Icon TID")] protected int m_iconTID;
    [SerializeField] protected List<LevelWeight> m_levelWeights = new List<LevelWeight>();
    [SerializeField] protected LocalizationText m_name;
    [SerializeField] protected LocalizationText m_description;
    [SerializeField] protected LocalizationText m_flavortext;
    [SerializeField] protected int m_newGameCount;
    [SerializeField] protected int m_starsCount;
    [SerializeField] protected int m_maximumStars;
    [SerializeField] protected int m_experience;
    [SerializeField] protected ItemType m_itemType;
    [SerializeField] protected IngredientType m_ingredientType;

    // Access
    public bool IsUnique { get { return m_isUnique; } }
    public int IconTID { get { return m_iconTID; } }
    public LocalizationText LocalizationName { get { return m_name; } }
    public string Name { get { return m_name.Text; } }
    public LocalizationText LocalizationDescription { get { return m_description; } }
    public string Description { get { return m_description.Text; } }
	public LocalizationText LocalizationFlavorText { get { return m_flavortext; } }
	public string FlavorText { get { return m_flavortext.Text; } }
    public List<LevelWeight> LevelWeights { get { return m_levelWeights; } }

    public int NewGameCount { get { return m_newGameCount; } }

    public int StarsCount { get { return m_starsCount; } }
    public int MaximumStars { get { return m_maximumStars; } }

    // GlobalStats.CauldronXPPercentBuff
    public int Experience { get
    {
        // Both buffs are summed percentages, and dividing by 100d keeps the fraction, so buffs of
        // 10 and 15 give a multiplier of 0.25.
        double XPMult = (GlobalStats.CauldronXPPercentBuff.Value + GlobalStats.CauldronXPPercentBuffSkills.Value)/100d;
        // The bonus is truncated toward zero before it is added: a base of 40 at 0.25 gives 40 +
        // 10 = 50, and a base of 7 gives 7 + (int)1.75 = 8.
        return m_experience + (int)(m_experience*XPMult);
    } }

    public ItemType ItemBaseType { get { return m_itemType; } }
    public IngredientType ItemIngredientType { get { return m_ingredientType; } }

    public enum ItemType
    {
        NONE,
        BRONZE_INGREDIENT,
        BRONZE_CAULDRON,
        SILVER_INGREDIENT,
        SILVER_CAULDRON,
        GOLD_INGREDIENT,
        GOLD_CAULDRON,
        CAULDRON_OTHER,
        BOOST_BRONZE,
        BOOST_SILVER,
        BOOST_GOLD,
        BOOST_PREMIUM,
        PET
    }

    public enum IngredientType
    {
        DEFAULT,
        ENCHANT,
        QUEST,
        FEAST_HALL_UPGRADE

    }

    /// <summary>
    /// True for the bronze, silver and gold cauldron types and for CAULDRON_OTHER; the ingredient,
    /// boost, pet and NONE types return false.
    /// </summary>
    public bool IsCauldronItem { get {
        return
            m_itemType == ItemType.BRONZE_CAULDRON ||
            m_itemType == ItemType.CAULDRON_OTHER ||
            m_itemType == ItemType.GOLD_CAULDRON ||
            m_itemType == ItemType.SILVER_CAULDRON;
    } }
    
    /// <summary>
    /// This flag is only ever set, never cleared, so entries added to LevelWeights after the first
    /// SortWeights call stay unsorted.
    /// </summary>
    private bool m_areWeightsSorted = false;
    public void SortWeights()
    {
        if (m_areWeightsSorted)
        {
            return;
        }
        // Sorts the list in place by ascending Level, so the order seen through LevelWeights
        // changes too.
        m_levelWeights.Sort(delegate(LevelWeight a_itemWeight1, LevelWeight a_itemWeight2) { return a_itemWeight1.Level.CompareTo(a_itemWeight2.Level); });
        m_areWeightsSorted = true;
    }

    /// <summary>
    /// Returns null unless a subclass overrides it, so the base item supplies no madlib block.
    /// </summary>
    public virtual L10N.MadlibBlock GetMadlibs()
    {
        return null;
    }
}
