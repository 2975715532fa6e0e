/*
 * Keeps an in-memory mailbox keyed by message key, filled by a recurring server download and by
 * the block-list, friend-list and friend-request events of LocalPlayerHandle. Each downloaded
 * message goes first to Client's automatic handling; the rest are converted by the MailFactory
 * subtype created in OnCreateInstance, stored in m_mail, and their senders queued in m_senders as
 * null placeholders that LoadSenders fills before OnMailRetrieved fires. Removing a message drops
 * it locally, raises OnMessageDeleted, then asks the server to delete it unless it is an offline
 * message. Subclasses supply the stored list of viewed keys and how notices are shown.
 */
using Platform;
using Platform.Login;
using Platform.Mailbox;
using Platform.Networking;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

public abstract class MailboxManager : MonoSingleton<MailboxManager>, IMailboxManager
{
	#region public

	/// <summary>
	/// Polling period in seconds; DownloadMail multiplies it by 1000 for the RecurringWebRequest,
	/// so 10.0f becomes 10000.
	/// </summary>
	public const float NEW_MAIL_CHECK_TIMER = 10.0f;
	/// <summary>
	/// Tag passed to every Logger.LogError call in this class.
	/// </summary>
	public const string SUBSYSTEM = "MAILBOX";

	/// <summary>
	/// Raised by MarkAllAsRead once ViewedMail has been replaced.
	/// </summary>
	public Action OnMailRead;
	/// <summary>
	/// Raised from OnSendersLoaded, after a successful download's senders have been loaded.
	/// </summary>
	public Action OnMailRetrieved;
	/// <summary>
	/// Raised with the key each time RemoveMessage takes a message out of m_mail, before any server
	/// delete completes.
	/// </summary>
	public Action<string> OnMessageDeleted;

	#endregion // public

	#region public methods

	public bool HasMail
	{
		get { return m_mail.Count > 0; }
	}

	/// <summary>
	/// A message counts as unread only when it is not hidden and its key is absent from ViewedMail;
	/// the loop stops at the first such message.
	/// </summary>
	public bool HasUnreadMail
	{
		get
		{
			bool unread = false;

			List<string> readMessages = ViewedMail;

			foreach (MailFactory.MessageData message in Mail)
			{
				if (!message.IsHidden() && !readMessages.Contains(message.Key))
				{
					unread = true;
					break;
				}
			}

			return unread;
		}
	}

	/// <summary>
	/// Returns the dictionary's value collection rather than a copy, so it reflects later additions
	/// and removals.
	/// </summary>
	public IEnumerable<MailFactory.MessageData> Mail
	{
		get { return m_mail.Values; }
	}

	/// <summary>
	/// Null or empty IDs and unknown IDs both give null; a known ID can also give null while its
	/// entry is still a placeholder that LoadSenders has not filled.
	/// </summary>
	public IAuthUser GetSender(string a_userID)
	{
		IAuthUser sender = null;

		if (!String.IsNullOrEmpty(a_userID))
		{
			m_senders.TryGetValue(a_userID, out sender);
		}

		return sender;
	}

	public LocalizationText MsgTextFriendRequest
	{
		get { return m_msgTextFriendRequest; }
	}

	public LocalizationText MsgTextGeneric
	{
		get { return m_msgTextGeneric; }
	}

	public LocalizationText MsgTextGift
	{
		get { return m_msgTextGift; }
	}

	public LocalizationText MsgTextSocialGift
	{
		get { return m_msgTextSocialGift; }
	}

	#endregion // public methods

	#region protected

	/// <summary>
	/// Keys the user has seen; MarkAllAsRead replaces the whole list and HasUnreadMail checks
	/// against it.
	/// </summary>
	protected abstract List<string> ViewedMail { get; set; }

	protected bool ShowFriendRequestsInMailbox { get { return m_showFriendRequestsInMailbox; } }
	protected bool ShowSocialGiftsInMailbox { get { return m_showSocialGiftsInMailbox; } }

	/// <summary>
	/// Used here to show the network-unavailable text when a collect's server delete fails.
	/// </summary>
	protected abstract void DisplayMessage(LocalizationText a_message);

	#endregion // protected

	#region private fields

	[Header("Mailbox Options")]
	[Tooltip("Whether or not Friend Requests should be displayed in the Mailbox")]
	[SerializeField] private bool m_showFriendRequestsInMailbox = false;

	[Tooltip("Whether or not Social Gifts should be displayed in the Mailbox")]
	[SerializeField] private bool m_showSocialGiftsInMailbox = false;

