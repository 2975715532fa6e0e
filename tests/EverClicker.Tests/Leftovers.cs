using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Platform.Analytics;
using Platform.Utility;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// What a test leaves in the one process all tests share, taken down so the next test starts as
	/// the first one did.
	/// </summary>
	internal static class Leftovers
	{
		private static readonly FieldInfo sm_active = typeof(OBMELIO).GetField("sm_active", BindingFlags.Static | BindingFlags.NonPublic);
		private static readonly FieldInfo sm_waiting = typeof(OBMELIO).GetField("sm_waiting", BindingFlags.Static | BindingFlags.NonPublic);

		private static bool RequestsOut
		{
			get { return ((ICollection)sm_active.GetValue(null)).Count + ((ICollection)sm_waiting.GetValue(null)).Count > 0; }
		}

		/// <summary>
		/// Runs frames until no request of the test is out (none ends during the next test), then
		/// forgets the test's unanswered requests: Reachability counts them for the process, and
		/// three in a row make the network Limited, so the login, the analytics queue and the
		/// catalog of a later test would send nothing.
		/// </summary>
		public static void Settle()
		{
			GameRig.RunUntil(() => !RequestsOut);
			Reachability.ReportAnswer(true);
		}

		/// <summary>PingService keeps the first ping address for the process; each test's server is elsewhere.</summary>
		public static void ForgetPingAddress()
		{
			typeof(PingService).GetField("sm_serviceURL", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>Drops the analytics singleton and its queue, so the next Init starts afresh.</summary>
		public static void EndAnalytics()
		{
			GameObject queue = GameObject.Find("_AnalyticsQueue");
			if (queue != null)
			{
				UnityEngine.Object.DestroyImmediate(queue);
			}
			if (Singleton<Analytics>.HasInstance)
			{
				Singleton<Analytics>.DestroyInstance(Analytics.Instance());
			}
		}

		/// <summary>
		/// Takes down what a login (GameClient.LoginAuto) started: the persistence, the set-up
		/// GameClient.OnLoggedInCR has still to run, the server time, analytics, marketing, mailbox and
		/// user managers, the login's own managers, the signed-in player and the ping address; then
		/// puts the shipped a_config back into ClientConfig.xml and reloads it, so no later test uses
		/// the closed server's addresses.
		/// </summary>
		public static void EndLogin(string a_config)
		{
			// The persistence that Game.OnLoadPersist starts once logged in, with its files.
			if (PersistClient.HasInstance)
			{
				PersistClient.Instance().DeleteAllLocalObjects();
				UnityEngine.Object.DestroyImmediate(PersistClient.Instance().gameObject);
			}
			if (Singleton<PersistenceManager>.HasInstance)
			{
				Singleton<PersistenceManager>.DestroyInstance(Singleton<PersistenceManager>.Instance());
			}
			Runnable.Cancel("StartServerTimeClasses");
			Runnable.Cancel("AnalyticMarketingInitCR");
			if (MailboxManager.HasInstance)
			{
				MailboxManager.Instance.PauseMailCheck();
			}
			// The answers still to come reach the managers that asked, not new ones made for them.
			Settle();
			EndAnalytics();
			Component[] managers =
			{
				MonoSingleton<MarketingManager>.HasInstance ? MarketingManager.Instance : null,
				MonoSingleton<KIClientMarketing>.HasInstance ? MonoSingleton<KIClientMarketing>.Instance : null,
				MonoSingleton<InterstitialManager>.HasInstance ? InterstitialManager.Instance : null,
				MailboxManager.HasInstance ? MailboxManager.Instance : null,
				PelletixServerTime.HasInstance ? PelletixServerTime.Instance : null,
				MonoSingleton<EverUserManager>.HasInstance ? MonoSingleton<EverUserManager>.Instance : null,
				MonoSingleton<LoginManager>.HasInstance ? MonoSingleton<LoginManager>.Instance : null,
				MonoSingleton<Platform.Login.AuthV1.LoginClient>.HasInstance ? MonoSingleton<Platform.Login.AuthV1.LoginClient>.Instance : null,
			};
			foreach (Component manager in managers)
			{
				if (manager != null)
				{
					UnityEngine.Object.DestroyImmediate(manager.gameObject);
				}
			}
			SocialServer.SignOut();
			ForgetPingAddress();
			File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml"), a_config);
			ClientConfig.Instance().Load();
			Assert.True(ClientConfig.Instance().IsInitialized);
		}
	}
}
