using System;
using System.Collections.Generic;
using Platform.Utility;
using UnityEngine;
using static EverClicker.Tests.GameRig;

namespace EverClicker.Tests
{
    /// <summary>
    /// The parts of a started game that heroes and combat lean on, set up as the boot does them:
    /// the global stats as a clone of the shipped stats asset (Game.LoadPersistenceCR), the game client's
    /// event manager, its shipped client constants and currencies (gold bound to the global stats)
    /// (GameClient.Initialize, EverCurrencyManager.SetStatContainer), the asset manifest
    /// (AssetFactory.Initialize) and the Game object. Dispose takes it all down again.
    /// </summary>
    internal sealed class GameWorld : IDisposable
    {
        public readonly GameClient Client;
        public readonly Game Game;
        private readonly bool m_ownsAssetFactory = !Singleton<AssetFactory>.HasInstance;
        private readonly List<HeroInstance> m_heroes = new List<HeroInstance>();
        private readonly bool m_ownsPersistence = !Singleton<PersistenceManager>.HasInstance;
        private bool m_ledgerOpen;

        public GameWorld()
        {
            AssetFactory.Instance().VerifyLoaded();
            GlobalStats.SetStatsContainer(AssetFactory.Instance().LoadAsset<StatsContainer>(GameClient.STATS_ASSET_TID).Clone());

            Client = GameClient.Instance;
            SetField(Client, "m_clientEventManager", Client.gameObject.AddComponent<EventManager>());
            typeof(GameClient).GetProperty("ClientConstants").SetValue(Client, AssetFactory.Instance().LoadAsset<ClientConstants>(GameClient.CLIENT_CONSTANTS_TID));

            Singleton<EverCurrencyManager>.Instance().SetStatContainer(GlobalStats.Container);
            foreach (string currency in new[] { "Gold", "Gems", "Essence", "SkillPoints" })
            {
                SetField(Client, "m_" + char.ToLower(currency[0]) + currency.Substring(1), Singleton<EverCurrencyManager>.Instance().GetCurrency(currency));
            }

            SetField(Client, "m_GoldObtainedInTheLastMinute", new IntervalCounter(60));

            // Inactive, as the boot has already run: an active Game's Start would boot the game
            // again on the next frame (GameClient.Initialize replacing the pool manager).
            GameObject gameObject = new GameObject("Game");
            gameObject.SetActive(false);
            Game = gameObject.AddComponent<Game>();
            Game.instance = Game;
        }

        /// <summary>
        /// The shipped hero a_name, made as HeroProgressionAsset makes the hero at a_index, with
        /// the copy of its ability prefab that HeroInstance instantiates.
        /// </summary>
        public HeroInstance Hero(string a_name, int a_index)
        {
            HeroInstance hero = new HeroInstance(AssetFactory.Instance().LoadAsset<HeroTemplateAsset>(new AssetPath("Heroes/" + a_name + ".asset")), a_index);
            m_heroes.Add(hero);
            return hero;
        }

        /// <summary>
        /// The ledger that keeps the ledger currencies (gems, essence, skill points), as
        /// EverStoreManager.Start opens it: the exchange, with the currencies hooked up to it.
        /// </summary>
        public void OpenLedger()
        {
            Platform.Security.Encryption.PersistDataPath = OS.GetStableFilesDirectory(false);
            Accounting.Exchange.Start();
            RunUntil(() => Accounting.Exchange.IsInitialized);
            Singleton<EverCurrencyManager>.Instance().HookupCoreCurrencies();
            m_ledgerOpen = true;
        }

        public void Dispose()
        {
            if (m_ledgerOpen)
            {
                Accounting.Exchange.Stop();
                Leftovers.ReopenExchange();
                // The ledger's file with the test's entries, as the store's tests leave it.
                System.IO.File.Delete(StoreFixture.LedgerFile);
            }
            Leftovers.Settle();
            foreach (HeroInstance hero in m_heroes)
            {
                UnityEngine.Object.DestroyImmediate(hero.HeroAbility.gameObject);
            }
            UnityEngine.Object.DestroyImmediate(Game.gameObject);
            Game.instance = null;
            Leftovers.EndCoreManagers();
            UnityEngine.Object.DestroyImmediate(Client.gameObject);
            if (m_ownsAssetFactory)
            {
                AssetFactory factory = AssetFactory.Instance();
                Singleton<AssetFactory>.DestroyInstance(factory);
                UnityEngine.Object.DestroyImmediate(factory.gameObject);
            }
            Singleton<EverCurrencyManager>.Instance().SetStatContainer(null);
            // The persistence that the inventory and the spirits read and write, with its data.
            if (m_ownsPersistence && Singleton<PersistenceManager>.HasInstance)
            {
                if (PersistClient.HasInstance)
                {
                    PersistClient.Instance().DeleteAllLocalObjects();
                    UnityEngine.Object.DestroyImmediate(PersistClient.Instance().gameObject);
                }
                Singleton<PersistenceManager>.DestroyInstance(Singleton<PersistenceManager>.Instance());
            }
            GlobalStats.SetStatsContainer(null);
        }
    }
}