	[Header("Message Text")]
	[Tooltip("Friend request message subject text")]
	[SerializeField] private LocalizationText m_msgTextFriendRequest;

	[Tooltip("Text to display when the message is not a localized string key (Should contain $TEXT$)")]
	[SerializeField] private LocalizationText m_msgTextGeneric;

	[Tooltip("Gift received message text")]
	[SerializeField] private LocalizationText m_msgTextGift;

	[Tooltip("Notification displayed when the network is unavailable during login")]
	[SerializeField] private LocalizationText m_msgTextNetworkUnavailable;

	[Tooltip("Social gift message subject text")]
	[SerializeField] private LocalizationText m_msgTextSocialGift;

	/// <summary>
	/// OnFriendListUpdated and OnFriendRequestsUpdated find their own entries here by the key
	/// prefixes "SocialGift_" and "FriendRequest_".
	/// </summary>
	private Dictionary<string, MailFactory.MessageData> m_mail = new Dictionary<string, MailFactory.MessageData>();

	private MailFactory m_mailFactory;

	/// <summary>
	/// Created once by DownloadMail and reused; PauseMailCheck stops it and ResumeMailCheck starts
	/// it again.
	/// </summary>
	private RecurringWebRequest m_recurringMailCheck;

	/// <summary>
	/// Sender ID to profile; ProcessDownloadedMessages adds unseen senders with a null value and
	/// LoadSenders fills them in place.
	/// </summary>
	private Dictionary<string, IAuthUser> m_senders = new Dictionary<string, IAuthUser>();

	private float m_mailCheckInterval = NEW_MAIL_CHECK_TIMER;

	/// <summary>
	/// Passed to GetMail: false for the first download after Flush, then set true by StartDownload
	/// for every later poll.
	/// </summary>
	private bool CheckNewMailOnly { get; set; }

	/// <summary>
	/// Iterator given to the RecurringWebRequest; running it starts one download and then yields
	/// once.
	/// </summary>
	private IEnumerator CheckMail()
	{
		StartDownload();
		yield return null;
	}

	#endregion // private fields

	#region singleton setup

	protected MailboxManager()
	{
	}

	protected override bool DestroyGameObjectOnQuit
	{
		get { return false; }
	}

	protected void OnCreateInstance()
	{
		// The factory built here is used by downloads, support notices and sender loading, so it
		// must exist before Init starts polling.
		m_mailFactory = Activator.CreateInstance(TypeExtension.FindDerivedType(typeof(MailFactory))) as MailFactory;
	}

	protected virtual void Start()
	{
		// OnDestroy removes these same three handlers.
		LocalPlayerHandle.OnBlockListUpdated += OnBlockListUpdated;
		LocalPlayerHandle.OnFriendListUpdated += OnFriendListUpdated;
		LocalPlayerHandle.OnFriendRequestsUpdated += OnFriendRequestsUpdated;
	}

	protected override void OnDestroy()
	{
		LocalPlayerHandle.OnBlockListUpdated -= OnBlockListUpdated;
		LocalPlayerHandle.OnFriendListUpdated -= OnFriendListUpdated;
		LocalPlayerHandle.OnFriendRequestsUpdated -= OnFriendRequestsUpdated;
		base.OnDestroy();
	}
	#endregion // singleton setup

	#region public methods

	public void PauseMailCheck()
	{
		if (m_recurringMailCheck != null)
		{
			m_recurringMailCheck.Stop();
		}
	}
	public void ResumeMailCheck()
	{
		this.DownloadMail();

	}

	/// <summary>
	/// An existing key is left untouched, so the relationship handlers can re-add every current
	/// item without replacing anything; the sender entry is written only when the message is new.
	/// </summary>
	public void AddMessage(MailFactory.MessageData a_message, IAuthUser a_sender)
	{
		// stash message locally to batch load senders
		if (a_message != null && !m_mail.ContainsKey(a_message.Key))
		{
			m_mail[a_message.Key] = a_message;
			m_senders[a_message.Sender] = a_sender;
		}
	}

	/// <summary>
	/// The entry leaves m_mail at once; message.Collect runs only after the server confirms the
	/// delete, or straight away for offline messages, and a failed delete shows the network notice
	/// unless a_silent.
	/// </summary>
	public void CollectMessage(string a_key, bool a_silent = false)
	{
		MailFactory.MessageData message = null;
		if (!m_mail.TryGetValue(a_key, out message))
		{
			Logger.LogError(SUBSYSTEM, string.Format("Unable to collect unknown message [Key={0}]", a_key));
			return;
		}

		RemoveMessage(a_key, OnDeleted: (a_success) =>
		{
			if (!a_success) // server operation failed
			{
				if (!a_silent)
				{
					DisplayMessage(m_msgTextNetworkUnavailable);
				}
			}
			else // no more server records, clear from the device
			{
				message.Collect();
			}
		});
	}

