using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Mailbox;
using Platform.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EverClicker.Tests
{
	public class MailTests : IClassFixture<SocialServer>, IDisposable
	{
		private readonly SocialServer m_server;

		public MailTests(SocialServer a_server)
		{
			m_server = a_server;
			m_server.Clear();
			m_server.SignIn("Mira");
			// A mailbox another test's login left running would check its mail on its own timer.
			DropMailbox();
		}

		public void Dispose()
		{
			Leftovers.Settle();
			DropMailbox();
			SocialServer.SignOut();
		}

		private static void DropMailbox()
		{
			if (MailboxManager.HasInstance)
			{
				MailboxManager.Instance.PauseMailCheck();
				UnityEngine.Object.DestroyImmediate(MailboxManager.Instance.gameObject);
			}
		}

		/// <summary>
		/// The mailbox starts as the login starts it, support sends the player a gift notice as the
		/// mailbox manager does, and frames run until the next mail check is handled.
		/// </summary>
		private static MailboxManager SendAndDownload(params SocialGift[] a_gifts)
		{
			MailboxManager mailbox = MailboxManager.Instance;
			bool retrieved = false;
			mailbox.OnMailRetrieved += () => retrieved = true;
			mailbox.Init();
			GameRig.RunUntil(() => retrieved);
			Assert.Empty(mailbox.Mail);
			bool? sent = null;
			mailbox.SendCustomerSupportNotice((IAuthUser)UnityEngine.Social.localUser, "A present", "For you", a_gifts, (a_success, a_unknown) => sent = a_success);
			GameRig.RunUntil(() => sent != null);
			Assert.True(sent);
			// The player checks the mail again.
			retrieved = false;
			mailbox.PauseMailCheck();
			mailbox.ResumeMailCheck();
			GameRig.RunUntil(() => retrieved);
			return mailbox;
		}

		[Fact]
		public void SentGiftMailIsReceivedAndBuiltIntoAGiftByTheMailFactory()
		{
			MailboxManager mailbox = SendAndDownload(new SocialGift("KI-EVER-PREMIUM-1", 50), new SocialGift("KI-EVER-GOLD", 100));

			EverMailFactory.EverMailMessage mail = Assert.IsType<EverMailFactory.EverMailMessage>(Assert.Single(mailbox.Mail));
			Assert.Equal("A present", mail.Subject);
			Assert.Equal(Gift.GEMS, mail.Type);
			Assert.Equal(50, mail.Amount);
			Assert.Equal(new[] { "KI-EVER-PREMIUM-1:50", "KI-EVER-GOLD:100" }, mail.Gifts.m_gifts.Select(a_gift => a_gift.sku + ":" + a_gift.quantity));
			Assert.True(mailbox.HasUnreadMail);
		}

		/// <summary>
		/// Each login starts the mailbox again (GameClient.OnLoggedIn); an automatic currency
		/// adjustment that support sends is still applied once.
		/// </summary>
		[Fact]
		public void ACurrencyAdjustmentIsAppliedOnceAfterASecondLogin()
		{
			Platform.Security.Encryption.PersistDataPath = OS.GetStableFilesDirectory(false);
			Accounting.Exchange.Start();
			try
			{
				GameRig.RunUntil(() => Accounting.Exchange.IsInitialized);
				Accounting.Currency gems = Accounting.Exchange.GetCurrency(StoreFixture.GEMS);
				decimal before = gems.Balance;
				Client.Instance().Initialize();
				Client.Instance().Initialize();
				Message adjustment = Message.CreateMessageFromJson(JObject.Parse("{\"category\":\"automatic\",\"unread\":\"true\",\"deleteMode\":0,"
					+ "\"expirationTime\":0,\"daysUntilExpiration\":30,\"messageKey\":\"adjust\","
					+ "\"action\":{\"consumed\":{\"currencyAdjustment\":false},\"currencyAdjustment\":{\"" + StoreFixture.GEMS + "\":5}}}"));

				Assert.Equal(Client.AutomaticResult.Handled, Client.Instance().HandleAutomaticMessage(adjustment));
				Assert.Equal(before + 5m, gems.Balance);
			}
			finally
			{
				Leftovers.Settle();
				Accounting.Exchange.Stop();
				Leftovers.ReopenExchange();
				File.Delete(StoreFixture.LedgerFile);
			}
		}

		/// <summary>
		/// The game's state machine as Game.ConfigureStateMachineCR builds it, with the player in the
		/// feast hall, where the mailbox opens without a modal popup (MailboxDisplay.OpenMailbox).
		/// </summary>
		[Fact]
		public void HidingTheMailboxInTheFeastHallClosesNoModalPopup()
		{
			using (GameRig rig = new GameRig())
			{
				IEnumerator configure = (IEnumerator)typeof(Game).GetMethod("ConfigureStateMachineCR", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rig.Game, null);
				while (configure.MoveNext())
				{
				}
				rig.Game.StateMachine.SetState(Game.Keys.FEAST_HALL);
				int closed = 0;
				rig.Events.RegisterForEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, (a_participant, a_event) => closed++);
				UnityEngine.GameObject mailbox = rig.Keep(new UnityEngine.GameObject("Mailbox"));
				mailbox.SetActive(false);
				MailboxDisplay display = mailbox.AddComponent<MailboxDisplay>();

				display.Hide();

				Assert.Equal(0, closed);
				Assert.True(rig.Game.StateMachine.IsInState(Game.Keys.FEAST_HALL));
			}
		}

		[Fact]
		public void DeletedMailIsDeletedOnTheServer()
		{
			EverMailboxManager mailbox = (EverMailboxManager)SendAndDownload(new SocialGift("KI-EVER-GOLD", 5));
			string key = Assert.Single(mailbox.Mail).Key;
			bool? deleted = null;

			mailbox.DeleteMessage(key, a_success => deleted = a_success);
			GameRig.RunUntil(() => deleted != null);

			Assert.True(deleted);
			Assert.Empty(mailbox.Mail);
			Assert.DoesNotContain(key, File.ReadAllText(Path.Combine(m_server.Server.DataFolder, "mail.json")));
		}
	}
}
