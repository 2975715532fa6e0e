/*
 * Keeps the guild chat's message list for one active channel. Polling through EverChat starts
 * either from the timer in Update or from an explicit RetrieveMessages call. Each batch passed to
 * OnReceivedMessages is trimmed, deduplicated by message hash, sorted oldest first and capped at
 * MaxChatMessagesShown, and then OnUpdatedMessages is raised. Hashes not yet marked seen are
 * counted until SeenMessages copies the displayed hashes into GuildPersistManager and saves them.
 * m_polling blocks a second poll until StopPollingChannel, SetRefreshTime or SetChatDisabled
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Platform.Chat;
using Platform.Logging;
using Platform.Utility;

using Random = System.Random;

public class ChatManager : MonoSingleton<ChatManager>
{
    /// <summary>
    /// Orders by CreateTime ascending, so after sorting index 0 holds the oldest message, which
    /// RemoveOldestMessages relies on.
    /// </summary>
    public class MessageComparer : IComparer<Message>
    {
        public int Compare(Message lhs, Message rhs)
        {
            return lhs.CreateTime.CompareTo(rhs.CreateTime);
        }
    }

    public const string SubSys = "ChatManager";

    public static Action OnUpdatedMessages;

    protected override bool DestroyGameObjectOnQuit
    {
        get
        {
            return true;
        }
    }

    public List<Message> CurrentMessages
    {
        get { return m_currentMessages; }
    }

    public int UnseenMesages
    {
        get { return m_unseenMessages.Count; }
    }

    public bool IsDisabled
    {
        get { return m_disabled; }
    }

    private float m_refreshTimer;
    private float m_refreshTime = 60f;
    private HashSet<int> m_unseenMessages = new HashSet<int>();
    private List<Message> m_currentMessages = new List<Message>();
    private MessageComparer comparer = new MessageComparer();
    private string m_activeChatChannel;
    private bool m_polling;
    private bool m_disabled;

    protected override void Awake()
    {
        m_refreshTime = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.RefreshChatClosedTime;
    }

    void Update()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance && Singleton<Core.Client.GuildManager>.HasInstance && EverGuildManager.Instance().LocalPlayerIsGuildMember)
        {
            m_refreshTimer += UnityEngine.Time.deltaTime;
            // While a poll is running this test fails but the timer keeps accumulating, so once
            // m_polling is cleared the next poll starts on the next frame.
            if (m_refreshTimer >= m_refreshTime && !m_polling && !string.IsNullOrEmpty(m_activeChatChannel))
            {
                PollChannel();
                m_refreshTimer = 0f;
            }
        }
    }

    public void SetChatChannel(string a_channel)
    {
        m_activeChatChannel = a_channel;
    }

    public void SetRefreshTime(float a_time)
    {
        m_refreshTime = a_time;
        // Stops the running poll but keeps the channel and messages, so the next poll starts with
        // the new interval.
        StopPollingChannel(false);
    }

    public void RetrieveMessages(bool a_forceRefresh = false)
    {
        if (m_refreshTimer >= m_refreshTime || a_forceRefresh)
        {
            if (!string.IsNullOrEmpty(m_activeChatChannel) && MonoSingleton<GameClient>.HasInstance)
            {
                PollChannel();
            }
            m_refreshTimer = 0.0f;
        }
    }

    private void OnReceivedMessages(List<Message> a_messages)
    {
        m_disabled = false;

        int maxMessages = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.MaxChatMessagesShown;
        Logger.LogStatus(SubSys, "Receiving messages");
        bool overSized = a_messages.Count > maxMessages;
        // Keeps the last maxMessages entries of the batch: with 25 messages and a maximum of 20,
        // GetRange(5, 20) drops the first five.
        a_messages = a_messages.GetRange(overSized ? a_messages.Count - maxMessages : 0, overSized ? maxMessages : a_messages.Count);

        for (int i = 0; i < a_messages.Count; i++)
        {
            Message message = a_messages[i];
            int messageHash = EverChat.GetMessageHash(message);
            // A message is added only if its hash is in neither the persisted seen set nor the
            // pending set, so messages delivered again by a later poll are skipped, and already
            // seen ones are not shown again.
            if (!MonoSingleton<GuildPersistManager>.Instance.GuildData.SeenChatMessages.Contains(messageHash) && !m_unseenMessages.Contains(messageHash))
            {
                m_unseenMessages.Add(messageHash);
                m_currentMessages.Add(message);
                Logger.LogStatus(SubSys, "Adding chat message: " + message.Text + " hash: " + messageHash);
            }
        }

        m_currentMessages.Sort(comparer);
        // Sorting before trimming makes the overflow come off the oldest end: with 18 held, 5 new
        // and a maximum of 20, messageCount is 3 and the three earliest by CreateTime are removed.
        int messageCount = m_currentMessages.Count - maxMessages;
        if (messageCount > 0)
            RemoveOldestMessages(messageCount);
        Logger.LogStatus(SubSys, "Total message count: " + m_currentMessages.Count);
        if (OnUpdatedMessages != null)
        {
            OnUpdatedMessages();
        }
    }

    public void RemoveOldestMessages(int a_count)
    {
        // Removes indices a_count-1 down to 0, which are the first a_count entries; going
        // backwards keeps the remaining indices valid, and a count larger than the list makes
        // RemoveAt throw.
        for (int i = a_count - 1; i >= 0; i--)
        {
            m_currentMessages.RemoveAt(i);
        }
    }

    public void SeenMessages()
    {
        // Replaces the persisted seen set rather than adding to it, so it ends up holding exactly
        // the hashes of the messages now displayed.
        MonoSingleton<GuildPersistManager>.Instance.GuildData.SeenChatMessages.Clear();
        for (int i = 0; i < m_currentMessages.Count; i++)
        {
            MonoSingleton<GuildPersistManager>.Instance.GuildData.SeenChatMessages.Add(EverChat.GetMessageHash(m_currentMessages[i]));
        }
        m_unseenMessages.Clear();
        MonoSingleton<GuildPersistManager>.Instance.WriteToPersistence();
    }

    public void SendChatMessage(string a_message)
    {
        if (!string.IsNullOrEmpty(m_activeChatChannel))
            EverChat.SendChatMessage(m_activeChatChannel, a_message);
    }

    public void PollChannel()
    {
        if (!m_polling)
        {
            Platform.Logging.Logger.LogStatus(SubSys, "Polling channel");

            // Time is expected in minutes
            double pollTimeInMinutes = MonoSingleton<GameClient>.Instance.ClientConstants.ChatHistoryDays * 24 * 60;
            // History length is passed in minutes, e.g. 7 days gives 7 * 24 * 60 = 10080; batches
            // come back through the OnReceivedMessages callback.
            EverChat.PollChannel(m_activeChatChannel, m_refreshTime, pollTimeInMinutes, OnReceivedMessages);
            m_polling = true;
        }
    }

    public void StopPollingChannel(bool a_resetActiveChannel = true)
    {
        if (m_polling)
        {
            Platform.Logging.Logger.LogStatus(SubSys, "Stopped polling channel");
            EverChat.StopPollingChannel(m_activeChatChannel);
            if (a_resetActiveChannel)
            {
                ClearMessages();
                m_activeChatChannel = string.Empty;
            }
            m_polling = false;
        }
    }

    public void SetChatDisabled()
    {
        m_polling = false;
        m_disabled = true;
        m_refreshTimer = 0.0f;
    }

    public void ClearMessages()
    {
        m_currentMessages.Clear();
        m_unseenMessages.Clear();
    }

    // DEBUG - Do not use in actual code
    public void DebugFillChatWithMessages(int a_count, string a_keyword)
    {
        // Builds a_count messages stamped with the current UTC time and feeds them to
        // OnReceivedMessages, so they go through the same hashing, trimming and event path as real
        // chat.
        Random random = new Random(Environment.TickCount);
        var dummyMessages = new List<Message>();
        for (int i = 0; i < a_count; ++i)
        {
            var fakeMessage = new Message();
            fakeMessage.Text = a_keyword + " debug test msg " + random.Next(0, 99999);
            fakeMessage.CreateTime = DateTime.UtcNow;
            fakeMessage.Author = null; // don't need the alias for spam
            dummyMessages.Add(fakeMessage);
        }

        OnReceivedMessages(dummyMessages);
    }
}
