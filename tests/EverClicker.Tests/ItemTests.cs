using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EverClicker.Tests.GameRig;

namespace EverClicker.Tests
{
    /// <summary>
    /// The shipped items: the master item list that the shipped ClientConstants names (an acorn,
    /// 1001, and a golden chalice, 1002), the enemy loot table 2108129249 (acorns), the item
    /// factory's item pack KI-EVER-ITEMPACK-1 (a chest rolling its table twice).
    /// </summary>
    public class ItemTests : System.IDisposable
    {
        private const int ACORN = 1001;
        private const int CHALICE = 1002;

        /// <summary>GameClient.Initialize: the pool and the inventory's item lists; the exchange.</summary>
        private static GameWorld ItemWorld()
        {
            GameWorld world = new GameWorld();
            SetField(world.Client, "m_poolManager", new PoolManager());
            // CombatManager's preload keeps a loot bag warm in the pool.
            world.Client.PoolObject(world.Client.ClientConstants.m_NormalLootPrefab);
            // The inventory's item lists are statics, loaded once a process (GameClient.Initialize
            // runs once): a second InitializeCR would wait for twice the lists for ever.
            if (!InventoryManager.IsInitialized)
            {
                Runnable.Run(InventoryManager.InitializeCR(), "InventoryManager::InitializeCR");
            }
            // The exchange whose ledger takes the items (EverStoreManager.Start), with the key
            // source that Launcher sets first.
            Platform.Security.Encryption.PersistDataPath = OS.GetStableFilesDirectory(false);
            Accounting.Exchange.Start();
            RunUntil(() => InventoryManager.IsInitialized && Accounting.Exchange.IsInitialized);
            return world;
        }

        /// <summary>
        /// The store that the item factory started and the exchange go, and the inventory's save
        /// that a new item put off by a second (InventoryManager.WriteToPersistenceDelayed).
        /// </summary>
        public void Dispose()
        {
            Runnable.Cancel("InvMan:WriteToPersistence");
            if (Singleton<Store.Manager>.HasInstance)
            {
                Object.DestroyImmediate(Singleton<Store.Manager>.Instance().gameObject);
            }
            Accounting.Exchange.Stop();
            Leftovers.ReopenExchange();
            // The ledger's file with the test's entries, as the store's tests leave it.
            System.IO.File.Delete(StoreFixture.LedgerFile);
        }

        [Fact]
        public void AnEnemyLootDropCollectedGoesIntoTheInventory()
        {
            using (GameWorld world = ItemWorld())
            {
                // Game.ItemProgressionLoaded keeps the loot table that InitProgressionObjects loads.
                SetField(world.Game, "m_itemProgressionData", AssetFactory.Instance().LoadAsset<LootTableAsset>(GameClient.ITEM_PROGRESSION_ASSET_TID));
                int acorns = InventoryManager.GetQuantity(ACORN);

                Assert.True(InventoryManager.SpawnLoot(world.Game.ItemProgression, false, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward)));
                ItemVisual loot = Object.FindObjectOfType<ItemVisual>();
                loot.CollectClicked(0);

                Assert.Equal(acorns + 1, InventoryManager.GetQuantity(ACORN));
                Assert.Equal(1, GlobalStats.LifetimeEarnedItems.Value.LongValue());
                Assert.False(loot.gameObject.activeSelf);
            }
        }

        [Fact]
        public void OpeningTheShippedItemPackPutsItsRolledItemsIntoTheInventory()
        {
            using (GameWorld world = ItemWorld())
            {
                int acorns = InventoryManager.GetQuantity(ACORN);
                int chalices = InventoryManager.GetQuantity(CHALICE);

                ItemPackCreator chest = EverStoreManager.GetCreator<ItemPackCreator>("KI-EVER-ITEMPACK-1");
                List<int> drops = Assert.IsType<List<int>>(chest.Create(new Store.Creator.StoreCreateParams(1)));

                Assert.Equal(2, drops.Count);
                Assert.All(drops, a_tid => Assert.Contains(a_tid, new[] { ACORN, CHALICE }));
                Assert.Equal(acorns + drops.FindAll(a_tid => a_tid == ACORN).Count, InventoryManager.GetQuantity(ACORN));
                Assert.Equal(chalices + drops.FindAll(a_tid => a_tid == CHALICE).Count, InventoryManager.GetQuantity(CHALICE));
            }
        }
    }
}
