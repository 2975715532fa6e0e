using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Platform.Utility;
using StandInServer;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	public class StartTests
	{
		/// <summary>
		/// The start's login step as Launcher makes it (GameClient.LoginAuto once the client config is
		/// read), against the server stand-in at the addresses of the shipped ClientConfig.xml.
		/// </summary>
		[Fact]
		public void TheStartLogsTheDeviceInToItsAnonymousAccountWithAPlayerHandle()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string folder = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
			string configFile = Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml");
			string shipped = File.ReadAllText(configFile);
			try
			{
				File.WriteAllText(configFile, shipped.Replace("127.0.0.1:8765/", "127.0.0.1:" + port + "/"));
				ClientConfig.Instance().Load();
				using (GameServer server = new GameServer(port, folder, "1.0.0/r1"))
				{
					server.Log = a_line => { };
					server.Start();
					Run(() => ClientConfig.Instance().IsInitialized);

					Assert.True(GameClient.LoginAuto());
					Run(() => GameClient.LoginManagerInitialized);

					Account account = Assert.Single(JsonSerializer.Deserialize<Account[]>(File.ReadAllText(Path.Combine(folder, "accounts.json"))));
					Assert.Equal(account.Cid, LoginIDs.CID);
					Assert.True(MonoSingleton<LoginManager>.Instance.LoggedIn);
					Assert.True(MonoSingleton<EverUserManager>.Instance.HasLocalPlayerHandle);
					Assert.Equal(account.Handle, MonoSingleton<EverUserManager>.Instance.LocalPlayerHandle.userName);
				}
			}
			finally
			{
				// What the login started goes, so it hears and sends nothing in a later test.
				Leftovers.EndLogin(shipped);
				Directory.Delete(folder, true);
			}
		}

		/// <summary>Runs engine frames until a_done holds (at most 10 seconds).</summary>
		private static void Run(Func<bool> a_done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!a_done() && clock.Elapsed < TimeSpan.FromSeconds(10))
			{
				EngineLoop.RunFrame(0.02f);
				Thread.Sleep(5);
			}
			Assert.True(a_done(), "not done after 10 seconds");
		}
	}
}
