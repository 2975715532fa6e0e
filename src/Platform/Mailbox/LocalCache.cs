/*
 * Holds the messages for one CID at a time in memory, loading them lazily from JsonCache storage
 * under the "MailboxCache_" prefix. Every change writes the whole list back as one JSON string per
 * message, made by GetFullJSON and read back through CreateMessageFromJson.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;


namespace Platform.Mailbox
{
	public class LocalCache
	{
		public LocalCache()
		{
		}
		
		private const string PREFIX = "MailboxCache_";
		
		private List<Message> m_internal;
		private string m_internalCID;
		
		public bool AddEntry(string a_CID, Message a_newItem)
		{
			List<Message> messages = GetEntries(a_CID);
			messages.Add(a_newItem);
			return SaveCurrentList();
		}
		
		public List<Message> GetEntries(string a_CID)
		{
			// Asking for a different CID replaces the loaded list without saving it first.
			if (m_internal == null || m_internalCID != a_CID)
			{
				List<string> lines = Platform.Utility.JsonCache<List<string>>.GetFromCID(PREFIX, a_CID);
				m_internalCID = a_CID;
				m_internal = new List<Message>();
				
				if (lines != null)
				{
					foreach (string rawLine in lines)
					{
						m_internal.Add(Message.CreateMessageFromJson(JObject.Parse(rawLine)));
					}
				}
			}
			
			// The live list is returned, not a copy, so AddEntry and DeleteMessage change the
			// cache by editing it.
			return m_internal;
		}
		
		public Message GetMessage(string a_CID, string a_messageKey)
		{
			List<Message> messages = GetEntries(a_CID);
			foreach (Message message in messages)
			{
				if (message.Key == a_messageKey)
				{
					return message;
				}
			}
			
			return null;
		}
		
		public bool DeleteMessage(string a_CID, string a_messageKey)
		{
			List<Message> messages = GetEntries(a_CID);
			if (messages != null)
			{
				foreach (Message message in messages)
				{
					if (message.Key == a_messageKey)
					{
						// Returning right after Remove keeps the foreach from going on over a list
						// that has just changed.
						messages.Remove(message);
						return SaveCurrentList();
					}
				}
			}
			
			return false;
		}
		
		public bool SaveCurrentList()
		{
			// Saves the list of whichever CID was loaded last.
			return Save(m_internalCID, m_internal);
		}
		
		private bool Save(string a_CID, List<Message> a_messages)
		{
			List<string> lines = new List<string>();
			foreach (Message message in a_messages)
			{
				lines.Add(message.GetFullJSON());
			}
			
			return Utility.JsonCache<List<string>>.SaveToStorage(lines, PREFIX, a_CID);
		}
	}
}
