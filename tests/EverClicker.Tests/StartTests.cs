using System;
using System.IO;
using System.Text.Json;
using Platform.Utility;
using StandInServer;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	public class StartTests
	{
		/// <summary>
		/// Logs in as the start does (GameClient.LoginAuto once the client config is read), against
		/// the server stand-in at the addresses of the shipped ClientConfig.xml, and runs a_test with
		/// the server's folder; everything the login made goes afterwards.
		/// </summary>
		internal static void LoggedIn(Action<string> a_test)
		{
			int port = GameRig.FreePort();
			string folder = Path.Combine(Path.GetTempPath(), "login-test-" + Guid.NewGuid().ToString("N"));
			string configFile = Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml");
			string shipped = File.ReadAllText(configFile);
			GameServer server = new GameServer(port, folder, "1.0.0/r1");
			try
			{
				File.WriteAllText(configFile, shipped.Replace("127.0.0.1:8765/", "127.0.0.1:" + port + "/"));
				ClientConfig.Instance().Load();
				Leftovers.ForgetPingAddress();
				server.Log = a_line => { };
				server.Start();
				GameRig.RunUntil(() => ClientConfig.Instance().IsInitialized);
				Assert.True(GameClient.LoginAuto());
				GameRig.RunUntil(() => GameClient.LoginManagerInitialized);
				a_test(folder);
			}
			finally
			{
				// What the login started goes, so it hears and sends nothing in a later test; the
				// server goes after it, so none of the login's requests is cut off on the way.
				Leftovers.EndLogin(shipped);
				server.Dispose();
				Directory.Delete(folder, true);
			}
		}

		/// <summary>The start's login step as Launcher makes it.</summary>
		[Fact]
		public void TheStartLogsTheDeviceInToItsAnonymousAccountWithAPlayerHandle()
		{
			LoggedIn(a_folder =>
			{
				Account account = Assert.Single(JsonSerializer.Deserialize<Account[]>(File.ReadAllText(Path.Combine(a_folder, "accounts.json"))));
				Assert.Equal(account.Cid, LoginIDs.CID);
				Assert.True(MonoSingleton<LoginManager>.Instance.LoggedIn);
				Assert.True(MonoSingleton<EverUserManager>.Instance.HasLocalPlayerHandle);
				Assert.Equal(account.Handle, MonoSingleton<EverUserManager>.Instance.LocalPlayerHandle.userName);
			});
		}
	}
}
