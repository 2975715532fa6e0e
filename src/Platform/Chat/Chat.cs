/// @file Chat.cs

using System;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Platform.Logging;
using Platform.Login;

using UnityEngine;

namespace Platform.Chat
{
    public class ChannelGroup
    {
        /// <summary>
        /// Each list starts empty rather than null, so the parser below can add to it at once and
        /// callers get an empty list for any section the response leaves out.
        /// </summary>
        public ChannelGroup()
        {
            PublicChannelSets = new List<PublicChannelSet>();
            PrivateChannels = new List<PrivateChannel>();
            UngroupedChannels = new List<string>();
        }

        public List<PublicChannelSet> PublicChannelSets { get; set; }
        public List<PrivateChannel> PrivateChannels { get; set; }
        public List<string> UngroupedChannels { get; set; }

        // Parse out a game channel from JSON
        public static ChannelGroup CreateChannelGroupFromJson(JObject a_response)
        {
            try
            {
                ChannelGroup group = new ChannelGroup();

                // First, parse public channel listing
                var publicChannels = a_response["channels"] as JArray;
                if (publicChannels != null)
                {
                    // Iterate over public channel sets
                    foreach (JObject set in publicChannels)
                    {
                        // Skips null entries; the rest of the array is still read.
                        if (set == null)
                            continue;

                        PublicChannelSet publicChannel = new PublicChannelSet();

                        // Client-facing values
                        publicChannel.Title = set.Value<string>("title");
                        publicChannel.Description = set.Value<string>("description");

                        // Locales...
                        publicChannel.Locales = new List<string>();
                        // Each set must carry a "locale" array and a "channels" object. If either
                        // is absent, the enumeration throws, the catch below runs, and the method
                        // returns null for the whole response.
                        var locales = set.Value<JArray>("locale");
                        foreach (var locale in locales)
                        {
                            publicChannel.Locales.Add(locale.Value<string>());
                        }

                        // Actual channel listings
                        publicChannel.Channels = new Dictionary<string, int>();
                        {
                            JObject channels = set.Value<JObject>("channels");
                            // Each property of the "channels" object becomes one dictionary entry.
                            // For example, {"general": 50} gives Channels["general"] = 50.
                            // Dictionary.Add throws on a repeated key, which would also fail the
                            // whole parse.
                            foreach (var channel in channels.Properties())
                            {
                                publicChannel.Channels.Add(channel.Name, channel.Value.Convert<JToken, int>());
                            }

                            // The set is added to the group only after its locales and channels
                            // are filled. Because PublicChannelSet is a struct, the list stores a
                            // copy of it.
                            group.PublicChannelSets.Add(publicChannel);
                        }
                    }
                }

                // Now, Parse the ungrouped channels
                {
                    var ungroupedChannels = a_response["ungroupedChannels"] as JArray;
                    if (ungroupedChannels != null)
                    {
                        foreach (JObject channel in ungroupedChannels)
                        {
                            if (channel == null)
                                continue;

                            // Each entry is expected to be an object with a "channel" string; only
                            // that string is kept.
                            group.UngroupedChannels.Add(channel.Value<string>("channel"));
                        }
                    }
                }

                // Finally, parse private channels
                {
                    var privateChannels = a_response["privateChannels"] as JArray;
                    if (privateChannels != null)
                    {
                        foreach (JObject channel in privateChannels)
                        {
                            if (channel == null)
                                continue;

                            PrivateChannel privateChannel = new PrivateChannel();
                            // Channel and GuildId come straight from the entry's fields. Either
                            // one is null if its field is absent.
                            privateChannel.Channel = channel.Value<string>("channel");
                            privateChannel.GuildId = channel.Value<string>("guildId");
                            group.PrivateChannels.Add(privateChannel);
                        }
                    }
                }

                return group;
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and control falls through to return null.
                Logging.Logger.LogError("Chat", "CreateChannelGroupFromJson failed! - " + e.Message);
            }

            return null;
        }

        #region Unity Script Shims
        /// <summary>
        /// Value type: reading an element from PublicChannelSets gives a copy, so changes to Title
        /// or Description must be written back into the list. Locales and Channels are reference
        /// types, so a copy and the stored element share the same collections.
        /// </summary>
        public struct PublicChannelSet
        {
            public string Title { get; set; }
            public string Description { get; set; }
            public List<string> Locales { get; set; }

            //  Holds two properties: The chat channel as string and the number of players allowed on each instance of the server
            public Dictionary<string, int> Channels { get; set; }
        }

