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
    /// event manager, its shipped client constants and gold currency bound to the global stats
    /// (GameClient.Initialize, EverCurrencyManager.SetStatContainer), the asset manifest
    /// (AssetFactory.Initialize) and the Game object, whose boot has run. Dispose takes it all down again.
    /// </summary>
    internal sealed class GameWorld : IDisposable
    {
        public readonly GameClient Client;
        public readonly Game Game;
        private readonly bool m_ownsAssetFactory = !Singleton<AssetFactory>.HasInstance;
        private readonly List<HeroInstance> m_heroes = new List<HeroInstance>();
        private readonly bool m_ownsPersistence = !Singleton<PersistenceManager>.HasInstance;

        public GameWorld()
        {
            AssetFactory.Instance().VerifyLoaded();
            GlobalStats.SetStatsContainer(AssetFactory.Instance().LoadAsset<StatsContainer>(GameClient.STATS_ASSET_TID).Clone());

            Client = GameClient.Instance;
            SetField(Client, "m_clientEventManager", Client.gameObject.AddComponent<EventManager>());
            typeof(GameClient).GetProperty("ClientConstants").SetValue(Client, AssetFactory.Instance().LoadAsset<ClientConstants>(GameClient.CLIENT_CONSTANTS_TID));

            Singleton<EverCurrencyManager>.Instance().SetStatContainer(GlobalStats.Container);
            SetField(Client, "m_gold", Singleton<EverCurrencyManager>.Instance().GetCurrency("Gold"));

            // Inactive, as in GameRig: an active Game's Start would run the boot (Game.Initialize), whose
            // Launcher.LoadClient and GameClient.Initialize outlive this world.
            GameObject game = new GameObject("Game");
            game.SetActive(false);
            Game = game.AddComponent<Game>();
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

        public void Dispose()
        {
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
                Singleton<PersistenceManager>.DestroyInstance(Singleton<PersistenceManager>.Instance());
            }
            GlobalStats.SetStatsContainer(null);
        }
    }
}