	/// <summary>
	/// OnDelete runs only for a known key; for an unknown key RemoveMessage also returns without
	/// effect.
	/// </summary>
	public void DeleteMessage(string a_key)
	{
		MailFactory.MessageData message = null;
		if (m_mail.TryGetValue(a_key, out message))
		{
			message.OnDelete();
		}

		RemoveMessage(a_key, null);
	}

	/// <summary>
	/// Polling is not stopped here; the next poll after this asks for all mail again.
	/// </summary>
	public void Flush()
	{
		m_mail.Clear();
		m_senders.Clear();
		CheckNewMailOnly = false;
	}

	/// <summary>
	/// Flush comes first so the full download starts from empty state, and Client is initialized
	/// before DownloadMail begins polling.
	/// </summary>
	public virtual void Init()
	{
		Flush();

		Client.Instance().Initialize();
		DownloadMail();

		// handle lingering events, etc
		OnBlockListUpdated();
		OnFriendListUpdated();
		OnFriendRequestsUpdated();
	}

	/// <summary>
	/// Fills a_senders in place: its keys are the IDs to load and each returned user is stored
	/// under its player handle id, while IDs with no returned user keep their current value. A null
	/// or empty dictionary completes at once. When called from ProcessDownloadedMessages this is
	/// m_senders, so every known sender is reloaded, not just placeholders.
	/// </summary>
	public void LoadSenders(Dictionary<string, IAuthUser> a_senders, Action OnLoadComplete)
	{
		if (a_senders.IsNullOrEmpty())
		{
			if (OnLoadComplete != null)
			{
				OnLoadComplete();
			}
			return;
		}

		Action<IAuthUser[]> OnUsersLoaded = (IAuthUser[] a_usersByHandleID) =>
		{
			if (a_usersByHandleID != null)
			{
				foreach (IAuthUser user in a_usersByHandleID)
				{
					if (user != null)
					{
						a_senders[user.playerHandle.id] = user;
					}
				}
			}

			if (OnLoadComplete != null)
			{
				OnLoadComplete();
			}
		};

		IUserManager userManager = CoreManagers.UserManager;
		if (userManager != null)
		{
			userManager.LoadUsers<IAuthUser>(a_senders.Keys.ToArray(), OnUsersLoaded);
		}
		else
		{
			// Fallback when no user manager exists; results are cast to IAuthUser before the
			// shared handler runs.
			IActiveSocial activeSocial = Social.Active as IActiveSocial;
			activeSocial.LoadUsersByHandleID(a_senders.Keys.ToArray(), (a_usersByHandleID) =>
			{
				OnUsersLoaded(a_usersByHandleID.Cast<IAuthUser>().ToArray());
			});
		}
	}

	/// <summary>
	/// Replaces ViewedMail rather than merging; with visible A and hidden B in the mailbox,
	/// ViewedMail becomes just [A].
	/// </summary>
	public void MarkAllAsRead()
	{
		List<string> currentMail = new List<string>(this.Mail.Count());
		foreach (MailFactory.MessageData message in this.Mail)
		{
			if (!message.IsHidden())
			{
				currentMail.Add(message.Key);
			}
		}
		ViewedMail = currentMail;
		if (OnMailRead != null)
		{
			OnMailRead();
		}
	}

	/// <summary>
	/// When the factory returns null nothing is sent and a_callback is not invoked.
	/// </summary>
	public void SendCustomerSupportNotice(IAuthUser a_toUser, string a_subject, string a_body, SocialGift[] a_gifts, Client.SendMessageCallback a_callback = null)
	{
		Message message = m_mailFactory.CreateCustomerSupportNotice(a_subject, a_body, a_gifts);
		if (message != null)
		{
			SendMessage(message, a_toUser, a_callback);
		}
	}

	#endregion // public methods

	#region private methods

	/// <summary>
	/// The IsRunning check keeps repeated calls from starting the same request twice.
	/// </summary>
	private void DownloadMail()
	{
		if (m_recurringMailCheck == null)
		{
			m_recurringMailCheck = new RecurringWebRequest((m_mailCheckInterval * 1000), CheckMail(), "RecurringMailCheck");
		}

		if (!m_recurringMailCheck.IsRunning())
		{
			m_recurringMailCheck.Start();
		}
	}

