using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The game's services on one ServiceListener: the client config points the guild, mail, chat,
	/// friends and leaderboard URLs and the service client at it, and each request is answered by
	/// the route of its path (the part after the listener's base URL).
	/// </summary>
	public sealed class SocialServer : IDisposable
	{
		public readonly ServiceListener Listener = new ServiceListener();
		public readonly ConcurrentDictionary<string, Func<Dictionary<string, string>, string>> Routes = new ConcurrentDictionary<string, Func<Dictionary<string, string>, string>>();

		public SocialServer()
		{
			string url = Listener.BaseUrl;
			File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml"),
				"<Configuration><ServiceURL>" + url + "svc</ServiceURL><ServiceName>Ever</ServiceName><ServiceVersion>v1</ServiceVersion>" +
				"<AppID>TestApp</AppID><AppVersion>1.2.3</AppVersion><GuildURL>" + url + "guild/</GuildURL><MailboxURL>" + url + "mail/</MailboxURL>" +
				"<ChatURL>" + url + "chat/</ChatURL><FriendsURL>" + url + "friends/</FriendsURL><LeaderboardURL>" + url + "board/</LeaderboardURL></Configuration>");
			ClientConfig.Instance().Load();
			// The local player's relationships, which its handle polls for: none.
			Routes["friends/getRelationships"] = a_form => "{\"status\":0,\"friendCount\":0,\"maxFriendCount\":100,\"incomingInvitations\":[],\"outgoingInvitations\":[],\"blocked\":[],\"socialGiftCount\":[],\"friends\":{\"kifriends\":[],\"recommendedSocialFriends\":[],\"recommendedStrangers\":[]}}";
			Listener.Answer = a_form =>
			{
				string path = Listener.Received[Listener.Received.Count - 1].Key.Substring(1);
				Func<Dictionary<string, string>, string> route;
				return Routes.TryGetValue(path, out route) ? new KeyValuePair<int, string>(200, route(a_form)) : new KeyValuePair<int, string>(404, "no such service");
			};
		}

		/// <summary>Forgets the requests received so far (each test starts with none).</summary>
		public void Clear()
		{
			lock (Listener.Received)
			{
				Listener.Received.Clear();
			}
		}

		/// <summary>A service client call (svc/Ever/v1/a_call) answering status 0 with a_result as its JSON result.</summary>
		public void Service(string a_call, Func<Dictionary<string, string>, object> a_result)
		{
			Routes["svc/Ever/v1/" + a_call] = a_form => new JObject { ["status"] = 0, ["statusMessage"] = "OK", ["result"] = KIServiceClient.ToJson(a_result(a_form)) }.ToString();
		}

		/// <summary>The requests that reached a_path, in order.</summary>
		public List<Dictionary<string, string>> Requests(string a_path)
		{
			List<Dictionary<string, string>> found = new List<Dictionary<string, string>>();
			lock (Listener.Received)
			{
				foreach (KeyValuePair<string, Dictionary<string, string>> request in Listener.Received)
				{
					if (request.Key == "/" + a_path)
					{
						found.Add(request.Value);
					}
				}
			}
			return found;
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
			Listener.Dispose();
		}
	}
}
