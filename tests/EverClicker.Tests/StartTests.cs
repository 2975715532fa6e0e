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
			string shipped = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml"));
			using (SocialServer server = new SocialServer())
			{
				try
				{
					Assert.True(GameClient.LoginAuto());
					GameRig.RunUntil(() => GameClient.LoginManagerInitialized);
					a_test(server.Server.DataFolder);
				}
				finally
				{
					// What the login started goes, so it hears and sends nothing in a later test.
					Leftovers.EndLogin(shipped);
				}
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
