using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Platform.Login;
using Platform.Logging;
using WWWForm = UnityEngine.WWWForm;


namespace Platform.Mailbox
{
	/// <summary>
	/// A singleton entity that provides send/receive mailbox capabilities to platform_client-enabled app.
	/// 
	/// To send mail:
	/// - Use the SendMessage method to send mail to users on the platform_client.
	/// 
	/// To receive mail:
	/// - Use the GetMail method to retrieve mail received by the current platform_client user.
	/// </summary>
	public class Client
	{
		/// <summary>
		/// Every request coroutine runs under this tag, and Initialize passes the tag to
		/// Runnable.Stop.
		/// </summary>
		private const string RUNNABLE_TAG = "MailboxClient";

		public static Client Instance()
		{
			return Singleton<Client>.Instance();
		}

		public enum AutomaticResult
		{
			NotHandled,							// message was not from the mail server as an "automatic" message
			Handled,							// message was handled and deleted
			Error								// message could not be completely handled; not deleted
		}

		public delegate void					ProcessAutomaticCallback(bool a_success);
		public delegate bool					AttachmentHandler(Attachment a_attachment);
		public delegate void					ReceivedMailCallback(bool a_success, List<Message> a_mail);
		public delegate void					ReceivedMessageCallback(bool a_success, Message a_message);
		public delegate void					SendMessageCallback(bool a_success, List<string> a_unresolvedRecipients);
		public delegate void					DeleteMessageCallback(bool a_success, string a_messageKey);
		public delegate void					ConsumeActionCallback(bool a_success, string a_messageKey, string a_action);

		[Obsolete("Mar. 29, 2017: Use Initialize() instead.")]
		public void Initialize(string a_cid)
		{
			Initialize();
		}

		/// <summary>
		/// Initialize the client from the client configuration.
		/// </summary>
		public void Initialize()
		{
			Runnable.Stop(RUNNABLE_TAG);
			
			m_appID = ClientConfig.Instance().Get<string>("AppID", null);
			m_serverBaseURL = ClientConfig.Instance().Get<string>("MailboxURL", null);
			// Clearing the callback lets ProcessAutomaticMail start again even if an earlier run
			// never called back.
			m_automaticCallback = null;
			
			// The built-in handlers are removed before being re-added so that repeated Initialize
			// calls do not register them twice. Registering twice would apply each adjustment more
			// than once. Handlers added by callers for these actions are kept.
			List<AttachmentHandler> existing;
			if (m_automaticHandlers.TryGetValue("currencyAdjustment", out existing)) existing.Remove(HandleCurrencyAdjustment);
			if (m_automaticHandlers.TryGetValue("logLevel", out existing)) existing.Remove(HandleLogLevel);
			AddAutomaticActionHandler("currencyAdjustment", HandleCurrencyAdjustment);
			AddAutomaticActionHandler("logLevel", HandleLogLevel);
		}

		/// <summary>
		/// Get the game_id of the game that is being controlled
		/// </summary>
		/// <returns>the current game_id</returns>
		public string GetAppID()
		{
			return m_appID;
		}

		
		
		/// <summary>
		/// Retrieves all the current mail from the mailbox
		/// </summary>
		/// <param name="a_callback">Callback when done</param>
		/// <param name="a_filter">the category that the messages should have</param>
		/// <param name="a_onlyUnread">Should the retrieval be only pull unread mail</param>
		/// <param name="a_onlyHighPriority">Should the retrieval be only pull high-priority mail</param>
		/// <param name="a_includeContent">Should the retrieval include the content of the message</param>
		/// <param name="a_includeAutomatic">Should the retrieval include white-labeled automatic messages</param>
		/// <param name="a_markAllRead">Should the retrieval mark all the unread messages it return as read</param>
		public void GetMail(ReceivedMailCallback a_callback, string a_filter="", bool a_onlyUnread=false,
		                    bool a_onlyHighPriority=false, bool a_includeContent=false, bool a_includeAutomatic=false,
		                    bool a_markAllRead=false)
		{
			Runnable.Run(GetMailWeb(a_callback, a_filter, a_onlyUnread, a_onlyHighPriority, a_includeContent, a_includeAutomatic, a_markAllRead), RUNNABLE_TAG);
		}
		