	/// <summary>
	/// A failed download logs and returns before LoadSenders, so OnMailRetrieved does not fire; a
	/// successful one with a null list still reloads senders. Messages handled automatically or
	/// failing automatic handling are not stored, and a null conversion is dropped, while a
	/// converted message overwrites any entry with the same key.
	/// </summary>
	private void ProcessDownloadedMessages(bool a_success, List<Message> a_messages)
	{
		if (!a_success)
		{
			Logger.LogError(SUBSYSTEM, "Failed to load messages from server!");
			return;
		}
		else if (a_messages != null)
		{
			foreach (Message message in a_messages)
			{
				Client.AutomaticResult autoResult = Client.Instance().HandleAutomaticMessage(message);
				switch (autoResult)
				{
					case Client.AutomaticResult.Handled:
						// do nothing - all handled
						break;
					case Client.AutomaticResult.Error:
						Logger.LogError(SUBSYSTEM, string.Format("Failed to process automatic message {0}!", message.Key));
						break;
					default:
						// not an automatic message, convert and flag sender to load later
						MailFactory.MessageData msgData = m_mailFactory.ExtractMessageData(message);
						if (msgData != null)
						{
							m_mail[message.Key] = msgData;

							// may have a null sender if it is a coded message with a localized friend request text
							if (!string.IsNullOrEmpty(message.Sender) && !m_senders.ContainsKey(message.Sender))
							{
								m_senders[message.Sender] = null;
							}
						}
						break;
				}
			}
		}

		// OnSendersLoaded runs once loading completes, whether or not any users were returned.
		LoadSenders(m_senders, OnSendersLoaded);
	}

	/// <summary>
	/// Local removal and OnMessageDeleted happen before the server request; a missing key returns
	/// without calling OnDeleted at all.
	/// </summary>
	protected void RemoveMessage(string a_key, Action<bool> OnDeleted)
	{
		MailFactory.MessageData message = null;
		m_mail.TryGetValue(a_key, out message);
		if (message == null)
		{
			return;
		}

		m_mail.Remove(a_key);
		if (OnMessageDeleted != null)
		{
			OnMessageDeleted(a_key);
		}

		// Offline messages are not stored on the server - do not try to delete them or there will be an error printout
		if (!(message is MailFactory.OfflineMessage))
		{
			Client.Instance().DeleteMessage(a_key, (bool a_success, string a_messageKey) =>
			{
				if (OnDeleted != null)
				{
					OnDeleted(a_success);
				}
			});
		} else if (OnDeleted != null) {
			OnDeleted(true);
		}
	}

	/// <summary>
	/// With a null recipient nothing is sent, the callback gets (false, null) and null is returned;
	/// a recipient without a player handle throws.
	/// </summary>
	protected string SendMessage(Message a_msg, IAuthUser a_toUser, Client.SendMessageCallback a_callback)
	{
		string toUserID = null;
		if (a_toUser != null)
		{
			if (a_toUser.playerHandle == null)
			{
				throw new System.ArgumentException("a_toUser must have a PlayerHandle");
			}
			toUserID = a_toUser.playerHandle.id;
			Client.Instance().SendMessage(a_msg, toUserID, a_callback);
		}
		else if (a_callback != null)
		{
			a_callback(false, null);
		}
		return toUserID;
	}

	private void StartDownload()
	{
		Client.Instance().GetMail(
			new Client.ReceivedMailCallback(ProcessDownloadedMessages),
			string.Empty,
			CheckNewMailOnly,
			false,
			true,
			true,
			true
		);

		// From here on, polls ask only for new mail until Flush resets the flag.
		CheckNewMailOnly = true;
	}

	// This delegate is given to the LocalPlayerHandle object that manages relationships
	void OnBlockListUpdated()
	{
		// Keys are gathered first and removed afterwards because RemoveMessage changes m_mail,
		// which cannot be modified while it is being enumerated.
		IAuthLocalUser localUser = Social.localUser as IAuthLocalUser;
		if (localUser.playerHandle != null)
		{
			localUser.playerHandle.LoadUsersByRelationship(LocalPlayerHandle.Relationship.BlockedUser, (a_users) =>
			{
				if (!a_users.IsNullOrEmpty())
				{
					List<string> removeList = new List<string>();
					IAuthUser[] users = a_users.Cast<IAuthUser>().ToArray();

					foreach (KeyValuePair<string, MailFactory.MessageData> message in m_mail)
					{
						IAuthUser user = Array.Find(users, delegate (IAuthUser a_user)
						{
							return a_user.playerHandle != null && a_user.playerHandle.id == message.Value.Sender;
						});

						if (user != null)
						{
							removeList.Add(message.Key);
						}
					}

					foreach (string key in removeList)
					{
						RemoveMessage(key, null);
					}
				}
			});
		}
	}