        /// <summary>
        /// Also a struct, so the same copy-on-read rule applies to elements taken from
        /// PrivateChannels.
        /// </summary>
        public struct PrivateChannel
        {
            public string Channel { get; set; }
            public string GuildId { get; set; }
        }
        #endregion
    }

    ///<summary>
    /// Client handles all communication with the chat server
    ///</summary>
    public class Client
    {
        /// <summary>
        /// Each callback gets success = true only when the transport succeeded and the server's
        /// "status" field was 0. The status code is -1 when the request itself failed.
        /// </summary>
        public delegate void ListChannelsCallback(bool a_success, int a_statusCode, ChannelGroup a_channelGroup);
        public delegate void GetMessagesCallback(bool a_success, int a_statusCode, List<Message> a_messages);
        public delegate void PostMessageCallback(bool a_success, int a_statusCode, string a_externalMessageId, PlayerHandle a_recipient);
        public delegate void ReportUserCallback(bool a_success, int a_statusCode);

        /// <summary>
        /// The values are plain ints, so a status code passed to a callback can be cast to
        /// ChatError to compare it against these codes.
        /// </summary>
        public enum ChatError
        {
            DISABLED = 222,
            ASCII_REQUIRED = 103,
            INVALID_UTF8 = 104,
            MESSAGE_TOO_LONG = 106,
            POSITIVE_INTEGER_REQUIRED = 113,
            INVALID_CHANNEL = 201,
            DISABLED_CHANNEL = 400,
            NOT_CHANNEL_MEMBER = 2602,
            TARGET_BLOCKED = 2401,
            CANNOT_SEND_TO_SELF = 2404,
            MUTED = 2601,
            MODERATION_FAILURE_BAD_PARSE = 1011,
            MODERATION_FAILURE_BAD_RESPONSE = 1012,
            MODERATION_NOT_ENABLED = 1013,
            MODERATION_NO_RESPONSE = 1014,
            MODERATION_CONNECTION_ERROR = 1025

        };

        public const char ESCAPE_CHARACTER = '$';
        public const int MAX_MESSAGE_LENGTH = 200;
        /// <summary>
        /// Every request coroutine runs under this one name, and Initialize passes the same name to
        /// Runnable.Stop.
        /// </summary>
        private const string RUNNABLE_NAME = "ChatClient";

        /// <summary>
        /// Stays null until Initialize runs. Each request appends its endpoint directly to this
        /// string, so the configured ChatURL must already end with whatever separator the endpoints
        /// need. If it is still null, the URL is just the bare endpoint name.
        /// </summary>
        private string m_serverBaseURL = null;

        public Client()
        {
        }

        public static Client Instance()
        {
            return Singleton<Client>.Instance();
        }

        [Obsolete("Mar. 30, 2017: Use Initialize() instead.")]
        public void Initialize(string a_cid)
        {
            Initialize();
        }

        public void Initialize()
        {
            // The Stop call comes before the URL is reloaded, so requests started under the shared
            // name are asked to stop before the base URL can change.
            Runnable.Stop(RUNNABLE_NAME);
            m_serverBaseURL = ClientConfig.Instance().Get<string>("ChatURL", null);
        }

        public void GetChannelListing(ListChannelsCallback a_callback)
        {
            // This method and the three below it return at once. Each result arrives later through
            // its callback, from the coroutine started under the shared runnable name.
            Runnable.Run(ListChannelsWeb(a_callback), RUNNABLE_NAME);
        }

        public void GetMessages(string a_channel, DateTime? a_lastChannelTime, DateTime? a_lastTellTime, int? a_maxMessages, GetMessagesCallback a_callback)
        {
            Runnable.Run(GetMessagesWeb(a_channel, a_lastChannelTime, a_lastTellTime, a_maxMessages, a_callback), RUNNABLE_NAME);
        }

        public void PostMessage(string a_channel, string a_playerId, string a_message, bool a_isSystemMessage, PostMessageCallback a_callback)
        {
            Runnable.Run(PostMessageWeb(a_channel, a_playerId, a_message, a_isSystemMessage, a_callback), RUNNABLE_NAME);
        }

        public void ReportUserMessage(string a_externalMessageId, string a_reason, string a_comment, ReportUserCallback a_callback)
        {
            Runnable.Run(ReportUserWeb(a_externalMessageId, a_reason, a_comment, a_callback), RUNNABLE_NAME);
        }

