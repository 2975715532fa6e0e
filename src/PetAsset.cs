/*
 * Serialized pet definition that extends the item asset. It holds template IDs for the pet's
 * combat visual and its ability prefab, two ability icons, the pet's kind, its damage kind with
 * normal and boss multipliers, a strike delay range, unlock thresholds and an index. Each member
 * is a read-only property over a serialized field, so values come only from serialized data, and
 * nothing here computes or checks them.
 */
using System;
using Platform;
using Platform.Utility;
using UnityEngine;

[Serializable]
public class PetAsset : ItemAsset
{
    /// <summary>
    /// Since DPS is the first member, an unset m_damageType reads as DPS, not None.
    /// </summary>
    public enum PetDamageType
    {

        DPS,

        EnemyHealth,

        None
    }

    /// <summary>
    /// An unset m_type reads as Normal, the first member.
    /// </summary>
    public enum PetType
    {

        Normal,

        WeakSpot,

        Custom_Passive
    }

    /// <summary>
    /// Stored as an integer template ID rather than an object reference; the attribute names
    /// PetVisual as the template type it points to.
    /// </summary>
    [TemplateIDField(typeof(PetVisual), "Pet Prefab", "3D visual representation of this Pet in combat.", new Type[]
    {
    })]
    [SerializeField]
    private int m_petPrefabTID;

    [TemplateIDField(typeof(HeroAbilityTemplate), "Ability Prefab", "Ability prefab for the Pet", new Type[]
    {
    })]
    [SerializeField]
    protected int m_abilityPrefabTID;

    [Tooltip("Icon for the ability")]
    [SerializeField]
    protected Sprite m_abilityIcon;

    [Tooltip("Icon for the ability expanded view")]
    [SerializeField]
    protected Sprite m_abilityIconHeroExpandedView;

    [Tooltip("Type of pet this is.")]
    [SerializeField]
    private PetAsset.PetType m_type;

    [SerializeField]
    [Tooltip("Type of damage this pet deals.")]
    private PetAsset.PetDamageType m_damageType;

    /// <summary>
    /// Both multipliers default to 1.0, so a pet whose data leaves them unset multiplies damage by
    /// one.
    /// </summary>
    [SerializeField]
    [Tooltip("Multiplier applied to the damage type.")]
    private double m_damageMultiplier = 1.0;

    [SerializeField]
    [Tooltip("Multiplier applied to the damage type when fighting bosses.")]
    private double m_bossDamageMultiplier = 1.0;

    /// <summary>
    /// Min and max both default to 1, which gives a fixed delay until edited; nothing here checks
    /// that min does not exceed max.
    /// </summary>
    [SerializeField]
    [Tooltip("The minimum amount of combat time that must pass before the Pet can attack.")]
    private float m_minStrikeDelay = 1f;

    [SerializeField]
    [Tooltip("The maximum amount of combat time that must pass before the Pet can attack.")]
    private float m_maxStrikeDelay = 1f;

    [Tooltip("Star at which this pet unlocks.")]
    [SerializeField]
    private int m_unlockStar;

    /// <summary>
    /// Star and level are kept as two separate thresholds; this class does not combine them.
    /// </summary>
    [Tooltip("Level at which this pet unlocks.")]
    [SerializeField]
    private int m_unlockLevel;

    [Tooltip("The Pet/Hero index")]
    [SerializeField]
    private long m_petIndex;

    public PetAsset()
    {
    }

    public int PetPrefabTID
    {
        get
        {
            return this.m_petPrefabTID;
        }
    }

    public int AbilityPrefabTID
    {
        get
        {
            return this.m_abilityPrefabTID;
        }
    }

    public Sprite AbilityIcon
    {
        get
        {
            return this.m_abilityIcon;
        }
    }

    public Sprite AbilityIconExpandedView
    {
        get
        {
            return this.m_abilityIconHeroExpandedView;
        }
    }

    public PetAsset.PetType Type
    {
        get
        {
            return this.m_type;
        }
    }

    public PetAsset.PetDamageType DamageType
    {
        get
        {
            return this.m_damageType;
        }
    }

    public double DamageMultiplier
    {
        get
        {
            return this.m_damageMultiplier;
        }
    }

    public double BossDamageMultiplier
    {
        get
        {
            return this.m_bossDamageMultiplier;
        }
    }

    public float MinStrikeDelay
    {
        get
        {
            return this.m_minStrikeDelay;
        }
    }

    public float MaxStrikeDelay
    {
        get
        {
            return this.m_maxStrikeDelay;
        }
    }

    public int UnlockStar
    {
        get
        {
            return this.m_unlockStar;
        }
    }

    public int UnlockLevel
    {
        get
        {
            return this.m_unlockLevel;
        }
    }

    public long PetIndex
    {
        get
        {
            return this.m_petIndex;
        }
    }
}
