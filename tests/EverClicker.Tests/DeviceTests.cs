using System.Globalization;
using System.IO;
using System.Text.Json;
using Platform.Utility;
using StandInServer;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>The game on its Android device: the device's country, push token and local notifications.</summary>
	public class DeviceTests
	{
		/// <summary>The privacy policy settings ship with no region list; the test names the device's country.</summary>
		[Fact]
		public void OptingInToThePrivacyPolicyIsKeptForTheDevicesCountry()
		{
			string country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			using (GameRig rig = new GameRig())
			{
				rig.WriteResource("../StreamingAssets/PrivacyPolicySettings.txt", "http://127.0.0.1/privacy/{LOCALE}\n\n" + country + ":2\n");
				PrivacyPolicy.Instance().LoadLocal();
				PlayerPrefs.DeleteKey(PrivacyPolicy.OPT_IN_KEY);
				bool updateRequired;
				Assert.False(PrivacyPolicy.HasOptedIn(out updateRequired));

				Assert.True(PrivacyPolicy.OptIn());
				Assert.True(PrivacyPolicy.HasOptedIn(out updateRequired));
				Assert.False(updateRequired);
				Assert.Equal(country + "=2", PlayerPrefs.GetString(PrivacyPolicy.OPT_IN_KEY));
				PlayerPrefs.DeleteKey(PrivacyPolicy.OPT_IN_KEY);
			}
		}

		[Fact]
		public void RegisteringForPushNotificationsSendsTheDevicesTokenToTheAccount()
		{
			StartTests.LoggedIn(a_folder =>
			{
				string accounts = Path.Combine(a_folder, "accounts.json");
				try
				{
					MonoSingleton<EverClickerNotificationManager>.Instance.Register();
					GameRig.RunUntil(() => Assert.Single(JsonSerializer.Deserialize<Account[]>(File.ReadAllText(accounts))).PushToken != null);

					Assert.NotEmpty(KIClientPN.Instance().Token);
					Assert.Equal(KIClientPN.Instance().Token, JsonSerializer.Deserialize<Account[]>(File.ReadAllText(accounts))[0].PushToken);
				}
				finally
				{
					Object.DestroyImmediate(MonoSingleton<EverClickerNotificationManager>.Instance.gameObject);
					Object.DestroyImmediate(KIClientPN.Instance().gameObject);
				}
			});
		}

		[Fact]
		public void PausingTheAppSchedulesTheInactivityRemindersOnTheDeviceAndResumingCancelsThem()
		{
			using (GameRig rig = new GameRig())
			{
				GameClient client = GameClient.Instance;
				ClientConstants constants = client.gameObject.AddComponent<ClientConstants>();
				constants.m_ShortInactivityNotification = new EverClickerNotification { m_androidNotificationTitle = new LocalizationText(), m_androidNotificationText = new LocalizationText() };
				constants.m_LongInactivityNotification = constants.m_ShortInactivityNotification.Clone();
				typeof(GameClient).GetProperty("ClientConstants").SetValue(client, constants);
				rig.Keep(MonoSingleton<EverClickerNotificationManager>.Instance.gameObject);
				rig.Keep(KIClientPN.Instance().gameObject);

				EngineLoop.Pause(true);
				Assert.True(com.SelnoDex.player.PushNotifications.IsScheduled(EverClickerNotificationManager.m_ShortInactivityID));
				Assert.True(com.SelnoDex.player.PushNotifications.IsScheduled(EverClickerNotificationManager.m_LongInactivityID));

				EngineLoop.Pause(false);
				Assert.False(com.SelnoDex.player.PushNotifications.IsScheduled(EverClickerNotificationManager.m_ShortInactivityID));
				Assert.False(com.SelnoDex.player.PushNotifications.IsScheduled(EverClickerNotificationManager.m_LongInactivityID));
			}
		}
	}
}
