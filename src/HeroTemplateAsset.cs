/*
 * Describes one hero as editor-authored template data: template IDs of its prefabs, the stats
 * container and optional override, localized texts, icons, and nested serializable blocks for
 * talents, planet skills, quest, relic and viewer placement. Nearly everything is exposed through
 * read-only accessors that return the serialized fields directly, so callers receive the same list
 * and data objects the asset holds. HeroID comes from the inherited TID. UseHeroDPT depends only
 * on whether an override container is assigned. StatUpgradeData turns its upgrade type into a
 * localized label through the GameClient singleton's client constants.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A template derived from TemplateObject, whose identity is the inherited TID that HeroID exposes.
/// </summary>
public class HeroTemplateAsset : TemplateObject
{
    public const string SUBSYSTEM = "HeroTemplateAsset";

    [Tooltip("Name of hero used internally for logs and lookups")]
    [SerializeField]
    protected string m_debugName;

    [TemplateIDField(typeof(HeroVisual), "Visual Prefab", "Hero 3D prefab with HeroVisual")]
    [SerializeField]
    protected int m_visualPrefabID;

    [TemplateIDField(typeof(HeroAbilityTemplate), "Ability Prefab", "Ability prefab for the Hero")]
    [SerializeField]
    protected int m_abilityPrefabID;

    [TemplateIDField(typeof(GameObject), "Token Prefab", "Hero token effect object used in the end of game sequence")]
    [SerializeField]
    protected int m_tokenPrefabID;

    [Tooltip("This hero is locked/unavailable until manually unlocked by Zodiac")]
    [SerializeField]
    protected bool m_unlockable;
    /// <summary>
    /// This is stored as int but exposed as long by DPCPerLevel, so the accessor simply widens the
    /// value.
    /// </summary>
    [Tooltip("how much to increase Dmg/Click per level up of this character")]
    [SerializeField]
    protected int m_DPCPerLevel;

    [Tooltip("Stats to use for this hero in game")]
    [Header("Stats")]
    [SerializeField]
    protected StatsContainer m_statsContainer = null;

    /// <summary>
    /// Assigning any override container makes UseHeroDPT false. Leaving it null keeps UseHeroDPT
    /// true.
    /// </summary>
    [Tooltip("Override stats for the hero (optional)")]
    [SerializeField]
    protected StatsContainer m_statsOverride = null;

    [Tooltip("Name used for the title of the hero")]
    [Header("Localization")]
    [SerializeField]
    protected LocalizationText m_title = null;

    [Tooltip("Main name used for the hero")]
    [SerializeField]
    protected LocalizationText m_displayName = null;

    [Tooltip("Name used for the hero's relic")]
    [SerializeField]
    protected LocalizationText m_relicName = null;

    [Tooltip("Flavor text to display for the hero")]
    [SerializeField]
    protected LocalizationText m_flavorText = null;

    [Tooltip("Icon used for the hero's portrait")]
    [Header("Icons")]
    [SerializeField]
    protected Sprite m_portraitIcon = null;

    [Tooltip("Icon used for the hero's ability")]
    [SerializeField]
    protected Sprite m_abilityIcon = null;

    [Tooltip("Icon used for the hero's ability in the Expanded View")]
    [SerializeField]
    protected Sprite m_abilityIconHeroExpandedView = null;

    [Tooltip("Data for the hero's talents")]
    [Header("Talents")]
    [SerializeField]
    protected TalentData m_talentData = new TalentData();

    [Tooltip("Data for the hero's planet skills")]
    [Header("Skills")]
    [SerializeField]
    protected SkillData m_skillData = new SkillData();
    /// <summary>
    /// Each member has an explicit number, so inserting or reordering members does not change the
    /// integer of an existing one.
    /// </summary>
    public enum FlavorTextId
    {
        DEFAULT = 0,
        AWAKEN = 1,
        AWAKEN_NG_PLUS = 2,
        QUEST_ACQUIRED = 3,
        QUEST_COMPLETE = 4,
        RELIC_APPLIED = 5,
        RELIC_FINAL = 6,
    }

    [Tooltip("Data for the hero's quest")]
    [Header("Quests")]
    [SerializeField]
    public QuestData m_questData = new QuestData();

    [Tooltip("Data for the hero's relic")]
    [Header("Relic")]
    [SerializeField]
    protected RelicData m_relicData = new RelicData();

    [Tooltip("Data used when displaying the hero in the HeroViewer")]
    [SerializeField]
    [Header("Viewer")]
    protected ViewerData m_viewerData = new ViewerData();

    // accessors
    public int              HeroID                  { get { return TID; } }
    /// <summary>
    /// These are template IDs, not objects. They are returned as stored and resolved elsewhere.
    /// </summary>
    public int              VisualPrefabID          { get { return m_visualPrefabID; } }
    public int              AbilityPrefabID         { get { return m_abilityPrefabID; } }
    public int              TokenPrefabID           { get { return m_tokenPrefabID; } }
    public long             DPCPerLevel             { get { return m_DPCPerLevel; } }

    [ETLData(Name = "HeroName")]
    public string           DebugName               { get { return m_debugName; } }
    /// <summary>
    /// These three read Text from serialized LocalizationText fields that default to null, so each
    /// field has to be assigned on the asset before its accessor is read.
    /// </summary>
    public string           DisplayName             { get { return m_displayName.Text; } }
    public string           TitleName               { get { return m_title.Text; } }
    public string           RelicName               { get { return m_relicName.Text; } }

    public Sprite           PortraitIcon            { get { return m_portraitIcon; } }
    public Sprite           AbilityIcon             { get { return m_abilityIcon; } }
    public Sprite           AbilityIconExpandedView { get { return m_abilityIconHeroExpandedView; } }
    /// <summary>
    /// RelicIcon returns the same field as AbilityIconExpandedView; there is no separate relic
    /// sprite field.
    /// </summary>
    public Sprite           RelicIcon               { get { return m_abilityIconHeroExpandedView; } }

    /// <summary>
    /// This returns the LocalizationText object rather than its Text, unlike the name accessors
    /// above.
    /// </summary>
    public LocalizationText FlavorText              { get { return m_flavorText; } }

    public QuestData        Quest                   { get { return m_questData; } }
    public RelicData        Relic                   { get { return m_relicData; } }
    public TalentData       Talent {get {return m_talentData;}}
    public SkillData        Skill {get {return m_skillData;}}
    public ViewerData       Viewer                  { get { return m_viewerData; } }

    public StatsContainer   StatsContainer          { get { return m_statsContainer; } }
    public StatsContainer   StatsOverride           { get { return m_statsOverride; } }
    /// <summary>
    /// True exactly when m_statsOverride is null.
    /// </summary>
    public bool             UseHeroDPT              { get { return m_statsOverride == null; } }

    public bool             Unlockable              { get { return m_unlockable; } }

    /// <summary>
    /// For a hero with debug name Foo and TID 7, this gives "HeroTemplate - Name[Foo] ID[7]".
    /// </summary>
    public override string  ToString()              { return string.Format("HeroTemplate - Name[{0}] ID[{1}]", DebugName, HeroID); }

    // enums
    public enum StatUpgradeType
    {
        /// <summary>
        /// There are no explicit values, so DPS is 0 and ClickDamage is 1.
        /// </summary>
        DPS,
        ClickDamage
    }

    [System.Serializable]
    public class StatUpgradeData
    {
        [Tooltip("Stat type to upgrade")]
        [SerializeField]
        protected StatUpgradeType m_statUpgradeType;

        /// <summary>
        /// Defaults to 25; the tooltip describes it as a percent multiplier.
        /// </summary>
        [SerializeField]
        [Tooltip("Percent multiplier for stat")]
        protected int m_statUpgradeMultiplier = 25;

        // accessors
        public  StatUpgradeType UpgradeType      { get { return m_statUpgradeType; } }
        public  int             UpgradeMultiplier{ get { return m_statUpgradeMultiplier; } }
        /// <summary>
        /// Picks the localized label for the upgrade type from the client constants. It returns an
        /// empty string when that lookup is not possible, and also for a type value outside the two
        /// handled cases.
        /// </summary>
        public  string          UpgradeTypeName
        {
            get
            {
                // Returns early when no GameClient instance exists or its ClientConstants are
                // null, so callers get an empty string instead of an exception.
                if (!Platform.Utility.MonoSingleton<GameClient>.HasInstance || Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants == null)
                {
                    return string.Empty;
                }

                string upgradeType = string.Empty;
                // Each case reads Text from a different LocalizationText in the client constants;
                // any other value leaves upgradeType empty.
                switch (m_statUpgradeType)
                {
                    case StatUpgradeType.DPS:
                        upgradeType = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_dpsText.Text;
                        break;
                    case StatUpgradeType.ClickDamage:
                        upgradeType = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_clickDamageText.Text;
                        break;
                }

                return upgradeType;
            }
        }
    }

    [System.Serializable]
    public class TalentData
    {
        [SerializeField]
        protected List<HeroTalentAsset> m_talentList = new List<HeroTalentAsset>();

        // accessors
        public List<HeroTalentAsset> TalentList { get { return m_talentList; } }
    }

    [System.Serializable]
    public class SkillData
    {
        [SerializeField]
        protected List<PlanetSkillAsset> m_skillList = new List<PlanetSkillAsset>();

        // accessors
        public List<PlanetSkillAsset> SkillList { get { return m_skillList; } }
    }

    /// <summary>
    /// Holds the quest's spell as a template ID plus the stat upgrade applied when the quest
    /// completes.
    /// </summary>
    [System.Serializable]
    public class QuestData
    {
        [SerializeField]
        [TemplateIDField(typeof(SpellAsset), "Quest spell asset", "quest spell asset")]
        private int m_questSpellTID;

        [Tooltip("Stat to upgrade on completion of quest")]
        [SerializeField]
        protected StatUpgradeData m_questCompleteUpgradeData = new StatUpgradeData();

        // accessors
        public int               QuestSpellTID          { get { return m_questSpellTID;         } }
        public StatUpgradeData   CompleteStatUpgrade    { get { return m_questCompleteUpgradeData; } }
    }

    [System.Serializable]
    public class RelicData
    {
        [SerializeField]
        [Tooltip("Type determines how the relic should be applied to the hero")]
        protected StatUpgradeData m_relicStatUpgrade;

        // accessors
        public StatUpgradeData StatUpgrade { get { return m_relicStatUpgrade; } }
    }

    /// <summary>
    /// Stores four offset vectors for the hero viewer, returned unchanged by the accessors below.
    /// </summary>
    [System.Serializable]
    public class ViewerData
    {
        [Tooltip("Position to be applied to the hero object")]
        [Header("Hero Settings")]
        [SerializeField]
        protected Vector3 m_heroPositionOffset;

        [Tooltip("Rotation to be applied to the hero object")]
        [SerializeField]
        protected Vector3 m_heroRotationOffset;

        [Tooltip("Position to be applied to the camera object")]
        [Header("Camera Settings")]
        [SerializeField]
        protected Vector3 m_cameraPositionOffset;

        [Tooltip("Rotation to be applied to the camera object")]
        [SerializeField]
        protected Vector3 m_cameraRotationOffset;

        // accessors
        public Vector3 HeroPosition { get { return m_heroPositionOffset; } }

        public Vector3 HeroRotation { get { return m_heroRotationOffset; } }

        public Vector3 CameraPosition { get { return m_cameraPositionOffset; } }

        public Vector3 CameraRotation { get { return m_cameraRotationOffset; } }
    }
}
