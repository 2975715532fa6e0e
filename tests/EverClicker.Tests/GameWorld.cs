using System;
using Platform.Utility;
using UnityEngine;
using static EverClicker.Tests.GameRig;
using static EverClicker.Tests.StatAssets;

namespace EverClicker.Tests
{
    /// <summary>
    /// The parts of a started game that heroes and combat lean on, set up as the boot does them:
    /// the global stats as a clone of the stats asset (Game.LoadPersistenceCR), the game client's
    /// event manager, its shipped client constants and gold currency bound to the global stats
    /// (GameClient.Initialize, EverCurrencyManager.SetStatContainer), the asset manifest
    /// (AssetFactory.Initialize) and the Game object. Dispose takes it all down again.
    /// </summary>
    internal sealed class GameWorld : IDisposable
    {
        public readonly GameClient Client;
        public readonly Game Game;
        private readonly bool m_ownsAssetFactory = !Singleton<AssetFactory>.HasInstance;

        public GameWorld(StatsContainer a_globalStats)
        {
            GlobalStats.SetStatsContainer(a_globalStats.Clone());
            AssetFactory.Instance().VerifyLoaded();

            Client = GameClient.Instance;
            SetField(Client, "m_clientEventManager", Client.gameObject.AddComponent<EventManager>());
            typeof(GameClient).GetProperty("ClientConstants").SetValue(Client, AssetFactory.Instance().LoadAsset<ClientConstants>(GameClient.CLIENT_CONSTANTS_TID));

            Singleton<EverCurrencyManager>.Instance().SetStatContainer(GlobalStats.Container);
            SetField(Client, "m_gold", Singleton<EverCurrencyManager>.Instance().GetCurrency("Gold"));

            Game = new GameObject("Game").AddComponent<Game>();
            Game.instance = Game;
        }

        public void Dispose()
        {
            Leftovers.Settle();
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
            GlobalStats.SetStatsContainer(null);
        }
    }
}
