/*
 * Weighted random item pack keyed to heroes: each serialized set names a hero template ID, a
 * weight and a list of item template IDs. Roll rebuilds the list of sets whose hero is unlocked,
 * draws one set by weight and returns its item IDs, remembering that set's hero in m_heroTID.
 * GetHeroTemplate reads the remembered ID, so it reflects the most recent Roll.
 */
using System;
using System.Collections.Generic;
using Platform.Utility;
using UnityEngine;

public class QuestItemPack : ItemPackBase
{
    [Serializable]
    public class ItemSet
    {
        [SerializeField]
        [TemplateIDField(typeof(HeroTemplateAsset), "HeroTemplateAsset", "HeroTemplateAsset", new Type[]
        {
        })]
        private int m_heroTID;

        [SerializeField]
        private int m_weight;

        [TemplateIDField(typeof(ItemAsset), "Items", "Items", new Type[]
        {
        })]
        [SerializeField]
        private List<int> m_itemTIDs;

        public int HeroTID
        {
            get
            {
                return this.m_heroTID;
            }
        }

        public int Weight
        {
            get
            {
                return this.m_weight;
            }

            set
            {
                this.m_weight = value;
            }
        }

        public List<int> ItemTIDs
        {
            get
            {
                return this.m_itemTIDs;
            }
        }
    }

    [SerializeField]
    public List<ItemSet> m_sets = new List<ItemSet>();

    private readonly System.Random m_randomNum = new System.Random();

    private readonly List<ItemSet> m_availableSets = new List<ItemSet>();

    private int m_totalWeight;

    private int m_heroTID;

    private void Sort()
    {
        this.m_availableSets.Clear();
        this.m_totalWeight = 0;
        foreach (ItemSet itemSet in this.m_sets)
        {
            HeroInstance heroInstance = null;
            // The lookup is skipped when no GameClient exists or the set has no hero, and both
            // cases fall into the logged-error branch, which leaves the set out.
            if (MonoSingleton<GameClient>.HasInstance && itemSet.HeroTID != tid.NULL)
            {
                heroInstance = MonoSingleton<GameClient>.Instance.GetHeroInstanceByTID(itemSet.HeroTID, false);
            }
            if (heroInstance == null)
            {
                Platform.Logging.Logger.LogError("QuestItemPack", "Unable to get HeroInstance for Hero - " + itemSet.HeroTID);
            }
            else
            {
                if (!heroInstance.IsUnlocked)
                {
                    continue;
                }
                // A weight of zero or less is clamped to 1 and written back into the serialized
                // set, so such a set can still be drawn.
                itemSet.Weight = ((itemSet.Weight <= 0) ? 1 : itemSet.Weight);
                this.m_availableSets.Add(itemSet);
                this.m_totalWeight += itemSet.Weight;
            }
        }
        // Sorts heaviest first; the order does not change the odds, only which sets the draw walks
        // past first.
        this.m_availableSets.Sort((ItemSet a_left, ItemSet a_right) => a_right.Weight - a_left.Weight);
    }

    public override List<int> Roll()
    {
        this.Sort();
        List<int> fallbackItemTIDs = new List<int>();
        // The draw lies in 0..total-1; with no available sets the total is 0, Next(0) returns 0,
        // the loop never runs and an empty list is returned.
        int draw = this.m_randomNum.Next(this.m_totalWeight);
        foreach (ItemSet itemSet in this.m_availableSets)
        {
            // Example with weights 5, 3, 2 (total 10) and a draw of 6: 6-5=1 keeps going, then
            // 1-3=-2 selects the second set.
            draw -= itemSet.Weight;
            if (draw < 0)
            {
                this.m_heroTID = itemSet.HeroTID;
                // Returns the set's own list, not a copy.
                return itemSet.ItemTIDs;
            }
            // Since the draw is below the weight total, a non-empty loop always returns inside, so
            // the fallback list is returned only when no set is available; m_heroTID then keeps
            // its earlier value.
            fallbackItemTIDs = itemSet.ItemTIDs;
        }
        return fallbackItemTIDs;
    }

    public override HeroTemplateAsset GetHeroTemplate()
    {
        // Uses the hero chosen by the last Roll and returns null when GameClient finds no instance
        // for that ID.
        HeroInstance heroInstanceByTID = MonoSingleton<GameClient>.Instance.GetHeroInstanceByTID(this.m_heroTID, false);
        if (heroInstanceByTID == null)
        {
            return null;
        }
        return heroInstanceByTID.HeroTemplate;
    }
}
