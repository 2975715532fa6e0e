/*
 * Tests device-facing features. Privacy consent is keyed by the country taken from the current
 * culture. Opt-outs are reported to the social server. The push token reaches the account, support
 * tickets are written to the device folder, and inactivity reminders are scheduled while the app
 * is paused. Cultures, PlayerPrefs keys, singletons and files are process-wide, so each test
 * restores them in finally blocks or hands objects to rig.Keep to be destroyed when the rig is
 * disposed.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;
using Platform.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>The game on its Android device: the device's country, push token, local notifications and support desk.</summary>
	public class DeviceTests
	{
		/// <summary>The shipped privacy policy settings ask consent (version 1) in DE; the machine's culture is German.</summary>
		[Fact]
		public void OptingInToThePrivacyPolicyIsKeptForTheDevicesCountry()
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			try
			{
				CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
				// Reloads the shipped settings after the culture change, so the consent rule is
				// picked for the country just set.
				PrivacyPolicy.Instance().LoadLocal();
				// Removes any stored consent, so the first check starts with none.
				PlayerPrefs.DeleteKey(PrivacyPolicy.OPT_IN_KEY);
				bool updateRequired;
				// With nothing stored, the check fails and reports that an update is needed.
				Assert.False(PrivacyPolicy.HasOptedIn(out updateRequired));
				Assert.True(updateRequired);

				Assert.True(PrivacyPolicy.OptIn());
				Assert.True(PrivacyPolicy.HasOptedIn(out updateRequired));
				Assert.False(updateRequired);
				// Consent is stored as the country and the consent version, joined by '='.
				Assert.Equal("DE=1", PlayerPrefs.GetString(PrivacyPolicy.OPT_IN_KEY));
			}
			finally
			{
				CultureInfo.CurrentUICulture = culture;
				PlayerPrefs.DeleteKey(PrivacyPolicy.OPT_IN_KEY);
			}
		}

		/// <summary>An opt-out reaches the settings' opt-out address with the device's store and country.</summary>
		[Fact]
		public void OptingOutReportsTheDevicesStoreAndCountry()
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			try
			{
				using (SocialServer social = new SocialServer())
				{
					CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
					PrivacyPolicy.Instance().LoadLocal();
					PrivacyPolicy.OptOut();

					// The opt-out request is sent asynchronously; frames run until exactly one
					// arrives.
					GameRig.RunUntil(() => social.Requests("privacy/optout").Count == 1);
					Assert.Equal("Google", social.Requests("privacy/optout")[0]["storeName"]);
					Assert.Equal("DE", social.Requests("privacy/optout")[0]["region"]);
				}
			}
			finally
			{
				CultureInfo.CurrentUICulture = culture;
				// The shipped settings are back once the server is gone.
				PrivacyPolicy.Instance().LoadLocal();
			}
		}

		/// <summary>
		/// A German device (LANG=de_DE) keeps its country DE once the game sets its own locale (English): the
		/// settings' privacy policy button opens the shipped opt-out popup, whose opt-out reports DE.
		/// </summary>
		[Fact]
		public void PrivacyPolicyOfAnOptInCountryOpensTheOptOutPopupWhoseOptOutReportsTheCountry()
		{
			CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
			try
			{
				using (SocialServer social = new SocialServer())
				using (GameRig rig = new GameRig())
				{
					// Both cultures are German, then the game switches its own locale to English;
					// the country reported must still come from the culture.
					CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
					Singleton<KILocale>.Instance().SetLocale(LocIsoCode.English);
					PrivacyPolicy.Instance().LoadLocal();
					SettingsPopupControl.Create(rig.Canvas.transform);
					// One frame lets the settings popup build, so its button can be found by name.
					GameRig.RunFrames(1);
					ExecuteEvents.Execute(GameObject.Find("PrivacyPolicyButton"), new PointerEventData(null), ExecuteEvents.pointerClickHandler);
					// Closing the settings popup must leave the privacy popup that the button
					// opened.
					SettingsPopupControl.Destroy(true);

					Assert.NotNull(PrivacyPolicyPopupControl.Instance());
					ExecuteEvents.Execute(GameObject.Find("OptOutButton"), new PointerEventData(null), ExecuteEvents.pointerClickHandler);
					GameRig.RunUntil(() => social.Requests("privacy/optout").Count == 1);
					Assert.Equal("DE", social.Requests("privacy/optout")[0]["region"]);
				}
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				CultureInfo.CurrentUICulture = uiCulture;
				PrivacyPolicy.Instance().LoadLocal();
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
					// Register gets a token from the device; the account file is polled until the
					// server has written that token.
					MonoSingleton<EverClickerNotificationManager>.Instance.Register();

					Assert.NotEmpty(KIClientPN.Instance().Token);
					// The server writes the account file as it takes the token.
					GameRig.RunUntil(() => File.ReadAllText(accounts).Contains("\"PushToken\":\"" + KIClientPN.Instance().Token + "\""));
				}
				finally
				{
					// Destroys both singletons' objects, so the next test creates fresh ones.
					Object.DestroyImmediate(MonoSingleton<EverClickerNotificationManager>.Instance.gameObject);
					Object.DestroyImmediate(KIClientPN.Instance().gameObject);
				}
			});
		}

		/// <summary>Help hands the player's ids to the device's support desk, which keeps the ticket in the device's folder.</summary>
		[Fact]
		public void HelpOpensASupportTicketWithThePlayersIds()
		{
			StartTests.LoggedIn(a_folder =>
			{
				// The ticket file sits in a Device folder beside the persistent data folder. It is
				// deleted first, so Single sees only the ticket made here.
				string tickets = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "Device", "support-tickets.json");
				File.Delete(tickets);
				try
				{
					Assert.True(MonoSingleton<KICustomerSupport>.Instance.CreateSupportTicket());

					JsonElement ticket = Assert.Single(JsonDocument.Parse(File.ReadAllText(tickets)).RootElement.EnumerateArray());
					Assert.Equal(LoginIDs.CID, ticket.GetProperty("Cid").GetString());
					Assert.Equal(LoginIDs.PID, ticket.GetProperty("Pid").GetString());
					Assert.Equal(LoginIDs.SupportID, ticket.GetProperty("SupportId").GetString());
				}
				finally
				{
					File.Delete(tickets);
					Object.DestroyImmediate(MonoSingleton<KICustomerSupport>.Instance.gameObject);
				}
			});
		}

		[Fact]
		public void PausingTheAppSchedulesTheInactivityRemindersOnTheDeviceAndResumingCancelsThem()
		{
			using (GameRig rig = new GameRig())
			{
				GameClient client = GameClient.Instance;
				// Two notifications with empty texts are enough for scheduling; ClientConstants is
				// assigned through reflection.
				ClientConstants constants = client.gameObject.AddComponent<ClientConstants>();
				constants.m_ShortInactivityNotification = new EverClickerNotification { m_androidNotificationTitle = new LocalizationText(), m_androidNotificationText = new LocalizationText() };
				constants.m_LongInactivityNotification = constants.m_ShortInactivityNotification.Clone();
				typeof(GameClient).GetProperty("ClientConstants").SetValue(client, constants);
				// Handing the singletons to the rig destroys them when it is disposed.
				rig.Keep(MonoSingleton<EverClickerNotificationManager>.Instance.gameObject);
				rig.Keep(KIClientPN.Instance().gameObject);

				// Pausing the engine loop schedules both reminders, and resuming cancels both.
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
