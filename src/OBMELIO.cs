using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The game's web request layer over WWW. Its settings ("OBMELIO.*", see OBMELIOSettings) apply to
/// every request: the timeout, the networks allowed, offline mode, and the queue: at most
/// QueueDepth requests are out at once, later ones wait their turn (or fail with QueueFull when the
/// queue is hard limited). A transaction is a request made for an account: it carries a
/// "transactionId" field, is dropped if another account logs in first, and the server's account
/// answers to it (banned, invalid account, out of date) are raised as the events below.
/// </summary>
public partial class OBMELIO : MonoSingleton<OBMELIO>
{
	private const string SUBSYSTEM = "OBMELIO";

	/// <summary>Server status codes of the account answers.</summary>
	private const int STATUS_OUT_OF_DATE = 8;
	private const int STATUS_INVALID_ACCOUNT = 201;
	private const int STATUS_BANNED = 203;
	private const int STATUS_DEVICE_BANNED = 205;

	/// <summary>A request sent with a_retry goes out at most this many times.</summary>
	private const int MAX_TRIES = 3;

	/// <summary>
	/// Success, DeviceBanned, OutOfDate and Invalid mean the server answered; NetworkError and
	/// Timeout that it did not; Offline, QueueFull and TransactionCanceled that nothing was sent.
	/// </summary>
	public enum Status
	{
		Pending,
		Success,
		NetworkError,
		Timeout,
		Offline,
		QueueFull,
		TransactionCanceled,
		DeviceBanned,
		OutOfDate,
		Invalid
	}

	public static event Action InvalidTokenEvent;
	public static event Action DeviceBannedEvent;
	public static event Action ClientOutOfDateEvent;
	public static event Action DataOutOfDateEvent;

	private static List<Request> sm_active = new List<Request>();
	private static List<Request> sm_waiting = new List<Request>();

	protected override bool DestroyGameObjectOnQuit
	{
		get { return true; }
	}

	/// <summary>
	/// A plain request: a POST of a_form (or of a_postData), else a GET. A negative timeout takes
	/// "OBMELIO.Timeout" (seconds); a_onDone is called once the request is done; with a_retry a
	/// request the network did not answer is sent again.
	/// </summary>
	public static Request RequestContents(string a_url, WWWForm a_form = null, float a_timeout = -1f, Action<Request> a_onDone = null, PreferredNetwork a_network = PreferredNetwork.UseDefault, byte[] a_postData = null, bool a_retry = false, Dictionary<string, string> header = null)
	{
		return Submit(new Request(a_url, a_form, a_postData, header, a_timeout, a_onDone, a_network, a_retry, null, false), false);
	}

	/// <summary>
	/// A transaction for the account a_cid (see the class summary).
	/// </summary>
	public static Request RequestContentsWithTransaction(string a_url, string a_cid, WWWForm a_form, float a_timeout = -1f, Action<Request> a_onDone = null, PreferredNetwork a_network = PreferredNetwork.UseDefault, bool a_retry = false)
	{
		if (a_form == null)
		{
			a_form = new WWWForm();
		}
		a_form.AddField("transactionId", Guid.NewGuid().ToString("N"));
		return Submit(new Request(a_url, a_form, null, null, a_timeout, a_onDone, a_network, a_retry, a_cid, true), false);
	}

	/// <summary>
	/// The login request: a plain request that goes ahead of every waiting one, since they wait on
	/// the login.
	/// </summary>
	public static Request RequestLogin(string a_url, WWWForm a_form)
	{
		return Submit(new Request(a_url, a_form, null, null, -1f, null, PreferredNetwork.UseDefault, false, null, false), true);
	}

	private void Update()
	{
		Pump();
	}