		/// <summary>
		/// Retrieve a single message from the mailbox by its message key
		/// </summary>
		/// <param name="a_callback">Callback when done</param>
		/// <param name="a_messageKey">Message key to retrieve</param>
		public void GetMessage(ReceivedMessageCallback a_callback, string a_messageKey)
		{
			Runnable.Run(GetMessageWeb(a_callback, a_messageKey), RUNNABLE_TAG);
		}

		/// <summary>
		/// Sends a message to a specific user given their cid
		/// </summary>
		/// <param name="a_message">The message to send</param>
		/// <param name="a_to">The recipient account</param>
		/// <param name="a_callback">Optional callback for when the send completes</param>
		public void SendMessage(Message a_message, string a_to, SendMessageCallback a_callback = null)
		{
			string[] to = { a_to };
			SendMessage(a_message, to, a_callback);
		}

		/// <summary>
		/// Sends a message to a list of recipients given their cids.
		/// </summary>
		/// <param name="a_message">The message to send</param>
		/// <param name="a_to">The recipient accounts</param>
		/// <param name="a_callback">Optional callback for when the send completes</param>
		public void SendMessage(Message a_message, string[] a_to, SendMessageCallback a_callback = null)
		{
			// Recipients go to the server as one comma-joined field. SendMessageWeb splits that
			// same string back apart when reporting unresolved recipients.
			Runnable.Run(SendMessageWeb(a_message, string.Join(",", a_to), a_callback), RUNNABLE_TAG);
		}

		/// <summary>
		/// Delete a message in the mailbox belonging to this platform_client user.
		/// </summary>
		/// <param name="a_message">Message to delete</param>
		/// <param name="a_callback">Optional callback when the delete is done</param>
		public void DeleteMessage(Message a_message, DeleteMessageCallback a_callback = null)
		{
			DeleteMessage(a_message.Key, a_callback);
		}

		/// <summary>
		/// Delete a message by key in the mailbox belonging to this platform_client user.
		/// </summary>
		/// <param name="a_messageKey">Message key to delete</param>
		/// <param name="a_callback">Optional callback when the delete is done</param>
		public void DeleteMessage(string a_messageKey, DeleteMessageCallback a_callback = null)
		{
			Runnable.Run(DeleteMessageWeb(a_messageKey, a_callback), RUNNABLE_TAG);
		}

		/// <summary>
		/// Consume the action of the mail. This means that the action will be executed under
		/// certain circumstances and you won't need to consume it again.
		/// </summary>
		/// <param name="a_message">Message containing action to consume</param>
		/// <param name="a_actionType">Type of action, e.g. "addHydra"</param>
		/// <param name="a_callback">Optional callback when the consume is done</param>
		public void ConsumeAction(Message a_message, string a_actionType, ConsumeActionCallback a_callback = null)
		{
			Runnable.Run(ConsumeActionWeb(a_message.Key, a_actionType, a_callback), RUNNABLE_TAG);
		}

		/// <summary>
		/// Add a handler for an automatic mailbox action.
		/// </summary>
		/// <param name="a_actionType">Type of action, e.g. "addHydra"</param>
		/// <param name="a_handler">a method that knows how to handle the action</param>
		public void AddAutomaticActionHandler(string a_actionType, AttachmentHandler a_handler)
		{
			List<AttachmentHandler> handlers;
			// Handlers accumulate per action. Every handler registered for an action must return
			// true before that action is consumed.
			if (!m_automaticHandlers.TryGetValue(a_actionType, out handlers)) {
				m_automaticHandlers[a_actionType] = handlers = new List<AttachmentHandler>();
			}
			handlers.Add(a_handler);
		}

