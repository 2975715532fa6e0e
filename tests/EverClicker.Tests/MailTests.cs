using System;
using System.Linq;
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
			// A fresh account each time, so no mail kept on the device by an earlier run shows up.
			LoginIDs.SetAll(Guid.NewGuid().ToString("N"), "pid-mail", "support-mail");
			SocialServer.SignIn(null, null);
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

		/// <summary>A mail as the mailbox service lists it, carrying a_gift under the "Gift" action.</summary>
		private static JObject Mail(string a_key, JObject a_gift)
		{
			return new JObject
			{
				["messageKey"] = a_key, ["category"] = "gift", ["unread"] = "true", ["priority"] = "low", ["deleteMode"] = 0,
				["createTime"] = "2026-01-02T03:04:05Z", ["expirationTime"] = 0, ["daysUntilExpiration"] = 7,
				["subject"] = "A present", ["body"] = "For you",
				["action"] = new JObject { ["consumed"] = new JObject { ["Gift"] = false }, ["Gift"] = a_gift },
			};
		}

		/// <summary>Starts the mailbox as the login does and runs frames until the first download is handled.</summary>
		private MailboxManager Download(params JObject[] a_mail)
		{
			m_server.Routes["mail/receiveMessages"] = a_form => new JObject { ["status"] = 0, ["messages"] = new JArray(a_mail) }.ToString();
			MailboxManager mailbox = MailboxManager.Instance;
			bool retrieved = false;
			mailbox.OnMailRetrieved += () => retrieved = true;
			mailbox.Init();
			GameRig.RunUntil(() => retrieved);
			return mailbox;
		}

		[Fact]
		public void DownloadedGiftMailIsBuiltIntoAGiftByTheMailFactory()
		{
			MailboxManager mailbox = Download(Mail("m1", new JObject { ["KI-EVER-PREMIUM-1"] = 50, ["KI-EVER-GOLD"] = 100 }));

			EverMailFactory.EverMailMessage mail = Assert.IsType<EverMailFactory.EverMailMessage>(Assert.Single(mailbox.Mail));
			Assert.Equal("m1", mail.Key);
			Assert.Equal("A present", mail.Subject);
			Assert.Equal(Gift.GEMS, mail.Type);
			Assert.Equal(50, mail.Amount);
			Assert.Equal(new[] { "KI-EVER-PREMIUM-1:50", "KI-EVER-GOLD:100" }, mail.Gifts.m_gifts.Select(a_gift => a_gift.sku + ":" + a_gift.quantity));
			Assert.True(mailbox.HasUnreadMail);
		}

		[Fact]
		public void DeletedMailIsDeletedOnTheServer()
		{
			m_server.Routes["mail/deleteMessage"] = a_form => "{\"status\":0}";
			EverMailboxManager mailbox = (EverMailboxManager)Download(Mail("m2", new JObject { ["KI-EVER-GOLD"] = 5 }));
			bool? deleted = null;

			mailbox.DeleteMessage("m2", a_success => deleted = a_success);
			GameRig.RunUntil(() => deleted != null);

			Assert.True(deleted);
			Assert.Empty(mailbox.Mail);
			Assert.Equal("m2", Assert.Single(m_server.Requests("mail/deleteMessage"))["messageKey"]);
		}
	}
}