	private static Request Submit(Request a_request, bool a_first)
	{
		if (Instance == null)
		{
			a_request.Finish(Status.TransactionCanceled, "The request layer is shutting down");
			return a_request;
		}
		ApplicationSettings settings = ApplicationSettings.Instance();
		if (settings.GetValue<bool>("OBMELIO.AlwaysOffline"))
		{
			a_request.Finish(Status.Offline, "Offline mode");
			return a_request;
		}
		int depth = settings.GetValue<int>("OBMELIO.QueueDepth");
		if (sm_active.Count < depth || depth <= 0)
		{
			Start(a_request);
		}
		else if (settings.GetValue<bool>("OBMELIO.QueueHardLimited"))
		{
			a_request.Finish(Status.QueueFull, "Request queue is full");
		}
		else
		{
			sm_waiting.Insert(a_first ? 0 : sm_waiting.Count, a_request);
		}
		return a_request;
	}

	/// <summary>
	/// Moves every request along: finished ones leave the queue and waiting ones take their places.
	/// </summary>
	private static void Pump()
	{
		for (int i = sm_active.Count - 1; i >= 0; --i)
		{
			// A poll can run callbacks that send or poll other requests, so the list may change.
			Request request = i < sm_active.Count ? sm_active[i] : null;
			if (request != null && !request.Poll())
			{
				sm_active.Remove(request);
			}
		}
		if (sm_waiting.Count == 0)
		{
			return;
		}
		int depth = ApplicationSettings.Instance().GetValue<int>("OBMELIO.QueueDepth");
		while (sm_waiting.Count > 0 && (sm_active.Count < depth || depth <= 0))
		{
			Request next = sm_waiting[0];
			sm_waiting.RemoveAt(0);
			Start(next);
		}
	}

	private static void Start(Request a_request)
	{
		if (a_request.Send())
		{
			sm_active.Add(a_request);
		}
	}

	private static void Raise(Action a_event)
	{
		if (a_event != null)
		{
			a_event();
		}
	}

	public partial class Request : IDisposable
	{
		private string m_url;
		private byte[] m_postData;
		private Dictionary<string, string> m_headers;
		private float m_timeout;
		private Action<Request> m_onDone;
		private PreferredNetwork m_network;
		private bool m_retry;
		private string m_cid;
		private bool m_transaction;

		private WWW m_www;
		private float m_sentAt;
		private int m_tries;
		private JObject m_json;
		private bool m_jsonRead;

		internal Request(string a_url, WWWForm a_form, byte[] a_postData, Dictionary<string, string> a_headers, float a_timeout, Action<Request> a_onDone, PreferredNetwork a_network, bool a_retry, string a_cid, bool a_transaction)
		{
			m_url = a_url;
			m_postData = a_form != null ? a_form.data : a_postData;
			m_headers = new Dictionary<string, string>();
			if (a_form != null)
			{
				foreach (KeyValuePair<string, string> pair in a_form.headers)
				{
					m_headers[pair.Key] = pair.Value;
				}
			}
			if (a_headers != null)
			{
				foreach (KeyValuePair<string, string> pair in a_headers)
				{
					m_headers[pair.Key] = pair.Value;
				}
			}
			m_timeout = a_timeout;
			m_onDone = a_onDone;
			m_network = a_network;
			m_retry = a_retry;
			m_cid = a_cid;
			m_transaction = a_transaction;
			Status = Status.Pending;
		}

		public Status Status { get; private set; }

		/// <summary>
		/// Reading it also moves the request layer along, so a caller polling it needs no frame
		/// updates.
		/// </summary>
		public bool isDone
		{
			get
			{
				if (Status == Status.Pending)
				{
					Pump();
				}
				return Status != Status.Pending;
			}
		}

		/// <summary>The network's or the server's error text; null after an answer.</summary>
		public string error { get; private set; }

		/// <summary>The body of the answer; null when none came.</summary>
		public string text { get; private set; }

		/// <summary>The body of the answer as a JSON object; null when it is not one.</summary>
		public JObject json
		{
			get
			{
				if (!m_jsonRead && text != null)
				{
					m_jsonRead = true;
					try
					{
						m_json = JObject.Parse(text);
					}
					catch (Exception)
					{
						Logger.LogWarning(SUBSYSTEM, "The answer from " + m_url + " is not JSON");
					}
				}
				return m_json;
			}
		}