		/// <summary>
		/// Clear all automatic message handlers for the action.
		/// </summary>
		/// <param name="a_actionType">Action to clear.</param>
		public void ClearAutomaticActionHandlers(string a_actionType)
		{
			// Once cleared, messages carrying this action count as unhandled and are not deleted.
			m_automaticHandlers.Remove(a_actionType);
		}

		/// <summary>
		/// Retrieve mail from the server and process it. Messages that are
		/// not designated as automatic mail will be ignored. Returns true
		/// if the operation was successfully started. Will fail if the call
		/// is currently in progress.
		/// </summary>
		/// <param name="a_callback">Mailbox client will be called when complete.
		/// Use to know if all pending messages were processed.</param>
		/// <returns>True if the process was successfully started</returns>
		public bool ProcessAutomaticMail(ProcessAutomaticCallback a_callback)
		{
			// Only one run at a time. m_automaticCallback is both the busy flag and the result
			// target, and ProcessAutomaticMailCallback clears it. A null callback is refused
			// because it could not mark the run as busy.
			if (m_automaticCallback != null || a_callback == null) {
				return false;
			}

			JObject filter = new JObject();
			filter.Add(new JProperty("category", "automatic"));
			m_automaticCallback = a_callback;
			// Asks for full content and automatic messages in category "automatic", without
			// marking anything read.
			GetMail(ProcessAutomaticMailCallback, filter.ToString(), false, false, true, true, false);
			return true;
		}

		/// <summary>
		/// Handles a received message if the attachment is noted as automatic.
		/// Will attempt to do work based on the precense of automatic attachments
		/// and routing them to registered action handlers. If all operations for
		/// all message attachments pass it will automatically delete the message.
		/// </summary>
		/// <returns>1 if the message was handled and deleted; 2 if the messages
		/// was handled but errors occurred and it was not deleted; 0 if the
		/// message is not for automatic handling.</returns>
		/// <param name="a_message">A message of any type that we'll check for
		/// automatic attachments.</param>
		public AutomaticResult HandleAutomaticMessage(Message a_message)
		{
			if (a_message.Attachments == null || a_message.Category != "automatic") {
				return AutomaticResult.NotHandled;
			}

			// hardFail keeps the message from being deleted. softFail records that a handler
			// returned false. An action with no registered handlers sets only hardFail, so the
			// message is kept and reported as NotHandled rather than Error.
			bool softFail = false;
			bool hardFail = false;
			foreach (Attachment attachment in a_message.Attachments) {
				// Consumed attachments never block deletion.
				if (attachment.Consumed) {
					continue; // already processed by someone or valid
				}
				List<AttachmentHandler> handlers;
				if (!m_automaticHandlers.TryGetValue(attachment.Action, out handlers)) {
					hardFail = true;
					continue; // not handled
				}

				// Stops at the first handler that returns false, after earlier handlers for the
				// action have already run. An empty handler list leaves consumed false without
				// setting either flag.
				bool consumed = false;
				foreach (AttachmentHandler handler in handlers) {
					consumed = handler(attachment);
					if (!consumed) {
						hardFail = true;
						softFail = true;
						break;
					}
				}
				if (consumed) {
					// The consume and delete requests are only started here. Their outcome is not
					// awaited, so Handled means the delete was issued.
					ConsumeAction(a_message, attachment.Action);
				}
			}

			if (!hardFail) {
				DeleteMessage(a_message);
				return AutomaticResult.Handled;
			}
			return softFail ? AutomaticResult.Error : AutomaticResult.NotHandled;
		}

