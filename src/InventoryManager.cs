/*
 * Holds the game's item inventory as static state: a table from template ID to an item asset and a
 * count capped at 999, plus lists of the boosts held and of collected and locked spells per tab.
 * InitializeCR must run first. It loads the global item lists asynchronously, seeds each listed
 * item with quantity zero and sorts spells and pets into catalogues. LoadFromPersistence then
 * restores saved counts and allows saving. After that, AddItem and SubtractItem change counts,
 * record them in the accounting ledger, post tutorial and client events, and batch saves through a
 * one-shot timer. The rest rolls weighted loot and spawns pooled visuals near the enemy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using Accounting;
using Platform.Logging;
using UnityEngine;
using Logger = Platform.Logging.Logger;
using Random = System.Random;

public class InventoryManager
{    
    /// <summary>
    /// Resource SKU strings. LedgerItem and LoadFromPersistence pass the cauldron, ingredient and
    /// boost ones to Exchange.GetCurrency to find the accounting currency that records an item's
    /// count changes.
    /// </summary>
    public const string GOLD_SKU_ID = "KI-EVER-GOLD";
    public const string GEM_SKU_ID = "KI-EVER-PREMIUM-1";
    public const string ESSENCE_SKU_ID = "KI-EVER-RESOURCE-1";
    public const string CAULDRON_ITEM_TIER_0 = "KI-EVER-RESOURCE-2";
    public const string CAULDRON_ITEM_TIER_1 = "KI-EVER-RESOURCE-3";
    public const string CAULDRON_ITEM_TIER_2 = "KI-EVER-RESOURCE-4";
    public const string CAULDRON_ITEM_TIER_3 = "KI-EVER-RESOURCE-5";
    public const string INGREDIENT_TIER_1 = "KI-EVER-RESOURCE-6";
    public const string INGREDIENT_TIER_2 = "KI-EVER-RESOURCE-7";
    public const string INGREDIENT_TIER_3 = "KI-EVER-RESOURCE-8";
    public const string BOOST = "KI-EVER-RESOURCE-9";
    public const string SKILLPOINT_SKU_ID = "KI-EVER-RESOURCE-10";
    /// <summary>
    /// Ledger item-type category names. LedgerItem resolves them with Ledger.ItemType.GetItemType
    /// when a PurchaseInfo arrives without a type of its own.
    /// </summary>
    public const string ITEM_TYPE_BOOSTS = "Boosts";
    public const string ITEM_TYPE_INGREDIENT = "Items";
    public const string ITEM_TYPE_CAULDRON = "FoodItems";
    public const string ITEM_TYPE_ENCHANT_INGREDIENT = "EnchantItems";
    public const string ITEM_TYPE_QUEST_INGREDIENT = "QuestItems";
    public const string ITEM_TYPE_FEAST_HALL_UPGRADE_INGREDIENT = "FeastHallItems";
    /// <summary>
    /// Kinds of currency that SpawnResource can show. SKILLPOINTS has no prefab case there, so
    /// asking for it logs an error and spawns nothing.
    /// </summary>
    public enum ResourceType
    {
        GOLD,
        ESSENCE,
        GEMS,
        SKILLPOINTS
    }
    
    /// <summary>
    /// Upper bound on any single item's quantity. AddItem clamps to it, so a stack never holds more
    /// than 999.
    /// </summary>
    private const int m_inventoryMax = 999;
    private const string SUBSYSTEM = "InventoryManager";
    /// <summary>
    /// ID of the pending delayed-save timer, or null when none is pending.
    /// WriteToPersistenceDelayed sets it and WriteToPersistence clears it, which is how repeated
    /// changes collapse into one save.
    /// </summary>
    private static string s_timerId;
    /// <summary>
    /// Subscribers are told after a boost's count rises in AddItem or falls in SubtractItem; they
    /// receive the live ItemData, so Quantity already shows the new count.
    /// </summary>
    public static Action<ItemData> OnBoostItemAddedEvent { get; set; }
    public static Action<ItemData> OnBoostItemRemovedEvent { get; set; }
    public static bool IsInitialized { get; private set; }
    /// <summary>
    /// Set by LoadFromPersistence before it restores anything; WriteToPersistence refuses to run
    /// while this is false so an empty, not-yet-loaded inventory cannot overwrite the saved one.
    /// </summary>
    public static bool PersistenceLoaded { get; private set; }
    /// <summary>
    /// Every known item keyed by template ID; entries are created once at initialization with
    /// quantity zero and are never removed, so "not owned" means a quantity of zero, not a missing
    /// key.
    /// </summary>
    private static readonly Dictionary<int, ItemData> m_inventory = new Dictionary<int, ItemData>();
    private static readonly List<BoostAsset> m_collectedBoosts = new List<BoostAsset>();
    private static readonly List<SpellAsset> m_collectedBoostSpells = new List<SpellAsset>();
    private static readonly List<SpellAsset> m_collectedUpgradeSpells = new List<SpellAsset>();
    private static readonly List<SpellAsset> m_collectedQuestSpells = new List<SpellAsset>();
    private static readonly List<SpellAsset> m_collectedWarSpells = new List<SpellAsset>();
    private static readonly List<SpellAsset> m_collectedRelicSpells = new List<SpellAsset>();
    /// <summary>
    /// Boost spells whose CanCast check currently fails; CheckBoostSpells moves them to
    /// m_collectedBoostSpells once they become castable.
    /// </summary>
    private static List<SpellAsset> m_lockedBoostSpells = new List<SpellAsset>();
    /// <summary>
    /// Catalogues list every spell or pet of a kind regardless of ownership; they are filled once
    /// by InitializeCR and read through GetSpellCatalogue.
    /// </summary>
    private static readonly List<ItemAsset> m_BoostSpellCatalogue = new List<ItemAsset>();
    private static readonly List<ItemAsset> m_UpgradeSpellCatalogue = new List<ItemAsset>();
    private static readonly List<ItemAsset> m_QuestSpellCatalogue = new List<ItemAsset>();
    private static readonly List<ItemAsset> m_RelicSpellCatalogue = new List<ItemAsset>();
    private static readonly List<ItemAsset> m_PetCatalogue = new List<ItemAsset>();
    /// <summary>
    /// Shared generator for GetLoot's weighted rolls.
    /// </summary>
    private static readonly Random m_random = new Random();
    /// <summary>
    /// Loading is treated as finished once one loaded list exists for each requested list TID; the
    /// argument is not consulted, only the two static lists are compared.
    /// </summary>
    private static bool IsItemListLoading(List<GlobalItemListAsset> a_itemLists)
    {
        return m_itemLists.Count != m_itemListTIDs.Count;
    }

    /// <summary>
    /// Filled by GlobalItemListAssetLoaded as each async load completes; InitializeCR polls its
    /// count against m_itemListTIDs.
    /// </summary>
    private static List<GlobalItemListAsset> m_itemLists = new List<GlobalItemListAsset>();
    private static List<int> m_itemListTIDs = new List<int>();
    
    /// <summary>
    /// Coroutine that builds the inventory. Each frame it yields lets the async loads progress, and
    /// IsInitialized is only set at the very end, so callers must wait for it before adding or
    /// querying items.
    /// </summary>
    public static IEnumerator InitializeCR()
    {
        // Yields one frame before starting work.
        yield return null;
        ThreadPriority currPriority = Application.backgroundLoadingPriority;
        // Raises the background loading priority for the asset loads and restores the previous
        // value once the lists are in.
        Application.backgroundLoadingPriority = ThreadPriority.High;

        Stopwatch opTime = Stopwatch.StartNew();

        // Without client constants no lists are loaded and the inventory stays empty, but the
        // coroutine still finishes and marks itself initialized.
        if (Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants)
        {
            m_itemListTIDs = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.MasterItemLists;
            
            foreach (int listTid in m_itemListTIDs)
            {
                // Starts one async load per list TID; each completion lands in
                // GlobalItemListAssetLoaded, which appends to m_itemLists.
                Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<GlobalItemListAsset>(listTid, new AssetFactory.LoadDelegate(GlobalItemListAssetLoaded)), "GlobalItemListAssetLoaded");
            }
            
            // Waits a frame at a time until as many lists have arrived as were requested.
            while (IsItemListLoading(m_itemLists))
            {
                yield return null;    
            }

            // Seeding happens only after every list is present, so items that appear in several
            // lists are added once, by the first list that names them.
            for (int currList = 0; currList < m_itemLists.Count; currList++)
            {
                ItemAssetLoaded(m_itemLists[currList]);
            }
        }

        Application.backgroundLoadingPriority = currPriority;

        // Sorts every known item into catalogues by its runtime type. Boost spells all start as
        // locked until LoadFromPersistence reclassifies them by CanCast. Quest spells count as
        // collected from the start. Items matching none of the types are only kept in the
        // inventory.
        var allitems = GetAllItems();
        foreach (ItemAsset spell in allitems)
        {
            if (spell is BoostSpellAsset)
            {
                m_lockedBoostSpells.Add(spell as SpellAsset);
                m_BoostSpellCatalogue.Add(spell);
            } else if (spell is QuestSpellAsset)
            {
                m_QuestSpellCatalogue.Add(spell);
                m_collectedQuestSpells.Add(spell as SpellAsset);
            } else if (spell as UpgradeSpellAsset)
            {
                m_UpgradeSpellCatalogue.Add(spell);
            } else if (spell as RelicSpellAsset)
            {
                m_RelicSpellCatalogue.Add(spell);
            }
            else if (spell as PetAsset)
            {
                m_PetCatalogue.Add(spell);
            }
        }
        
        opTime.Stop();
        Logger.LogStatus(SUBSYSTEM, "InventoryManager::Initialize took - " + opTime.ElapsedMilliseconds);

        IsInitialized = true;
    }

    /// <summary>
    /// Async-load callback. A null or non-list result is ignored, so that list is never counted as
    /// loaded.
    /// </summary>
    private static void GlobalItemListAssetLoaded(object a_pObject)
    {
        GlobalItemListAsset globalItemList = (GlobalItemListAsset)a_pObject;
        if (globalItemList != null)
        {
            m_itemLists.Add(globalItemList);    
        }
    }
    
    /// <summary>
    /// Adds each item of a loaded list with quantity zero, keeping the first entry when a TID
    /// repeats across lists.
    /// </summary>
    private static void ItemAssetLoaded(GlobalItemListAsset a_globalList)
    {       
        if (a_globalList == null)
        {
            return;
        }
        
        foreach (var item in a_globalList.ItemList)
        {
            if (!m_inventory.ContainsKey(item.TID))
            {
                m_inventory.Add(item.TID, new ItemData(item, 0));
            }            
        }       
    }

    /// <summary>
    /// Resets collected spell lists and item counts. With a_clearPremium false, boosts whose
    /// IsInstantUse is true survive: they stay in m_collectedBoosts and keep their quantity, while
    /// every other item drops to zero.
    /// </summary>
    private static void Clear(bool a_clearPremium = true)
    {
        if (a_clearPremium)
        {
            m_collectedBoosts.Clear();
        }
        else
        {
            // Copies the instant-use boosts aside so the collected list can be cleared and
            // refilled with only them.
            List<BoostAsset> premiumBoosts = new List<BoostAsset>();
            for (int itBoost = 0; itBoost < m_collectedBoosts.Count; itBoost++)
            {
                BoostAsset boost = m_collectedBoosts[itBoost];
                if (boost != null && boost.IsInstantUse)
                {
                    premiumBoosts.Add(boost);
                }
            }

            m_collectedBoosts.Clear();
            m_collectedBoosts.AddRange(premiumBoosts);
        }

        // Quest spells are not cleared here, so they stay collected across a clear or reload.
        m_collectedBoostSpells.Clear();
        m_collectedUpgradeSpells.Clear();
        m_collectedWarSpells.Clear();
        m_collectedRelicSpells.Clear();

        foreach (var item in m_inventory)
        {
            if (a_clearPremium)
            {
                item.Value.Quantity = 0;
            }
            else
            {
                BoostAsset item_asset = item.Value.Item as BoostAsset;
                // Keeps the count only for boosts that survived the filter above; any other item,
                // including non-boosts, is zeroed.
                if (item_asset == null || !m_collectedBoosts.Contains(item_asset))
                {
                    item.Value.Quantity = 0;
                }
            }
        }
    }

    /// <summary>
    /// True while a delayed save is queued.
    /// </summary>
    private static bool TimerRunning
    {
        get
        {
            return !string.IsNullOrEmpty(s_timerId);
        }
    }

    /// <summary>
    /// Queues a save after a 1.0 delay unless one is already queued, so many changes in quick
    /// succession produce a single WriteToPersistence call.
    /// </summary>
    public static void WriteToPersistenceDelayed ()
    {
        if (!TimerRunning)
        {
            s_timerId = GameUtils.AddTimer(WriteToPersistence, "InvMan:WriteToPersistence", 1.0f);
        }
    }
    
    /// <summary>
    /// Writes every owned item (quantity above zero) as a TID/quantity pair through the
    /// PersistenceManager, then clears the pending timer so the next change can queue a new save.
    /// </summary>
    public static void WriteToPersistence()
    {
        if (!PersistenceLoaded)
        {
            Logger.LogError(SUBSYSTEM, "Attempted to save inventory before it is loaded");
            return;
        }
        
        Logger.LogStatus(SUBSYSTEM, "Saving to persistence");
        // An empty table means initialization never loaded any items; saving then would store
        // nothing, so it returns without writing.
        if (m_inventory == null || m_inventory.Count == 0)
        {
            Logger.LogStatus(SUBSYSTEM, "Inventory not written to persistence because m_inventory was null or m_inventory.Count was 0");
            return;
        }

        PersistedData data = new PersistedData();

        foreach (var entry in m_inventory)
        {
            //the qpsell that is missing its questeventasset can stay out of persistence
            ItemData itemData = entry.Value;
            
            // Entries with no asset and quest spells are skipped; quest spells are already marked
            // collected by initialization, so they are not restored from the save.
            if (itemData.Item == null || itemData.Item is QuestSpellAsset)
            {
                continue;
            }
            
            if (itemData.Quantity > 0)
            {
                // TIDs are stored as unsigned values and cast back to int on load.
                data.m_items.Add(new PersistedItem((uint)entry.Key, itemData.Quantity));
            }
        }
        
        Singleton<PersistenceManager>.Instance().SaveObject(data);
        
        // Cancels the timer in case this save was called directly while a delayed one was still
        // queued, then marks no save as pending.
        Runnable.Cancel(s_timerId);
        s_timerId = null;

        Logger.LogStatus(SUBSYSTEM, "Finished saving to persistence");
    }

    /// <summary>
    /// Rebuilds counts from the saved data. It fully clears first, so saved quantities replace,
    /// rather than add to, whatever was held. Adds go through AddItem with notifications, ledger
    /// and per-add saves off. One delayed save and a boost-spell refresh follow.
    /// </summary>
    public static void LoadFromPersistence()
    {
        Logger.LogStatus(SUBSYSTEM, "Loading from persistence");
        Clear();
        // Set before any items are restored so the delayed save scheduled at the end is not
        // refused.
        PersistenceLoaded = true;

        PersistedData data = Singleton<PersistenceManager>.Instance().GetObject<PersistedData>();
        if (data == null || data.m_items == null)
        {
            Logger.LogStatus(SUBSYSTEM, "No items to load from persistence; inventory is empty");
            return;
        }

        // Running total of all boost quantities in the save, handed to the boost accounting
        // currency as its stored balance. For example, saved counts of 3 bronze and 2 gold boosts
        // give 5.
        int nIngredientBoosts = 0;
        
        foreach (PersistedItem persistedItem in data.m_items)
        {
            ItemData itemData;
            if (TryGetItemData((int)persistedItem.m_itemID, out itemData))
            {
                //This is a fix for the case where we migrated from boost stored by tid to stored by quanity only.
                if (itemData.Item.ItemBaseType == ItemAsset.ItemType.BOOST_BRONZE ||
                    itemData.Item.ItemBaseType == ItemAsset.ItemType.BOOST_SILVER ||
                    itemData.Item.ItemBaseType == ItemAsset.ItemType.BOOST_GOLD ||
                    itemData.Item.ItemBaseType == ItemAsset.ItemType.BOOST_PREMIUM)
                {
                    nIngredientBoosts += persistedItem.m_quantity;
                }
            }

            // Passing a null PurchaseInfo keeps these restored counts out of the ledger; the boost
            // currency gets its total from LoadFromStorage instead.
            AddItem((int)persistedItem.m_itemID, persistedItem.m_quantity, false, null, false);
        }
        
        Currency boostAccountingCurrency = Exchange.GetCurrency(InventoryManager.BOOST);
        if (boostAccountingCurrency != null)
        {
            boostAccountingCurrency.LoadFromStorage(nIngredientBoosts);
        }
        WriteToPersistenceDelayed();
        // Re-sorts boost spells now that saved items may have made some castable.
        UpdateLockedBoostSpells();
        
        Logger.LogStatus(SUBSYSTEM, "Finished loading from persistence");
    }

    /// <summary>
    /// Splits the boost-spell catalogue into collected (CanCast true) and locked lists from
    /// scratch. It is called after load and one frame after each subtraction, because spending
    /// items can make a spell uncastable again.
    /// </summary>
    private static void UpdateLockedBoostSpells()
    {
        m_lockedBoostSpells.Clear();
        m_collectedBoostSpells.Clear();
        
        List<ItemAsset> boostSpells = GetSpellCatalogue(SpellTab.Boost);
        
        foreach (var entry in boostSpells)
        {
            // The boost catalogue only receives BoostSpellAsset instances in InitializeCR, so this
            // cast matches what was stored.
            BoostSpellAsset bs = (BoostSpellAsset)entry;
            if (bs.CanCast())
            {
                m_collectedBoostSpells.Add(bs);
            }
            else
            {
                m_lockedBoostSpells.Add(bs);
            }
        }
    }

    /// <summary>
    /// Zeroes every count and clears collected boosts, then saves immediately instead of waiting
    /// for the timer.
    /// </summary>
    public static void ResetPersistence()
    {
        Clear();
        WriteToPersistence();
    }

    /// <summary>
    /// Lookup used by most public methods. A miss logs an error and returns false, so an unknown
    /// TID is reported once here and callers only need to bail out.
    /// </summary>
    private static bool TryGetItemData(int a_tid, out ItemData a_itemData)
    {
        if (m_inventory.TryGetValue(a_tid, out a_itemData))
        {
            return true;
        }

        Logger.LogError(SUBSYSTEM, "Tried to get an invalid item with TID " + a_tid);
        return false;
    }

    /// <summary>
    /// Convenience overload that forwards by TID; a null asset is logged and rejected.
    /// </summary>
    public static bool AddItem(ItemAsset a_item, int a_quantity, bool a_notify, PurchaseInfo a_purchaseInfo, bool a_writeToPersist = true)
    {
        if (a_item != null)
        {
            return AddItem(a_item.TID, a_quantity, a_notify, a_purchaseInfo, a_writeToPersist);
        }
        else
        {
            Logger.LogError(SUBSYSTEM, "Tried to add null item");
            return false;
        }
    }

    /// <summary>
    /// Adds up to a_quantity of an item and returns true once the TID is known and the quantity is
    /// at least 1. It still returns true when the stack is already full and nothing is added. The
    /// optional steps are keyed by flags: ledger entry when purchase info is given, boost and spell
    /// bookkeeping by asset type, client events when a_notify is set, and a delayed save when
    /// a_writeToPersist is set.
    /// </summary>
    public static bool AddItem(int a_tid, int a_quantity, bool a_notify, PurchaseInfo a_purchaseInfo, bool a_writeToPersist = true)
    {
        if (a_quantity < 1)
        {
            return false;
        }

        ItemData data;
        if (!TryGetItemData(a_tid, out data))
        {
            return false;
        }

        // Clamps to the room left under the cap. For example, holding 995 and adding 10 gives
        // quantityAdded = min(999 - 995, 10) = 4, leaving 999; only those 4 reach the ledger.
        int quantityAdded = Math.Min(m_inventoryMax - data.Quantity, a_quantity);
        data.Quantity += quantityAdded;        

        // safety net
        if (data.Quantity > m_inventoryMax)
        {
            data.Quantity = m_inventoryMax;
        }

        // Add the given quantity of Item to the Accounting.
        // Use an item type appropriate to the given item and category.
        if (a_purchaseInfo != null)
        {
            // Records only the amount actually added, not the amount requested.
            LedgerItem(data.Item, quantityAdded, a_purchaseInfo);
        }

        // A boost joins m_collectedBoosts once, however many copies arrive, and raises the
        // collect-boost tutorial triggers, client event and OnBoostItemAddedEvent on every add.
        BoostAsset boost = data.Item as BoostAsset;       

        if (boost != null)
        {
            if (!m_collectedBoosts.Contains(boost))
            {
                m_collectedBoosts.Add(boost);
            }
            
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_CUSTOM_CONDITION_CHECK);
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_BOOST_SPELL);

            EventParticipant participant = new EventParticipant();
            BoostCreateData boostCreateData = new BoostCreateData();
            boostCreateData.m_boost = boost;
            participant.AddData(boostCreateData);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_COLLECT_BOOST_SPELL, participant);
            OnBoostItemAdded(data);
        }

        SpellAsset spell = data.Item as SpellAsset;
        if (spell != null)
        {
            // Each spell tab keeps its own collected list. Adding an already collected spell only
            // raises its count, with no repeat tutorial trigger. A boost spell that cannot yet be
            // cast is not collected here.
            switch (spell.SpellTab)
            {
                case SpellTab.Boost:
                    if (!m_collectedBoostSpells.Contains(spell) && spell.CanCast())
                    {
                        m_collectedBoostSpells.Add(spell);
                        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_BOOST_SPELL);
                        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(
                            ClickerEvents.EVENT_ON_COLLECT_BOOST_SPELL,
                                new EventParticipant()
                            );
                    }
                    break;
                case SpellTab.Quest:
                    if (!m_collectedQuestSpells.Contains(spell))
                    {
                        m_collectedQuestSpells.Add(spell);
                        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_QUEST_SPELL);
                    }
                    break;
                case SpellTab.Relic:
                    if (!m_collectedRelicSpells.Contains(spell))
                    {
                        m_collectedRelicSpells.Add(spell);
                        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_RELIC_SPELL);
                    }
                    break;
                case SpellTab.Upgrade:
                    if (!m_collectedUpgradeSpells.Contains(spell))
                    {
                        m_collectedUpgradeSpells.Add(spell);
                        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_UPGRADE_SPELL);
                    }
                    break;
                case SpellTab.War:
                    if (!m_collectedWarSpells.Contains(spell))
                    {
                        m_collectedWarSpells.Add(spell);
                        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_WAR_SPELL);
                    }
                    break;
            }           
        }

        // Only plain items may unlock boost spells. Spells and boosts skip this, which also stops
        // CheckBoostSpells' own AddItem calls for spells from re-entering it.
        if ((boost == null) && (spell == null))
        {
            if (a_notify)
            {
                CheckBoostSpells(data);
            }
            
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_ITEM);
        }

        // Without a client or event manager the method returns here, so notifications and the
        // delayed save are both skipped even if requested.
        if (!Platform.Utility.MonoSingleton<GameClient>.HasInstance || Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager == null)
        {
            return true;
        }

        if (a_notify)
        {
            var participant = new EventParticipant();
            // Reports the new total quantity held, not the amount added.
            participant.AddData(new ItemEventData { Item = data.Item, Quantity = data.Quantity });
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, participant);
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_ITEM);
        }

        if (a_writeToPersist)
        {
            WriteToPersistenceDelayed();
        }

        return true;
    }

    /// <summary>
    /// Collects every locked boost spell that has become castable, adding one copy of each with
    /// notifications on and showing an unlock banner. Matches are collected into spellsToRemove and
    /// taken off the locked list only after the loop, because removing them while enumerating
    /// m_lockedBoostSpells would invalidate the enumerator.
    /// </summary>
    private static void CheckBoostSpells(ItemData itemData)
    {
        List<SpellAsset> spellsToRemove = new List<SpellAsset>();

        if (m_lockedBoostSpells.Count != 0)
        {
            foreach (SpellAsset sa in m_lockedBoostSpells)
            {
                if (sa == null)
                    continue;

                if (sa.CanCast())
                {
                    // The added item is a spell, so this inner AddItem goes through the Boost
                    // spell tab branch and never calls back into CheckBoostSpells.
                    AddItem(sa.TID, 1, true, null, false);
                    spellsToRemove.Add(sa);

                    LocalizationText locText = new LocalizationText("Spell", "SpellUnloced");
                    Platform.Utility.MonoSingleton<ItemBannerManager>.Instance.ShowGeneric(sa.IconTID, locText.Text, false);

                    Platform.Utility.MonoSingleton<ItemBannerManager>.Instance.Resume();
                }
            }

            // One delayed save covers all spells unlocked in this pass, since the inner AddItem
            // calls skip their own save.
            WriteToPersistenceDelayed();
        }

        foreach (SpellAsset spellToRemove in spellsToRemove)
        {
            m_lockedBoostSpells.Remove(spellToRemove);
        }
    }

    /// <summary>
    /// Removes a_quantity of an item and returns true on success. It fails on an unknown TID, a
    /// quantity below 1, more than is held, or an item flagged unique; unique items can never be
    /// spent. Boost-spell refresh, the removal event and saving run one frame later in
    /// PostSubstractDelayedItemsCR.
    /// </summary>
    public static bool SubtractItem(int a_tid, int a_quantity, bool a_notify, PurchaseInfo a_purchaseInfo)
    {
        ItemData data;
        if (!TryGetItemData(a_tid, out data))
        {
            Logger.LogError(SUBSYSTEM, string.Format("Tried to add invalid item with TID {0}" , a_tid));
            return false;
        }
        
        if (a_quantity < 1 || GetQuantity(a_tid) < a_quantity)
        {
            Logger.LogStatus(SUBSYSTEM, "not enough quantity for subtraction");
            return false;
        }

        if (data.Item.IsUnique)
        {
            Logger.LogStatus(SUBSYSTEM, "failing to subtract item due to being unique");
            return false;
        }

        data.Quantity -= a_quantity;
        // Guards the floor at zero; the quantity check above already keeps the result
        // non-negative.
        if (data.Quantity < 0)
        {
            data.Quantity = 0;
        }

        BoostAsset boost = data.Item as BoostAsset;
        if (boost != null)
        {
            // A boost leaves the collected list only when its last copy is spent, but
            // OnBoostItemRemovedEvent fires on every subtraction.
            if (data.Quantity == 0)
            {
                m_collectedBoosts.Remove(boost);
            }
            OnBoostItemRemoved(data);
        }

        // The ledger receives the negative amount, which LedgerItem turns into a currency
        // Subtract.
        LedgerItem(data.Item, -a_quantity, a_purchaseInfo);

        // Passes the remaining quantity, which becomes the Quantity in the removal event.
        StartPostSubtractDelayedItems(data.Item, data.Quantity, a_notify);

        return true;
    }

    /// <summary>
    /// Runs the post-subtraction work as a coroutine through Runnable.
    /// </summary>
    static void StartPostSubtractDelayedItems(ItemAsset a_item, int a_quantity, bool a_notify)
    {
        Runnable.Run(PostSubstractDelayedItemsCR(a_item, a_quantity, a_notify), "PostSubtractDelayedItems");
    }

    /// <summary>
    /// Waits one frame before refreshing boost spells, sending EVENT_ON_ITEM_REMOVED and queuing a
    /// save.
    /// </summary>
    static IEnumerator PostSubstractDelayedItemsCR(ItemAsset a_item, int a_quantity, bool a_notify)
    {
        yield return null;

        UpdateLockedBoostSpells();

        if (a_notify && Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            var participant = new EventParticipant();
            participant.AddData(new ItemEventData { Item = a_item, Quantity = a_quantity });
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, participant);
        }

        WriteToPersistenceDelayed();
    }

    /// <summary>
    /// Books a quantity change against the accounting currency for the item's base type. Items
    /// whose type has no currency here are not booked at all. The passed PurchaseInfo is changed in
    /// place: its item type is filled in when missing, and its quantity and, if unset, its template
    /// ID are overwritten.
    /// </summary>
    static void LedgerItem(ItemAsset a_item, int a_quantity, PurchaseInfo a_purchaseInfo)
    {
        Currency accountingCurrency = null;

        // Set the currency based on the category and item type.
        switch (a_item.ItemBaseType)
        {
            // The four cauldron tiers each map to their own currency but share the cauldron ledger
            // category when no item type was supplied.
            case ItemAsset.ItemType.CAULDRON_OTHER:
                accountingCurrency = Exchange.GetCurrency(InventoryManager.CAULDRON_ITEM_TIER_0);
                if (a_purchaseInfo.itemType == null || a_purchaseInfo.itemType == Ledger.ItemType.None)
                {
                    a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_CAULDRON);
                }
                break;
            case ItemAsset.ItemType.BRONZE_CAULDRON:
                accountingCurrency = Exchange.GetCurrency(InventoryManager.CAULDRON_ITEM_TIER_1);
                if (a_purchaseInfo.itemType == null || a_purchaseInfo.itemType == Ledger.ItemType.None)
                {
                    a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_CAULDRON);
                }
                break;
            case ItemAsset.ItemType.SILVER_CAULDRON:
                accountingCurrency = Exchange.GetCurrency(InventoryManager.CAULDRON_ITEM_TIER_2);
                if (a_purchaseInfo.itemType == null || a_purchaseInfo.itemType == Ledger.ItemType.None)
                {
                    a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_CAULDRON);
                }
                break;
            case ItemAsset.ItemType.GOLD_CAULDRON:
                accountingCurrency = Exchange.GetCurrency(InventoryManager.CAULDRON_ITEM_TIER_3);
                if (a_purchaseInfo.itemType == null || a_purchaseInfo.itemType == Ledger.ItemType.None)
                {
                    a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_CAULDRON);
                }
                break;
            // Ingredient tiers and the four boost types pick a currency only; their category is
            // chosen after the switch.
            case ItemAsset.ItemType.BRONZE_INGREDIENT:
                accountingCurrency = Exchange.GetCurrency(InventoryManager.INGREDIENT_TIER_1);
                break;
            case ItemAsset.ItemType.SILVER_INGREDIENT:
                accountingCurrency = Exchange.GetCurrency(InventoryManager.INGREDIENT_TIER_2);
                break;
            case ItemAsset.ItemType.GOLD_INGREDIENT:
                accountingCurrency = Exchange.GetCurrency(InventoryManager.INGREDIENT_TIER_3);
                break;
            // All boost grades share one boost currency, matching the single total that
            // LoadFromPersistence loads into it.
            case ItemAsset.ItemType.BOOST_BRONZE:
            case ItemAsset.ItemType.BOOST_SILVER:
            case ItemAsset.ItemType.BOOST_GOLD:
            case ItemAsset.ItemType.BOOST_PREMIUM:
                accountingCurrency = Exchange.GetCurrency(InventoryManager.BOOST);
                break;
        }
        
        // No matching currency, either from the type or from Exchange, means nothing is recorded.
        if (accountingCurrency == null)
        {
            return;
        }

        // For non-cauldron item categories, set the item type.
        if ((a_purchaseInfo.itemType == null || a_purchaseInfo.itemType == Ledger.ItemType.None))
        {
            // The ItemType for the given boost, which was set in the asset, was translated
            // into the accounting category of Boosts by the switch above.
            if (a_item.ItemBaseType == ItemAsset.ItemType.BOOST_BRONZE ||
                a_item.ItemBaseType == ItemAsset.ItemType.BOOST_SILVER ||
                a_item.ItemBaseType == ItemAsset.ItemType.BOOST_GOLD ||
                a_item.ItemBaseType == ItemAsset.ItemType.BOOST_PREMIUM)
            {
                a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_BOOSTS);
            }
            else
            {
                // Non-boost items take their category from the ingredient type; an ingredient type
                // outside these four leaves the item type as it was.
                switch (a_item.ItemIngredientType)
                {
                    case ItemAsset.IngredientType.ENCHANT:
                        a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_ENCHANT_INGREDIENT);
                        break;
                    case ItemAsset.IngredientType.QUEST:
                        a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_QUEST_INGREDIENT);
                        break;
                    case ItemAsset.IngredientType.FEAST_HALL_UPGRADE:
                        a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_FEAST_HALL_UPGRADE_INGREDIENT);
                        break;
                    case ItemAsset.IngredientType.DEFAULT:
                        a_purchaseInfo.itemType = Ledger.ItemType.GetItemType(InventoryManager.ITEM_TYPE_INGREDIENT);
                        break;
                }
            }
        }

        a_purchaseInfo.quantity = a_quantity;
        if (a_purchaseInfo.templateId == tid.NULL)
        {
            a_purchaseInfo.templateId = (uint)a_item.TID;
        }

        // Positive amounts are added and negative ones subtracted as their absolute value; zero
        // books nothing.
        if (a_quantity > 0)
        {
            accountingCurrency.Add(a_quantity, a_purchaseInfo);
        }
        else if (a_quantity < 0)
        {
            accountingCurrency.Subtract(-a_quantity, a_purchaseInfo);
        }
    }

    /// <summary>
    /// Raises OnBoostItemAddedEvent only when something has subscribed.
    /// </summary>
    private static void OnBoostItemAdded(ItemData a_itemData)
    {
        if(OnBoostItemAddedEvent != null)
        {
            OnBoostItemAddedEvent(a_itemData);
        }
    }

    /// <summary>
    /// Raises OnBoostItemRemovedEvent only when something has subscribed.
    /// </summary>
    private static void OnBoostItemRemoved(ItemData a_itemData)
    {
        if(OnBoostItemRemovedEvent != null)
        {
            OnBoostItemRemovedEvent(a_itemData);
        }
    }

    // Upgrade a_numberOfUpgrades sets of a boost to its upgraded boost; -1 upgrades as many as possible
    public static bool UpgradeBoost(int a_boostTID, int a_numberOfUpgrades = 1)
    {
        // Zero upgrades is rejected outright; -1 is resolved to the maximum affordable count
        // further down.
        if (a_numberOfUpgrades == 0)
        {
            return false;
        }

        ItemData spentData;
        if (!TryGetItemData(a_boostTID, out spentData) || spentData == null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("UpgradeBoost - Unable to get boost by tid - {0}", a_boostTID));
            return false;
        }

        BoostAsset boost = spentData.Item as BoostAsset;
        if (boost == null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("UpgradeBoost - Item is not a BoostAsset - {0}", spentData.Item));
            return false;
        }

        ItemData receiveData;
        // Each boost names the TID it upgrades into; that target must be a known item and itself a
        // boost.
        if (!TryGetItemData(boost.BoostUpgradeTID, out receiveData) || receiveData == null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("UpgradeBoost - Boost does not have a boost to upgrade to - {0}",
                boost));
            return false;
        }

        BoostAsset upgradedBoost = receiveData.Item as BoostAsset;
        if (upgradedBoost == null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("UpgradeBoost - Upgraded Boost Item is not a BoostAsset - {0}",
                receiveData.Item));
            return false;
        }
        
        // The exchange rate comes from client constants for this boost: BoostAmountNeeded copies
        // are spent to get BoostAmountGiven copies of the upgraded boost, and both must be
        // positive.
        ClientConstants.BoostUpgradeData boostUpgradeData = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.GetBoostUpgradeData(boost);
        if (boostUpgradeData == null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("UpgradeBoost - Unable to get BoostUpgradeData for boost - {0}", boost));
            return false;
        }

        if (boostUpgradeData.BoostAmountNeeded <= 0 || boostUpgradeData.BoostAmountGiven <= 0)
        {
            Logger.LogError(SUBSYSTEM, string.Format("UpgradeBoost - Boost upgrade data is invalid - Type[{0}] AmountNeeded[{1}] AmountGiven[{2}]",
                boost.ItemBaseType, boostUpgradeData.BoostAmountNeeded, boostUpgradeData.BoostAmountGiven));
            return false;
        }

        if (a_numberOfUpgrades == -1)
        {
            // Integer division gives the number of whole sets held. For example, 17 boosts with 5
            // needed per set gives 3 upgrades.
            a_numberOfUpgrades = spentData.Quantity / boostUpgradeData.BoostAmountNeeded;
        }

        // Continuing the example with 1 given per set: 15 are removed and 3 are added, leaving 2
        // of the original boost.
        int amountToRemove = a_numberOfUpgrades*boostUpgradeData.BoostAmountNeeded;
        int amountToAdd = a_numberOfUpgrades*boostUpgradeData.BoostAmountGiven;
        
        // Fails without changing anything when no whole set can be formed or more would be spent
        // than is held.
        if (amountToRemove == 0 || amountToAdd == 0 || amountToRemove > spentData.Quantity)
        {
            Logger.LogStatus(SUBSYSTEM, string.Format("UpgradeBoost - Not enough boosts for upgrade - BoostsToRemove[{0}] BoostsToAdd[{1}] TotalBoosts[{2}] Boost[{3}]",
                amountToRemove, amountToAdd, spentData.Quantity, spentData.Item));
            return false;
        }

        // remove boosts and add boosts
        SubtractItem(boost.TID, amountToRemove, true, 
            new PurchaseInfo(Ledger.Reason.Consume));
        // Both sides are booked with the Consume reason, and the upgraded boosts are added with
        // notification and a delayed save.
        AddItem(upgradedBoost.TID, amountToAdd, true, 
            new PurchaseInfo(Ledger.Reason.Consume), true);

        return true;
    }

    /// <summary>
    /// Returns the asset for a TID, or null after the lookup logs an error.
    /// </summary>
    public static ItemAsset GetItem(int a_tid)
    {
        ItemData itemData;
        return !TryGetItemData(a_tid, out itemData) ? null : itemData.Item;
    }

    /// <summary>
    /// Returns -1, after logging, for an unknown TID. Callers comparing against a positive amount
    /// therefore treat an unknown item as not held.
    /// </summary>
    public static int GetQuantity(int a_tid)
    {
        ItemData itemData;
        return !TryGetItemData(a_tid, out itemData) ? -1 : itemData.Quantity;
    }

    /// <summary>
    /// Only unique items that are already held are refused. An unknown item yields -1 from
    /// GetQuantity and is allowed.
    /// </summary>
    public static bool CanAdd(ItemAsset a_item)
    {
        if (a_item.IsUnique && GetQuantity(a_item.TID) > 0)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Same rule by TID. An unknown TID returns true here even though AddItem would later reject
    /// it.
    /// </summary>
    public static bool CanAdd(int a_tid)
    {
        ItemData itemData;
        if(!TryGetItemData(a_tid, out itemData))
        {
            return true;
        }

        if (itemData.Item.IsUnique && itemData.Quantity > 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Linear search by display name, ignoring case under the current culture; returns the first
    /// match in dictionary enumeration order, or null.
    /// </summary>
    public static ItemAsset FindItemByName(string a_name)
    {
        foreach (var entry in m_inventory)
        {
            if (string.Equals(entry.Value.Item.Name, a_name, System.StringComparison.CurrentCultureIgnoreCase))
            {
                return entry.Value.Item;
            }
        }

        return null;
    }

    public static ItemAsset FindItemByTID(int a_tid)
    {
        ItemData itemData;
        if(TryGetItemData(a_tid, out itemData))
        {
            return itemData.Item;
        }

        return null;
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers alter inventory state
    /// directly.
    /// </summary>
    public static List<BoostAsset> GetCollectedBoosts()
    {
        return m_collectedBoosts;
    }

    public static bool HasAnyBoosts()
    {
        return !Enumerable_Extension.IsNullOrEmpty(m_collectedBoosts);
    }

    /// <summary>
    /// Returns the live collected list for the tab. A tab with no list, such as Pet, gets a fresh
    /// empty list on each call.
    /// </summary>
    public static List<SpellAsset> GetCollectedSpells(SpellTab a_spellTab)
    {
        switch (a_spellTab)
        {
            case SpellTab.Boost:
                return m_collectedBoostSpells;
            case SpellTab.Quest:
                return m_collectedQuestSpells;
            case SpellTab.Relic:
                return m_collectedRelicSpells;
            case SpellTab.Upgrade:
                return m_collectedUpgradeSpells;
            case SpellTab.War:
                return m_collectedWarSpells;
        }
        
        return new List<SpellAsset>();
    }

    /// <summary>
    /// Returns the live catalogue for the tab. War has no catalogue, so it returns a fresh empty
    /// list.
    /// </summary>
    public static List<ItemAsset> GetSpellCatalogue(SpellTab a_spellTab)
    {
        switch (a_spellTab)
        {
            case SpellTab.Boost:
                return m_BoostSpellCatalogue;
            case SpellTab.Quest:
                return m_QuestSpellCatalogue;
            case SpellTab.Upgrade:
                return m_UpgradeSpellCatalogue;
            case SpellTab.Relic:
                return m_RelicSpellCatalogue;
            case SpellTab.Pet:
                return m_PetCatalogue;
        }
        
        return new List<ItemAsset>();
    }
    /// <summary>
    /// Snapshot of every known asset, owned or not; the list is new but the assets are shared.
    /// </summary>
    public static List<ItemAsset> GetAllItems()
    {
        List<ItemAsset> items = new List<ItemAsset>();

        foreach (var entry in m_inventory)
        {
            items.Add(entry.Value.Item);
        }

        return items;
    }

    /// <summary>
    /// Like GetAllItems but filtered to assets flagged as cauldron items.
    /// </summary>
    public static List<ItemAsset> GetAllCauldronItems()
    {
        List<ItemAsset> items = new List<ItemAsset>();

        foreach (var entry in m_inventory)
        {
            if (entry.Value.Item.IsCauldronItem)
            {
                items.Add(entry.Value.Item);
            }
        }

        return items;
    }

    /// <summary>
    /// Pairs a loot candidate with the running total of weights up to and including it, which
    /// GetLoot's roll is compared against.
    /// </summary>
    private class ItemWeight
    {
        private readonly ItemAsset m_item;
        private readonly int m_weight;
        public ItemWeight(ItemAsset a_item, int a_weight)
        {
            m_item = a_item;
            m_weight = a_weight;
        }

        public ItemAsset Item
        {
            get { return m_item; }
        }

        public int Weight
        {
            get { return m_weight; }
        }
    }

    /// <summary>
    /// Mutable stack entry shared by reference. Changing Quantity on an instance handed out in
    /// events changes the inventory itself.
    /// </summary>
    public class ItemData
    {
        public ItemData(ItemAsset a_item, int a_quantity)
        {
            Item = a_item;
            Quantity = a_quantity;
        }

        public ItemAsset Item { get; private set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// One saved stack. Only fields flagged PF_SAVE are written by the persistence layer.
    /// </summary>
    [Serializable]
    public class PersistedItem
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public uint m_itemID;
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public int m_quantity;

        public PersistedItem()
        {
            m_itemID = 0;
            m_quantity = 0;
        }

        public PersistedItem(uint a_itemID = 0, int a_quantity = 0)
        {
            this.m_itemID = a_itemID;
            this.m_quantity = a_quantity;
        }
    }

    /// <summary>
    /// Root object stored and fetched through the PersistenceManager; the list starts empty rather
    /// than null.
    /// </summary>
    [Serializable]
    public class PersistedData
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<PersistedItem> m_items = new List<PersistedItem>();
    }

    /// <summary>
    /// Picks one item by weighted random choice among the table's eligible entries, or returns
    /// null. An entry is eligible when it has a TID, its minimum level is met, the item is known,
    /// the new-game and star counts fall in range, its drop conditions pass and CanAdd allows it.
    /// </summary>
    public static ItemAsset GetLoot(LootTableAsset a_lootTable)
    {
        if (a_lootTable == null)
        {
            return null;
        }

        // Create list of eligible loot
        List<ItemWeight> possibleLoot = new List<ItemWeight>();
        int totalWeight = 0;
        foreach (var lootEntry in a_lootTable.LootEntries)
        {
            if (lootEntry.ItemTID == tid.NULL || lootEntry.MinimumLevel > GlobalStats.CurrentLevel)
            {
                continue;
            }

            ItemAsset lootItem = FindItemByTID(lootEntry.ItemTID);            
            if (lootItem == null)
            {
                continue;
            }

            if (lootItem.NewGameCount > GlobalStats.NewGameCount.Value)
            {
                continue;
            }
            
            // Stars must be at least StarsCount and, when MaximumStars is non-zero, no more than
            // MaximumStars; zero means no upper limit.
            if (lootItem.StarsCount > GlobalStats.TotalStars.Value || (lootItem.MaximumStars != 0 && lootItem.MaximumStars < GlobalStats.TotalStars.Value))
            {
                continue;
            }

            if (lootEntry.CanDropConditions != null && !lootEntry.CanDropConditions.TestRequirement(null))
            {
                continue;
            }

            if (!CanAdd(lootEntry.ItemTID))
            {
                continue;
            }

            // The weight is that of the last level entry reached before one above the current
            // level. For example, entries at levels 1, 10 and 20 with the player at level 12 give
            // the level-10 weight, so the loop expects the order SortWeights leaves.
            lootItem.SortWeights();
            int weight = 0;
            foreach (LevelWeight levelWeight in lootItem.LevelWeights)
            {
                if (levelWeight.Level > GlobalStats.CurrentLevel)
                    break;
                
                weight = levelWeight.Weight;
            }           

            totalWeight += weight;
            // Stores the cumulative total, not the item's own weight. An item with weight 0
            // repeats the previous total and can never win the roll below.
            possibleLoot.Add(new ItemWeight(lootItem, totalWeight));
        }

        // The roll lies in [0, totalWeight). With no eligible weight the total is 0,
        // Random.Next(0) returns 0, no entry's total exceeds 0 and the method returns null.
        int weightRoll = m_random.Next(totalWeight);
        foreach (ItemWeight itemWeight in possibleLoot)
        {
            // weightRoll = 6; 2, 5, 7, 12, 14
            if (weightRoll < itemWeight.Weight)
            {
                // The first cumulative total above the roll wins. With totals 2, 5, 7, 12 and 14,
                // a roll of 6 passes 2 and 5 and picks the third item, whose own weight covered
                // the span 5 to 6.
                return itemWeight.Item;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Lists the TIDs of every entry that has at least one always-drop condition, passes CanAdd and
    /// satisfies all of those conditions. An entry without such conditions never appears, and a
    /// null table returns null rather than an empty list.
    /// </summary>
    public static List<int> GetAlwaysDropLoot(LootTableAsset a_lootTable)
    {
        if (a_lootTable == null)
        {
            return null;
        }

        List<int> alwaysDropLoot = new List<int>();
        foreach (LootEntry lootEntry in a_lootTable.LootEntries)
        {
            if (lootEntry.ItemTID == tid.NULL || lootEntry.AlwaysDropConditions == null || lootEntry.AlwaysDropConditions.Count == 0)
            {
                continue;
            }

            if (!CanAdd(lootEntry.ItemTID))
            {
                continue;
            }

            bool allConditionsPass = true;
            foreach (Instruction.PopupCondition condition in lootEntry.AlwaysDropConditions)
            {
                if (!condition.IsSatisfied())
                {
                    allConditionsPass = false;
                    break;
                }
            }

            if (!allConditionsPass)
            {
                continue;
            }
            
            alwaysDropLoot.Add(lootEntry.ItemTID);
        }

        return alwaysDropLoot;
    }
    
    /// <summary>
    /// Default number of visual pickups a currency amount is split into.
    /// </summary>
    public const int DEFAULT_DROP_NUMBER = 5;
    /// <summary>
    /// Passing this as the drop amount asks for one visual per unit of currency, capped at
    /// MAX_RESOURCE_CREATE_AMOUNT.
    /// </summary>
    public const int DROP_ONE_PER_AMOUNT_ID = 0;
    // We don't want to make >100 instances of the UI objects, so lets cap it at 25.
    public const int MAX_RESOURCE_CREATE_AMOUNT = 25;
    /// <summary>
    /// Low-memory devices scale visual counts into the range 2 to 4.
    /// </summary>
    public const int DEFAULT_LOW_MEMORY_DROP_NUMBER = 2;
    public const int MAX_LOW_MEMORY_CREATE_AMOUNT = 4;
    
    /// <summary>
    /// Spawns pooled pickup visuals for a currency amount, splitting the total across them so their
    /// amounts sum exactly to a_totalAmount. Each visual is initialized with its share and the
    /// optional target; this method does not change any count itself.
    /// </summary>
    public static void SpawnResource(ResourceType a_type, BigInteger a_totalAmount, int a_uiDropAmount = DEFAULT_DROP_NUMBER, Vector3? a_position = null, Vector3? a_target = null, bool a_hiddenObjectSound = false)
    {
        if (a_totalAmount <= 0)
        {
            Logger.LogError(SUBSYSTEM, "SpawnResource called with invalid amount");
            return;
        }

        GameObject prefab = null;
        switch (a_type)
        {
            case ResourceType.GOLD:
                prefab = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.GoldPrefab;
                break;
            case ResourceType.ESSENCE:
                prefab = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.EssencePrefab;
                break;
            case ResourceType.GEMS:
                prefab = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.GemPrefab;
                break;
            default:
                Logger.LogError(SUBSYSTEM, string.Format("SpawnResource - ResourceType[{0}] not supported", a_type));
                break;
        }

        if (prefab == null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("SpawnResource failed for ResourceType[{0}] because visual prefab is null", a_type));
            return;
        }

        int uiDropAmount = a_uiDropAmount;
        // A drop count of 0, a negative one or one above the total falls back to one visual per
        // unit, at most 25. For example, 3 gold with the default 5 becomes 3 visuals of 1 each.
        if (uiDropAmount == DROP_ONE_PER_AMOUNT_ID || uiDropAmount <= 0 || uiDropAmount > a_totalAmount)
        {
            uiDropAmount = Math.Min(a_totalAmount.IntValue(), MAX_RESOURCE_CREATE_AMOUNT);
        }

        // Maps the count from the 5–25 range onto 2–4. For example, 15 gives (15 - 5) / 20 = 0.5
        // and rounds to 3, while any count from 2 to 5 clamps to 0 and gives 2. A count of 1 is
        // left alone.
        if (SystemProfile.LowMemory && uiDropAmount >= DEFAULT_LOW_MEMORY_DROP_NUMBER)
        {
            // Only want to spawn low amount of these hi poly objects.
            float lerpAmount = Mathf.Clamp01(Mathf.InverseLerp(DEFAULT_DROP_NUMBER, MAX_RESOURCE_CREATE_AMOUNT, uiDropAmount));
            uiDropAmount = Mathf.RoundToInt(Mathf.Lerp(DEFAULT_LOW_MEMORY_DROP_NUMBER, MAX_LOW_MEMORY_CREATE_AMOUNT, lerpAmount));
        }

        // Without an explicit position, pickups start 2 units above the current enemy position.
        Vector3 startPosition = a_position ?? new Vector3(Game.instance.m_enemyPosition.x, Game.instance.m_enemyPosition.y + 2f, Game.instance.m_enemyPosition.z);

        // The remainder is handed out one unit at a time to the first visuals. For example, 17
        // over 5 visuals gives 3 each with remainder 2, so the amounts are 4, 4, 3, 3, 3.
        BigInteger amountPerInstance = (a_totalAmount / uiDropAmount);
        BigInteger remainderAmount = (a_totalAmount % uiDropAmount);

        for (int i = 0; i < uiDropAmount; i++)
        {
            BigInteger currentInstanceAmount = amountPerInstance;
            if (!remainderAmount.IsZero())
            {
                ++currentInstanceAmount;
                --remainderAmount;
            }

            // If the pool returns nothing, or the object lacks a CollectibleVisual, that visual's
            // share is not handed to any pickup and the loop continues with the next one.
            GameObject resourceObject = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(prefab, null, startPosition);
            if (resourceObject == null)
            {
                Logger.LogError(SUBSYSTEM, string.Format("SpawnResource failed for ResourceType[{0}]. Unable to get object from PoolManager", prefab));
                continue;
            }

            CollectibleVisual visual = resourceObject.GetComponent<CollectibleVisual>();
            if (visual == null)
            {
                TemplateID templateID = resourceObject.GetComponent<TemplateID>();
                Logger.LogError(SUBSYSTEM, string.Format("Missing CollectibleVisual on prefab {0} - TID: {1}", prefab.name, templateID == null ? ("null") : ((uint)templateID).ToString()));
                continue;
            }
            visual.Init(currentInstanceAmount, a_target, a_hiddenObjectSound);
        }
    }

    /// <summary>
    /// Gold uses the default split of 5 visuals; gems and essence below default to a single visual.
    /// </summary>
    public static void SpawnGold(BigInteger a_totalAmount, int a_uiDropAmount = DEFAULT_DROP_NUMBER, Vector3? a_position = null, Vector3? a_target = null, bool a_hiddenObjectSound = false)
    {
        SpawnResource(ResourceType.GOLD, a_totalAmount, a_uiDropAmount, a_position, a_target, a_hiddenObjectSound);
    }

    public static void SpawnGems(BigInteger a_totalAmount, int a_uiDropAmount = 1, Vector3? a_position = null, Vector3? a_target = null, bool a_hiddenObjectSound = false)
    {
        SpawnResource(ResourceType.GEMS, a_totalAmount, a_uiDropAmount, a_position, a_target, a_hiddenObjectSound);
    }

    public static void SpawnEssence(BigInteger a_totalAmount, int a_uiDropAmount = 1, Vector3? a_position = null, Vector3? a_target = null)
    {
        SpawnResource(ResourceType.ESSENCE, a_totalAmount, a_uiDropAmount, a_position, a_target);
    }
    
    /// <summary>
    /// Rolls one item from the loot table and spawns its visual. It returns false when the client,
    /// constants or game is missing, or when no entry is eligible.
    /// </summary>
    public static bool SpawnLoot(LootTableAsset a_lootTable, bool a_useBossLoot, Vector3? a_position, PurchaseInfo a_purchaseInfo)
    {
        if (a_lootTable == null || !Platform.Utility.MonoSingleton<GameClient>.HasInstance || !Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants || Game.instance == null)
        {
            return false;
        }
        ItemAsset loot = GetLoot(a_lootTable);
        if (loot == null)
        {
            return false;
        }
        
        bool spawnedAny = SpawnItem(loot, a_useBossLoot, a_position, a_purchaseInfo);
        return spawnedAny;
    }
    
    /// <summary>
    /// Spawns a visual for every always-drop TID and returns true if any spawn succeeded, combining
    /// results with |= so one failure does not hide another success.
    /// </summary>
    public static bool SpawnAlwaysDropLoot(LootTableAsset a_lootTable, bool a_useBossLoot, Vector3? a_position, PurchaseInfo a_purchaseInfo)
    {
        if (a_lootTable == null || !Platform.Utility.MonoSingleton<GameClient>.HasInstance || !Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants || Game.instance == null)
        {
            return false;
        }
        List<int> alwaysDropLoot = GetAlwaysDropLoot(a_lootTable);
        if (alwaysDropLoot == null || alwaysDropLoot.Count <= 0)
        {
            return false;
        }

        bool spawnedAny = false;
        foreach (int itemTID in alwaysDropLoot)
        {
            spawnedAny |= SpawnItem(itemTID, a_useBossLoot, a_position, a_purchaseInfo);
        }
        
        return spawnedAny;
    }
    
    
    /// <summary>
    /// Spawns a single normal-loot visual carrying a gem flag and an amount instead of an item
    /// asset; a zero amount spawns nothing.
    /// </summary>
    public static void SpawnHiddenLoot(bool a_gem, BigInteger a_amount, Vector3? a_position = null)
    {
        if (a_amount == 0 || !Platform.Utility.MonoSingleton<GameClient>.HasInstance || !Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants || Game.instance == null)
        {
            return;
        }

        Vector3 startPosition = a_position ?? new Vector3(Game.instance.m_enemyPosition.x, Game.instance.m_enemyPosition.y + 2f, Game.instance.m_enemyPosition.z);

        var prefab = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.NormalLootPrefab;
        GameObject lootObject = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(prefab, null, startPosition);
        if (lootObject)
        {
            ItemVisual visual = lootObject.GetComponent<ItemVisual>();
            visual.Init(a_gem, a_amount, null);
        }
    }

    /// <summary>
    /// Spawns the time-gate key visual for a world. The tutorial trigger is posted even if the pool
    /// returns no object.
    /// </summary>
    public static void SpawnTimeGateKey(World a_world, bool a_miniBoss, Vector3? a_position = null)
    {
        if(a_world == null || !Platform.Utility.MonoSingleton<GameClient>.HasInstance || !Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants || Game.instance == null)
        {
            return;
        }

        Vector3 startPosition = a_position ?? new Vector3(Game.instance.m_enemyPosition.x, Game.instance.m_enemyPosition.y + 2f, Game.instance.m_enemyPosition.z);

        var prefab = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.TimeGateLootPrefab;
        GameObject lootObject = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(prefab, null, startPosition);
        if (lootObject)
        {
            TimeGateKeyVisual visual = lootObject.GetComponent<TimeGateKeyVisual>();
            visual.InitKeyVisual(a_world, a_miniBoss);
        }
        
        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_TIME_GATE_KEY_VISUAL_INSTANCED);
    }

    /// <summary>
    /// Resolves the TID first. An unknown TID logs an error in the lookup and yields a null item,
    /// which the overload below rejects.
    /// </summary>
    public static bool SpawnItem(int a_itemTID, bool a_useBossLoot, Vector3? a_position, PurchaseInfo a_purchaseInfo)
    {
        ItemAsset item = FindItemByTID(a_itemTID);
        return SpawnItem(item, a_useBossLoot, a_position, a_purchaseInfo);
    }
    
    /// <summary>
    /// Spawns the boss or normal loot prefab and hands it the item and purchase info; nothing is
    /// added to the inventory here. It returns true once the guards pass, even if the pool returns
    /// no object.
    /// </summary>
    public static bool SpawnItem(ItemAsset a_item, bool a_useBossLoot, Vector3? a_position, PurchaseInfo a_purchaseInfo)
    {
        if (a_item == null || !Platform.Utility.MonoSingleton<GameClient>.HasInstance || !Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants || Game.instance == null)
        {
            return false;
        }

        Vector3 startPosition = a_position ?? new Vector3(Game.instance.m_enemyPosition.x, Game.instance.m_enemyPosition.y + 2f, Game.instance.m_enemyPosition.z);

        var prefab = a_useBossLoot ? Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.BossLootPrefab : Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.NormalLootPrefab;
        GameObject lootObject = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(prefab, null, startPosition);
        if (lootObject)
        {
            ItemVisual visual = lootObject.GetComponent<ItemVisual>();
            visual.Init(a_item, a_purchaseInfo);
        }

        return true;
    }
}