        // Web request to list channel information
        private IEnumerator ListChannelsWeb(ListChannelsCallback a_callback)
        {
            // The request sends only the cid, both as a form field and as a separate argument to
            // the transport call.
            string URL = m_serverBaseURL + "listChannels";

            WWWForm data = new WWWForm();
            string cid = LoginIDs.CID;
            data.AddField("cid", cid);

            var request = OBMELIO.RequestContentsWithTransaction(URL, cid, data, -1, null, PreferredNetwork.UseDefault, false);

            // Yields once per frame until the transport reports the request is done, and only then
            // reads the results.
            while (request.isDone == false)
            {
                yield return null;
            }

            bool success = false;
            int status = -1;
            ChannelGroup resultGroup = null;

            if (request.Status == OBMELIO.Status.Success)
            {
                // Success is taken from the response body's "status" field, not from the transport
                // status alone.
                status = request.json.Value<int>("status");
                success = status == 0;

                // Parse response into a usable result
                resultGroup = ChannelGroup.CreateChannelGroupFromJson(request.json);
            }
            else
            {
                Logging.Logger.LogError("Chat", "ListChannelsWeb() failed, status:" + request.Status.ToString());
            }

            // Fire callback
            a_callback(success, status, resultGroup);
        }

        // Web request to fetch messages sent to channels on a given instance and/or tells
        private IEnumerator GetMessagesWeb(string a_channel, DateTime? a_lastChannelTime, DateTime? a_lastTellTime, int? a_maxMessages, GetMessagesCallback a_callback)
        {
            string URL = m_serverBaseURL + "getMessages";

            WWWForm data = new WWWForm();
            string cid = LoginIDs.CID;
            data.AddField("cid", cid);

            // The channel last-seen time is sent only together with a channel. A channel time
            // given without a channel is dropped, while the tell time below is sent on its own.
            if (a_channel != null)
            {
                data.AddField("chatChannel", a_channel);

                if (a_lastChannelTime != null)
                {
                    // The converted time is cast to long before ToString, so the form field holds
                    // a whole-number string.
                    data.AddField("channelLastSeenTime", ((long)EpochTimeConversion_Extension.ToUnixMS(a_lastChannelTime.Value)).ToString());
                }
            }

            if (a_lastTellTime != null)
            {
                data.AddField("tellLastSeenTime", ((long)EpochTimeConversion_Extension.ToUnixMS(a_lastTellTime.Value)).ToString());
            }

            if (a_maxMessages != null)
            {
                // Uses the int overload of AddField; the field is left out entirely when no
                // maximum is given.
                data.AddField("maxMessageCount", a_maxMessages.Value);
            }

            var request = OBMELIO.RequestContentsWithTransaction(URL, cid, data, -1, null, PreferredNetwork.UseDefault, false);

            while (request.isDone == false)
            {
                yield return null;
            }

            bool success = false;
            int status = -1;
            // The list is created up front, so the callback always receives a list, and it is
            // empty on transport failure.
            List<Message> messages = new List<Message>();

            if (request.Status == OBMELIO.Status.Success)
            {
                status = request.json.Value<int>("status");
                success = status == 0;

                // Parse response into a usable result; Trim out any irregular entries
                JArray contents = request.json.Value<JArray>("messages");
                if (contents != null)
                {
                    foreach (JObject message in contents)
                    {
                        if (message == null)
                            continue;

                        // CreateMessageFromJson returns null for an entry it cannot parse, and
                        // that null is added as is. Callers iterating the list should expect null
                        // elements.
                        messages.Add(Message.CreateMessageFromJson(message));
                    }
                }
            }
            else
            {
                Logging.Logger.LogError("Chat", "GetMessagesWeb() failed, status:" + request.Status.ToString());
            }

            // Fire callback and let preferences figure out what should be displayed
            a_callback(success, status, messages);
        }

