using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Platform.Utility;
using StandInServer;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// Saving and loading the player's data as the game does once logged in (Game.OnLoadPersist:
	/// PersistenceManager.StartPersistence, objects through GetObject and SaveObject, a flush after
	/// a purchase). The login is the start's, against the server stand-in, which keeps no saved
	/// games (its persist address answers 404), so the data lives in the device's files only.
	/// </summary>
	public class PersistenceTests
	{
		private static void Run(Func<bool> a_done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!a_done() && clock.Elapsed < TimeSpan.FromSeconds(10))
			{
				EngineLoop.RunFrame(0.02f);
				Thread.Sleep(2);
			}
			Assert.True(a_done(), "not done after 10 seconds");
		}

		private static PersistenceManager StartPersistence()
		{
			PersistenceManager persistence = Singleton<PersistenceManager>.Instance();
			bool ready = false;
			persistence.OnReady += () => ready = true;
			// As Game.OnLoadPersist: an automatic login starts persistence forced.
			persistence.StartPersistence(GameClient.LoginData.m_auto);
			Run(() => ready);
			return persistence;
		}

		/// <summary>PingService keeps the first ping address for the process; each test's server is elsewhere.</summary>
		private static void ForgetPingAddress()
		{
			typeof(PingService).GetField("sm_serviceURL", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>Logs in as the start does and runs a_test; everything it made goes afterwards.</summary>
		private static void LoggedIn(Action a_test)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string folder = Path.Combine(Path.GetTempPath(), "persist-test-" + Guid.NewGuid().ToString("N"));
			string configFile = Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml");
			string shipped = File.ReadAllText(configFile);
			try
			{
				File.WriteAllText(configFile, shipped.Replace("127.0.0.1:8765/", "127.0.0.1:" + port + "/"));
				ClientConfig.Instance().Load();
				ForgetPingAddress();
				using (GameServer server = new GameServer(port, folder, "1.0.0/r1"))
				{
					server.Log = a_line => { };
					server.Start();
					Run(() => ClientConfig.Instance().IsInitialized);
					Assert.True(GameClient.LoginAuto());
					Run(() => GameClient.LoginManagerInitialized);
					a_test();
				}
			}
			finally
			{
				if (PersistClient.HasInstance)
				{
					PersistClient.Instance().DeleteAllLocalObjects();
					UnityEngine.Object.DestroyImmediate(PersistClient.Instance().gameObject);
				}
				if (Singleton<PersistenceManager>.HasInstance)
				{
					Singleton<PersistenceManager>.DestroyInstance(Singleton<PersistenceManager>.Instance());
				}
				Leftovers.EndLogin(shipped);
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ThePlayersSavedDataIsThereAgainWhenTheGameStartsNext()
		{
			LoggedIn(() =>
			{
				PersistenceManager persistence = StartPersistence();
				InventoryManager.PersistedData saved = persistence.GetObject<InventoryManager.PersistedData>();
				saved.m_items.Add(new InventoryManager.PersistedItem(42, 3));
				persistence.SaveObject(saved);

				// The next start: new managers that have only the device's files.
				UnityEngine.Object.DestroyImmediate(PersistClient.Instance().gameObject);
				Singleton<PersistenceManager>.DestroyInstance(persistence);
				persistence = StartPersistence();

				InventoryManager.PersistedData loaded = persistence.GetObject<InventoryManager.PersistedData>(null, false);
				Assert.NotSame(saved, loaded);
				InventoryManager.PersistedItem item = Assert.Single(loaded.m_items);
				Assert.Equal(42u, item.m_itemID);
				Assert.Equal(3, item.m_quantity);
			});
		}

		[Fact]
		public void AFlushEndsEvenWhenTheServerCannotTakeTheData()
		{
			LoggedIn(() =>
			{
				PersistenceManager persistence = StartPersistence();
				persistence.SaveObject(persistence.GetObject<InventoryManager.PersistedData>());

				// As after a purchase (ItemPurchasePopup.WriteToPersistence); logging off waits for it.
				persistence.Flush();
				Assert.True(persistence.IsFlushingData);
				Run(() => !persistence.IsFlushingData);
			});
		}
	}
}
