using UnityEngine;

/// <summary>
/// Contains the information and implementation for a given hero effect.
/// Cost is tracked only when purchased once.
/// After purchase the formula will always calculate talent cost.
/// </summary>
public class HeroTalentInstance
{
    public delegate void OnHeroTalentCostChangedDelegate(BigInteger a_value);
    public OnHeroTalentCostChangedDelegate OnHeroTalentCostChangedEvent;

    public bool IsPurchased { get; private set; }

    private HeroTalentAsset m_talentAsset;
    public HeroTalentAsset TalentAsset
    {
        get { return m_talentAsset; }
    }

    private int CostLevel { get; set; }
    private BigInteger TalentCost { get; set; }
    private string CostString { get; set; }

    private HeroInstance m_heroInstance;
    private bool m_loopDetector;

    public void Initialize(HeroTalentAsset a_talentAsset, HeroInstance a_heroInstance)
    {
        // The subscription stays until UnregisterEvents is called; a discarded instance must call
        // it or keep receiving discount changes.
        GlobalStats.HeroRelatedCostDiscount.Stat.OnStatValueChangedEvent += DiscountValueChangedHandler;

        TalentCost = BigInteger.CreateWithValueZero;

        m_talentAsset = a_talentAsset;
        m_heroInstance = a_heroInstance;

        // Set current hero for use with cost calculations
        if (a_talentAsset.Effect != null &&
            a_talentAsset.Effect.m_effectResults != null &&
            !a_talentAsset.Effect.m_effectResults.m_results.IsNullOrEmpty())
        {
            TalentResult talentReward = a_talentAsset.Effect.m_effectResults.m_results[0] as TalentResult;
            if (talentReward != null)
            {
                talentReward.SetHero(a_heroInstance);
            }
        }
    }

    private void DiscountValueChangedHandler(double a_previousValue, double a_newValue)
    {
        if (a_previousValue == a_newValue)
        {
            return;
        }
        // Unsubscribed while recalculating so the handler cannot re-enter itself if the cost
        // update changes the discount stat.
        GlobalStats.HeroRelatedCostDiscount.Stat.OnStatValueChangedEvent -= DiscountValueChangedHandler;

        // The stat holds a percentage, e.g. 20 becomes a price multiplier of 0.8. A discount back
        // to zero leaves the price at TalentCost, which CalculateDiscountCost does not report, so
        // the listeners are told here.
        if (CalculateDiscountCost(1d - a_newValue / 100.0) == TalentCost)
        {
            OnHeroTalentCostChanged();
        }
        GlobalStats.HeroRelatedCostDiscount.Stat.OnStatValueChangedEvent += DiscountValueChangedHandler;
    }


    /// <summary>
    /// Calculates and updates the hero upgrade purchase cost.  Discount comes in as 0-1
    /// </summary>
    /// <param name="a_priceMultiplier">Percent discount as 0-1.</param>
    private BigInteger CalculateDiscountCost(double a_priceMultiplier)
    {
        BigInteger discountedCost = BigInteger.GetPercent(TalentCost, a_priceMultiplier);

        CostString = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(discountedCost);
        if (discountedCost != TalentCost)
        {
            // Listeners are told here only when the discount makes the price differ from
            // TalentCost; they receive the undiscounted TalentCost.
            OnHeroTalentCostChanged();
        }
        
        return discountedCost;
    }

    private void OnHeroTalentCostChanged()
    {
        // Guards against a listener raising the cost-changed path again while it is being
        // notified.
        if (m_loopDetector)
        {
            return;
        }

        m_loopDetector = true;
        if (OnHeroTalentCostChangedEvent != null)
        {
            OnHeroTalentCostChangedEvent(TalentCost);
        }
        m_loopDetector = false;
    }

    public void PurchaseTalent(int a_numPurchases)
    {
        IsPurchased = true;

        EventParticipant eventPartisipant = new EventParticipant();
        HeroEventData heroEventData = new HeroEventData();
        heroEventData.HeroData = m_heroInstance;
        heroEventData.EventCount = a_numPurchases;
        eventPartisipant.AddData(heroEventData);

        Singleton<EffectManager>.Instance().ApplyEffect(eventPartisipant, TalentAsset.Effect, false);
    }

    private BigInteger CalculateTalentCost(int a_level)
    {
        // The base cost is recomputed only on a level change; the discount is reapplied on every
        // call.
        if (CostLevel != a_level)
        {
            // Writes the level into the hero's stat so the cost stat's formula is evaluated for
            // that level.
            m_heroInstance.HeroStats.HeroTalentLevel.Set(a_level);
            TalentCost = m_heroInstance.HeroStats.HeroTalentCost.Value;
            CostLevel = a_level;
        }

        return CalculateDiscountCost(Game.instance.CalculatePercentDiscount());
    }

    private string GetTalentCostString(int a_level)
    {
        // The cached string is rebuilt when empty or built for another level.
        if (string.IsNullOrEmpty(CostString) || CostLevel != a_level)
        {
            CalculateTalentCost(a_level);
        }

        return CostString;
    }

    public BigInteger Cost()
    {
        return CalculateTalentCost(TalentAsset.Level);
    }

    public string CostAsString()
    {
        return GetTalentCostString(TalentAsset.Level);
    }

    public void UnregisterEvents()
    {
        GlobalStats.HeroRelatedCostDiscount.Stat.OnStatValueChangedEvent -= DiscountValueChangedHandler;
    }
}