		/// <summary>
		/// A request disposed before it is done is canceled.
		/// </summary>
		public void Dispose()
		{
			if (Status == Status.Pending)
			{
				sm_waiting.Remove(this);
				Finish(Status.TransactionCanceled, "Canceled");
			}
			if (m_www != null)
			{
				m_www.Dispose();
				m_www = null;
			}
		}

		/// <summary>
		/// Sends the request; false when it was finished instead (no network allowed, or another
		/// account logged in since the transaction was made).
		/// </summary>
		internal bool Send()
		{
			if (Status != Status.Pending)
			{
				return false;
			}
			if (m_transaction && !string.IsNullOrEmpty(m_cid) && m_cid != LoginIDs.CID)
			{
				Finish(Status.TransactionCanceled, "Another account logged in");
				return false;
			}
			PreferredNetwork network = m_network;
			if (network == PreferredNetwork.UseDefault)
			{
				network = ApplicationSettings.Instance().GetValue<PreferredNetwork>("OBMELIO.Network");
			}
			NetworkReachability reachability = Application.internetReachability;
			if (reachability == NetworkReachability.NotReachable
				|| (network == PreferredNetwork.WiFiOnly && reachability != NetworkReachability.ReachableViaLocalAreaNetwork))
			{
				Finish(Status.Offline, "No network allowed for this request");
				return false;
			}
			if (m_timeout < 0f)
			{
				m_timeout = ApplicationSettings.Instance().GetValue<float>("OBMELIO.Timeout");
			}
			++m_tries;
			m_sentAt = Time.realtimeSinceStartup;
			m_www = (m_postData == null && m_headers.Count == 0) ? new WWW(m_url) : new WWW(m_url, m_postData, m_headers);
			return true;
		}

		/// <summary>
		/// Checks the request out on the network; false once it is finished.
		/// </summary>
		internal bool Poll()
		{
			if (Status != Status.Pending)
			{
				return false;
			}
			if (m_www.isDone)
			{
				if (string.IsNullOrEmpty(m_www.error))
				{
					text = m_www.text;
					Finish(m_transaction ? CheckAccountAnswer() : Status.Success, null);
					return false;
				}
				return Failed(Status.NetworkError, m_www.error);
			}
			if (m_timeout > 0f && Time.realtimeSinceStartup - m_sentAt > m_timeout)
			{
				return Failed(Status.Timeout, "Timed out after " + m_timeout + " seconds");
			}
			return true;
		}

		private bool Failed(Status a_status, string a_error)
		{
			m_www.Dispose();
			m_www = null;
			if (m_retry && m_tries < MAX_TRIES)
			{
				Logger.LogWarning(SUBSYSTEM, "Sending " + m_url + " again after: " + a_error);
				return Send();
			}
			Finish(a_status, a_error);
			return false;
		}

		private Status CheckAccountAnswer()
		{
			JObject answer = json;
			if (answer == null || answer["status"] == null || answer["status"].Type != JTokenType.Integer)
			{
				return Status.Success;
			}
			switch (answer.Value<int>("status"))
			{
				case STATUS_BANNED:
				case STATUS_DEVICE_BANNED:
					Raise(DeviceBannedEvent);
					return Status.DeviceBanned;
				case STATUS_INVALID_ACCOUNT:
					Raise(InvalidTokenEvent);
					return Status.Invalid;
				case STATUS_OUT_OF_DATE:
					Raise(ClientOutOfDateEvent);
					return Status.OutOfDate;
			}
			return Status.Success;
		}

		internal void Finish(Status a_status, string a_error)
		{
			Status = a_status;
			error = a_error;
			if (a_error != null)
			{
				Logger.LogStatus(SUBSYSTEM, "Request to " + m_url + " ended with " + a_status + ": " + a_error);
			}
			if (a_status == Status.NetworkError || a_status == Status.Timeout)
			{
				Reachability.ReportAnswer(false);
			}
			else if (a_status != Status.Offline && a_status != Status.QueueFull && a_status != Status.TransactionCanceled)
			{
				Reachability.ReportAnswer(true);
			}
			Connectivity.Instance().TrackWWWRequest(this);
			if (m_onDone != null)
			{
				m_onDone(this);
			}
		}
	}
}