		// Web worker, retrieve a list of mail and parse the meta data
		private IEnumerator GetMailWeb(ReceivedMailCallback a_callback, string a_filter,
		                               bool a_onlyUnread, bool a_onlyHighPriority,
		                               bool a_includeContent, bool a_includeAutomatic, bool a_markAllRead)
		{
			string cid = LoginIDs.CID;

			// build the request
			string sURL = m_serverBaseURL + "receiveMessages";
			WWWForm data = new WWWForm();
			data.AddField("cid", cid);
			// Without full content, the server is asked only for the fields listed in
			// m_defaultIncludes.
			if (a_includeContent)
				data.AddField("content", "all");
			else
				data.AddField("content", m_defaultIncludes);
			data.AddField("filter", a_filter ?? "");
			data.AddField("unread", (a_onlyUnread ? "true" : "false"));
			data.AddField("priority", (a_onlyHighPriority ? "high" : "all"));
			data.AddField("markAllRead", (a_markAllRead ? "true" : "false"));
			data.AddField("automatic", (a_includeAutomatic ? "true" : "false"));
			
			// get local cached entries; a copy, so the server's mail does not join the local-only cache
			List<Message> messages = new List<Message>(m_localCache.GetEntries(cid));
			
			// fire off a request
			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(sURL, cid, data, -1f, null, PreferredNetwork.UseDefault, false);
			while (!request.isDone)
			{
				yield return null;
			}
			
			// parse the response
			if (request.Status == OBMELIO.Status.Success)
			{
				JToken mailArray, outerNode;

				if (request.json != null)
				{
					// look up the status code.
					var responseJson = request.json;
					// Value<int> gives 0 when "status" is missing, so such a response is treated
					// as success.
					int status = responseJson.Value<int>("status");
					if (status != 0) {
						Logger.LogError("Mailbox", String.Format("GetMailWeb() failed, error: ({0}) {1}", status, responseJson.Value<string>("statusMessage")));
						if (a_callback != null)
							a_callback(false, messages);
						yield break;
					}

					// get the mailbox node; there can be two top-level nodes
					// because a result of 0 returns "result":null and the
					// serializer adds in an empty JObject which is not correct.
					// so we need to check both to be sure we have valid mail.
					if (responseJson.TryGetValue("messages", out outerNode))
					{
						// because of the weirdness of the response,  we can
						// check to see if 'result' occurs first and use it at
						// a higher priority than messages for an empty 'result'.
						var mailboxNode = responseJson.Value<JObject>("result");
						if (mailboxNode != null)
						{
							// A "messages" array inside "result" takes precedence. A null or
							// empty-object "result" falls back to the top-level "messages".
							mailArray = mailboxNode.Value<JArray>("messages") ?? outerNode;
						}
						else
						{
							mailArray = outerNode;
						}
							
						// parse each message node for info
						foreach (JObject mailNode in mailArray.Children())
						{
							// Skip messages from orphaned devices (a sender object named "org.device"; a player sends its handle id)
							var sender = mailNode.Value<JToken>("sender");
							// Only an object sender named "org.device" is skipped. A string sender
							// is kept.
							if (sender is JObject && sender.Value<string>("name") == "org.device") {
								continue;
							}

							Message currentMessage = Message.CreateMessageFromJson(mailNode);
							if (currentMessage == null)
								continue;

							messages.Add(currentMessage);
							// Yields once per message so that parsing a large mailbox is spread
							// across frames.
							yield return null;
						}

						// Save off the cache
						m_localCache.SaveCurrentList();
					}

					// still pass true back to the callback if responseJson was valid
					if (a_callback != null) {
					    var callback = a_callback;
					    // The callback is nulled before the call, so the fall-through at the end
					    // cannot report a second time, as a failure.
					    a_callback = null;
					    callback(true, messages);
					}
				}
				else
				{
					Logger.LogError("Mailbox", "GetMailWeb() failed to parse response: " + request.text);
				}
			}
			else
			{
				Logger.LogError("Mailbox", "GetMailWeb() failed, status:" + request.Status.ToString());
			}
			
			// Reached on transport failure or unparseable JSON. The callback still receives the
			// local entries, with false.
			if (a_callback != null)
			    a_callback(false, messages);
		}
		
		
		// Web worker, retrieve a specific message by its message key
		private IEnumerator GetMessageWeb(ReceivedMessageCallback a_callback, string a_messageKey)
		{
			string cid = LoginIDs.CID;
			
			// Cached messages are answered without the network. Reading one clears Unread and
			// persists the cache.
			Message localMessage = m_localCache.GetMessage(cid, a_messageKey);
			if (localMessage != null)
			{
				if (localMessage.Unread)
				{
					localMessage.Unread = false;
					m_localCache.SaveCurrentList();
				}
				yield return null;
				
				if (a_callback != null)
					a_callback(true, localMessage);
					
				yield break;
			}
			
			// build the request
			string sURL = m_serverBaseURL + "getMessage";
			WWWForm data = new WWWForm();
			data.AddField("cid", cid);
			data.AddField("messageKey", a_messageKey);
			
			// fire off a request
			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(sURL, cid, data, -1f, null, PreferredNetwork.UseDefault, false);
			while (!request.isDone)
			{
				yield return null;
			}
			
			// parse the response
			Message mail = new Message();
			bool success = true;
			if (request.Status == OBMELIO.Status.Success)
			{
				if (request.json != null)
				{
					var responseJson = request.json;
					int status = responseJson.Value<int>("status");
					if (status != 0) {
						Logger.LogError("Mailbox", String.Format("GetMessageWeb() failed, error: ({0}) {1}", status, responseJson.Value<string>("statusMessage")));
						success = false;
					}
					else
					{
						var mailNode = responseJson.Value<JObject>("result");
						mail = Message.CreateMessageFromJson(mailNode);
						// The key is always set to the requested key, whatever the result node
						// holds.
						if (mail != null)
							mail.Key = a_messageKey;
						success = (mail != null);
					}
				}
				else
				{
					Logger.LogError("Mailbox", "GetMessageWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Logger.LogError("Mailbox", "GetMessageWeb() failed, status:" + request.Status.ToString());
				success = false;
			}
			
			if (a_callback != null)
				a_callback(success, mail);
		}
		
		// Web worker, emit the message to the other platform_client user
		private IEnumerator SendMessageWeb(Message a_message, string a_to, SendMessageCallback a_callback = null)
		{
			string sURL = m_serverBaseURL + "sendMessage";
			
			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);
			data.AddField("authenticator", AuthenProvider.AP_ANON.GetDescription());
			data.AddField("recipientAccountIds", a_to);
			data.AddField("data", a_message.GetJSONForSend());

			// Send push notification data if provided.
			string pushMessageID = a_message.GetPushNotificationMessageID();
			// Push fields are sent only when the message has a push message id.
			if (!string.IsNullOrEmpty(pushMessageID))
			{
				data.AddField("pnMessageId", pushMessageID);
				data.AddField("pnTokens", a_message.GetPushNotificationReplacements());
			}

			// fire off a request
			bool success = true;
			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(sURL, cid, data, -1f, null, PreferredNetwork.UseDefault, false);
			while (!request.isDone)
			{
				yield return null;
			}
			
			// Stays null except on status 212, where every recipient is reported as unresolved.
			List<string> unknownRecipients = null;
			// parse the response
			if (request.Status == OBMELIO.Status.Success)
			{
				var responseJson = request.json;
				if (responseJson != null)
				{
					int status = responseJson.Value<int>("status");
					if (status != 0) {
						Logger.LogError("Mailbox", String.Format("SendMessageWeb() failed, error: ({0}) {1}", status, responseJson.Value<string>("statusMessage")));
						success = false;
						if (status == 212) {
							// On ERR_UNKNOWN_RECIPIENT, the response doesn't contain the `unresolvedRecipients` field
							// so we have to fake it here (since requestor doesn't want to have to deal with different statuses).
							// See DE141354
							unknownRecipients = a_to.Split(new char[] { ',' }).ToList();
						}
					}
				}
				else
				{
					Logger.LogError("Mailbox", "SendMessageWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Logger.LogError("Mailbox", "SendMessageWeb() failed, status:" + request.Status.ToString());
				success = false;
			}
			
			if (a_callback != null)
				a_callback(success, unknownRecipients);
		}
		
		// Web worker, emit the delete message for the platform_client user
		private IEnumerator DeleteMessageWeb(string a_messageKey, DeleteMessageCallback a_callback)
		{
			string cid = LoginIDs.CID;
			
			// Messages found in the local cache are removed there and never sent to the server.
			// Unknown keys go to the server.
			bool foundLocal = m_localCache.DeleteMessage(cid, a_messageKey);
			if (foundLocal)
			{
				yield return null;
				
				if (a_callback != null)
					a_callback(foundLocal, a_messageKey);
					
				yield break;
			}
			
			// build the request
			string sURL = m_serverBaseURL + "deleteMessage";
			WWWForm data = new WWWForm();
			data.AddField("cid", cid);
			data.AddField("messageKey", a_messageKey);
			
			// fire off a request
			bool success = true;
			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(sURL, cid, data, -1f, null, PreferredNetwork.UseDefault, false);
			while (!request.isDone)
			{
				yield return null;
			}
			
			// parse the response
			if (request.Status == OBMELIO.Status.Success)
			{
				if (request.json != null)
				{
					var responseJson = request.json;
					int status = responseJson.Value<int>("status");
					if (status != 0) {
						Logger.LogError("Mailbox", String.Format("DeleteMessageWeb() failed, error: ({0}) {1}", status, responseJson.Value<string>("statusMessage")));
						success = false;
					}
				}
				else
				{
					Logger.LogError("Mailbox", "DeleteMessageWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Logger.LogError("Mailbox", "DeleteMessageWeb() failed, status:" + request.Status.ToString());
				success = false;
			}
			
			if (a_callback != null)
				a_callback(success, a_messageKey);
		}

		// Web worker, emit the consume action for the platform_client user
		private IEnumerator ConsumeActionWeb(string a_messageKey, string a_actionType, ConsumeActionCallback a_callback)
		{
			string cid = LoginIDs.CID;
			
			// For a cached message, the first unconsumed attachment with this action is marked and
			// saved, and the server is not contacted. The callback gets false when no such
			// attachment exists.
			Message localMessage = m_localCache.GetMessage(cid, a_messageKey);
			if (localMessage != null)
			{
				bool localSuccess = false;
				foreach (Attachment attachment in localMessage.Attachments)
				{
					if (attachment.Action == a_actionType && !attachment.Consumed)
					{
						attachment.Consumed = true;
						m_localCache.SaveCurrentList();
						localSuccess = true;
						break;
					}
				}
				
				yield return null;
				
				if (a_callback != null)
					a_callback(localSuccess, a_messageKey, a_actionType);
					
				yield break;
			}
			
			// build the request
			string sURL = m_serverBaseURL + "confirmAction";
			WWWForm data = new WWWForm();
			data.AddField("cid", cid);
			data.AddField("messageKey", a_messageKey);
			data.AddField("confirm", a_actionType);
			
			// fire off a request
			bool success = true;
			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(sURL, cid, data, -1f, null, PreferredNetwork.UseDefault, false);
			while (!request.isDone)
			{
				yield return null;
			}
			
			// parse the response
			if (request.Status == OBMELIO.Status.Success)
			{
				if (request.json != null)
				{
					var responseJson = request.json;
					int status = responseJson.Value<int>("status");
					if (status != 0) {
						Logger.LogError("Mailbox", String.Format("ConsumeActionWeb() failed, error: ({0}) {1}", status, responseJson.Value<string>("statusMessage")));
						success = false;
					}
				}
				else
				{
					Logger.LogError("Mailbox", "ConsumeActionWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Logger.LogError("Mailbox", "ConsumeActionWeb() failed, status:" + request.Status.ToString());
				success = false;
			}
			
			if (a_callback != null)
				a_callback(success, a_messageKey, a_actionType);
		}

		/// <summary>
		/// Callback from the get mail for automatic messages. Will
		/// check each message for automatic attachments and process
		/// each one. Will return the result to the client when all
		/// messages are processed.
		/// </summary>
		/// <param name="a_success">A success.</param>
		/// <param name="a_automaticMessages">A automatic messages.</param>
		private void ProcessAutomaticMailCallback(bool a_success, List<Message> a_automaticMessages)
		{
			bool hardError = false;
			// Messages are handled even when the fetch failed, because GetMailWeb still passes the
			// local entries. Only an Error result marks the run failed; NotHandled does not.
			foreach (Message message in a_automaticMessages) {
				AutomaticResult result = HandleAutomaticMessage(message);
				if (result == AutomaticResult.Error) {
					hardError = true;
				}
			}
			bool processed = hardError ? false : a_success;
			if (m_automaticCallback != null) {
				// The callback runs before the field is cleared, so a ProcessAutomaticMail call
				// made from inside it is refused.
				m_automaticCallback(processed);
				m_automaticCallback = null;
			}
		}

		/// <summary>
		/// Handler for currency adjustment automatic message.
		/// </summary>
		/// <param name="a_attachment">Attachment to process.</param>
		/// <returns>True when handled, false when not handled.</returns>
		private bool HandleCurrencyAdjustment(Attachment a_attachment)
		{
			// Each payload object maps a currency name to an amount, and the amount's sign chooses
			// Add or Subtract. Unknown currency names are skipped, and the method always returns
			// true, so such an attachment is still consumed.
			List<JObject> values = a_attachment.JSON;
			for (int i = 0; i < values.Count; ++i) {
				foreach (JProperty adjustment in values[i].Properties()) {
					string name = adjustment.Name;
					decimal amount = adjustment.Value.Convert<JToken, decimal>();
					Accounting.Currency currency = Accounting.Exchange.GetCurrency(name);
					if (currency != null) {
						Accounting.PurchaseInfo info = new Accounting.PurchaseInfo(Accounting.Ledger.Reason.CSR);
						if (amount >= 0)
							currency.Add(amount, info);
						else
							currency.Subtract(amount, info);					
					}
				}
			}
			return true;
		}
		

		/// <summary>
		/// Handler for log level automatic message.
		/// </summary>
		/// <param name="a_attachment">Attachment to process.</param>
		/// <returns>True when handled, false when not handled.</returns>
		private bool HandleLogLevel(Attachment a_attachment)
		{
			LogNetworkReactor reactor = Logger.FindReactor("LogNetwork") as LogNetworkReactor;
			// Returning false makes the message an Error, so it is kept and not deleted.
			if (reactor == null) {
				Logger.LogError("Mailbox", "Unable to find LogNework reactor for handling a logLevel attachment.");
				return false;
			}

			foreach (JObject logLevel in a_attachment.JSON) {
				reactor.AddPersistedLogLevel(logLevel);
			}
			return true;
		}

		private Dictionary<string, List<AttachmentHandler>>	m_automaticHandlers	= new Dictionary<string, List<AttachmentHandler>>();
		
		private string							m_appID;
		private string							m_serverBaseURL;
		private ProcessAutomaticCallback		m_automaticCallback;
		private LocalCache						m_localCache		= new LocalCache();
		
		/// <summary>
		/// Used as the "content" field when GetMail is called without a_includeContent.
		/// </summary>
		private static string						m_defaultIncludes	= "category,priority,messageKey,subject,icon,sender,daysUntilExpiration,expirationTime";
	}
}
