/*
 * Extends the mailbox with locally persisted offline messages and a persisted list of viewed
 * message keys, both stored through JsonCache under a prefix plus the current login's CID. Init
 * loads the offline messages and re-adds each one to the mailbox, while the viewed list loads
 * lazily on first access. Each store carries an m_oldDataFixed flag: while it is false, entries
 * under the older prefix are merged in, that old entry is deleted and the new format is saved, so
 * the migration happens once per stored record. The add, remove and mark methods write their
 * changes back immediately.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using MessageData = MailFactory.MessageData;
using Platform.Login;
using UnityEngine;
using Platform.Utility;

public class EverMailboxManager : MailboxManager
{
	private const string SUBSYSTEM = "EVERMAILBOX";
	private const string CODEPREFIXOLD = "CodeCache_";
	private const string CODEPREFIX = "CodeObjCache_";
	private const string VIEWEDMAILPREFIXOLD = "ViewedMail_";
	private const string VIEWEDMAILPREFIX = "ViewedMailObj_";

	protected List<EverMailFactory.EverOfflineMailMessage> m_offlineMessages;
	private ViewedMailData m_viewedMail;
	[Newtonsoft.Json.JsonObject]
	private class OfflineMessageData
	{
		public bool m_oldDataFixed;
		// this is the list of serialized Message objects
		public List<string> m_offlineMessageData; 	
	}

	[Newtonsoft.Json.JsonObject]
	private class ViewedMailData
	{
		public bool m_oldDataFixed;
		public List<string> m_viewedMailData = new List<string>();
	}
	private OfflineMessageData m_offlineMessageData = new OfflineMessageData();

	public List<EverMailFactory.EverOfflineMailMessage> OfflineMessages
	{
		get
		{
			if (m_offlineMessages == null)
			{
				m_offlineMessages = new List<EverMailFactory.EverOfflineMailMessage>();
			}
			return m_offlineMessages;
		}
		// Assigning null clears only the in-memory list: SaveOfflineMessages returns early without
		// writing, so the stored messages remain, and the getter hands back a fresh empty list.
		set
		{
			m_offlineMessages = value;
			SaveOfflineMessages();
		}
	}

	public Dictionary<string, EverMailFactory.EverTimeGateInviteMessage> TimeGateInviteMessages = new Dictionary<string, EverMailFactory.EverTimeGateInviteMessage>();
	public Dictionary<string, EverMailFactory.EverGuildEventRewardMessage> GuildEventRewardMessages = new Dictionary<string, EverMailFactory.EverGuildEventRewardMessage>();

	public static new EverMailboxManager Instance
	{
		// Null when the mailbox singleton is not an EverMailboxManager, because of the as cast;
		// the setter ignores assignments.
		get { return MonoSingleton<MailboxManager>.Instance as EverMailboxManager;}
		set { }
	}

	protected override List<string> ViewedMail
	{
		get
		{
			if (m_viewedMail == null)
			{
				LoadViewedMail();
			}
			return m_viewedMail.m_viewedMailData;
		}
		set
		{
			m_viewedMail.m_viewedMailData = value;
			SaveViewedMail();
		}
	}
	public bool IsViewed(MessageData a_message)
	{
		return ViewedMail.Contains(a_message.Key);
	}

	public void MarkAsViewed(MessageData a_message)
	{
		// Reading ViewedMail here triggers the lazy load, so m_viewedMail is set before the next
		// line touches it directly.
		if (!ViewedMail.Contains(a_message.Key))
		{
			m_viewedMail.m_viewedMailData.Add(a_message.Key);
			SaveViewedMail();
		}
	}

	public void MarkAsUnViewed(MessageData a_message)
	{
		if (ViewedMail.Contains(a_message.Key))
		{
			m_viewedMail.m_viewedMailData.Remove(a_message.Key);
			SaveViewedMail();
		}
	}

	public void AddOfflineMessage(EverMailFactory.EverOfflineMailMessage a_message)
	{
		// Duplicates are detected by key across both the live mailbox and the offline list, so a
		// message that is already delivered or already stored is ignored.
		bool messageAlreadyExists = Instance.Mail.Find(m => m.Key.Equals(a_message.Key)) != null;
		bool offlineMessageAlreadyExists = Instance.OfflineMessages.Find(m => m.Key.Equals(a_message.Key)) != null;

		bool messageExists = messageAlreadyExists || offlineMessageAlreadyExists;
		if (!messageExists)
		{
			OfflineMessages.Add(a_message);
			AddMessage(a_message, UnityEngine.Social.localUser as IAuthUser);
			SaveOfflineMessages();
		}
	}

	public void RemoveOfflineMessage(EverMailFactory.EverOfflineMailMessage a_message)
	{
		EverMailFactory.EverOfflineMailMessage existing = OfflineMessages.Find(m => m.Key.Equals(a_message.Key));
		if (existing != null)
		{
			OfflineMessages.Remove(existing);
			SaveOfflineMessages();
		}
	}

	public void SaveOfflineMessages()
	{
		if (m_offlineMessages == null)
		{
			return;
		}

		// The stored list is rebuilt from scratch on each save, so it mirrors m_offlineMessages
		// exactly.
		m_offlineMessageData.m_offlineMessageData = new List<string>();

		foreach (var message in m_offlineMessages)
		{
			// cannot serialize the message here b/c 
			// message type isn't known during de-serialization stage.
			m_offlineMessageData.m_offlineMessageData.Add(message.GetFullJSON());
		}

		JsonCache<OfflineMessageData>.SaveToStorage(m_offlineMessageData, CODEPREFIX, LoginIDs.CID);
	}

	void LoadOfflineMessages()
	{
		// clear m_offlinemessages incase data has changed
		m_offlineMessages = new List<EverMailFactory.EverOfflineMailMessage>();

		// A missing record yields a new container whose flag is false, so the old-format migration
		// runs on first load.
		m_offlineMessageData = JsonCache<OfflineMessageData>.LoadFromStorage(CODEPREFIX, LoginIDs.CID);
		// Get codes
		if (m_offlineMessageData != null)
		{
			foreach (var offlineMessage in m_offlineMessageData.m_offlineMessageData)
			{
				// Each entry is parsed as JSON, turned into a platform Message, wrapped as an
				// offline message, and also added to the mailbox for the local user.
				var message = new EverMailFactory.EverOfflineMailMessage(Platform.Mailbox.Message.CreateMessageFromJson(JObject.Parse(offlineMessage)));
				OfflineMessages.Add(message);
				AddMessage(message, UnityEngine.Social.localUser as IAuthUser);
			}
		}
		else
		{
			m_offlineMessageData = new OfflineMessageData();
		}

		if (!m_offlineMessageData.m_oldDataFixed)
		{
			FixOldData();
		}
	}

	void FixOldData()
	{
		var oldCodes = JsonCache<List<string>>.LoadFromStorage(CODEPREFIXOLD, LoginIDs.CID);
		if (oldCodes != null)
		{
			// The old entry is deleted before its codes are re-added; the final save writes them
			// under the new prefix together with the current offline messages.
			JsonCache<List<string>>.Delete(CODEPREFIXOLD, LoginIDs.CID);
			foreach (var oldCode in oldCodes)
			{
				var message = new EverMailFactory.EverOfflineMailMessage(Platform.Mailbox.Message.CreateMessageFromJson(JObject.Parse(oldCode)));
				OfflineMessages.Add(message);
				AddMessage(message, UnityEngine.Social.localUser as IAuthUser);
			}
		}
		m_offlineMessageData.m_oldDataFixed = true;
		SaveOfflineMessages();
	}

	void LoadViewedMail()
	{
		m_viewedMail = JsonCache<ViewedMailData>.LoadFromStorage(VIEWEDMAILPREFIX, LoginIDs.CID);
		if (m_viewedMail == null)
		{
			m_viewedMail = new ViewedMailData();
		}

		if (!m_viewedMail.m_oldDataFixed)
		{
			FixOldViewedData();
		}
	}

	void FixOldViewedData()
	{
		var oldCodes = JsonCache<List<string>>.LoadFromStorage(VIEWEDMAILPREFIXOLD, LoginIDs.CID);
		if (oldCodes != null)
		{
			JsonCache<List<string>>.Delete(VIEWEDMAILPREFIXOLD, LoginIDs.CID);
			if (oldCodes != null)
			{
				foreach (var viewedMail in oldCodes)
				{
					m_viewedMail.m_viewedMailData.Add(viewedMail);
				}
			}
		}

		m_viewedMail.m_oldDataFixed = true;
		SaveViewedMail();
	}

	void SaveViewedMail()
	{
		JsonCache<ViewedMailData>.SaveToStorage(m_viewedMail, VIEWEDMAILPREFIX, LoginIDs.CID);
	}

	public void ClearMailboxData()
	{
		Instance.Flush();

		// Each message goes through DeleteMessage so its OnDelete hook runs before removal;
		// offline messages are then dropped only from memory.
		foreach (var message in Mail)
		{
			DeleteMessage(message.Key, null);
		}
		TimeGateInviteMessages.Clear();
		OfflineMessages = null;
	}

	public void LogoffCleanup()
	{
		Instance.Flush();
		TimeGateInviteMessages.Clear();
		OfflineMessages = null;
	}

	protected override void DisplayMessage(LocalizationText a_message)
	{
		GenericPopupControl.DisplayWindow(string.Empty, a_message.Text, GenericPopupControl.ButtonType.OK);
	}

	public override void Init()
	{
		base.Init();
		LoadOfflineMessages();
	}

	public void DeleteMessage( MailFactory.MessageData a_message, Action<bool> a_callback = null )
	{
		DeleteMessage( a_message.Key, a_callback );
	}

	public void DeleteMessage( string a_key, Action<bool> a_callback )
	{
		// OnDelete runs only for a message found in Mail, but RemoveMessage is called for the key
		// either way.
		MailFactory.MessageData message = Mail.Find (m => m.Key.Equals (a_key));
		if (message != null)
		{
			message.OnDelete();
		}

		RemoveMessage ( a_key, a_callback );
	}
}
