using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using StandInServer;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The game's server stand-in (stubs/Server) on a free port, with the shipped settings that name
	/// it (ClientConfig.xml, PrivacyPolicySettings.txt) pointed at it as the game reads them; what
	/// reached it is kept for the tests to look at. The shipped settings come back on Dispose.
	/// </summary>
	public sealed class SocialServer : IDisposable
	{
		public readonly GameServer Server;
		private readonly List<Call> m_heard = new List<Call>();
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "stand-in-" + Guid.NewGuid().ToString("N"));
		private readonly Dictionary<string, string> m_shipped = new Dictionary<string, string>();

		public SocialServer()
		{
			int port = GameRig.FreePort();
			foreach (string name in new[] { "ClientConfig.xml", "PrivacyPolicySettings.txt" })
			{
				string file = Path.Combine(Application.streamingAssetsPath, name);
				m_shipped[file] = File.ReadAllText(file);
				File.WriteAllText(file, m_shipped[file].Replace("127.0.0.1:8765/", "127.0.0.1:" + port + "/"));
			}
			ClientConfig.Instance().Load();
			Leftovers.ForgetPingAddress();
			Server = new GameServer(port, m_folder, "1.0.0/r1");
			Server.Log = a_line => { };
			Server.Heard = a_call => { lock (m_heard) { m_heard.Add(a_call); } };
			Server.Start();
			GameRig.RunUntil(() => ClientConfig.Instance().IsInitialized);
		}

		/// <summary>Forgets the requests received so far (each test starts with none).</summary>
		public void Clear()
		{
			lock (m_heard)
			{
				m_heard.Clear();
			}
		}

		/// <summary>The form fields of the requests that reached a_path (under the server's root), in order.</summary>
		public List<Dictionary<string, string>> Requests(string a_path)
		{
			lock (m_heard)
			{
				return m_heard.Where(a_call => a_call.Path == "/" + a_path).Select(a_call => a_call.Form).ToList();
			}
		}

		/// <summary>The a_data arguments of the service client's calls of a_call ("API/Call"), in order.</summary>
		public List<JObject> Sent(string a_call)
		{
			return Requests("service/clicker/v1/" + a_call).Select(a_form => JObject.Parse(a_form["a_data"])).ToList();
		}

		/// <summary>
		/// A new account on the server, as its first login makes it, named a_name, signed in on the
		/// device as the login leaves it: its ids set and its player handle given to the local user.
		/// </summary>
		public Account SignIn(string a_name)
		{
			Account account = Server.Accounts.Create("device-" + a_name);
			account.Handle = a_name;
			Server.Accounts.Save();
			LoginIDs.SetAll(account.Cid, account.Pid, account.SupportId);
			SignIn(account.HandleId, account.Handle);
			return account;
		}

		/// <summary>
		/// Signs the device in as the anonymous platform does and, unless a_id is null, gives it the
		/// player handle a_id/a_name. As at the start, the core managers come first: the
		/// LoginManager's start opens the login client, which sets the social platform signed in here.
		/// </summary>
		public static void SignIn(string a_id, string a_name)
		{
			MonoSingleton<LoginManager>.Instance.Start();
			Social.Active = new KIWrapSocial(AuthenProvider.AP_ANON, new Anon());
			if (a_id != null)
			{
				((KIWrapLocalUser)Social.localUser).ReplacePlayerHandle(LocalPlayerHandle.CreateFromJSON(new JObject { ["playerId"] = a_id, ["playerHandle"] = a_name }));
			}
		}

		/// <summary>
		/// Signs the device out again. The relationship poll the player handle started (one for the
		/// process, every 30 seconds, LocalPlayerHandle.Construct) and its passes asked for now end
		/// first, and the next handle starts the poll afresh as the first one did; the core managers and
		/// the login client go.
		/// </summary>
		public static void SignOut()
		{
			FieldInfo polling = typeof(LocalPlayerHandle).GetField("sm_relationshipPolling", BindingFlags.Static | BindingFlags.NonPublic);
			if (polling.GetValue(null) != null)
			{
				((Platform.Networking.RecurringWebRequest)polling.GetValue(null)).Stop();
				polling.SetValue(null, null);
			}
			Runnable.Cancel("PollRelationshipStatus");
			Leftovers.EndCoreManagers();
			Social.Active = null;
		}

		/// <summary>
		/// Drops the guild manager and the guild, chat and friend managers, so the next use makes them
		/// anew against this server (they read their URLs when made), and none keeps another test's
		/// state or timers.
		/// </summary>
		public static void DropManagers()
		{
			if (Singleton<Core.Client.GuildManager>.HasInstance)
			{
				Singleton<Core.Client.GuildManager>.DestroyInstance(Core.Client.GuildManager.Instance());
			}
			Component[] managers = { MonoSingleton<ChatManager>.HasInstance ? ChatManager.Instance : null, MonoSingleton<FriendManager>.HasInstance ? FriendManager.Instance : null, MonoSingleton<GuildPersistManager>.HasInstance ? GuildPersistManager.Instance : null };
			foreach (Component manager in managers)
			{
				if (manager != null)
				{
					UnityEngine.Object.DestroyImmediate(manager.gameObject);
				}
			}
		}

		/// <summary>
		/// The game client with its constants, as it stands once the constants prefab is loaded: the
		/// shipped prefab handed to the client.
		/// </summary>
		public static GameClient StartGameClient()
		{
			GameObject constants = Resources.Load<GameObject>("ClientConstants");
			GameClient client = MonoSingleton<GameClient>.Instance;
			typeof(GameClient).GetMethod("ClientConstantsCallback", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(client, new object[] { constants });
			return client;
		}

		public static void StopGameClient()
		{
			if (MonoSingleton<GameClient>.HasInstance)
			{
				UnityEngine.Object.DestroyImmediate(MonoSingleton<GameClient>.Instance.gameObject);
			}
		}

		public void Dispose()
		{
			Leftovers.Settle();
			Server.Dispose();
			foreach (KeyValuePair<string, string> shipped in m_shipped)
			{
				File.WriteAllText(shipped.Key, shipped.Value);
			}
			ClientConfig.Instance().Load();
			Directory.Delete(m_folder, true);
		}
	}
}
