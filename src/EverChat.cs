/*
 * Wraps the platform chat client in a static facade that polls chat channels, sends player,
 * channel and game event messages, and turns system messages into localized game event entries.
 * PollChannel registers one ChannelEntry per channel in m_pollingChannels and starts a recurring
 * request that runs PollChannelCR. Each poll response is desanitized, its system messages are
 * rewritten as GameEventMessage objects, raw system and blank entries are dropped, and the result
 * is handed to the channel's callback. Channel sends read that same dictionary, so a channel must
 * be polled before SendChatMessage or the game event senders are used. Send and poll failures all
 * go through HandleChatError, which may stop every poll and show one error popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Platform.Utility;
using Platform.Logging;
using Platform.Networking;
using Platform.Chat;
using Platform.Login;
using System.Collections.Generic;
using L10N;
using Logger = Platform.Logging.Logger;

public static class EverChat
{
	/// <summary>
	/// Kinds of game event. A bracketed message names one of these in its first field; dollar-form
	/// and plain system messages map to Announcement.
	/// </summary>
	public enum GameEventType
	{
		MemberJoined,
		Promotion,
		Demotion,
		Announcement
	}

	public class GameEventMessage : Platform.Chat.Message
	{
		/// <summary>
		/// Copies the routing and timing fields of the source message but not its Text, so every
		/// caller assigns the localized text after construction.
		/// </summary>
		public GameEventMessage(Platform.Chat.Message a_source, GameEventType a_type)
		{
			this.FromSystem = a_source.FromSystem;
			this.Moderated = a_source.Moderated;
			this.ChannelName = a_source.ChannelName;
			this.CreateTime = a_source.CreateTime;
			this.ExternalID = a_source.ExternalID;
			this.FromCSR = a_source.FromCSR;
			this.Type = a_type;
		}
		public GameEventType Type { get; set; }
	}

	/// <summary>
	/// Polling state for one channel, created once by PollChannel and discarded by
	/// StopPollingChannel.
	/// </summary>
	internal class ChannelEntry
	{
		internal RecurringWebRequest m_request = null;
		/// <summary>
		/// Lower bound of the next fetch. PollChannelCR moves it to the current UTC time as soon as
		/// a request is issued.
		/// </summary>
		internal DateTime m_lastPollTime;
		/// <summary>
		/// Indexes of seen messages, used only to log duplicates by server ID and by text hash.
		/// Nothing is removed from a batch because of them.
		/// </summary>
		internal Dictionary<string, Platform.Chat.Message> m_messagesByExternalID = new Dictionary<string, Platform.Chat.Message>();
		internal Dictionary<int, Platform.Chat.Message> m_messagesByTextHash = new Dictionary<int, Platform.Chat.Message>();
		internal Action<List<Platform.Chat.Message>> m_onReceivedMessages = null;
		/// <summary>
		/// True from registration until the first successful poll response has been processed.
		/// </summary>
		internal bool m_firstRun = false;
		/// <summary>
		/// Keyed by player handle id, and seeded with the local player's handle at registration
		/// when the user manager exists.
		/// </summary>
		internal Dictionary<string, PlayerHandle> m_knownPlayerHandles = new Dictionary<string, PlayerHandle>();
	}

	const string COLOR_TAG						= "<color=green>";
	const string COLOR_END_TAG					= "</color>";
	/// <summary>
	/// Tag passed to every log call, wrapped in a rich-text color tag.
	/// </summary>
	const string SUBSYSTEM						= COLOR_TAG + "EverChat" + COLOR_END_TAG;
	const string POLL_CHANNEL_PREFIX			= "PollChannel_";
	/// <summary>
	/// Localization section holding the templates for bracket and dollar game events, looked up by
	/// event name.
	/// </summary>
	const string CHAT_EVENT_SECTION				= "EverGameEventMessages";
	public const int MINUTES_PER_DAY			= 1440;

	// Private Member Variables
	static string							s_defaultChatChannel								= string.Empty;
	private static Platform.Chat.Client		sm_client;
	/// <summary>
	/// Shared scratch list reused by every poll response. It is cleared at the start of each
	/// response, so it only ever holds the latest batch's events.
	/// </summary>
	static List<Platform.Chat.Message>		m_gameMessages										= new List<Platform.Chat.Message>();

	public static System.Action				OnMessageSendFailed;
	public static System.Action				OnDisconnectedFromChat;
	static List<string>						tempChannels										= new List<string>();
	/// <summary>
	/// Holds the open error popup. HandleChatError shows a new popup only while this is null.
	/// </summary>
	static GenericPopupControl				m_currentErrorPopup									= null;

	/// <summary>
	/// True while at least one channel is registered, whether or not its request is running right
	/// now.
	/// </summary>
	public static bool CurrentlyPollingChannels => (m_pollingChannels.Count > 0);

	static Dictionary<string, ChannelEntry>	m_pollingChannels									= new Dictionary<string, ChannelEntry>();

	public static Platform.Chat.Client Instance
	{
		get
		{
			if (sm_client == null)
			{
				Platform.Chat.Client.Instance().Initialize(); // We must call initialize on this very specific Overload
				sm_client = Platform.Chat.Client.Instance();
			}
			return sm_client;
		}
	}
	
	/// <summary>
	/// A null callback is ignored. A cached channel is delivered synchronously; otherwise
	/// InitChatCR runs as a coroutine and delivers it later.
	/// </summary>
	public static void GetDefaultChatChannel(Action<string> a_onReceivedChannel)
	{
		if (a_onReceivedChannel == null)
		{
			return;
		}

		if (!string.IsNullOrEmpty(s_defaultChatChannel))
		{
			a_onReceivedChannel.Invoke(s_defaultChatChannel);
		}
		else
		{
			Runnable.Run(InitChatCR(a_onReceivedChannel), "InitChat");
		}
	}

	/// <summary>
	/// Registration happens only once per channel. On later calls the delay, history window and
	/// callback are ignored, and only a stopped request is restarted.
	/// </summary>
	public static void PollChannel(string a_channel, float a_pollingDelay, double a_initialChatHistoryMinutes, Action<List<Platform.Chat.Message>> a_callback)
	{
		if (string.IsNullOrEmpty(a_channel))
		{
			return;
		}

		if (m_pollingChannels.ContainsKey(a_channel) == false)
		{
			// PollChannelCR(a_channel) only creates the iterator here. Its body, which reads this
			// dictionary entry, does not run until the iterator is first advanced, and by then the
			// assignment has completed. The delay is converted from seconds to milliseconds, so
			// 2.5 becomes 2500. With a history of 60 minutes, the first fetch asks for messages
			// from one hour before registration.
			m_pollingChannels[a_channel] = new ChannelEntry
			{
				m_request = new RecurringWebRequest(
				a_pollingDelay * 1000f,
				PollChannelCR(a_channel),
				POLL_CHANNEL_PREFIX + a_channel),
				m_lastPollTime = DateTime.UtcNow - TimeSpan.FromMinutes(a_initialChatHistoryMinutes),
				m_onReceivedMessages = a_callback,
				m_firstRun = true
			};
			if (MonoSingleton<EverUserManager>.Instance != null)
			{
				m_pollingChannels[a_channel].m_knownPlayerHandles.Add(MonoSingleton<EverUserManager>.Instance.LocalPlayerHandle.id, MonoSingleton<EverUserManager>.Instance.LocalPlayerHandle);
			}
		}

		// Starts a newly created request, or restarts an existing one that is not running.
		if (m_pollingChannels[a_channel].m_request.IsRunning() == false)
		{
			m_pollingChannels[a_channel].m_request.Start();
		}
	}

	/// <summary>
	/// An unknown channel is logged as an error. A registered channel has its request stopped and
	/// its entry removed, so a later PollChannel call creates a fresh entry with a new history
	/// window and empty duplicate indexes.
	/// </summary>
	public static void StopPollingChannel(string a_channel)
	{
		if (string.IsNullOrEmpty(a_channel))
		{
			return;
		}

		if (m_pollingChannels.ContainsKey(a_channel) == false)
		{
			Logger.LogError(SUBSYSTEM, "Lost recurring web request for chat channel: " + a_channel);
			return;
		}

		m_pollingChannels[a_channel].m_request.Stop();
		m_pollingChannels.Remove(a_channel);
	}

	/// <summary>
	/// A direct message goes to a player id with no channel, so it needs no polled channel. Unlike
	/// a channel send, it does not raise OnMessageSendFailed; a failure only reaches
	/// HandleChatError.
	/// </summary>
	public static void SendPlayerMessage(string a_playerID, string a_message)
	{
		EverChat.Instance.PostMessage(null, a_playerID, SanitizeMessage(a_message), false, (a_success, a_status, a_externalMessageId, a_user) =>
		{
			if (a_success == false)
			{
				HandleChatError(a_status);
			}
		});
	}

	/// <summary>
	/// Player text is escaped with SanitizeMessage before it goes out as a non-system message.
	/// </summary>
	public static void SendChatMessage(string a_channel, string a_message)
	{
		SendMessageInternal(a_channel, SanitizeMessage(a_message), false);
	}

	/// <summary>
	/// Combines the text with the string form of the creation time, so identical text sent at
	/// different times hashes differently. The duplicate log in PollChannelCR uses a text-only hash
	/// instead.
	/// </summary>
	public static int GetMessageHash(Platform.Chat.Message a_msg)
	{
		return (int)HashAlgorithms.DJBHash(a_msg.Text + a_msg.CreateTime.ToString());
	}

	/// <summary>
	/// Waits one frame at a time until the client configuration reports it is initialized, then
	/// requests the channel listing. On success the callback receives s_defaultChatChannel; on
	/// failure the error code goes to HandleChatError and the callback is never invoked.
	/// </summary>
	static IEnumerator InitChatCR(Action<string> a_onReceivedChannel)
	{
		while (ClientConfig.Instance().IsInitialized == false)
		{
			yield return null;
		}

		Instance.GetChannelListing(delegate(bool a_isSuccessful, int a_errorCode, Platform.Chat.ChannelGroup a_group)
		{
			if (a_isSuccessful)
			{
				a_onReceivedChannel(s_defaultChatChannel);
			}
			else
			{
				HandleChatError(a_errorCode);
			}
		});
	}

	public static void SendMemberJoinedMessage(string a_channel, string a_memberName)
	{
		Dictionary<string, string> gameEventMessageArgs = new Dictionary<string, string>() { { "MEMBER", a_memberName } };
		SendGameEventMessage(a_channel, GameEventType.MemberJoined, gameEventMessageArgs);
	}

	public static void SendMemberPromotedMessage(string a_channel, string a_memberName, string a_rank)
	{
		Dictionary<string, string> gameEventMessageArgs = new Dictionary<string, string>() { { "MEMBER", a_memberName }, { "RANK", a_rank } };
		SendGameEventMessage(a_channel, GameEventType.Promotion, gameEventMessageArgs);
	}

	/// <summary>
	/// Returns silently when the channel is empty or there is no local player handle. The format is
	/// "[Type|localPlayerId|KEY,value|...]": a promotion sent by player p1 with MEMBER,Name and
	/// RANK,Officer becomes "[Promotion|p1|MEMBER,Name|RANK,Officer]". It is sent as a system
	/// message, which routes it to the bracket parser when polled.
	/// </summary>
	static void SendGameEventMessage(string a_channel, GameEventType a_type, Dictionary<string, string> a_params)
	{
		if (string.IsNullOrEmpty(a_channel) ||
			MonoSingleton<EverUserManager>.Instance.HasLocalPlayerHandle == false)
		{
			return;
		}

		string outMessage = "[" + a_type.ToString() + "|" + MonoSingleton<EverUserManager>.Instance.LocalPlayerHandle.id + "|";
		foreach(KeyValuePair<string, string> entry in a_params)
		{
			outMessage = outMessage + entry.Key + "," + entry.Value + "|";
		}

		// Drops the separator left after the last argument before the bracket is closed.
		outMessage = outMessage.TrimEnd('|');
		outMessage = outMessage + "]";
		SendMessageInternal(a_channel, outMessage, true);
	}

	/// <summary>
	/// Uses the dictionary indexer, so the channel must already be registered by PollChannel. A
	/// failed send raises OnMessageSendFailed before HandleChatError runs.
	/// </summary>
	static void SendMessageInternal(string a_channel, string a_message, bool a_isSystemMessage)
	{
		var entry					= m_pollingChannels[a_channel];

		// Send message
		EverChat.Instance.PostMessage(a_channel, null, a_message, a_isSystemMessage, (a_success, a_status, a_externalMessageId, a_user) =>
		{
			if (a_success)
			{
				if (a_isSystemMessage == false && entry.m_onReceivedMessages != null && MonoSingleton<EverUserManager>.HasInstance)
				{
				}
			}
			else
			{
				if(OnMessageSendFailed != null)
				{
					OnMessageSendFailed();
				}

				HandleChatError(a_status);
			}
		});
	}

	/// <summary>
	/// Runs one poll. It fetches up to MaxChatMessagesShown messages newer than the entry's last
	/// poll time, then waits one frame at a time, so the coroutine ends only after the response
	/// callback has run.
	/// </summary>
	static IEnumerator PollChannelCR(string a_channel)
	{
		bool receivedResponse				= false;
		ChannelEntry entry					= m_pollingChannels[a_channel];
		// Snapshot taken before the request, so the duplicate logs report the bound this fetch
		// actually used.
		DateTime? lastPollTime				= entry.m_lastPollTime;

		var chatClient = Instance;

		// This Fetches all the new messages. We need to do some processing before broadcasting to our ChatManager list
		chatClient.GetMessages(
				a_channel,
				lastPollTime,
				null,
				MonoSingleton<GameClient>.Instance.ClientConstants.MaxChatMessagesShown,
				delegate (bool a_success, int a_status, List<Platform.Chat.Message> a_messages)
		{
			// Set on failure too, so the waiting loop below ends once any response arrives.
			receivedResponse = true;

			if (a_success == false)
			{
				HandleChatError(a_status);
				return;
			}
			
			LocIsoCode curLocale				= Singleton<KILocale>.Instance().LocIsoCode;
			bool shouldChangeLocales			= false;
			string newLocale					= string.Empty;

			if (shouldChangeLocales)
			{
				Singleton<KILocale>.Instance().SetLocale(LocIsoCode.FromDotNetIsoCode(newLocale));
			}

			m_gameMessages.Clear();

			foreach(var message in a_messages)
			{
				// Undoes the escaping applied on send before the "$" checks: a player's "a$b" goes
				// out as "a$$b" and reads back as "a$b".
				message.Text				= DesanitizeMessage(message.Text);

				// System messages are classified by shape. Bracketed text is a structured event,
				// text wrapped in "$" is a dollar-form event, and anything else becomes a plain
				// announcement. A parse failure returns null, which drops the message.
				if (message.FromSystem)
				{
					if(message.Text.StartsWith("["))
					{
						GameEventMessage eventMsg = ProcessGameEventMessageBracket(message, entry);
						if(eventMsg != null)
						{
							m_gameMessages.Add(eventMsg);
						}
					}
					else
					{
						if(message.Text.StartsWith("$") && message.Text.EndsWith("$"))
						{
							GameEventMessage eventMsg = ProcessGameEventMessageDollar(message, entry);
							if (eventMsg != null)
							{
								m_gameMessages.Add(eventMsg);
							}
						}
						else
						{
							GameEventMessage eventMsg = ProcessSystemGameEventMessage(message, entry);
							if (eventMsg != null)
							{
								m_gameMessages.Add(eventMsg);
							}
						}
					}
				}
				else if(message.Author != null && string.IsNullOrEmpty(message.Author.id))
				{
					// Non-system messages whose author has an empty id are also shown as
					// announcements.
					GameEventMessage eventMsg = ProcessSystemGameEventMessage(message, entry);
					if (eventMsg != null)
					{
						m_gameMessages.Add(eventMsg);
					}
				}
			}

			Logger.LogStatus(SUBSYSTEM, "Adding " + m_gameMessages.Count + " game event messages");
			// Converted events are appended after the existing messages, so they sit at the end of
			// the batch rather than in time order.
			a_messages.AddRange(m_gameMessages);
			// Removes the originals: any message that is not a game event and is a system message,
			// has empty text, or has an author with an empty id.
			a_messages.RemoveAll((x) => (x is GameEventMessage) == false && (x.FromSystem || string.IsNullOrEmpty(x.Text) || (x.Author != null && string.IsNullOrEmpty(x.Author.id))));

			entry.m_firstRun = false;

			if (shouldChangeLocales)
			{
				Singleton<KILocale>.Instance().SetLocale(curLocale);
			}

			// Records each message by external ID and by a hash of its text. Repeats are only
			// logged and still stay in the list that is broadcast.
			foreach (var message in a_messages)
			{
				if (!string.IsNullOrEmpty(message.ExternalID))
				{
					if (entry.m_messagesByExternalID.ContainsKey(message.ExternalID))
					{
						Platform.Chat.Message oldMessage = entry.m_messagesByExternalID[message.ExternalID];
						Logger.LogStatus(SUBSYSTEM, "Found Duplicate message ID: " + message.ExternalID + " TEXT: " + message.Text + " lastPollTime: " + lastPollTime + " oldTime: " + oldMessage.CreateTime + " newTime: " + message.CreateTime);
					}
					else
					{
						entry.m_messagesByExternalID[message.ExternalID] = message;
					}
				}

				if (!string.IsNullOrEmpty(message.Text))
				{
					int messageHash = (int)HashAlgorithms.DJBHash(message.Text);
					if (entry.m_messagesByTextHash.ContainsKey(messageHash))
					{
						Platform.Chat.Message oldMessage = entry.m_messagesByTextHash[messageHash];
						Logger.LogStatus(SUBSYSTEM, "Found duplicate message hash: " + messageHash + " TEXT: " + message.Text + " lastPollTime: " + lastPollTime + " oldTime: " + oldMessage.CreateTime + " newTime: " + message.CreateTime);
					}
					else
					{
						entry.m_messagesByTextHash[messageHash] = message;
					}
				}
			}
			if (entry.m_onReceivedMessages != null)
			{
				Logger.LogStatus(SUBSYSTEM, "Broadcasting " + a_messages.Count + " chat messages");
				entry.m_onReceivedMessages(a_messages);
			}
		});

		// Moved forward when the request is issued rather than when it answers, and even if the
		// poll later fails.
		entry.m_lastPollTime = DateTime.UtcNow;

		while (receivedResponse == false)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Wraps the text unchanged as an Announcement and never returns null.
	/// </summary>
	static GameEventMessage ProcessSystemGameEventMessage(Platform.Chat.Message a_message, ChannelEntry a_channel)
	{
		GameEventMessage retMessage = new GameEventMessage(a_message, GameEventType.Announcement);
		retMessage.Text = a_message.Text;
		return retMessage;
	}

	/// <summary>
	/// Strips the first and last characters, splits on '|', and needs at least a type, a player id
	/// and one argument. For "[Promotion|p1|MEMBER,Name|RANK,Officer]" the fields are Promotion, p1
	/// and two KEY,value pairs, which go into the madlib block. The event name also selects the
	/// localization key in CHAT_EVENT_SECTION. A pair without a comma stops the loop early, and the
	/// whole message is then rejected.
	/// </summary>
	static GameEventMessage ProcessGameEventMessageBracket(Platform.Chat.Message a_message, ChannelEntry a_channel)
	{
		string innerText = a_message.Text.Substring(1, a_message.Text.Length - 2);
		string[] split = innerText.Split('|');

		if (split.Length > 2) // should at least have 3 items
		{
			string eventType = split[0];
			string playerId = split[1];

			GameEventType type;
			if (Enum_Extension.TryParse(eventType, out type) == false)
			{
				Logger.LogError(SUBSYSTEM, "Invalid Game Event Type: " + eventType);
			}

			if (!string.IsNullOrEmpty(playerId))
			{
				MadlibBlock block = new MadlibBlock();
				int index = 2;
				for(; index < split.Length; index++)
				{
					// Only kvp[0] and kvp[1] are read, so a value containing a comma keeps only
					// the part before its first comma.
					string[] kvp = split[index].Split(',');
					if (kvp.Length < 2)
					{
						// wrong format, we're done
						break;
					}

					// add arg!
					block.AddArg(kvp[0], kvp[1]);
				}

				// if we didn't process all the parameters, we failed to format
				if (index == split.Length)
				{
					GameEventMessage retMessage = new GameEventMessage(a_message, type);
					LocalizationText msg = new LocalizationText(CHAT_EVENT_SECTION, eventType);
					msg.GenerateText();

					retMessage.Text = msg.GetStringWithFormat(block);
					return retMessage;
				}
				else
				{
					Logger.LogError(SUBSYSTEM, "Malformed game event message: " + a_message.Text);
				}
			}
			else
			{
				Logger.LogError(SUBSYSTEM, "Game event message sent with invalid playerhandleID");
			}
		}
		else
		{
			Logger.LogError(SUBSYSTEM, "Improperly formatted game event message: " + a_message.Text);
		}
		return null;
	}

	/// <summary>
	/// Reads "$Id=params$" or "$Id$". For "$GuildWeekComplete=1200$" the id is GuildWeekComplete
	/// and the params are "1200". Only the first '=' splits, so any later '=' stays in the params.
	/// Unknown ids are logged and return null.
	/// </summary>
	static GameEventMessage ProcessGameEventMessageDollar(Platform.Chat.Message a_message, ChannelEntry a_channel)
	{
		string innerText = a_message.Text.Substring(1, a_message.Text.Length - 2);

		int index = innerText.IndexOf("=");

		string messageId = null;
		string messageParams = null;

		if (index == -1)
		{
			//no "=", meaning no params, plain message
			messageId = innerText;
		}
		else
		{
			messageId = innerText.Substring(0, index);
			messageParams = innerText.Substring(index + 1);
		}

		if (string.IsNullOrEmpty(messageId))
		{
			Logger.LogError(SUBSYSTEM, "Improperly formatted game event message: " + a_message.Text);
			return null;
		}

		switch (messageId)
		{
			case "GuildWeekComplete": { return GuildWeekCompleteMessage(a_message, messageParams, a_channel); }
			case "GuildHighestPlayer": { return GuildHighestPlayerMessage(a_message, messageParams, a_channel); }
			case "PremiumAvatar": { return PremiumAvatarMessage(a_message, messageParams, a_channel); }
		}

		Logger.LogError(SUBSYSTEM, "un-handled messageId : " + messageId);
		return null;
	}

	/// <summary>
	/// The params must parse as an int: "1200" fills SCORE with 1200. A missing '=' leaves the
	/// params null, which TryParse rejects.
	/// </summary>
	private static GameEventMessage GuildWeekCompleteMessage(Platform.Chat.Message a_message, string a_messageParams, ChannelEntry a_channel)
	{
		int score = 0;

		if (int.TryParse(a_messageParams, out score) == false)
		{
			Logger.LogError(SUBSYSTEM, "guild score is not an int : " + a_messageParams);
			return null;
		}

		MadlibBlock block = new MadlibBlock();
		block.AddArg<int>("SCORE", score);

		GameEventMessage retMessage = new GameEventMessage(a_message, GameEventType.Announcement);
		LocalizationText msg = new LocalizationText(CHAT_EVENT_SECTION, "GuildWeekComplete");
		msg.GenerateText();

		retMessage.Text = msg.GetStringWithFormat(block);
		return retMessage;
	}

	/// <summary>
	/// Expects "score,name": "350, Name" gives SCORE 350 and, after trimming, PLAYER "Name". Any
	/// further comma-separated parts are ignored.
	/// </summary>
	private static GameEventMessage GuildHighestPlayerMessage(Platform.Chat.Message a_message, string a_messageParams, ChannelEntry a_channel)
	{
		string[] split = a_messageParams.Split(',');
		if (split.Length < 2)
		{
			Logger.LogError(SUBSYSTEM, "highest player message does not contain enough parameters " + a_messageParams);
			return null;
		}

		int score = 0;
		string playerName = split[1].Trim();

		if (int.TryParse(split[0], out score) == false)
		{
			Logger.LogError(SUBSYSTEM, "player score is not an int : " + a_messageParams);
			return null;
		}

		if (string.IsNullOrEmpty(playerName) == true)
		{
			Logger.LogError(SUBSYSTEM, "player name is empty: " + a_messageParams);
			return null;
		}
		MadlibBlock block = new MadlibBlock();
		block.AddArg<int>("SCORE", score);
		block.AddArg<string>("PLAYER", playerName);

		GameEventMessage retMessage = new GameEventMessage(a_message, GameEventType.Announcement);
		LocalizationText msg = new LocalizationText(CHAT_EVENT_SECTION, "GuildHighestPlayer");
		msg.GenerateText();

		retMessage.Text = msg.GetStringWithFormat(block);
		return retMessage;
	}

	/// <summary>
	/// The whole params string, trimmed, is used as the player name.
	/// </summary>
	private static GameEventMessage PremiumAvatarMessage(Platform.Chat.Message a_message, string a_messageParams, ChannelEntry a_channel)
	{
		string playerName = a_messageParams.Trim();

		if (string.IsNullOrEmpty(playerName) == true)
		{
			Logger.LogError(SUBSYSTEM, "player name is empty: " + a_messageParams);
			return null;
		}
		MadlibBlock block = new MadlibBlock();
		block.AddArg<string>("PLAYER", playerName);

		GameEventMessage retMessage = new GameEventMessage(a_message, GameEventType.Announcement);
		LocalizationText msg = new LocalizationText(CHAT_EVENT_SECTION, "PremiumAvatar");
		msg.GenerateText();

		retMessage.Text = msg.GetStringWithFormat(block);
		return retMessage;
	}

	/// <summary>
	/// Doubles every "$" and DesanitizeMessage reverses it, so "$5" travels as "$$5".
	/// </summary>
	static string SanitizeMessage(string a_unsafeMessage)
	{
		return a_unsafeMessage.Replace("$", "$$");
	}

	static string DesanitizeMessage(string a_safeMessage)
	{
		return a_safeMessage.Replace("$$", "$");
	}

	/// <summary>
	/// NOT_CHANNEL_MEMBER stops all polling, raises OnDisconnectedFromChat, clears chat messages
	/// and clears the local guild and player info. DISABLED disconnects and marks chat disabled the
	/// first time; once chat is already disabled, it counts as not a real error and shows no popup.
	/// Every other code shows a popup as well, but only when no popup is already held. The error is
	/// logged in all cases that get past the cast.
	/// </summary>
	static void HandleChatError(int a_errorCode)
	{
		bool bRealError			= true;
		Platform.Chat.Client.ChatError error;

		try
		{
			error = (Platform.Chat.Client.ChatError)a_errorCode;
		}
		catch (Exception)
		{
			Logger.LogError(SUBSYSTEM, "Unknown chat error: " + a_errorCode);
			return;
		}

		if (error == Platform.Chat.Client.ChatError.NOT_CHANNEL_MEMBER)
		{
			DisconnectFromAllChatChannels();

			if (OnDisconnectedFromChat != null)
			{
				OnDisconnectedFromChat();
			}

			MonoSingleton<ChatManager>.Instance.ClearMessages();

			EverGuildManager.Instance().SetLocalGuildInfo(null);
			EverGuildManager.Instance().SetLocalPlayerInfo(null);	//Sets the player's memeber rank to invalid
		}
		else if (error == Platform.Chat.Client.ChatError.DISABLED)
		{
			if (MonoSingleton<ChatManager>.Instance.IsDisabled == false)
			{
				DisconnectFromAllChatChannels();
				MonoSingleton<ChatManager>.Instance.SetChatDisabled();
			}
			else
			{
				bRealError		=false;
			}
		}

		if( m_currentErrorPopup == null)
		{
			if (bRealError)
			{
				MadlibBlock errMadLib = new MadlibBlock();

				errMadLib.AddArg<int>("ERRID", (int)error);
				LocalizationText msg = GetLocalizationTextForError(error);

				m_currentErrorPopup = GenericPopupControl.DisplayWindow(null,
					msg.GetStringWithFormat(errMadLib), GenericPopupControl.ButtonType.OK);
			}
		}

		Logger.LogError(SUBSYSTEM, "CHAT ERROR: " + error);
	}

	/// <summary>
	/// Copies the keys first because StopPollingChannel removes entries, and removing from a
	/// Dictionary while enumerating it throws InvalidOperationException.
	/// </summary>
	public static void DisconnectFromAllChatChannels()
	{
		tempChannels.Clear();

		foreach (var channel in m_pollingChannels)
		{
			tempChannels.Add(channel.Key);
		}

		for (int i = 0; i < tempChannels.Count; ++i)
		{
			StopPollingChannel(tempChannels[i]);
		}
	}
	
	/// <summary>
	/// Returns the first configured message whose code matches, or the default chat error message
	/// when none does.
	/// </summary>
	public static LocalizationText GetLocalizationTextForError(Platform.Chat.Client.ChatError a_errorCode)
	{
		ReadOnlyCollection<ClientConstants.ChatErrorMessage> messageList = MonoSingleton<GameClient>.Instance.ClientConstants.ChatErrorMessages;
		int len = messageList.Count;

		for (int i = 0; i < len; ++i)
		{
			if (messageList[i].ErrorCode == a_errorCode)
			{
				return messageList[i].ErrorMessage;
			}
		}

		return MonoSingleton<GameClient>.Instance.ClientConstants.DefaultChatErrorMessage;
	}
	
}