        // Post a message to a channel
        private IEnumerator PostMessageWeb(string a_channel, string a_playerId, string a_message, bool a_isSystemMessage, PostMessageCallback a_callback)
        {
            // Records which branch was taken, so the response handling knows whether to read a
            // recipient handle.
            bool sendingToPlayer = false;
            string URL = m_serverBaseURL + "postMessage";

            WWWForm data = new WWWForm();
            string cid = LoginIDs.CID;
            data.AddField("cid", cid);
            data.AddField("messageToPost", a_message);
            data.AddField("systemMessage", a_isSystemMessage.ToJavaBool());

            // A non-empty channel posts to that channel. A null or empty channel instead sends a
            // tell to a_playerId, and in that case the channel field is not sent at all.
            if (!string.IsNullOrEmpty(a_channel))
            {
                data.AddField("chatChannel", a_channel);
            }
            else
            {
                data.AddField("playerId", a_playerId);
                sendingToPlayer = true;
            }

            var request = OBMELIO.RequestContentsWithTransaction(URL, cid, data, -1, null, PreferredNetwork.UseDefault, false);

            while (request.isDone == false)
            {
                yield return null;
            }

            bool success = false;
            int status = -1;
            // Holds string.Empty only when the transport fails. After a successful transport it
            // becomes the response's "externalMessageId" value, which is null if that field is
            // absent.
            string externalMessageId = string.Empty;
            PlayerHandle handle = null;

            if (request.Status == OBMELIO.Status.Success)
            {
                status = request.json.Value<int>("status");
                success = status == 0;

                // Include the external message ID in the result, if available...
                externalMessageId = request.json.Value<string>("externalMessageId");

                // Only include the recipient's PlayerHandle when sending a tell...
                if (sendingToPlayer)
                {
                    // The recipient handle is parsed from the same top-level response object, and
                    // only for tells; channel posts always pass a null handle.
                    handle = PlayerHandle.CreateFromJSON(request.json, null);
                }
            }
            else
            {
                Logging.Logger.LogError("Chat", "PostMessageWeb() failed, status:" + request.Status.ToString());
            }

            // Fire callback
            a_callback(success, status, externalMessageId, handle);
        }

        // Report a user message for inappropriate content
        private IEnumerator ReportUserWeb(string a_externalMessageId, string a_reason, string a_comment, ReportUserCallback a_callback)
        {
            string URL = m_serverBaseURL + "reportUser";

            WWWForm data = new WWWForm();
            string cid = LoginIDs.CID;
            data.AddField("cid", cid);
            // All three fields are sent as given. The external message id is the value a
            // PostMessage or GetMessages result exposes for the message being reported.
            data.AddField("externalMessageId", a_externalMessageId);
            data.AddField("reason", a_reason);
            data.AddField("comment", a_comment);

            var request = OBMELIO.RequestContentsWithTransaction(URL, cid, data, -1, null, PreferredNetwork.UseDefault, false);

            while (request.isDone == false)
            {
                yield return null;
            }

            bool success = false;
            int status = -1;

            if (request.Status == OBMELIO.Status.Success)
            {
                status = request.json.Value<int>("status");
                success = status == 0;
            }
            else
            {
                Logging.Logger.LogError("Chat", "ReportUserWeb() failed, status:" + request.Status.ToString());
            }

            // Fire callback
            a_callback(success, status);
        }
    }

    public class Message
    {
        public Message() { }

        public string Text { get; set; }
        public bool FromSystem { get; set; }
        public bool Moderated { get; set; }
        public string ChannelName { get; set; }
        /// <summary>
        /// True when ChannelName is null or empty, so a message whose response lacks "channelName"
        /// counts as a tell.
        /// </summary>
        public bool IsTell
        {
            get { return string.IsNullOrEmpty(ChannelName); }
        }
        public DateTime CreateTime { get; set; }
        public string ExternalID { get; set; }
        public bool FromCSR { get; set; }
        public PlayerHandle Author { get; set; }

        public static Message CreateMessageFromJson(JObject a_response)
        {
            try
            {
                Message message = new Message();
                message.Text = a_response.Value<string>("message");
                message.FromSystem = a_response.Value<string>("systemMessage").TryParseJavaBool();
                // Any status other than exactly "Approved", including a missing status, marks the
                // message as moderated.
                message.Moderated = a_response.Value<string>("status") != "Approved";
                message.ChannelName = a_response.Value<string>("channelName");
                message.CreateTime = a_response.Value<string>("createTime").TryParseUTC();

                // These data not provided in System Messages...
                if (message.FromSystem == false)
                {
                    message.ExternalID = a_response.Value<string>("externalMessageId");
                    message.FromCSR = a_response.Value<string>("kiRepresentitive").TryParseJavaBool();
                    // The author handle is built from the same message object, so its fields are
                    // expected alongside the message fields.
                    message.Author = PlayerHandle.CreateFromJSON(a_response, null);
                }

                return message;
            }
            catch (Exception e)
            {
                // A failed entry is logged and yields null rather than a partial Message.
                Logging.Logger.LogError("Chat", "CreateMessageFromJson failed! - " + e.Message);
            }

            return null;
        }
    }
}
