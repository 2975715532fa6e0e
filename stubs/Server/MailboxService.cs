// Stand-in for the game's server: the mailbox service (ClientConfig MailboxURL): the mail players send each other, kept per account.
using System;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Each account's mailbox, in mail.json: a sent message lands, unread, in each recipient's
	/// mailbox (recipients are named by cid or by player handle id) until it is deleted; a
	/// confirmed action is marked consumed.
	/// </summary>
	public sealed class MailboxService
	{
		public const int DAYS_KEPT = 30;

		private readonly Accounts m_accounts;
		private readonly Kept m_kept;

		public MailboxService(Accounts a_accounts, string a_folder)
		{
			m_accounts = a_accounts;
			m_kept = new Kept(a_folder, "mail.json");
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			if (m_accounts.Find(a_call.Cid) == null)
			{
				return LoginService.InvalidAccount();
			}
			JsonArray mailbox = Kept.List(m_kept.Root, a_call.Cid);
			JsonObject mail = Find(mailbox, a_call.Field("messageKey"));
			switch (a_method)
			{
				case "receiveMessages":
					return Receive(a_call, mailbox);
				case "getMessage":
					return mail == null ? NoMessage() : GameServer.Ok(new JsonObject { ["result"] = mail.DeepClone() });
				case "sendMessage":
					return Send(a_call);
				case "deleteMessage":
					if (mail == null)
					{
						return NoMessage();
					}
					mailbox.Remove(mail);
					break;
				case "confirmAction":
					if (mail == null)
					{
						return NoMessage();
					}
					if (mail["action"]?["consumed"] is JsonObject consumed)
					{
						consumed[a_call.Field("confirm")] = true;
					}
					break;
				default:
					return null;
			}
			m_kept.Save();
			return GameServer.Ok();
		}

		private static JsonObject Find(JsonArray a_mailbox, string a_key)
		{
			foreach (JsonNode mail in a_mailbox)
			{
				if ((string)mail["messageKey"] == a_key)
				{
					return mail.AsObject();
				}
			}
			return null;
		}

		private static JsonObject NoMessage()
		{
			return new JsonObject { ["status"] = 1, ["statusMessage"] = "No such message" };
		}

		/// <summary>The mail of the category the filter names (all, with none); read from now on when asked.</summary>
		private JsonNode Receive(Call a_call, JsonArray a_mailbox)
		{
			JsonNode filter = a_call.Json("filter");
			string category = filter == null ? null : (string)filter["category"];
			JsonArray found = new JsonArray();
			foreach (JsonNode mail in a_mailbox)
			{
				if ((category == null || (string)mail["category"] == category) && (a_call.Field("unread") != "true" || (string)mail["unread"] == "true"))
				{
					found.Add(mail.DeepClone());
					if (a_call.Field("markAllRead") == "true")
					{
						mail["unread"] = "false";
					}
				}
			}
			m_kept.Save();
			return GameServer.Ok(new JsonObject { ["messages"] = found });
		}

		private JsonNode Send(Call a_call)
		{
			System.Collections.Generic.List<Account> recipients = new System.Collections.Generic.List<Account>();
			foreach (string id in a_call.Field("recipientAccountIds").Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				Account recipient = m_accounts.Find(id) ?? m_accounts.FindHandle(id);
				if (recipient == null)
				{
					return new JsonObject { ["status"] = 212, ["statusMessage"] = "Unknown recipient" };
				}
				recipients.Add(recipient);
			}
			foreach (Account recipient in recipients)
			{
				JsonObject mail = a_call.Json("data").AsObject();
				mail["category"] = "player";
				mail["unread"] = "true";
				mail["priority"] = "low";
				mail["deleteMode"] = 0;
				mail["createTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
				mail["expirationTime"] = DateTimeOffset.UtcNow.AddDays(DAYS_KEPT).ToUnixTimeMilliseconds();
				mail["daysUntilExpiration"] = DAYS_KEPT;
				mail["messageKey"] = Guid.NewGuid().ToString("N");
				Kept.List(m_kept.Root, recipient.Cid).Add(mail);
			}
			m_kept.Save();
			return GameServer.Ok();
		}
	}
}
