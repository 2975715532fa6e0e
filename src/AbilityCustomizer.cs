using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// An abstract base class used to customize the abilities of specific hero characters. This class should be used in
/// conjunction with the <see cref="HeroAbilityTemplate"/> ability class.
/// </summary>
[DisallowMultipleComponent, RequireComponent(typeof(HeroAbilityTemplate))]
public abstract class AbilityCustomizer : MonoBehaviour
{
    /// <summary>
    /// The value used to indicate no customization.
    /// </summary>
    public const int NONE = -1;

    //
    // Protected variables
    //
    [Tooltip("The ability template that will be customized."), SerializeField]
    protected HeroAbilityTemplate m_abilityTemplate;

    //
    // Private variables
    //
    private System.Random sm_random = new System.Random();

    //
    // Serialized variables
    //
    [Tooltip("Ability multipliers which will be chosen from randomly when Super Charge is enabled."), SerializeField]
    private List<Augmentation> m_superChargeMultipliers = new List<Augmentation>();

    //
    // Properties
    //

    /// <summary>
    /// Defines whether or not this customizer is augmentable.
    /// </summary>
    public virtual bool CanAugment
    {
        get
        {
            return !m_superChargeMultipliers.IsNullOrEmpty();
        }
    }

    /// <summary>
    /// Gets the multiplier of the ability augmentation that has been enabled on this ability. This value will be 1 if no
    /// augmentation is currently active.
    /// </summary>
    public float AppliedAugmentation
    {
        get
        {
            // Any index outside the list, including NONE, reads as a neutral multiplier of 1, so
            // callers can multiply by this value without checking first.
            return ActiveAugmentation < 0 || ActiveAugmentation >= m_superChargeMultipliers.Count ? 1.0f :
                m_superChargeMultipliers[ActiveAugmentation].Multiplier;
        }
    }

    /// <summary>
    /// Gets the possible multipliers that Super Charge may use.
    /// </summary>
    public IEnumerable<float> SuperChargeAugmentations
    {
        get
        {
            return m_superChargeMultipliers.Select(a_entry => a_entry.Multiplier);
        }
    }


    /// <summary>
    /// Gets the current index used of the augmentation list. This value will be <see cref="NONE"/> if no augmentation
    /// is in use.
    /// </summary>
    public int ActiveAugmentation
    {
        get;
        private set;
    }

    //
    // MonoBehaviour
    //
    private void Awake()
    {
        // Set here because an auto-property starts at 0, which would otherwise read as the first
        // augmentation being active.
        ActiveAugmentation = NONE;
    }

    //
    // Public methods
    //
    /// <summary>
    /// Disables the ability augmentation for this ability.
    /// </summary>
    public void DisableAugmentation()
    {
        ActiveAugmentation = NONE;
    }

    /// <summary>
    /// Enables the ability augmentation with the provided index.
    /// </summary>
    /// <param name="a_index">The augmentation index to add on the next ability activation.</param>
    /// <returns><b>true</b> if the index was within bounds, <b>false</b> otherwise.</returns>
    public bool EnableAugmentation(int a_index)
    {
        // An out-of-range index also clears any previously enabled augmentation rather than
        // leaving it in place.
        if (CanAugment && a_index >= 0 && a_index < m_superChargeMultipliers.Count)
        {
            ActiveAugmentation = a_index;
            return true;
        }

        ActiveAugmentation = NONE;
        return false;
    }

    /// <summary>
    /// Enables a random ability augmentation using the augmentation list. Useful for Super Charge.
    /// </summary>
    public void EnableRandomAugmentation()
    {
        if (CanAugment && m_superChargeMultipliers.Count > 0)
        {
            float weightSum = m_superChargeMultipliers.Sum(a_entry => a_entry.Weight);
            // The sample lies in [0, weightSum); for example weights 1, 3 give a sum of 4, so a
            // sample of 2.5 skips entry 0 (2.5 >= 1), drops to 1.5 and selects entry 1.
            float sample = (float)sm_random.NextDouble() * weightSum;

            // If sampling falls through every entry, as when the weight sum is zero or
            // floating-point rounding leaves a remainder, the first entry is kept as the fallback.
            ActiveAugmentation = 0;
            for (int i = 0; i < m_superChargeMultipliers.Count; ++i)
            {
                // Each entry owns a slice of the range as wide as its weight, so a zero-weight
                // entry is never picked.
                if (sample < m_superChargeMultipliers[i].Weight)
                {
                    ActiveAugmentation = i;
                    break;
                }
                sample -= m_superChargeMultipliers[i].Weight;
            }
        }
    }

    /// <summary>
    /// Gets a percentage representing the chance of obtaining a jackpot multiplier from a random augmentation.
    /// </summary>
    /// <returns>The percentage of obtaining the jackpot augmentation.</returns>
    public int GetJackpotAugmentationPercent()
    {
        if (!CanAugment || m_superChargeMultipliers.Count == 0)
        {
            return 0;
        }

        float weightSum = m_superChargeMultipliers.Sum(a_entry => a_entry.Weight);
        Augmentation highestEntry = m_superChargeMultipliers[0];
        for (int i = 1; i < m_superChargeMultipliers.Count; ++i)
        {
            Augmentation entry = m_superChargeMultipliers[i];
            // Strict comparison keeps the first of several entries tied for the highest
            // multiplier, so only that entry's weight counts.
            if (highestEntry.Multiplier < entry.Multiplier)
            {
                highestEntry = entry;
            }
        }

        // Weights 1, 3 with the larger multiplier on the weight-3 entry give 3 * 100 / 4 = 75. A
        // zero weight sum gives a non-finite value here.
        return Mathf.RoundToInt((highestEntry.Weight * 100f) / weightSum);
    }

    /// <summary>
    /// A callback used by the <see cref="MatchSession"/> class when a new round is about to start.
    /// </summary>
    /// <param name="a_madlibs">The container used to load madlib strings on the card.</param>
    public virtual void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
    {
    }

    /// <summary>
    /// A callback used by the <see cref="UnlockedHeroPerk"/> class to increase ability durations.
    /// </summary>
    /// <param name="a_multiplier">The duration multiplier if specified.</param>
    public virtual void OnDurationIncreaseMultiplier(float a_multiplier)
    {
    }

    #region Internal Classes
    /// <summary>
    /// Represents a multiplier that will be applied to ability attributes.
    /// </summary>
    [System.Serializable]
    private class Augmentation
    {
        [Tooltip("The ability multiplier for this augmentation."), SerializeField]
        private float m_multiplier = 1f;

        [Tooltip("The weight of this augmentation."), SerializeField]
        private float m_weight = 1f;

        /// <summary>
        /// Gets the augmentation multiplier.
        /// </summary>
        public float Multiplier
        {
            get
            {
                return m_multiplier;
            }
        }

        /// <summary>
        /// Gets the weight used to select this augmentation.
        /// </summary>
        public float Weight
        {
            get
            {
                return m_weight;
            }
        }
    }
    #endregion
}
