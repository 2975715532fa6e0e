// Stand-in for the game's server: the login service (ClientConfig LoginURL): ping, device login, ack, server time, push tokens, player handles and their avatar images.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Logs a device in to its anonymous account (made at its first login), tells the time, and
	/// answers for the account's player handle. Nothing is owned or paid: monetization says unpaid.
	/// </summary>
	public sealed class LoginService
	{
		private readonly Accounts m_accounts;

		public LoginService(Accounts a_accounts)
		{
			m_accounts = a_accounts;
		}

		public static long Now
		{
			get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			switch (a_method)
			{
				case "ping":
					return GameServer.Ok();
				case "getTime":
					return GameServer.Ok(new JsonObject { ["result"] = Now.ToString() });
				case "login":
					return Login(a_call);
				case "ack":
				case "initializeFriendships":
					return m_accounts.Find(a_call.Field("cid")) != null ? GameServer.Ok() : InvalidAccount();
				case "getAvatarImageList":
					return GameServer.Ok(new JsonObject { ["result"] = AvatarImages() });
				case "registerPushToken":
					return RegisterPushToken(a_call);
				case "getMyAvatarInfo":
				case "setAvatarInfo":
				case "setAvatarInfoV2":
					return MyHandle(a_call, a_method != "getMyAvatarInfo");
				case "getAvatarInfo":
					return Handles(a_call);
			}
			return null;
		}

		/// <summary>Keeps the device's push token on its account (an empty one unregisters).</summary>
		private JsonNode RegisterPushToken(Call a_call)
		{
			Account account = m_accounts.Find(a_call.Cid);
			if (account == null)
			{
				return InvalidAccount();
			}
			account.PushToken = a_call.Field("pushToken");
			m_accounts.Save();
			return GameServer.Ok();
		}

		/// <summary>The caller's player handle, after a rename or a new avatar when a_set.</summary>
		private JsonNode MyHandle(Call a_call, bool a_set)
		{
			if (string.IsNullOrEmpty(a_call.Cid))
			{
				return new JsonObject { ["status"] = 100, ["statusMessage"] = "Missing required field cid" };
			}
			Account account = m_accounts.Find(a_call.Cid);
			if (account == null)
			{
				return InvalidAccount();
			}
			if (a_set)
			{
				string name = a_call.Field("playerHandle");
				if (name != null && name != account.Handle && m_accounts.FindName(name) != null)
				{
					return new JsonObject { ["status"] = 208, ["statusMessage"] = "Player handle taken", ["reason"] = "taken" };
				}
				account.Handle = name ?? account.Handle;
				account.AvatarKey = a_call.Field("avatarImageKey") ?? account.AvatarKey;
				m_accounts.Save();
			}
			return GameServer.Ok(Handle(account));
		}

		/// <summary>The player handles asked for by id or by name; accounts of other authenticators there are none.</summary>
		private JsonNode Handles(Call a_call)
		{
			JsonArray found = new JsonArray();
			string ids = a_call.Field("playerId") ?? a_call.Field("playerHandle") ?? string.Empty;
			foreach (string id in ids.Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				Account account = a_call.Field("playerId") != null ? m_accounts.FindHandle(id) : m_accounts.FindName(id);
				if (account != null)
				{
					found.Add(Handle(account));
				}
			}
			return GameServer.Ok(new JsonObject { ["result"] = found });
		}

		/// <summary>The avatar images a player may pick: the images of the stand-in's Data/Avatars, keyed by file name.</summary>
		private static JsonArray AvatarImages()
		{
			JsonArray images = new JsonArray();
			string[] files = Directory.GetFiles(GameServer.Shipped("Avatars"), "*.png");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				string key = Path.GetFileNameWithoutExtension(file);
				images.Add(new JsonObject { ["avatarImageKey"] = key, ["kiAvatarImageUrl"] = AvatarUrl(key) });
			}
			return images;
		}

		/// <summary>Where the client downloads the avatar image a_key: its file beside this server; null for none.</summary>
		private static string AvatarUrl(string a_key)
		{
			string file = a_key == null ? null : GameServer.Shipped(Path.Combine("Avatars", a_key + ".png"));
			return file != null && File.Exists(file) ? new Uri(file).AbsoluteUri : null;
		}

		/// <summary>The answer to a call for an account this server does not have.</summary>
		public static JsonObject InvalidAccount()
		{
			return new JsonObject { ["status"] = 201, ["statusMessage"] = "Unknown account" };
		}

		/// <summary>
		/// The device's account by the cid it sends; a device without one (or with one this server
		/// never made) gets a new account, and its first login says so.
		/// </summary>
		private JsonNode Login(Call a_call)
		{
			Account account = m_accounts.Find(a_call.Field("cid"));
			bool first = account == null;
			if (first)
			{
				account = m_accounts.Create(a_call.Field("deviceId"));
			}
			account.LastActivity = Now;
			m_accounts.Save();

			JsonObject answer = GameServer.Ok(Handle(account));
			answer["result"] = "active";
			answer["cid"] = account.Cid;
			answer["profileId"] = account.Pid;
			answer["supportId"] = account.SupportId;
			answer["firstLogin"] = first ? "true" : "false";
			answer["pendingData"] = false;
			answer["monetization"] = new JsonObject { ["paidUser"] = false, ["showAds"] = true, ["adInterval"] = 0 };
			return answer;
		}

		/// <summary>The fields of a player handle, as the client reads them.</summary>
		public static JsonObject Handle(Account a_account)
		{
			return new JsonObject
			{
				["playerHandle"] = a_account.Handle,
				["playerId"] = a_account.HandleId,
				["lastActivityTime"] = a_account.LastActivity.ToString(),
				["wasAutoGenerated"] = "true",
				["renamesRemaining"] = "1",
				["authenticators"] = new JsonArray(),
				["kiAvatarImageUrl"] = AvatarUrl(a_account.AvatarKey),
			};
		}
	}
}
