/*
 * Base for spells that cost inventory items. Cast checks the recipe quantities with CanCast,
 * consumes the items unless the spell is on the Relic tab, then calls the subclass's Process. On
 * success it posts tutorial triggers by tab, a marketing event for upgrades and an analytics
 * record. Refund credits the recipe items back, and GetRecipeItems lists the item assets without
 * quantities.
 */
using System.Collections.Generic;
using Platform;
using Platform.Utility;
using UnityEngine;

public abstract class SpellAsset : ItemAsset
{
    public SpellTab m_spellTab;

    public List<ItemQuantityAsset> m_recipeItems = new List<ItemQuantityAsset>();

    protected SpellAsset()
    {
    }

    public abstract bool Process();

    public List<ItemQuantityAsset> RecipeItems
    {
        get
        {
            return this.m_recipeItems;
        }
    }

    public SpellTab SpellTab
    {
        get
        {
            return this.m_spellTab;
        }
    }

    public bool CanCast()
    {
        foreach (ItemQuantityAsset current in this.m_recipeItems)
        {
            // Entries with no item are skipped and never block a cast; with a recipe needing 3 of
            // an item and 2 in inventory, this returns false.
            if (current.Item != null)
            {
                int quantity = InventoryManager.GetQuantity(current.Item.TID);
                if (quantity < current.Quantity)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public virtual bool Cast()
    {
        if (!this.CanCast())
        {
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_INSUFFICENT_RESOURCES_FOR_SPELL);
            return false;
        }
        // Relic-tab spells are not charged here and are not added to the lifetime cast count
        // below.
        bool isRelic = this.m_spellTab == SpellTab.Relic;
        if (!isRelic)
        {
            this.RemoveRecipeItems();
        }
        // Items are already removed when Process runs; a false result does not put them back in
        // this method.
        bool processed = this.Process();
        if (processed)
        {
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_CAST_SPELL);
            switch (this.m_spellTab)
            {
                case SpellTab.Upgrade:
                    MonoSingleton<MarketingManager>.Instance.PostEvent("FeastHallUpgrade", new object[]
                    {
                        FeastHall.m_instance.GetFeastHallCurrentLevel()
                    });
                    EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_CAST_FEASTHALL_UPGRADE_SPELL);
                    break;
                case SpellTab.Boost:
                    EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_CAST_BOOST_SPELL);
                    break;
            }
            // Logs the spell's template ID, the current level and the defeated count plus one,
            // with both stats cast to int.
            Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("SPELLCAST", new object[]
            {
                this.TID,
                (int)GlobalStats.CurrentLevel.Get(),
                (int)GlobalStats.CurrentDefeatedCount.Get() + 1
            });
        }
        // Counts every non-relic cast that passed CanCast, whether or not Process succeeded.
        if (!isRelic)
        {
            GlobalStats.LifetimeCastSpells.Add(1L);
        }
        return processed;
    }

    /// <summary>
    /// Each entry is credited back at its full recipe quantity under a Reward ledger reason.
    /// </summary>
    public void Refund()
    {
        foreach (ItemQuantityAsset current in this.m_recipeItems)
        {
            ItemAsset item = current.Item;
            int quantity = current.Quantity;
            bool exportToET = true;
            Accounting.PurchaseInfo annotations = new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward)
            {
                gameDetails = "Refunding spell items"
            };
            InventoryManager.AddItem(item, quantity, exportToET, annotations, true);
        }
    }

    public void RemoveRecipeItems()
    {
        foreach (ItemQuantityAsset current in this.m_recipeItems)
        {
            if (current.Item != null)
            {
                // Subtracts the exact recipe quantity under a Consume ledger reason; entries with
                // no item are skipped, as in CanCast.
                InventoryManager.SubtractItem(current.Item.TID, current.Quantity, true, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Consume));
            }
        }
    }

    /// <summary>
    /// Returns a fresh list in recipe order that keeps null items and drops the quantities.
    /// </summary>
    public List<ItemAsset> GetRecipeItems()
    {
        List<ItemAsset> list = new List<ItemAsset>();
        foreach (ItemQuantityAsset current in this.m_recipeItems)
        {
            list.Add(current.Item);
        }
        return list;
    }
}