	void OnFriendListUpdated()
	{
		// With social gifts hidden from the mailbox, existing gift entries are left as they are.
		if (!ShowSocialGiftsInMailbox)
		{
			return;
		}

		IAuthLocalUser localUser = Social.localUser as IAuthLocalUser;
		LocalPlayerHandle playerHandle = localUser.playerHandle;

		if (playerHandle != null)
		{
			// No pending gifts at all means every gift entry is removed without loading friends.
			if (playerHandle.SocialGifts.IsNullOrEmpty())
			{
				// Get a list of all social gift notifications
				KeyValuePair<string, MailFactory.MessageData>[] giftMail = m_mail.Where(a_msg => a_msg.Key.StartsWith("SocialGift_")).ToArray();
				if (!giftMail.IsNullOrEmpty())
				{
					foreach (KeyValuePair<string, MailFactory.MessageData> gift in giftMail)
					{
						RemoveMessage(gift.Key, null);
					}
				}
			}
			else
			{
				// need user profiles to make AuthUser
				playerHandle.LoadUsersByRelationship(LocalPlayerHandle.Relationship.Friend, (a_users) =>
				{
					// A null list counts as no friends, so every gift entry is then removed.
					IEnumerable<IAuthUser> authUsers = a_users == null ? new IAuthUser[0] : a_users.Cast<IAuthUser>();

					// Remove outdated gift message
					KeyValuePair<string, MailFactory.MessageData>[] giftMail = m_mail.Where(a_msg => a_msg.Key.StartsWith("SocialGift_")).ToArray();
					if (!giftMail.IsNullOrEmpty())
					{
						foreach (KeyValuePair<string, MailFactory.MessageData> gift in giftMail)
						{
							IAuthUser sender = this.GetSender(gift.Value.Sender);
							// A gift entry survives only when its cached sender is among the
							// loaded friends and still has a gift.
							if (!authUsers.Contains(sender) || !playerHandle.HasGift(sender))
							{
								RemoveMessage(gift.Key, null);
							}
						}
					}

					// Add/verify any missing social gift notifications
					// If the message already exists, AddMessage() will not overwrite, so no increased bandwidth to check
					foreach (IAuthUser user in authUsers)
					{
						if (playerHandle.HasGift(user))
						{
							MailFactory.MessageData socialGift = new MailFactory.SocialGiftReceipt(user);
							this.AddMessage(socialGift, user);
						}
					}
				});
			}
		}
	}

	// This delegate is given to the LocalPlayerHandle object the manages relationships
	void OnFriendRequestsUpdated()
	{
		// With friend requests hidden from the mailbox, existing request entries are left as they
		// are.
		if (!ShowFriendRequestsInMailbox)
		{
			return;
		}

		IAuthLocalUser localUser = Social.localUser as IAuthLocalUser;
		if (localUser.playerHandle != null)
		{
			localUser.playerHandle.LoadUsersByRelationship(LocalPlayerHandle.Relationship.FriendRequest, (a_users) =>
			{
				// A null list counts as no pending requests, so every request entry is then
				// removed.
				IEnumerable<IAuthUser> authUsers = a_users == null ? new IAuthUser[0] : a_users.Cast<IAuthUser>();
				// Remove outdated friend requests
				KeyValuePair<string, MailFactory.MessageData>[] requestMail = m_mail.Where(a_msg => a_msg.Key.StartsWith("FriendRequest_")).ToArray();
				if (!requestMail.IsNullOrEmpty())
				{
					foreach (KeyValuePair<string, MailFactory.MessageData> request in requestMail)
					{
						IAuthUser sender = this.GetSender(request.Value.Sender);
						if (!authUsers.Contains(sender))
						{
							RemoveMessage(request.Key, null);
						}
					}
				}

				// Add any missing friend requests
				// If the message already exists, AddMessage() will not overwrite, so no increased bandwidth to check
				foreach (IAuthUser user in authUsers)
				{
					MailFactory.MessageData friendRequest = new MailFactory.FriendRequest(user);
					this.AddMessage(friendRequest, user);
				}
			});
		}
	}

	/// <summary>
	/// The factory collects automatic messages only after senders are loaded, before listeners hear
	/// that mail was retrieved.
	/// </summary>
	private void OnSendersLoaded()
	{
		m_mailFactory.CollectAutomaticMessages();

		if (OnMailRetrieved != null)
		{
			OnMailRetrieved();
		}
	}

	#endregion // private methods
}
